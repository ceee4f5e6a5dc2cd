/*
 * Plain record that maps an object ID of a given type ID to a string value for a named external
 * system. It has no logic.
 */
namespace eDoctor.Model
{
    public class ExternalSystemMapping
    {
        public virtual long ID { get; set; }
        
        public virtual long TypeId { get; set; }
        
        public virtual long ObjectId { get; set; }
        
        public virtual string Value { get; set; }
        
        public virtual string ExternalSystemName { get; set; }
    }
}
