/*
 * Converts receipt data into the InvoicesDoc model. Each public Create overload sizes the invoice
 * array and fills it in input order through a private CreateAadeBookInvoiceType. Every invoice
 * gets a GR issuer, one payment method carrying the gross amount, one detail row numbered 1, and a
 * summary; both the row and the summary hold a single income classification. The ReceiptData path
 * rounds amounts to two places and chooses the invoice type from the receipt, while the
 * MyDATAInvoicePartial path always uses Item11_2 and category11. CreateVatCategorys supplies the
 * VAT category list.
 */
using eDoctor.Entities;
using eDoctor.Forms;
using Model.MyDataApi.GeneratedClassFromXSD.InvoicesDoc;
using System;
using System.Collections.Generic;
using Utilities;

namespace eDoctor.Common.myDATA
{
    public static class myDATAConverter
    {
        /// <summary>
        /// Wraps a single partial invoice in a one-element document.
        /// </summary>
        public static InvoicesDoc CreateInvoicesDoc(MyDATAInvoicePartial myDATAInvoicePartial)
        {
            InvoicesDoc myDATAsendTransmitData = new InvoicesDoc();
            myDATAsendTransmitData.invoice = new AadeBookInvoiceType[1];
            myDATAsendTransmitData.invoice[0] = CreateAadeBookInvoiceType(myDATAInvoicePartial);
            return myDATAsendTransmitData;
        }

        public static InvoicesDoc CreateInvoicesDoc(ReceiptData receiptData)
        {
            InvoicesDoc myDATAsendTransmitData = new InvoicesDoc();
            myDATAsendTransmitData.invoice = new AadeBookInvoiceType[1];
            myDATAsendTransmitData.invoice[0] = CreateAadeBookInvoiceType(receiptData);
            return myDATAsendTransmitData;
        }

        /// <summary>
        /// The array is sized to the list count, so an empty list gives a document with zero
        /// invoices.
        /// </summary>
        public static InvoicesDoc CreateMultipleInvoicesDoc(List<MyDATAInvoicePartial> myDATAInvoicesPartial)
        {
            InvoicesDoc myDATAsendTransmitData = new InvoicesDoc();
            myDATAsendTransmitData.invoice = new AadeBookInvoiceType[myDATAInvoicesPartial.Count];
            var count = 0;
            foreach (var invoice in myDATAInvoicesPartial)
            {
                myDATAsendTransmitData.invoice[count] = CreateAadeBookInvoiceType(invoice);
                count++;
            }

            return myDATAsendTransmitData;
        }

        /// <summary>
        /// Rounds Vat, Amount and netValue on the passed receipts themselves, so callers see the
        /// changed values. Math.Round's default midpoint rule rounds to even, so 10.125 becomes
        /// 10.12.
        /// </summary>
        public static InvoicesDoc CreateMultipleInvoicesDoc(List<ReceiptData> receipts)
        {
            InvoicesDoc myDATAsendTransmitData = new InvoicesDoc();
            myDATAsendTransmitData.invoice = new AadeBookInvoiceType[receipts.Count];
            var count = 0;
            foreach (var invoice in receipts)
            {
                invoice.Vat = Math.Round(invoice.Vat, 2);
                invoice.Amount = Math.Round(invoice.Amount, 2);
                invoice.netValue = Math.Round(invoice.netValue, 2);

                myDATAsendTransmitData.invoice[count] = CreateAadeBookInvoiceType(invoice);
                count++;
            }

            return myDATAsendTransmitData;
        }

        /// <summary>
        /// Maps each receipt to a partial with net equal to gross, a fixed code-7 zero-rate
        /// category, and Vat left at the constructor's 0. AA must parse as an int, or int.Parse
        /// throws FormatException.
        /// </summary>
        private static List<MyDATAInvoicePartial> ConvertFromReceiptData(List<ReceiptData> receipts)
        {
            var invoicesPartial = new List<MyDATAInvoicePartial>();
            foreach (var r in receipts)
            {
                MyDATAInvoicePartial inv = new MyDATAInvoicePartial
                {
                    Series = r.Series,
                    AA = int.Parse(r.AA),
                    Amount = decimal.Parse(r.Amount.ToString()),
                    IssueDate = r.IssueDate,
                    BranchNum = r.BranchNum,
                    PaymentMethod = r.PaymentMethod,
                    VatNumber = r.VATNumber,
                    netValue = decimal.Parse(r.Amount.ToString()), //no vat
                    VatCategory = new VatCategory(7, "Άνευ Φ.Π.Α. 0%", 0)
                };

                invoicesPartial.Add(inv);
            }


            return invoicesPartial;
        }


        /// <summary>
        /// Builds one invoice from a partial. Only Vat and the summary net total are rounded here;
        /// Amount and the row netValue pass through as given.
        /// </summary>
        private static AadeBookInvoiceType CreateAadeBookInvoiceType(MyDATAInvoicePartial myDATAInvoicePartial)
        {
            AadeBookInvoiceType aadeBookInvoiceType = new AadeBookInvoiceType();

            PartyType issuer = new PartyType();
            issuer.vatNumber = myDATAInvoicePartial.VatNumber;
            issuer.country = CountryType.GR;
            // Convert.ToInt32 turns a null BranchNum into 0 and throws FormatException on
            // non-numeric text.
            issuer.branch = Convert.ToInt32(myDATAInvoicePartial.BranchNum);

            aadeBookInvoiceType.issuer = issuer;

            InvoiceHeaderType invoiceHeaderType = new InvoiceHeaderType();
            invoiceHeaderType.series = myDATAInvoicePartial.Series;
            // Appending "" turns the int into its decimal text, for example 15 into "15".
            invoiceHeaderType.aa = myDATAInvoicePartial.AA + "";
            invoiceHeaderType.issueDate = myDATAInvoicePartial.IssueDate;
            // This overload always uses Item11_2, unlike the ReceiptData one, which chooses.
            invoiceHeaderType.invoiceType = InvoiceType.Item11_2;
            invoiceHeaderType.currency = CurrencyType.EUR;
            invoiceHeaderType.currencySpecified = true;
            aadeBookInvoiceType.invoiceHeader = invoiceHeaderType;

            PaymentMethodDetailType paymentMethodDetailType = new PaymentMethodDetailType();
            paymentMethodDetailType.type = myDATAInvoicePartial.PaymentMethod.ID;
            paymentMethodDetailType.amount = myDATAInvoicePartial.Amount;

            PaymentMethodDetailType[] paymentMethodDetailTypeArr = new PaymentMethodDetailType[1];
            paymentMethodDetailTypeArr[0] = paymentMethodDetailType;
            aadeBookInvoiceType.paymentMethods = paymentMethodDetailTypeArr;

            InvoiceRowType invoiceRowType = new InvoiceRowType();
            invoiceRowType.lineNumber = 1;
            invoiceRowType.netValue = myDATAInvoicePartial.netValue;
            invoiceRowType.vatCategory = myDATAInvoicePartial.VatCategory.Code; // 7 - Χωρίς Φ.Π.Α.

            // Only code 7 sets vatExemptionCategory, also to 7. For any other code the Specified
            // flag is false, so XmlSerializer leaves the element out.
            if (myDATAInvoicePartial.VatCategory.Code != 7)
            {
                invoiceRowType.vatExemptionCategorySpecified = false;
            }
            else
            {
                invoiceRowType.vatExemptionCategory = 7;
                invoiceRowType.vatExemptionCategorySpecified = true;
            }

            invoiceRowType.vatAmount = Math.Round(myDATAInvoicePartial.Vat, 2);

            // The classification amount equals the row's net value; the summary gets an identical
            // classification below because there is only one row.
            IncomeClassificationType incomeClassificationType = new IncomeClassificationType();
            incomeClassificationType.classificationType = IncomeClassificationValueType.Item82;
            incomeClassificationType.classificationCategory = IncomeClassificationCategoryType.category11;
            incomeClassificationType.amount = myDATAInvoicePartial.netValue;
            incomeClassificationType.id = 1;

            IncomeClassificationType[] incomeClassificationTypeArr = new IncomeClassificationType[1];
            incomeClassificationTypeArr[0] = incomeClassificationType;
            invoiceRowType.incomeClassification = incomeClassificationTypeArr;

            InvoiceRowType[] invoiceRowTypeArray = new InvoiceRowType[1];
            invoiceRowTypeArray[0] = invoiceRowType;
            aadeBookInvoiceType.invoiceDetails = invoiceRowTypeArray;

            InvoiceSummaryType invoiceSummaryType = new InvoiceSummaryType();

            invoiceSummaryType.totalNetValue =  Math.Round(myDATAInvoicePartial.netValue, 2);
            invoiceSummaryType.totalVatAmount =  Math.Round(myDATAInvoicePartial.Vat, 2);
            // Only the net, VAT and gross totals carry values; the other five totals are set to
            // zero.
            decimal zero = 0;
            invoiceSummaryType.totalWithheldAmount = zero;
            invoiceSummaryType.totalFeesAmount = zero;
            invoiceSummaryType.totalStampDutyAmount = zero;
            invoiceSummaryType.totalOtherTaxesAmount = zero;
            invoiceSummaryType.totalDeductionsAmount = zero;
            // Gross is taken from Amount as given; nothing here checks that net plus VAT adds up
            // to it.
            invoiceSummaryType.totalGrossValue = myDATAInvoicePartial.Amount;

            IncomeClassificationType incomeClassificationType_2 = new IncomeClassificationType();
            incomeClassificationType_2.classificationType = IncomeClassificationValueType.Item82;
            incomeClassificationType_2.classificationCategory = IncomeClassificationCategoryType.category11;
            incomeClassificationType_2.amount = myDATAInvoicePartial.netValue;
            incomeClassificationType_2.id = 1;

            IncomeClassificationType[] incomeClassificationType_2Arr = new IncomeClassificationType[1];
            incomeClassificationType_2Arr[0] = incomeClassificationType_2;
            invoiceSummaryType.incomeClassification = incomeClassificationType_2Arr;

            aadeBookInvoiceType.invoiceSummary = invoiceSummaryType;

            return aadeBookInvoiceType;
        }

        /// <summary>
        /// Same layout as the partial overload, but every amount is rounded to two places before
        /// casting to decimal, and the invoice type depends on the receipt.
        /// </summary>
        private static AadeBookInvoiceType CreateAadeBookInvoiceType(ReceiptData receiptData)
        {
            AadeBookInvoiceType aadeBookInvoiceType = new AadeBookInvoiceType();

            PartyType issuer = new PartyType();
            issuer.vatNumber = receiptData.VATNumber;
            issuer.country = CountryType.GR;
            issuer.branch = Convert.ToInt32(receiptData.BranchNum);

            aadeBookInvoiceType.issuer = issuer;

            InvoiceHeaderType invoiceHeaderType = new InvoiceHeaderType();
            invoiceHeaderType.series = receiptData.Series;
            invoiceHeaderType.aa = receiptData.AA + "";
            invoiceHeaderType.issueDate = receiptData.IssueDate;

            // A non-null ReceiptTypeID wins: exactly "11.2" gives Item11_2, and any other value,
            // including "", gives Item11_1. Without an ID, ReceiptType is compared with the
            // literal and with its Utils.getAccentInsensitive form; a match gives Item11_2,
            // anything else, including null, gives Item11_1.
            InvoiceType InType = InvoiceType.Item11_2;
            if (receiptData.ReceiptTypeID != null)
            {
                InType = receiptData.ReceiptTypeID == "11.2" ? InvoiceType.Item11_2 : InvoiceType.Item11_1;
            }
            else if (receiptData.ReceiptType == "Απόδειξη Παροχής Υπηρεσιών" || receiptData.ReceiptType == Utils.getAccentInsensitive("Απόδειξη Παροχής Υπηρεσιών"))
            {
                InType = InvoiceType.Item11_2;
            }
            else
            {
                InType = InvoiceType.Item11_1;
            }


            invoiceHeaderType.invoiceType = InType;
            invoiceHeaderType.currency = CurrencyType.EUR;
            invoiceHeaderType.currencySpecified = true;
            aadeBookInvoiceType.invoiceHeader = invoiceHeaderType;

            PaymentMethodDetailType paymentMethodDetailType = new PaymentMethodDetailType();
            paymentMethodDetailType.type = receiptData.PaymentMethod.ID;
            // Math.Round works on the source value and the result is then cast; for example,
            // 12.499 becomes 12.5 and then 12.5m.
            paymentMethodDetailType.amount = (decimal)Math.Round(receiptData.Amount, 2);

            PaymentMethodDetailType[] paymentMethodDetailTypeArr = new PaymentMethodDetailType[1];
            paymentMethodDetailTypeArr[0] = paymentMethodDetailType;
            aadeBookInvoiceType.paymentMethods = paymentMethodDetailTypeArr;


            InvoiceRowType invoiceRowType = new InvoiceRowType();
            invoiceRowType.lineNumber = 1;
            invoiceRowType.netValue = (decimal)Math.Round(receiptData.netValue, 2);
            invoiceRowType.vatCategory = receiptData.VatCategory.Code; // 7 - Χωρίς Φ.Π.Α.

            if (receiptData.VatCategory.Code != 7)
            {
                invoiceRowType.vatExemptionCategorySpecified = false;
            }
            else
            {
                invoiceRowType.vatExemptionCategory = 7;
                invoiceRowType.vatExemptionCategorySpecified = true;
            }

            invoiceRowType.vatAmount = (decimal)Math.Round(receiptData.Vat, 2);

            IncomeClassificationType incomeClassificationType = new IncomeClassificationType();
            incomeClassificationType.classificationType = IncomeClassificationValueType.Item82;
            // Item11_2 pairs with category11 and every other type with Item1; the summary repeats
            // this choice so the row and summary stay consistent.
            incomeClassificationType.classificationCategory = (InType == InvoiceType.Item11_2) ? IncomeClassificationCategoryType.category11  : IncomeClassificationCategoryType.Item1; 
            incomeClassificationType.amount = (decimal)Math.Round(receiptData.netValue, 2);
            incomeClassificationType.id = 1;

            IncomeClassificationType[] incomeClassificationTypeArr = new IncomeClassificationType[1];
            incomeClassificationTypeArr[0] = incomeClassificationType;
            invoiceRowType.incomeClassification = incomeClassificationTypeArr;

            InvoiceRowType[] invoiceRowTypeArray = new InvoiceRowType[1];
            invoiceRowTypeArray[0] = invoiceRowType;
            aadeBookInvoiceType.invoiceDetails = invoiceRowTypeArray;

            InvoiceSummaryType invoiceSummaryType = new InvoiceSummaryType();

            invoiceSummaryType.totalNetValue = (decimal)Math.Round(receiptData.netValue, 2);
            invoiceSummaryType.totalVatAmount = (decimal)Math.Round(receiptData.Vat, 2);
            decimal zero = 0;
            invoiceSummaryType.totalWithheldAmount = zero;
            invoiceSummaryType.totalFeesAmount = zero;
            invoiceSummaryType.totalStampDutyAmount = zero;
            invoiceSummaryType.totalOtherTaxesAmount = zero;
            invoiceSummaryType.totalDeductionsAmount = zero;
            // Gross is rounded independently of net and VAT, so the rounded net plus VAT may
            // differ from it by a cent.
            invoiceSummaryType.totalGrossValue = (decimal)Math.Round(receiptData.Amount,2);

            IncomeClassificationType incomeClassificationType_2 = new IncomeClassificationType();
            incomeClassificationType_2.classificationType = IncomeClassificationValueType.Item82;
            // Must match the row's classification choice above.
            incomeClassificationType_2.classificationCategory = (InType == InvoiceType.Item11_2) ? IncomeClassificationCategoryType.category11 : IncomeClassificationCategoryType.Item1;
            incomeClassificationType_2.amount = (decimal)Math.Round(receiptData.netValue, 2);
            incomeClassificationType_2.id = 1;

            IncomeClassificationType[] incomeClassificationType_2Arr = new IncomeClassificationType[1];
            incomeClassificationType_2Arr[0] = incomeClassificationType_2;
            invoiceSummaryType.incomeClassification = incomeClassificationType_2Arr;

            aadeBookInvoiceType.invoiceSummary = invoiceSummaryType;

            return aadeBookInvoiceType;
        }

        /// <summary>
        /// Returns seven entries ordered by the third argument from 0 to 24. The 0 entry uses 7,
        /// the same first argument ConvertFromReceiptData passes for its zero-rate category; for
        /// example, the 13 entry carries 2.
        /// </summary>
        public static List<VatCategory>CreateVatCategorys()
        {
            List<VatCategory> vatCategories = new List<VatCategory>();

            vatCategories.Add(new VatCategory(7, "0", 0)); //Χωρίς Φ.Π.Α. 
            vatCategories.Add(new VatCategory(6, "4", 4));
            vatCategories.Add(new VatCategory(3, "6", 6));
            vatCategories.Add(new VatCategory(5, "9", 9));
            vatCategories.Add(new VatCategory(2, "13", 13));
            vatCategories.Add(new VatCategory(4, "17", 17));
            vatCategories.Add(new VatCategory(1, "24", 24));
            return vatCategories;
        }

    }

    /// <summary>
    /// Flat input for the partial path of the converter. It carries gross Amount, Vat and netValue
    /// separately, and the converter sends them without checking that they agree.
    /// </summary>
    public class MyDATAInvoicePartial
    {
        public String VatNumber { get; set; }
        /// <summary>
        /// Held as text and converted with Convert.ToInt32 when the issuer's branch is built.
        /// </summary>
        public String BranchNum { get; set; }
        public String Series { get; set; }
        /// <summary>
        /// Kept as an int and turned into text for the invoice header.
        /// </summary>
        public int AA { get; set; }
        public DateTime IssueDate { get; set; }
        public decimal Amount { get; set; } //with vat
        public decimal Vat { get; set; }
        public decimal netValue { get; set; }
        public PaymentMethod PaymentMethod { get; set; }
        public VatCategory VatCategory { get; set; }   

        public MyDATAInvoicePartial()
        {
            Vat = new decimal(0);
            netValue = new decimal(0);
            Amount = new decimal(0);

        }
    }
}
