/*
 * Describes a patient reference from one doctor to another as nested JSON shapes. JSReference
 * holds its single values as JSField properties and its repeated parts as JSList properties, whose
 * items are Value2, Value7 or Value8. Value7 carries ICD-10 entries and Value8 carries ICPC-2
 * entries. Each of the two is reused for three lists: the reference's own diagnosis, the related
 * disease and the closing. JSReference is partial, so more of its members can live in another
 * file.
 */
namespace Postman.JsonGeneratedClasses.References
{
    /// <summary>
    /// A reference of a patient from one doctor to another, as the service sends and takes it in JSON.
    /// </summary>
    public partial class JSReference : JSObject
    {
        public JSField patientAMKA { get; set; }
        public JSField referenceStatusCode { get; set; }
        public JSField referenceCustomDiagnosis { get; set; }
        public JSField referenceRelatedDiseaseCustomDiagnosis { get; set; }
        public JSField referenceComments { get; set; }
        public JSField referenceNextExaminationDateTime { get; set; }
        public JSField closingCustomDiagnosis { get; set; }
        public JSField closingComments { get; set; }
        public JSList<Value7> icd10s { get; set; }
        public JSList<Value8> icpc2s { get; set; }
        public JSList<Value7> relatedDiseaseIcd10s { get; set; }
        public JSList<Value8> relatedDiseaseIcpc2s { get; set; }
        /// <summary>
        /// This Value2 is the one in this namespace, with itemID and itemValue. The Referrals
        /// namespace has its own Value2 with different fields, so code that imports both namespaces
        /// has to qualify the name.
        /// </summary>
        public JSList<Value2> referenceReferences { get; set; }
        public JSList<Value7> closingIcd10s { get; set; }
        public JSList<Value8> closingIcpc2s { get; set; }
    }

    public class Value2 : JSObject
    {
        public JSField itemID { get; set; }
        public JSField itemValue { get; set; }
    }

    public class Value7 : JSObject
    {
        public JSField icd10Code { get; set; }
        public JSField icd10Label { get; set; }
        public JSField icd10ValueRef { get; set; }
        public JSField icd10StatusCode { get; set; }
    }

    public class Value8 : JSObject
    {
        public JSField icpc2Code { get; set; }
        public JSField icpc2Label { get; set; }
        public JSField icpc2ValueRef { get; set; }
        public JSField icpc2StatusCode { get; set; }
    }
}
