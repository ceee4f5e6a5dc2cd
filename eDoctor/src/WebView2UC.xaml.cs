/*
 * A WPF user control hosts a WebView2 browser and drives several public web portals by injecting
 * JavaScript into them. doOperation picks a start address and a handler for the requested
 * operation. The matching *_OPERATION method stores the request in browserEvent, attaches a
 * NavigationCompleted handler that removes itself on first use, and loads the page; that handler
 * then fills the login form from the request's credentials. The eDAPI and EKPY flows go on after
 * login with chains of script calls that read tables, fill forms and click buttons, using
 * ValidatePageAsync to wait between steps until a JavaScript condition is true. State is shared
 * through fields: browserEvent holds the current request, loadingUrl is raised before a navigation
 * and cleared by Browser_NavigationCompleted, canDispose decides disposal after an eDAPI run, and
 * an overlay added by RunJsBlockCode or RunJSBlock covers the page until RemoveJSBlockCode takes
 * it away.
 */
using Common.Logging;
using eDoctor;
using eDoctor.Repositories;
using eDoctor.Synt;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Utilities;
using Utilities.Common.Beans;

namespace eDoctor
{
    /// <summary>
    /// Interaction logic for WebView2UC.xaml
    /// </summary>
    public partial class WebView2UC : UserControl
    {
        /// <summary>
        /// The request currently being served. It is set by the second constructor, by each
        /// *_OPERATION method and by EKPY_Operation, and read later by the NavigationCompleted
        /// handlers and the eDAPI and EKPY steps for credentials, operation kind and form data.
        /// Starting a new operation before an earlier one finishes replaces the request for every
        /// handler that has not run yet.
        /// </summary>
        private Synt.Operations browserEvent { get; set; }      
        #region Fields

        /// <summary>
        /// Logger for the EKPY steps. It is assigned inside EKPYAutomation before AddEkpyMaterials
        /// writes to it, and because it is static every instance of the control shares it.
        /// </summary>
        private static ILog loggerEkpy;
        /// <summary>
        /// Navigation flag. It starts true and is set true by LoadUrlTask, LoadUrlAsync,
        /// LogIn_EDAPI and LoginEKPY just before they navigate. Browser_NavigationCompleted sets it
        /// false. WaitForNavigationAsync polls it, so the completion of any navigation ends a wait,
        /// not only the navigation that the waiter started.
        /// </summary>
        private bool loadingUrl = true;
        /// <summary>
        /// The embedded browser, created by InitializeBrowser. Its CoreWebView2 can be used only
        /// after EnsureCoreWebView2Async completes, so script-running members either await that
        /// call first or run from a NavigationCompleted handler.
        /// </summary>
        public WebView2 webView;
        private bool canGoBack;
        private bool canGoForward;
        private string MainTitle;
        /// <summary>
        /// Only LoadUrlTask writes this field, and it appends the loading suffix on every call.
        /// </summary>
        private string Title;
        private IDataContext _dataContext;
        /// <summary>
        /// Set false when an eDAPI sync or multi-insert starts, and set true only when that step
        /// completes without an exception. EDAPI_LOGGED_IN disposes the browser when it ends true.
        /// </summary>
        public bool canDispose = false;

        #endregion
        #region Methods
        #region Modes       
        /// <summary>
        /// InitializeBrowser is called without awaiting. It assigns webView before its first await,
        /// so the control already exists when it becomes the DataContext and is added to the grid.
        /// The runtime environment and the navigation handlers are attached later, when those
        /// awaits finish.
        /// </summary>
        public WebView2UC()
        {
            InitializeComponent();
            InitializeBrowser();
            this.DataContext = webView;            
            grid.Children.Add(webView);
            this.UpdateLayout();
        }

        /// <summary>
        /// Same setup as the parameterless constructor, then the given request is kept in
        /// browserEvent. No navigation starts here.
        /// </summary>
        public WebView2UC(Synt.Operations ex)
        { 
            InitializeComponent();
            InitializeBrowser();        
            this.DataContext = webView;          
            grid.Children.Add(webView);
            this.browserEvent = ex;
            this.UpdateLayout();
        }    
        //Initialize WebBrowser
        private async Task InitializeBrowser()
        {
            try
            {
                //Setup Browser
                webView = new WebView2();                 
                // The runtime is loaded from a WebView2 folder under the application's base
                // directory rather than from an installed runtime, so that folder has to be
                // present beside the executable.
                string myFolderPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"WebView2"); 
                var task = Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(browserExecutableFolder: myFolderPath);
                var _env = await task;
                // The custom environment has to reach the control before its core is created.
                // After this point the two navigation handlers are attached, and from then on
                // every navigation updates the address bar and loadingUrl.
                await webView.EnsureCoreWebView2Async(_env);                
                webView.NavigationCompleted += Browser_NavigationCompleted;
                webView.NavigationStarting += Browser_NavigationStarted;
                

            }
            catch (Exception ex)
            {
                // Failures while creating the environment or the core are only written to the
                // console. The constructor that started this call is not told about them.
                Console.WriteLine(ex);
            }

        }
      
       
        /// <summary>
        /// Shows the target address as soon as a navigation begins, before it is known whether the
        /// navigation will succeed.
        /// </summary>
        private void Browser_NavigationStarted(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            this.addressBar.Text=e.Uri;
        }

        /// <summary>
        /// Runs for every completed navigation, successful or failed, because IsSuccess is not
        /// examined. Clearing loadingUrl here is what releases WaitForNavigationAsync.
        /// </summary>
        private void Browser_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            this.loadingUrl = false;
            // Source is read after completion, so it is the address actually reached, including
            // any redirect.
            Model_OnUrlChanged(webView.Source.ToString());
        }

        //Change browser url
        private void Model_OnUrlChanged(string url)
        {
            if (!webView.CanGoBack)
            {this.canGoBack = false;}
            else
            {this.canGoBack = true;}

            if (!webView.CanGoForward)
            {this.canGoForward = false;}
            else 
            {this.canGoForward = true;}
            
        }


        #region Browser dispose logic
        /// <summary>
        /// Disposes the browser at once. Any later call that touches webView runs against a
        /// disposed control.
        /// </summary>
        public void DisposeBrowser()
        {
            webView.Dispose();
        }

        /// <summary>
        /// Returns a handler for a window's Closed event that disposes the browser. The caller
        /// attaches the returned delegate itself.
        /// </summary>
        public EventHandler Window_Closed()
        {
            return (sender, e) =>
           {
               webView.Dispose();
           };
        }

        #endregion
        #endregion

        #region Browser Buttons logic
        //Go forward
        public void browserForwardButton(Object sender, RoutedEventArgs e)
        {
            // The CanGoForward check makes the button do nothing when there is no forward history.
            if (webView.CanGoForward)
            {
                webView.GoForward();
            }
        }

        //Go back
        public void browserBackButton(Object sender, RoutedEventArgs e)
        {
            // The CanGoBack check makes the button do nothing when there is no back history.
            if (webView.CanGoBack)
            {
                webView.GoBack();
            }
        }

        //Refresh page(does not actually refresh it, reloads the url)
        public void refreshPage(Object sender, RoutedEventArgs e)
        {            
                webView.Reload();           
        }

        //Print the current page
        public async void printPage(Object sender, RoutedEventArgs e)
        {
            // async void because this is a button handler. It only awaits PrintPage.
            await PrintPage();
        }       
        #endregion

        #region Browser Zoom
        //Zoom in/out with the button controls
        public void changeZoom(object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            // The slider can raise ValueChanged while InitializeComponent is still applying XAML
            // values, before webView or the percentage text exist. The null checks let such early
            // calls pass without effect.
            if (webView != null)
            {
                this.changeZoomBrowser(e.NewValue);
                
                if (zoomPercentangeTxt != null)
                {                   
                    this.updatePercentageTextAndSlider();
                }
            }
        }
        //Change the browser zoom with the minus and plus buttons attached to the browser UC
        public void changeZoomBrowser(double x)
        {
            //Minimum zoom = 50%
            //Maximum zoom = 150%
            //At the begining zoom = 100 %
            if (x == 0.0) { return; }
            // A value of 0 returns before this line. Any other value is applied as given; only
            // increaseZoomBrowser and decreaseZoomBrowser enforce the 0.5 to 1.5 bounds.
            webView.ZoomFactor = x;
        }
        public void decreaseZoom(object sender, RoutedEventArgs e)
        {
            if (webView != null)
            {
                // A step of 0.1 is ten percentage points.
                this.decreaseZoomBrowser(0.1);
                if (zoomPercentangeTxt != null)
                { this.updatePercentageTextAndSlider(); }

            }
        }
        public void increaseZoom(object sender, RoutedEventArgs e)
        {
            if (webView != null)
            {
                this.increaseZoomBrowser(0.1);


                if (zoomPercentangeTxt != null)
                { this.updatePercentageTextAndSlider(); }
            }
        }
        /// <summary>
        /// Clamps at 1.5. From 1.45 a step of 0.1 would give 1.55, so the factor is set to exactly
        /// 1.5; from 1.0 the same step gives 1.1.
        /// </summary>
        public void increaseZoomBrowser(double x)
        {   
            if(webView.ZoomFactor + x >= 1.5)
            {
                webView.ZoomFactor = 1.5;
                return;
            }
            webView.ZoomFactor = webView.ZoomFactor + x;
        }

        /// <summary>
        /// Mirror of increaseZoomBrowser with a floor of 0.5. From 0.55 a step of 0.1 would reach
        /// 0.45, so 0.5 is set instead.
        /// </summary>
        public void decreaseZoomBrowser(double x)
        {
          
            if(webView.ZoomFactor - x <= 0.5)
            {
                webView.ZoomFactor = 0.5;
                return;
            }
            webView.ZoomFactor = webView.ZoomFactor - x;

        }
        /// <summary>
        /// Returns to a factor of 1, which updatePercentageTextAndSlider shows as 100%.
        /// </summary>
        public void resetZoom(object sender, RoutedEventArgs e)
        {
            if (webView != null)
            {
                this.changeZoomBrowser(1);
                this.updatePercentageTextAndSlider();
            }
        }
        #endregion

        #region Print function

        /// <summary>
        /// Opens the page's own print dialog by running window.print() once the core is ensured.
        /// Failures go to the PrintPolicy exception policy, not to the UI policy used elsewhere.
        /// </summary>
        public async Task PrintPage()
        {
            try
            {
                await webView.EnsureCoreWebView2Async();
                await webView.CoreWebView2.ExecuteScriptAsync("window.print();");

            }
            catch (Exception ex)
            {
                
                ExceptionPolicy.HandleException(ex, "PrintPolicy");
            }
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Starts LoadUrlTask without awaiting it, so this call returns before navigation starts
        /// and errors are handled inside LoadUrlTask. The *_OPERATION methods subscribe their
        /// NavigationCompleted handler before calling this.
        /// </summary>
        public void LoadUrl(string url)
        {
            LoadUrlTask(url);
        }

        /// <summary>
        /// Raises loadingUrl so that WaitForNavigationAsync will wait, appends the loading suffix
        /// to Title, and navigates once the core is ready. It finishes as soon as Navigate has been
        /// issued, not when the page has loaded.
        /// </summary>
        public async Task LoadUrlTask(string url)
        {
            this.loadingUrl = true;
            this.Title += "-ΦΟΡΤΩΣΗ";
            try
            {
                await webView.EnsureCoreWebView2Async();
                webView.CoreWebView2.Navigate(url);
            }
            catch (Exception ex)
            {
                
                ExceptionPolicy.HandleException(ex, "UIPolicy");
            }
        }

        // Waits until loadingUrl is cleared, which Browser_NavigationCompleted does when a
        // navigation completes.
        private async Task WaitForNavigationAsync()
        {
            // Checks once per second, so a caller resumes up to about a second after the
            // navigation completes. If loadingUrl is already false, it returns at once.
            while (this.loadingUrl)
            {
                await Task.Delay(TimeSpan.FromSeconds(1));
            }
        }

        /// <summary>
        /// Unlike LoadUrl, this waits for the navigation to complete and returns the document title
        /// with a leading dash, for example "-Home" for a page titled Home. Any exception makes it
        /// return an empty string.
        /// </summary>
        public async Task<string> LoadUrlAsync(string url)
        {
            string localTitle = "";
            this.loadingUrl = true;
            try
            {
                await webView.EnsureCoreWebView2Async();

                webView.CoreWebView2.Navigate(url);

                // loadingUrl was set to true above; the wait ends when the navigation completes.
                await WaitForNavigationAsync();

                localTitle = "-" + webView.CoreWebView2.DocumentTitle;
            }
            catch (Exception ex)
            {
                
                ExceptionPolicy.HandleException(ex, "UIPolicy");
            }
            return localTitle;
        }

        /// <summary>
        /// Turns the zoom factor into a percentage rounded to one decimal, which hides
        /// floating-point drift from repeated 0.1 steps. For example, 1.0 plus two steps is
        /// 1.2000000000000002, which rounds to 120 and is shown as "120%".
        /// </summary>
        public void updatePercentageTextAndSlider()
        {
            double x = webView.ZoomFactor;
            double y = Math.Round((x * 100), 1, MidpointRounding.ToEven);
            zoomPercentangeTxt.Text = y.ToString() + "%";
            // The slider gets back the factor that is already applied. If this raises changeZoom,
            // that handler sets the same zoom again and the slider value stays unchanged, so the
            // two handlers do not loop.
            zoomSlider.Value = x;
        }

        #endregion
        #endregion

        #region browser specific operations
        #region Operations
        /// <summary>
        /// Maps the requested operation to a start address and a handler, then runs the handler.
        /// Most cases use IDIKA_OPERATION with a fixed address. PERSONAL_HEALTH_FOLDER appends the
        /// visit id, and FRAIL_GROUP_VACC, HOUSE_VACC_CERTIFICATE and MEDICAL_CERTIFICATE append
        /// the patient's Amka. Both DAPI cases share one address; EDAPI_LOGGED_IN tells them apart
        /// later through browserEvent.operation.
        /// </summary>
        public void doOperation(Synt.Operations e)
        {
            // The switch only chooses the work. An operation without a case leaves this null, and
            // nothing happens.
            Action action = null;
            var titleToSet = "";
            var subtitle = "";
            switch (e.operation)
            {

                case Common.SyncOperation.SICK_ADMISSIONS_APP:
                    titleToSet = "Εφαρμογή Αναρρωτικών Αδειών";
                    subtitle = "Εφαρμογή Αναρρωτικών Αδειών";
                    // The lambda captures e, so the handler receives this request's credentials.
                    action = () => IDIKA_OPERATION(e, home_url_SickAdmissionsApp);
                    break;
                case Common.SyncOperation.PERSONAL_HEALTH_FOLDER:
                    titleToSet = "Ατομικός Ηλεκτρονικός Φάκελος Υγείας";
                    subtitle = "Ατομικός Ηλεκτρονικός Φάκελος Υγείας";
                    // The visit id is joined straight onto the address, which ends in a query
                    // parameter that takes it as its value.
                    action = () => IDIKA_OPERATION(e, home_url_PersonalHealthFolder + e.externalServicesCmd.VisitID);
                    break;
                case Common.SyncOperation.MEDICAL_CAR:
                    titleToSet = "Βεβαιώσεις για άδειες οδήγησης";
                    subtitle = "Βεβαιώσεις για άδειες οδήγησης";
                    action = () => IDIKA_OPERATION(e, home_url_MedicalCar);
                    break;
                case Common.SyncOperation.PREGNANCY:
                    titleToSet = "Βεβαίωση Κυοφορίας";
                    subtitle = "Βεβαίωση Κυοφορίας";
                    action = () => IDIKA_OPERATION(e, home_url_Pregnancy);
                    break;
                case Common.SyncOperation.MEDICAL_REQUEST:
                    titleToSet = "Αίτηση για χορήγηση Αντιικών & Μονοκλωνικών σε ασθενείς με Covid-19";
                    subtitle = "Αίτηση για χορήγηση Αντιικών & Μονοκλωνικών σε ασθενείς με Covid-19";
                    action = () => IDIKA_OPERATION(e, home_url_MedicalRequest);
                    break;
                case Common.SyncOperation.PERSONAL_HEALTH_STUDENT_FOLDER:
                    titleToSet = "Α.Δ.Υ.Μ";
                    subtitle = "Α.Δ.Υ.Μ";
                    action = () => IDIKA_OPERATION(e, home_url_PersonalHealthStudentFolder);
                    break;
                case Common.SyncOperation.ANTIFLU_CERTIFICATE:
                    titleToSet = "Μητρώο Αντιγρυπικού Εμβολιασμού";
                    subtitle = "Μητρώο Αντιγρυπικού Εμβολιασμού";
                    action = () => IDIKA_OPERATION(e, home_url_AntifluCertificate);
                    break;

                case Common.SyncOperation.CYSTIC_FIBROSIS:
                    titleToSet = "Εθνικό Μητρώο Ασθενών με Κυστική Ίνωση";
                    subtitle = "Εθνικό Μητρώο Ασθενών με Κυστική Ίνωση";
                    action = () => IDIKA_OPERATION(e, home_url_CysticFibrosis);
                    break;
                case Common.SyncOperation.KID_PATIENCE:
                    titleToSet = "Εθνικό Μητρώο Ασθενών Παιδικής Ηλικίας με Νεοπλασματικά Νοσήματα";
                    subtitle = "Εθνικό Μητρώο Ασθενών Παιδικής Ηλικίας με Νεοπλασματικά Νοσήματα";
                    action = () => IDIKA_OPERATION(e, home_url_KidPatience);
                    break;
                case Common.SyncOperation.COVID19_CERTIFICATE:
                    titleToSet = "Μητρώο Εμβολιασμού Covid-19";
                    subtitle = "Μητρώο Εμβολιασμού Covid-19";
                    action = () => IDIKA_OPERATION(e, home_url_Covid19Certificate);
                    break;

                case Common.SyncOperation.KIDS_CERTIFICATE:
                    titleToSet = "Εθνικό Μητρώο Εμβολιασμών Παιδιών και Εφήβων";
                    subtitle = "Εθνικό Μητρώο Εμβολιασμών Παιδιών και Εφήβων";
                    action = () => IDIKA_OPERATION(e, home_url_KidsCertificate);
                    break;
                case Common.SyncOperation.KEPPA:
                    titleToSet = "Εισηγητικοί Φάκελοι Παροχών ΚΕΠΑ";
                    subtitle = "Εισηγητικοί Φάκελοι Παροχών ΚΕΠΑ";
                    action = () => IDIKA_OPERATION(e, home_url_Keppa);
                    break;
                case Common.SyncOperation.MITROO_MYIKIS_ATROFIAS:
                    titleToSet = "Μητρώο Νωτιαίας Μυϊκής Ατροφίας";
                    subtitle = "Μητρώο Νωτιαίας Μυϊκής Ατροφίας";
                    action = () => IDIKA_OPERATION(e, home_url_Mitroo_myikis_atrofias);
                    break;
                case Common.SyncOperation.FRAIL_GROUP_VACC:
                    titleToSet = "Βεβαίωση Εμβολιασμού";
                    subtitle = "Βεβαίωση Εμβολιασμού";
                    // Amka is appended as-is to the end of the address.
                    action = () => IDIKA_OPERATION(e, home_url_GroupFrailVacc + e.externalServicesCmd.Amka);
                    break;
                case Common.SyncOperation.HOUSE_VACC_CERTIFICATE:
                    titleToSet = "Βεβαίωση Κατ' Οίκον Εμβολιασμού Covid-19";
                    subtitle = "Βεβαίωση Κατ' Οίκον Εμβολιασμού Covid-19";
                    action = () => IDIKA_OPERATION(e, home_url_HouseVaccCertificate + e.externalServicesCmd.Amka);
                    break;
                    
                case Common.SyncOperation.MEDICAL_CERTIFICATE:
                    titleToSet = "Βεβαίωση Κατ' Οίκον Εμβολιασμού Covid-19";
                    subtitle = "Βεβαίωση Κατ' Οίκον Εμβολιασμού Covid-19";
                    action = () => IDIKA_OPERATION(e, home_url_MedicalCertificate + e.externalServicesCmd.Amka);
                    break;
                case Common.SyncOperation.DAPI_SYNC:
                    titleToSet = "Συγχρονισμός με το eΔΑΠY";
                    subtitle = "Συγχρονισμός με το eΔΑΠY\"";
                    // EDAPI_OPERATION returns a Task that the lambda discards. The sync itself
                    // continues later in NavigationCompleted handlers.
                    action = () => EDAPI_OPERATION(e, home_url_Dapi);
                    break;
                case Common.SyncOperation.DAPI_INSERT_MULTI_VISITS:
                    titleToSet = "Καταχώρηση επισκέψεων στο eΔΑΠΥ";
                    subtitle = "Καταχώρηση επισκέψεων στο eΔΑΠΥ";
                    action = () => EDAPI_OPERATION(e, home_url_Dapi);
                    break;
                case Common.SyncOperation.INVOICE:
                    titleToSet = "Εφαρμογή Τιμολογίου ΑΑΔΕ";
                    subtitle = "Εφαρμογή Τιμολογίου ΑΑΔΕ";
                    action = () => AADE_OPERATION(e, home_url_Invoice);
                    break;
                case Common.SyncOperation.DAPI_CONSUMABLES_PRESCRIBE:                    
                        titleToSet = "Καταχώρηση Αναλωσίμων ΕΚΠΥ";
                        subtitle = "Καταχώρηση Αναλωσίμων ΕΚΠΥ";
                        // EKPY uses its own fixed address inside EKPY_Operation and reads its data
                        // from dapiConsumablesCmd rather than from externalServicesCmd.
                        action = () => EKPY_Operation(e);  
                    break;
                case Common.SyncOperation.PROSVASIS:
                    titleToSet = "Εφαρμογή Prosvasis Go";
                    subtitle = "Εφαρμογή Prosvasis Go";
                    action = () => PROSVASIS_OPERATION(e, home_url_Prosvasis);
                    break;

            }

            if (action != null)
            {
                // Runs synchronously only until the page load starts. Login and automation happen
                // in handlers raised by later NavigationCompleted events.
                action();                
            }                
        }

        #region AADE
        /// <param name="url">The target url which we want he api to go</param>
        public void AADE_OPERATION(Synt.Operations credentials, string url)
        {
            browserEvent = credentials;           
            webView.NavigationCompleted += OnLoadedAADE;
            LoadUrl(url);
        }

        /// <summary>
        /// The handler unsubscribes first, so later navigations, such as the one the login click
        /// causes, do not run the login again.
        /// </summary>
        private void OnLoadedAADE(object obj, CoreWebView2NavigationCompletedEventArgs args)
        {
            webView.NavigationCompleted -= OnLoadedAADE;
            // Takes the three login values from the invoiceCommand of the stored request.
            LogIn_AADE(browserEvent.invoiceCommand.username, browserEvent.invoiceCommand.vatNumber, browserEvent.invoiceCommand.subscriptionKey);
            
        }
        /// <summary>
        /// async void and started from an event handler, so no caller can await it or see its
        /// errors. It covers the page with the overlay, fills three fields found by name, waits for
        /// the document, submits by clicking, waits again and removes the overlay.
        /// </summary>
        public async void LogIn_AADE(string username, string vatNumber, string subscriptionKey)
        {
            RunJsBlockCode();

            //Fill the login fields with our values
            
            string script = "document.getElementsByName(\"UserName\")[0].value = " + JsonConvert.SerializeObject(username) + "; "
                        + "document.getElementsByName(\"VatNumber\")[0].value = " + JsonConvert.SerializeObject(vatNumber) + "; "
                        + "document.getElementsByName(\"SubscriptionKey\")[0].value = " + JsonConvert.SerializeObject(subscriptionKey) + "; ";
            // The script above passes each value through JsonConvert.SerializeObject, which turns
            // it into a quoted, escaped JavaScript string literal, so a quote or backslash in a
            // value cannot end the literal early.
            try
            {
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception ex)
            {
                
                ExceptionPolicy.HandleException(ex, "UIPolicy");
            }

            //Wait until the page is completed
            await ValidatePageAsync("document.readyState == 'complete'");

            // Submits by clicking the first element with the class button. The second readyState
            // wait lets the resulting page settle before the overlay is removed.
            script = "document.getElementsByClassName(\"button\")[0].click();";
            await webView.ExecuteScriptAsync(script);

            await ValidatePageAsync("document.readyState == 'complete'");

            RemoveJSBlockCode();
        }


        #endregion

        #region Prosvasis
        /// <summary>
        /// Same load-then-handle pattern as the other operations, with the credentials read later
        /// from certifiedProvider.
        /// </summary>
        public void PROSVASIS_OPERATION(Synt.Operations credentials, string url) {
            browserEvent = credentials;
            webView.NavigationCompleted += OnLoadedPROSVASIS;
            LoadUrl(url);
        }

        private void OnLoadedPROSVASIS(object obj, CoreWebView2NavigationCompletedEventArgs args)
        {
            webView.NavigationCompleted -= OnLoadedPROSVASIS;
            // Uses the email as the user name.
            LogIn_PROSVASIS(browserEvent.certifiedProvider.email, browserEvent.certifiedProvider.password);
        }

        /// <summary>
        /// Before filling, checks that both login fields exist: at most 5 checks, one second apart.
        /// If the fields never appear, five checks run over about five seconds, elementsFound stays
        /// false and one exception is reported through the UI policy. The fields are filled but no
        /// submit is clicked.
        /// </summary>
        public async void LogIn_PROSVASIS(string username, string password) {

            await webView.EnsureCoreWebView2Async();
            string script = "document.getElementById(\"webapptextfield-1027-inputEl\").value=" + JsonConvert.SerializeObject(username) + ";" +
                                   "document.getElementById(\"webapptextfield-1028-inputEl\").value=" + JsonConvert.SerializeObject(password) + ";";

            bool elementsFound = false;
            int maxRetries = 5;
            int retryCount = 0;
            int delayBetweenRetries = 1000;
                       
                while (!elementsFound && retryCount < maxRetries)
                {
                try
                {
                     string elementExists = "document.getElementById(\"webapptextfield-1027-inputEl\") != null && document.getElementById(\"webapptextfield-1028-inputEl\") != null;";
                    
                    string elementExistsResult = await webView.CoreWebView2.ExecuteScriptAsync(elementExists);
                    // Script results are JSON, so a boolean comes back as the bare text true. Any
                    // other text, including false, counts as not found and uses up an attempt.
                    if (elementExistsResult== "true")

                    {
                        await webView.CoreWebView2.ExecuteScriptAsync(script);
                        elementsFound = true;
                    }
                    else
                    {
                        retryCount++;
                        await Task.Delay(delayBetweenRetries); // Wait for 1 second before next attempt
                    }
                }catch(Exception ex)
                {
                    
                    // A check that throws also counts as an attempt, so exceptions use the same
                    // five retries.
                    ExceptionPolicy.HandleException(ex, "UIPolicy");
                    retryCount++;
                    await Task.Delay(delayBetweenRetries); // Wait for 1 second before next attempt
                }
            }
            //Handle error
            if (!elementsFound)
            {
                
                    // Reached only after every retry failed. The exception is created so it can be
                    // reported, not thrown.
                    ExceptionPolicy.HandleException(new Exception(@"Prosvasis Go elements not found when loading page."), "UIPolicy");
            }
        
           

        }

        #endregion

        #region IDIKA
        /// <summary>
        /// Same pattern as the other operations: keep the request, attach OnLoadedIDIKA, then load.
        /// </summary>
        public void IDIKA_OPERATION(Synt.Operations credentials, string url)
        {               
            
            browserEvent = credentials;
            webView.NavigationCompleted += OnLoadedIDIKA;
            LoadUrl(url);
        }

        private void OnLoadedIDIKA(object obj, CoreWebView2NavigationCompletedEventArgs args)
        {
            webView.NavigationCompleted -= OnLoadedIDIKA;
            // Credentials come from externalServicesCmd of the stored request.
            LogIn_IDIKA(browserEvent.externalServicesCmd.username, browserEvent.externalServicesCmd.password);
        }
        /// <summary>
        /// Fills both fields and clicks the submit button in one script, so the login is sent as
        /// soon as the handler runs. It does not wait for the fields to exist and does not check
        /// the outcome.
        /// </summary>
        public async void LogIn_IDIKA(string username, string password)
        {
            string script = "document.getElementsByName(\"username\")[0].value=" + JsonConvert.SerializeObject(username) + ";" +
                                   "document.getElementsByName(\"password\")[0].value=" + JsonConvert.SerializeObject(password) + ";" +
                                   "document.getElementById(\"buttonSubmit\").click();";

            try
            {
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception ex)
            {
                
                ExceptionPolicy.HandleException(ex, "UIPolicy");
            }

        }
        #endregion

        #region eDAPI
        /// <summary>
        /// Declared as async Task but awaits nothing. It stores the request, attaches OnLoadedEDAPI
        /// and starts loading. From there the chain runs OnLoadedEDAPI, then LogIn_EDAPI, then
        /// EDAPI_LOGGED_IN.
        /// </summary>
        public async Task EDAPI_OPERATION(Synt.Operations credentials, string url)
        {           
            
            browserEvent = credentials;
            webView.NavigationCompleted += OnLoadedEDAPI;
            LoadUrl(url);                       
        }

        /// <summary>
        /// Attached by OnLoadedEDAPI just before the login is submitted, so it runs on the first
        /// navigation completed after that. It removes itself, runs the sync or the multi-insert
        /// chosen by browserEvent.operation, and disposes the browser only when that step set
        /// canDispose true. Any exception that escapes the inner blocks is swallowed by the outer
        /// catch.
        /// </summary>
        private async void EDAPI_LOGGED_IN(object obj, CoreWebView2NavigationCompletedEventArgs args)
        {
            try
            {

                // Removed before any await, so the page changes caused by the sync itself do not
                // re-enter this handler.
                webView.NavigationCompleted -= EDAPI_LOGGED_IN;
                switch (browserEvent.operation)
                {
                    case Common.SyncOperation.DAPI_SYNC:
                        // Cleared before the work. A failure skips the line that sets it true, so
                        // the browser stays alive.
                        this.canDispose = false;
                        try
                        {
                            // The periods list comes back as a dictionary keyed by row index. The
                            // as cast works because ParseAllPeriodsFromDapi builds a
                            // Dictionary<string, string>.
                            IDictionary periodsData = await ParseAllPeriodsFromDapi();

                            IDictionary<string, string> periodsDataDic = periodsData as Dictionary<string, string>;

                            // The month to sync comes from syncDate in the stored request.
                            await this.retrieveAllVisitsForMonthFromDapi(periodsDataDic, (DateTime)browserEvent.externalServicesCmd.syncDate);
                            this.canDispose = true;

                        }
                        catch (Exception ex)
                        {
                            ExceptionPolicy.HandleException(ex, "UIPolicy");
                        }
                        finally
                        {
                            // Runs after success and after failure. When the main window shows a
                            // Page, that page is refreshed through its NavigationService.
                            if (Application.Current.MainWindow.Content is Page page) { 
                            page.NavigationService.Refresh();
                                }
                        }
                        break;

                    case Common.SyncOperation.DAPI_INSERT_MULTI_VISITS:
                        canDispose = false;
                        try
                        {
                            IDictionary periodsData = await ParseAllPeriodsFromDapi();

                            IDictionary<string, string> periodsDataDic = periodsData as Dictionary<string, string>;

                            // createPeriodsToDapi returns true when it opened at least one new
                            // period.
                            var periodFlag = await createPeriodsToDapi(periodsDataDic);
                            // If nothing was opened, the current month's period must already carry
                            // the status that isPeriodInInsertMode looks for. Otherwise the user
                            // is told, and the return leaves the whole handler, so the dispose
                            // check below is skipped while the finally block still refreshes the
                            // page.
                            if (!periodFlag)
                            {
                                // The first day of the current month, used only for its month and
                                // year.
                                DateTime currentDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

                                if (isPeriodInInsertMode(periodsDataDic, currentDate) == false)
                                {
                                    MessageBox.Show("Η περίοδος υποβολής είναι ΣΕ ΟΛΟΚΛΗΡΩΣΗ ΚΑΤΑΧΩΡΗΣΗΣ.\n" +
                                        "Επιστρέψτε την περίοδο υποβολής ΣΕ ΚΑΤΑΧΩΡΗΣΗ ΣΤΟΙΧΕΙΩΝ για να ολοκληρωθεί η ενέργεια.", "Ενημέρωση", MessageBoxButton.OK);
                                    return;
                                }
                            }

                            // Runs only when a period was just opened or the current month is
                            // already open for entry.
                            await this.insertVisitsToDapi();
                            canDispose = true;
                        }
                        catch (Exception ex)
                        {
                            ExceptionPolicy.HandleException(ex, "UIPolicy");
                        }
                        finally
                          {
                           if (Application.Current.MainWindow.Content is Page page) {
                                page.NavigationService.Refresh();
                            }                            
                          }
                        break;
                }
                // Shared by both cases. canDispose is true here only if the chosen step finished;
                // for any other operation value it keeps whatever it held before.
                if (canDispose)
                {
                    this.DisposeBrowser();
                }

            }
            catch (Exception)
            {
               
            }
        }
        /// <summary>
        /// Has the signature of a window Closing handler. It disposes the browser and leaves
        /// e.Cancel unchanged, so the window still closes.
        /// </summary>
        public void CleanUp(object sender, System.ComponentModel.CancelEventArgs e)
        {
            webView.Dispose();
        }
        #region DAPI Methods
        /// <summary>
        /// Collects every visit row of the selected month's visit periods and hands them to the
        /// rest of the application as virtual files. For each matching period it opens the visit
        /// list, runs the search and pages through the results, adding cleaned rows to allVisits.
        /// An empty result or the last page returns to the periods list so the next period row can
        /// be clicked. Afterwards it writes the rows with a header, logs out and tells the user.
        /// </summary>
        private async Task retrieveAllVisitsForMonthFromDapi(IDictionary<string, string> periodsData, DateTime syncDate)
        {
            IList<string> allVisits = new List<string>();
            // The quoted slash in the format forces a literal slash whatever the culture's date
            // separator is, so the text has the same form as the period rows it is compared with:
            // a two-digit month, a slash and a four-digit year.
            string syncForMonth = syncDate.ToString("MM'/'yyyy");

            // Both early exits show the same message and switch the main window to the visits
            // view. No file is written.
            if (periodsData.Count == 0)
            {
                string msgToShow = "Ολοκλήρωση επικοινωνίας με το ΔΑΠΥ για συγχρονισμό.\nΔεν υπάρχει καμια περίοδος για τον μήνα που επιλέξατε.";
                MessageBox.Show(msgToShow, "Ενημέρωση");
                goToVisitsView();
                return;
            }

            // A row counts for the month if its text contains the month text anywhere.
            if (periodsData.Where(row => row.Value.Contains(syncForMonth)).Count() == 0)
            {
                MessageBox.Show("Ολοκλήρωση επικοινωνίας με το ΔΑΠΥ για συγχρονισμό.\nΔεν υπάρχει καμια περίοδος για τον μήνα που επιλέξατε.", "Ενημέρωση");
                goToVisitsView();
                return;
            }

            // ElementAt walks the dictionary again on each call. The code relies on position i
            // matching the key, since ParseAllPeriodsFromDapi uses the row index as key. Only rows
            // for the month that contain the medical-visits link text and do not mention
            // Παραπεμπτικών are opened.
            for (int i = 0; i < periodsData.Count; i++) 
            {
                if (periodsData.ElementAt(i).Value.Contains(syncForMonth) && periodsData.ElementAt(i).Value.Contains("Εμφάνιση Ιατρικών Επισκέψεων") && !periodsData.ElementAt(i).Value.Contains("Παραπεμπτικών"))
                {
                    // The key replaces the # in the link id prefix. The doubled backslashes
                    // survive C# and JavaScript string escaping as one backslash before each
                    // colon, which jQuery needs so that it reads the id's colons literally. For
                    // key 2 the selector matches links whose id starts with
                    // submissionShow:submissionTable:2:.
                    string submission_detail_part = "submissionShow\\\\:submissionTable\\\\:#\\\\:".Replace("#", periodsData.ElementAt(i).Key);

                    await webView.CoreWebView2.ExecuteScriptAsync("    $(\"a[id^='" + submission_detail_part + "']\").filter(\"a:contains('Εμφάνιση Ιατρικών Επισκέψεων')\").click();    ");

                    // Waits until the document is loaded, no jQuery AJAX request is running
                    // ($.active is 0) and the search button exists.
                    await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0 && $(""#executeCriteriaBtn"").size()!=0");
                    // The overlay is added again after the page has changed.
                    RunJsBlockCode();

                    // this will check if period has uninsured visits which the system has to exclude while syncing. 
                    // If it has, the sync stops here...
                    string enterVisit = await webView.CoreWebView2.ExecuteScriptAsync(@"var enterVisit = undefined; enterVisit = $(""#contractCodeDesc"").text();");

                    // The script's value is the assignment's result, the text of
                    // #contractCodeDesc, returned as a JSON string.
                    if (enterVisit == null || enterVisit.ToString() == "undefined") { throw new Exception("Could not parse enterVisit. JS variable enterVisit is null. "); }


                    // The break leaves the period loop itself, so later periods are skipped too.
                    // The rows collected so far are still written below.
                    if(enterVisit.Contains("ΑΝΑΣΦΑΛΙΣΤΟΙ"))
                    {
                        break;
                    }
               

                    
                    // Starts the search that fills the results table the loop below pages through.
                    await webView.CoreWebView2.ExecuteScriptAsync(@" $(""#executeCriteriaBtn"").click(); ");

                    bool hasNext = true;
                    // One pass per results page. The flag is set from the page at the end of each
                    // pass, and an empty period breaks out directly.
                    while (hasNext)
                    {
                        await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0 && $(""#next"").size()!=0");
                        RunJsBlockCode();

                        // Stores three quoted strings in page globals: hasNext from whether the
                        // next button is disabled, isPeriodEmpty from the empty-table class, and
                        // periodNum from the submission code panel text. They are read back one at
                        // a time below.
                        string issueFetchingVisitsScript = @" 	var hasNext = undefined;  var isPeriodEmpty = undefined;  var periodNum = undefined;
															if( $(""#next"").hasClass(""ui-state-disabled"") == true ) 
															{
																hasNext = 'false';
															}
															else if( $(""#next"").hasClass(""ui-state-disabled"") == false )
															{
																hasNext = 'true';
															}
															else
															{
																hasNext = 'JS_PARSE_PROBLEM';
															}

															if( $(""#searchResultsTable_data"").hasClass(""ui-datatable-data-empty"") == true ) 
															{
																isPeriodEmpty = 'true';
															}
															else if( $(""#searchResultsTable_data"").hasClass(""ui-datatable-data-empty"") == false )
															{
																isPeriodEmpty = 'false';
															}

													periodNum = $(""#submissionCodePanel"").text();";

                        await webView.CoreWebView2.ExecuteScriptAsync(issueFetchingVisitsScript);

                        // The script first resets all three globals to undefined, so values left
                        // from a previous page cannot satisfy this wait.
                        await ValidatePageAsync(@"hasNext !=null && hasNext !=undefined && isPeriodEmpty !=null && isPeriodEmpty !=undefined && periodNum !=undefined");
                        object test = null;
                        object has_next = await webView.CoreWebView2.ExecuteScriptAsync(@"hasNext");
                        object is_period_empty = await webView.CoreWebView2.ExecuteScriptAsync(@"isPeriodEmpty");
                        test = await webView.CoreWebView2.ExecuteScriptAsync(@"periodNum");

                        // Results arrive JSON-encoded, for example true wrapped in quotes. The
                        // Contains tests accept either case before the quotes are stripped.
                        if (has_next == null || has_next.ToString() == "undefined") { throw new Exception("Could not parse hasNext. JS variable hasNext is null. "); }
                        if (has_next.ToString().Contains("FALSE") || has_next.ToString().Contains("TRUE") || has_next.ToString().Contains("false") || has_next.ToString().Contains("true"))
                        {
                            has_next = has_next.ToString().Replace("\"", "");

                            if (is_period_empty == null || (string)is_period_empty == "undefined") { throw new Exception("JS variable isPeriodEmpty is --> " + (is_period_empty == null ? "null" : is_period_empty.ToString())); }
                            // An empty period returns to the periods list and leaves the paging
                            // loop.
                            if (is_period_empty.ToString().ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "TRUE")
                            {
                                await showAllPeriodsFromDapi();
                                break;
                            }

                            // test still holds periodNum with its JSON quotes. Those quotes are
                            // removed from each row below, together with backslashes and tab-hash
                            // pairs.
                            IDictionary<string, string> currentPeriodVisits = await this.parseVisitsTableFromDapi((string)test);
                            foreach (var row in currentPeriodVisits)
                            {
                                // Trace: the input "P1"_a, a tab, then #b (quotes included) has no
                                // backslash to remove, loses its quotes, then loses the tab-hash
                                // pair, which leaves P1_ab.
                                var rowToCheck = row.Value.Replace(@"\", "");
                                rowToCheck = rowToCheck.Replace("\"", "");
                                rowToCheck = rowToCheck.Replace("\t#", "");
                                allVisits.Add(rowToCheck);
                            }

                            // For another page, the results body is emptied before next is
                            // clicked, so the following wait passes only once the next page's rows
                            // are rendered.
                            if (has_next.ToString().ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "TRUE")
                            {
                                await webView.CoreWebView2.ExecuteScriptAsync(@"    $(""#searchResultsTable_data"").html("""");  $(""#next"").click();    ");
                                await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0 &&  $(""#searchResultsTable_data"").children().size() !=0");
                            }
                            else if (has_next.ToString().ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "FALSE")
                            {
                                // After the last page the periods list is reopened, so the
                                // following matching period row can be clicked by its id.
                                await this.showAllPeriodsFromDapi();
                            }

                            // Convert.ToBoolean parses the unquoted true or false text. false ends
                            // the paging loop.
                            hasNext = Convert.ToBoolean(has_next);
                        }
                        else { throw new Exception("JS variable hasNext is --> " + has_next.ToString()); }
                    }
                }
            }

            // The name is the configured prefix, an underscore and the sync date as day, month and
            // year digits. The "_pre" file holds the rows and "_pre_h" a single header whose
            // columns are separated by #.
            string fileName = AppConfigManager.dapySyncResultsFileName + "_" + syncDate.ToString("ddMMyyyy");
            Utilities.Common.Beans.FilesEquivalentBean fBean = new Utilities.Common.Beans.FilesEquivalentBean();
            fBean.createVirtualFiles(
                fileName + "_pre",
                allVisits.ToList<Object>(),
                fileName + "_pre_h",
                new List<String>() { "A/A#Φορέας#Α.Μ.Α.#Α.Μ.Κ.Α.#Ονοματεπώνυμο#Ημ. Καταχώρησης#Ημ.Εξέτασης#Αιτ.Ποσό#Κατάσταση" }.Cast<Object>().ToList()
                );

            // Marks the data file as the primary one of the pair.
            fBean.primaryFileName = fileName + "_pre";

            // Navigates to the logout address. LoadUrl does not wait for this navigation to
            // finish.
            LoadUrl("https://eservices.eopyy.gov.gr/eEOPYY/faces/login.xhtml?logout=true");


            if (allVisits.Count == 0) { MessageBox.Show("Ολοκλήρωση επικοινωνίας με το ΔΑΠΥ για συγχρονισμό.\nΥπάρχει περίοδος για τον μήνα που επιλέξατε αλλά χωρίς δεδομένα.", "Ενημέρωση", MessageBoxButton.OK); }
            else { MessageBox.Show("Ολοκλήρωση επικοινωνίας με το ΔΑΠΥ για συγχρονισμό.\nΈνα μήνυμα για τα αποτελέσματα του συγχρονισμού θα εμφανιστεί.", "Ενημέρωση", MessageBoxButton.OK); }
            // MessageBox.Show blocks, so the bean is added to the shared collection only after the
            // user closes the message.
            AppConfigManager.virtualFilesBlockCol.Add(fBean);            
        }


        /// <summary>
        /// Navigates the main window's Page to VisitsView.xaml. When the main window holds no Page,
        /// nothing happens.
        /// </summary>
        private void goToVisitsView()
        {
            if (Application.Current.MainWindow.Content is Page page) {                
                page.NavigationService.Navigate(new Uri("VisitsView.xaml", UriKind.Relative)); 
            }
        }

        /// <summary>
        /// Converts any value to text and then to a JSON string literal that can go straight into a
        /// script. The number 12 becomes "12" with quotes, and an embedded double quote is escaped
        /// with a backslash. null becomes an empty quoted string, because Convert.ToString returns
        /// an empty string for a null object.
        /// </summary>
        private static string ToJsString(object value)
        {
            return JsonConvert.SerializeObject(Convert.ToString(value));
        }

        /// <summary>
        /// Returns JavaScript source, not an escaped value; the page calls CSS.escape itself when
        /// the script runs. Callers place this between "[data-label='" + and + "']" so the value
        /// becomes part of an attribute selector. For a name x, the page evaluates CSS.escape("x").
        /// </summary>
        private static string ToCssStringExpression(object value)
        {
            return "CSS.escape(" + ToJsString(value) + ")";
        }

        /// <summary>
        /// Strips backslashes and double quotes, which turns a JSON string result such as a quoted
        /// ΑΒ into plain ΑΒ. Null or empty input gives null.
        /// </summary>
        private string removeCharactersFromString(string tmp)
        {
            if (tmp != null && tmp.Length > 0)
            {
                tmp = tmp.Replace(@"\", "");
                tmp = tmp.Replace("\"", "");
                return tmp;
            }
            return null;
        }
       
        /// <summary>
        /// Enters each visit from dapiVisit into the site's visit form, one at a time. For each
        /// visit it refills the form until the site shows a surname for the AMKA, supplies a name
        /// if the site asks for one, saves or clears the form, and stores the site's message as the
        /// visit's result in a separate virtual file. The count of unregistered visits picks the
        /// closing message; any exception is printed and rethrown to EDAPI_LOGGED_IN.
        /// </summary>
        private async Task insertVisitsToDapi()
        {
            try {
                await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0 ");
                // Opens the entry form through the matching link. The following wait requires
                // #j_idt13 and the address field, which the visit loop uses.
                await webView.CoreWebView2.ExecuteScriptAsync(@"    $(""a:contains('Ασφαλισμένος σε Ελληνικό Φορέα')"").click();     ");
                await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0  && $(""#j_idt13"").size()!=0 && $(""#addressStreet"").size()!=0");

                RunJsBlockCode();

                int index = 1;
                var count = browserEvent.externalServicesCmd.dapiVisit.Count;
                // Counts visits whose outcome has the NOT_REGISTERED_ prefix, including AMKAs that
                // the site reports as ΑΝΥΠΑΡΚΤΟΣ.
                int notRegisteredCounter = 0;
                foreach (var visit in browserEvent.externalServicesCmd.dapiVisit)
                {
                    string fill_script = null;
                    string examinedLastnameLength;
                    // Repeats while the surname read back from the page is missing or empty,
                    // reloading the form between attempts.
                    do
                    {
                        // Old messages are emptied first, so the save-result wait further down
                        // reacts only to this visit's messages.
                        await webView.CoreWebView2.ExecuteScriptAsync(@"     $(""#display22"").html("""");   $(""#msgs22"").html("""");");
                        // Wait until the messages of the previous entries have been cleared
                        await ValidatePageAsync(@"$(""#display22"").children().size() == 0 && $(""#msgs22"").children().size() == 0");
                        // Calls idleDialog.hide() when #j_idt134 is shown. The wait that follows
                        // has an always-true condition, so it costs only one script round trip and
                        // the 10 ms delay.
                        await webView.CoreWebView2.ExecuteScriptAsync(@"    if($(""#j_idt134"").hasClass(""ui-overlay-visible"")==true){idleDialog.hide();}");
                        await ValidatePageAsync(@"true == true ");


                        // Fills date, time, the executed-status option, AMKA and address, with
                        // each value passed through ToJsString. Blurring the AMKA and street
                        // fields fires the page's handlers, which fill the surname the loop then
                        // checks. When NoPhysicalPresence is true, the covid19 checkbox is clicked
                        // and the prescription reference number is filled as well.
                        fill_script = @"  $(window).scrollTop($(document).height());" +
                                          @"    $(""#execDate"").val(" + ToJsString(visit.VisitDate) + @");" +
                                          @"    $(""#execTime"").val(" + ToJsString(visit.VisitTime) + @");" +
                                          @"    $(""#sheduleFlg"").val($(""#sheduleFlg"").find(""option:contains('Εκτελεσμένη')"" ).val());" +
                                          @"    $(""#examinedAmka"").val(" + ToJsString(visit.AMKA) + @");" +
                                          @"    $(""#addressStreet"").val(" + ToJsString(visit.Street) + @");" +
                                          @"    $(""#addressNo"").val(" + ToJsString(visit.StreetNum) + @");" +
                                          @"    $(""#zipCode"").val(" + ToJsString(visit.PostCode) + @");" +
                                          @"    $(""#city"").val(" + ToJsString(visit.City) + @");" +
                                          @"    $(""#phone"").val(" + ToJsString(visit.Telephone) + @");" +
                                          @"    $(""#examinedAmka"").blur();" + @"$(""#addressStreet"").blur();" +
                                        (visit.NoPhysicalPresence == true ? @" $(""#covid19_input"").click(); " : "") +
                                        (visit.NoPhysicalPresence == true ? @" $(""#prescriptReferNumberId"").val(" + ToJsString(visit.NoPhysicalPresencePrescNum) + ");" : "");

                        await webView.CoreWebView2.ExecuteScriptAsync(fill_script);

                        await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0 ");

                        // Adding '' turns the length into a string, so the script returns it
                        // JSON-encoded.
                        examinedLastnameLength = await webView.CoreWebView2.ExecuteScriptAsync(@"$(""#examinedLastname"").html().trim().length+'';");

                        // With no surname, the code pauses half a second, clears the form with
                        // #j_idt13, waits for an empty AMKA field, reloads the page and waits
                        // again before the next attempt.
                        if (examinedLastnameLength == null || examinedLastnameLength == "undefined" || examinedLastnameLength == "0")

                        {
                            System.Threading.Thread.Sleep(500);

                            await webView.CoreWebView2.ExecuteScriptAsync(@"    $(""#j_idt13"" ).click();     ");
                            await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0  && $(""#examinedAmka"").val().trim()=='' ");
                            await webView.CoreWebView2.ExecuteScriptAsync(@"    document.location.reload(true);   ");
                            await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0  && $(""#examinedAmka"").val().trim()=='' ");
                        }
                    }
                    while (examinedLastnameLength == null || examinedLastnameLength == "undefined" || examinedLastnameLength == "0");

                    // Reads the surname again. It comes back JSON-quoted, and
                    // removeCharactersFromString strips the quotes so it can be compared with the
                    // fixed texts below.
                    string examinedLastname = await webView.CoreWebView2.ExecuteScriptAsync(@"$(""#examinedLastname"").html().trim();");
                    examinedLastname = this.removeCharactersFromString(examinedLastname.ToString());

                    // When the surname area holds the prompt text, the add-AMKA dialog is opened
                    // and filled with the visit's surname and first name, then accepted. The wait
                    // ends when the prompt text has gone.
                    if (examinedLastname == "Εισάγετε το Ονομ/μο του Ασφαλισμένου")
                    {
                        await webView.CoreWebView2.ExecuteScriptAsync(@"    $(""#addAmka"" ).click();     ");
                        await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0  && $(""#j_idt141"").hasClass(""ui-overlay-visible"")==true   ");
                        await webView.CoreWebView2.ExecuteScriptAsync(@"   $(""#dlgAmkaForm\\:lastnameAmka"").val(" + ToJsString(visit.Eponimo) + @"); $(""#dlgAmkaForm\\:firstnameAmka"").val(" + ToJsString(visit.Onoma) + @");       $(""button[id^='dlgAmkaForm:j_idt']"").find(""span:contains('Αποδοχή')"").click();   ");
                        await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0  && $(""#examinedLastname"").html().trim()!='Εισάγετε το Ονομ/μο του Ασφαλισμένου' ");
                    }

                    object siteMsg = null;

                    // An AMKA shown as ΑΝΥΠΑΡΚΤΟΣ is not saved. The form is cleared and a
                    // NOT_REGISTERED_ outcome is built locally.
                    if (examinedLastname == "ΑΝΥΠΑΡΚΤΟΣ")
                    {
                        await webView.CoreWebView2.ExecuteScriptAsync(@"    $(""#j_idt13"" ).click();     ");
                        siteMsg = @"NOT_REGISTERED_" + "O AMKA είναι ΑΝΥΠΑΡΚΤΟΣ στο ΔΑΠΥ.";

                    }
                    else
                    {
                        await webView.CoreWebView2.ExecuteScriptAsync(@"    $(""#comndButtonSave"" ).click();     ");
                        // After saving, waits until either message area has text.
                        await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0 &&  ( $(""#msgs22"").text().length !=0  || $(""#display22"").text().trim().length !=0 )");
                        // Turns the page's messages into one value. Text in #msgs22 gets the
                        // NOT_REGISTERED_ prefix; otherwise the text of #display22 gets OK_.
                        // JS_PARSE_PROBLEM is the fallback, and the code below rejects it with an
                        // exception.
                        string remindingAmkaFields_script = @" 	var outcomeFlag = undefined;
															if( $(""#msgs22"").text().length !=0 ) 
															{
																outcomeFlag = 'NOT_REGISTERED_'+ $(""#msgs22"").text().trim();
															}
															else if( $(""#msgs22"").text().length ==0  && $(""#display22"").text().trim().length !=0 )
                                                            {
                                                                outcomeFlag = 'OK_'+ $(""#display22"").text().trim();
                                                            }
															else
															{
																outcomeFlag = 'JS_PARSE_PROBLEM';
															}";

                        await webView.CoreWebView2.ExecuteScriptAsync(remindingAmkaFields_script);

                        await ValidatePageAsync(@"outcomeFlag !=null && outcomeFlag !=undefined");
                        // outcomeFlag comes back as a JSON string, so msg keeps its surrounding
                        // quotes.
                        siteMsg = await webView.CoreWebView2.ExecuteScriptAsync(@"outcomeFlag");
                    }
                    // A not-registered outcome is counted and the form is cleared with #j_idt166
                    // not used; an OK_ outcome clicks #j_idt166. Either way, the next step waits
                    // for an empty AMKA field, which shows that the form is ready for the next
                    // visit.
                    if (siteMsg != null && siteMsg.ToString() != "undefined")
                    {
                        string msg = (string)siteMsg;

                        if (msg.Contains("NOT_REGISTERED_"))
                        {
                            notRegisteredCounter++;
                            await webView.CoreWebView2.ExecuteScriptAsync(@"    $(""#j_idt13"" ).click();     ");
                        }
                        else if (msg.Contains("OK_"))
                        {
                            await webView.CoreWebView2.ExecuteScriptAsync(@"    $(""#j_idt166"" ).click();     ");
                        }

                        else { throw new Exception("JS variable outcomeFlag is --> " + msg); }

                        await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0  && $(""#examinedAmka"").val().trim()=='' ");

                        // Line breaks are dropped, then each run of whitespace becomes one space.
                        // For example, "a\n  b" becomes "a  b" and then "a b".
                        msg = msg.Replace("\n", string.Empty);
                        visit.result = Regex.Replace(msg, @"\s+", " ").Trim();

                        // Each visit gets its own file, named from the configured prefix and the
                        // current time to the second, holding visit.DisplayData().
                        string fileName = AppConfigManager.dapyMultiInsertsResultsFileName + System.DateTime.Now.ToString("yyyyMMddHHmmss"); ;
                        string data = visit.DisplayData();
                        Utilities.Common.Beans.FilesEquivalentBean fBean = new Utilities.Common.Beans.FilesEquivalentBean();
                        fBean.createVirtualFile(fileName + "_pre", new List<String>() { data }.Cast<Object>().ToList());
                        fBean.primaryFileName = fileName + "_pre";
                        AppConfigManager.virtualFilesBlockCol.Add(fBean);


                        index++;
                    }
                    else
                    {
                        throw new Exception(@"Could not parse siteMsg. JS variable outcomeFlag is null. ");
                    }
                }

                // The wording follows the counter: 0 gives the all-registered text, 1 the singular
                // text, and 2 or more the plural text with the number.
                string eventMsg = "";
                if (notRegisteredCounter > 1)
                { eventMsg = "Ολοκλήρωση Καταχωρήσεων στο ΔΑΠΥ.\n " + notRegisteredCounter.ToString() + " επισκέψεις δεν μπόρεσαν να καταχωρηθούν."; }
                else if (notRegisteredCounter == 1)
                { eventMsg = "Ολοκλήρωση Καταχωρήσεων στο ΔΑΠΥ.\n " + notRegisteredCounter.ToString() + " επίσκεψη δεν μπόρεσε να καταχωρηθεί."; }
                else
                { eventMsg = "Ολοκλήρωση Καταχωρήσεων στο ΔΑΠΥ.\n Όλες οι επισκέψεις καταχωρήθηκαν."; }

                MessageBox.Show(eventMsg, "Ενημέρωση", MessageBoxButton.OK);
            }
            catch (Exception ex) {
                // The exception is printed and rethrown, so EDAPI_LOGGED_IN's catch sees the
                // failure and canDispose stays false.
                Console.WriteLine(ex);
                throw;
            }
        }
        /// <summary>
        /// True if any period row mentions the given month, in the same text form as the sync,
        /// together with the status text ΣΕ ΚΑΤΑΧΩΡΗΣΗ ΣΤΟΙΧΕΙΩΝ. An empty dictionary gives false.
        /// </summary>
        private bool isPeriodInInsertMode(IDictionary<string, string> periodsData, DateTime currentDate)
        {
            bool periodIsInInsertMode = false;
            foreach (var pair in periodsData)
            {
                if (pair.Value.Contains(currentDate.ToString("MM'/'yyyy"))
                    && pair.Value.Contains("ΣΕ ΚΑΤΑΧΩΡΗΣΗ ΣΤΟΙΧΕΙΩΝ"))
                {
                    periodIsInInsertMode = true;
                    break;
                }
            }
            return periodIsInInsertMode;
        }
        /// <summary>
        /// Opens a submission period for each of the last openPeriodsNum months, counting the
        /// current one, that has no period row yet. Rows that mention Παραπεμπτικών do not count as
        /// an existing period. Example: with openPeriodsNum 2 and only last month present in the
        /// table, row 0 stays "true", one period is opened for the current month, and the method
        /// returns true.
        /// </summary>
        private async Task<Boolean> createPeriodsToDapi(IDictionary<string, string> periodsData)
        {
            // The number of months to cover comes from the stored request.
            var openPeriodsNum = browserEvent.externalServicesCmd.openPeriodsNum;

            // Row i holds the month text in column 0 and an open-needed flag, "true" or "false",
            // in column 1. There are four rows.
            string[,] openPeriodsFor = new string[4, 2];

            DateTime currentDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

            for (int i = 0; i < openPeriodsNum; i++)
            {
                // Counts back i months from the first of this month. Starting on day 1 keeps
                // AddMonths from clamping month-end days.
                DateTime counterDate = currentDate.AddMonths(i * (-1));
                openPeriodsFor[i, 0] = counterDate.ToString("MM'/'yyyy");
                openPeriodsFor[i, 1] = "true";
            }

            for (int i = 0; i < openPeriodsNum; i++)
            {
                foreach (var pair in periodsData)
                {
                    // A month already has a period if any row mentions it without mentioning
                    // Παραπεμπτικών. The break stops at the first such row.
                    if (pair.Value.Contains(openPeriodsFor[i, 0]) && pair.Value.Contains("Παραπεμπτικών") == false)
                    {
                        openPeriodsFor[i, 1] = "false";
                        break;
                    }
                }
            }

            bool openedFlag = false;
            for (int i = 0; i < openPeriodsNum; i++)
            {
                if (openPeriodsFor[i, 1] == "true")
                {
                    openedFlag = true;
                    // Starts the period-creation form from its menu link.
                    await webView.CoreWebView2.ExecuteScriptAsync(@"    $(""a:contains('Δημιουργία Περιόδου Υποβολής')"").click();     ");
                    await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0");

                    // The overlay is added again after the page change, without awaiting.
                    RunJsBlockCode();

                    // Ticks the checkbox of the contracts-table row whose text is exactly ΙΑΤΡΙΚΗ
                    // ΕΠΙΣΚΕΨΗ, then opens the period dialog.
                    await webView.CoreWebView2.ExecuteScriptAsync(@"   $(""#contractForm\\:contractsTbl_data tr td div"").filter(function(){ return $(this).text() === 'ΙΑΤΡΙΚΗ ΕΠΙΣΚΕΨΗ';}).closest(""tr"").find(""div[class='ui-chkbox-box ui-widget ui-corner-all ui-state-default']"").click();      ");
                    await webView.CoreWebView2.ExecuteScriptAsync(@"   $(""button:contains('Άνοιγμα Περιόδου')"" ).click();   ");
                    await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0");

                    await webView.CoreWebView2.ExecuteScriptAsync(@"   $(""#openPeriodForm\\:statementTypeDlg2"").val($(""#openPeriodForm\\:statementTypeDlg2"").find(""option:contains('Κανονική')"" ).val());    ");
                    await webView.CoreWebView2.ExecuteScriptAsync(@"   $(""#openPeriodForm\\:submissiontTypeDlg2"").val($(""#openPeriodForm\\:submissiontTypeDlg2"").find(""option:contains('Καταχώρηση Στοιχείων')"" ).val());    ");
                    // The month comes from openPeriodsFor, in the same two-digit month, slash,
                    // year form that the table shows.
                    await webView.CoreWebView2.ExecuteScriptAsync(@"   $(""#openPeriodForm\\:submissionPeriodDlg"").val('" + openPeriodsFor[i, 0] + @"')    ");
                    await webView.CoreWebView2.ExecuteScriptAsync(@"   $(""button:contains('Άνοιγμα')"").not("":contains('Άνοιγμα Περιόδου')"").click();    ");
                    await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0");
                    await webView.CoreWebView2.ExecuteScriptAsync(@"   $(""#submissionShow\\:dialogNotice2"").find(""button:contains('OK')"").click();    ");
                    // Waits until the new month appears in the periods table before the loop goes
                    // on to the next month.
                    await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0 && $(""#submissionShow\\:submissionTable_data"").find(""div:contains('" + openPeriodsFor[i, 0] + @"')"").length!=0   ");


                }
            }
            return openedFlag;
        }


        /// <summary>
        /// Brings the browser to the submissions list and shows up to 300 periods on one page. If
        /// the first menu click does not reach submissions.xhtml, the alternative menu link is
        /// clicked until the address does. The table body is emptied before the page size changes,
        /// so the final wait passes only once fresh rows have been rendered.
        /// </summary>
        private async Task showAllPeriodsFromDapi()
        {
            string script = "    $(\"a[id='leftMenuId:submissions']\" ).click();";
            await webView.ExecuteScriptAsync(script);
            await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0 ");
            // Checks the address rather than the page content to know that the submissions page is
            // shown.
            while (!webView.Source.ToString().Contains("submissions.xhtml"))
            {
                await webView.ExecuteScriptAsync(@"    $(""a[id='j_idt11:submissions']"" ).click();     ");
                await ValidatePageAsync(@"document.readyState == 'complete'");
            }

            // Rewrites the page-size select to offer 5, 10, 15 and 300, selects 300 and fires
            // change, so the site reloads the table with that page size.
            script = @"    $(""#submissionShow\\:submissionTable_data"").html("""");   $(""select[class='ui-paginator-rpp-options ui-widget ui-state-default ui-corner-left']"" ).first().html('<option value=""5"">5</option><option value=""10"" selected=""selected"">10</option><option value=""15"">15</option><option value=""300"">300</option>').val('300').change();";
            await webView.ExecuteScriptAsync(script);

            await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0 && ($(""#submissionShow\\:submissionTable_data"").children().size()!=0 ) ");
        }

        /// <summary>
        /// Unawaited variant of RunJSBlock: its task and any error are not observed here. The
        /// overlay element is created once in the global blockerUI and appended to the body.
        /// Appending the same node again moves it, so repeated calls do not stack overlays.
        /// </summary>
        private void RunJsBlockCode()
        {
            this.webView.CoreWebView2.ExecuteScriptAsync(@"if(typeof blockerUI=='undefined'){var blockerUI = document.createElement(""div""); blockerUI.innerHTML = '<div id=""overlay"" style=""position:fixed;left:0;top:0;bottom:0;right:0;background:#000;opacity:0.6;filter:alpha(opacity=60);z-index:2147483647;""><div style=""position:absolute; top:50%;width: 100%;""><h1 style=""text-align: center;"">Εκτέλεση Συγχρονισμού, παρακαλώ περιμένετε…</h1></div></div>';}document.getElementsByTagName('body')[0].appendChild(blockerUI);");
        }

        private Object EvaluateScript(string script)
        {
            var val = webView.ExecuteScriptAsync(script);

            return val;

        }

        /// <summary>
        /// Reads the periods table into a dictionary keyed "0", "1" and so on in row order. Each
        /// row's innerText loses its brackets, has line breaks turned into #, has tabs dropped, has
        /// doubled # reduced and gets a trailing #. For example, 12, a tab, A, two line breaks, B
        /// becomes "12A#B#". An empty JSON array throws, while an "undefined" or empty result gives
        /// an empty dictionary.
        /// </summary>
        private async Task<IDictionary> ParseAllPeriodsFromDapi()
        {
            // The list is shown afresh through showAllPeriodsFromDapi after the document is
            // complete, so all rows are on one page.
            await ValidatePageAsync(@"document.readyState == 'complete'");
            await this.showAllPeriodsFromDapi();

            string issueFetchingperiodsScript = @" var periodsRawData= []; $(""#submissionShow\\:submissionTable_data"").children().each(function(index) { 	 periodsRawData[index] = this.innerText; });";

            await webView.CoreWebView2.ExecuteScriptAsync(issueFetchingperiodsScript);

            // The array is read back only after its length equals the number of table rows.
            await ValidatePageAsync(@"periodsRawData !=null && periodsRawData !=undefined && periodsRawData.length == $(""#submissionShow\\:submissionTable_data"").children().size() ");
            string periodsTabDataJson = await webView.CoreWebView2.ExecuteScriptAsync(@"periodsRawData");

            string arrayString = periodsTabDataJson;
            Dictionary<string, string> periodsDatatable = new Dictionary<string, string>();
            if (arrayString != "undefined" && !string.IsNullOrEmpty(arrayString))
            {
                List<string> list = JsonConvert.DeserializeObject<List<string>>(arrayString);
                if (list.Count == 0)
                {
                    throw new Exception("There was no data in the periodsTable.");
                }
                for (int i = 0; i < list.Count; i++)
                {
                    // Replace("##", "#") makes one pass, so three # in a row become two, not one.
                    var arrayRow = list[i].Replace("[", "").Replace("]", "");
                    var tmp = arrayRow.Replace("\n", "#");
                    tmp = tmp.Replace("\t", "");
                    tmp = tmp.Replace("##", "#");
                    if (!tmp.EndsWith("#"))
                    {
                        tmp += "#";
                    }

                    // The row index becomes the key. retrieveAllVisitsForMonthFromDapi builds link
                    // ids from it.
                    periodsDatatable.Add(i.ToString(), tmp);

                }
            }

            return periodsDatatable;
        }

        /// <summary>
        /// Reads the current results page's rows in order. Each value is periodNum, an underscore
        /// and the row text with line breaks turned into #, keyed by row position. For periodNum P
        /// and a row "a\nb" the value is "P_a#b". A null or "undefined" result throws.
        /// </summary>
        private async Task<IDictionary<string, string>> parseVisitsTableFromDapi(string periodNum)
        {
            // Waits until at least one result row exists.
            await ValidatePageAsync(@"$(""#searchResultsTable_data"").children().size()>=1");
            string issueFetchingVisitsScript = @" var visitsRawData= []; $(""#searchResultsTable_data"").children().each(function(index) { 	 visitsRawData[index] = this.innerText; });";
            await webView.CoreWebView2.ExecuteScriptAsync(issueFetchingVisitsScript);
            // The array is read only once its length equals the number of result rows.
            await ValidatePageAsync(@"visitsRawData !=null && visitsRawData !=undefined && visitsRawData.length == $(""#searchResultsTable_data"").children().size() ");
            string searchResultsTabDataJson = await webView.CoreWebView2.ExecuteScriptAsync(@"visitsRawData");

            if (searchResultsTabDataJson != null && searchResultsTabDataJson.ToString() != "undefined")
            {
                List<string> deserializedSearchResults = JsonConvert.DeserializeObject<List<string>>(searchResultsTabDataJson);
                IDictionary<string, string> visitsRows = new Dictionary<string, string>();
                int counter = 0;
                foreach (string item in deserializedSearchResults)
                {
                    var arrayRow = item.Replace("[", "").Replace("]", "");
                    var tmp = arrayRow.Replace("\n", "#");
                    visitsRows.Add(counter.ToString(), periodNum + "_" + tmp);
                    counter++;
                }

                return visitsRows;
            }
            else
            {
                throw new Exception("Could not parse visitsRawData Table. ");
            }
        }
        #endregion

        /// <summary>
        /// Removes itself and attaches EDAPI_LOGGED_IN before starting the login, so the navigation
        /// caused by the login submit goes to the post-login handler and not here.
        /// </summary>
        private void OnLoadedEDAPI(object obj, CoreWebView2NavigationCompletedEventArgs args)
        {
            webView.NavigationCompleted -= OnLoadedEDAPI;
            webView.NavigationCompleted += EDAPI_LOGGED_IN;
            LogIn_EDAPI(browserEvent.externalServicesCmd.username, browserEvent.externalServicesCmd.password);
        }
        public async void LogIn_EDAPI(string username, string password)
        {
            // The body runs at least once and is repeated while the address still contains
            // "login". Each submit waits for its navigation to complete before Source is read.
            do
            {
                string script = "document.getElementsByName(\"j_username\")[0].value=" + JsonConvert.SerializeObject(username) + ";" +
                   "document.getElementsByName(\"j_password\")[0].value=" + JsonConvert.SerializeObject(password) + ";" +
                   "document.querySelector(\"input[type=submit]\").click()";

                try
                {
                    // Raised before the click, so WaitForNavigationAsync waits for the navigation
                    // that the submit starts.
                    this.loadingUrl = true;
                    await webView.CoreWebView2.ExecuteScriptAsync(script);
                    await WaitForNavigationAsync();
                }
                catch (Exception ex)
                {
                    
                    ExceptionPolicy.HandleException(ex, "UIPolicy");
                }
            } while (webView.Source.ToString().Contains("login"));

            // The loop stops once the address no longer contains login. If it is then at
            // j_security_check, the login failed: the page is covered with the overlay and the
            // user is told to correct the stored code.
            if (webView.Source.ToString().Contains("j_security_check")) {
                this.RunJsBlockCode();
                MessageBox.Show("Εχετε λάθος κωδικό ΔΑΠΥ. Διορθώστε τον από τις ρυθμίσεις του alvarel.", "Ενημέρωση", MessageBoxButton.OK);
            }
        }

        #endregion

        #region eKPY
        /// <summary>
        /// Stores the request, attaches OnLoadedEKPY and loads the fixed EKPY address. Errors from
        /// subscribing or starting the load go to the UI policy.
        /// </summary>
        public void EKPY_Operation(Synt.Operations e)
        {
            try
            {
                this.browserEvent = e;
                webView.NavigationCompleted += OnLoadedEKPY;
                LoadUrl(home_url_Ekpy);
            }
            catch (Exception ex)
            {
                
                ExceptionPolicy.HandleException(ex, "UIPolicy");
            }

        }
        /// <summary>
        /// Decides by the path of the loaded page. A login path means the prescription address led
        /// to sign-in, so LoginEKPY runs and OnEkpyLoggedIn is attached. Otherwise the form
        /// automation starts at once.
        /// </summary>
        private void OnLoadedEKPY(object obj, CoreWebView2NavigationCompletedEventArgs args)
        {
            
            webView.NavigationCompleted -= OnLoadedEKPY;

            if (webView.Source.AbsolutePath.Contains("login"))
            {                
                this.LoginEKPY();
                // Attached after LoginEKPY has started. LoginEKPY returns at its first await,
                // before anything is submitted, so this handler is in place for the navigation
                // that the submit causes.
                webView.NavigationCompleted += OnEkpyLoggedIn;
            }
            else {    
                this.EKPYAutomation();
            }
        }
        /// <summary>
        /// Covers the page, then submits the EKPY credentials from dapiConsumablesCmd and waits for
        /// each resulting navigation, repeating while the path contains login. On the prescription
        /// page nothing is submitted. Exceptions are swallowed.
        /// </summary>
        private async void LoginEKPY()
        {
            try
            {
                do
                {
                    await RunJSBlock();
                    if (!webView.Source.AbsolutePath.Contains("secureUser/prescription.xhtml"))
                    {
                        var script = @"document.getElementById(""j_username"").value=" + JsonConvert.SerializeObject(browserEvent.dapiConsumablesCmd.username) + @";document.getElementById(""j_password"").value=" + JsonConvert.SerializeObject(browserEvent.dapiConsumablesCmd.password) + @";document.querySelector(""input[type=submit]"").click()";
                        this.loadingUrl = true;
                        await webView.ExecuteScriptAsync(script);
                        await WaitForNavigationAsync();
                    }
                } while (webView.Source.AbsolutePath.Contains("login"));

                // A j_security_check address after the loop means the credentials were rejected.
                // The overlay stays and the user is told.
                if (webView.Source.ToString().Contains("j_security_check"))
                {
                    this.RunJsBlockCode();
                    MessageBox.Show("Εχετε λάθος κωδικό ΕΚΠΥ. Διορθώστε τον από τις ρυθμίσεις του alvarel.", "Ενημέρωση", MessageBoxButton.OK);
                    return;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Runs on the first navigation completed after login. A j_security_check path means the
        /// login was rejected; otherwise the form automation starts.
        /// </summary>
        private async void OnEkpyLoggedIn(object obj, CoreWebView2NavigationCompletedEventArgs args)
        {
            webView.NavigationCompleted -= OnEkpyLoggedIn;
            if (webView.Source.AbsolutePath.Contains("j_security_check"))
            {
                // A temporary window with Topmost set becomes the owner of the message box. It is
                // closed once the box is answered, and the overlay is removed afterwards.
                Window wnd = new Window { Title = "Info", WindowStartupLocation = WindowStartupLocation.CenterScreen, Topmost = true, ShowInTaskbar = true };
                wnd.Activate();
                MessageBox.Show(wnd, "Εχετε λάθος κωδικό ΕΚΠΥ. Διορθώστε τον από τις ρυθμίσεις του alvarel.", "Ενημέρωση", MessageBoxButton.OK);
                wnd.Close();

                await RemoveJSBlockCode();
                return;
            }
            else
            {
                this.EKPYAutomation();
            }
        }

        /// <summary>
        /// Fills the EKPY form from dapiConsumablesCmd. Category code 00000 takes the short path,
        /// which fills only patient data and the health structure and focuses the save button; any
        /// other code fills both form pages and submits. The overlay is removed in finally on
        /// success and on failure, and exceptions go to the UI policy and to the EKPY log.
        /// </summary>
        private async void EKPYAutomation()
        {
            try
            {
                try
                {

                    // The logger is fetched here, before AddEkpyMaterials writes to it.
                    loggerEkpy = LogManager.GetLogger("LoggerEkpy");
                }
                catch (Exception ex) { }

                await RunJSBlock();
                if (browserEvent.dapiConsumablesCmd.CategoryCode != "00000")
                {

                    await this.FillEKPYConsumables(browserEvent.dapiConsumablesCmd);

                }
                else
                {
                    await this.FillEKPYConsumablesUnknownCategory(browserEvent.dapiConsumablesCmd);
                }

            }
            catch (Exception ex)
            {
                
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                loggerEkpy.Info("Συνέβη κάποιο λάθος(See trace.log for more):Summary of ex.Message [" + ex.Message + "]");


            }
            finally
            {
                await RemoveJSBlockCode();


            }

        }
        // end automation
        private async Task FillEKPYConsumablesUnknownCategory(DapiConsumablesCommand formData)
        {
            await this.FillEkpyAMKATelephoneStreet(formData.AMKA, formData.Telephone);
            await this.FillEkpySanitaryStructure(formData.SanitaryStructure.Name);

            // Focuses the save button without clicking it, so the form is left for the user to
            // submit.
            string script = @"document.getElementById('prescriptionForm:comndButtonSaveEva').focus();";
            await webView.ExecuteScriptAsync(script);
            await RemoveJSBlockCode();
        }
        /// <summary>
        /// Clicks the health-structure list item whose data-label equals the name, escaped by
        /// CSS.escape in the page. If no item matches, the jQuery click does nothing and the wait
        /// still passes.
        /// </summary>
        private async Task FillEkpySanitaryStructure(string name)
        {
            string sanitaryStructureScript = @"$(""#prescriptionForm\\:healthStructure_panel ul"").find(""[data-label='"" + " + ToCssStringExpression(name) + @" + ""']"").click();";
            await webView.ExecuteScriptAsync(sanitaryStructureScript);
            await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0 ");
        }
        /// <summary>
        /// Page 1 has to be complete before page 2, because page 2's fields exist only after the
        /// next-tab click at the end of FillEkpyPage1.
        /// </summary>
        private async Task FillEKPYConsumables(DapiConsumablesCommand formData)
        {
            await FillEkpyPage1(formData);
            await FillEkpyPage2(formData);
        }
        /// <summary>
        /// Category comes first, and its wait is for the details tab to appear. Then come patient,
        /// diagnosis, durations and structure. The final next-tab click is followed by a wait for
        /// the material code field, which marks page 2 as ready.
        /// </summary>
        private async Task FillEkpyPage1(DapiConsumablesCommand formData)
        {
            await FillEkpyMaterialCategory(formData.Category, formData.CategoryCode);
            await FillEkpyAMKATelephoneStreet(formData.AMKA, formData.Telephone);
            await FillEkpyICD10(formData.ICD10Code, formData.ICD10CodeZeroParticipation);


            // Both durations are chosen by exact data-label match. FillEkpyICD10 may have rebuilt
            // these lists just before.
            string script = @"$(""#prescriptionForm\\:durationMonths_panel ul"").find(""[data-label='"" + " + ToCssStringExpression(formData.OpinionDuration) + @" + ""']"").click();";
            await webView.ExecuteScriptAsync(script);

            script = @"$(""#prescriptionForm\\:duration_panel ul"").find(""[data-label='"" + " + ToCssStringExpression(formData.TreatmentDuration) + @" + ""']"").click();";
            await webView.ExecuteScriptAsync(script);

            await this.FillEkpySanitaryStructure(formData.SanitaryStructure.Name);

            script = @"document.getElementById(""prescriptionForm:tabView_next"").click(); ";
            await webView.ExecuteScriptAsync(script);

            await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0 && document.getElementById(""prescriptionForm:materialCode"") != null ");
        }

        private async Task FillEkpyPage2(DapiConsumablesCommand formData)
        {
            // The treatment radio is set before any material is added.
            await FillEkpyTreatmentMethod(formData.TreatmentMethod);

            bool ok = await AddEkpyMaterials(formData.Materials);

            // A false result means a quantity was not offered, and the form is left unsubmitted.
            if (!ok) { return; }
            await SubmitEkpyConsumables();
        }

        private async Task FillEkpyMaterialCategory(String category, String categoryCode)
        {

            // Checks that exactly one option of the #matCategoryId_input select has the category
            // code as its value.
            string sscript = @"$(""#prescriptionForm\\:matCategoryId_input"").find(""option[value='"" + " + ToCssStringExpression(categoryCode) + @" + ""']"").length == 1";

            var script = sscript;

            var result = await webView.ExecuteScriptAsync(script);
            // The string "true" is compared without regard to case. A missing code stops the
            // automation; the later early return only shows a message and FillEKPYConsumables
            // still goes on to page 2 afterwards.
            if (result.ToUpper() != "TRUE")
            {
                MessageBox.Show(@"Ο κωδικός της Κατηγορίας Υλικού " + category + @" (" + categoryCode + ") δεν βρέθηκε στο site του ΕΚΠΥ.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                throw new Exception("Material category code " + categoryCode + " was not found on the page.");
            }
            // Reads that option's label, which comes back JSON-quoted. Substring(1, Length - 2)
            // drops the first and last character, so a quoted Abc becomes Abc, and that label is
            // matched against the panel list's data-label.
            script = @"$(""#prescriptionForm\\:matCategoryId_input"").find(""option[value='"" + " + ToCssStringExpression(categoryCode) + @" + ""']"")[0].innerHTML";
            var temp = await webView.ExecuteScriptAsync(script);
            var temper = temp;


            sscript = @"$(""#prescriptionForm\\:matCategoryId_panel ul"").find(""[data-label='"" + " + ToCssStringExpression(temper.Substring(1, temper.Length - 2)) + @" + ""']"").length == 1";
            script = sscript;

            result = await webView.ExecuteScriptAsync(script);
            if (result.ToUpper() != "TRUE")
            {
                MessageBox.Show("Η Κατηγορία Υλικού " + category + " (" + categoryCode + ") δεν βρέθηκε στο site του ΕΚΠΥ.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            script = @"$(""#prescriptionForm\\:matCategoryId_panel ul"").find(""[data-label='"" + " + ToCssStringExpression(temper.Substring(1, temper.Length - 2)) + @" + ""']"").click();";
            await webView.ExecuteScriptAsync(script);

            // The wait ends when the details tab is present.
            await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0 && $(""#prescriptionForm\\:tabView li:contains('Αναλυτικά Στοιχεία')"").length == 1");

        }

        /// <summary>
        /// Blurring the AMKA field starts the site's lookup, and the wait for a non-empty surname
        /// marks its end. Any address field still empty afterwards gets a dash.
        /// </summary>
        private async Task FillEkpyAMKATelephoneStreet(string AMKA, string telephone)
        {
            string script = @"document.getElementById('prescriptionForm:examinedAmka').value = " + ToJsString(AMKA) + ";";
            script += @"$('#prescriptionForm\\:examinedAmka').blur();";
            await webView.ExecuteScriptAsync(script);

            await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0 && document.getElementById(""prescriptionForm:examinedSurname"").innerText != """"");

            script = @"document.getElementById('prescriptionForm:phone').value = " + ToJsString(telephone) + @";";
            await webView.ExecuteScriptAsync(script);

            script = @"if (document.getElementById('prescriptionForm:streetNo').value == '') " +
                        " document.getElementById('prescriptionForm:streetNo').value = '-'; " +
                        "if (document.getElementById('prescriptionForm:zipCode').value == '') " +
                        " document.getElementById('prescriptionForm:zipCode').value = '-'; " +
                        "if (document.getElementById('prescriptionForm:city').value == '') " +
                        " document.getElementById('prescriptionForm:city').value = '-'; " +
                        "if (document.getElementById('prescriptionForm:street').value == '') " +
                        " document.getElementById('prescriptionForm:street').value = '-'; ";
            await webView.ExecuteScriptAsync(script);
        }

        /// <summary>
        /// Sets the diagnosis code, blurs it and waits for its description. With a non-empty
        /// zero-participation value, the item whose data-label starts with it (^=) is clicked. The
        /// month-duration items are then removed, so the following wait passes only once the site
        /// has filled that list again. An empty string skips this step.
        /// </summary>
        private async Task FillEkpyICD10(string ICD10Code, string ICD10CodeZeroParticipation)
        {
            string script = @"document.getElementById('prescriptionForm:diagnosis2Code').value = " + ToJsString(ICD10Code) + ";";
            script += @"$('#prescriptionForm\\:diagnosis2Code').blur();";
            await webView.ExecuteScriptAsync(script);
            await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0 && document.getElementById(""prescriptionForm:diagnosis2Descr"").innerText != """"");

            if (!ICD10CodeZeroParticipation.Equals(""))
            {
                script = @"$(""#prescriptionForm\\:zeroParticipationId_panel ul"").find(""[data-label^='"" + " + ToCssStringExpression(ICD10CodeZeroParticipation) + @" + ""']"").click();";
                await webView.ExecuteScriptAsync(script);

                script = @"$(""#prescriptionForm\\:durationMonths_panel ul li"").remove()";
                await webView.ExecuteScriptAsync(script);

                await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0 && ($(""#prescriptionForm\\:duration_panel ul li"").length > 0) && ($(""#prescriptionForm\\:durationMonths_panel ul li"").length > 0)");
            }
        }
        // Treatment_method
        private async Task FillEkpyTreatmentMethod(TreatmentMethod treatmentMethod)
        {
            // PILL, DIET, INSULIN and OTHER_INJECTION click the radio labels with index 0 to 3.
            // NONE clicks nothing and only waits for the page to be idle. Every other value waits
            // until one of the treatment radios is checked.
            if (treatmentMethod == TreatmentMethod.PILL)
            {
                await webView.ExecuteScriptAsync(@"$(""#prescriptionForm\\:treatment"").find(""[for='prescriptionForm\\:treatment\\:0']"").click();");
            }
            else if (treatmentMethod == TreatmentMethod.DIET)
            {
                await webView.ExecuteScriptAsync(@"$(""#prescriptionForm\\:treatment"").find(""[for='prescriptionForm\\:treatment\\:1']"").click();");
            } 
            else if (treatmentMethod == TreatmentMethod.INSULIN)
            {
                await webView.ExecuteScriptAsync(@"$(""#prescriptionForm\\:treatment"").find(""[for='prescriptionForm\\:treatment\\:2']"").click();");
            }
            else if (treatmentMethod == TreatmentMethod.OTHER_INJECTION)
            {
                await webView.ExecuteScriptAsync(@"$(""#prescriptionForm\\:treatment"").find(""[for='prescriptionForm\\:treatment\\:3']"").click();");
            }


            if (treatmentMethod == TreatmentMethod.NONE)
            {
                await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0 ");
            }
            else
            {
               await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0 && $('input[name=prescriptionForm\\:treatment]:checked', '#prescriptionForm').val()!=null");
            }

            await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0");
        }
        /// <summary>
        /// For each material: set the code and get the site to describe it, open the material
        /// dialog and press its select button, set or pick the quantity, add comments and insert
        /// the row, checking the site's messages afterwards. Returns false, without adding further
        /// materials, when a quantity is not offered; returns true once all are inserted. Insert
        /// errors are thrown by AjaxErrorsCheck.
        /// </summary>
        private async Task<bool> AddEkpyMaterials(List<ConsumableMaterialForSite> materials)
        {
            foreach (ConsumableMaterialForSite material in materials)
            {
                // Places the marker in the page-2 messages container before any request, so
                // AjaxErrorsCheck after the insert can tell when the site has re-rendered that
                // container.
                await SetDirtyError(2);

                int counter = 0;

                string script;

                // At most ten attempts. The wait after the loop still requires a description, so
                // running out of attempts means waiting for it rather than skipping the material.
                while (counter < 10)
                {

                    string sscript = @"$(""#prescriptionForm\\:materialCode"").val(" + ToJsString(material.Code) + @")";
                    await webView.ExecuteScriptAsync(sscript);

                    loggerEkpy.Info("Επιλέχθηκε κωδικός υλικού");

                    await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0");
                    loggerEkpy.Info("Κωδικός υλικού συμπληρώθηκε");

                    script = @"$('#prescriptionForm\\:comments').focus();";
                    // Focusing comments and blurring the code field triggers the site's code
                    // lookup.
                    script += @"$('#prescriptionForm\\:materialCode').blur();";

                    await webView.ExecuteScriptAsync(script);
                    loggerEkpy.Info("Κωδικός υλικού συμπληρώθηκε...");
                    await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0");
                    loggerEkpy.Info("Περιγραφή κωδικού συμπληρώθηκε");

                    // Yields true only when the code widget's value equals the material code and
                    // the description is filled.
                    string scriptCheckMaterialCodeAndDescriptionCompleted = @"if ( ($(""#prescriptionForm\\:materialCode"").val() != null) && (PrimeFaces.widgets.widget_prescriptionForm_materialCode.jq[0].value == " + ToJsString(material.Code) + @") &&  (document.getElementById(""prescriptionForm:materialDescr"").innerText != """") ) {true} else false;";

                    await Task.Delay(1000); //PrimeFaces.widgets.widget_prescriptionForm_materialCode.jq[0].value is not valid without this delay

                    string s = await webView.ExecuteScriptAsync(scriptCheckMaterialCodeAndDescriptionCompleted);

                    if (s.ToUpper() == "TRUE")
                    { break; }

                    loggerEkpy.Info("Αποτυχία κωδικού εισαγωγής-περιγραφής. Επανάληψη διαδικασίας!");
                    counter++;
                }

                // Blocks until a description is present, whatever the loop above ended with.
                await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0  && document.getElementById(""prescriptionForm:materialDescr"").innerText != """"");

                // Loads the material dialog's contents. The wait requires the dialog to be visible
                // and the widget to report loaded.
                script = @"PrimeFaces.widgets.materialLOV.loadContents();";
                await webView.ExecuteScriptAsync(script);
                loggerEkpy.Info("Εμφάνιση φόρμας αναλωσίμων");
                await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0 && ($(""#materialDialog"").attr(""aria-hidden"") == ""false"") &&  PrimeFaces.widgets.materialLOV.loaded==true");
                loggerEkpy.Info("Εμφάνιση φόρμας αναλωσίμων...");
                counter = 0;
                string res_ab;
                // Polls up to ten times for the select button; the always-true wait only adds one
                // round trip and 10 ms between polls. The click below is tried even if the button
                // never appeared.
                while (counter < 10)
                {
                    await ValidatePageAsync(@"true");
                    script = @"if ($(""div[id='materialDialog'][aria-hidden='false'] button:contains('Επιλογή')"").length > 0) {true} else {false};";

                    var test = await webView.ExecuteScriptAsync(script);
                    res_ab = test.ToString();
                    if (res_ab.ToUpper() == "TRUE")
                    { break; }
                    loggerEkpy.Info("Δεν υπάρχει κουμπί Επιλογή. Επανάληψη διαδικασίας!");
                    counter++;
                }
                script = @"$(""div[id='materialDialog'][aria-hidden='false'] button:contains('Επιλογή')"")[0].click();";
                await webView.ExecuteScriptAsync(script);


                loggerEkpy.Info("Κλείσιμο Φόρμας");
                await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0 && ($(""#materialDialog"").attr(""aria-hidden"") == ""true"") ");
                loggerEkpy.Info("Κλείσιμο Φόρμας...");

                // A form without the numeric quantity field offers quantities as a list, and then
                // the quantity has to equal one item's data-label or the result is false. With the
                // numeric field present the check is simply true.
                script = @"if (document.getElementById(""prescriptionForm:quantity_input"") == null) " +
                    " {$(\"#prescriptionForm\\\\:diabetesList_panel\").find(\"[data-label='\" + " + ToCssStringExpression(material.Quantity) + " + \"']\").length == 1} else true;";

                string res_ms = await webView.ExecuteScriptAsync(script);
                // Returning false here makes FillEkpyPage2 skip submission.
                if (res_ms.ToUpper() == "FALSE")
                {
                    MessageBox.Show("Αυτή τη στιγμή, δεν είναι διαθέσιμη η ποσότητα [" + material.Quantity + "] του υλικού \"" + material.Description + "\" στο site του ΕΚΠΥ.");
                    return false;
                }
                loggerEkpy.Info("Συμπλήρωση ποσότητας και σχολίου");

                // Same branch as the check: type the quantity and fire change, or click the
                // matching list item.
                script = @"if (document.getElementById(""prescriptionForm:quantity_input"") != null) " +
                    " {  $(\"#prescriptionForm\\\\:quantity_input\").val(" + ToJsString(material.Quantity) + "); $('#prescriptionForm\\\\:quantity_input').change(); } " +
                    " else " +
                    "if (document.getElementById(\"prescriptionForm:diabetesList_panel\") != null)" +
                    " { $(\"#prescriptionForm\\\\:diabetesList_panel ul\").find(\"[data-label='\" + " + ToCssStringExpression(material.Quantity) + " + \"']\").click(); } ";
                await webView.ExecuteScriptAsync(script);

                script = @"document.getElementById(""prescriptionForm:comments"").value = " + ToJsString(material.Comments) + @";  ";
                await webView.ExecuteScriptAsync(script);
                loggerEkpy.Info("Εισαγωγή Αναλωσίμου"); 

                script = @"document.getElementById(""prescriptionForm:insertTableBtn"").click();";
                await webView.ExecuteScriptAsync(script);
                // Waits for the MyDirtyError marker to vanish, then throws with the message list
                // text if the site reported errors.
                await AjaxErrorsCheck(2);


                // Both material fields empty means the row was accepted and the form is ready for
                // the next material.
                await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0 && document.getElementById(""prescriptionForm:materialCode"").value == """" && document.getElementById(""prescriptionForm:materialDescr"").innerText == """" ");
            }

            return true;

        }
        /// <summary>
        /// Saves the filled form and answers the confirmation dialog. Markers go into the error
        /// container and into errorMsgConfirmEva3 before save is clicked, so the checks after the
        /// click can tell when the site's response has been rendered. Errors are thrown by
        /// AjaxErrorsCheck. Warnings take a path that removes the overlay and waits for the Eva2
        /// dialog or a missing-AMKA state; without warnings the standard dialog is answered Ναι.
        /// Finally the user is asked to wait for the PDF.
        /// </summary>
        private async System.Threading.Tasks.Task SubmitEkpyConsumables()
        {
            await this.SetDirtyError(2);

            string validationErrorId = "errorMsgConfirmEva3";

            // The MyDirtyWarning marker in errorMsgConfirmEva3 does for the warning checks what
            // MyDirtyError does for errors.
            string script = @"var newDiv = document.createElement(""div""); newDiv.id = ""MyDirtyWarning""; var currentDiv = document.getElementById(""prescriptionForm:" + validationErrorId + @""").appendChild(newDiv)";
            await webView.ExecuteScriptAsync(script);

            script = @"document.getElementById(""prescriptionForm:comndButtonSaveEva"").click(); ";
            await webView.ExecuteScriptAsync(script);
            
            // Throws if the save produced error messages, which ends submission before any dialog
            // is answered.
            await this.AjaxErrorsCheck(2);        

            // AjaxSaveConfirmWarningsCheck returns true for an empty container, so the negation is
            // true when warnings are present. The three containers are checked in order and the
            // first one with content stops the chain. For example, an empty errorMsgConfirmEva3
            // and a filled errorMsgConfirmPlafon set the flag on the second check, and the third
            // is not made.
            bool bSavedNotificationWarningsDisplayed = !await this.AjaxSaveConfirmWarningsCheck("errorMsgConfirmEva3");            


            if (!bSavedNotificationWarningsDisplayed)
            {
                bSavedNotificationWarningsDisplayed = !await this.AjaxSaveConfirmWarningsCheck("errorMsgConfirmPlafon");
                if (!bSavedNotificationWarningsDisplayed)
                {
                    bSavedNotificationWarningsDisplayed = !await this.AjaxSaveConfirmWarningsCheck("confirmDialogBeforeValidate");
                }
            }

            if (bSavedNotificationWarningsDisplayed)
            {
                // The overlay comes off before the wait, so the page can be used while the
                // warnings are shown.
                await this.RemoveJSBlockCode();

                // Waits for one of three states: the Eva2 confirm dialog with its Ναι button; the
                // material code field present without the detail table; or an empty AMKA field.
                await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0 && ( (($(""#prescriptionForm\\:confirmDialogIDEva2"").attr(""aria-hidden"") == ""false"") && $(""#prescriptionForm\\:confirmDialogIDEva2 button:contains('Ναι')"").length == 1) || ((document.getElementById(""prescriptionForm:materialCode"") != null) && (document.getElementById(""prescriptionForm:prescriptionDetailTable"") == null))    || ((document.getElementById(""prescriptionForm:examinedAmka"") != null) && (document.getElementById(""prescriptionForm:examinedAmka"").value == """")))");

                // IN CASE OF misssing AMKA
                string missingAmka = @"((document.getElementById(""prescriptionForm:prescriptionDetailTable"") == null) && (document.getElementById(""prescriptionForm:materialCode"") != null))";
                String missingAmkaAnswer = await webView.ExecuteScriptAsync(missingAmka);


                // In the missing-AMKA state, the method returns without answering any dialog and
                // without the final message.
                if (missingAmkaAnswer.ToUpper() == "TRUE")
                {
                    return;
                }

                // CLEAR IN CASE OF misssing AMKA

                string missingAmkaClear = @"((document.getElementById(""prescriptionForm:examinedAmka"") != null) && (document.getElementById(""prescriptionForm:examinedAmka"").value == """"))";
                String missingAmkaClearAnswer = await webView.ExecuteScriptAsync(missingAmkaClear);

                // An empty AMKA field also ends the method here, with no click and no message.
                if (missingAmkaClearAnswer.ToUpper() == "TRUE")
                {
                    return;
                }

                // Here we should wait until the page confirmation box do pop out as in some cases covid warning also pops out
                await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0 && ($(""#prescriptionForm\\:confirmDialogIDEva2"").attr(""aria-hidden"") == ""false"") && $(""#prescriptionForm\\:confirmDialogIDEva2 button:contains('Ναι')"").length == 1");

                await RemoveJSBlockCode();
                script = @"$(""#prescriptionForm\\:confirmDialogIDEva2 button:contains('Ναι')"").click(); ";
                await webView.ExecuteScriptAsync(script);
            }
            else
            {
                // Without warnings, the standard confirm dialog is awaited and answered Ναι.
                await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0 && ($(""#prescriptionForm\\:confirmDialogID"").attr(""aria-hidden"") == ""false"") && $(""#prescriptionForm\\:confirmDialogID button:contains('Ναι')"").length == 1");
                var _clickOnSubmit = @"$(""#prescriptionForm\\:confirmDialogID button:contains('Ναι')"").click(); ";
                await webView.ExecuteScriptAsync(_clickOnSubmit);
            }

            // MessageBox.Show blocks, so the method ends only after the user confirms.
            await ValidatePageAsync(@"document.readyState == 'complete' && $.active==0");

            MessageBox.Show("Περιμένετε μέχρι να δείτε το αρχείο γνωμάτευσης (pdf).\nΜετά πατήστε ΟΚ.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Asterisk);

        }
        /// <summary>
        /// Waits for MyDirtyWarning to disappear, then reads the element's innerHTML. A result of
        /// just two quote characters, an empty JSON string, gives true. Later calls within
        /// SubmitEkpyConsumables pass that wait at once because the marker is already gone.
        /// </summary>
        private async Task<bool> AjaxSaveConfirmWarningsCheck(string strErrorId)
        {

            await this.ValidatePageAsync("document.readyState == 'complete' && $.active==0 && document.getElementById(\"MyDirtyWarning\") == null");

            // strErrorId becomes part of the element id, so the element prescriptionForm: plus
            // that id has to exist on the page.
            string script = "var WarningsReport = document.getElementById(\"prescriptionForm:" + strErrorId + "\").innerHTML; WarningsReport; ";

            object result = await webView.ExecuteScriptAsync(script);

            string WarningsReport = result.ToString();

            if (WarningsReport.ToString().Equals("\"\""))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Appends an empty div with id MyDirtyError to the messages container: msgs2 for page 1,
        /// msgs for page 2. AjaxErrorsCheck waits until that div is gone. Any other page number
        /// leaves the id empty.
        /// </summary>
        private async Task SetDirtyError(int iPageNumber)
        {
            string errorId = "";
            if (iPageNumber == 1)
            { errorId = "msgs2"; }
            else if (iPageNumber == 2)
            { errorId = "msgs"; }

            string script = "var newDiv = document.createElement(\"div\"); newDiv.id = \"MyDirtyError\"; var currentDiv = document.getElementById(\"prescriptionForm:" + errorId + "\").appendChild(newDiv)";
            await webView.ExecuteScriptAsync(script);
        }
        /// <summary>
        /// Evaluates the condition at least once and returns only when its JSON result, uppercased,
        /// is TRUE. Otherwise it checks again after 10 ms, and the 10 ms delay also follows the
        /// final check. There is no attempt limit, so each caller's wait lasts as long as its
        /// condition stays false.
        /// </summary>
        private async Task ValidatePageAsync(string validatorScript)
        {
            bool wait = false;
            do{
                wait = (await webView.ExecuteScriptAsync(validatorScript)).ToUpper() != "TRUE";
                await Task.Delay(TimeSpan.FromMilliseconds(10));
            }while(wait);
            
        }

        /// <summary>
        /// Waits until the site's re-render has removed MyDirtyError, then joins the text of each
        /// li in the messages container, each followed by a newline. An empty JSON string returns
        /// true; anything else is thrown as an exception carrying the JSON text. For example, items
        /// A and B give A, newline, B, newline, so an exception is thrown.
        /// </summary>
        private async Task<bool> AjaxErrorsCheck(int iPageNumber)
        {
            string errorId = "";
            if (iPageNumber == 1)
            { errorId = "msgs2"; }
            else if (iPageNumber == 2)
            { errorId = "msgs"; }

            await ValidatePageAsync("document.readyState == 'complete' && $.active==0 && document.getElementById(\"MyDirtyError\") == null");

            string script = "var ErrorsReport = \"\"; var errorsArray = $(\"#prescriptionForm\\\\:" + errorId + " li\"); for (i=0; i<errorsArray.length; i++) { ErrorsReport += errorsArray[i].innerText + \"\\n\"; } ErrorsReport; ";

            object result = await webView.ExecuteScriptAsync(script);

            string ErrorsReport = result.ToString();

            if (ErrorsReport.ToString().Equals("\"\""))
            {

                return true;
            }

            throw new Exception(ErrorsReport);


        }
        #endregion
        #endregion
        #region Block JS Code
        /// <summary>
        /// Awaited variant of RunJsBlockCode using the same script. Errors from the script call are
        /// rethrown to the caller.
        /// </summary>
        private async System.Threading.Tasks.Task RunJSBlock()
        {
            try
            {

                await this.webView.ExecuteScriptAsync(@"if(typeof blockerUI=='undefined'){var blockerUI = document.createElement(""div""); blockerUI.innerHTML = '<div id=""overlay"" style=""position:fixed;left:0;top:0;bottom:0;right:0;background:#000;opacity:0.6;filter:alpha(opacity=60);z-index:2147483647;""><div style=""position:absolute; top:50%;width: 100%;""><h1 style=""text-align: center;"">Εκτέλεση Συγχρονισμού, παρακαλώ περιμένετε…</h1></div></div>';}document.getElementsByTagName('body')[0].appendChild(blockerUI);");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Detaches the overlay if it exists and is attached. blockerUI keeps the element, so a
        /// later block call appends the same node again. Errors are ignored.
        /// </summary>
        private async System.Threading.Tasks.Task RemoveJSBlockCode()
        {

            try
            {
                await this.webView.ExecuteScriptAsync(@"if(typeof blockerUI!='undefined'){if (blockerUI.parentNode){blockerUI.parentNode.removeChild(blockerUI);}}");
            }
            catch (Exception ex) { }

        }
        #endregion

        /// <summary>
        /// Start addresses used by doOperation and EKPY_Operation. PersonalHealthFolder,
        /// GroupFrailVacc, HouseVaccCertificate and MedicalCertificate get an id or Amka appended
        /// when they are used.
        /// </summary>
        public const String home_url_Dapi = "https://eservices.eopyy.gov.gr/eEOPYY/faces/login.xhtml";
        public const String home_url_Ekpy = "https://eservices.eopyy.gov.gr/eMaterialPrescription/secureUser/prescription.xhtml";
        public const String home_url_PersonalHealthFolder = "https://www.e-prescription.gr/e-rv/d/aifi/start?p_visit_id=";
        public const String home_url_MedicalCar = "https://www.e-prescription.gr/epresapps/drivinglicensemedicalcert/web/index.html";
        public const String home_url_PersonalHealthStudentFolder = "https://www.e-prescription.gr/shc";
        public const String home_url_Pregnancy = "https://www.e-prescription.gr/epresapps/matcert/web/index.html";
        public const String home_url_MedicalRequest = "https://www.e-prescription.gr/covidmed/doctors/select-hunit";
        public const String home_url_AntifluCertificate = "https://www.e-prescription.gr/vaccinationregistry/influenza/web/index.html";
        public const String home_url_CysticFibrosis = "https://www.e-prescription.gr/cf/displays/patients";
        public const String home_url_KidPatience = "https://www.e-prescription.gr/epresapps/nrct/web/index.html";
        public const String home_url_Covid19Certificate = "https://www.e-prescription.gr/vaccinationregistry/covid19/displays/patients";
        public const String home_url_KidsCertificate = "https://www.e-prescription.gr/vaccinationregistry/children-vaccination/web/index.html";
        public const String home_url_Test = "https://www.google.com";
        public const String home_url_SickAdmissionsApp = "https://www.e-prescription.gr/epresapps/clregistry/medical-opinions/";
        public const String home_url_GroupFrailVacc = "https://www.e-prescription.gr/covidcert/doctors/select-hunit";
        public const String home_url_HouseVaccCertificate = "https://www.e-prescription.gr/homevac/displays/application/add";
        public const String home_url_Invoice = "https://mydata.aade.gr/timologio/Account/Login?ReturnUrl=%2Ftimologio";
        public const String home_url_MedicalCertificate = "https://www.e-prescription.gr/certifications/certifications/doctor-hunit";
        public const String home_url_Keppa = "https://www.e-prescription.gr/e-rv/d/kepa";
        public const String home_url_Mitroo_myikis_atrofias = "https://www.e-prescription.gr/sma-registry/index.html";
        public const String home_url_Prosvasis = "https://go.s1cloud.net/login";
        #endregion

    }
}
