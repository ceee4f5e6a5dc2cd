/*
 * Plain ICD10 entry with a code, a search title, a title and a favourite flag. It has no logic.
 */
namespace eDoctor.Model
{
    public class Icd10
    {
        public virtual long ID { get; set; }

        public virtual string Code { get; set; }

        public virtual string SearchTitle { get; set; }

        public virtual string Title { get; set; }

        public virtual bool IsFavourite { get; set; }
    }
}
