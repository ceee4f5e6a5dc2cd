// Stand-in for the patients' self-monitoring questionnaire service: an HTTP server
// (HttpListener) whose prefix is the API's root (".../mobileapps/api/question/"), answering the
// JSON POSTs of TrackerManager:
//   AddQuestionnaire     a new questionnaire for the patient (its id, dates from now and its duration)
//   UpdateQuestionnaire  changes the questionnaire with that QID
//   Patient              the patient's questionnaires with their answers; data is the patient's
//                        password for the phone app, made on the patient's first questionnaire
//   GetAllPatients       one alert row per questionnaire of the doctor's patients
// accessToken must be base64("username:password") and hashedUser the MD5 of that username, else
// 401. Each doctor's patients are kept as <data>/<hashedUser>/<hashedPatient>.json. The answers
// come from the phone app, which is not here, so the lists stay as stored.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuestionnaireService
{
    public class Server : StandIns.StandInServer
    {
        private readonly string dataFolder;
        private readonly object storeLock = new object();
        private readonly Random random = new Random();

        /// <summary>Listens at the prefix (e.g. http://127.0.0.1:8736/mobileapps/api/question/) on the data folder.</summary>
        public Server(string prefix, string dataFolder)
            : base(prefix)
        {
            this.dataFolder = dataFolder;
        }

        protected override void Handle(HttpListenerContext context)
        {
            string operation = context.Request.Url.AbsolutePath.Substring(new Uri(prefix).AbsolutePath.Length).Trim('/');
            int status = 200;
            JObject reply;
            try
            {
                JObject request;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    request = JObject.Parse(reader.ReadToEnd());
                if (context.Request.HttpMethod != "POST")
                    throw new ServiceException(405, "Μόνο POST.");
                string user = (string)request["hashedUser"];
                if (!Authenticated((string)request["accessToken"], user))
                    throw new ServiceException(401, "Λανθασμένα στοιχεία χρήστη.");
                lock (storeLock)
                {
                    switch (operation)
                    {
                        case "AddQuestionnaire": reply = Add(user, request); break;
                        case "UpdateQuestionnaire": reply = Update(user, request); break;
                        case "Patient": reply = Patient(user, request); break;
                        case "GetAllPatients": reply = AllPatients(user); break;
                        default: throw new ServiceException(404, "Άγνωστη λειτουργία " + operation + ".");
                    }
                }
            }
            catch (ServiceException ex)
            {
                status = ex.Status;
                reply = Failure(ex.Message);
            }
            catch (JsonException ex)
            {
                status = 400;
                reply = Failure(ex.Message);
            }
            Send(context, status, reply);
        }

        private class ServiceException : Exception
        {
            public readonly int Status;

            public ServiceException(int status, string message) : base(message)
            {
                Status = status;
            }
        }

        private static JObject Failure(string message)
        {
            return new JObject { ["success"] = false, ["message"] = message };
        }

        private static JObject Success(string message)
        {
            return new JObject { ["success"] = true, ["message"] = message };
        }

        /// <summary>accessToken is base64("username:password") and hashedUser the lower-case MD5 of username.</summary>
        private static bool Authenticated(string accessToken, string hashedUser)
        {
            if (string.IsNullOrEmpty(accessToken) || string.IsNullOrEmpty(hashedUser))
                return false;
            string credentials;
            try { credentials = Encoding.UTF8.GetString(Convert.FromBase64String(accessToken)); }
            catch (FormatException) { return false; }
            int colon = credentials.IndexOf(':');
            if (colon <= 0 || colon == credentials.Length - 1)
                return false;
            using (MD5 md5 = MD5.Create())
            {
                string hash = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(credentials.Substring(0, colon))).Select(b => b.ToString("x2")));
                return hash == hashedUser;
            }
        }

        private string PatientFile(string user, string patient)
        {
            if (string.IsNullOrEmpty(patient) || patient.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || user.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                throw new ServiceException(400, "Λείπει ο ασθενής.");
            return Path.Combine(dataFolder, user, patient + ".json");
        }

        private JObject Load(string file)
        {
            return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : null;
        }

        private static void Save(string file, JObject patient)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, patient.ToString());
        }

        private static JObject CustomAlert(JObject request)
        {
            string alert = (string)request["QcustomAlert"];
            return string.IsNullOrEmpty(alert) ? null : JObject.Parse(alert);
        }

        private JObject Add(string user, JObject request)
        {
            string type = (string)request["QType"];
            if (string.IsNullOrEmpty(type))
                throw new ServiceException(400, "Λείπει ο τύπος του ερωτηματολογίου.");
            string file = PatientFile(user, (string)request["hashedPatient"]);
            JObject patient = Load(file) ?? new JObject
            {
                ["password"] = random.Next(0, 1000000).ToString("D6"),
                ["questionnaires"] = new JArray()
            };
            DateTime start = DateTime.Now;
            JObject questionnaire = new JObject
            {
                ["ID"] = Guid.NewGuid().ToString("N"),
                ["Type"] = type,
                ["StartDate"] = start,
                ["Answers"] = new JArray(),
                ["Alert"] = (bool?)request["Alert"] ?? false,
                ["IsEnabled"] = true
            };
            Apply(questionnaire, request, start);
            ((JArray)patient["questionnaires"]).Add(questionnaire);
            Save(file, patient);
            return Success("Το ερωτηματολόγιο δημιουργήθηκε.");
        }

        private JObject Update(string user, JObject request)
        {
            string file = PatientFile(user, (string)request["hashedPatient"]);
            JObject patient = Load(file);
            JObject questionnaire = patient?["questionnaires"].Children<JObject>().FirstOrDefault(q => (string)q["ID"] == (string)request["QID"]);
            if (questionnaire == null)
                throw new ServiceException(404, "Δεν βρέθηκε το ερωτηματολόγιο.");
            Apply(questionnaire, request, (DateTime)questionnaire["StartDate"]);
            questionnaire["IsEnabled"] = (bool?)request["QIsEnabled"] ?? false;
            Save(file, patient);
            return Success("Το ερωτηματολόγιο ενημερώθηκε.");
        }

        /// <summary>The settings a create or an update sends; the end date is the start plus the duration in days.</summary>
        private static void Apply(JObject questionnaire, JObject request, DateTime start)
        {
            int duration = (int?)request["QDuration"] ?? 0;
            questionnaire["Duration"] = duration;
            questionnaire["EndDate"] = start.AddDays(duration);
            questionnaire["DayFrequency"] = (int?)request["QDayFrequency"] ?? 0;
            questionnaire["MonthFrequency"] = (int?)request["QMonthFrequency"] ?? 0;
            questionnaire["AppointmentDate"] = request["QAppointementDate"];
            questionnaire["CanThePatientSeeTheResults"] = (bool?)request["QCanThePatientSeeTheResults"] ?? false;
            questionnaire["CustomAlerts"] = CustomAlert(request);
        }

        private JObject Patient(string user, JObject request)
        {
            string file = PatientFile(user, (string)request["hashedPatient"]);
            JObject patient = Load(file);
            if (patient == null)
                throw new ServiceException(404, "Ο ασθενής δεν έχει ερωτηματολόγια.");
            // The doctor as the patient's phone app shows them.
            patient["doctor"] = new JObject { ["name"] = request["DName"], ["surname"] = request["DSurname"], ["speciality"] = request["DSpeciality"], ["phone"] = request["DPhone"] };
            Save(file, patient);
            return new JObject { ["success"] = true, ["data"] = patient["password"], ["questionnaires"] = patient["questionnaires"] };
        }

        private JObject AllPatients(string user)
        {
            JArray alerts = new JArray();
            string folder = Path.Combine(dataFolder, user);
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*.json"))
                {
                    JObject patient = JObject.Parse(File.ReadAllText(file));
                    foreach (JObject questionnaire in patient["questionnaires"].Children<JObject>())
                        alerts.Add(new JObject { ["Type"] = questionnaire["Type"], ["Password"] = patient["password"], ["Alert"] = questionnaire["Alert"], ["UID"] = Path.GetFileNameWithoutExtension(file) });
                }
            }
            return new JObject { ["success"] = true, ["questionnaireAlerts"] = alerts };
        }

        private static void Send(HttpListenerContext context, int status, JObject reply)
        {
            Answer(context, status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(reply.ToString(Formatting.None)));
        }
    }
}
