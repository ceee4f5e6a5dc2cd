/*
 * Callback contract with a single parameterless notification that carries no data.
 */
using Postman.JsonGeneratedClasses.Visits;

namespace eDoctor.Common
{
    public interface IDeleteTreatmentProtocolStep
    {
        void ProtocolStepDeleted();
    }
}
