/*
 * Callbacks reporting that a prescription was cancelled or updated, each passing the prescription
 * back.
 */
using Postman.JsonGeneratedClasses.Prescriptions;

namespace eDoctor.Common
{
    public interface IViewPrescription
    {
        void PrescriptionCancelled(JSPrescription jsPrescription);

        void PrescriptionUpdated(JSPrescription jsPrescription);
    }
}
