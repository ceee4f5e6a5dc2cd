/*
 * Serializable record of string fields plus a nullable sync time. CheckData joins three of the
 * fields into one #-separated string.
 */
using System;

namespace Utilities.Common.Beans
{
    [Serializable]
    public class Pre
    {
        public string preNumber
        {
            get;
            set;
        }

        public string enarksi
        {
            get;
            set;
        }

        public string prothesmia
        {
            get;
            set;
        }

        public string katastasi
        {
            get;
            set;
        }

        public string kwdikosEpiskepsis
        {
            get;
            set;
        }

        public string imerominiaEpiskepsis
        {
            get;
            set;
        }

        public string amka
        {
            get;
            set;
        }

        public string eponymo
        {
            get;
            set;
        }

        public string onoma
        {
            get;
            set;
        }

        public string foreas
        {
            get;
            set;
        }

        public string ekdosi
        {
            get;
            set;
        }

        /// <summary>
        /// This is the only non-string field, and it stays null until a caller sets it.
        /// </summary>
        public DateTime? dtLastSync
        {
            get;
            set;
        }

        /// <summary>
        /// Joins preNumber, katastasi and kwdikosEpiskepsis with #, and null parts become empty
        /// text. For example, 123, A and null give 123#A#.
        /// </summary>
        public string CheckData()
        {
            return preNumber + "#" + katastasi + "#" + kwdikosEpiskepsis;
        }

        
    }
}
