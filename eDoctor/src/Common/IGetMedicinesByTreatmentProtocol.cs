/*
 * Callback contract delivering the medicines of a treatment protocol as one result object.
 */
using Model.DoctorApi.GeneratedClassFromXSD.SearchMedicinesInTreatmentProtocol;

namespace eDoctor.Common
{
    public interface IGetMedicinesByTreatmentProtocol
    {
        void SetMedicinesByTreatmentProtocol(SearchMedicinesInTreatmentProtocol medicines);
    }
}
