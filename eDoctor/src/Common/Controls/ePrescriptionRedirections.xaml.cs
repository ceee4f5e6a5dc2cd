/*
 * A user control that, when built, ticks each check box named after a given button name plus
 * "Check".
 */
using eDoctor.Model;
using System.Windows;
using System.Windows.Controls;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// Interaction logic for ePrescriptionRedirections.xaml
    /// </summary>
    public partial class ePrescriptionRedirections : UserControl
    {
        public ePrescriptionRedirections(string[] ButtonsLlist)
        {
            // This must run before the loop, or FindName finds no named elements.
            InitializeComponent();
            // Each name needs a matching CheckBox, or the null from FindName or the cast throws
            // NullReferenceException.
            foreach (string Button in ButtonsLlist)
                (this.FindName(Button + "Check") as CheckBox).IsChecked = true;
        }
    }
}
