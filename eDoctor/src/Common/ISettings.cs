
/*
 * Callbacks that report the boolean result of validating the myDATA and EPrescription passwords.
 */
namespace eDoctor.Common
{
    public interface ISettings
    {
        void myDATAPassValidated(bool bValidationResult);
        void EPrescriptionPassValidated(bool bValidationResult);
    }
}
