/*
 * Drives the e-DAPY web portal inside an embedded browser to register visits there and store the
 * portal's reply on each visit. The Loaded handler opens a data context, loads the insurance
 * mappings and the visits already registered, hooks the browser's LoadCompleted and opens the
 * sign-in page. Each finished page load is routed by its URL: the sign-in page gets the
 * credentials, the submissions page makes sure the periods for the previous and current month
 * exist, and the new-referral page fills in the next visit. Any other page sends the browser back
 * to submissions. Visits go one at a time: each save's callback stores the result and starts the
 * next visit.
 */
using Obvatia.Parsing;
using Obvatia.Parsing.Model;
using eDoctor.Common;
using eDoctor.Common.Controls;
using eDoctor.Model;
using eDoctor.Repositories;
using eDoctor.ViewModel;
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace eDoctor
{
    /// <summary>
    /// Interaction logic for RegisterDapy.xaml
    /// </summary>
    public partial class RegisterDapy : SyncPageBase 
    {
        /// <summary>
        /// Page definition whose field names are turned into HTML element ids by GetFieldHtmlId; it
        /// is picked once, in the constructor.
        /// </summary>
        private Obvatia.Parsing.Model.Page _pageConfig;
        /// <summary>
        /// Visits already taken up since the page loaded; RegisterVisits skips these IDs, so a
        /// visit is tried at most once per load.
        /// </summary>
        private List<Visit> _completeVisits;
        /// <summary>
        /// Visits returned by GetRegisteredToEDapyVisits(1); IsValidVisit counts them to apply the
        /// monthly limits.
        /// </summary>
        private List<Visit> _registeredVisits;
        /// <summary>
        /// Visits given to the constructor; when null, the new-referral page is left untouched.
        /// </summary>
        private IEnumerable<Visit> _visits;
        /// <summary>
        /// Mappings of the external system "eDapi"; they give the insurance option value for a
        /// patient's health fund.
        /// </summary>
        private IEnumerable<ExternalSystemMapping> _mappings;
        /// <summary>
        /// Opened on Loaded and disposed on Unloaded; visits read through visitRepos belong to it,
        /// so Save stores their results.
        /// </summary>
        private IDataContext _dataContext;
        private VisitRepository visitRepos;
        /// <summary>
        /// Sign-in attempts since the page loaded.
        /// </summary>
        private int _loginRetryCount;

        /// <summary>
        /// The e-DAPY portal, at the address of the setting EDapyPortalUrl.
        /// </summary>
        private static readonly string PortalUrl = System.Configuration.ConfigurationManager.AppSettings["EDapyPortalUrl"];

        /// <summary>
        /// With no visits, the page signs in and checks the periods but registers nothing.
        /// </summary>
        public RegisterDapy()
            : this(null)
        {
        }

        public RegisterDapy(IEnumerable<Visit> visits):base()
        {
            this.InitializeComponent();

            _completeVisits = new List<Visit>();
            _registeredVisits = new List<Visit>();
            
            // Single throws unless exactly one configured page has the code name "RegisterDapi".
            _pageConfig = Obvatia.Parsing.Model.ParsingConfigManager.ParsingConfig.Pages
                                .Where(pg => pg.CodeName == "RegisterDapi")
                                .Single();
            
            _visits = visits;
        }

        private void RegisterDapyLoaded(object sender, RoutedEventArgs e)
        {
            // Reset on every load, so each load gets two new sign-in attempts.
            _loginRetryCount = 0;
            _dataContext = ServiceLocator.Current.GetInstance<IDataContext>();
            var externalSysRepos = new ExternalSystemRepository(_dataContext);
            _mappings = externalSysRepos.All().Where(m => m.ExternalSystemName == "eDapi");

            visitRepos = new VisitRepository(_dataContext);
            // Both lists are cleared before they are refilled, so loading the page again does not
            // add duplicates.
            _registeredVisits.Clear();
            _registeredVisits.AddRange(visitRepos.GetRegisteredToEDapyVisits(1));
            _completeVisits.Clear();
            // Paired with the removal in Unloaded, so a reload does not attach the handler twice.
            mybrowser.LoadCompleted += browser_LoadCompleted;
            // The walk through the portal starts at its sign-in page.
            mybrowser.Navigate(PortalUrl + "/faces/login.xhtml");
        }

        private void RegisterDapyUnloaded(object sender, RoutedEventArgs e)
        {
            // Removing the handler first stops late page loads from reaching a disposed data
            // context.
            mybrowser.LoadCompleted -= browser_LoadCompleted;
            _dataContext.Dispose();
            _dataContext = null;
        }

        void browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // The URL is matched by substring, and the tests run in order, so only the first match
            // acts.
            string url = e.Uri.ToString();
            if (url.Contains("login.xhtml"))
            {
                // Only two Login calls happen per load; after that the browser stays on the
                // sign-in page.
                if (_loginRetryCount < 2)
                {
                    _loginRetryCount++;
                    Login();
                }
                return;
            }
            if (url.Contains("submissions.xhtml"))
            {
                // Previous and current month; each is checked in the MM/yyyy form.
                var dates = new List<DateTime>() { DateTime.Now.AddMonths(-1), DateTime.Now };
                CheckPeriodsExists(dates);
                return;
            }
            // New-referral page: register the next visit waiting in the list.
            if (url.Contains("newReferral2.xhtml"))
            {
                //system is in new visit
                if (_visits == null)
                    return;

                RegisterVisits(_visits);
                return;
            }
            //NOT ALLOWED TO SEE OTHER PAGES, SO ENSURE module is on submission page
            //works only with one page, so if other page is found, it is redirected in submission one
            mybrowser.Navigate(PortalUrl + "/faces/secureAdmin/submissions.xhtml");
        }

        /// <summary>
        /// Parses the current page with the "EdapyPeriods" definition and looks for each date's
        /// MM/yyyy in the first column of the "Periods" table. At the first missing period it calls
        /// CreatePeriod and stops. CreatePeriod returns to submissions, so the check runs again and
        /// adds at most one period per round. If the table is missing or has no columns, the date
        /// counts as present.
        /// </summary>
        private void CheckPeriodsExists(IList<DateTime> dates)
        {
            var mdoc = (mshtml.HTMLDocument)mybrowser.Document;
            var page = Parser.ParsePage(mdoc.documentElement.innerHTML, "EdapyPeriods");

            for (int i = 0; i < dates.Count; i++)
            {
                var searchPeriod = dates[i].ToString("MM/yyyy");

                var tables = page.Tables.Where(t => t.Name == "Periods");
                var table = tables.FirstOrDefault();
                if (table != null && table.Columns.Count > 0)//found period table
                {
                    var periodColumn = table.Columns.FirstOrDefault();
                    if (!periodColumn.Values.Contains(searchPeriod))
                    {
                        CreatePeriod(dates[i], dates);
                        return;
                    }
                }
                // Reached only when no period was missing; the browser then moves on to the
                // new-referral form.
                if (i == dates.Count - 1)
                    mybrowser.Navigate(PortalUrl + "/faces/secureUser/newReferral2.xhtml");
            }
        }

        /// <summary>
        /// Fills in the portal's new-period dialog step by step. Each step is wrapped in
        /// Utilities.Utils.CallAsync, and its work is sent back through Dispatcher.Invoke because
        /// the browser and its document belong to the UI thread. Each step reads mybrowser.Document
        /// again so that it sees the page as the previous click left it.
        /// </summary>
        private void CreatePeriod(DateTime dateTime, IList<DateTime> dates)
        {

            mshtml.HTMLDocument mdoc = (mshtml.HTMLDocument)mybrowser.Document;
            // This element id is written here directly rather than taken from _pageConfig.
            var addButton = mdoc.getElementById("submissionShow:j_idt105");
            addButton.click();

            Utilities.Utils.CallAsync(state => {

                this.Dispatcher.Invoke(new Action(() =>
                {
                    var doc = (mshtml.HTMLDocument)mybrowser.Document;
                    // Picks the last element that has exactly this class list; if there is none,
                    // the contract step is skipped.
                    var checkbox = Utils.FindElementsByClassName(doc, "div", "ui-chkbox-box ui-widget ui-corner-all ui-state-default")
                                       .LastOrDefault();
                    if (checkbox != null)
                    {
                        checkbox.click();
                        var donCheckBtn = doc.getElementById("contractForm:j_idt189");
                        donCheckBtn.click();
                    }

                    Utilities.Utils.CallAsync(s => {

                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            var openedDoc = (mshtml.HTMLDocument)mybrowser.Document;
                            mshtml.IHTMLElement periodTxt = openedDoc.getElementById("openPeriodForm:submissionPeriodDlg");
                            // Writes the missing month, e.g. 04/yyyy, into the period field before
                            // the dialog is confirmed.
                            periodTxt.setAttribute("value", dateTime.ToString("MM/yyyy"));
                            var periodBtn = openedDoc.getElementById("openPeriodForm:j_idt210");
                            periodBtn.click();

                            var submissionBtn = openedDoc.getElementById("submissionShow:j_idt148");
                            submissionBtn.click();

                            Utilities.Utils.CallAsync(st => {

                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    // Going back to submissions fires LoadCompleted, which checks
                                    // the periods again.
                                    mybrowser.Navigate(PortalUrl + "/faces/secureAdmin/submissions.xhtml");
                                    return;
                                }));
                            }, null);


                            return;
                        }));

                    }, null);

                    return;

                }));

            }, mdoc);



        }

        /// <summary>
        /// Starts the first visit whose ID is not yet in _completeVisits, and only that one. The
        /// next visit is started from the save callback, or at once when the visit is rejected.
        /// With IDs 5, 7 and 9, the first call handles 5, the following calls handle 7 and then 9,
        /// and a call after that finds nothing and the chain ends.
        /// </summary>
        private void RegisterVisits(IEnumerable<Visit> visits)
        {
            foreach (var visit in visits)
            {
                var completedVisit = _completeVisits.Where(cv => cv.ID == visit.ID).Count();
                if (completedVisit <= 0)
                {
                    _completeVisits.Add(visit);
                    // The visit is marked as taken before it is registered, so a rejected visit is
                    // not picked again. It is read again by ID so that the copy in use belongs to
                    // _dataContext.
                    RegisterVisit(visitRepos.GetById(visit.ID));
                    break;
                }
            }
        }

        private void RegisterVisit(Visit visit)
        {
            if (visit == null)
                return;

            // A rejected visit is skipped and the next one starts right away.
            if (!IsValidVisit(visit))
            {
                RegisterVisits(_visits);
                return;
            }
            
            try
            {
                var doc = (mshtml.HTMLDocument)mybrowser.Document;
                mshtml.IHTMLInputElement visitDate = doc.getElementById(_pageConfig.GetFieldHtmlId("VisitDateTxt")) as mshtml.IHTMLInputElement;
                if (visitDate != null)
                    visitDate.value = visit.VisitDate.ToString("dd/MM/yyyy");

                bool isIka = false;
                mshtml.IHTMLSelectElement insuranceCombo = doc.getElementById(_pageConfig.GetFieldHtmlId("HealthInsuranceCombo")) as mshtml.IHTMLSelectElement;
                if (visitDate != null)
                {
                    // Matches the patient's health fund by TypeId and ID; the mapping's Value is
                    // the option selected in the insurance list.
                    var mapping = _mappings.Where(m => m.TypeId == visit.Patient.HelathFund.TypeId && m.ObjectId == visit.Patient.HelathFund.ID)
                        .FirstOrDefault();
                    if (mapping != null)
                    {
                        Utils.SelectCombo(insuranceCombo, mapping.Value);
                        // This flag decides how AM is formatted below.
                        if (mapping.Value == "ΙΚΑ")
                            isIka = true;
                    }
                }

                //insured number
                mshtml.IHTMLInputElement insuredPesel = doc.getElementById(_pageConfig.GetFieldHtmlId("AM")) as mshtml.IHTMLInputElement;
                if (insuredPesel != null)
                {
                    //this is just for IKA
                    if (isIka)
                    {
                        // Keeps the part before the first '/' and left-pads it with zeros to 7
                        // characters, stripping leading zeros first when it is longer. "12345/06"
                        // gives "0012345", and "000123456" gives "0123456". A value longer than 7
                        // with no leading zeros, such as "12345678", stays as it is, because
                        // PadLeft never cuts.
                        string am = visit.Patient.AM;
                        if (am.Contains("/"))
                            am = visit.Patient.AM.Split('/')[0];

                        if (am.Length <= 7)//fill in zeroes
                            insuredPesel.value = am.PadLeft(7, '0');
                        else//remove first zeroes and add to seven size pesel
                            insuredPesel.value = am.TrimStart('0').PadLeft(7, '0');
                    }
                    else
                        insuredPesel.value = visit.Patient.AM;
                }

                // AMKA is copied unchanged.
                mshtml.IHTMLInputElement conPesel = doc.getElementById(_pageConfig.GetFieldHtmlId("AMKA")) as mshtml.IHTMLInputElement;
                if (conPesel != null)
                    conPesel.value = visit.Patient.PersonalDetail.AMKA;

                //street
                mshtml.IHTMLInputElement street = doc.getElementById(_pageConfig.GetFieldHtmlId("AddressStreet")) as mshtml.IHTMLInputElement;
                // Street, zip code and phone come from the first contact detail; when there are
                // none, the field gets null.
                if (street != null)
                    street.value = visit.Patient.PersonalDetail.ContactDetails.Select(c => c.StreetNumber).FirstOrDefault();

                //number
                mshtml.IHTMLInputElement number = doc.getElementById(_pageConfig.GetFieldHtmlId("Number")) as mshtml.IHTMLInputElement;
                // The Number field always gets ".".
                if (number != null)
                    number.value = ".";

                //zipcode
                mshtml.IHTMLInputElement zipCode = doc.getElementById(_pageConfig.GetFieldHtmlId("ZipCode")) as mshtml.IHTMLInputElement;
                if (zipCode != null)
                    zipCode.value = visit.Patient.PersonalDetail.ContactDetails.Select(c => c.PostCode).FirstOrDefault();

                //phone
                mshtml.IHTMLInputElement phone = doc.getElementById(_pageConfig.GetFieldHtmlId("Phone")) as mshtml.IHTMLInputElement;
                if (phone != null)
                    phone.value = visit.Patient.PersonalDetail.ContactDetails.Select(c => c.PhoneNumber).FirstOrDefault();

                mshtml.IHTMLSelectElement hasMedicine = doc.getElementById(_pageConfig.GetFieldHtmlId("HasMedicineCombo")) as mshtml.IHTMLSelectElement;
                // The first option text is chosen when the visit has any prescription, and the
                // second one otherwise.
                if (hasMedicine != null)
                    Utils.SelectCombo(hasMedicine, visit.Prescriptions.Count() > 0 ? "Ναι" : "Όχι");
                
                mshtml.IHTMLSelectElement hasExamination = doc.getElementById(_pageConfig.GetFieldHtmlId("HasExaminationCombo")) as mshtml.IHTMLSelectElement;
                // Counts the examinations across all the visit's referrals.
                if (hasExamination != null)
                    Utils.SelectCombo(hasExamination, visit.Referrals.SelectMany(r => r.ReferralExaminations).Count() > 0 ? "Ναι" : "Όχι");
                
                var saveBtn = doc.getElementById(_pageConfig.GetFieldHtmlId("comndButtonSave"));
                saveBtn.click();
                
                
                // The document is passed as state; the first delegate reads the save result on the
                // UI thread and then sleeps one second. The trailing callback saves and starts the
                // next visit.
                Utilities.Utils.CallAsync(s =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                    mshtml.HTMLDocument resultsDoc = (mshtml.HTMLDocument)s;
                    mshtml.IHTMLElement errorDiv = resultsDoc.getElementById(_pageConfig.GetFieldHtmlId("ErrorMessage"));
                    // If the error area has content, its text becomes the result and
                    // IsRegisteredEDAPY keeps its value. Otherwise the save dialog's text is
                    // stored and the visit is marked as registered. Line breaks and runs of
                    // whitespace become single spaces, so "Saved\r\n  OK" is stored as "Saved OK".
                    if (!string.IsNullOrEmpty(errorDiv.innerHTML))
                    {
                        string rep1 = errorDiv.innerText.Replace("\r", " ").Replace("\n", " ");
                        visit.EDAPYSubitionResult = Regex.Replace(rep1, @"\s+", " ");
                    }
                    else
                    {
                        mshtml.IHTMLElement resultMsgDiv = resultsDoc.getElementById(_pageConfig.GetFieldHtmlId("saveDialog"));
                        string rep2 = resultMsgDiv.innerText.Replace("\r", " ").Replace("\n", " ");
                        visit.EDAPYSubitionResult = Regex.Replace(rep2, @"\s+", " ");
                        visit.IsRegisteredEDAPY = true;
                    }

                    resultsDoc.getElementById("j_idt75").click();
                    }));

                    Thread.Sleep(1000);
                }, doc, 3, d => {
                    this.Dispatcher.Invoke(new Action(() => 
                    { 
                        try
                        {
                            // The result text and flag are saved before the next visit starts, so
                            // each finished visit is stored even if a later one fails.
                            _dataContext.Save();
                            this.RegisterVisits(_visits);
                        }
                        catch (Exception ex)
                        {
                            Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(ex, "UIPolicy");
                        }
                    }));
                });
            }
            catch (Exception ex)
            {
                // Errors while filling the form go to the "UIPolicy" policy and are thrown again
                // when it asks for that; otherwise nothing here starts the next visit.
                if (Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(ex, "UIPolicy"))
                    throw ex;
            }
        }

        /// <summary>
        /// Rejects a visit that is already registered, or one that would pass the limits. The
        /// limits count the registered visits from _registeredVisits whose VisitDate.Month matches.
        /// A patient with two such visits is refused a third, and once the month holds 200 visits
        /// any further visit is refused.
        /// </summary>
        private bool IsValidVisit(Visit visit)
        {
            if (visit.IsRegisteredEDAPY)
                return false;
                        
            var registeredMonthVisits = _registeredVisits.Where(v => v.VisitDate.Month == visit.VisitDate.Month && v.IsRegisteredEDAPY);

            if (registeredMonthVisits.Where(vt => vt.PatientId == visit.PatientId).Count() >= 2)
                return false;//max two visits per month to the same doctor

            if (registeredMonthVisits.Count() >= 200)
                return false;//max visits for this month reached
            
            return true;
        }

        /// <summary>
        /// Reads the portal credentials from the settings. If either one is empty it does nothing,
        /// and the browser stays on the sign-in page. Otherwise it writes them into the fields
        /// named in _pageConfig and clicks the sign-in button. The page that loads next goes
        /// through browser_LoadCompleted.
        /// </summary>
        private void Login()
        {

            var doc = (mshtml.HTMLDocument)mybrowser.Document;
            string username = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME_DAPI);
            string password = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD_DAPI);
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                return;

            mshtml.IHTMLElement userEl = doc.getElementById(_pageConfig.GetFieldHtmlId("DapiUsername"));
            if (userEl != null)
                userEl.setAttribute("value", username);

            mshtml.IHTMLElement passwordEl = doc.getElementById(_pageConfig.GetFieldHtmlId("DapiPassword"));
            if (passwordEl != null)
                passwordEl.setAttribute("value",password);

            // The collection is read through dynamic so that item(0), the first element with this
            // name, can be clicked.
            dynamic loginBtns = doc.getElementsByName("j_idt21");
            loginBtns.item(0).click();
        }
    }
}
