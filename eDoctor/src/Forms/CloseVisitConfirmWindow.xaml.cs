/*
 * Shows a confirmation dialog before closing a visit and lets the user decide whether the visit is
 * chargeable. The constructor first marks the given quota as not payable if the visit already has
 * an end time or the visit limit is reached. It then shows either the limit counters or an
 * explanatory message. Only the Yes button writes the checkbox state back into the visit.
 */
using eDoctor.Entities;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace eDoctor.Forms
{
    /// <summary>
    /// Interaction logic for CloseVisitConfirmWindow.xaml
    /// </summary>
    public partial class CloseVisitConfirmWindow : Window
    {
        private VisitQuota VisitQuota;
        private MyVisit MyVisit;
        public CloseVisitConfirmWindow(VisitQuota visitQuota, MyVisit MyVisit)
        {
            InitializeComponent();

            VisitQuota = visitQuota;
            this.MyVisit = MyVisit;
            if (VisitQuota != null && this.MyVisit != null)
            {
                // MinValue means no end time yet, so any other value means the visit already
                // ended. The quota object passed in is changed here, so the caller sees the new
                // payable flag and message.
                if(this.MyVisit.VisitEndDateTime != DateTime.MinValue)
                {
                    VisitQuota.payable = false;
                    VisitQuota.message = "Έχει ανοιχτεί από ολοκληρωμένη";
                }
                else if (VisitQuota.maxVisits > 0 && VisitQuota.currentVisits >= VisitQuota.maxVisits)
                {
                    VisitQuota.payable = false;
                    VisitQuota.message = "Έχετε ξεπεράσει τον μέγιστο αριθμό επισκέψεων (200). Η επίσκεψη δεν μπορεί να χρεωθεί";
                }
                chkboxXreosimi.IsEnabled = VisitQuota.payable;
                chkboxXreosimi.IsChecked = this.MyVisit.VisitXreosimi;
                if (VisitQuota.payable)
                {
                    lblMaxVisits.Content = VisitQuota.maxVisits;
                    lblCurrentVisits.Content = VisitQuota.currentVisits;
                }
                else
                {
                    lblXreosimi.Foreground = Brushes.Gray;
                    // This prefix matches the limit message set above, which is shown on its own
                    // without the generic prefix.
                    if (VisitQuota.message.StartsWith("Έχετε ξεπεράσει"))
                    {
                        lblMessage.Content = VisitQuota.message;
                    }
                    else
                    {
                        lblMessage.Content = "Η επίσκεψη δεν χρεώνεται";
                        if (!VisitQuota.message.Equals(""))
                        {
                            lblMessage.Content += " ("+ VisitQuota.message+")";
                        }
                    }
                    VisitLimitsPanel.Visibility = Visibility.Collapsed;
                    lblMessage.Visibility = Visibility.Visible;
                }
            }
        }

        private void Button_Click_Yes(object sender, RoutedEventArgs e)
        {
            if (MyVisit != null)
            {
                // An undetermined checkbox state counts as not chargeable.
                MyVisit.VisitXreosimi = chkboxXreosimi.IsChecked ?? false;
            }
            // Setting DialogResult closes a window opened with ShowDialog and returns this value
            // to the caller.
            this.DialogResult = true;
        }
        private void Button_Click_No(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
