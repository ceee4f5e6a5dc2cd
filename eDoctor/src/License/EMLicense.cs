using System;

namespace eDoctor.License
{
    /// <summary>
    /// The program's licence: its key, the customer it was issued to, the activation that the
    /// licence service granted and the date it expires. It is active until that date; without a key
    /// or an activation it is not active.
    /// </summary>
    public class EMLicense
    {
        public string Key { get; private set; }

        public string CustomerID { get; private set; }

        public string ActivationID { get; private set; }

        public DateTime ExpirationDate { get; private set; }

        public bool IsActive { get; private set; }

        /// <summary>
        /// Whole days until the expiration date; 0 when the licence is not active.
        /// </summary>
        public int DaysLeft { get; private set; }

        public void SetLicenseKey(string key)
        {
            Key = key;
        }

        public void SetExpirationDate(DateTime expirationDate)
        {
            ExpirationDate = expirationDate;
        }

        public void SetCustomerID(string customerID)
        {
            CustomerID = customerID;
        }

        /// <summary>
        /// Active while now is before the expiration date and a key is set.
        /// </summary>
        public void UpdateIsActiveAndDaysLeft(DateTime now)
        {
            IsActive = !string.IsNullOrEmpty(Key) && now < ExpirationDate;
            DaysLeft = IsActive ? (int)(ExpirationDate - now).TotalDays : 0;
        }

        /// <summary>
        /// Takes the key, customer, activation and expiration date of an activation that the
        /// licence service granted.
        /// </summary>
        public void SetLicenseData(EMLicenseManager.EMLicenseActivationResponse response)
        {
            if (response == null || response.Status != EMLicenseManager.EMLicenseActivationResponse.ResponseType.Success || response.data == null)
                throw new ArgumentException("Only a granted activation carries licence data.", "response");
            Key = response.data.key;
            CustomerID = response.data.customer_id;
            ActivationID = response.data.activation_id;
            ExpirationDate = response.data.expiration_date;
            UpdateIsActiveAndDaysLeft(DateTime.Now);
        }
    }
}
