/*
 * Shows a rotating HTML banner in an embedded web browser and opens a click-through link when the
 * user clicks it. LoadBanner picks the page. On the first call of each calendar day, tracked in
 * the application resource BannerDate, it calls GetNewBannerIndex, which advances the rotation
 * index and saves it in the LastShownBannerIndex setting. Later calls that day reread the stored
 * index and show the same banner. Both paths download banners.xml from BaseUrl and pass its banner
 * elements through filterBannerList, which returns parallel lists of page URLs and left/right
 * redirect pairs. The chosen pair goes into the redirectLinks field, which the click handler
 * attached after each page load reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Xml;
using eDoctor.Entities;
using System.Net;
using System.IO;
using System.Xml.Serialization;
using CommonServiceLocator;
using eDoctor.Repositories;
using System.Windows;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using eDoctor.Model;
using System.Data.Entity;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// Interaction logic for Banner.xaml
    /// </summary>
    public partial class Banner : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Redirect pair for the banner being shown: element 0 opens for clicks on the left half,
        /// element 1 for the right half, and either may be null. It stays null until a banner is
        /// picked from the filtered list and is only replaced when one is.
        /// </summary>
        private string[] redirectLinks = null;
        /// <summary>
        /// The banner pages and their list banners.xml (appSettings BannerServiceUrl, ending with '/').
        /// </summary>
        private static readonly string BaseUrl = System.Configuration.ConfigurationManager.AppSettings["BannerServiceUrl"] ?? "https://banners.example/news/banners/";

        public Banner()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Picks a banner for the given customer and size and navigates to it. Any exception is
        /// wrapped in an ApplicationException with a Greek user message and handed to the UIPolicy
        /// exception policy, so callers never see it. This covers network, XML, settings and URI
        /// failures and a missing BannerDate resource. If the failure comes before Navigate, the
        /// browser keeps its current page.
        /// </summary>
        public void LoadBanner(string licenseCustomerID, BANNER_TYPE bannerType)
        {
            string path = BaseUrl;

            try
            {
                // With no customer ID, no setting or banner list is read and the fixed page in the
                // else branch is used.
                if (!string.IsNullOrEmpty(licenseCustomerID))
                {                    
                    // The unboxing cast needs BannerDate to already hold a DateTime. Today's date
                    // is stored before fetching, so a failure inside GetNewBannerIndex still
                    // counts as today's rotation and later calls take the same-day branch.
                    if ((DateTime)System.Windows.Application.Current.Resources["BannerDate"] < DateTime.Now.Date)
                    {
                        System.Windows.Application.Current.Resources["BannerDate"] = DateTime.Now.Date;
                        path = GetNewBannerIndex(licenseCustomerID, bannerType);
                    }
                    else
                    {
                        // Same day: show the banner at the stored index without advancing it. If
                        // the setting can't be parsed, int.TryParse leaves index at 0.
                        int index = 0;

                        IDataContext context = ServiceLocator.Current.GetInstance<IDataContext>();
                        SettingsManager settingsManager = new SettingsManager();
                        settingsManager.Initialize(context);
                        // Only the title of the first DoctorSpeciality lookup is matched. Without
                        // such a lookup the empty string is used, which matches only a '*' or an
                        // empty entry in a banner's specialties.
                        string doctorSpecialityNameInDB = "";

                        string bannerIndex = settingsManager.getSetting(SettingsCode.LastShownBannerIndex);
                        int.TryParse(bannerIndex, out index);

                        List<string> bannerlist = new List<string>();
                        // This local shadows the redirectLinks field, which is assigned explicitly
                        // through this.redirectLinks below.
                        List<string[]> redirectLinks = new List<string[]>();

                        LookupRepository LookupRepository = new LookupRepository(context);
                        LookUp banner = LookupRepository.GetFirstLookupByType(LookupType.DoctorSpeciality);

                        if (banner != null)
                        {
                            doctorSpecialityNameInDB = banner.Title;
                        }



                        // Five-second timeout. A slow or unreachable service throws into the catch
                        // below.
                        WebRequest request = WebRequest.Create(BaseUrl + @"/banners.xml");
                        request.Timeout = 5000;
                        using (WebResponse response = request.GetResponse())
                        {
                            using (StreamReader mystream = new StreamReader(response.GetResponseStream(), System.Text.Encoding.GetEncoding("utf-8")))
                            {

                                string content = mystream.ReadToEnd();

                                XmlDocument xdocument = new XmlDocument();
                                xdocument.LoadXml(content);
                                XmlNodeList xnList = xdocument.GetElementsByTagName("banner");

                                Tuple<List<string>, List<string[]>> bannerListTuple = filterBannerList(xnList, bannerType, doctorSpecialityNameInDB, licenseCustomerID);

                                bannerlist = bannerListTuple.Item1;
                                redirectLinks = bannerListTuple.Item2;
                            }
                        }

                        // A stored index past the end of today's filtered list, for example 4 with
                        // 3 banners, is handled by GetNewBannerIndex, which wraps it to 0 and
                        // saves it. An empty list also takes this branch, since 0 > -1, and
                        // GetNewBannerIndex then returns null.
                        if(index > bannerlist.Count - 1)
                        {
                            path = GetNewBannerIndex(licenseCustomerID, bannerType);
                        }
                        else if (bannerlist.Count > 0)
                        {
                            path = bannerlist[index];

                            // The redirect pair at the same index belongs to this page, because
                            // filterBannerList fills both lists together.
                            this.redirectLinks = redirectLinks[index];
                        }
                        else
                        {
                            path = null;
                        }
                    }
                }
                else
                {
                    // Fixed page for calls without a customer ID: the path becomes BaseUrl
                    // followed by b//index.html.
                    path = path + @"" + "b" + @"" + @"//index.html";
                }


                // The browser is sized before navigating: SMALL gets 130 by 380, any other type 80
                // by 380. The click handler splits clicks at half of this width.
                if (bannerType == BANNER_TYPE.SMALL)
                {
                    BannerBrowser.Height = 130;
                    BannerBrowser.Width = 380;
                }
                else
                {
                    BannerBrowser.Height = 80;
                    BannerBrowser.Width = 380;
                }
                // A null path, from an empty filtered list, leaves the browser on its current
                // page.
                if (path != null)
                {
                    Uri fullpath = new Uri(path);
                    BannerBrowser.Navigate(fullpath);
                }
            }
            catch (Exception ex)
            {
                string msg = "Συνέβη κάποιο λάθος με το Banner του alvarel.";
                ExceptionPolicy.HandleException(new ApplicationException(msg, ex), "UIPolicy");
            }
        }

        /// <summary>
        /// Advances the rotation by one and wraps past the end of the filtered list to 0. It stores
        /// the new index and returns the matching page URL, or null when no banner passes the
        /// filter. It also sets the redirectLinks field when a banner is found. Unlike LoadBanner
        /// it catches nothing, so network, XML and database failures reach the caller.
        /// </summary>
        public string GetNewBannerIndex(string licenseCustomerID, BANNER_TYPE bannerType)
        {
            string path = BaseUrl;

            int index = 0;

            IDataContext context = ServiceLocator.Current.GetInstance<IDataContext>();
            SettingsManager settingsManager = new SettingsManager();
            settingsManager.Initialize(context);
            string doctorSpecialityNameInDB = "";

            string bannerIndex = settingsManager.getSetting(SETTINGS_KIND.LAST_SHOWN_BANNER_INDEX);
            int.TryParse(bannerIndex, out index);
            LookupRepository LookupRepository = new LookupRepository(context);
            LookUp banner = LookupRepository.GetFirstLookupByType(LookupType.DoctorSpeciality);

            if (banner != null)
            {
                doctorSpecialityNameInDB = banner.Title;
            }

            List<string> bannerlist = new List<string>();
            List<string[]> redirectLinks = new List<string[]>();

            WebRequest request = WebRequest.Create($"{BaseUrl}banners.xml");
            request.Timeout = 5000;
            using (WebResponse response = request.GetResponse())
            {
                using (StreamReader mystream = new StreamReader(response.GetResponseStream(), System.Text.Encoding.GetEncoding("utf-8")))
                {

                    string content = mystream.ReadToEnd();

                    XmlDocument xdocument = new XmlDocument();
                    xdocument.LoadXml(content);
                    XmlNodeList xnList = xdocument.GetElementsByTagName("banner");

                    Tuple<List<string>, List<string[]>> bannerListTuple = filterBannerList(xnList, bannerType, doctorSpecialityNameInDB, licenseCustomerID);

                    bannerlist = bannerListTuple.Item1;
                    redirectLinks = bannerListTuple.Item2;

                }
            }

            // Example: stored 1 with 3 banners gives 2. Stored 2 gives 3, which is past the end
            // and wraps to 0. With an empty list the index becomes 0 and is still saved.
            index +=  1;
            if (index > (bannerlist.Count - 1))
                index = 0;

            if (bannerlist.Count > 0)
            {
                this.redirectLinks = redirectLinks[index];
                path = bannerlist[index];
            }
            else
            {
                path = null;
            }

            // Saves the new index over an explicitly opened connection. The finally block disposes
            // the connection and the context whether or not the save succeeds. If no
            // LastShownBannerIndex setting row exists, nothing is written.
            try
            {
                ((EDoctorContext)context).Connection.Open();
                SettingRepository settingsRepository = new SettingRepository(context);
                Setting setting = settingsRepository.GetSettingByCode(SettingsCode.LastShownBannerIndex);
                if (setting != null)
                {
                    setting.Value = index.ToString();
                    context.Save();
                }
            }
            finally
            {
                if (context != null)
                {
                    ((EDoctorContext)context).Connection.Dispose();
                    ((IDisposable)context).Dispose();
                    context = null;
                }
            }
            return path;
        }

        /// <summary>
        /// Turns banner elements into page URLs and redirect pairs. A banner is kept only if it has
        /// filename, specialties, customers, startDateTime and endDateTime children, lists the
        /// doctor's specialty or '*', lists the customer ID or '*', and is active now. The two
        /// lists are parallel and in document order. Entries are split on commas without trimming,
        /// so ' 12' doesn't match '12'.
        /// </summary>
        public Tuple<List<string>, List<string[]>> filterBannerList(XmlNodeList bannerList, BANNER_TYPE bannerType, string doctorSpecialityNameInDB, string licenseCustomerID)
        {
            List<string> retFiles = new List<string>();
            List<string[]> retRedirectLinks = new List<string[]>();


            foreach(XmlNode launchOption in bannerList)
            {
                XmlNode filename_Node = launchOption.SelectSingleNode("filename");
                XmlNode filename2_Node = launchOption.SelectSingleNode("filename2");
                XmlNode redirect_Node = launchOption.SelectSingleNode("redirect");
                XmlNode redirect2_Node = launchOption.SelectSingleNode("redirect2");
                XmlNode specialties_Node = launchOption.SelectSingleNode("specialties");
                XmlNode customers_Node = launchOption.SelectSingleNode("customers");
                XmlNode startDateTime_Node = launchOption.SelectSingleNode("startDateTime");
                XmlNode endDateTime_Node = launchOption.SelectSingleNode("endDateTime");

                if (filename_Node != null && specialties_Node != null && customers_Node != null && startDateTime_Node != null && endDateTime_Node != null)
                {
                    string filename = filename_Node.InnerText;
                    string[] specialites = specialties_Node.InnerText.Split(',');
                    string[] customers = customers_Node.InnerText.Split(',');

                    if (specialites.Contains(doctorSpecialityNameInDB) || specialites.Contains("*"))
                    {
                        if (customers.Contains(licenseCustomerID) || customers.Contains("*"))
                        {
                            DateTime startdate = DateTime.MaxValue;
                            DateTime enddate = DateTime.MinValue;

                            // Dates use yyyy-MM-dd HH:mm:ss in the invariant culture. A failed
                            // TryParseExact sets its out value to DateTime.MinValue, replacing the
                            // initial values above. So an unreadable start counts as already
                            // started, and an unreadable end counts as already ended, which drops
                            // the banner. On success the same text is parsed again with the same
                            // result.
                            if ((DateTime.TryParseExact(startDateTime_Node.InnerText, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out startdate)))
                            {
                                startdate = DateTime.ParseExact(startDateTime_Node.InnerText, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.NoCurrentDateDefault);
                            }

                            if ((DateTime.TryParseExact(endDateTime_Node.InnerText, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out enddate)))
                            {
                                enddate = DateTime.ParseExact(endDateTime_Node.InnerText, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.NoCurrentDateDefault);
                            }

                            // Both bounds are inclusive and compared with the local clock.
                            if (startdate.Ticks <= DateTime.Now.Ticks)
                            {
                                if (enddate.Ticks >= DateTime.Now.Ticks)
                                {
                                    // SMALL selects an Indexb.html page, every other type
                                    // Indexs.html.
                                    string bannertype = bannerType == BANNER_TYPE.SMALL ? "b" : "s";
                                    string[] redirects = { BaseUrl + filename, BaseUrl + filename }; //left, right
                                    string path = BaseUrl + filename;

                                    // Example with filename spring, filename2 v2, redirect a.html,
                                    // no redirect2 and SMALL. The page is BaseUrl +
                                    // spring/v2/Indexb.html, the left redirect is BaseUrl +
                                    // spring/v2/a.html and the right is null. Without a redirect
                                    // element both sides are null, whatever redirect2 holds.
                                    if (filename2_Node != null)
                                    {
                                        if(redirect_Node != null)
                                        {
                                            redirects[0] += @"/" + filename2_Node.InnerText + @"/" + redirect_Node.InnerText;
                                            if (redirect2_Node != null)
                                                redirects[1] += @"/" + filename2_Node.InnerText + @"/" + redirect2_Node.InnerText;
                                            else
                                                redirects[1] = null;
                                        }
                                        else
                                        {
                                            redirects[0] = null;
                                            redirects[1] = null;
                                        }
                                        
                                        path = path + @"/" + filename2_Node.InnerText + @"/Index" + bannertype + ".html";
                                    }
                                    else
                                    {
                                        if(redirect_Node != null)
                                        {
                                            redirects[0] += @"/" + redirect_Node.InnerText;
                                            if (redirect2_Node != null)
                                                redirects[1] += @"/" + redirect2_Node.InnerText;
                                            else
                                                redirects[1] = null;
                                        }
                                        else
                                        {
                                            redirects[0] = null;
                                            redirects[1] = null;
                                        }
                                        path = path + @"/Index" + bannertype + ".html";
                                    }

                                    retRedirectLinks.Add(redirects);
                                    retFiles.Add(path);
                                }
                            }
                        }
                    }
                }
            }

            return Tuple.Create(retFiles, retRedirectLinks);
        }

        /// <summary>
        /// Returns true once the browser has a document with a URL. On an exception it logs through
        /// UIPolicy, shows a Greek error message box and returns false.
        /// </summary>
        public bool Isloaded()
        {
            try
            {
                if (BannerBrowser != null)
                {
                    System.Windows.Forms.HtmlDocument htmlDoc = BannerBrowser.Document;

                    if (htmlDoc != null)
                    {
                        if (htmlDoc.Url != null)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                System.Windows.MessageBox.Show("Συνέβη κάποιο λάθος με το Banner του alvarel.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return false;
        }


        /// <summary>
        /// Reveals the banner host whenever a page finishes loading. Click handling is attached
        /// only when a redirect pair exists. Removing the handler before adding it keeps a single
        /// subscription when this event fires more than once.
        /// </summary>
        private void BannerBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            bannerFromHost.Visibility = Visibility.Visible;

            if (redirectLinks == null)
                return;

            BannerBrowser.Document.Click -= BannerDocument_Click;
            BannerBrowser.Document.Click += BannerDocument_Click;
        }

        /// <summary>
        /// Reads the field at click time, so it uses the latest banner choice. With the 380 width,
        /// X 150 picks the left link and X 200 the right. If that side's link is null the other
        /// side's is used, and if both are null nothing opens. The URL is handed to Process.Start.
        /// </summary>
        private void BannerDocument_Click(object sender, HtmlElementEventArgs e)
        {
            string[] links = redirectLinks;
            if (links == null)
                return;

            int side = e.ClientMousePosition.X < BannerBrowser.Width / 2 ? 0 : 1; //left, right
            string redirect = links[side] ?? links[1 - side];
            if (redirect != null)
                System.Diagnostics.Process.Start(redirect);
        }
    }
}
