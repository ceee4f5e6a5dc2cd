/*
 * Plain id-and-type-text lookup record with no logic.
 */
using System;
namespace eDoctor.Model
{
    public class MDPrescriptionType
    {
        public virtual long ID { get; set; }

        public virtual String Type { get; set; }
    }
}
