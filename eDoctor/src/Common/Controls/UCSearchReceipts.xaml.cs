using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using eDoctor.Common.ApiManager;
using eDoctor.Common.myDATA;
using eDoctor.Entities;
using eDoctor.ViewModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Model.MyDataApi.GeneratedClassFromXSD.InvoicesDoc;
using Model.MyDataApi.GeneratedClassFromXSD.RequestedInvoicesDoc;
using Model.MyDataApi.GeneratedClassFromXSD.Response;
using Postman;
using Utilities;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// The receipts tab of the searches: the patient receipts of a period, from the receipt
    /// service or as the invoices sent to myDATA. Receipts ticked are sent to myDATA one after the
    /// other, a sent one can be cancelled there, and the period's receipts make the register of
    /// receipts (XLS). The myDATA replies come back through Utils.RunWS.
    /// </summary>
    public partial class UCSearchReceipts : UserControl, ISearchReceipts
    {
        private List<ReceiptData> receipts = new List<ReceiptData>();
        private SearchQuery lastQuery;

        public UCSearchReceipts()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts with the current month, up to today.
        /// </summary>
        public void LoadControl()
        {
            dtFrom.SelectedDate = DateTime.Today.AddDays(1 - DateTime.Today.Day);
            dtTo.SelectedDate = DateTime.Today;
        }

        public void UnloadControl()
        {
            setResultsReceipts(null);
        }

        public void setResultsReceipts(List<ReceiptData> searchReceiptDataList)
        {
            receipts = searchReceiptDataList ?? new List<ReceiptData>();
            receipts.Sort();
            gridReceipts.ItemsSource = receipts.ToList();
        }

        /// <summary>
        /// The invoices myDATA holds, as receipts, those of the period searched.
        /// </summary>
        public void MyDATAInvoicesRetrieved(RequestedDoc requestedDoc)
        {
            setResultsReceipts(ConvertersFromModelToUIClass.convertFromInvoiceToReceiptData(requestedDoc)
                .Where(r => lastQuery.IsInRange(r.IssueDate)).ToList());
        }

        /// <summary>
        /// The receipt sent last was accepted: it keeps its mark and QR link, the receipt service
        /// stores them, and the next ticked receipt is sent.
        /// </summary>
        public void setMyDATASubmitResult(ResponseDoc result)
        {
            ReceiptData receipt = EasyReceiptManager.TempReceiptForMyData;
            receipt.myDATAStatus = true;
            receipt.sendMyData = true;
            receipt.myDATASelectedForSubmit = false;
            receipt.Mark = result.response[0].Items[1].ToString();
            receipt.qrCodeLink = result.response[0].Items[2].ToString();

            string message;
            EasyReceiptManager.UpdateOneReceipt(out message, Base64User(), HashedUser(), new List<ReceiptData> { receipt });
            SendNextToMyDATA();
        }

        /// <summary>
        /// The receipt whose cancellation was sent is cancelled, by the mark of the cancellation,
        /// here and at the receipt service.
        /// </summary>
        public void MyDATAInvoiceCancelSuccess(ResponseDoc result = null)
        {
            ReceiptData receipt = EasyReceiptManager.TempReceiptForMyData;
            receipt.IsCanceled = true;
            if (result != null)
                receipt.cancelledByMark = result.response[0].Items[0].ToString();

            string message;
            EasyReceiptManager.CancelReceipt(out message, Base64User(), HashedUser(), new List<ReceiptData> { receipt });
            gridReceipts.ItemsSource = receipts.ToList();
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SearchQuery query = new SearchQuery { FromDate = dtFrom.SelectedDate, ToDate = dtTo.SelectedDate };
                string errors = query.Validate();
                if (errors != null)
                {
                    MessageBox.Show(errors, "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                lastQuery = query;

                if (rbMyDATA.IsChecked == true)
                {
                    AlvarelWS_CMD_MyDATA cmd = Utils.NewMyDATACommand(AlvarelWS_OPERATION.WS_OPERATION_MYDATA_GET_INVOICES, this);
                    cmd.data["mark"] = "0";
                    Utils.callWsMyDATA(cmd, false, true);
                    return;
                }

                string message;
                List<ReceiptData> found;
                if (EasyReceiptManager.GetReceipts(out message, Base64User(), HashedUser(), out found, query.FromDate.Value.Date, query.ToDate.Value.Date.AddDays(1).AddTicks(-1)))
                    setResultsReceipts(found);
                else
                    MessageBox.Show(message, "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την αναζήτηση αποδείξεων.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnSubmitMyDATA_Click(object sender, RoutedEventArgs e)
        {
            EasyReceiptManager.ListReceiptForMyData = receipts.Where(r => r.myDATASelectedForSubmit && !r.myDATAStatus && !r.IsCanceled).ToList();
            if (EasyReceiptManager.ListReceiptForMyData.Count == 0)
            {
                MessageBox.Show("Επιλέξτε αποδείξεις που δεν έχουν σταλεί στο myDATA.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            SendNextToMyDATA();
        }

        /// <summary>
        /// Sends the first receipt still waiting as a myDATA invoice; with none left, shows the
        /// receipts again.
        /// </summary>
        private void SendNextToMyDATA()
        {
            if (EasyReceiptManager.ListReceiptForMyData.Count == 0)
            {
                gridReceipts.ItemsSource = receipts.ToList();
                return;
            }
            ReceiptData receipt = EasyReceiptManager.ListReceiptForMyData[0];
            EasyReceiptManager.ListReceiptForMyData.RemoveAt(0);
            EasyReceiptManager.TempReceiptForMyData = receipt;

            InvoicesDoc doc = myDATAConverter.CreateInvoicesDoc(receipt);
            StringBuilder sb = new StringBuilder();
            using (TextWriter w = new StringWriter(sb))
            {
                new XmlSerializer(doc.GetType()).Serialize(w, doc);
            }

            AlvarelWS_CMD_MyDATA cmd = Utils.NewMyDATACommand(AlvarelWS_OPERATION.WS_OPERATION_MYDATA_SEND_INVOICE_OBJ, this);
            cmd.data["body"] = sb.ToString();
            cmd.data["AA"] = receipt.AA;
            Utils.callWsMyDATA(cmd, false, true);
        }

        private void btnCancelMyDATA_Click(object sender, RoutedEventArgs e)
        {
            ReceiptData receipt = gridReceipts.SelectedItem as ReceiptData;
            if (receipt == null || string.IsNullOrEmpty(receipt.Mark) || receipt.IsCanceled)
            {
                MessageBox.Show("Επιλέξτε απόδειξη που έχει σταλεί στο myDATA και δεν έχει ακυρωθεί.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            ConfirmWindow confirmWindow = new ConfirmWindow("Θέλετε σίγουρα να ακυρώσετε το παραστατικό με MARK " + receipt.Mark + ";", "Επιβεβαίωση", "Όχι", "Ναι");
            if (confirmWindow.ShowDialog() != true)
                return;

            EasyReceiptManager.TempReceiptForMyData = receipt;
            AlvarelWS_CMD_MyDATA cmd = Utils.NewMyDATACommand(AlvarelWS_OPERATION.WS_OPERATION_MYDATA_INVOICE_CANCEL, this);
            cmd.data["mark"] = receipt.Mark;
            Utils.callWsMyDATA(cmd, true, true);
        }

        /// <summary>
        /// All the invoices sent to myDATA, where one can be cancelled.
        /// </summary>
        private void btnTransmittedMyDATA_Click(object sender, RoutedEventArgs e)
        {
            new eDoctor.Forms.MyDATAAadeTransmittedWindow { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        /// <summary>
        /// The register of the receipts found, one sheet per month of the period.
        /// </summary>
        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            if (lastQuery == null || receipts.Count == 0)
            {
                MessageBox.Show("Δεν βρέθηκαν αποδείξεις προς εξαγωγή.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            new ReceiptUtils().PrintMontlyReceipts(AppConfigManager.PATIENT_RECEIPTS_FOLDER, receipts, lastQuery.FromDate.Value, lastQuery.ToDate.Value, chkDetailed.IsChecked == true);
        }

        /// <summary>
        /// The register of the receipts printed in the receipts folder in the period, read from
        /// their PDF files.
        /// </summary>
        private void btnRegisterFromPdf_Click(object sender, RoutedEventArgs e)
        {
            SearchQuery query = new SearchQuery { FromDate = dtFrom.SelectedDate, ToDate = dtTo.SelectedDate };
            string errors = query.Validate();
            if (errors != null)
            {
                MessageBox.Show(errors, "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            Dictionary<string, string> fieldValues = new Dictionary<string, string>
            {
                { "StartDateMonth", query.FromDate.Value.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) },
                { "EndDateMonth", query.ToDate.Value.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) }
            };
            new ReceiptUtils().PrintMontlyReceipts(AppConfigManager.PATIENT_RECEIPTS_FOLDER, fieldValues);
        }

        // The receipt service knows the doctor by "username:password" in Base64 and a hash of the
        // username, as ReceiptManager sends them.
        private static string Base64User()
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME) + ":" + MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD)));
        }

        private static string HashedUser()
        {
            return Utilities.Utils.createHash(MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME));
        }
    }
}
