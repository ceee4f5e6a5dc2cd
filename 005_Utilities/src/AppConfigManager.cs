namespace Utilities
{
    /// <summary>
    /// Process-wide state and settings of the program.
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
    }
}
