/*
 * Plain record with an id, name, code and a boolean flag, with no logic or relationships.
 */
using System;
namespace eDoctor.Model
{
    public class MDPrescribingReasonWithCommercialName
    {
        public virtual long ID { get; set; }

        public virtual String Name { get; set; }

        public virtual String Code { get; set; }

        public virtual bool IsNegativeList { get; set; }
    }
}
