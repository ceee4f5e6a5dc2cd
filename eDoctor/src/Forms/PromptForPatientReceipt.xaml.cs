/*
 * Edits a patient's receipt in a dialog and writes it back to receiptData on OK. The constructor
 * fills every control from receiptData and supplies defaults where values are missing: the next
 * number, today's date, the VAT category with code 7 and cash. Choosing a listed series proposes
 * that series' next number and branch. btnOK_Click checks the number, date and amount, copies the
 * controls into receiptData, derives net value and VAT from the gross amount and closes with true.
 * A failed check leaves receiptData untouched.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using eDoctor.Common;
using eDoctor.Common.ApiManager;
using eDoctor.Common.myDATA;
using eDoctor.Entities;
using Model.DoctorApi.GeneratedClassFromXSD.SearchPatientInfo;

namespace eDoctor.Forms
{
    /// <summary>
    /// The receipt prompt: shows the receipt that ReceiptManager prepared (stored series, number,
    /// branch and signature) with the series the receipt service offers, lets staff complete it,
    /// and on OK writes everything back to receiptData. chkboxMyData chooses the myDATA submission.
    /// </summary>
    public partial class PromptForPatientReceipt : Window, IPromptForPatientReceipt
    {
        /// <summary>
        /// The receipt types and their myDATA invoice types.
        /// </summary>
        private static readonly Dictionary<string, string> ReceiptTypes = new Dictionary<string, string>
        {
            { "Απόδειξη Παροχής Υπηρεσιών", "11.2" },
            { "Απόδειξη Λιανικής Πώλησης", "11.1" }
        };

        /// <summary>
        /// Never null after the constructor; the series list and SeriesChanged both read it.
        /// </summary>
        private readonly List<ReceiptSeries> availableSeries;

        public ReceiptData receiptData;

        public PromptForPatientReceipt(ReceiptData receiptData, List<ReceiptSeries> availableSeries)
        {
            InitializeComponent();

            this.receiptData = receiptData;
            this.availableSeries = availableSeries ?? new List<ReceiptSeries>();

            cmbReceiptType.ItemsSource = ReceiptTypes.Keys.ToList();
            // Reverse lookup by myDATA type: ReceiptTypeID "11.1" gives the retail receipt. With
            // no match, the default pair's key is null and the stored ReceiptType text is tried
            // instead.
            string receiptType = ReceiptTypes.FirstOrDefault(t => t.Value == receiptData.ReceiptTypeID).Key ?? receiptData.ReceiptType;
            // A type that is not a key, or no type at all, falls back to the first key, the
            // service receipt.
            cmbReceiptType.SelectedItem = ReceiptTypes.ContainsKey(receiptType ?? "") ? receiptType : ReceiptTypes.Keys.First();

            // The stored number is the last one issued, so the next one is proposed; a series the
            // service knows proposes the one after its own last number (SeriesChanged).
            long lastAA;
            // A number that isn't numeric, such as A12, is shown exactly as stored.
            txtAA.Text = long.TryParse(receiptData.AA, out lastAA) ? (lastAA + 1).ToString() : receiptData.AA;
            cmbSeries.ItemsSource = this.availableSeries.Select(s => s.Series).ToList();
            if (this.availableSeries.Any(s => s.Series == receiptData.Series))
            {
                cmbSeries.SelectedItem = receiptData.Series;
            }
            else
            {
                // A series the service doesn't list is kept as typed text rather than dropped.
                cmbSeries.Text = receiptData.Series;
            }

            // An unset date (the DateTime default) shows today.
            dateIssue.SelectedDate = receiptData.IssueDate == default(DateTime) ? DateTime.Today : receiptData.IssueDate;
            txtBranch.Text = receiptData.BranchNum;
            txtVATNumber.Text = receiptData.VATNumber;
            txtName.Text = receiptData.SurnameAndName;
            txtAMKA.Text = receiptData.AMKA;
            txtAddress.Text = receiptData.Address;
            txtProfession.Text = receiptData.Profession;
            txtReason.Text = receiptData.Reason;
            // Zero shows an empty box; other amounts use a dot, e.g. 12.5, which btnOK_Click
            // parses back.
            txtAmount.Text = receiptData.Amount == 0 ? "" : receiptData.Amount.ToString(CultureInfo.InvariantCulture);
            txtSignature.Text = receiptData.Signature;

            List<VatCategory> vatCategories = myDATAConverter.CreateVatCategorys();
            cmbVatCategory.ItemsSource = vatCategories;
            // Matched by Code; with no stored category, or an unknown code, the category with code
            // 7 is chosen.
            cmbVatCategory.SelectedItem = vatCategories.FirstOrDefault(v => receiptData.VatCategory != null && v.Code == receiptData.VatCategory.Code) ?? vatCategories.First(v => v.Code == 7);

            // Index equals ID; without a method the receipt is paid in cash (3).
            List<PaymentMethod> paymentMethods = PaymentMethod.GetPaymentMethodsForMyDATA();
            cmbPaymentMethod.ItemsSource = paymentMethods;
            cmbPaymentMethod.SelectedIndex = receiptData.PaymentMethod == null || receiptData.PaymentMethod.ID == 0 ? 3 : receiptData.PaymentMethod.ID;

            chkboxPrintDouble.IsChecked = receiptData.printDouble;
            chkboxMyData.IsChecked = receiptData.myDATASelectedForSubmit;
        }

        public void SetPatientEmail(SearchPatientInfo searchPatientInfo)
        {
            // Fills only an empty box, so an email already typed is kept.
            if (searchPatientInfo != null && string.IsNullOrEmpty(txtEmail.Text))
            {
                txtEmail.Text = searchPatientInfo.email;
            }
        }

        private void SeriesChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null while a series is typed, so nothing matches and the typed
            // number stays.
            ReceiptSeries series = availableSeries.FirstOrDefault(s => s.Series == (string)cmbSeries.SelectedItem);
            if (series != null)
            {
                // A series whose last number is 41 proposes 42; the branch changes only when the
                // series has one.
                txtAA.Text = (series.Number + 1).ToString();
                if (!string.IsNullOrEmpty(series.BranchNum))
                {
                    txtBranch.Text = series.BranchNum;
                }
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Messages are collected so that every failed check shows in a single box.
            string errorMsg = "";
            double amount;
            if (txtAA.Text.Trim() == "")
            {
                errorMsg += "Παρακαλώ συμπληρώστε τον Αριθμό.\n";
            }
            if (!dateIssue.SelectedDate.HasValue)
            {
                errorMsg += "Παρακαλώ συμπληρώστε την Ημ/νία Έκδοσης.\n";
            }
            // Comma and dot both work as the decimal sign, so "12,50" becomes 12.5; negatives and
            // non-numbers fail, while zero passes.
            if (!double.TryParse(txtAmount.Text.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out amount) || amount < 0)
            {
                errorMsg += "Παρακαλώ συμπληρώστε σωστά το Ποσό.\n";
            }
            if (errorMsg != "")
            {
                MessageBox.Show(errorMsg, "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            string receiptType = (string)cmbReceiptType.SelectedItem;
            receiptData.ReceiptType = receiptType;
            receiptData.ReceiptTypeID = ReceiptTypes[receiptType];
            // Text rather than SelectedItem, so a series typed outside the list is saved too.
            receiptData.Series = cmbSeries.Text.Trim();
            receiptData.AA = txtAA.Text.Trim();
            receiptData.IssueDate = dateIssue.SelectedDate.Value;
            receiptData.BranchNum = txtBranch.Text.Trim();
            receiptData.VATNumber = txtVATNumber.Text.Trim();
            receiptData.SurnameAndName = txtName.Text.Trim();
            receiptData.AMKA = txtAMKA.Text.Trim();
            receiptData.Address = txtAddress.Text.Trim();
            receiptData.Profession = txtProfession.Text.Trim();
            receiptData.Reason = txtReason.Text.Trim();
            receiptData.Signature = txtSignature.Text.Trim();
            receiptData.PaymentMethod = (PaymentMethod)cmbPaymentMethod.SelectedItem;

            // Net and VAT as the myDATA window computes them: the rate taken out of the gross
            // amount, rounded to cents, and the rest as VAT.
            receiptData.VatCategory = (VatCategory)cmbVatCategory.SelectedItem;
            receiptData.Amount = Math.Round(amount, 2);
            // At 24%, 124.00 gives net 124/1.24 = 100.00 and VAT 24.00; 50.00 gives 40.3226, which
            // rounds to 40.32, and VAT is the remaining 9.68.
            receiptData.netValue = Math.Round(receiptData.Amount / (1 + ((double)receiptData.VatCategory.VatPercentage / 100)), 2);
            receiptData.Vat = receiptData.Amount - receiptData.netValue;

            // IsChecked is nullable; comparing with true turns an unset box into false.
            receiptData.printDouble = chkboxPrintDouble.IsChecked == true;
            receiptData.myDATASelectedForSubmit = chkboxMyData.IsChecked == true;

            // Ends ShowDialog with true; the caller reads receiptData after that.
            DialogResult = true;
        }
    }
}
