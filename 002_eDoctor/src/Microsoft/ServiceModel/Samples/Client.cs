using System.ServiceModel;
using Microsoft.ServiceModel.Samples;

namespace Microsoft.ServiceModel.Samples
{
    /// <summary>
    /// Start has an empty body, so calling it has no effect.
    /// </summary>
    class Client
    {
        public static void Start()
        {
        }
    }
}
