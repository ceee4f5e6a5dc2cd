namespace Postman.JsonGeneratedClasses.Visits
{
    /// <summary>
    /// A visit of a patient to the doctor, as the service sends and takes it in JSON.
    /// </summary>
    public partial class JSVisit : JSObject
    {
        public JSField visitBarcode { get; set; }
        public JSField visitStatusCode { get; set; }
        public JSField prescribingUnitId { get; set; }
        public JSField visitStartDateTime { get; set; }
        public JSField visitEndDateTime { get; set; }
        public JSField visitCause { get; set; }
        public JSField visitComments { get; set; }
        public JSField patientAMKA { get; set; }
        public JSField patientName { get; set; }
        public JSField patientSurname { get; set; }
        public JSField patientInsuranceAgencyId_History { get; set; }
        public JSField patientInsuranceAgencyName_History { get; set; }
        public JSField patientInsuranceType_History { get; set; }
        public JSField patientAMA_History { get; set; }
    }
}
