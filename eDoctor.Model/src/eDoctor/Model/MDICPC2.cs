/*
 * Plain ICPC-2 code row holding its key, code, title and two timestamps, with only virtual
 * auto-properties and no association fixup.
 */
namespace eDoctor.Model
{
    /// <summary>
    /// ICPC-2 master-data row.
    /// </summary>
    public class MDICPC2
    {
        #region Primitive properties

        public virtual long ID { get; set; }

        public virtual string Code { get; set; }

        public virtual string Title { get; set; }

        public virtual System.DateTime? UpdateDate { get; set; }

        public virtual System.DateTime InsertDate { get; set; }

        #endregion
    }
}
