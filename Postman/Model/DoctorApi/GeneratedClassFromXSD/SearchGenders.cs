namespace Model.DoctorApi.GeneratedClassFromXSD.SearchGenders
{
    /// <summary>
    /// Genders.
    /// </summary>
    public class SearchGenders
    {
    }

    public class ListItem
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
