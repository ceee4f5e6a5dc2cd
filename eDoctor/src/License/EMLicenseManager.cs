using System;
using Newtonsoft.Json;
using Postman.Services;

namespace eDoctor.License
{
    /// <summary>
    /// Activates a licence key for this computer (its hardware id) and user with the licence
    /// service.
    /// </summary>
    public class EMLicenseManager
    {
        private readonly string hardwareId;
        private readonly Service_License service;

        public EMLicenseManager(string hardwareId, Service_License service)
        {
            this.hardwareId = hardwareId;
            this.service = service;
        }

        /// <summary>
        /// Asks the licence service to activate the key. A refusal of the service comes back with
        /// its reason in error; a service that cannot be reached also with the exception.
        /// </summary>
        public EMLicenseActivationResponse ActivateKey(string key, string userID)
        {
            try
            {
                string request = JsonConvert.SerializeObject(new { key = key, hardware_id = hardwareId, user_id = userID });
                EMLicenseActivationResponse.ActivationData data = JsonConvert.DeserializeObject<EMLicenseActivationResponse.ActivationData>(service.CreateClient().PostJson("activations", request));
                if (data == null || string.IsNullOrEmpty(data.key))
                    return new EMLicenseActivationResponse { Status = EMLicenseActivationResponse.ResponseType.Failed, error = "Η υπηρεσία αδειών δεν επέστρεψε στοιχεία ενεργοποίησης." };
                return new EMLicenseActivationResponse { Status = EMLicenseActivationResponse.ResponseType.Success, data = data };
            }
            catch (ServiceErrorException ex)
            {
                return new EMLicenseActivationResponse { Status = EMLicenseActivationResponse.ResponseType.Failed, error = ex.Message };
            }
            catch (Exception ex)
            {
                return new EMLicenseActivationResponse { Status = EMLicenseActivationResponse.ResponseType.Failed, error = "Δεν ήταν δυνατή η επικοινωνία με την υπηρεσία αδειών.", exception = ex };
            }
        }

        /// <summary>
        /// The answer to an activation: granted with its data, or refused with the reason.
        /// </summary>
        public class EMLicenseActivationResponse
        {
            public enum ResponseType
            {
                Success,
                Failed
            }

            public ResponseType Status { get; set; }

            public ActivationData data { get; set; }

            public string error { get; set; }

            public Exception exception { get; set; }

            /// <summary>
            /// What the licence service grants with an activation.
            /// </summary>
            public class ActivationData
            {
                public string key { get; set; }
                public string activation_id { get; set; }
                public string customer_id { get; set; }
                public DateTime expiration_date { get; set; }
                public bool key_is_portable { get; set; }
            }
        }
    }
}
