using System.Windows;
using eDoctor.Common;
using eDoctor.Model;
using eDoctor.ViewModel;

namespace eDoctor
{
    public partial class PatientsView : PageBase
    {
        public PatientsView()
        {
            InitializeComponent();
        }

        private void OpenRecord_Click(object sender, RoutedEventArgs e)
        {
            ((PatientsViewModel)DataContext).DoubleClickPatientSelectCommand.Execute(gvPatients.SelectedItem as Patient);
        }
    }
}
