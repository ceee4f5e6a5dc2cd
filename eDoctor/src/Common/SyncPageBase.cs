/*
 * Base page whose helpers work on an HTML document: filling login fields from stored settings,
 * spotting dialog elements, and building navigation URLs.
 */
using eDoctor.ViewModel;
using mshtml;
using System;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;

namespace eDoctor.Common
{
    public class SyncPageBase : Page
    {

        public SyncPageBase() : base() { }
        /// <summary>
        /// Sets only the value attributes of the fields that exist; nothing here submits the form.
        /// </summary>
        protected void Login(HTMLDocument dom)
        {
            string userName = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
            string password = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
            IHTMLElement uname = dom.getElementById("pt1:username::content");
            if (uname != null)
            {
                uname.setAttribute("value", userName, 1);
            }
            IHTMLElement pass = dom.getElementById("pt1:password::content");
            if (pass != null)
            {
                pass.setAttribute("value", password, 1);
            }
        }

        /// <summary>
        /// True when any one of the three ids is found in the document.
        /// </summary>
        protected bool IsModalOpen(HTMLDocument dom)
        {
            return dom.getElementById("pt1:cb_storedproc_msg") != null ||
                   dom.getElementById("pt1:pw1::_ttxt") != null ||
                   dom.getElementById("pt1:cb6") != null;
        }

        /// <summary>
        /// BaseUrl "B", page "p" and key "k" give "B/p?_adf.ctrl-state=k"; a missing BaseUrl
        /// setting leaves the part before the slash empty.
        /// </summary>
        protected String GetNavigationUrl(String sessionKey, String page)
        {
            return String.Format("{0}/{1}?_adf.ctrl-state={2}", ConfigurationManager.AppSettings["BaseUrl"], page, sessionKey);
        }
    }
}
