/*
 * Drives one referral visit for the RENVIREX programme. IntializeRENVIREX_Object fills the shared
 * static OBJECT_DATA, whose Ddata entries carry IsSend and IsCancelled flags. Once no entry is
 * pending, CheckIfReadyToSendAndSend registers the visit with examsInsert.asp, requests
 * examsMailSend.asp and clears all state through ResetRENVIREX. Referral PDFs are uploaded over
 * FTP into an AMKA/Year/VisitBarcode folder tree, using values kept in the static automation
 * fields. All state is static, so the class holds one visit at a time per process. OBJECT_DATA can
 * also be saved to and read from an encrypted file beside the executable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EnterpriseLibrary=Microsoft.Practices.EnterpriseLibrary;

namespace eDoctor.Common
{
    public static class RENVIREXManager
    {
        public static int Referral_Total_Number = 0;
        public static bool Flag = false;
        public static RENVIREX_ReferralObject OBJECT_DATA { get; set; }

        // The programme's web server and FTP folder are on the customer's network: their addresses
        // are the required appSettings RENVIREXServerUrl (ending with '/') and RENVIREXFtpUrl.
        private static string RENVIREX_SERVER => System.Configuration.ConfigurationManager.AppSettings["RENVIREXServerUrl"] ?? throw new System.Configuration.ConfigurationErrorsException("appSettings RENVIREXServerUrl is missing.");

        /// <summary>
        /// Read from appSettings on every access. A missing setting throws
        /// ConfigurationErrorsException at the first FTP use rather than at startup.
        /// </summary>
        private static string RENVIREX_FTP_SERVER => System.Configuration.ConfigurationManager.AppSettings["RENVIREXFtpUrl"] ?? throw new System.Configuration.ConfigurationErrorsException("appSettings RENVIREXFtpUrl is missing.");

        private static string RENVIREX_FTP_SERVER_Username = "YOUR_FTP_USERNAME";
        private static string RENVIREX_FTP_SERVER_Password = "YOUR_FTP_PASSWORD";

        /// <summary>
        /// Begins with a backslash because it is appended directly to the executable's folder path
        /// when saving and reading OBJECT_DATA.
        /// </summary>
        public static string SaveFileName = @"\EDOEAPINFO.txt";

        #region AUTOMATIONSTUFF
        /// <summary>
        /// The automation fields must be set before HandlePDFforRENVIREX or
        /// CheckIfReadyToSendAndSend runs, since both read them; ResetRENVIREX empties them.
        /// </summary>
        public static bool InsideRENVIREX_FTP_AUTOMATION = false;
        public static string AMA_FTP_AUTOMATION = "";

        public static string AMKA_FTP_AUTOMATION = "";

        public static string VISITBARCODE_FTP_AUTOMATION = "";
        public static string YEAR_FTP_AUTOMATION = "";

        public static string REFERRALBARCODE_AUTOMATION = "";

        public static void HandlePDFforRENVIREX(string filepath)
        {
            // The flag is cleared before uploading, so it is already false even if the upload
            // below fails.
            InsideRENVIREX_FTP_AUTOMATION = false;
          // The referral barcode becomes the PDF's file name, and AMKA, year and visit barcode
          // become the folders. AMA_FTP_AUTOMATION is not used for the upload.
          UploadToFTP(filepath,
            REFERRALBARCODE_AUTOMATION,
            AMKA_FTP_AUTOMATION,
            VISITBARCODE_FTP_AUTOMATION,
            YEAR_FTP_AUTOMATION);



        }
        #endregion



        public static void ResetRENVIREX() 
        {
            // Returns every static field to its start value. OBJECT_DATA becomes a new empty
            // object rather than null.
            Flag = false;
            Referral_Total_Number = 0;
            InsideRENVIREX_FTP_AUTOMATION = false;
            AMA_FTP_AUTOMATION = "";
            AMKA_FTP_AUTOMATION = "";
            VISITBARCODE_FTP_AUTOMATION = "";
            YEAR_FTP_AUTOMATION = "";
            REFERRALBARCODE_AUTOMATION = "";
            OBJECT_DATA = new RENVIREX_ReferralObject();
        }



        public static void UploadToFTP(string localFilePath, string referralBarcode, string AMKA, string VisitBarcode, string Year)
        {
            // With AMKA "a", Year "y", VisitBarcode "v" and barcode "b", the file is uploaded to
            // the FTP address followed by "/a/y/v/b.pdf".
            String ftp_path = RENVIREX_FTP_SERVER + "/" + AMKA + "/" + Year + "/" + VisitBarcode + "/";
            // The same folders relative to the FTP root, which MakeFTPDir creates one level at a
            // time.
            string credential_path = AMKA + "/" + Year + "/" + VisitBarcode + "/";

            try
            {

                // The folders are created first because an FTP upload into a folder that does not
                // exist fails.
                MakeFTPDir(RENVIREX_FTP_SERVER, credential_path, RENVIREX_FTP_SERVER_Username, RENVIREX_FTP_SERVER_Password);


                using (System.Net.WebClient client = new System.Net.WebClient())
                {
                    client.Credentials = new System.Net.NetworkCredential(RENVIREX_FTP_SERVER_Username, RENVIREX_FTP_SERVER_Password);
                    client.UploadFile(ftp_path + referralBarcode + ".pdf", System.Net.WebRequestMethods.Ftp.UploadFile, localFilePath);
                }
            }
            catch (Exception ex)
            {
                // Any failure, in folder creation or upload, is shown to the user with the request
                // path and is not rethrown.
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα στην επικοινωνία με τον σέρβερ FTP του ΕΔΟΕΑΠ \n Request Path: \n " + ftp_path + " \n Error:\n" + ex.Message, "Σφάλμα", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
        }


        public static bool examsMailSend(string ama, string amka, string year,string VisitBarcode)
        {
            // fpath1 to fpath3 carry the amka, year and VisitBarcode values, matching the folder
            // path UploadToFTP writes to.
            string Request = RENVIREX_SERVER + "examsMailSend.asp?";
            Request += "am=" + ama + "&";
            Request += "amka=" + amka + "&";
            Request += "fpath1=" + amka + "&";
            Request += "fpath2=" + year + "&";
            Request += "fpath3=" + VisitBarcode;
            string strResult;
            // All values travel in the query string and the body is empty. PostMessage returns
            // "false" when the server answered with an error, with the error text in strResult.
            string strEverything_ok_with_request = Postman.Services.Service.PostMessage(out strResult, Request, "", "application/json");

            if (strEverything_ok_with_request == "false")//it means that is normal error that the server sent us
            {
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα στην επικοινωνία με τον σέρβερ του ΕΔΟΕΑΠ (examsMailSend) \n Request URI: \n " + Request + " \n Error:\n" + strResult, "Σφάλμα", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return false;
            }
            else
            {
                return true;
            }

        }

        public static bool DoesFtpDirectoryExist(string dirPath)
        {
            try
            {
                // A successful directory listing counts as existing. Any WebException, with or
                // without a server response, counts as missing; other exception types are not
                // caught.
                System.Net.FtpWebRequest request = (System.Net.FtpWebRequest)System.Net.WebRequest.Create(dirPath);
                request.Credentials = new System.Net.NetworkCredential(RENVIREX_FTP_SERVER_Username, RENVIREX_FTP_SERVER_Password);
                request.Method = System.Net.WebRequestMethods.Ftp.ListDirectory;

                using (System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)request.GetResponse())
                {
                    return true;
                }
            }
            catch (System.Net.WebException ex)
            {
                if (ex.Response != null)
                {
                    System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)ex.Response;
                    var statusCode = response.StatusCode;
                    return false;
                }
                else
                {
                    return false;
                }
            }
        }
        
        public static void MakeFTPDir(string ftpAddress, string pathToCreate, string login, string password)
        {
            System.Net.FtpWebRequest reqFTP = null;
            System.IO.Stream ftpStream = null;

            // Each segment gets its own MakeDirectory request, extending currentDir by one level
            // each time, because one FTP request creates one directory.
            string[] subDirs = pathToCreate.Split('/');

            string currentDir = ftpAddress;
            foreach (string subDir in subDirs)
            {
                // A failing level is caught and the loop continues with the next one, so the
                // method never throws for FTP errors and reports no outcome.
                try
                {
                    currentDir = currentDir + "/" + subDir;
                    reqFTP = (System.Net.FtpWebRequest)System.Net.WebRequest.Create(currentDir);
                    reqFTP.Method = System.Net.WebRequestMethods.Ftp.MakeDirectory;
                    reqFTP.UseBinary = true;
                    reqFTP.UsePassive = true;
                    reqFTP.KeepAlive = false;
                    reqFTP.Credentials = new System.Net.NetworkCredential(login, password);
                    System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)reqFTP.GetResponse();
                    ftpStream = response.GetResponseStream();

                    // Closing the stream and response frees the connection before the next level's
                    // request.
                    ftpStream.Close();
                    response.Close();
                }
                catch (System.Net.WebException ex)
                {
                    if (ex.Response != null)
                    {
                        System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)ex.Response;
                        var statusCode = response.StatusCode;
                    }
                }
                catch (Exception ex)
                {

                }
            }
        }

        private static bool CreateFTPDirectory(string directory)
        {
            try
            {
                //create the directory
                System.Net.FtpWebRequest requestDir = (System.Net.FtpWebRequest)System.Net.FtpWebRequest.Create(new Uri(directory));
                requestDir.Method = System.Net.WebRequestMethods.Ftp.MakeDirectory;
                requestDir.Credentials = new System.Net.NetworkCredential(RENVIREX_FTP_SERVER_Username, RENVIREX_FTP_SERVER_Password);

                System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)requestDir.GetResponse();
                System.IO.Stream ftpStream = response.GetResponseStream();

                ftpStream.Close();
                response.Close();

                return true;
            }
            catch (System.Net.WebException ex)
            {

                System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)ex.Response;
                // A 550 ActionNotTakenFileUnavailable reply returns true, like a newly created
                // directory; any other status returns false.
                if (response.StatusCode == System.Net.FtpStatusCode.ActionNotTakenFileUnavailable)
                {
                    response.Close();
                    return true;
                }
                else
                {
                    response.Close();
                    return false;
                }
            }

        }


        public static bool Examscheck(out string message, out List<ExamsData> ExamsData, string sex, string age, string amka,string ama)
        {

            // Only this exact value maps to "F"; every other input, including null or an empty
            // string, is sent as "M".
            if (sex == "Θήλυ")
            {
                sex = "F";
            }
            else
            {
                sex = "M";
            }

            string Request = RENVIREX_SERVER + "examscheck.asp?";
            Request += "sex=" + sex + "&";
            Request += "age=" + age + "&";
            Request += "amka=" + amka + "&";
            // The ama argument is sent under the name matrixno.
            Request += "matrixno=" + ama;

            string strResult;
            string strEverything_ok_with_request = Postman.Services.Service.PostMessage(out strResult, Request, "", "application/json");

            if (strEverything_ok_with_request == "false")//it means that is normal error that the server sent us
            {
                ExamsData = null;
                message = strResult;
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα στην επικοινωνία με τον σέρβερ του ΕΔΟΕΑΠ (examscheck) \n Request URI: \n " + Request + " \n Error:\n" + message, "Σφάλμα", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return false;
            }
            else
            {
                ExamscheckData request = Newtonsoft.Json.JsonConvert.DeserializeObject<ExamscheckData>(strEverything_ok_with_request);
                message = "";
                ExamsData = new List<ExamsData>();
                // Each returned exam is copied into a new list for the caller. On failure that
                // list is null instead.
                foreach (var item in request.exams_data) 
                {
                    ExamsData.Add(item);

                }
                return true;
            }
        }

        public static bool ExamssInsert(out string message)
        {



            // Requires OBJECT_DATA to have been set by IntializeRENVIREX_Object. MData joins its
            // visit number, AMKA, AMA and formatted date with '|'.
            string Request = RENVIREX_SERVER + "examsInsert.asp?";
            Request += "MData=";
            Request += OBJECT_DATA.VisitNumber + "|";
            Request += OBJECT_DATA.AMKA + "|";
            Request += OBJECT_DATA.AMA + "|";
            Request += OBJECT_DATA.Date ;

            Request += "&DData=";


            // Each non-cancelled entry adds "VisitNumber|ReferralNumber*": two entries give
            // "v1|r1*v2|r2*", trailing '*' included. Cancelled entries are left out.
            foreach (var item in OBJECT_DATA.Ddata)
            {
                if (!item.IsCancelled)
                {
                    Request += item.VisitNumber + "|";
                    Request += item.ReferralNumber + "*";
                }

            }
            string strResult;
            string strEverything_ok_with_request = Postman.Services.Service.PostMessage(out strResult, Request, "", "application/json");
            if (strEverything_ok_with_request == "false")//it means that is normal error that the server sent us
            {
                message = strResult;
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα στην επικοινωνία με τον σέρβερ του ΕΔΟΕΑΠ (examsInsert) \n Request URI: \n " + Request + " \n Error:\n" + message, "Σφάλμα", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return false;
            }
            else
            {
                message = "";

                return true;
            }
        }


        public static void IntializeRENVIREX_Object(string ama, string amka, string date, string visitNumber)
        {
            // Replaces any earlier visit, so entries collected in the previous OBJECT_DATA are
            // dropped.
            OBJECT_DATA = new RENVIREX_ReferralObject();
            OBJECT_DATA.AMA = ama;
            OBJECT_DATA.AMKA = amka;
            OBJECT_DATA.VisitNumber = visitNumber;


            // The date is read by position as yyyyMMdd: "ABCDEFGH" gives year "ABCD", month "EF"
            // (the last two of the first six) and day "GH", stored as "ABCD-EF-GH". Text shorter
            // than six characters makes Substring throw.
            string year = date.Substring(0, 4);
            string ToReplace = date.Substring(0, 6);
            ToReplace = ToReplace.Substring(ToReplace.Length - 2);
            string day = date.Substring(date.Length - 2);
            OBJECT_DATA.Date = year + "-" + ToReplace + "-" + day;
         
        }

        public static void Save_RENVIREX_ReferralObject(RENVIREX_ReferralObject data)
        {
            try
            {
                String exeFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                String saveFileName = exeFolder + SaveFileName;

                // The object is serialized with Newtonsoft.Json, encrypted with
                // Utilities.Utils.encryptData and written over any earlier file.
                // Read_RENVIREX_ReferralObject reverses these steps.
                String line = Newtonsoft.Json.JsonConvert.SerializeObject(data);
                line = Utilities.Utils.encryptData(line);

                System.IO.File.WriteAllText(saveFileName, line);
            }
            catch (Exception ex)
            {
                EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(new ApplicationException("Save_RENVIREX_ReferralObject  :" + ex), "UIPolicy");
            }
        }

        public static RENVIREX_ReferralObject Read_RENVIREX_ReferralObject()
        {
            try
            {
                String exeFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                String saveFileName = exeFolder + SaveFileName;


                String dataLog = System.IO.File.ReadAllText(saveFileName);
                dataLog = Utilities.Utils.decryptData(dataLog);

              return  Newtonsoft.Json.JsonConvert.DeserializeObject <RENVIREX_ReferralObject>(dataLog);
            }
            catch (Exception ex)
            {
                EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(new ApplicationException("Read_RENVIREX_ReferralObject  :" + ex), "UIPolicy");
                // Null is returned for any failure, such as a missing file, failed decryption or
                // invalid JSON; the cause has gone to the "UIPolicy" handler.
                return null;
            }
        }


        public static string CheckIfReadyToSendAndSend() 
        {
            string message = "";
            bool IsReadyToSend = true;
            int Number_of_cancel_exams = 0;
            // The loop stops at the first entry that is neither sent nor cancelled. Because the
            // cancelled count stops there too, the send below happens only when every entry is
            // sent or cancelled.
            foreach (var item in OBJECT_DATA.Ddata)
            {
                if (!item.IsSend && !item.IsCancelled)
                {
                    IsReadyToSend = false;
                    break;
                }
               if (item.IsCancelled) Number_of_cancel_exams++;
               
            }

            // An empty Ddata passes this test (0 cancelled equals 0 entries). Like an
            // all-cancelled list, it skips the insert and mail but still resets the state.
            if (IsReadyToSend || Number_of_cancel_exams == OBJECT_DATA.Ddata.Count) 
            {
                 // Send the RENVIREX_Object!!!

                //An upladarame tipota
                if (Number_of_cancel_exams != OBJECT_DATA.Ddata.Count) 
                {
                    // On failure the method returns before ResetRENVIREX, so OBJECT_DATA and the
                    // automation fields stay in place.
                    if (!ExamssInsert(out message))
                    {
                        System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα στην επικοινωνία με τον σέρβερ του ΕΔΟΕΑΠ \n Error:\n" + message, "Σφάλμα", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                        return message;
                    }
                    else
                    {
                        if (OBJECT_DATA.Ddata.Count == 1)
                        {
                            System.Windows.MessageBox.Show("Το παραπεμπτικό αποθηκεύτηκε επιτυχώς στον σέρβερ του ΕΔΟΕΑΠ με barcode " + OBJECT_DATA.Ddata[0].ReferralNumber, "Ενημέρωση", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                        }
                        else
                        {
                            string BarcodeNumbers = "";
                            foreach (var item in OBJECT_DATA.Ddata)
                            {
                                BarcodeNumbers += item.ReferralNumber + " , ";
                            }
                            // Drops the trailing " , " (three characters): "r1 , r2 , " becomes
                            // "r1 , r2". This branch runs only with two or more entries, so the
                            // string is never too short.
                            BarcodeNumbers = BarcodeNumbers.Remove(BarcodeNumbers.Length - 3);
                            System.Windows.MessageBox.Show("Τα παραπεμπτικά αποθηκεύτηκαν επιτυχώς με barcodes: " + BarcodeNumbers, "Ενημέρωση", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                        }
                    }
                    // The mail request's result is not checked; the state is reset below whatever
                    // it returns.
                    examsMailSend(AMA_FTP_AUTOMATION, AMKA_FTP_AUTOMATION, YEAR_FTP_AUTOMATION, VISITBARCODE_FTP_AUTOMATION);
                }

                // Reached after a successful insert or when every entry was cancelled, so the next
                // visit starts from empty state.
                ResetRENVIREX();
            }
            // Empty on success or when nothing was sent; otherwise it holds the server's error
            // text from ExamssInsert.
            return message;
        
        }
    }
}
