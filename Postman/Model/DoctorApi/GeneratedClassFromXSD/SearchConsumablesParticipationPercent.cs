namespace Model.DoctorApi.GeneratedClassFromXSD.SearchConsumablesParticipationPercent
{
    /// <summary>
    /// The patient's share in the cost of each consumable.
    /// </summary>
    public class SearchConsumablesParticipationPercent
    {
    }
}
