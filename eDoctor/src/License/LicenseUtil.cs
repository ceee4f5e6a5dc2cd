using System.Linq;

namespace eDoctor.License
{
    /// <summary>
    /// Checks on a key typed by the user before it is sent to the licence service.
    /// </summary>
    public static class LicenseUtil
    {
        private static readonly string[] ExceptionCharacters = { "<", ">", "\"", "'", "&", ";", "\\", "/", "%", "{", "}", "(", ")", "=", "+", "?", "#", "*" };

        /// <summary>
        /// True when the input holds one of the characters that a key cannot hold.
        /// </summary>
        public static bool IsUnsafeInput(string input)
        {
            return input != null && ExceptionCharacters.Any(input.Contains);
        }

        public static string[] GetExceptionCharacters()
        {
            return (string[])ExceptionCharacters.Clone();
        }
    }
}
