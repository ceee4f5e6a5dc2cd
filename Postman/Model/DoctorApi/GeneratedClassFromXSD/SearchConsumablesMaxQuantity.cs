namespace Model.DoctorApi.GeneratedClassFromXSD.SearchConsumablesMaxQuantity
{
    /// <summary>
    /// The most of each consumable that may be prescribed.
    /// </summary>
    public class SearchConsumablesMaxQuantity
    {
    }
}
