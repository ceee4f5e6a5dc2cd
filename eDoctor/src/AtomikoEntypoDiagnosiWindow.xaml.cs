/*
 * A modal window that shows a given text under a given label and title, and closes with a true
 * dialog result when OK is clicked. The text goes through the ResponseTextBoxText dependency
 * property, whose change callback copies each new value into ResponseTextBox. Once the native
 * window handle exists, the window clears the system-menu style bit, so its title bar loses the
 * system menu and close button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using Utilities;
using System.Windows.Threading;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using System.Data.SqlClient;

namespace eDoctor

{
    /// <summary>
    /// Interaction logic for AtomikoEntypoDiagnosiWindow.xaml
    /// </summary>

    public partial class atomikoEntypoDiagnosiWindow : Window
    {
        /// <summary>
        /// Win32 index -16 selects the window style word for GetWindowLong and SetWindowLong.
        /// </summary>
        const int GWL_STYLE = -16; //WPF's Message code for Title Bar's Style
        /// <summary>
        /// Win32 style bit that gives the title bar its system menu and close button.
        /// </summary>
        const int WS_SYSMENU = 0x80000; //WPF's Message code for System Menu

        public string ResponseTextBoxText
        {
            set { SetValue(ResponseTextBoxTextProperty, value); }
            get { return (string)GetValue(ResponseTextBoxTextProperty); }
        }

        /// <summary>
        /// The change callback writes every new value straight into ResponseTextBox, so the box
        /// shows the text even without a binding.
        /// </summary>
        public static readonly DependencyProperty ResponseTextBoxTextProperty =
            DependencyProperty.Register("ResponseTextBoxText", typeof(string), typeof(atomikoEntypoDiagnosiWindow),
            new PropertyMetadata((obj, args) =>
            {
                atomikoEntypoDiagnosiWindow prev = obj as atomikoEntypoDiagnosiWindow;
                if (prev != null)
                    prev.ResponseTextBox.Text = args.NewValue.ToString();
            })
            );


        public atomikoEntypoDiagnosiWindow(string diagnosiText, string pageTitle, string textBoxLabel)
        {
            DataContext = this;
            // SourceInitialized fires only after the native handle is created, when the window is
            // shown, so the handler is attached here ahead of that.
            SourceInitialized += new EventHandler(MainWindow_SourceInitialized);
            InitializeComponent();
            Title = pageTitle;
            ResponseTextBoxLabel.Text = textBoxLabel;
            // Must run after InitializeComponent, because the property callback touches
            // ResponseTextBox, which exists only from then on.
            ResponseTextBoxText = diagnosiText;
        }

        void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            System.Windows.Interop.WindowInteropHelper wih = new System.Windows.Interop.WindowInteropHelper(this);
            int val = GetWindowLong(wih.Handle, GWL_STYLE);
            // The style is read first and then masked, so every other style bit is kept and only
            // WS_SYSMENU is cleared.
            SetWindowLong(wih.Handle, GWL_STYLE, val & ~WS_SYSMENU);
        }

        private void cmdOK_Clicked(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int value);

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);
    }
}
