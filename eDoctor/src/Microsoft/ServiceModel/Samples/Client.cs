using System.ServiceModel;

namespace Microsoft.ServiceModel.Samples
{
    /// <summary>
    /// The client side of the cross-domain channel: Start opens the proxy of
    /// CrossAppDomainComService through the client endpoint of the configuration, and the sync
    /// side sends its results and progress through Proxy.
    /// </summary>
    class Client
    {
        public static CrossAppDomainComClient Proxy { get; private set; }

        public static void Start()
        {
            CrossAppDomainComClient client = new CrossAppDomainComClient();
            client.Open();
            Proxy = client;
        }
    }
}
