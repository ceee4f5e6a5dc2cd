using eDoctor.Model;
using Xunit;

namespace eDoctor.Tests
{
    /// <summary>
    /// The entities keep keys, references and collections in step.
    /// </summary>
    public class ModelTests
    {
        [Fact]
        public void VisitAndItsPrescriptionsPointAtEachOther()
        {
            var visit = new Visit { ID = 7 };
            var prescription = new Prescription();
            visit.Prescriptions.Add(prescription);
            Assert.Same(visit, prescription.Visit);
            Assert.Equal(7, prescription.VisitId);

            var other = new Visit { ID = 8 };
            prescription.Visit = other;
            Assert.DoesNotContain(prescription, visit.Prescriptions);
            Assert.Contains(prescription, other.Prescriptions);
        }

        [Fact]
        public void MedicineLinksFollowTheirKeysAndReferences()
        {
            var disease = new MDDisease { ID = 3 };
            var link = new MDMedicineDisease { Disease = disease };
            Assert.Equal(3, link.DiseaseID);
            Assert.Contains(link, disease.MDMedicineDiseases);

            // A new key drops the reference that no longer fits it.
            link.DiseaseID = 4;
            Assert.Null(link.Disease);

            var medicine = new MDMedicine { ID = 11 };
            var substance = new MDMedicineActiveSubstance { ActiveSubstanceID = 5 };
            medicine.MDMedicineActiveSubstances.Add(substance);
            Assert.Equal(11, substance.MedicineID);

            var category = new MDDrugCategory { ID = 2 };
            medicine.DrugCategory = category;
            Assert.Equal(2, medicine.DrugCategoryID);
            Assert.Contains(medicine, category.MDMedicines);
        }

        [Fact]
        public void ConsumablePrescriptionHasATreatmentProtocolOnlyWithConsumables()
        {
            var prescription = new Prescription { IsForConsumables = true };
            Assert.False(prescription.HasConsumableTreatmentProtocol());
            prescription.PrescriptionConsumables.Add(new PrescriptionConsumable());
            Assert.True(prescription.HasConsumableTreatmentProtocol());
            prescription.IsForConsumables = false;
            Assert.False(prescription.HasConsumableTreatmentProtocol());
        }
    }
}
