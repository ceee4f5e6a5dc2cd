using System.Collections.Generic;
using System.Windows;
using eDoctor.Common;
using eDoctor.Common.myDATA;
using eDoctor.ViewModel;
using Model.MyDataApi.GeneratedClassFromXSD.RequestedInvoicesDoc;
using Model.MyDataApi.GeneratedClassFromXSD.Response;
using Postman;

namespace eDoctor.Forms
{
    /// <summary>
    /// The invoices this doctor has sent to myDATA: asks myDATA for them when it opens, and cancels
    /// the one chosen; the replies come back through Utils.RunWS (MyDATAInvoicesRetrieved,
    /// MyDATAInvoiceCancelSuccess).
    /// </summary>
    public partial class MyDATAAadeTransmittedWindow : Window
    {
        private MyDATARequestedInvoices requestedInvoices = new MyDATARequestedInvoices();

        /// <summary>
        /// The mark of the invoice whose cancellation was sent last.
        /// </summary>
        private long cancelledMark;

        public MyDATAAadeTransmittedWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AlvarelWS_CMD_MyDATA cmd = Utils.NewMyDATACommand(AlvarelWS_OPERATION.WS_OPERATION_MYDATA_GET_INVOICES, this);
            cmd.data["mark"] = "0";
            Utils.callWsMyDATA(cmd, false, true);
        }

        public void MyDATAInvoicesRetrieved(RequestedDoc requestedDoc)
        {
            requestedInvoices = ConvertersFromModelToUIClass.convertToFirstNInvoiceItems(requestedDoc, int.MaxValue);
            gridInvoices.ItemsSource = requestedInvoices.Invoices;
        }

        /// <summary>
        /// The cancellation was accepted: the invoice is shown as cancelled.
        /// </summary>
        public void MyDATAInvoiceCancelSuccess(ResponseDoc result = null)
        {
            requestedInvoices.SetCancelledMark(cancelledMark);
        }

        private void btnCancelInvoice_Click(object sender, RoutedEventArgs e)
        {
            MyDATAInvoice invoice = (MyDATAInvoice)((FrameworkElement)sender).DataContext;
            ConfirmWindow confirmWindow = new ConfirmWindow("Θέλετε σίγουρα να ακυρώσετε το παραστατικό με MARK " + invoice.Mark + ";", "Επιβεβαίωση", "Όχι", "Ναι");
            if (confirmWindow.ShowDialog() != true)
            {
                return;
            }

            cancelledMark = invoice.Mark;
            AlvarelWS_CMD_MyDATA cmd = Utils.NewMyDATACommand(AlvarelWS_OPERATION.WS_OPERATION_MYDATA_INVOICE_CANCEL, this);
            cmd.data["mark"] = invoice.Mark;
            Utils.callWsMyDATA(cmd, true, true);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
