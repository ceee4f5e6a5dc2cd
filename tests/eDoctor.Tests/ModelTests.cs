/*
 * A single xUnit test of Prescription.HasConsumableTreatmentProtocol. It is false while the
 * prescription is marked for consumables but has none, true once one consumable is added, and
 * false again when the mark is cleared.
 */
using eDoctor.Model;
using Xunit;

namespace eDoctor.Tests
{
    /// <summary>
    /// The rules the entities carry.
    /// </summary>
    public class ModelTests
    {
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
