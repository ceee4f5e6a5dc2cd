/*
 * Serializable data holder that pairs a Code string with a Title string through two read-write
 * auto-properties.
 */
using System;

namespace Utilities.Common.Beans
{
    [Serializable]
    public class Icd10s
    {
        #region Properties

        public string Code
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        
        #endregion
    }
}
