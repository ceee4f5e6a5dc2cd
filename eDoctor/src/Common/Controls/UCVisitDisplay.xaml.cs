using Postman.JsonGeneratedClasses.Visits;
using System.Windows.Controls;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// A visit as the service holds it, read only.
    /// </summary>
    public partial class UCVisitDisplay : UserControl
    {
        public UCVisitDisplay()
        {
            InitializeComponent();
        }

        public void setVisit(JSVisit jsVisit)
        {
            DataContext = jsVisit;
        }
    }
}
