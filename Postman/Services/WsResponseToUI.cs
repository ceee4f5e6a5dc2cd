using System.Collections.Generic;

namespace Postman.Services
{
    /// <summary>
    /// What an operation gives back to the screens: either an error, with the message for the
    /// user, or the named parts of the reply in wsResponses.
    /// </summary>
    public abstract class WsResponseToUI_Abstract
    {
        protected ErrorObj error;
        protected string userMsg = "";

        public object wsResponses { get; set; }

        public bool hasError()
        {
            return error != null;
        }

        public ErrorObj getError()
        {
            return error;
        }

        public string getUserMsg()
        {
            return userMsg;
        }

        public void setError(ErrorObj errorObj, string strUserMsg)
        {
            error = errorObj;
            userMsg = strUserMsg;
        }

        public void setUserMsg(string strUserMsg)
        {
            userMsg = strUserMsg;
        }
    }

    public class WsResponseToUI<T> : WsResponseToUI_Abstract where T : new()
    {
        /// <summary>
        /// The barcode or line of the entity the service found at fault, when it names one.
        /// </summary>
        public string IdentifierForErroneousEntity;

        public WsResponseToUI()
        {
            base.wsResponses = new T();
        }

        public new T wsResponses
        {
            get { return (T)base.wsResponses; }
            set { base.wsResponses = value; }
        }
    }

    /// <summary>
    /// The reply of an e-prescription operation; wsResponses holds its parts by name.
    /// </summary>
    public class WsResponseToUI : WsResponseToUI<Dictionary<string, object>>
    {
    }

    /// <summary>
    /// The reply of an invoice-service (myDATA) operation.
    /// </summary>
    public class WsResponseToUI_MyDATA : WsResponseToUI
    {
    }
}
