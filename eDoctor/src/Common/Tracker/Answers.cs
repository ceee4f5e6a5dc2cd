using System;
using System.Collections.Generic;

namespace eDoctor.Common.Tracker
{
    /// <summary>
    /// Class used to contain answers for a type of Questionnaire
    /// </summary>
    public class Answers
    {
        /// <summary>
        /// Identifier number of the answers
        /// </summary>
        public int id_num { get; set; }

        /// <summary>
        /// List witch contains all Answers
        /// </summary>
        public List<SingleAnswer> AnswerList { get; set; }

        /// <summary>
        /// DateTime that the Patient answered
        /// </summary>
        public DateTime DateTaken { get; set; }
    }

    /// <summary>
    /// Class that represents the answer for a summary
    /// </summary>
    public class SingleAnswer
    {
        /// <summary>
        /// Ordinate number of the Answer
        /// </summary>
        public int number { get; set; }

        /// <summary>
        /// Patients Answer
        /// </summary>
        public string value { get; set; }

        /// <summary>
        /// In case that answer is a list with many answers
        /// </summary>
        public List<string> values { get; set; }
    }
}
