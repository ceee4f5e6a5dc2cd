/*
 * Report element kinds with int values from Header at 1 through ReportTitle at 9.
 */
namespace eDoctor.Common
{
    public enum TypeOfElement : int
    {
        /// <summary>
        /// Starting at 1 leaves 0, the enum's default value, outside every named member.
        /// </summary>
        Header = 1,
        Group,
        Row,
        AggregateGroup,
        InfoData,
        ColumnFooters,
        MedsPrescrByDoctorSummary,
        SecurityText,
        ReportTitle
    }
}
