using System.Windows.Input;
using eDoctor.Common;
using eDoctor.Model;
using eDoctor.ViewModel;

namespace eDoctor
{
    public partial class PatientRecordView : PageBase
    {
        public PatientRecordView()
        {
            InitializeComponent();
        }

        private void gvVisits_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ((PatientRecordViewModel)DataContext).ShowVisitCommand.Execute(gvVisits.SelectedItem as Visit);
        }
    }
}
