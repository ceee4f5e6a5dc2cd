using eDoctor.Entities;
using eDoctor.Model;
using Xunit;

namespace eDoctor.Tests
{
    /// <summary>
    /// The drug prescription's own rules that run without WPF. PrescriptionControl.CheckData (one
    /// to ten diagnoses, one to MaxMedsPerPrescription medicines, every medicine related to a
    /// diagnosis) lives in the WPF control and reports through MessageBox, so it cannot run here.
    /// </summary>
    public class PrescriptionTests
    {
        private static MyPrescriptionMedicine Med(MDMedicine mdMedicine)
        {
            return new MyPrescriptionMedicine { MDMedicine = mdMedicine };
        }

        [Fact]
        public void PrescriptionMarksFollowItsMedicines()
        {
            MyPrescription prescription = new MyPrescription();
            MyPrescriptionMedicine plain = Med(new MDMedicine { Barcode = "1" });
            MyPrescriptionMedicine narcotic = Med(new MDMedicine { Barcode = "2", Drug = true, DrugCategoryID = 4, HighCost = true, ExecutedAtIka = true });
            MyPrescriptionMedicine negative = Med(new MDMedicine { Barcode = "3", NegativeList = true, EopyyPreapproval = true });

            prescription.Meds.Add(plain);
            prescription.SetTreatmentValuesAccordingToMeds();
            Assert.False(prescription.PreIsHighCost);
            Assert.False(prescription.PreContainsDrug);
            Assert.Null(prescription.PreDrugCategoryId);

            prescription.Meds.Add(narcotic);
            prescription.Meds.Add(negative);
            prescription.SetTreatmentValuesAccordingToMeds();
            Assert.True(prescription.PreIsHighCost);
            Assert.True(prescription.PreContainsDrug);
            Assert.Equal(4L, prescription.PreDrugCategoryId);
            Assert.True(prescription.PreExecutedOnlyInEopyyPharmacy);
            Assert.True(prescription.PreContainsMedsOfNegativeList);
            Assert.True(prescription.PreEoppyApprovalNeeded);
            Assert.False(prescription.PreIsIfet);

            // A medicine taken off takes its marks with it.
            prescription.Meds.Remove(narcotic);
            prescription.SetTreatmentValuesAccordingToMeds();
            Assert.False(prescription.PreIsHighCost);
            Assert.False(prescription.PreContainsDrug);
            Assert.Null(prescription.PreDrugCategoryId);
            Assert.True(prescription.PreContainsMedsOfNegativeList);
        }
    }
}
