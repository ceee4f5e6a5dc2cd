/*
 * Provides static helpers for the desktop client: escaping and enum-attribute text, folder sizes,
 * QR images for PDFs, and the routing that shows a URL or a web operation in the embedded WebView2
 * browser, either as a working-area tab or as a separate window titled from the URL or the
 * operation. The two RunWS overloads drive one web-service command from start to finish. Each
 * optionally raises the global busy indicator and runs the command synchronously. It then branches
 * on the error object's type and on the operation, showing message boxes and calling back the
 * window or interface stored under the "WSCaller" key of the command data. Callbacks mostly go
 * through runFun_WithDispatcher so they run on the UI dispatcher, and finally lowers the busy
 * indicator whenever it was raised.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using Image = iTextSharp.text.Image;
using System.Linq;
using System.Runtime.InteropServices;
using Application = System.Windows.Application;
using System.Xml.Serialization;
using Model.MyDataApi.GeneratedClassFromXSD.RequestedInvoicesDoc;
using Model.MyDataApi.GeneratedClassFromXSD.Response;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Postman;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;
using Postman.Services;
using eDoctor.Forms;
using eDoctor.Common;
using Control = System.Windows.Controls.Control;
using Microsoft.VisualBasic;
using eDoctor.ViewModel;
using eDoctor.Common.Controls;
using eDoctor.Entities;
using System.Drawing;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.Drawing.Imaging;
using eDoctor.Synt;

namespace eDoctor.Common
{
    static partial class Utils
    {
        /// <summary>
        /// Escapes only &amp;, &lt; and the double quote so the text can sit inside XML text or a
        /// double-quoted attribute; &gt; and the apostrophe pass through unchanged. A null strText
        /// throws on the first Replace.
        /// </summary>
        public static string GetEscapedCharactersString(string strText)
        {
            // & must be replaced first; otherwise the & introduced by the later replacements would
            // be escaped again, so "<" would end up as "&amp;lt;" instead of "&lt;".
            strText = strText.Replace("&", "&amp;");
            strText = strText.Replace("<", "&lt;");
            strText = strText.Replace("\"", "&quot;");

            return strText;
        }

        /// <summary>
        /// Returns the Name of the XmlEnumAttribute on the enum member, which is the text
        /// XmlSerializer writes for that value. Every failure maps to "": a null value, a combined
        /// flags value whose ToString is "A, B" and so matches no member, or a member with no such
        /// attribute, where the [0] index throws.
        /// </summary>
        public static string GetXmlEnumAttribute(Enum value)
        {
            try
            {
                // The member is found by the name ToString returns, and only the first matching
                // attribute is read.
                XmlEnumAttribute attr =
                    value.GetType().GetMember(value.ToString())[0].GetCustomAttributes(typeof(XmlEnumAttribute), false)[0]
                        as XmlEnumAttribute;
                return attr.Name;
            }
            catch
            {
                return "";
            }
        }


        /// <summary>
        /// Opens a PDF either in the program's WebView2 browser or by passing the path to
        /// Process.Start. Only the exact setting value "true" picks the browser. A missing settings
        /// manager or a missing setting falls back to "false".
        /// </summary>
        public static void ShowPDF(string path, Object currentWindow)
        {
            bool openBrowser = (MainViewModel._settingsManager?.getSetting(SETTINGS_KIND.PDF_VIEW_OPTION) ?? "false") == "true";
            if (openBrowser == true)
            {
                // currentWindow lets OpenBrowser choose between a working-area tab and a separate
                // window. browserArguments is null, so the path is loaded as a URL and titled by
                // GetTitleName.
                OpenBrowser(currentWindow, null, path);
            }
            else
            {
                Process.Start(path);
            }
        }
        /// <summary>
        /// Works the same way as GetXmlEnumAttribute but reads DescriptionAttribute. It returns ""
        /// when the value is null, matches no member or has no description. NavigateToManual builds
        /// the manual page address from this result.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            try
            {
                DescriptionAttribute attr =
                    value.GetType().GetMember(value.ToString())[0].GetCustomAttributes(typeof(DescriptionAttribute), false)[0]
                        as DescriptionAttribute;
                return attr.Description;
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Opens the manual page for Value in a new browser window, at a fixed base address
        /// followed by the value's Description. For example, a description of "visits" loads the
        /// base address plus "visits". Any exception while creating, showing or loading the window
        /// shows a generic error box and is handed to the "UIPolicy" exception policy, wrapped in
        /// an ApplicationException.
        /// </summary>
        public static void NavigateToManual(Enum Value)
        {
            try
            {
                WebView2WindowView webView2 = new WebView2WindowView();

                string uriSource = "https://manual-portal.example/support/manual/" ;
                webView2.Title = "Εγχειρίδιο Χρήσης";
                string s = uriSource + GetEnumDescription(Value);
                webView2.Show();
                webView2.webView2Uc.LoadUrl(s);
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show("Συνέβη κάποιο λάθος ", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
                ExceptionPolicy.HandleException(new ApplicationException("Πρόβλημα με το άνοιγμα του εγχειριδίου", exc), "UIPolicy");
            }
        }

        /// <summary>
        /// Returns the total size in bytes of all files under d, recursing into every subdirectory,
        /// as a double. An empty folder gives 0. Exceptions from GetFiles or GetDirectories, such
        /// as a missing folder or denied access, are not caught and reach the caller.
        /// </summary>
        public static double DirSize(DirectoryInfo d)
        {
            double size = 0;
            // Add file sizes.
            FileInfo[] fis = d.GetFiles();

            foreach (FileInfo fi in fis)
            {
                // Each FileInfo.Length is a long that is widened to double here. Files of 1,000
                // and 2,500 bytes add up to 3500.
                size += fi.Length;
            }
            // Add subdirectory sizes.
            DirectoryInfo[] dis = d.GetDirectories();

            foreach (DirectoryInfo di in dis)
            {
                // Each subdirectory contributes its own full recursive size, so the recursion is
                // as deep as the folder tree.
                size += DirSize(di);
            }
            return size;
        }

        /// <summary>
        /// Builds a QR code for qrLink as an iTextSharp image placed at (x, y) on a PDF page. ZXing
        /// draws a bitmap, which is PNG-encoded in memory and read back by Image.GetInstance. The
        /// image is then scaled to 68 by 68 units whatever its pixel size, so the code covers the
        /// same area on the page every time.
        /// </summary>
        public static Image CreateQR(string qrLink,int x,int y)
        {
            // Error correction level M keeps the code readable with roughly 15% of it damaged, as
            // defined by the QR standard. Margin sets the blank quiet zone around the symbol.
            EncodingOptions options = new QrCodeEncodingOptions
            {
                ErrorCorrection = ZXing.QrCode.Internal.ErrorCorrectionLevel.M,
                Margin = 5
            };

            BarcodeWriter writer = new BarcodeWriter();
            writer.Format = BarcodeFormat.QR_CODE;
            writer.Options = options;

            // Generate QR code bitmap
            System.Drawing.Bitmap qrCodeBitmap = new System.Drawing.Bitmap(writer.Write(qrLink));

            using (MemoryStream memory = new MemoryStream())
            {
                // PNG is lossless, so the black and white modules reach iTextSharp without
                // compression artefacts.
                qrCodeBitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);

                // ToArray copies the buffer, so the image does not depend on the stream that the
                // using block disposes on return.
                Image imgqr = Image.GetInstance(memory.ToArray());
                imgqr.ScaleAbsoluteWidth(68);
                imgqr.ScaleAbsoluteHeight(68);
                // SetAbsolutePosition places the image's lower-left corner in PDF page
                // coordinates, which are measured from the bottom-left of the page.
                imgqr.SetAbsolutePosition(x, y);

                return imgqr;
            }

        }

        /// <summary>
        /// Returns the text after the first '$', or the whole input when it has none.
        /// "PatientReceipt$123" gives "123" and "ab$c$d" gives "c$d". A null input throws.
        /// </summary>
        public static string RemoveUntilDollarSign(string input)
        {
            int dollarIndex = input.IndexOf('$');

            if (dollarIndex != -1)
            {
                return input.Substring(dollarIndex + 1);
            }
            else
            {
                return input;
            }
        }

        /// <summary>
        /// Returns the part of input that follows the first occurrence of input2, but only when an
        /// underscore still appears after that point; otherwise the whole input comes back, as it
        /// also does when input2 is not found. With input2 "PrintVisit_" (11 characters),
        /// "PrintVisit_42_a.pdf" has startIndex 11 and an underscore at 13, so the result is
        /// "42_a.pdf". "PrintVisit_42.pdf" has no later underscore, so it is returned unchanged.
        /// </summary>
        public static string ExtractRightAfterInput2(string input, string input2)
        {
            string target = input2;


            int index = input.IndexOf(target);


            if (index != -1)
            {
                int startIndex = index + target.Length;
                // The underscore only decides whether to cut. The substring still starts right
                // after input2, not at the underscore.
                int underscoreIndex = input.IndexOf('_', startIndex);

                if (underscoreIndex != -1)
                {
                    return input.Substring(startIndex);
                }
            }

            return input;
        }

        /// <summary>
        /// Shows either a URL or a web operation in the embedded WebView2 browser. When
        /// curWindowContent is the WorkingAreaView and the OPEN_BROWSER_IN_TAB setting is exactly
        /// "true", a new tab opens in the working area's tab control; otherwise a standalone
        /// WebView2WindowView opens. When browserArguments is given, it takes precedence over url
        /// for both the title and the content. Errors show a generic message and go to the
        /// "UIPolicy" policy.
        /// </summary>
        public static void OpenBrowser(Object curWindowContent = null, Operations browserArguments = null, string url = null)
        {
            try
            {
                // With nothing to show, the method returns before any tab or window is created.
                // This also means url is non-null in every later branch where browserArguments is
                // null, so url.Contains and LoadUrl always receive a value there.
                if (browserArguments == null && url == null)
                    return;

                string openBrowser = MainViewModel._settingsManager?.getSetting(SETTINGS_KIND.OPEN_BROWSER_IN_TAB);


                if (curWindowContent is WorkingAreaView && openBrowser == "true")
                {

                    WorkingAreaViewModel wAVM = (WorkingAreaViewModel)(((WorkingAreaView)curWindowContent).DataContext);

                    var WebView2UC = new WebView2UC();
                    string tabName = "";
                    // Sets the value passed to MyRadTabItem: 1 for a URL containing ".pdf", and 2
                    // for any other URL and for every operation. For example, "…/report.pdf" gives
                    // 1 and "…/index.html" gives 2.
                    int type = 1;
                    if (browserArguments == null)
                    {
                        tabName = GetTitleName(url);
                        if (url.Contains(".pdf"))
                            type = 1;
                        else
                            type = 2;

                    }
                    else
                    {
                        tabName = GetWindowOperationTitle((browserArguments as Operations).operation);
                        type = 2;
                    }

                    var tabItem1 = new MyRadTabItem(WebView2UC, tabName, type);
                    // Both close handlers are attached before the tab is added. The second one is
                    // the delegate returned by calling WebView2UC.Window_Closed() right here, so
                    // that method runs when the tab is opened, not when it closes.
                    tabItem1.TabClosed += wAVM.tabItem_TabClosed;
                    tabItem1.TabClosed += WebView2UC.Window_Closed();

                    // The tab is added and selected before its control loads the URL or starts the
                    // operation.
                    wAVM.radTabControl.Items.Add(tabItem1);
                    wAVM.radTabControl.SelectedItem = tabItem1;

                    if (browserArguments == null)
                    {
                        WebView2UC.LoadUrl(url);
                    }
                    else
                    {
                        WebView2UC.doOperation((Operations)browserArguments);
                    }

                }
                else
                {

                    // The window is shown first and then gets its title and content. The same
                    // precedence applies: the operation when browserArguments is set, the URL
                    // otherwise.
                    WebView2WindowView webView2 = new WebView2WindowView();
                    webView2.Show();
                    if (browserArguments != null)
                    {
                        webView2.Title = GetWindowOperationTitle((browserArguments as Operations).operation);
                        webView2.webView2Uc.doOperation((Operations)browserArguments);
                    }
                    else
                    {
                        webView2.Title = GetTitleName(url);
                        webView2.webView2Uc.LoadUrl(url);
                    }
                }



                
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα.");

                ExceptionPolicy.HandleException(new ApplicationException("Πρόβλημα με το άνοιγμα του browser", exc), "UIPolicy");
            }
        }

        /// <summary>
        /// Derives the browser title from keywords in the URL; a null URL gets the default title.
        /// The ".pdf" title is only a fallback, because any matching keyword below overwrites it.
        /// The keywords are tested in order, so a URL that contains both "PatientReceipt" and
        /// "PrintVisit" is titled as a receipt. For example, "C:\docs\PatientReceipt$77.pdf"
        /// becomes "ΑΠ 77.pdf", and "PrintReferral_5_x.pdf" becomes "ΠΑΡΑΠ 5_x.pdf".
        /// </summary>
        private static string GetTitleName(string URL)
        {
            string titleName = "Easymed Browser";

            if (URL == null)
                return titleName;

            if (URL.Contains(".pdf"))
                titleName = "Easymed PDF Viewer";
            if (URL.Contains("PatientReceipt"))
                titleName = "ΑΠ " + RemoveUntilDollarSign(URL);
            else if (URL.Contains("PrintPrescription"))
                titleName = "ΣΥΝΤ " + ExtractRightAfterInput2(URL, "PrintPrescription_");
            else if (URL.Contains("PrintReferral"))
                titleName = "ΠΑΡΑΠ " + ExtractRightAfterInput2(URL, "PrintReferral_");
            else if (URL.Contains("PrintVisit"))
                titleName = "ΕΠIΣΚ " + ExtractRightAfterInput2(URL, "PrintVisit_");
            else if (URL.Contains("prosvasis"))
                titleName = "Εφαρμογή Prosvasis Go";
            return titleName;


        }

        /// <summary>
        /// Maps an operation to its window or tab title. Operations without a case keep the default
        /// browser title.
        /// </summary>
        private static string GetWindowOperationTitle(SyncOperation operation)
        {
            string titleName = "Easymed Browser";

            switch (operation)
            {
                case SyncOperation.SICK_ADMISSIONS_APP:
                    titleName = "Εφαρμογή Αναρρωτικών Αδειών";
                    break;
                case SyncOperation.PERSONAL_HEALTH_FOLDER:
                    titleName = "Ατομικός Ηλεκτρονικός Φάκελος Υγείας";
                    break;
                case SyncOperation.MEDICAL_CAR:
                    titleName = "Βεβαιώσεις για άδειες οδήγησης";
                    break;
                case SyncOperation.PREGNANCY:
                    titleName = "Βεβαίωση Κυοφορίας";
                    break;

                case SyncOperation.MEDICAL_REQUEST:
                    titleName = "Αίτηση για χορήγηση Αντιικών & Μονοκλωνικών σε ασθενείς με Covid-19";
                    break;

                case SyncOperation.PERSONAL_HEALTH_STUDENT_FOLDER:
                    titleName = "Α.Δ.Υ.Μ";
                    break;

                case SyncOperation.ANTIFLU_CERTIFICATE:
                    titleName = "Μητρώο Αντιγρυπικού Εμβολιασμού";
                    break;
                case SyncOperation.CYSTIC_FIBROSIS:
                    titleName = "Εθνικό Μητρώο Ασθενών με Κυστική Ίνωση";
                    break;
                case SyncOperation.KID_PATIENCE:
                    titleName = "Εθνικό Μητρώο Ασθενών Παιδικής Ηλικίας με Νεοπλασματικά Νοσήματα";
                    break;
                case SyncOperation.COVID19_CERTIFICATE:
                    titleName = "Μητρώο Εμβολιασμού Covid-19";
                    break;
                case SyncOperation.KIDS_CERTIFICATE:
                    titleName = "Εθνικό Μητρώο Εμβολιασμών Παιδιών και Εφήβων";
                    break;
                case SyncOperation.KEPPA:
                    titleName = "Εισηγητικοί Φάκελοι Παροχών ΚΕΠΑ";
                    break;
                case SyncOperation.MITROO_MYIKIS_ATROFIAS:
                    titleName = "Μητρώο Νωτιαίας Μυϊκής Ατροφίας";
                    break;
                case SyncOperation.FRAIL_GROUP_VACC:
                    titleName = "Βεβαίωση Εμβολιασμού";
                    break;
                case SyncOperation.HOUSE_VACC_CERTIFICATE:
                    titleName = "Βεβαίωση Κατ' Οίκον Εμβολιασμού Covid-19";
                    break;
                case SyncOperation.MEDICAL_CERTIFICATE:
                    titleName = "Ιατρικές Βεβαιώσεις";
                    break;
                case SyncOperation.DAPI_SYNC:
                    titleName = "Συγχρονισμός με το eΔΑΠY";
                    break;
                case SyncOperation.DAPI_INSERT_MULTI_VISITS:
                    titleName = "Καταχώρηση επισκέψεων στο eΔΑΠΥ";
                    break;
                case SyncOperation.INVOICE:
                    titleName = "Τιμολόγιο ΑΑΔΕ";
                    break;
                case SyncOperation.DAPI_CONSUMABLES_PRESCRIBE:
                    titleName = "Καταχώρηση Αναλωσίμων ΕΚΠΥ";
                    break;
                default:
                    break;
            }
            return titleName;
        }

        /// <summary>
        /// Runs a MyDATA invoice command through AlvarelWS_MyDATA.runOperation on the calling
        /// thread and blocks until the response is back. A ParsingResponseErrorObj only shows an
        /// information box. An IncorrectWSResponseErrorObj_MyDATA gets per-operation error
        /// handling. Any other error type is thrown and ends in the catch below. On success, an
        /// optional message is followed by per-operation callbacks to the object stored under
        /// "WSCaller".
        /// </summary>
        public static void RunWS(AlvarelWS_CMD_MyDATA wsCmd, bool bShowBlockUI, bool showMsgOnSuccess)
        {
            try
            {
                // The busy indicator and its operation-specific message are set before the call.
                // The finally block clears the indicator on every exit path, including the early
                // returns and exceptions.
                if (bShowBlockUI)
                {
                    setGlobalBusyIndicator(true);
                    setBlockUIMessageByOperation(wsCmd.wsOperation);
                }

                WsResponseToUI_MyDATA syncMsg = AlvarelWS_MyDATA.runOperation(wsCmd);

                if (syncMsg.hasError())
                {
                    // GetType() equality matches only that exact class, so subclasses of the error
                    // types fall through to the next check.
                    if(syncMsg.getError().GetType() == typeof(Postman.Services.ParsingResponseErrorObj))
                    {
                        ShowMessageBoxFromThread(
                            syncMsg.getUserMsg(),
                            "Ενημέρωση",
                            MessageBoxButton.OK, 
                            MessageBoxImage.Asterisk, 
                            null
                        );
                        return;
                    }
                    // Any other error class reaches this exception, which the catch below logs
                    // under "UIPolicy" and reports with a generic error box. No operation callback
                    // runs in that case.
                    if(syncMsg.getError().GetType() != typeof(IncorrectWSResponseErrorObj_MyDATA))
                    {
                        throw new System.Exception(
                            "Should never be reached. All the response errors must be MyDATAIncorrectWSResponseErrorObj."
                        );
                    }
                    switch (wsCmd.wsOperation)
                    {
                        //User Settings in-valid credentials
                        case AlvarelWS_OPERATION.WS_OPERATION_MYDATA_WRONG_LOGIN:

                            // The settings screen is told through the dispatcher that the MyDATA
                            // credentials were rejected.
                            if (wsCmd.data["WSCaller"] is ISettings)
                            {
                                runFun_WithDispatcher(() => {
                                    ((ISettings)wsCmd.data["WSCaller"]).myDATAPassValidated(false);
                                });
                            }
                            break;
                        case AlvarelWS_OPERATION.WS_OPERATION_MYDATA_SEND_INVOICE_OBJ:
                            // For the submit window, MyDataInvoiceSentError runs directly on the
                            // current thread, and that window is then passed to the message box.
                            // Any other Window caller is passed the same way. With no window
                            // caller, the message is shown without one.
                            if (wsCmd.data["WSCaller"] is MyDATAAadeSubmitWindow)
                            {
                                ((MyDATAAadeSubmitWindow)wsCmd.data["WSCaller"]).MyDataInvoiceSentError();

                                ShowMessageBoxFromThread(
                                    syncMsg.getUserMsg(),
                                    "Ενημέρωση",
                                    MessageBoxButton.OK, 
                                    MessageBoxImage.Asterisk, 
                                    ((MyDATAAadeSubmitWindow)wsCmd.data["WSCaller"])
                                );

                            }
                            else if (wsCmd.data.ContainsKey("WSCaller")
                                && wsCmd.data["WSCaller"] is Window)
                            {
                                ShowMessageBoxFromThread(
                                    syncMsg.getUserMsg(),
                                    "Ενημέρωση",
                                    MessageBoxButton.OK, 
                                    MessageBoxImage.Asterisk, 
                                    (Window)wsCmd.data["WSCaller"]
                                );
                            }
                            else
                            {
                                ShowMessageBoxFromThread(
                                syncMsg.getUserMsg(),
                                "Ενημέρωση",
                                MessageBoxButton.OK,
                                MessageBoxImage.Asterisk, 
                                null
                                );

                            }
                            break;

                        // Every other MyDATA operation only shows the service's user message,
                        // passing the caller when it is a Window.
                        default:
                            if (wsCmd.data.ContainsKey("WSCaller")
                                && wsCmd.data["WSCaller"] is Window)
                            {
                                ShowMessageBoxFromThread(
                                    syncMsg.getUserMsg(),
                                    "Ενημέρωση",
                                    MessageBoxButton.OK, 
                                    MessageBoxImage.Asterisk, 
                                    (Window)wsCmd.data["WSCaller"]
                                );
                            }
                            else
                            {
                                ShowMessageBoxFromThread(
                                    syncMsg.getUserMsg(),
                                    "Ενημέρωση",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Asterisk, 
                                    null
                                );
                            }
                            break;
                    }

                    // The error path ends here, so an error never triggers the success message or
                    // the success callbacks below.
                    return;
                }

                // The success message is shown before any per-operation callback is dispatched.
                if (showMsgOnSuccess)
                {
                    ShowMessageBoxFromThread(
                        syncMsg.getUserMsg(),
                        "Ενημέρωση",
                        MessageBoxButton.OK, 
                        MessageBoxImage.Asterisk, 
                        null
                    );
                }

                // Dispatches the result on success. Operations without a case only get the
                // optional message.
                switch (wsCmd.wsOperation)
                {
                    // The same login-check operation reports true here, so the settings screen
                    // learns the credentials were accepted.
                    case AlvarelWS_OPERATION.WS_OPERATION_MYDATA_WRONG_LOGIN:

                        if (wsCmd.data["WSCaller"] is ISettings)
                        {
                            runFun_WithDispatcher(() => {
                                ((ISettings)wsCmd.data["WSCaller"]).myDATAPassValidated(true);
                            });
                        }
                        break;
                    case AlvarelWS_OPERATION.WS_OPERATION_MYDATA_GET_INVOICES:
                        {
                            // The outer Invoke moves to the UI thread. The inner
                            // runFun_WithDispatcher then targets the same dispatcher from its own
                            // thread, so its action runs inside the outer one.
                            runFun_WithDispatcher(() => {
                                if (wsCmd.data["WSCaller"] is MyDATAAadeTransmittedWindow)
                                {
                                    runFun_WithDispatcher(() => {
                                        // The response is stored under "requestedDoc" and is a
                                        // RequestedDoc for this operation. A failed cast or a
                                        // missing key throws inside Invoke, which rethrows to this
                                        // thread and so reaches the catch below.
                                        RequestedDoc myDataMsg = (RequestedDoc)syncMsg.wsResponses["requestedDoc"];

                                        ((MyDATAAadeTransmittedWindow)wsCmd.data["WSCaller"]).MyDATAInvoicesRetrieved(myDataMsg);
                                    });
                                }
                                else if (wsCmd.data["WSCaller"] is ISearchReceipts)
                                {
                                    runFun_WithDispatcher(() => {
                                        RequestedDoc myDataMsg = (RequestedDoc)syncMsg.wsResponses["requestedDoc"];

                                        ((ISearchReceipts)wsCmd.data["WSCaller"]).MyDATAInvoicesRetrieved(myDataMsg);
                                    });
                                }
                            });
                        }
                        break;
                    case AlvarelWS_OPERATION.WS_OPERATION_MYDATA_SEND_INVOICE_OBJ:
                        {
                            runFun_WithDispatcher(() => {
                                if (wsCmd.data["WSCaller"] is MyDATAAadeSubmitWindow)
                                {
                                    runFun_WithDispatcher(() => {
                                        // Submissions and cancellations read the same
                                        // "requestedDoc" key but cast it to ResponseDoc.
                                        ResponseDoc myDataMsg = (ResponseDoc)syncMsg.wsResponses["requestedDoc"];

                                        ((MyDATAAadeSubmitWindow)wsCmd.data["WSCaller"]).MyDATAInvoiceSent(myDataMsg);
                                    });
                                }
                                else if (wsCmd.data["WSCaller"] is ISearchReceipts)
                                {
                                    runFun_WithDispatcher(() => {
                                        ResponseDoc myDataMsg = (ResponseDoc)syncMsg.wsResponses["requestedDoc"];

                                        ((ISearchReceipts)wsCmd.data["WSCaller"]).setMyDATASubmitResult(myDataMsg);
                                    });
                                }
                            });
                        }
                        break;
                    case AlvarelWS_OPERATION.WS_OPERATION_MYDATA_INVOICE_CANCEL:
                        {
                            runFun_WithDispatcher(() => {
                                if (wsCmd.data["WSCaller"] is MyDATAAadeTransmittedWindow)
                                {
                                    // The transmitted-invoices window is given null, while the
                                    // receipts search below receives the ResponseDoc.
                                    runFun_WithDispatcher(() => {
                                        ((MyDATAAadeTransmittedWindow)wsCmd.data["WSCaller"]).MyDATAInvoiceCancelSuccess(null);
                                    });
                                }
                                else if (wsCmd.data["WSCaller"] is ISearchReceipts)
                                {
                                    runFun_WithDispatcher(() => {
                                        ResponseDoc myDataMsg = (ResponseDoc)syncMsg.wsResponses["requestedDoc"];

                                        ((ISearchReceipts)wsCmd.data["WSCaller"]).MyDATAInvoiceCancelSuccess(myDataMsg);
                                    });
                                }
                            });
                        }
                        break;
                }

            }

            catch (Exception e)
            {
                // Any exception from the call, a cast, a key lookup or a callback is wrapped and
                // handed to the "UIPolicy" policy, and then a generic error box is shown with no
                // owner.
                ExceptionPolicy.HandleException(new ApplicationException("Ooooops we did it again. !!! =>", e), "UIPolicy");
                ShowMessageBoxFromThread("Συνέβη κάποιο λάθος.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand, null);
            }

            finally
            {
                if (bShowBlockUI)
                {
                    setGlobalBusyIndicator(false);
                }
            }


        }
        /// <summary>
        /// Runs the action synchronously on the program's UI thread, where the windows it reaches
        /// live, whichever thread the service call ran on (without an application, on the calling
        /// thread's dispatcher).
        /// </summary>
        public static void runFun_WithDispatcher(Action act)
        {
            (Application.Current != null ? Application.Current.Dispatcher : Dispatcher.CurrentDispatcher).Invoke(act);
        }

        /// <summary>
        /// Runs a general command (prescriptions, referrals, visits, treatment protocols) through
        /// AlvarelWS.runOperation. It has the same shape as the MyDATA overload: busy indicator,
        /// synchronous call, an error branch that returns early, an optional success message, then
        /// a per-operation callback to "WSCaller". Errors are split into Pass_expired_ErrorObj and
        /// all others, and this method itself shows no message on the error path.
        /// </summary>
        public static void RunWS(AlvarelWS_CMD ws_Cmd, bool bShowBlockUI, bool showMsgOnSuccess)
        {
            try
            {
                if (bShowBlockUI)
                {
                    setGlobalBusyIndicator(true);
                    setBlockUIMessageByOperation(ws_Cmd.wsOperation);
                }
                    
                WsResponseToUI syncMsg = AlvarelWS.runOperation(ws_Cmd);

                if (syncMsg.hasError()) // very important !!
                {
                    // For an expired-pass error, the prescription and referral operations are
                    // routed to their editors' validation callbacks, and unlisted operations do
                    // nothing.
                    if (syncMsg.getError().GetType() == typeof(Pass_expired_ErrorObj))
                    {
                        switch (ws_Cmd.wsOperation)
                        {
                            //User Settings in-valid credentials
                            case AlvarelWS_OPERATION.WS_OPERATION_E_PRESCRIPTION_WRONG_LOGIN:

                                if (ws_Cmd.data["WSCaller"] is ISettings)
                                {

                                    runFun_WithDispatcher(() => {
                                        ((ISettings)ws_Cmd.data["WSCaller"]).EPrescriptionPassValidated(false);
                                    });

                                }

                                break;

                            // Both the consumables window and the questionnaire control are sent
                            // ErrorAMKAGiven on the UI thread.
                            case AlvarelWS_OPERATION.WS_OPERATION_DAPI_CONSUMABLES_PRESCRIBE:


                                if (ws_Cmd.data["WSCaller"] is EKPYConsumablesWindow)
                                {
                                    runFun_WithDispatcher(() => {
                                        ((EKPYConsumablesWindow)ws_Cmd.data["WSCaller"]).ErrorAMKAGiven();

                                    });

                                }

                                break;

                            case AlvarelWS_OPERATION.WS_OPERATION_SEND_PATIENT_QUESTIONNAIRE:

                                if (ws_Cmd.data["WSCaller"] is UCPatientQuestionnaire)
                                {
                                    runFun_WithDispatcher(() => {

                                        ((UCPatientQuestionnaire)ws_Cmd.data["WSCaller"]).ErrorAMKAGiven();

                                    });

                                }

                                break;


                            // The active-visit lookup reports null to the caller, through the same
                            // callback the success path uses to deliver the found visit.
                            case AlvarelWS_OPERATION.WS_OPERATION_GET_ACTIVE_VISIT_BY_AMKA:


                                runFun_WithDispatcher(() => {

                                    if (ws_Cmd.data["WSCaller"] is IGetActiveVisit)
                                    {
                                        ((IGetActiveVisit)ws_Cmd.data["WSCaller"]).ActiveVisitRetrieved(null);
                                    }
                                });

                                break;

                            // All eight prescription-changing operations share one response, so
                            // the prescription editor is asked for AskMobileForValidation.
                            case AlvarelWS_OPERATION.WS_OPERATION_INSERT_EKAA_PRESCRIPTIONS_DAMAGE:
                            case AlvarelWS_OPERATION.WS_OPERATION_UPDATE_EKAA_PRESCRIPTIONS:
                            case AlvarelWS_OPERATION.WS_OPERATION_CANCEL_E_PRESCRIPTIONS:
                            case AlvarelWS_OPERATION.WS_OPERATION_SEND_PRESCRIPTIONS_DAMAGE:
                            case AlvarelWS_OPERATION.WS_OPERATION_PLHRWNEI_PRESCRIPTIONS:
                            case AlvarelWS_OPERATION.WS_OPERATION_CANCEL_PLHRWNEI_PRESCRIPTION:
                            case AlvarelWS_OPERATION.WS_OPERATION_ŚEND_PRESCRIPTION_TO_PATIENT_PROPOSAL:
                            case AlvarelWS_OPERATION.WS_OPERATION_EKAA_VALIDATE_INSURRED:


                                runFun_WithDispatcher(() => {

                                    if (ws_Cmd.data["WSCaller"] is IEditPrescription)
                                    {
                                        ((IEditPrescription)ws_Cmd.data["WSCaller"]).AskMobileForValidation();
                                    }

                                });

                                break;

                            // Two-month inserts and chronic inserts each get their own editor
                            // callback instead of the shared validation request.
                            case AlvarelWS_OPERATION.WS_OPERATION_ΙNSERT_EKAA_PRESCRIPTIONS_TWO_MONTH:


                                runFun_WithDispatcher(() => {

                                    if (ws_Cmd.data["WSCaller"] is IEditPrescription)
                                    {
                                        ((IEditPrescription)ws_Cmd.data["WSCaller"]).InvalidTwoMonthPrescription();
                                    }

                                });
                                break;

                            case AlvarelWS_OPERATION.WS_OPERATION_INSERT_PRESCRIPTIONS_CHRONIC_EKAA:

                                runFun_WithDispatcher(() => {

                                    if (ws_Cmd.data["WSCaller"] is IEditPrescription)
                                    {
                                        ((IEditPrescription)ws_Cmd.data["WSCaller"]).UnsupportedRepeatTypePrescription();
                                    }

                                });

                                break;


                            case AlvarelWS_OPERATION.WS_OPERATION_SEND_REFERRAL_TO_PATIENT:
                            case AlvarelWS_OPERATION.WS_OPERATION_UPDATE_REFERRAL:
                                
                                runFun_WithDispatcher(() => {

                                    if (ws_Cmd.data["WSCaller"] is IEditReferral)
                                    {
                                        ((IEditReferral)ws_Cmd.data["WSCaller"]).AskMobileForValidation();
                                    }

                                });

                                break;


                        }
                    }
                    else
                    {
                        // For every other error, some operations still notify their caller with
                        // the same callbacks the success path uses, such as EKAAPatientCreated,
                        // ProtocolStepDeleted and IntolerancesSaved. Unlisted operations do
                        // nothing.
                        switch (ws_Cmd.wsOperation)
                        {
                            //User Settings in-valid credentials
                            case AlvarelWS_OPERATION.WS_OPERATION_E_PRESCRIPTION_WRONG_LOGIN:

                                if (ws_Cmd.data["WSCaller"] is ISettings)
                                {
                                    runFun_WithDispatcher(() => {
                                        ((ISettings)ws_Cmd.data["WSCaller"]).EPrescriptionPassValidated(false);

                                    });

                                }

                                break;


                            //--------------->save_amka_drug part
                            case AlvarelWS_OPERATION.WS_OPERATION_SET_AMKA_DRUG:
                                runFun_WithDispatcher(() => {

                                    if (ws_Cmd.data["WSCaller"] is CreateEKAAPatientWindow)
                                    {
                                        ((CreateEKAAPatientWindow)ws_Cmd.data["WSCaller"]).EKAAPatientCreated();
                                    }

                                });

                                break;
                                

                            case AlvarelWS_OPERATION.WS_OPERATION_DELETE_TREATMENT_PROTOCOL_STEP:
                                runFun_WithDispatcher(() => {
                                    if (ws_Cmd.data["WSCaller"] is IDeleteTreatmentProtocolStep)
                                    {
                                        ((IDeleteTreatmentProtocolStep)ws_Cmd.data["WSCaller"]).ProtocolStepDeleted();
                                    }
                                });
                                break;

                            case AlvarelWS_OPERATION.WS_OPERATION_TREATMENT_PROTOCOL_STEP_SUBMIT:
                                runFun_WithDispatcher(() => {
                                    // As on the success path, the submit operation passes true and
                                    // the just-saved operation passes false to
                                    // treatmentProtocolStepSubmitted.
                                    if (ws_Cmd.data["WSCaller"] is ISetTreatmentProtocolWizardData)
                                    {
                                        ((ISetTreatmentProtocolWizardData)ws_Cmd.data["WSCaller"]).treatmentProtocolStepSubmitted(true);
                                    }
                                });
                                break;

                            case AlvarelWS_OPERATION.WS_OPERATION_TREATMENT_PROTOCOL_STEP_JUST_SAVED:
                                runFun_WithDispatcher(() => {
                                    if (ws_Cmd.data["WSCaller"] is ISetTreatmentProtocolWizardData)
                                    {
                                        ((ISetTreatmentProtocolWizardData)ws_Cmd.data["WSCaller"]).treatmentProtocolStepSubmitted(false);
                                    }
                                });
                                break;

                            case AlvarelWS_OPERATION.WS_OPERATION_TREATMENT_PROTOCOL_SAVE_INTOLERANCES:
                                runFun_WithDispatcher(() => {
                                    if(ws_Cmd.data["WSCaller"] is TreatmentProtocolIntolerancesWindow)
                                    {
                                        ((TreatmentProtocolIntolerancesWindow)ws_Cmd.data["WSCaller"]).IntolerancesSaved();
                                    }
                                });

                                break;
                        }
                    }

                    // After any error the method stops here, so neither the success message nor
                    // the success callbacks run.
                    return;
                }

                if (showMsgOnSuccess)
                {
                    ShowMessageBoxFromThread(syncMsg.getUserMsg(), "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Asterisk, null);
                }

                // Dispatches the result on success. Some cases go through the dispatcher, while
                // others run their callback on the calling thread.
                switch (ws_Cmd.wsOperation)
                {
                    //User Settings in-valid credentials
                    case AlvarelWS_OPERATION.WS_OPERATION_E_PRESCRIPTION_WRONG_LOGIN:

                        if (ws_Cmd.data["WSCaller"] is ISettings)
                        {

                            runFun_WithDispatcher(() => {
                                ((ISettings)ws_Cmd.data["WSCaller"]).EPrescriptionPassValidated(true);

                            });

                        }

                        break;

                    // The patient found for a consumables opinion goes to the window through the
                    // WI_getPatient handler (EKPYConsumablesWindow.setPatientInfo).
                    case AlvarelWS_OPERATION.WS_OPERATION_DAPI_CONSUMABLES_PRESCRIBE:
                        // The method group is bound to a new WsReplyHandlers that carries this
                        // command and its response, and Invoke runs it on the UI thread.
                        runFun_WithDispatcher(new WsReplyHandlers { commandCallbacks = new WsCommandCallbacks { ws_Cmd = ws_Cmd }, syncMsg = syncMsg }.NotifyPatientRetrieved);
                        break;

                    // On success this operation calls MyDATAInvoiceCancelSuccess(null) on the
                    // transmitted-invoices window.
                    case AlvarelWS_OPERATION.WS_OPERATION_ADD_MESSAGE_FROM_APP:

                        runFun_WithDispatcher(() => {

                            if (ws_Cmd.data["WSCaller"] is eDoctor.Forms.MyDATAAadeTransmittedWindow)
                            {
                                ((eDoctor.Forms.MyDATAAadeTransmittedWindow)ws_Cmd.data["WSCaller"]).MyDATAInvoiceCancelSuccess(null);

                            }

                        });

                        break;

                    case AlvarelWS_OPERATION.WS_OPERATION_GET_ACTIVE_VISIT_BY_AMKA:

                        runFun_WithDispatcher(() => {

                            // The "as" cast yields null when the stored value is not a
                            // SynthDataLight, and that null is what the caller receives.
                            SynthDataLight syntDataLight = syncMsg.wsResponses["SynthDataLight"] as SynthDataLight;

                            if (ws_Cmd.data["WSCaller"] is IGetActiveVisit)
                            {

                                /* Or {SynthDataLight} can be null, or empty, if an active view is not found. */

                                ((IGetActiveVisit)ws_Cmd.data["WSCaller"]).ActiveVisitRetrieved(syntDataLight);

                            }


                        });

                        break;

                    case AlvarelWS_OPERATION.WS_OPERATION_INSERT_EKAA_PRESCRIPTIONS_DAMAGE:
                    case AlvarelWS_OPERATION.WS_OPERATION_UPDATE_EKAA_PRESCRIPTIONS:
                    case AlvarelWS_OPERATION.WS_OPERATION_CANCEL_E_PRESCRIPTIONS:
                    case AlvarelWS_OPERATION.WS_OPERATION_SEND_PRESCRIPTIONS_DAMAGE:
                    case AlvarelWS_OPERATION.WS_OPERATION_PLHRWNEI_PRESCRIPTIONS:
                    case AlvarelWS_OPERATION.WS_OPERATION_CANCEL_PLHRWNEI_PRESCRIPTION:
                    case AlvarelWS_OPERATION.WS_OPERATION_ŚEND_PRESCRIPTION_TO_PATIENT_PROPOSAL:
                    case AlvarelWS_OPERATION.WS_OPERATION_EKAA_VALIDATE_INSURRED:


                        // The caller's type is checked on the calling thread before dispatch, and
                        // the editor's handler receives the whole response object.
                        if (ws_Cmd.data["WSCaller"] is IEditPrescription)
                        {
                            runFun_WithDispatcher(() => {

                                ((IEditPrescription)ws_Cmd.data["WSCaller"]).EPrescriptionOperationHandler(syncMsg);

                            });

                        }

                        break;


                    case AlvarelWS_OPERATION.WS_OPERATION_SEND_REFERRAL_TO_PATIENT:
                    case AlvarelWS_OPERATION.WS_OPERATION_UPDATE_REFERRAL:
                        if (ws_Cmd.data["WSCaller"] is IEditReferral)
                        {
                            runFun_WithDispatcher(() => {

                                ((IEditReferral)ws_Cmd.data["WSCaller"]).EReferralOperationHandler(syncMsg);

                            });

                        }

                        break;



                    //--------------->save_amka_drug part
                    case AlvarelWS_OPERATION.WS_OPERATION_SET_AMKA_DRUG:
                        if (ws_Cmd.data["WSCaller"] is CreateEKAAPatientWindow)
                        {
                            runFun_WithDispatcher(() => {

                            });

                        }

                        break;

                    case AlvarelWS_OPERATION.WS_OPERATION_I_PRESCRIPTION_ACTIVE_USER_BIND:
                        // The window's Convert_Click is subscribed to PropertyChanged of the
                        // static MoreOptionsWindowViewModel.viewModel, on the calling thread and
                        // only while a patient AMKA is set.
                        if (eDoctor.ViewModel.MainViewModel.PatientAMKA != null && ws_Cmd.data["WSCaller"] is eDoctor.Forms.MoreOptionsWindow)
                        {
                            eDoctor.ViewModel.MoreOptionsWindowViewModel.viewModel.PropertyChanged += ((eDoctor.Forms.MoreOptionsWindow)ws_Cmd.data["WSCaller"]).Convert_Click;
                        }
                        break;

                    // inQuota is toggled only here, once the service has taken the change; a failed
                    // update leaves it as it was.
                    case AlvarelWS_OPERATION.WS_OPERATION_UPDATE_VISIT_IN_QUOTA:
                        // The visit object is read from the "visit" key of the command data, and
                        // the flag is flipped on the calling thread.
                        if (ws_Cmd.data["WSCaller"] is IEditVisitInQuota)
                        {
                            ((VisitSummary)ws_Cmd.data["visit"]).inQuota = !((VisitSummary)ws_Cmd.data["visit"]).inQuota;
                        }

                        break;

                    case AlvarelWS_OPERATION.WS_OPERATION_DELETE_TREATMENT_PROTOCOL_STEP:
                        if (ws_Cmd.data["WSCaller"] is IDeleteTreatmentProtocolStep)
                        {
                            runFun_WithDispatcher(() => {
                                ((IDeleteTreatmentProtocolStep)ws_Cmd.data["WSCaller"]).ProtocolStepDeleted();
                            });
                        }
                        break;

                    case AlvarelWS_OPERATION.WS_OPERATION_TREATMENT_PROTOCOL_STEP_SUBMIT:
                        // The treatment-protocol callbacks from here on, except the step deletion
                        // and the questionnaire, are called directly on the calling thread,
                        // without the dispatcher.
                        if (ws_Cmd.data["WSCaller"] is ISetTreatmentProtocolWizardData)
                        {
                            ((ISetTreatmentProtocolWizardData)ws_Cmd.data["WSCaller"]).treatmentProtocolStepSubmitted(true);
                        }
                        break;

                    case AlvarelWS_OPERATION.WS_OPERATION_TREATMENT_PROTOCOL_STEP_JUST_SAVED:
                        if (ws_Cmd.data["WSCaller"] is ISetTreatmentProtocolWizardData)
                        {
                            ((ISetTreatmentProtocolWizardData)ws_Cmd.data["WSCaller"]).treatmentProtocolStepSubmitted(false);
                        }
                        break;

                    case AlvarelWS_OPERATION.WS_OPERATION_SEND_PATIENT_QUESTIONNAIRE:
                        if (ws_Cmd.data["WSCaller"] is UCPatientQuestionnaire)
                        {

                            runFun_WithDispatcher(() => {

                                ((UCPatientQuestionnaire)ws_Cmd.data["WSCaller"]).ErrorAMKAGiven();

                            });

                        }

                        break;

                    case AlvarelWS_OPERATION.WS_OPERATION_TREATMENT_PROTOCOL_SAVE_INTOLERANCES:
                        if (ws_Cmd.data["WSCaller"] is TreatmentProtocolIntolerancesWindow)
                        {
                            ((TreatmentProtocolIntolerancesWindow)ws_Cmd.data["WSCaller"]).IntolerancesSaved();
                        }

                        break;
                }

            }

            catch (Exception e)
            {
                string errorMessage = "Συνέβη κάποιο λάθος.";
                // Every exception is wrapped in an ApplicationException for the "UIPolicy" policy,
                // and the user sees only the generic error text without an owner window.
                ExceptionPolicy.HandleException(new ApplicationException("Ooooops we did it again. !!! =>", e), "UIPolicy");
                ShowMessageBoxFromThread(errorMessage, "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand, null);

            }

            finally
            {
                // The indicator is cleared here whether the method returned early, finished or
                // caught an exception, but only when this call raised it.
                if (bShowBlockUI)
                {
                    setGlobalBusyIndicator(false);
                }

            }
        }

    }



}
