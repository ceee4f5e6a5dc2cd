/*
 * Callback contract that supplies prescribing units, reports a unit selection with a first-time
 * flag, and requests an info refresh.
 */
using eDoctor.Entities;
using System.Collections.Generic;

namespace eDoctor.Common
{
    public interface ILogin
    {
        void DoctorPrescribingUnitHasBeenSelected(bool bFirstTimeSet);
        void UpdatePrescribingUnitInfo();
        void SetDoctorPrescribingUnits(List<PrescribingUnit> prescribingUnits);
    }
}
