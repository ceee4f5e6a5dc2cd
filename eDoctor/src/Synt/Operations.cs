using eDoctor.Common;

namespace eDoctor.Synt
{
    /// <summary>
    /// A job for the embedded browser (WebView2UC.doOperation): which portal operation to run and
    /// the data it needs. Only the command of that operation is filled: externalServicesCmd for
    /// the e-prescription sub-applications and the eDAPY jobs, invoiceCommand for the tax
    /// authority's invoicing page, certifiedProvider for the certified provider's page and
    /// dapiConsumablesCmd for the consumables prescription.
    /// </summary>
    public class Operations
    {
        public SyncOperation operation { get; set; }
        public BrowserCommand externalServicesCmd { get; set; }
        public InvoiceCommand invoiceCommand { get; set; }
        public CertifiedProviderCommand certifiedProvider { get; set; }
        public DapiConsumablesCommand dapiConsumablesCmd { get; set; }
    }

    /// <summary>
    /// The sign-in of the tax authority's invoicing page.
    /// </summary>
    public class InvoiceCommand
    {
        public string username { get; set; }
        public string vatNumber { get; set; }
        public string subscriptionKey { get; set; }
    }

    /// <summary>
    /// The sign-in of the certified provider's page.
    /// </summary>
    public class CertifiedProviderCommand
    {
        public string email { get; set; }
        public string password { get; set; }
    }
}
