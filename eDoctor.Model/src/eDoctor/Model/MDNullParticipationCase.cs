/*
 * Plain data record holding an id, a name and three independent boolean flags, with no logic or
 * relationships.
 */
using System;
namespace eDoctor.Model
{
    public class MDNullParticipationCase
    {
        public virtual long ID { get; set; }

        public virtual String Name { get; set; }

        public virtual bool Active { get; set; }

        public virtual bool FilterMedicine { get; set; }
        
        public virtual bool Consumable { get; set; }
    }
}
