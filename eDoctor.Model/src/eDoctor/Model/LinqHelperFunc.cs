/*
 * Tests a string against an SQL LIKE-style pattern without regard to case. The EdmFunction
 * attribute lets LINQ to Entities queries map the call to Custom_Like, while in-memory calls run
 * the regex below.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Text.RegularExpressions;

namespace eDoctor.Model
{
    public static class LinqHelperFunc
    {
        [EdmFunction("eDoctorModel", "Custom_Like")]
        public static bool Like(this string input, string pattern)
        {
            pattern = Regex.Escape(pattern);
            // % becomes a lazy run of any characters and _ becomes one character, so "a%c" turns
            // into "a.*?c"; the regex has no anchors, so a match anywhere in the input counts.
            pattern = pattern.Replace("%", ".*?").Replace("_", ".");
            // Undoes the escaping of brackets and caret, so a class such as "[a-c]" still works as
            // a regex character class.
            pattern = pattern.Replace(@"\[", "[").Replace(@"\]", "]").Replace(@"\^", "^");
            return Regex.IsMatch(input, pattern, RegexOptions.IgnoreCase);
        }
    }
}
