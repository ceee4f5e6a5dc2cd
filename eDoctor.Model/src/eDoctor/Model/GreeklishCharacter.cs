/*
 * Plain record of one letter mapping, FromLetter to ToLetter, with a RowOrder value. It has no
 * logic.
 */
namespace eDoctor.Model
{
    public class GreeklishCharacter
    {
        public virtual long ID { get; set; }
        
        public virtual string FromLetter { get; set; }
        
        public virtual string ToLetter { get; set; }
        
        public virtual long RowOrder { get; set; }
    }
}
