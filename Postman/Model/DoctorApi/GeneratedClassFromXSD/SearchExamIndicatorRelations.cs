namespace Model.DoctorApi.GeneratedClassFromXSD.SearchExamIndicatorRelations
{
    /// <summary>
    /// The indicators measured by each examination.
    /// </summary>
    public class SearchExamIndicatorRelations
    {
    }
}
