using System;

namespace eDoctor.Entities
{
    /// <summary>
    /// A measured parameter of a patient's treatment protocol, with its unit.
    /// </summary>
    public class TreatmentProtocolParameter
    {
        public string ParamLabel { get; set; }
        public string ParamValue { get; set; }
        public string Unit { get; set; }
        public DateTime DateMeasured { get; set; }
    }

    /// <summary>
    /// An intolerance of the patient to an active substance, recorded within a treatment
    /// protocol.
    /// </summary>
    public class PatientIntolerance
    {
        public string TreatmentProtocol { get; set; }
        public string ActiveSubstance { get; set; }
        public string Intolerance { get; set; }
        public string Remarks { get; set; }
    }

    /// <summary>
    /// An active substance for which treatment protocols record intolerances.
    /// </summary>
    public class ActiveSubstanceForIntolerance
    {
        public string ID { get; set; }
        public string Code { get; set; }
        public string description { get; set; }
    }
}
