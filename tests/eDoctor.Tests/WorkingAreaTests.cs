using System;
using System.Collections.Generic;
using System.Globalization;
using eDoctor.Model;
using eDoctor.ViewModel;
using Xunit;

namespace eDoctor.Tests
{
    /// <summary>
    /// The working area's rules that run without WPF: the visits submitted to EDAPY (the
    /// chargeable ones too close to the previous one, the number a visit without physical
    /// presence carries). The rest of the working area (tabs, editors, dialogs) names WPF types
    /// and cannot run under Mono.
    /// </summary>
    public class WorkingAreaTests
    {
        private static VisitsViewModel.VisitExt VisitAt(string dateTime, bool chargeable)
        {
            return new VisitsViewModel.VisitExt
            {
                V = new Visit { VisitDate = DateTime.ParseExact(dateTime, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) },
                RegisteredEDiagnosis = chargeable
            };
        }

        [Fact]
        public void ChargeableVisitsUnderFifteenMinutesAfterThePreviousChargeableOneOfTheDayAreMarked()
        {
            VisitsViewModel.VisitExt first = VisitAt("2024-03-01 09:00", true);
            VisitsViewModel.VisitExt close = VisitAt("2024-03-01 09:10", true);
            VisitsViewModel.VisitExt notCharged = VisitAt("2024-03-01 09:15", false);
            VisitsViewModel.VisitExt afterNotCharged = VisitAt("2024-03-01 09:24", true);
            VisitsViewModel.VisitExt apart = VisitAt("2024-03-01 09:40", true);
            VisitsViewModel.VisitExt nextDay = VisitAt("2024-03-02 09:41", true);
            VisitsViewModel.VisitExt.SetValidDistancesForRegisteredVisits(new List<VisitsViewModel.VisitExt> { first, close, notCharged, afterNotCharged, apart, nextDay });

            // The second visit of the list is measured from the first one as well.
            Assert.True(close.HasInvalidDistanceFromNextXreosimi);
            // A visit that is not charged is skipped: 14 minutes after the last chargeable one.
            Assert.True(afterNotCharged.HasInvalidDistanceFromNextXreosimi);
            Assert.False(notCharged.HasInvalidDistanceFromNextXreosimi);
            Assert.False(apart.HasInvalidDistanceFromNextXreosimi);
            Assert.False(nextDay.HasInvalidDistanceFromNextXreosimi);
            Assert.False(first.HasInvalidDistanceFromNextXreosimi);
        }

        [Fact]
        public void VisitWithoutPhysicalPresenceCarriesItsFirstPrescriptionElseItsFirstReferral()
        {
            VisitsViewModel.VisitExt visit = VisitAt("2024-03-01 09:00", true);
            visit.V.PrescriptionsNum = "1";
            visit.V.ReferralsNum = "1";
            visit.V.Prescriptions.Add(new Prescription { PrescriptionNumber = "P1" });
            visit.V.Referrals.Add(new Referral { ReferralNumber = "R1" });

            visit.EDapyNoPaper = true;
            Assert.Equal("P1", visit.EDapyNoPaperPrescNum);

            // A count not synchronised ("-1") means the visit's prescriptions are not known.
            visit.V.PrescriptionsNum = "-1";
            visit.EDapyNoPaper = true;
            Assert.Equal("R1", visit.EDapyNoPaperPrescNum);

            visit.EDapyNoPaper = false;
            Assert.Equal("", visit.EDapyNoPaperPrescNum);
        }
    }
}
