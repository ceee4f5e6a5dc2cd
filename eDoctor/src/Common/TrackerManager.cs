/*
 * Questionnaire data goes to and from a remote web service over JSON. Each TrackerManager method
 * fills a request object, serializes it with JavaScriptSerializer and posts it through
 * Service.PostMessage to the configured URL plus an endpoint name. It then reads the reply: the
 * create and update calls read the out string, and the two fetch calls read the returned body. The
 * helper classes hold the fixed questionnaire type labels, the label-to-code frequency maps, the
 * request and response shapes, and the default alert thresholds.
 */
using eDoctor.Common.Tracker;
using log4net;
using Newtonsoft.Json;
using Postman.Services;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web.Script.Serialization;

namespace eDoctor.Common
{
    /// <summary>
    /// Holds no state except the static URL, so the methods can be called in any order; each one
    /// makes exactly one POST.
    /// </summary>
    public class TrackerManager
    {
        // The questionnaire service's address (setting QuestionnaireServiceUrl), ending with "/".
        static readonly string URL = ConfigurationManager.AppSettings["QuestionnaireServiceUrl"];

        //Post QuestionnaireRequest with QID 
        public  bool UpdateQuestionnaire(out string message, string base64User, string hashedUser, string hashedPatient, string qid, int qduration, int qDayFre, int qMonthFre, DateTime AppointementDate, bool qCanThePatientSeeTheResults,bool qIsEnabled ,CustomQuestionnaireAlert customAlert)
        {
            EasyHealthCreateQuestionnaireRequest user = new EasyHealthCreateQuestionnaireRequest();

            user.accessToken = base64User;
            user.hashedUser = hashedUser;
            user.hashedPatient = hashedPatient;
            user.QID = qid;
            user.QDuration = qduration;
            user.QDayFrequency = qDayFre;
            user.QMonthFrequency = qMonthFre;
            user.QAppointementDate = AppointementDate;
            user.QCanThePatientSeeTheResults = qCanThePatientSeeTheResults;
            user.QIsEnabled = qIsEnabled;
            // The alert is serialized with Json.NET into a string first, so it travels as a JSON
            // string nested inside the outer JSON; a null customAlert becomes the text "null".
            user.QcustomAlert = JsonConvert.SerializeObject(customAlert);
            var json = new JavaScriptSerializer().Serialize(user);
            string theUrl = URL;

            var returnJsonstring = string.Empty;
            // The endpoint name is appended directly to URL; PostMessage returns the body and
            // hands back a second string through passCategory.
            returnJsonstring = Service.PostMessage(out string passCategory,theUrl + "UpdateQuestionnaire", json, "application/json");

            var ReturnMessage =new ApiManager.PortableAuthRespond();

            // In both branches the result is deserialized from passCategory, not from
            // returnJsonstring, so success and message always come from that out value whether or
            // not the body is "false".
            if (returnJsonstring=="false")
            {
                  ReturnMessage = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiManager.PortableAuthRespond>(passCategory);
                  message = ReturnMessage.message;

                  return  ReturnMessage.success;
            }

            ReturnMessage= Newtonsoft.Json.JsonConvert.DeserializeObject<ApiManager.PortableAuthRespond>(passCategory);
            message = ReturnMessage.message;
            return  ReturnMessage.success;
        }
        /// <summary>
        /// Posts the doctor's details with the patient hash to the Patient endpoint, returns the
        /// patient's questionnaires and puts the reply's data field into pass; on any failure pass
        /// is "none" and the result is null.
        /// </summary>
        public List<EasyHealthQuestionaireAnswers> GetPatientData(out string pass, string base64User, string hashedUser, string hashedPatient, string dname, string dsurname, string dspeciality, string dphone)
        {
            EasyHealthMobileRequestUser user = new EasyHealthMobileRequestUser();

            user.accessToken = base64User;
            user.hashedUser = hashedUser;
            user.hashedPatient = hashedPatient;
            user.DName = dname;
            user.DSurname = dsurname;
            user.DSpeciality = dspeciality;
            user.DPhone = dphone;
            var json = new JavaScriptSerializer().Serialize(user);
            string theUrl = URL;

            var returnJsonstring = string.Empty;
            returnJsonstring = Service.PostMessage(out string passCategory,theUrl + "Patient", json, "application/json");

            // The literal "false" is checked before parsing, so this failure marker never reaches
            // the deserializer.
            if (returnJsonstring == "false")
            {
                pass = "none";
                return null;
            }
            var ReturnMessage = Newtonsoft.Json.JsonConvert.DeserializeObject<EasyHealthMobileRespond>(returnJsonstring);
            if (ReturnMessage.success)
            {
                pass = ReturnMessage.data;
                return ReturnMessage.questionnaires;
            }
            else
            {
                pass = "none";
                return null;
            }
        }

        /// <summary>
        /// Sends only the token and user hash (the other request fields serialize as null) to
        /// GetAllPatients and returns the alert list, or null when the body is "false" or success
        /// is false.
        /// </summary>
        public List<QuestionaireAlerts> GetPatientAlerts(string base64User, string hashedUser)
        {
            EasyHealthMobileRequestUser user = new EasyHealthMobileRequestUser();

            user.accessToken = base64User;
            user.hashedUser = hashedUser;
            var json = new JavaScriptSerializer().Serialize(user);
            string theUrl = URL;

            var returnJsonstring = string.Empty;
            returnJsonstring = Service.PostMessage(out string passCategory,theUrl + "GetAllPatients", json, "application/json");

            if (returnJsonstring == "false")
            {
                return null;
            }
            var ReturnMessage = Newtonsoft.Json.JsonConvert.DeserializeObject<EasyHealthMobileRespond>(returnJsonstring);
            if (ReturnMessage.success)
            {
                return ReturnMessage.questionnaireAlerts;
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Differs from UpdateQuestionnaire by sending QType instead of QID and by leaving
        /// QIsEnabled unset, so it is serialized as false.
        /// </summary>
        public  bool CreateQuestionnaire(out string message, string base64User, string hashedUser, string hashedPatient, string qtype, int qduration,int qDayFre, int qMonthFre, DateTime AppointementDate, bool CanThePatientSeeTheResults, CustomQuestionnaireAlert customAlert)
        {
            EasyHealthCreateQuestionnaireRequest user = new EasyHealthCreateQuestionnaireRequest();

            user.accessToken = base64User;
            user.hashedUser = hashedUser;
            user.hashedPatient = hashedPatient;
            user.QType = qtype;
            user.QDuration = qduration;
            user.QDayFrequency = qDayFre;
            user.QMonthFrequency = qMonthFre;
            user.QAppointementDate = AppointementDate;
            user.QCanThePatientSeeTheResults = CanThePatientSeeTheResults;
            user.QcustomAlert = JsonConvert.SerializeObject(customAlert);
            var json = new JavaScriptSerializer().Serialize(user);
            string theUrl = URL;

            var returnJsonstring = string.Empty;
            returnJsonstring = Service.PostMessage(out string passCategory,theUrl + "AddQuestionnaire", json, "application/json");

            var ReturnMessage=new ApiManager.PortableAuthRespond ();
            if (returnJsonstring == "false")
            {
                 ReturnMessage = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiManager.PortableAuthRespond>(passCategory);
                message = ReturnMessage.message;
                return ReturnMessage.success;
            }

            ReturnMessage = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiManager.PortableAuthRespond>(passCategory);
            message = ReturnMessage.message;
            return ReturnMessage.success;
        }
    }

    /// <summary>
    /// These four labels are the exact strings that IsPressure, IsDiabetes, IsBodyPain and
    /// IsEpilepsy compare against, so changing one here also needs a change there.
    /// </summary>
    public class EasyHealthQuestionnaireTypes
    {
        public List<string> QuestionnaireTypes { get; set; }
        public EasyHealthQuestionnaireTypes()
        {
            QuestionnaireTypes = new List<string>();
            QuestionnaireTypes.Add("Πίεσης");
            QuestionnaireTypes.Add("Διαβήτη");
            QuestionnaireTypes.Add("Πόνου Σώματος");
            QuestionnaireTypes.Add("Επιληψίας");
        }
    }
    /// <summary>
    /// Maps display labels to the integer codes sent as QMonthFrequency and QDayFrequency; the
    /// month codes are 1, 7, 30 and 0, and the day codes are 1 to 4.
    /// </summary>
    public class EasyHealthFrequencyObject
    {
        public Dictionary<string, int> MonthFrequency { get; set; }
        public Dictionary<string, int> DayFrequency { get; set; }
        public EasyHealthFrequencyObject()
        {
            MonthFrequency = new Dictionary<string, int>();
            MonthFrequency.Add("Κάθε ημέρα", 1);
            MonthFrequency.Add("1 φορά τη βδομάδα", 7);
            MonthFrequency.Add("1 φορά το μήνα", 30);
            MonthFrequency.Add("Όσο συχνά θέλει", 0);
            DayFrequency = new Dictionary<string, int>();
            DayFrequency.Add("1 φορά την ημέρα (πρωί)", 1);
            DayFrequency.Add("1 φορά την ημέρα (βράδυ)", 2);
            DayFrequency.Add("2 φορές την ημέρα (πρωί – βράδυ)", 3);
            // This key ends with a trailing space, so GetDayValue only finds it when given the
            // string with that space.
            DayFrequency.Add("3 φορές την ημέρα (πρωί – μεσημέρι – βράδυ) ", 4);
        }
        /// <summary>
        /// Returns -1 for a null key; a key not in the map throws KeyNotFoundException from the
        /// indexer. For example, "1 φορά τη βδομάδα" gives 7.
        /// </summary>
        public int GetMonthValue(string key)
        {
            if (key == null)
                return -1;

            return MonthFrequency[key];
        }

        public string GetMonthKey(int value)
        {
            // When no entry matches, FirstOrDefault yields a default pair whose Key is null, so an
            // unknown value such as 5 returns "error".
            string key = MonthFrequency.FirstOrDefault(x => x.Value == value).Key;
            return key ?? "error";
        }

        public int GetDayValue(string key)
        {
            if (key == null)
                return -1;

            return DayFrequency[key];
        }

        public string GetDayKey(int value)
        {
            // Unlike GetMonthKey, an unmatched value here returns null rather than "error".
            return DayFrequency.FirstOrDefault(x => x.Value == value).Key;
        }
    }
    //Create questionnaire request
    public class EasyHealthCreateQuestionnaireRequest
    {
        public string accessToken { get; set; }
        public string hashedUser { get; set; }
        public string hashedPatient { get; set; }
        public string QID { get; set; }
        public string QType { get; set; }
        public int QDuration { get; set; }
        public int QDayFrequency { get; set; }
        public int QMonthFrequency { get; set; }
        public DateTime QAppointementDate { get; set; }
        public bool QCanThePatientSeeTheResults { get; set; }
        public bool QIsEnabled { get; set; }
        /// <summary>
        /// No TrackerManager method assigns Alert, so it is always sent as false.
        /// </summary>
        public bool Alert { get; set; }
        public string QcustomAlert { get; set; }
    }

    /// <summary>
    /// GetPatientData fills every field; GetPatientAlerts fills only accessToken and hashedUser.
    /// </summary>
    public class EasyHealthMobileRequestUser
    {
        public string accessToken { get; set; }
        public string hashedUser { get; set; }
        public string hashedPatient { get; set; }
        public string DName { get; set; }
        public string DSurname { get; set; }
        public string DSpeciality { get; set; }
        public string DPhone { get; set; }
    }

    //Respond Type
    public class EasyHealthMobileRespond
    {
        /// <summary>
        /// Callers check success before using anything else; data becomes GetPatientData's pass
        /// output, and questionnaires or questionnaireAlerts is returned depending on the call.
        /// </summary>
        public bool success { get; set; }
        public string data { get; set; }
        public List<EasyHealthQuestionaireAnswers> questionnaires { get; set; }
        public List<QuestionaireAlerts> questionnaireAlerts { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// One entry of the list that GetPatientAlerts returns.
    /// </summary>
    public class QuestionaireAlerts
    {
        public string Type { get; set; }
        public string Password { get; set; }
        public bool Alert { get; set; }
        public string UID { get; set; }
    }

    public class EasyHealthQuestionaireAnswers
    {
        public EasyHealthQuestionaireAnswers()
        {
            // Starts Answers as an empty list so a new instance never holds a null list; a
            // deserialized reply can still replace it with null.
            Answers = new List<Answers>();

        }
        public List<Answers> Answers { get; set; }
        public string ID { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Type { get; set; }
        public int MyProperty { get; set; }
        public int Duration { get; set; }
        public DateTime AppointmentDate { get; set; }
        public int DayFrequency { get; set; }
        public int MonthFrequency { get; set; }
        public bool Alert { get; set; }
        public bool CanThePatientSeeTheResults { get; set; }
        public bool IsEnabled { get; set; }

        public CustomQuestionnaireAlert CustomAlerts { get; set; }

        /// <summary>
        /// This is computed and has no setter, so it is never filled from JSON and always mirrors
        /// IsEnabled.
        /// </summary>
        public bool IsEnabledReverse { get { return (!IsEnabled); } }

        #region QuestinnaireType Bools
        /// <summary>
        /// These are exact, case-sensitive string comparisons against the labels in
        /// EasyHealthQuestionnaireTypes.
        /// </summary>
        public bool IsPressure()
        { return (Type == "Πίεσης"); }
        public bool IsBodyPain()
        { return (Type == "Πόνου Σώματος"); }
        public bool IsDiabetes()
        { return (Type == "Διαβήτη"); }
        public bool IsEpilepsy()
        { return (Type == "Επιληψίας"); }
        #endregion

    }

    /// <summary>
    /// These are public fields with default values, so Json.NET includes them when
    /// CreateQuestionnaire or UpdateQuestionnaire serializes the alert; any value the caller does
    /// not change is sent with its default here.
    /// </summary>
    public class CustomQuestionnaireAlert
    {
        public int GlikoziProgevmatikiMin = 70;
        public int GlikoziProgevmatikiMax = 130;
        public int GlikoziMetagevmatikiMax = 180;
        public int SistolikiMax = 140;
        public int DiastolikiMax = 90;

    }

    /// <summary>
    /// The constructor sets the two action names to the literal strings "Create" and "Update".
    /// </summary>
    public class EasyHealPromptActions
    {
        public string Create { get; set; }
        public string Update { get; set; }
        public EasyHealPromptActions()
        {
            Create = "Create";
            Update = "Update";
        }
    }
}
