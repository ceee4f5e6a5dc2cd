using eDoctor.Common.Tracker;
using System.Collections.Generic;

namespace eDoctor.Common.Tracker.Questiontypes
{
    /// <summary>
    /// Question type whose members are the same as FaceQuestion and YesNo; only the class type
    /// tells them apart.
    /// </summary>
    public class NumberPick : IQuestion
    {
        /// <summary>
        /// Name of the question
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// The Order of the question, howmany time will be shown to the user.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// The title that will appear in the UI
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The wording of the question as shown to the patient.
        /// </summary>
        public string QuestionText { get; set; }
        
        /// <summary>
        /// A free-text type tag, kept apart from the CLR class of the question.
        /// </summary>
        public string QuestionType { get; set; }

        /// <summary>
        /// List that represents the diferente choices the user has.
        /// </summary>
        public List<string> Choices { get; set; }
    
        /// <summary>
        /// This stores the user result for a main question
        /// </summary>
        public string ExtraText { get; set; }
        
        /// <summary>
        /// This stores the number value.
        /// </summary>
        public int ExtraNumber { get; set; }

    }
}
