using System.Xml.Linq;

namespace Postman
{
    /// <summary>
    /// The last raw XML answers of the service's verification requests, kept for the screens to
    /// show their details (the StatusCode element). Null when there is none; the screens clear
    /// them once shown.
    /// </summary>
    public static class General
    {
        public static XDocument HospitalVerificationRequestXMLResponse { get; set; }
        public static XDocument PatientInfoRequestXMLResponse { get; set; }
    }
}
