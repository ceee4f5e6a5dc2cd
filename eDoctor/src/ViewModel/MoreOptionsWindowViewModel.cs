using GalaSoft.MvvmLight;

namespace eDoctor.ViewModel
{
    /// <summary>
    /// What the more-options window works on, one for the program (viewModel): the prescription
    /// to send to the patient without paper.
    /// </summary>
    public class MoreOptionsWindowViewModel : ViewModelBase
    {
        public static readonly MoreOptionsWindowViewModel viewModel = new MoreOptionsWindowViewModel();

        private string _PrescriptionBarcode;
        public string PrescriptionBarcode
        {
            get { return _PrescriptionBarcode; }
            set
            {
                _PrescriptionBarcode = value;
                RaisePropertyChanged(() => PrescriptionBarcode);
            }
        }
    }
}
