using System.Windows;

namespace eDoctor.Forms
{
    /// <summary>
    /// Interaction logic for SpashScreenCustom.xaml
    /// </summary>
    public partial class SpashScreenCustom : Window
    {
        /// <summary>
        /// A window holding a single image, with no logic of its own.
        /// </summary>
        public SpashScreenCustom()
        {
            this.InitializeComponent();
        }
    }
}
