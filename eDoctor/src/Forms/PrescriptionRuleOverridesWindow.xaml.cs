/*
 * Asks the user to justify prescription rule overrides before continuing. The window binds to
 * itself and shows the list passed to its constructor. It closes with a true result only when
 * every rule is checked and has a reason. A header checkbox sets IsChecked on all rules at once.
 * Focusing the grid hides the validation message that a failed confirmation shows.
 */
using eDoctor.Entities;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Model.DoctorApi.GeneratedClassFromXSD.SearchOverrideTypes;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace eDoctor.Forms
{
	/// <summary>
	/// Interaction logic for PrescriptionRuleOverridesWindow.xaml
	/// </summary>
	public partial class PrescriptionRuleOverridesWindow : Window
	{
		private List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchOverrideTypes.PageItemReason> _WSPresOverrides;

		public List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchOverrideTypes.PageItemReason> WSPresOverrides
		{
			get
			{
				return _WSPresOverrides;
			}
			set
			{
				_WSPresOverrides = value;
			}
		}

		private List<PrescriptionRuleOverride> _RuleOverrides;
		public List<PrescriptionRuleOverride> RuleOverrides
		{
			get
			{
				return _RuleOverrides;
			}
			set
			{
				_RuleOverrides = value;
			}
		}

		public PrescriptionRuleOverridesWindow(List<PrescriptionRuleOverride> ruleOverrides)
		{
			InitializeComponent();
			// Bindings in the XAML resolve against this window's own properties, such as
			// RuleOverrides.
			this.DataContext = this;

			lblErrorMessage.Visibility = System.Windows.Visibility.Collapsed;

			RuleOverrides = ruleOverrides;

		}

		private void ButtonNo_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		private void ButtonYes_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				bool reasonsRequired = true;
				if (reasonsRequired)
				{
					bool reason = false;
					// The loop stops at the first rule that is unchecked or has neither reason. An
					// empty list leaves reason false, so the error label shows and the dialog
					// stays open. Example: for [checked with reason, unchecked], the loop ends on
					// the second rule and the window does not close.
					foreach (PrescriptionRuleOverride rule in this.RuleOverrides)
					{
						if (rule.IsChecked && (rule.WSPresOverrideReason != null || rule.Reason != null))
						{
							reason = true;
						}
						else
						{
							reason = false;
							break;
						}
					}
					if (reason == false)
					{
						lblErrorMessage.Visibility = System.Windows.Visibility.Visible;
					}
					else
					{
						this.DialogResult = true;
					}
				}
				else
				{
					this.DialogResult = true;
				}


			}
			catch (Exception ex)
			{
				// The exception goes through the UIPolicy handling policy before the error box is
				// shown, and the dialog stays open.
				_ = ExceptionPolicy.HandleException(ex, "UIPolicy");
				MessageBox.Show("Σφάλμα κατά την αιτιολόγηση των υπερβάσεων.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void overridesGridView_GotFocus(object sender, RoutedEventArgs e)
		{
			// Once the user returns to the grid to fill in reasons, the validation message is
			// cleared.
			if(lblErrorMessage.Visibility != Visibility.Collapsed)
			{
				lblErrorMessage.Visibility = System.Windows.Visibility.Collapsed;
			}

		}

		private void CheckBoxAll_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				CheckBox cb = sender as CheckBox;
				foreach (var rule in this.RuleOverrides)
				{
					// A sender that is not a CheckBox, or an indeterminate state, makes this line
					// throw. The catch below then reports the error.
					rule.IsChecked = cb.IsChecked.Value;
				}
			}
			catch (Exception ex)
			{
				_ = ExceptionPolicy.HandleException(ex, "UIPolicy");
				MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
		}
	}
}
