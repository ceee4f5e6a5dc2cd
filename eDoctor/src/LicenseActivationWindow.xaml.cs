/*
 * Dialog that shows the current license key, the days remaining and this machine's hardware ID,
 * and lets the user activate a new unlock key with the license service. ActivateLicense checks the
 * typed key and runs the activation on a worker thread. On success it stores the response in the
 * shared license object and refreshes the labels. OnClosing records that the window closed, so a
 * response that arrives late doesn't touch the UI.
 */
using eDoctor.License;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Postman.Services;
using System;
using System.Windows;
using System.Windows.Input;
using eDoctor.Common;
using eDoctor.Common.ApiManagers;
using Telerik.Windows.Controls;

namespace eDoctor
{
  public partial class LicenseActivationWindow : Window
  {
    /// <summary>
    /// Strips line breaks and spaces, so a key pasted across lines or with gaps is sent as one
    /// string; for example "AB12 CD34\r\n" becomes "AB12CD34".
    /// </summary>
    public string UnlockKey
    {
      get
      {
        return txtUnlockKey.Text
                  .Replace("\n", "")
                  .Replace("\r", "")
                  .Replace(" ", "");
      }
    }

    private EMLicense license;
    private string hardwareID;

    public LicenseActivationWindow(EMLicense license)
    {
      InitializeComponent();
      this.license = license;
      // Any failure while reading the license is swallowed, so the window still opens and the
      // hardware ID below is still generated and shown.
      try
      {
        if (string.IsNullOrEmpty(license.Key))
        {
          txtCurrentKey.Visibility = Visibility.Collapsed;
        }
        else
        {
          txtCurrentKey.Text = license.Key;
        }

        if (license.IsActive)
        {
          // F0 prints the day count with no decimals, rounding a fractional value such as 12.7 to
          // 13.
          lblExpirationInfo.Text = string.Format("Η άδεια χρήσης θα λήξει σε {0:F0} ημέρες", license.DaysLeft);
        }
        else
        {
          lblExpirationInfo.Text = string.Format("Η άδεια χρήσης θα λήξει σε {0:F0} ημέρες", 0);
        }


      }
      catch (Exception)
      {
      }

      var hardwareIDGenerator = new HardwareIDGenerator();
      hardwareID = hardwareIDGenerator.Generate();
      txtSystemInfo.Text = hardwareID;
    }

    /// <summary>
    /// Set once the window starts closing and checked after the awaited activation returns.
    /// </summary>
    bool isWindowClosed;
    protected override void OnClosing(System.ComponentModel.CancelEventArgs args)
    {
      isWindowClosed = true;
    }

    private void cmdOK_Clicked(object sender, RoutedEventArgs e)
    {
      this.DialogResult = true;
    }

    private async void ActivateLicense(object sender, RoutedEventArgs e)
    {
      try
      {
        // The button stays disabled during the request so it can't be sent twice; the finally
        // block re-enables it on every exit, including the early returns.
        cmdActivate.IsEnabled = false;

        if (UnlockKey.Trim() == string.Empty)
        {
          MessageBox.Show("Εισάγετε το κλειδί για να μπορέσετε να ενεργοποιήσετε το προϊόν", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Asterisk);
          return;
        }

        if (LicenseUtil.IsUnsafeInput(this.UnlockKey))
        {
          string exceptionStr = string.Join(" ", LicenseUtil.GetExceptionCharacters());
          MessageBox.Show("Το κλειδί δεν μπορεί να περιέχει τους παρακάτω χαρακτήρες :\n" + exceptionStr, "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
          return;
        }

        try
        {
          var unlockKey = UnlockKey;



          string userID = "";
          // With no server username the activation is sent with an empty user ID; otherwise the
          // username is sent hashed.
          if (!string.IsNullOrEmpty(((App)Application.Current).ServerUsername))
          {
            userID = Utilities.Utils.createHash(((App)Application.Current).ServerUsername);
          }


          var p = new EMLicenseManager(hardwareID, new Service_License(Utilities.AppConfigManager.License_Settings.AuthorizationToken));

          // Task.Run keeps the blocking activation call off the UI thread, and the await resumes
          // on the UI thread so the controls below can be updated.
          var response = await System.Threading.Tasks.Task.Run(() => p.ActivateKey(unlockKey, userID));

          if (this.isWindowClosed)
          {
            return;
          }

          if (response.Status == EMLicenseManager.EMLicenseActivationResponse.ResponseType.Success)
          {

            // A portable build accepts only keys the service marks as portable; any other key is
            // rejected before the license data is stored.
            if (App.IsPortable)
            {
              if (!response.data.key_is_portable)
              {
                MessageBox.Show("Δεν μπορείτε να χρησιμοποιήσετε αυτή την άδεια σε έκδοση Portable.", "alvarel", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
              }
            }


            license.SetLicenseData(response);
            txtActivationID.Text = license.ActivationID;
            txtCurrentKey.Text = license.Key;
            lblExpirationInfo.Text = string.Format("Η άδεια χρήσης θα λήξει σε {0:F0} ημέρες", license.DaysLeft);
            MessageBox.Show("Το κλειδί ενεργοποιήθηκε, πατήστε OK για να προχωρήσετε.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Asterisk);
          }
          else
          {
            // On failure the service's own error text is shown, and any attached exception is
            // passed to the UIPolicy handler.
            MessageBox.Show(response.error, "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            if (response.exception != null)
            {
              ExceptionPolicy.HandleException(response.exception, "UIPolicy");
            }
          }
        }
        catch (Exception ex)
        {
          ExceptionPolicy.HandleException(ex, "UIPolicy");
          MessageBox.Show("Συνέβη κάποιο λάθος.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
        }

      }
      finally
      {
        cmdActivate.IsEnabled = true;
      }
    }
  }
}
