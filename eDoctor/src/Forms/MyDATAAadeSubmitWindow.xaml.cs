/*
 * A WPF dialog that shows one receipt's invoice fields and sends the receipt to myDATA as an
 * invoice. The constructor fills the lookup lists and preselects a payment method. After
 * rendering, the receipt's VAT category is selected, and choosing a category writes net and VAT
 * amounts back into the receipt. OK validates the input, serializes an InvoicesDoc to XML and
 * passes it with stored credentials to Utils.callWsMyDATA, with the window itself as WSCaller. The
 * public MyDATAInvoiceSent and MyDataInvoiceSentError methods take the outcome and decide whether
 * the receipt is printed and whether the window closes without a prompt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Xml.Serialization;
using Model.MyDataApi.GeneratedClassFromXSD.InvoicesDoc;
using eDoctor.Common;
using eDoctor.Common.myDATA;
using eDoctor.Entities;
using System.Collections.ObjectModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Postman;
using eDoctor.ViewModel;
using System.IO;
using eDoctor.Common.ApiManager;
using Utilities;
using Model.MyDataApi.GeneratedClassFromXSD.Response;


using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using System.Windows.Threading;

namespace eDoctor.Forms
{
    /// <summary>
    /// Interaction logic for MyDATAAadeSubmitWindow.xaml
    /// </summary>
    public partial class MyDATAAadeSubmitWindow : Window, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Each lookup collection is filled in the constructor; because DataContext is the window
        /// itself, these properties are what the form can bind to.
        /// </summary>
        private ObservableCollection<string> _CountryCodes = new ObservableCollection<string>();
        public ObservableCollection<string> CountryCodes
        {
            get => _CountryCodes;
            set
            {
                _CountryCodes = value;
                RaisePropertyChanged("CountryCodes");
            }
        }


        private ObservableCollection<string> _InvoiceTypes = new ObservableCollection<string>();
        public ObservableCollection<string> InvoiceTypes
        {
            get => _InvoiceTypes;
            set
            {
                _InvoiceTypes = value;
                RaisePropertyChanged("InvoiceTypes");
            }
        }


        private ObservableCollection<string> _VATPaymentSuspensions = new ObservableCollection<string>();
        public ObservableCollection<string> VATPaymentSuspensions
        {
            get => _VATPaymentSuspensions;
            set
            {
                _VATPaymentSuspensions = value;
                RaisePropertyChanged("VATPaymentSuspensions");
            }
        }


        private ObservableCollection<string> _Currencies = new ObservableCollection<string>();
        public ObservableCollection<string> Currencies
        {
            get => _Currencies;
            set
            {
                _Currencies = value;
                RaisePropertyChanged("Currencies");
            }
        }


        private ObservableCollection<PaymentMethod> _PaymentMethods = new ObservableCollection<PaymentMethod>();
        public ObservableCollection<PaymentMethod> PaymentMethods
        {
            get => _PaymentMethods;
            set
            {
                _PaymentMethods = value;
                RaisePropertyChanged("PaymentMethods");
            }
        }


        private ObservableCollection<string> _VATExemptionCategories = new ObservableCollection<string>();
        public ObservableCollection<string> VATExemptionCategories
        {
            get => _VATExemptionCategories;
            set
            {
                _VATExemptionCategories = value;
                RaisePropertyChanged("VATExemptionCategories");
            }
        }


        private ObservableCollection<string> _IncomeClassificationTypes = new ObservableCollection<string>();
        public ObservableCollection<string> IncomeClassificationTypes
        {
            get => _IncomeClassificationTypes;
            set
            {
                _IncomeClassificationTypes = value;
                RaisePropertyChanged("IncomeClassificationTypes");
            }
        }


        private ObservableCollection<string> _IncomeClassificationCategories = new ObservableCollection<string>();
        public ObservableCollection<string> IncomeClassificationCategories
        {
            get => _IncomeClassificationCategories;
            set
            {
                _IncomeClassificationCategories = value;
                RaisePropertyChanged("IncomeClassificationCategories");
            }
        }

        /// <summary>
        /// Every print path calls this delegate without a null check, so the creator must assign it
        /// before the window can be closed or a result can arrive.
        /// </summary>
        public System.Action PrintReceipt;

        private List<VatCategory> _MyDATAVatCategories;

        private ReceiptData _ReceiptData;
        public ReceiptData receiptData
        {
            get => _ReceiptData;
            set
            {
                _ReceiptData = value;
                RaisePropertyChanged("receiptData");
            }
        }

        public List<VatCategory> MyDATAVatCategories
        {
            get => _MyDATAVatCategories;
            set
            {
                _MyDATAVatCategories = value;
                RaisePropertyChanged("MyDATAVatCategories");
            }
        }

        /// <summary>
        /// Set only after a successful submission, so that Window_Closing closes at once and skips
        /// the cancel prompt and the reprint.
        /// </summary>
        private bool _NeedsToCloseForm = false;

        #endregion

        #region Constructor

        public MyDATAAadeSubmitWindow(ReceiptData _receiptData)
        {
            InitializeComponent();

            // The receipt is stored before DataContext is set, so the first binding pass already
            // sees it.
            receiptData = _receiptData;
            DataContext = this;

            this.txtDoctorVAT.Text = _receiptData.VATNumber;
            MyDATAVatCategories = myDATAConverter.CreateVatCategorys();

            CountryCodes.Add("ΕΛΛΑΔΑ"); // CountryCodes

            InvoiceTypes.Add("ΑΠΥ"); // InvoiceTypes

            Currencies.Add("EUR"); // Currencies

            PaymentMethods = new ObservableCollection<PaymentMethod>(PaymentMethod.GetPaymentMethodsForMyDATA());

            // The method's ID is used directly as the list index, and an ID of 0 selects index 3
            // instead; for example, ID 2 selects the third entry.
            cmbPaymentMethod.SelectedIndex = _receiptData.PaymentMethod.ID == 0 ? 3 : _receiptData.PaymentMethod.ID;

            VATExemptionCategories.Add("Χωρίς ΦΠΑ - άρθρο 22 του Κώδικα ΦΠΑ"); // VATExemptionCategory

            IncomeClassificationTypes.Add("Πωλήσεις αγαθών και υπηρεσιών Λιανικές - Ιδιωτική Πελατεία"); // IncomeClassificationType

            IncomeClassificationCategories.Add("Έσοδα από Παροχή Υπηρεσιών"); // IncomeClassificationCategory

        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The category is matched by Code rather than by reference; if no category matches,
        /// FirstOrDefault leaves the selection null.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            this.cmbVATCategory.SelectedItem =
                    this.cmbVATCategory.Items
                    .Cast<VatCategory>()
                    .Where(x => x.Code == receiptData.VatCategory.Code)
                    .FirstOrDefault();
        }

        #region Buttons

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a modal window, which raises Closing as well.
            DialogResult = false;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Missing fields are reported before the zero-amount question, so the user is
                // never asked to confirm a zero amount on a form that would be rejected anyway.
                if (!CheckData())
                    return;

                if (!CheckForZeroAmount())
                    return;

                // The document is built from receiptData, which VATCategoryChanged and
                // PaymentMethodChanged have already updated from the form.
                InvoicesDoc doc = myDATAConverter.CreateInvoicesDoc(receiptData);

                XmlSerializer x = new XmlSerializer(doc.GetType());

                StringBuilder sb = new StringBuilder();
                // Serializing through a StringWriter produces a string, and the XML declaration
                // names UTF-16 because that is the writer's encoding.
                using (TextWriter w = new StringWriter(sb))
                {
                    x.Serialize(w, doc);
                }

                String sbased = sb.ToString();

                AlvarelWS_CMD_MyDATA cmd = new AlvarelWS_CMD_MyDATA();

                // The myDATA user ID and subscription key come from the application settings, not
                // from this form.
                cmd.ws_docAadeUserID = ViewModel.MainViewModel._settingsManager.getSetting(SETTINGS_KIND.MYDATA_AADE_USERID);
                cmd.ws_docSubscriptionKey = ViewModel.MainViewModel._settingsManager.getSetting(SETTINGS_KIND.MYDATA_SUBSCRIPTION_KEY);

                cmd.wsOperation = AlvarelWS_OPERATION.WS_OPERATION_MYDATA_SEND_INVOICE_OBJ;
                cmd.data["body"] = sbased;
                cmd.data["AA"] = txtAA.Text;
                // The window itself is placed in the command data, next to the XML body and the
                // number from txtAA.
                cmd.data["WSCaller"] = this;

                eDoctor.Common.Utils.callWsMyDATA(cmd, false, true);

                // This flag is set as soon as callWsMyDATA returns, whatever the response turns
                // out to be.
                receiptData.sendMyData = true;
            }
            catch (Exception ex)
            {
                // Any failure while building, serializing or sending is passed to the UI exception
                // policy, then a generic error box appears and the window stays open.
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την καταχώρηση του παραστατικού.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// All problems are collected into one message, so the user sees every missing field in a
        /// single warning instead of one at a time.
        /// </summary>
        private bool CheckData()
        {
            string errorMsg = "";

            int data;
            // The branch must be non-blank and must parse as an int; int.TryParse accepts
            // surrounding spaces, so " 5 " passes but "5a" fails.
            if (this.txtBranch.Text.Trim().Equals(""))
            {
                errorMsg += "Παρακαλώ συμπληρώστε τον Αριθμό Εγκατάστασης.\n";
            }
            else if (!(int.TryParse(this.txtBranch.Text, out data)))
            {
                errorMsg += "Παρακαλώ συμπληρώστε αριθμό για τον Αριθμό Εγκατάστασης.\n";
            }

            if (this.txtSeries.Text.Trim().Equals(""))
            {
                errorMsg += "Παρακαλώ συμπληρώστε την Σειρά.\n";
            }

            if (!radCalendar.SelectedDate.HasValue)
            {
                errorMsg += "Παρακαλώ συμπληρώστε την Ημ/νία Έκδοσης.\n";
            }

            // Index 0 counts as no payment method chosen.
            if (cmbPaymentMethod.SelectedIndex < 1)
            {
                errorMsg += "Παρακαλώ συμπληρώστε την Μέθοδο Πληρωμής.\n";
            }

            if (!errorMsg.Trim().Equals(""))
            {
                MessageBox.Show(errorMsg, "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the exact text "0" triggers the prompt, so "0.00" goes through unasked.
        /// </summary>
        private bool CheckForZeroAmount()
        {
            if (this.txtAmount.Text == "0")
            {
                string message = "Θέλετε σίγουρα να αποστείλετε μηδενικό παραστατικό;";

                ConfirmWindow confirmWindow = new ConfirmWindow(message, "Επιβεβαίωση", "Όχι", "Ναι");
                // Only an explicit false aborts; a null result from ShowDialog lets the submission
                // continue.
                if (confirmWindow.ShowDialog() == false)
                {
                    return false;
                }

                return true;
            }
            return true;

        }

        /// <summary>
        /// The mark is read from Items[1] and the QR link from Items[2] of the first response
        /// entry, so a shorter response throws out of this method.
        /// </summary>
        public void MyDATAInvoiceSent(ResponseDoc doc)
        {
            MessageBox.Show(this, "Το παραστατικό καταχωρήθηκε επιτυχώς στο myDATA!", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);

            receiptData.myDATAStatus = true;
            receiptData.Mark = doc.response[0].Items[1].ToString();
            receiptData.qrCodeLink = doc.response[0].Items[2].ToString();
            receiptData.sendMyData = true;

            List<ReceiptData> receipts = new List<ReceiptData> { receiptData };

            string username = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
            string password = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);

            string result;
            // The first credential is the Base64 of "username:password" in UTF-8, sent with a hash
            // of the username; neither result nor updated is checked here.
            var updated = EasyReceiptManager.UpdateOneReceipt(out result
                , Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)),
                Utilities.Utils.createHash(username),
                receipts);

            EasyStatisticsInfoManager manager = new EasyStatisticsInfoManager();
            manager.InsertEasyStatisticsInfoMyDataLog(DateTime.UtcNow);

            // The flag is set before DialogResult closes the window, so Window_Closing sees it and
            // returns without prompting.
            PrintReceipt();
            _NeedsToCloseForm = true;
            DialogResult = true;
        }

        /// <summary>
        /// Prints at most once across repeated errors: the first call sets qrCodeLink to "error",
        /// and later calls find that value and skip the print.
        /// </summary>
        public void MyDataInvoiceSentError()
        {
            if (receiptData.qrCodeLink == null || receiptData.qrCodeLink != "error")
            {

                receiptData.Mark = null;
                receiptData.qrCodeLink = "error";
                PrintReceipt();
            }
        }
        #endregion

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string p)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }

        /// <summary>
        /// Any answer other than an explicit yes (true) cancels the close.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if(_NeedsToCloseForm)
            {
                return;
            }

            string message = "Είστε σίγουρος-η ότι θέλετε να ακυρώσετε την αποστολή στο myDATA;";

            ConfirmWindow confirmWindow = new ConfirmWindow(message, "Επιβεβαίωση", "Όχι", "Ναι");
            if (confirmWindow.ShowDialog() != true)
            {
                e.Cancel = true;
                return;
            }

            // If the error path has already printed, marked by qrCodeLink being "error", the
            // receipt is not printed a second time.
            if (receiptData.qrCodeLink == null || receiptData.qrCodeLink != "error")
            {
                PrintReceipt();
            }
        }

        private void PaymentMethodChanged(object sender, SelectionChangedEventArgs e)
        {
            // The chosen method is what the invoice is sent with.
            this.receiptData.PaymentMethod = (PaymentMethod)this.cmbPaymentMethod.SelectedItem;
        }

        private void VATCategoryChanged(object sender, SelectionChangedEventArgs e)
        {
            this.receiptData.VatCategory = (VatCategory)this.cmbVATCategory.SelectedItem;

            // The exemption panel is shown only for a 0% category, where an exemption reason
            // applies.
            if (this.receiptData.VatCategory.VatPercentage != 0)
            {
                this.VatExemptionCategoryPanel.Visibility = Visibility.Hidden;
            }
            else
            {
                this.VatExemptionCategoryPanel.Visibility = Visibility.Visible;
            }

            // The net amount is taken out of the gross amount and rounded to two decimals; for
            // example, 50 at 24% gives 50 / 1.24 = 40.3226, so net is 40.32.
            this.receiptData.netValue = Math.Round(this.receiptData.Amount / (1 + (((double)this.receiptData.VatCategory.VatPercentage) / 100)), 2);
            // VAT is the remainder rather than being computed separately, so net plus VAT always
            // equals Amount; in the example above, VAT is 9.68, stored unrounded and rounded only
            // for display.
            this.receiptData.Vat = this.receiptData.Amount - this.receiptData.netValue;


            this.txtTotalNetValue.Text = this.receiptData.netValue.ToString();
            this.txtNetValue.Text = this.receiptData.netValue.ToString();
            this.txtAmount.Text = this.receiptData.Amount.ToString();
            this.txtTotalVatAmount.Text = Math.Round(this.receiptData.Vat, 2).ToString();
            this.txtVatAmount.Text = Math.Round(this.receiptData.Vat, 2).ToString();
            this.txtTotalGrossValue.Text = this.receiptData.Amount.ToString();
        }
    }
}
