using System.Collections.Generic;

namespace Postman.Services
{
    /// <summary>
    /// Why an operation failed.
    /// </summary>
    public abstract class ErrorObj
    {
        protected string details;

        protected ErrorObj(string strDetails)
        {
            details = strDetails;
        }

        public string getDetails()
        {
            return details;
        }
    }

    /// <summary>
    /// The service answered with an error: its code, its description and the rules the document
    /// broke.
    /// </summary>
    public class IncorrectWSResponseErrorObj : ErrorObj
    {
        private readonly APPI_ERROR_CODES apiErrorCode;
        private readonly List<ViolationDetail> violationDetails;

        public IncorrectWSResponseErrorObj(APPI_ERROR_CODES code, string strDescription, List<ViolationDetail> violations = null)
            : base(strDescription)
        {
            apiErrorCode = code;
            violationDetails = violations ?? new List<ViolationDetail>();
        }

        public APPI_ERROR_CODES getApiErrorCode()
        {
            return apiErrorCode;
        }

        public string GetErrorDescription()
        {
            return details;
        }

        public List<ViolationDetail> getViolationDetails()
        {
            return violationDetails;
        }
    }

    /// <summary>
    /// The invoice service (myDATA) answered with an error.
    /// </summary>
    public class IncorrectWSResponseErrorObj_MyDATA : IncorrectWSResponseErrorObj
    {
        public IncorrectWSResponseErrorObj_MyDATA(APPI_ERROR_CODES code, string strDescription)
            : base(code, strDescription)
        {
        }
    }

    /// <summary>
    /// The reply could not be read as the document the operation expects.
    /// </summary>
    public class ParsingResponseErrorObj : ErrorObj
    {
        public ParsingResponseErrorObj(string strDetails)
            : base(strDetails)
        {
        }
    }

    /// <summary>
    /// The service refused the doctor's password because it has expired.
    /// </summary>
    public class Pass_expired_ErrorObj : ErrorObj
    {
        public Pass_expired_ErrorObj(string strDetails)
            : base(strDetails)
        {
        }
    }

    /// <summary>
    /// The service's error codes; the program names a few, the rest are compared as numbers.
    /// </summary>
    public enum APPI_ERROR_CODES
    {
        APPI_CASE0 = 0,
        APPI_CASE8 = 8,
        APPI_CASE73 = 73,
        APPI_CASE74 = 74,
        APPI_CASE92 = 92,
        APPI_CASE106 = 106,
        APPI_CASE117 = 117
    }

    /// <summary>
    /// One rule that a prescription, referral or visit broke, and that the doctor may override
    /// with a reason.
    /// </summary>
    public class ViolationDetail
    {
        public string overrideTypeID;
        public string ViolationDetailsDescription;
        public string LineNumber;
        public string PrescriptionID;
        public string ExaminationID;
        public string ICD10ID;
        public bool exceedsLimit;
        public bool notCheckable;
    }
}
