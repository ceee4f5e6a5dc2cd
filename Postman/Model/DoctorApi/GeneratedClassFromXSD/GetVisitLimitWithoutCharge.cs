namespace Model.DoctorApi.GeneratedClassFromXSD.GetVisitLimitWithoutCharge
{
    /// <summary>
    /// How many visits the patient may still make without charge.
    /// </summary>
    public class GetVisitLimitWithoutCharge
    {
        public object maxVisits { get; set; }
        public object currentVisits { get; set; }
        public bool payable { get; set; }
        public string message { get; set; }
    }
}
