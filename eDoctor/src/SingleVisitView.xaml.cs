using eDoctor.Common;
using Postman.JsonGeneratedClasses.Visits;

namespace eDoctor
{
    /// <summary>
    /// One visit as the e-prescription service holds it.
    /// </summary>
    public partial class SingleVisitView : PageBase
    {
        public SingleVisitView()
        {
            InitializeComponent();
        }

        public SingleVisitView(JSVisit visit)
            : this()
        {
            DataContext = visit;
        }
    }
}
