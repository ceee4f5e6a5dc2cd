namespace Model.DoctorApi.GeneratedClassFromXSD.SearchUserUnitLimits
{
    /// <summary>
    /// The doctor's limits in the selected prescribing unit.
    /// </summary>
    public class SearchUserUnitLimits
    {
        public bool canPrescribeWithCommercialName { get; set; }
    }
}
