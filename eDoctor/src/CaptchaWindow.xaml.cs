/*
 * Modal dialog that shows an image supplied by the caller, placed in row 0 of the main grid, and
 * closes with a true result.
 */
using System.Windows;
using System.Windows.Controls;

namespace eDoctor
{
    /// <summary>
    /// Interaction logic for CaptchaWindow.xaml
    /// </summary>
    public partial class CaptchaWindow : Window
    {
        public CaptchaWindow()
        {
            InitializeComponent();
        }
        public CaptchaWindow(Image Img)
        {
            InitializeComponent();
            Grid.SetRow(Img, 0);
            gridMain.Children.Add(Img);
        }

        private void btnCloseDialog_Click(object sender, RoutedEventArgs e)
        {
            // Assigning DialogResult closes the window and makes ShowDialog return true.
            this.DialogResult = true;
        }
    }
}
