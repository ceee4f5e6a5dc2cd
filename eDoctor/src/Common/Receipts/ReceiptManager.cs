/*
 * Runs the patient-receipt flow on one shared data context. ReceiptPromt opens the context and its
 * connection, then SetBaseReceiptData fills the receipt from stored settings and fetches the
 * available series through EasyReceiptManager. The PromptForPatientReceipt dialog lets the user
 * edit the receipt. On confirmation, SetSettings writes the chosen series, number, signature and
 * branch back to the settings, creates the receipt remotely and saves. Printing comes after that:
 * directly, or from the MyDATAAadeSubmitWindow's PrintReceipt event when its checkbox is ticked.
 * ReceiptPromt's finally block disposes the context that every step receives, so no helper may
 * keep it.
 */
using eDoctor.Common.ApiManager;
using eDoctor.Entities;
using eDoctor.Forms;
using eDoctor.Model;
using eDoctor.Repositories;
using eDoctor.ViewModel;
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Data.Objects;
using System.IO;
using System.Windows;
using Utilities;

namespace eDoctor.Common.Receipts
{
    public class ReceiptManager
    {
        /// <summary>
        /// Any exception, whether from the database, the remote calls or the dialogs, is caught
        /// here and shown as one generic error box, so the caller never learns which step failed.
        /// </summary>
        public void ReceiptPromt(ReceiptData receiptData)
        {
            ReceiptUtils receiptUtilities;
            // Declared outside the try so the finally block can reach it; it stays null if
            // GetInstance throws, which the null checks there allow for.
            IDataContext _dataContext = null;

            try
            {
                // The connection is opened explicitly, so every later settings read and save on
                // this context runs over one open connection until the finally block closes it.
                _dataContext = ServiceLocator.Current.GetInstance<IDataContext>();
                ((EDoctorContext)_dataContext).Connection.Open();


                // SetBaseReceiptData returns the same receipt object it was given, now filled,
                // together with the series list the dialog offers.
                var baseReceiptData = SetBaseReceiptData(_dataContext, receiptData);
                receiptData = baseReceiptData.Item1;
                var availableReceiptSeries = baseReceiptData.Item2;

                PromptForPatientReceipt promptForPatientReceiptDialogBox = new PromptForPatientReceipt(receiptData, availableReceiptSeries);
                // ShowDialog returns bool?, so a cancelled or closed dialog (false or null) ends
                // the flow without saving or printing.
                if (promptForPatientReceiptDialogBox.ShowDialog() == true)
                {
                    // From here on, the dialog's receiptData is the object that gets saved, sent
                    // and printed.
                    receiptData = promptForPatientReceiptDialogBox.receiptData;

                    receiptUtilities = new ReceiptUtils();


                    // SetSettings also creates the receipt through EasyReceiptManager and calls
                    // Save itself, so the edited settings are stored before the save below runs.
                    SetSettings(_dataContext, receiptData);

                    //Save settings
                    _dataContext.Save();

                    if (promptForPatientReceiptDialogBox.chkboxMyData.IsChecked.Value)
                    {
                        MyDATAAadeSubmitWindow myDATAAadeSubmitWindow = new MyDATAAadeSubmitWindow(receiptData);

                        // The lambda captures the edited receiptData, so in this branch printing
                        // happens only if the window raises PrintReceipt.
                        myDATAAadeSubmitWindow.PrintReceipt += () => ProcessReceipt(receiptData, receiptUtilities, _dataContext);
                        myDATAAadeSubmitWindow.ShowDialog();
                    }
                    else
                    {
                        ProcessReceipt(receiptData, receiptUtilities, _dataContext);
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Συνέβη κάποιο λάθος.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                // The connection is disposed before the context that owns it.
                if (_dataContext != null)
                {
                    ((EDoctorContext)_dataContext).Connection.Dispose();
                }

                if (_dataContext != null)
                {
                    _dataContext.Dispose();
                    _dataContext = null;
                }
            }
        }

        /// <summary>
        /// printDouble is passed on only as PrintReceipt's third argument; the two calls are
        /// otherwise identical.
        /// </summary>
        private void ProcessReceipt(ReceiptData receiptData, ReceiptUtils receiptUtilities, IDataContext _dataContext)
        {
            if (receiptData.printDouble)
            {
                receiptUtilities.PrintReceipt(receiptUtilities.CreateDictFromReceiptData(receiptData), AppConfigManager.PATIENT_RECEIPTS_FOLDER, true, receiptData.qrCodeLink);
            }
            else
            {
                receiptUtilities.PrintReceipt(receiptUtilities.CreateDictFromReceiptData(receiptData), AppConfigManager.PATIENT_RECEIPTS_FOLDER, false, receiptData.qrCodeLink);
            }
        }

        /// <summary>
        /// Ensures the receipts folder exists before anything is printed. It then copies the
        /// signature, last AA, series and branch-number settings onto the receipt and fetches the
        /// available series using the user's credentials.
        /// </summary>
        private Tuple<ReceiptData, List<ReceiptSeries>> SetBaseReceiptData(IDataContext dataContext, ReceiptData receipt)
        {
            if (!Directory.Exists(AppConfigManager.PATIENT_RECEIPTS_FOLDER))
            {
                Directory.CreateDirectory(AppConfigManager.PATIENT_RECEIPTS_FOLDER);
            }

            DoctorRepository doctorRepository = new DoctorRepository(dataContext);
            var _SettingsMangaer = new SettingsManager();

            _SettingsMangaer.Initialize(dataContext);

            var seting_ReceiptSignature = _SettingsMangaer.getCompleteSetting(SettingsCode.Receipt_Signature);
            var seting_ReceiptAA = _SettingsMangaer.getCompleteSetting(SettingsCode.Receipt_LastAA);
            var seting_ReceiptSeries = _SettingsMangaer.getCompleteSetting(SettingsCode.Receipt_Series);

            var branchNum = _SettingsMangaer.getCompleteSetting(SettingsCode.AADE_BranchNum).Value;

            // EasyReceipt API #account
            string receiptSeries = _SettingsMangaer.getCompleteSetting(SettingsCode.EasyReceipt_RECEIPT_SERIES).Value;

            receipt.Signature = seting_ReceiptSignature.Value;
            receipt.Series = seting_ReceiptSeries.Value;
            receipt.AA = seting_ReceiptAA.Value;




            // Credentials come from the application-wide settings manager, not from the
            // context-bound one created above.
            var username = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
            var password = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);


            // The auth value is Base64 of the UTF-8 text "username:password"; for example, "a" and
            // "b" give "a:b", encoded as "YTpi".
            var availableSeries = EasyReceiptManager.GetReceiptSeries(out var receipt_response, Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username + ":" + password)), Utils.createHash(username), branchNum, receiptSeries);

            receipt.myDATASelectedForSubmit = false; //this is set from the select check box

            receipt.BranchNum = branchNum;

            return Tuple.Create(receipt, availableSeries);
        }

        /// <summary>
        /// Works on the tracked Setting entities returned by getCompleteSetting, so assigning their
        /// Value is enough for Save to store the edited series, AA, signature and branch.
        /// </summary>
        private void SetSettings(IDataContext dataContext, ReceiptData receiptData)
        {
            var _SettingsMangaer = new SettingsManager();
            _SettingsMangaer.Initialize(dataContext);

            //Settings
            Setting set_Signature = _SettingsMangaer.getCompleteSetting(SettingsCode.Receipt_Signature);
            Setting set_AA = _SettingsMangaer.getCompleteSetting(SettingsCode.Receipt_LastAA);
            Setting set_Series = _SettingsMangaer.getCompleteSetting(SettingsCode.Receipt_Series);

            set_Series.Value = receiptData.Series;
            set_AA.Value = receiptData.AA;
            set_Signature.Value = receiptData.Signature;

            Setting set_BranchNum = _SettingsMangaer.getCompleteSetting(SettingsCode.AADE_BranchNum);
            set_BranchNum.Value = receiptData.BranchNum;

            // begin save receipt
            var username = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
            var password = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);


            // The UUID is built from the username hash before CreateReceipt, so the receipt sent
            // in the single-element list already carries it.
            receiptData.CreateUUID(Utils.createHash(username));
            var receipt_resp = new List<ReceiptData>();
            receipt_resp.Add(receiptData);


            var receiptref = EasyReceiptManager.CreateReceipt(out var receipt_response, Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username + ":" + password)), Utils.createHash(username), receipt_resp);
            dataContext.Save();
            // end save receipt

        }
    }
}
