using System;
using System.Collections.Concurrent;
using System.Configuration;
using Utilities.Common.Beans;

namespace Utilities
{
    /// <summary>
    /// Process-wide state and settings of the program. The settings come from appSettings: the
    /// key APP_CONFIG_PREFIX names the site (a member of APP_CONFIG_PREFIX_VAVUES, REALSITE when
    /// absent), and each setting is read under the site's prefix (the member's Description, e.g.
    /// "_TestSite_AuthorizationToken") or, when that key is absent, under its plain name. Values
    /// may hold environment variables (%APPDATA%).
    /// </summary>
    public static partial class AppConfigManager
    {
        /// <summary>
        /// Name stem of the files that hold the results of one sync with the e-prescription site.
        /// </summary>
        public static string dapySyncResultsFileName = "dapySyncResults";

        /// <summary>
        /// Name stem of the files that hold the results of a multiple insert on that site.
        /// </summary>
        public static string dapyMultiInsertsResultsFileName = "dapyMultiInsertsResults";

        /// <summary>
        /// The sync results waiting for the main window to store them: the sync side adds, the
        /// main window's consumer takes them in order.
        /// </summary>
        public static BlockingCollection<FilesEquivalentBean> virtualFilesBlockCol = new BlockingCollection<FilesEquivalentBean>();

        public static bool syncWindowIsAlive = false;

        public static bool mobileExportIsAlive = false;

        public static readonly APP_CONFIG_PREFIX_VAVUES Site =
            (APP_CONFIG_PREFIX_VAVUES)Enum.Parse(typeof(APP_CONFIG_PREFIX_VAVUES), ConfigurationManager.AppSettings["APP_CONFIG_PREFIX"] ?? APP_CONFIG_PREFIX_VAVUES.REALSITE.ToString());

        /// <summary>
        /// Whether the web-service calls are logged; toggled from the main window.
        /// </summary>
        public static bool LogCalls = Utils.ConvertStringToBoolean(Read("LogCalls"));

        /// <summary>
        /// Whether the files of a sync that failed to be stored are kept in the error folder;
        /// toggled from the main window.
        /// </summary>
        public static bool moveLeftOvers = Utils.ConvertStringToBoolean(Read("moveLeftOvers"));

        /// <summary>
        /// The database file (folder and name).
        /// </summary>
        public static readonly string DBFILE_PATH = Read("DBFILE_PATH");

        /// <summary>
        /// The folder of the printed receipts and exports; it ends with a path separator, since
        /// file names are appended to it.
        /// </summary>
        public static readonly string PATIENT_RECEIPTS_FOLDER = Read("PATIENT_RECEIPTS_FOLDER");

        /// <summary>
        /// The zip file that the caller-ID export writes before it is moved to the phone's folder.
        /// </summary>
        public static readonly string TEMP_MOBILEXPORT_FILE = Read("TEMP_MOBILEXPORT_FILE");

        /// <summary>
        /// The time server that Utils.GetNetworkTime asks.
        /// </summary>
        public static readonly string NTP_SERVER = Read("NTP_SERVER");

        /// <summary>
        /// The address whose answer tells Utils.CheckForInternetConnection that there is a
        /// connection.
        /// </summary>
        public static readonly string INTERNET_CHECK_URL = Read("INTERNET_CHECK_URL");

        public static class License_Settings
        {
            /// <summary>
            /// The token that the licence service expects from this site's program.
            /// </summary>
            public static readonly string AuthorizationToken = Read("AuthorizationToken");
        }

        public static void ToggleLog()
        {
            LogCalls = !LogCalls;
        }

        public static void ToggleErrorLog()
        {
            moveLeftOvers = !moveLeftOvers;
        }

        /// <summary>
        /// The setting under the site's prefix, else under its plain name, with environment
        /// variables expanded; null when neither key is there.
        /// </summary>
        private static string Read(string name)
        {
            string value = ConfigurationManager.AppSettings[Utils.GetEnumDescription(Site) + name] ?? ConfigurationManager.AppSettings[name];
            return value == null ? null : Environment.ExpandEnvironmentVariables(value);
        }
    }
}
