/*
 * Serializable record of string fields whose CheckData joins refNumber and katastasi into one
 * #-separated string.
 */
using System;

namespace Utilities.Common.Beans
{
    [Serializable]
    public class Ref
    {
        public string refNumber
        {
            get;
            set;
        }

        public string ekdosi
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

        public string examsCategory
        {
            get;
            set;
        }

        /// <summary>
        /// Computes refNumber + # + katastasi, with null parts becoming empty text, so two null
        /// fields give just #.
        /// </summary>
        public string CheckData()
        {
            return refNumber + "#" + katastasi;
        }


    }
}
