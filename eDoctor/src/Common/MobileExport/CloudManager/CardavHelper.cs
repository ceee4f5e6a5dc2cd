/*
 * Builds a vCard for a patient and sends it to a CardDAV server over HTTP with Basic
 * authentication. ConstructVCard writes the card fields and then calls CreateContactImageAndNote,
 * which assembles an HTML summary of the patient's last visit, latest diagnosis, medicines, exams
 * and notes, plus a matching plain-text note. StartBrowser renders that HTML in a WebBrowser on a
 * separate STA thread, and webBrowser_DocumentCompleted draws the page to a JPEG and stores the
 * base64 text in the shared returnText field. The calling thread polls returnText for up to about
 * ten seconds, so the image text it gets back is the base64 data, "error", or an empty string on
 * timeout. UploadToCarDav then PUTs the card text into the configured user's address book, and
 * TestCardDavAuth checks credentials with a PROPFIND.
 */
namespace eDoctor.Common.MobileExport.CloudManager
{
    using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Forms;

    public class CardavHelper
    {
        // The CardDAV server's address books (setting CardDavServerUrl), ending with "/".
        private static readonly string SERVER_URL1 = ConfigurationManager.AppSettings["CardDavServerUrl"];
        /// <summary>
        /// Appended after the username to form the address book path, e.g. SERVER_URL1 + "user1" +
        /// "/default/", and for uploads the contact name follows it.
        /// </summary>
        private const string SERVER_URL2 = "/default/";
        /// <summary>
        /// Result slot of the latest render: cleared by StartBrowser, set to the base64 JPEG or
        /// "error" by webBrowser_DocumentCompleted, and polled by StartBrowser while it is still
        /// empty.
        /// </summary>
        public String returnText = "";
        /// <summary>
        /// Guards the reset of returnText and renderId, and is held while a completed page is
        /// drawn.
        /// </summary>
        private readonly object renderLock = new object();
        /// <summary>
        /// Incremented by each StartBrowser call; a render whose captured id no longer matches does
        /// not write returnText.
        /// </summary>
        private int renderId;


        /// <summary>
        /// Returns true when a PROPFIND on the user's address book with these credentials gets a
        /// non-error response. HttpWebRequest raises WebException for error statuses such as 401,
        /// so bad credentials land in the first catch; every failure is passed to the "UIPolicy"
        /// exception policy and yields false.
        /// </summary>
        public bool TestCardDavAuth(string username,string password)
        {
            try
            {

                var httpWebRequest = (HttpWebRequest)WebRequest.Create(SERVER_URL1 +
    username +
    SERVER_URL2);
                Console.WriteLine(httpWebRequest.ToString());
                // Authorization
                string authInfo = username + ":" + password;
                // Basic credentials are the ISO-8859-1 bytes of "user:password" in base64, e.g.
                // "a:b" becomes "YTpi".
                authInfo = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(authInfo));
                httpWebRequest.Headers.Add("Authorization", "Basic " + authInfo);

                httpWebRequest.ContentType = "text/plain";
                httpWebRequest.Method = "PROPFIND";

                HttpWebResponse httpResponse;
                // Writes an empty body, so the PROPFIND carries no XML property request.
                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write("");
                }

                // Success means only that this call returned without throwing; the body read below
                // is not used.
                httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    return true;
                }

            }
            catch (System.Net.WebException ex)
            {
                ExceptionPolicy.HandleException(new ApplicationException("Πρόβλημα στο upload στον Cardav server.(WebException)" + ex.Message + "   username =" + username + ex.Message + "   StackTrace   " + ex.StackTrace), "UIPolicy");
                return false;
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(new ApplicationException("Πρόβλημα στο upload στον Cardav server.(Exception)" + ex.Message + "   username =" + username + ex.Message + "   StackTrace   " + ex.StackTrace), "UIPolicy");
                return false;
            }
        }

        /// <summary>
        /// Credentials come from the running App rather than from parameters, so this must run
        /// where System.Windows.Application.Current is an App; if it is not, reading them throws
        /// before the try block and the exception reaches the caller. RequestBody, normally the
        /// output of ConstructVCard, is the PUT body. Returns true once a non-error response
        /// arrives, otherwise reports to "UIPolicy" and returns false.
        /// </summary>
        public bool UploadToCarDav(string ContactName,string RequestBody)
        {
            using (WebClient client = new WebClient())
            {
                var CallerIDExportIosUsername = (System.Windows.Application.Current as App).CallerIDExportIosUsername;
                var CallerIDExportPassword = (System.Windows.Application.Current as App).CallerIDExportPassword;
                try
                {

                    // The resource path is SERVER_URL1 + username + "/default/" + ContactName,
                    // with ContactName inserted as given.
                    var httpWebRequest = (HttpWebRequest)WebRequest.Create(SERVER_URL1 +
        (System.Windows.Application.Current as App).CallerIDExportIosUsername +
        SERVER_URL2 +ContactName);

                    // Authorization
                    string authInfo = CallerIDExportIosUsername + ":" + CallerIDExportPassword;
                    authInfo = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(authInfo));
                    httpWebRequest.Headers.Add("Authorization", "Basic " + authInfo);

                    httpWebRequest.ContentType = "text/plain";
                    httpWebRequest.Method = "PUT";

                    // Do the PUT
                    HttpWebResponse httpResponse;
                    using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                    {
                       streamWriter.Write(RequestBody);
                    }

                    // GetResponse throws WebException for error statuses, so reaching the reader
                    // means the server accepted the PUT.
                    httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        return true;
                    }

                }
                catch (System.Net.WebException ex)
                {
                    ExceptionPolicy.HandleException(new ApplicationException("Πρόβλημα στο upload στον Cardav server.(WebException)" + ex.Message +"   username =" + CallerIDExportIosUsername+ ex.Message + "   StackTrace   " + ex.StackTrace), "UIPolicy");
                    return false;
                }
                catch (Exception ex)
                {
                    ExceptionPolicy.HandleException(new ApplicationException("Πρόβλημα στο upload στον Cardav server.(Exception)" + ex.Message + "   username =" + CallerIDExportIosUsername + ex.Message + "   StackTrace   " + ex.StackTrace), "UIPolicy");
                    return false;
                }
            }
        }


        /// <summary>
        /// Builds a vCard 3.0 text with lines ending in CRLF, as the format requires. PHOTO holds
        /// the base64 JPEG produced by rendering the HTML summary, and NOTE holds the matching text.
        /// </summary>
        public string ConstructVCard(PatientDataExport patient)
        {

            string Note = "";
            string RequestBody = "";

            RequestBody += "BEGIN:VCARD\r\n";
            RequestBody += "VERSION:3.0\r\n";
            RequestBody += ( "FN:" + patient.Surname + " " + patient.Name +"\r\n");
            // An empty Telephone adds no TEL line; a number starting with "2" is typed HOME and
            // any other CELL, e.g. "2101234567" is HOME and "6912345678" is CELL.
            if (patient.Telephone.Length > 0)
            {
                if (patient.Telephone.Substring(0, 1)=="2")
                {
                    RequestBody += ("TEL;TYPE=HOME,VOICE:" + patient.Telephone + "\r\n");
                }
                else
                {
                    RequestBody += ("TEL;TYPE=CELL,VOICE:" + patient.Telephone + "\r\n");
                }
            }

            // Written as yyyyMMdd with no separators, e.g. a birth date of 5 March 1980 gives
            // "BDAY;VALUE=DATE:19800305".
            RequestBody += ("BDAY;VALUE=DATE:" + (patient.dtBirthDate).ToString("yyyy") + (patient.dtBirthDate).ToString("MM") + (patient.dtBirthDate).ToString("dd") + "\r\n");
            // A fresh GUID per call, so rebuilding the card for the same patient yields a
            // different UID.
            RequestBody += ("UID:" + Guid.NewGuid().ToString() +"\r\n");
            // Note is only assigned by this call, so the NOTE line must come after it; the PHOTO
            // value is "error" or empty if rendering failed or timed out.
            RequestBody += ("PHOTO;ENCODING=b;TYPE=JPEG:" + CreateContactImageAndNote(patient, out Note) + "\r\n");
            RequestBody += ("NOTE:" + Note + "\r\n");
            RequestBody += "END:VCARD\r\n";

            return RequestBody;
        }


        /// <summary>
        /// Always returns an empty string; patient is not read.
        /// </summary>
        public string CreatePatientNotes(PatientDataExport patient)
        {
            string Note = "";
            return Note;
        }


        /// <summary>
        /// Returns the base64 JPEG of an HTML summary rendered through StartBrowser, and sets note
        /// to the same facts as text, each item prefixed with "- " and ended by a literal
        /// backslash-n pair, the vCard text escape for a line break. Items appear only when data
        /// exists, in this order: last visit, diagnosis, medicines, exams, suggestion, personal
        /// notes.
        /// </summary>
        public string CreateContactImageAndNote(PatientDataExport patient, out String note)
        {
            note = "";

            //age
            DateTime Today = System.DateTime.Today;
            // Year difference minus one if this year's birthday is still ahead, e.g. born in June,
            // today in March, a difference of 44 gives 43.
            int Age = Today.Year - patient.dtBirthDate.Year;
            if (patient.dtBirthDate.Date > Today.AddYears(-Age))
                Age--;


            //Last Visit
            bool bIsLastVistAvailable = true;
            string sLastVisit = "";
            // If formatting throws, the last-visit item is left out of both the HTML and the note.
            try
            {
                sLastVisit = patient.dtLastVisit.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                bIsLastVistAvailable = false;
            }


            // icd10 -- idiopatheia
            bool bIcd10 = false;
            DateTime dtIcd10 = DateTime.MinValue;
            string icd10 = "";


            // Picks the diagnosis with the latest dtPrescribed; the comparison is strict, so among
            // equal dates the first one seen is kept, and with no entries icd10 stays empty.
            foreach (var item in patient.ICD10s)
            {
                if (item.dtPrescribed > dtIcd10)
                {
                    dtIcd10 = item.dtPrescribed;
                    icd10 = item.Title;
                }
            }
            string sIcd10PresDate = dtIcd10.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);


            // An empty title, from no entries or a blank Title, hides the diagnosis item.
            if (icd10 != "")
            {
                bIcd10 = true;
            }


            // Pres -- aghogi
            bool bIsLastPresAvailable = false;
            DateTime dtPres = DateTime.MinValue;
            List<string> pres = new List<string>();

            string prespiped = "";
            // dtPres ends as the latest date over all prescriptions, while the medicine list
            // gathers medicines from every prescription, not only the latest.
            foreach (var item in patient.Prescriptions)
            {
                if (item.dtPrescribed > dtPres)
                {
                    dtPres = item.dtPrescribed;
                }
                foreach (var imeds in item.Medicines)
                {
                    // Keeps only the first space-separated word of each commercial name, e.g. "Abc
                    // 500mg tab" becomes "Abc".
                    var command = imeds.CommercialName.Split(' ');
                    pres.Add(command[0]);
                }
            }

            // Duplicates across prescriptions appear once in first-seen order, e.g. [A, B, A]
            // joins to "A, B".
            prespiped = string.Join(", ", pres.Distinct().ToList().ToArray());
            // With no prescriptions this is "01/01/0001", but then prespiped is empty and the item
            // is hidden.
            string sPresDate = dtPres.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);


            if (prespiped != "")
            {
                bIsLastPresAvailable = true;
            }

            // referals  -- Exams
            bool bIsLastReferalAvailable = false;
            DateTime dtRef = DateTime.MinValue;
            List<string> refs = new List<string>();

            string refspiped = "";
            // Exam categories are collected from every referral with duplicates removed; the shown
            // date is the latest referral date.
            foreach (var item in patient.Referrals)
            {
                if (item.dtPrescribed > dtRef)
                {
                    dtRef = item.dtPrescribed;
                }
               refs.Add(item.ExamCategory);
            }

            refspiped = string.Join(", ", refs.Distinct().ToList().ToArray());
            string sReferalsDate = dtRef.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);


            if (refspiped != "")
            {
                bIsLastReferalAvailable = true;
            }




            // Patient names and free text are HTML-encoded before insertion. The outer div is
            // fixed at 1500px wide, matching the browser width and the fallback image width, and
            // it is the first div that webBrowser_DocumentCompleted measures to size the image.
            string requestBody = "  \r\n                <!DOCTYPE html>  \r\n                    <html>  \r\n                       <head>  \r\n                           <style>\r\n                body {\r\n                    height: 100%;\r\n                    margin: 0;\r\n                    padding: 0;\r\n   \r\n                }\r\n                </style>\r\n                                         </head>  \r\n                    <body>  \r\n\r\n  \r\n      <div  style=\"width: 1500px; font-size: 74px; vertical-align: center;\">\r\n                  \r\n                        <div  style=\" display: flex; align-items: center; text-align: center;\">\r\n                            <img src=\"https://www.vendor.example/logo.png\" height= \"150\"  />\r\n                            <span >  ΚΛΗΣΗ ΑΠΟ ΑΣΘΕΝΗ...</span>\r\n                        </div>\r\n                        <br/>\r\n\r\n\r\n                        \r\n\r\n                        <p style=\"text-align: center;\"><strong><span style=\"color: #000080;\">" +WebUtility.HtmlEncode(patient.Surname) +" "+WebUtility.HtmlEncode(patient.Name)+" ("+Age.ToString()+")</span></strong></p> <br/>\r\n                        <ul>";
            if (bIsLastVistAvailable)
            {
                requestBody += "<li style=\"margin-bottom: 20px;\"><span style=\"color: #000080;\"><span style=\"color: #000000;\">Τελευταία Επίσκεψη: </span>"+sLastVisit+"</span></li>";
            }
            if (bIcd10)
            {
                requestBody += "<li style=\"margin-bottom: 20px;\"><span style=\"color: #000000;\">Πάθηση: <strong><span style=\"color: #000080;\">" + sIcd10PresDate + ": </span></strong><span style=\"color: #000080;\"> " + WebUtility.HtmlEncode(icd10) + " </span></span></li>";
            }
            if (bIsLastPresAvailable)
            {
                requestBody += "<li style=\"margin-bottom: 20px;\"><span style=\"color: #000000;\">Τελευταία Αγωγή: <strong><span style=\"color: #000080;\">" + sPresDate + ": </span></strong><span style=\"color: #000080;\">" + WebUtility.HtmlEncode(prespiped) + "</span></span></li>";
            }
            if (bIsLastReferalAvailable)
            {
                requestBody += "<li><span style=\"color: #000000;\">Εξετάσεις: <strong><span style=\"color: #000080;\">" + sReferalsDate + ": </span></strong><span style=\"color: #000080;\">" + WebUtility.HtmlEncode(refspiped) + "</span></span></li>";
            }

            if (patient.Suggestion!=null && patient.Suggestion!="")
            {
                requestBody += " <li style=\"margin-bottom: 20px;\"><span style=\"color: #000000;\">Σύσταση: <span style=\"color: #000080;\">" + WebUtility.HtmlEncode(patient.Suggestion) + "</span></span></li>";

            }
            if (patient.PersonalNotes != null && patient.PersonalNotes != "")
            {
                requestBody += " <li style=\"margin-bottom: 20px;\"><span style=\"color: #000000;\">Σημειώσεις: <span style=\"color: #000080;\">" + WebUtility.HtmlEncode(patient.PersonalNotes) + "</span></span></li>";

            }
            requestBody += "    </ul>\r\n\r\n  </div>\r\n                     </body>  \r\n                    </html> ";


            // The note repeats the HTML items without HTML encoding and separates each date from
            // its text with ":".
            if (bIsLastVistAvailable)
            {
                note = note + "- Τελευταία Επίσκεψη:  " + sLastVisit + "\\n";
            }
            if (bIcd10)
            {
                note = note + "- Πάθηση:  " + sIcd10PresDate + ":" + icd10 + "\\n";
            }
            if (bIsLastPresAvailable)
            {
                note = note +"- Τελευταία Αγωγή:  " + sPresDate + ":" + prespiped + "\\n";
            }
            if (bIsLastReferalAvailable)
            {
                note = note + "- Εξετάσεις:  " + sReferalsDate + ":" + refspiped + "\\n";
            }
            if (patient.Suggestion != null && patient.Suggestion != "")
            {
               
                note = note + "- Σύσταση:  " + patient.Suggestion + "\\n";
            }
            if (patient.PersonalNotes != null && patient.PersonalNotes != "")
            {

                note = note + "- Σημειώσεις:  " + patient.PersonalNotes + "\\n";
            }

            // note is already set before this blocking call, which can wait up to about ten
            // seconds.
            return StartBrowser(requestBody);




        }

       

        /// <summary>
        /// Renders source in a WinForms WebBrowser on a new STA thread, which the control requires,
        /// with a message loop started by Application.Run and ended by ExitThread in the
        /// DocumentCompleted handler. The caller sleeps in 10 ms steps until returnText is
        /// non-empty or 10000 ms have passed, then returns returnText as it stands.
        /// </summary>
        private string StartBrowser(String source)
        {
            try
            {
                int id;
                // Clearing returnText and taking a new id together mean a completion from an
                // earlier call, holding a stale id, skips writing the result.
                lock (renderLock)
                {
                    returnText = "";
                    id = ++renderId;
                }
                Thread th = new Thread(() =>
                {
                    WebBrowser webBrowser;

                    webBrowser = new WebBrowser();
                    webBrowser.ScrollBarsEnabled = false;
                    webBrowser.IsWebBrowserContextMenuEnabled = true;
                    webBrowser.AllowNavigation = true;
                    webBrowser.Width = 1500;
                    webBrowser.Height = 2250;
                    // The id check and the drawing run under renderLock, so a new StartBrowser
                    // call cannot clear returnText in the middle of a render. ExitThread runs
                    // whether or not the id matched, so Run returns and the browser is disposed.
                    webBrowser.DocumentCompleted += (s, e) =>
                    {
                        lock (renderLock)
                        {
                            if (id == renderId)
                                webBrowser_DocumentCompleted(s, e);
                        }
                        System.Windows.Forms.Application.ExitThread();
                    };
                    // Setting DocumentText starts loading; DocumentCompleted is raised on this
                    // thread once Application.Run pumps messages.
                    webBrowser.DocumentText = source;
                    System.Windows.Forms.Application.Run();
                    webBrowser.Dispose();

                });
                th.SetApartmentState(ApartmentState.STA);
                th.Start();


                // 10000 ms budget in 10 ms sleeps; the loop stops as soon as returnText is
                // non-empty, including when it holds "error".
                int i = 10000;
                do
                {
                    Thread.Sleep(10);
                    i -= 10;
                } while (returnText == "" && i > 0);


                return returnText;
            }
            catch (Exception ex)
            {
                // Only failures on the calling thread, such as starting the thread, reach here;
                // rendering errors come back through returnText.
                return "error";
            }
        }



        /// <summary>
        /// Sizes the capture to the first div of the loaded page, falling back to 1500 by 2250 when
        /// measuring throws or gives a zero size, draws the control into a bitmap, saves it as JPEG
        /// and stores the base64 text in returnText; any other failure stores "error". It disposes
        /// the sender WebBrowser.
        /// </summary>
        public void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                string EncodedImage = "";
                using (WebBrowser webBrowser = (WebBrowser)sender)
                {
                    int ImageWidth = 1500;
                    int ImageHeight = 2250; ;
                    try
                    {
                        webBrowser.Document.Body.SetAttribute("scroll", "no");
                        // The first div in document order is the outer container built in
                        // CreateContactImageAndNote; its height grows with the number of list
                        // items, and the control is made one pixel larger than it before drawing.
                        var IMG = webBrowser.Document.GetElementsByTagName("div").Cast<HtmlElement>().FirstOrDefault();
                        ImageWidth = IMG.ClientRectangle.Width;
                        ImageHeight = IMG.ClientRectangle.Height;
                        webBrowser.Width = ImageWidth + 1;
                        webBrowser.Height = ImageHeight + 1;
                    }
                    catch (Exception ex)
                    {

                    }
                    // A missing or collapsed div leaves a zero size, which would make the Bitmap
                    // constructor throw, so the default size is restored.
                    if (ImageWidth < 1 || ImageHeight < 1)
                    {
                        ImageWidth = 1500;
                        ImageHeight = 2250;
                    }
                    using (var bitmap = new System.Drawing.Bitmap(ImageWidth, ImageHeight))
                    {

                        // Captures the control from its top-left corner at the bitmap's size.
                        webBrowser.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height));



                        using (var ms = new MemoryStream())
                        {
                            bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);

                            byte[] image_bytes = ms.ToArray();
                            EncodedImage = Convert.ToBase64String(image_bytes);
                            ms.Dispose();
                        }
                        bitmap.Dispose();

                    }
                    webBrowser.Dispose();
                    returnText = EncodedImage;

                
            }
            }
            catch (Exception ex)
            {
                returnText = "error";
            }
        }
    }
}
