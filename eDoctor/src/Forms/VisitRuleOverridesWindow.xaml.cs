/*
 * Collects a justification for each visit rule override before the dialog may be accepted. The
 * constructor stores the overrides and hides the error label. Yes accepts only if every override
 * is checked and has either a selected reason or typed reason text. Otherwise the error label is
 * shown, and the label hides again once the grid gets focus.
 */
using eDoctor.Common;
using eDoctor.Entities;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Model.DoctorApi.GeneratedClassFromXSD.SearchOverrideTypes;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using static Model.DoctorApi.GeneratedClassFromXSD.SearchOverrideTypes.PageItemReason;

namespace eDoctor.Forms
{
    public partial class VisitRuleOverridesWindow : Window
    {
        private List<PageItemReason> _WSPresOverrides;
        private List<VisitRuleOverride> _RuleOverrides;

        public List<PageItemReason> WSPresOverrides
        {
            get { return _WSPresOverrides; }
            set { this._WSPresOverrides = value; }
        }

        public List<VisitRuleOverride> RuleOverrides
        {
            get { return _RuleOverrides; }
            set { this._RuleOverrides = value; }
        }

        public VisitRuleOverridesWindow(List<VisitRuleOverride> ruleOverrides)
        {
            InitializeComponent();
            this.DataContext = this;

            lblErrorMessage.Visibility = Visibility.Collapsed;
            
            // This list is what the dialog shows and what ButtonYes_Click validates.
            this._RuleOverrides = ruleOverrides;
        }

        private void ButtonNo_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starts as true, so an empty list passes the check and the dialog is accepted.
                bool bYesButton = true;

                foreach (VisitRuleOverride item in RuleOverrides)
                {
                    if (item.IsChecked)
                    {
                        // Only "" counts as missing typed text, so a reason of spaces alone is
                        // accepted.
                        if (item.WSPresOverrideReason != null || (item.Reason != null && !item.Reason.Equals("")))
                        {
                            bYesButton = true;
                            continue;
                        }
                    }
                    // This line is reached for an unchecked item or a checked item with no reason.
                    // For items A ok, B unchecked, C ok, the loop stops at B and C is never
                    // checked.
                    bYesButton = false;
                    break;
                }

                if (!bYesButton)
                {
                    lblErrorMessage.Visibility = Visibility.Visible;
                }
                else
                {
                    // Accepting closes the modal dialog, and the opener reads the reasons from the
                    // same VisitRuleOverride objects.
                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την αιτιολόγηση των υπερβάσεων.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void overridesGridView_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the grid clears the error, so the user can fix the rows and press Yes
            // again.
            if (lblErrorMessage.Visibility != Visibility.Collapsed)
            {
                lblErrorMessage.Visibility = Visibility.Collapsed;
            }
        }
    }
}
