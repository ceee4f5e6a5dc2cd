/*
 * Plain record pairing an id with two display names, one for prescriptions and one for exam
 * prescriptions.
 */
using System;
namespace eDoctor.Model
{
    public class MDPrescType
    {
        public virtual long ID { get; set; }

        public virtual String NameForPrescription { get; set; }

        public virtual String NameForExamPrescription { get; set; }
    }
}
