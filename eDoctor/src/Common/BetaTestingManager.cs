/*
 * Writes the BetaTester appSetting of the executable's own configuration file as "true" or "false"
 * and can tell the user the result for the named product. Both public methods only choose the
 * value and then hand over to SetBetaTester.
 */
using System;
using System.Configuration;
using System.Windows;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;

namespace eDoctor.Common
{
    /// <summary>
    /// Makes this installation a beta tester of the program's new features, or not: the
    /// appSetting BetaTester of the program's configuration file.
    /// </summary>
    public static class BetaTestingManager
    {
        public static void Set_Beta_User(bool showMessage, string product)
        {
            SetBetaTester(true, showMessage, product);
        }

        public static void Set_NonBeta_User(bool showMessage, string product)
        {
            SetBetaTester(false, showMessage, product);
        }

        private static void SetBetaTester(bool betaTester, bool showMessage, string product)
        {
            try
            {
                Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                // Removing before adding leaves one BetaTester entry carrying only the new value,
                // whether or not the key existed.
                configuration.AppSettings.Settings.Remove("BetaTester");
                configuration.AppSettings.Settings.Add("BetaTester", betaTester ? "true" : "false");
                configuration.Save(ConfigurationSaveMode.Modified);
                // Without the refresh, later reads of ConfigurationManager.AppSettings in this
                // process would still return the cached old value.
                ConfigurationManager.RefreshSection("appSettings");
                if (showMessage)
                {
                    MessageBox.Show((betaTester ? "Ενεργοποιήθηκαν" : "Απενεργοποιήθηκαν") + " οι δοκιμαστικές λειτουργίες του " + product + ".", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a configuration file that cannot be written, goes to the
                // UIPolicy exception policy. The user hears of it only when showMessage is true.
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                if (showMessage)
                {
                    MessageBox.Show("Δεν ήταν δυνατή η αλλαγή των δοκιμαστικών λειτουργιών.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
