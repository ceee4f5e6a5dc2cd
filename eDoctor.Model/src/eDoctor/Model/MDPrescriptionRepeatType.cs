/*
 * Plain id-and-name lookup record with no logic.
 */
using System;
namespace eDoctor.Model
{
    public class MDPrescriptionRepeatType
    {
        public virtual long ID { get; set; }

        public virtual String Name { get; set; }
    }
}
