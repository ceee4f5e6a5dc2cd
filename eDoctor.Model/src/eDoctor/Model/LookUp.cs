/*
 * Plain lookup row holding a type ID, title, description and row order. Other model classes point
 * at it, but it keeps no back-references.
 */
namespace eDoctor.Model
{
    public class LookUp
    {
        #region Primitive properties {AUTO-GENERATED PART - DO NOT MODIFY}

        public virtual long ID { get; set; }

        public virtual long TypeId { get; set; }

        public virtual string Title { get; set; }
        
        public virtual string Description { get; set; }
    
        public virtual long RowOrder { get; set; }

        #endregion
    }
}
