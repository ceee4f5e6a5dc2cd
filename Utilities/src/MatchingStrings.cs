namespace Utilities
{
    /// <summary>
    /// Fixed texts that the program joins to user input. The password suffixes are secrets kept
    /// out of the source: the placeholders stand for them.
    /// </summary>
    public static class MatchingStrings
    {
        /// <summary>
        /// Joined to the caller-ID PIN to make the password of the export zip; the phone app must
        /// use the same.
        /// </summary>
        public static readonly string MOBILEDB_PASS_SUFFIX = "<MOBILEDB_PASS_SUFFIX>";

        /// <summary>
        /// Joined to the password that the user gives to an exported database copy.
        /// </summary>
        public static readonly string DB_EXPORTPASS_SUFFIX = "<DB_EXPORTPASS_SUFFIX>";

        /// <summary>
        /// Joined to the user name whose hash is the key of the portable edition's database.
        /// </summary>
        public static readonly string PORATABLE_DB_SUFFIX = "<PORTABLE_DB_SUFFIX>";
    }
}
