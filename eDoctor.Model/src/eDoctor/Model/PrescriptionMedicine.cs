/*
 * Represents one medicine line of a prescription and keeps eight key–object pairs in step: the
 * owning prescription, the medicine, and six lookups for quantity, participation, dose, frequency,
 * days and dose quantity. Each key setter clears its object when the object's ID differs from the
 * new key. Each object setter runs a Fixup that copies the object's ID into the key. Only
 * FixupPrescription and FixupMedicine also move the line between the parents'
 * PrescriptionMedicines collections. No key is nullable, and no Fixup resets a key when its object
 * is cleared.
 */
using System;
using System.Collections.Generic;

namespace eDoctor.Model {

	public class PrescriptionMedicine {
		private long _prescriptionId;
		private long _medicineId;
		private long _quantityId;
		private long _participationId;
		private long _doseId;
		private long _frequencyId;
		private long _daysId;
		private long _doseQuantityId;
		private LookUp _frequency;
		private LookUp _participation;
		private LookUp _quantity;
		private LookUp _days;
		private LookUp _dose;
		private Medicine _medicine;
		private Prescription _prescription;
		private LookUp _doseQuantity;

		public virtual long ID {
			get;
			set;
		}

		public virtual long PrescriptionId {
			get { return _prescriptionId; }
			set {
				// Example: a line on prescription 10 given PrescriptionId 12 has its Prescription
				// cleared, which takes it out of prescription 10's PrescriptionMedicines, and then
				// stores 12. Assigning 10 while it is already 10 does nothing.
				if (_prescriptionId != value) {
					if (Prescription != null && Prescription.ID != value) {
						Prescription = null;
					}
					_prescriptionId = value;
				}
			}
		}

		public virtual long MedicineId {
			get { return _medicineId; }
			set {
				if (_medicineId != value) {
					if (Medicine != null && Medicine.ID != value) {
						Medicine = null;
					}
					_medicineId = value;
				}
			}
		}

		public virtual long QuantityId {
			get { return _quantityId; }
			set {
				if (_quantityId != value) {
					// Reassigning a lookup key works the same way but only drops the lookup
					// object; no collection is touched.
					if (Quantity != null && Quantity.ID != value) {
						Quantity = null;
					}
					_quantityId = value;
				}
			}
		}

		public virtual string ResidualQuantity {
			get;
			set;
		}

		public virtual long ParticipationId {
			get { return _participationId; }
			set {
				if (_participationId != value) {
					if (Participation != null && Participation.ID != value) {
						Participation = null;
					}
					_participationId = value;
				}
			}
		}

		public virtual long DoseId {
			get { return _doseId; }
			set {
				if (_doseId != value) {
					if (Dose != null && Dose.ID != value) {
						Dose = null;
					}
					_doseId = value;
				}
			}
		}

		public virtual long FrequencyId {
			get { return _frequencyId; }
			set {
				if (_frequencyId != value) {
					if (Frequency != null && Frequency.ID != value) {
						Frequency = null;
					}
					_frequencyId = value;
				}
			}
		}

		public virtual long DaysId {
			get { return _daysId; }
			set {
				if (_daysId != value) {
					if (Days != null && Days.ID != value) {
						Days = null;
					}
					_daysId = value;
				}
			}
		}

		public virtual string Comments {
			get;
			set;
		}

		public virtual long DoseQuantityId {
			get { return _doseQuantityId; }
			set {
				if (_doseQuantityId != value) {
					if (DoseQuantity != null && DoseQuantity.ID != value) {
						DoseQuantity = null;
					}
					_doseQuantityId = value;
				}
			}
		}

		public virtual decimal RetailPrice {
			get;
			set;
		}

		public virtual decimal ParticipationPrice {
			get;
			set;
		}

		public virtual string ActiveSubstance {
			get;
			set;
		}

		public virtual string MedicinePrescribedByDoctor {
			get;
			set;
		}

		public virtual string MedicineSearchedByDoctor {
			get;
			set;
		}

		public virtual string TreatmentProtocol {
			get;
			set;
		}

		public virtual LookUp Frequency {
			get { return _frequency; }
			set {
				// Only a new reference runs the fixup, and the field is written first so
				// FixupFrequency reads the new lookup. Every navigation setter here follows this
				// pattern.
				if (!ReferenceEquals(_frequency, value)) {
					var previousValue = _frequency;
					_frequency = value;
					FixupFrequency(previousValue);
				}
			}
		}

		public virtual LookUp Participation {
			get { return _participation; }
			set {
				if (!ReferenceEquals(_participation, value)) {
					var previousValue = _participation;
					_participation = value;
					FixupParticipation(previousValue);
				}
			}
		}

		public virtual LookUp Quantity {
			get { return _quantity; }
			set {
				if (!ReferenceEquals(_quantity, value)) {
					var previousValue = _quantity;
					_quantity = value;
					FixupQuantity(previousValue);
				}
			}
		}

		public virtual LookUp Days {
			get { return _days; }
			set {
				if (!ReferenceEquals(_days, value)) {
					var previousValue = _days;
					_days = value;
					FixupDays(previousValue);
				}
			}
		}

		public virtual LookUp Dose {
			get { return _dose; }
			set {
				if (!ReferenceEquals(_dose, value)) {
					var previousValue = _dose;
					_dose = value;
					FixupDose(previousValue);
				}
			}
		}

		public virtual Medicine Medicine {
			get { return _medicine; }
			set {
				if (!ReferenceEquals(_medicine, value)) {
					var previousValue = _medicine;
					_medicine = value;
					FixupMedicine(previousValue);
				}
			}
		}

		public virtual Prescription Prescription {
			get { return _prescription; }
			set {
				if (!ReferenceEquals(_prescription, value)) {
					var previousValue = _prescription;
					_prescription = value;
					FixupPrescription(previousValue);
				}
			}
		}

		public virtual LookUp DoseQuantity {
			get { return _doseQuantity; }
			set {
				if (!ReferenceEquals(_doseQuantity, value)) {
					var previousValue = _doseQuantity;
					_doseQuantity = value;
					FixupDoseQuantity(previousValue);
				}
			}
		}


		// Foreign key fixup logic
	
		private void FixupFrequency(LookUp previousValue) {
			// A null Frequency leaves FrequencyId unchanged. Example: assigning a lookup with ID 4
			// while FrequencyId is 2 stores 4, and the key setter keeps the lookup because 4
			// matches.
			if (Frequency != null)
			{if (!(FrequencyId == Frequency.ID)) {
				FrequencyId = Frequency.ID;
			}}
		}

		private void FixupParticipation(LookUp previousValue) {
			if (Participation != null)
			{if (!(ParticipationId == Participation.ID)) {
				ParticipationId = Participation.ID;
			}}
		}

		private void FixupQuantity(LookUp previousValue) {
			if (Quantity != null)
			{if (!(QuantityId == Quantity.ID)) {
				QuantityId = Quantity.ID;
			}}
		}

		private void FixupDays(LookUp previousValue) {
			if (Days != null)
			{if (!(DaysId == Days.ID)) {
				DaysId = Days.ID;
			}}
		}

		private void FixupDose(LookUp previousValue) {
			if (Dose != null)
			{if (!(DoseId == Dose.ID)) {
				DoseId = Dose.ID;
			}}
		}

		/// <summary>
		/// The line leaves the old medicine's collection before joining the new one. A null
		/// Medicine only removes the line and keeps MedicineId.
		/// </summary>
		private void FixupMedicine(Medicine previousValue) {
			if (previousValue != null && previousValue.PrescriptionMedicines.Contains(this)) {
				previousValue.PrescriptionMedicines.Remove(this);
			}

			if (Medicine != null) {
				// Contains stops the line from being listed twice in the same medicine's
				// collection.
				if (!Medicine.PrescriptionMedicines.Contains(this)) {
					Medicine.PrescriptionMedicines.Add(this);
				}
				if (MedicineId != Medicine.ID) {
					MedicineId = Medicine.ID;
				}
			}
		}

		/// <summary>
		/// Because _prescription already holds the new prescription, the old prescription's removal
		/// handler finds the line pointing elsewhere and does not clear it.
		/// </summary>
		private void FixupPrescription(Prescription previousValue) {
			if (previousValue != null && previousValue.PrescriptionMedicines.Contains(this)) {
				previousValue.PrescriptionMedicines.Remove(this);
			}

			if (Prescription != null) {
				// Once the line is added, the prescription's collection handler assigns this same
				// prescription back, and the setter ignores it as the same reference. The key is
				// synced afterwards.
				if (!Prescription.PrescriptionMedicines.Contains(this)) {
					Prescription.PrescriptionMedicines.Add(this);
				}
				if (PrescriptionId != Prescription.ID) {
					PrescriptionId = Prescription.ID;
				}
			}
		}

		/// <summary>
		/// This follows the other lookup fixups: sync the key when the lookup is set, and keep the
		/// key when it is cleared.
		/// </summary>
		private void FixupDoseQuantity(LookUp previousValue) {
			if (DoseQuantity != null)
			{if (!(DoseQuantityId == DoseQuantity.ID)) {
				DoseQuantityId = DoseQuantity.ID;
			}}
		}

	}
}
