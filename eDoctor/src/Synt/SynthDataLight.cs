using Postman.JsonGeneratedClasses.Visits;

namespace eDoctor.Synt
{
    /// <summary>
    /// The light data of the active visit, as a reply carries it under "SynthDataLight": the
    /// visit's own fields, without its steps and patient, so the working area takes it as the
    /// active visit.
    /// </summary>
    public class SynthDataLight : JSVisit
    {
    }
}
