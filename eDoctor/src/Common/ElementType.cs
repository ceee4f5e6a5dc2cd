using System;
using System.Linq;

namespace eDoctor.Common
{
    /// <summary>
    /// Enum that represents type of the element
    /// </summary>
    public enum ElementType
    {
        /// <summary>
        /// Element is report header.
        /// </summary>
        Header = 1,

        /// <summary>
        /// Element is group header.
        /// </summary>
        Group = 2,

        /// <summary>
        /// Element is row of the table.
        /// </summary>
        Row = 3,

        /// <summary>
        /// Element is aggregate group.
        /// </summary>
        AggregateGroup = 4,

        /// <summary>
        /// Element contain report info like Time / Date, Report filter and so on.
        /// </summary>
        InfoData = 5,

        /// <summary>
        /// Element to print the details of the bottom of each of the selected columns
        /// </summary>
        ColumnFooters = 6,

        /// <summary>
        /// Element contains a list of doctors, the medicines that doctor have prescribe (with drugform) and the packages of the medicines
        /// This has the same look like the RowElement, except that it contained just a special cell with that special info
        /// That information has element that inherit from the simpleElement.
        /// </summary>
        MedsPrescrByDoctorSummary = 7,   

        /// <summary>
        /// Each member has an explicit number, and none is 0, so default(ElementType) matches no
        /// named member. Add new members after this one rather than renumbering, since casts to and
        /// from int rely on these values.
        /// </summary>
        SecurityText = 8
    }
}
