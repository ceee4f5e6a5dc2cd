/*
 * Sends commands to the myDATA invoice service and turns each outcome into a
 * WsResponseToUI_MyDATA. runOperation builds a ServiceClient from the MyDataServiceUrl setting
 * with the two credential headers. It then switches on the operation: it posts an invoice body,
 * posts a cancel by mark, or gets transmitted documents from a mark, and stores the parsed
 * document under "requestedDoc". Send and cancel results pass through Accepted, which throws if
 * any entry is not "Success". Any exception inside the try, including that one and an unsupported
 * operation, becomes the response's error through AlvarelWS.SetError, and every response is then
 * passed through AlvarelWS.Logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model.MyDataApi.GeneratedClassFromXSD.RequestedInvoicesDoc;
using Model.MyDataApi.GeneratedClassFromXSD.Response;
using Postman.Services;

namespace Postman
{
    /// <summary>
    /// The client of the tax authority's invoice service (myDATA), whose address is the
    /// appSettings key MyDataServiceUrl; commands carry the user id and the subscription key. The
    /// service's document goes into wsResponses["requestedDoc"]; an invoice it refuses is an
    /// IncorrectWSResponseErrorObj_MyDATA with the service's messages.
    /// </summary>
    public static class AlvarelWS_MyDATA
    {
        public const string ServiceUrlSetting = "MyDataServiceUrl";

        public static WsResponseToUI_MyDATA runOperation(AlvarelWS_CMD_MyDATA cmd)
        {
            WsResponseToUI_MyDATA response = new WsResponseToUI_MyDATA();
            try
            {
                // A null user id or key is sent as an empty header value. The client is built
                // inside the try, so any exception from constructing it also ends up as an error
                // response.
                ServiceClient service = new ServiceClient(ServiceUrlSetting, new Dictionary<string, string>
                {
                    { "aade-user-id", cmd.ws_docAadeUserID ?? "" },
                    { "Ocp-Apim-Subscription-Key", cmd.ws_docSubscriptionKey ?? "" }
                });
                switch (cmd.wsOperation)
                {
                    case AlvarelWS_OPERATION.WS_OPERATION_MYDATA_SEND_INVOICE_OBJ:
                        // data must hold "body" as a string; a missing key throws
                        // KeyNotFoundException and a non-string value throws InvalidCastException,
                        // and the catch below reports both.
                        response.wsResponses["requestedDoc"] = Accepted(service.PostXml<ResponseDoc>("SendInvoices", (string)cmd.data["body"]));
                        break;
                    case AlvarelWS_OPERATION.WS_OPERATION_MYDATA_INVOICE_CANCEL:
                        // Cancel posts an empty body with the mark only in the query;
                        // Convert.ToString turns a numeric mark into text, and a missing "mark"
                        // key throws.
                        response.wsResponses["requestedDoc"] = Accepted(service.PostXml<ResponseDoc>(ServiceClient.WithQuery("CancelInvoice", "mark", Convert.ToString(cmd.data["mark"])), ""));
                        break;
                    case AlvarelWS_OPERATION.WS_OPERATION_MYDATA_GET_INVOICES:
                    // WRONG_LOGIN falls through to the same GET, so it issues exactly the request
                    // GET_INVOICES does.
                    case AlvarelWS_OPERATION.WS_OPERATION_MYDATA_WRONG_LOGIN:
                        object mark;
                        // Without a "mark" entry the query uses "0"; unlike send and cancel, this
                        // result is not checked by Accepted.
                        response.wsResponses["requestedDoc"] = service.GetXml<RequestedDoc>(ServiceClient.WithQuery("RequestTransmittedDocs", "mark", cmd.data.TryGetValue("mark", out mark) ? Convert.ToString(mark) : "0"));
                        break;
                    default:
                        // Caught below, so an unsupported operation returns an error response
                        // instead of propagating to the caller.
                        throw new NotSupportedException("Η λειτουργία " + cmd.wsOperation + " δεν εκτελείται από την υπηρεσία myDATA.");
                }
                // Reached only when nothing above threw, so a refused invoice never gets this
                // message.
                response.setUserMsg("Η ενέργεια ολοκληρώθηκε επιτυχώς.");
            }
            catch (Exception ex)
            {
                AlvarelWS.SetError(response, ex);
            }
            // Runs on both the success and failure paths with the command and the setting name,
            // and its return value is what the caller receives.
            return AlvarelWS.Logged(response, cmd, ServiceUrlSetting);
        }

        /// <summary>
        /// The document when the service accepted every invoice in it; otherwise the service's
        /// messages as a refusal.
        /// </summary>
        private static ResponseDoc Accepted(ResponseDoc doc)
        {
            // A null response array counts as empty, so it is accepted; entries with statuses
            // Success, X, Success leave one refused.
            List<ResponseType> refused = (doc.response ?? new ResponseType[0]).Where(r => r.statusCode != "Success").ToList();
            if (refused.Count > 0)
            {
                // Only Items of type ResponseTypeErrors are read, and null Items or error arrays
                // count as empty, so a refusal without messages still throws with just the prefix.
                IEnumerable<string> messages = refused.SelectMany(r => (r.Items ?? new object[0]).OfType<ResponseTypeErrors>())
                    .SelectMany(e => e.error ?? new ErrorType[0]).Select(e => e.message);
                // Thrown with code 0 and two null arguments; runOperation's catch turns it into
                // the error response.
                throw new ServiceErrorException(0, "Το παραστατικό δεν έγινε δεκτό: " + string.Join(" ", messages), null, null);
            }
            return doc;
        }
    }
}
