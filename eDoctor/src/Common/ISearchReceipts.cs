/*
 * Callback contract for receipt searches and myDATA results: the receipts found, submit responses,
 * cancellation success and retrieved invoice documents.
 */
using eDoctor.Entities;
using Model.MyDataApi.GeneratedClassFromXSD.RequestedInvoicesDoc;
using Model.MyDataApi.GeneratedClassFromXSD.Response;
using System.Collections.Generic;

namespace eDoctor.Common
{
    public interface ISearchReceipts
    {
        void setResultsReceipts(List<ReceiptData> searchReceiptDataList);

        void setMyDATASubmitResult(ResponseDoc result);

        /// <summary>
        /// result defaults to null, so a caller may report success without passing a response
        /// document.
        /// </summary>
        void MyDATAInvoiceCancelSuccess(ResponseDoc result = null);

        void MyDATAInvoicesRetrieved(RequestedDoc requestedDoc);
    }
}
