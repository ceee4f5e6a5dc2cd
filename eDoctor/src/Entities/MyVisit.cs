using System;

namespace eDoctor.Entities
{
    /// <summary>
    /// The visit being closed: its end (DateTime.MinValue while it has none) and whether it is
    /// charged (xreosimi).
    /// </summary>
    public class MyVisit
    {
        public DateTime VisitEndDateTime { get; set; }
        public bool VisitXreosimi { get; set; }
    }
}
