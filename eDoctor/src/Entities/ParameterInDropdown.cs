namespace eDoctor.Common.Controls
{
    /// <summary>
    /// One option of a LOOKUP or ENUM treatment protocol parameter: its number and its text.
    /// </summary>
    public class ParameterInDropdown
    {
        public string Num { get; set; }
        public string Description { get; set; }
    }
}
