using System.Windows;
using System.Windows.Controls;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// Interaction logic for UCQuestionnaireDisplay.xaml
    /// </summary>
    public partial class UCQuestionnaireDisplay : UserControl
    {
        public UCQuestionnaireDisplay()
        {
            // Loads the XAML and sets the named fields; use them only after this call.
            InitializeComponent();
        }
    }
}
