/*
 * Static checks that classify the licensed customer by comparing App.license.CustomerID, a string,
 * against fixed lists of ids. Each method returns false when the id is null or not in its list.
 * Some lists are unions of others: IsDeveloper accepts exactly the ids of IsDeveloperFixed plus
 * IsDeveloperPortable, and the same grouping holds for the next three methods. The overload of
 * IsOfPortableType that takes a key applies the portable list to any given id instead of the
 * license's.
 */
namespace eDoctor
{
    public static class CompanyIdentity
    {
        public static bool IsDeveloper()
        {
            // The == operator on strings is an exact ordinal match, so values such as "017" or "
            // 17" never match.
            if(App.license.CustomerID != null)
                if (App.license.CustomerID == "17" || App.license.CustomerID == "23" || App.license.CustomerID == "56" || App.license.CustomerID == "53")    // GET COMPANY TYPE
                    return true;

            return false;
             
        }

        /// <summary>
        /// Any id added here or to IsDeveloperPortable must also be added to IsDeveloper, so that
        /// IsDeveloper stays the union of both.
        /// </summary>
        public static bool IsDeveloperFixed()
        {
            if (App.license.CustomerID != null)
                if (App.license.CustomerID == "17" || App.license.CustomerID == "23" || App.license.CustomerID == "56")    // GET COMPANY TYPE 
                    return true;

            return false;

        }

        /// <summary>
        /// "53" also appears in both IsOfPortableType lists, so the portable classifications agree
        /// for this id.
        /// </summary>
        public static bool IsDeveloperPortable()
        {
            if (App.license.CustomerID != null)
                if (App.license.CustomerID == "53")    // GET COMPANY TYPE
                    return true;

            return false;

        }

        /// <summary>
        /// Covers the ids of IsTorrolixFixed together with IsTorrolixPortable.
        /// </summary>
        public static bool IsTorrolix()
        {

            if (App.license.CustomerID != null)
                if (App.license.CustomerID == "22" || App.license.CustomerID == "30" || App.license.CustomerID == "52")    // GET COMPANY TYPE
                    return true;

            return false;

        }

        /// <summary>
        /// Any id added here must also be added to the combined check above, so that it keeps
        /// covering both variants.
        /// </summary>
        public static bool IsTorrolixFixed()
        {

            if (App.license.CustomerID != null)
                if (App.license.CustomerID == "22" || App.license.CustomerID == "30")    // GET COMPANY TYPE
                    return true;

            return false;

        }

        /// <summary>
        /// "52" also appears in both IsOfPortableType lists.
        /// </summary>
        public static bool IsTorrolixPortable()
        {

            if (App.license.CustomerID != null)
                if (App.license.CustomerID == "52")    // GET COMPANY TYPE
                    return true;

            return false;
        }

        public static bool IsJalvafen()
        {
            if (App.license.CustomerID != null)
                if (App.license.CustomerID == "38" || App.license.CustomerID == "41")    // GET COMPANY TYPE
                    return true;

            return false;
        }

        public static bool IsHelp()
        {
            if (App.license.CustomerID != null)
                if (App.license.CustomerID == "31" || App.license.CustomerID == "40")    // GET COMPANY TYPE
                    return true;

            return false;
        }

        /// <summary>
        /// The id list must stay the same as in the string overload below; it contains the ids used
        /// by IsDeveloperPortable and IsTorrolixPortable.
        /// </summary>
        public static bool IsOfPortableType()
        {
            if (App.license.CustomerID != null)
                if (App.license.CustomerID == "53" || App.license.CustomerID == "52" || App.license.CustomerID == "95" || App.license.CustomerID == "102" || App.license.CustomerID == "103" || App.license.CustomerID == "104" || App.license.CustomerID == "105" || App.license.CustomerID == "106" || App.license.CustomerID == "107")    // GET COMPANY TYPE
                    return true;

            return false;
        }

        /// <summary>
        /// A null key returns false. Otherwise it returns the same answer the parameterless
        /// overload would give if the license carried this id.
        /// </summary>
        public static bool IsOfPortableType(string key)
        {
            if (key != null)
                if (key == "53" || key == "52" || key == "95" || key == "102" || key == "103" || key == "104" || key == "105" || key == "106" || key == "107")    // GET COMPANY TYPE
                    return true;

            return false;
        }

        /// <summary>
        /// Matches the single id "61" only.
        /// </summary>
        public static bool IsRENVIREX()
        {
            if (App.license.CustomerID != null)
                if (App.license.CustomerID == "61")
                    return true;

            return false;
        }
    }
}
