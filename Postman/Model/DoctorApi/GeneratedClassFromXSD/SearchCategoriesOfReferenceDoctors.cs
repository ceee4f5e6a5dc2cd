namespace Model.DoctorApi.GeneratedClassFromXSD.SearchCategoriesOfReferenceDoctors
{
    /// <summary>
    /// The categories of doctors a patient can be referred to.
    /// </summary>
    public class SearchCategoriesOfReferenceDoctors
    {
    }
}
