namespace eDoctor.Common.myDATA
{
    /// <summary>
    /// A myDATA VAT category: Code is the category sent to myDATA (1-7), VatPercentage its rate.
    /// </summary>
    public class VatCategory
    {
        public int Code { get; set; }
        public string Label { get; set; }
        public int VatPercentage { get; set; }

        public VatCategory(int code, string label, int percent)
        {
            Code = code;
            Label = label;
            VatPercentage = percent;
        }

        public override string ToString()
        {
            return Label;
        }
    }
}
