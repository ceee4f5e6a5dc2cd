using System.Collections.Generic;

namespace eDoctor.Forms
{
    /// <summary>
    /// A myDATA payment method; ID is the payment type sent to myDATA (1-7).
    /// </summary>
    public class PaymentMethod
    {
        public int ID { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Every method, each at the index equal to its ID; index 0 stands for none chosen.
        /// </summary>
        public static List<PaymentMethod> GetPaymentMethodsForMyDATA()
        {
            return new List<PaymentMethod>
            {
                new PaymentMethod { ID = 0, Description = "" },
                new PaymentMethod { ID = 1, Description = "Επαγ.Λογαριασμός Πληρωμών Ημεδαπής" },
                new PaymentMethod { ID = 2, Description = "Επαγ.Λογαριασμός Πληρωμών Αλλοδαπής" },
                new PaymentMethod { ID = 3, Description = "Μετρητά" },
                new PaymentMethod { ID = 4, Description = "Επιταγή" },
                new PaymentMethod { ID = 5, Description = "Επί Πιστώσει" },
                new PaymentMethod { ID = 6, Description = "Web Banking" },
                new PaymentMethod { ID = 7, Description = "POS/ e-POS" }
            };
        }

        /// <summary>
        /// The method of a myDATA payment type; an unknown type gives the empty method (ID 0).
        /// </summary>
        public static PaymentMethod GetPaymentMethodsForMyDATA(int type)
        {
            List<PaymentMethod> methods = GetPaymentMethodsForMyDATA();
            return type > 0 && type < methods.Count ? methods[type] : methods[0];
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
