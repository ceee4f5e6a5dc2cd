using eDoctor.Common.Tracker.Questiontypes;
using eDoctor.Common.Tracker.Users;
using System;
using System.Collections.Generic;
using System.Linq;
	
namespace eDoctor.Common.Tracker
{
    /// <summary>
    /// Class that represents a Questionnaire
    /// </summary>
    public class Questionnaire
    {
        /// <summary>
        /// "Container" for the answers of the patient
        /// All the asnwers to the qestions that the patient will provide will be transfered to this list.
        /// </summary>
        public List<Answers> Answers { get; set; }   

        /// <summary>
        /// List of questions.
        /// </summary>
        public List<IQuestion> Questions { get; set; }  

        /// <summary>
        /// ID of the questionnaire generated in TrackerDB.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Questionnaire start date
        /// </summary>
        public DateTime StartDate { get; set; }
        
        /// <summary>
        /// Questionnaire end date
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// The duration between repeats.
        /// </summary>
        public int Duration { get; set; }       

        /// <summary>
        /// The number of times that the questionnaire must be repeated from the patient.
        /// </summary>
        public int Repeat { get; set; }    
     

        /// <summary>
        /// All the times that the questionnaire was repeated
        /// </summary>
        public int TotalRepeats { get; set; }

        /// <summary>
        /// Doctor user of the Tracker. This is the user the assigned the questionnaire.
        /// </summary>
        public IPerson Doctor { get; set; }

        /// <summary>
        /// Patient user of the Tracker. The user to whom the cunstomizable questionnaire refers.
        /// </summary>
        public IPerson Patient { get; set; } 

        /// <summary>
        /// The title that will be visible to the patient when logged in
        /// </summary>
        public string Title { get; set; }  

        /// <summary>
        /// The short description
        /// </summary>
        public string Subtitle { get; set; }    


        /// <summary>
        /// Type of the questionnaire defined also in the TrackerDB presettings table.
        /// </summary>
        public string Type { get; set; }        

        /// <summary>
        /// Questionnaire state
        /// </summary>
        public string State { get; set; }       
     
        /// <summary>
        /// Has the questionnaire started
        /// </summary>
        public bool HasStarted { get; set; }

        /// <summary>
        /// Has the questionnaire not started
        /// </summary>
        public bool HasNotStarted { get; set; }

        /// <summary>
        /// Does the questionnaire has Alert
        /// </summary>
        public bool Alert { get; set; }
    }
}
