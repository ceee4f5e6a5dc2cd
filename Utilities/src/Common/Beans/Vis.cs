/*
 * Serializable record of string fields whose CheckData returns the kwdikosEpiskepsis value alone.
 */
using System;

namespace Utilities.Common.Beans
{
    [Serializable]
    public class Vis
    {
        
        public string amka
        {
            get;
            set;
        }

        public string eponimo
        {
            get;
            set;
        }

        public string onoma
        {
            get;
            set;
        }

        public string foreasAsfalisis
        {
            get;
            set;
        }

        public string enarksi
        {
            get;
            set;
        }

        public string liksi
        {
            get;
            set;
        }

        public string katastasi
        {
            get;
            set;
        }

        public string xrewmeniStoOrio
        {
            get;
            set;
        }

        public string kwdikosEpiskepsis
        {
            get;
            set;
        }

        /// <summary>
        /// Returns kwdikosEpiskepsis as it is, so unlike the CheckData of Pre and Ref it can return
        /// null.
        /// </summary>
        public string CheckData()
        {
            return kwdikosEpiskepsis;
        }
    }
}
