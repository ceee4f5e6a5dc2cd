using System;

namespace eDoctor.Entities
{
    /// <summary>
    /// A biometric value of the patient (weight, height, ...) as the service keeps it.
    /// </summary>
    public class BiometricItem
    {
        public string ID { get; set; }
        public string description { get; set; }
        public string biovalue { get; set; }
        public string unit { get; set; }
        public DateTime? InsertDate { get; set; }

        public void setInsertDate(string insertDate) { InsertDate = ServiceDate.Parse(insertDate); }
    }
}
