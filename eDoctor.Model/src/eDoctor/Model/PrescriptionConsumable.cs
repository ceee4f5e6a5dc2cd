/*
 * Represents one consumable line of a prescription and keeps three key–object pairs in step: the
 * owning prescription, the medicine and the dose-unit lookup. Assigning a key clears the related
 * object when its ID differs, and assigning an object copies its ID into the key.
 * FixupPrescription and FixupMedicine also move the line between the parents'
 * PrescriptionConsumables collections. FixupDoseUnit only syncs the key.
 */
using System;
using System.Collections.Generic;

namespace eDoctor.Model {

	public class PrescriptionConsumable {
		private long _prescriptionId;
		private long _medicineId;
		private long _doseUnitId;
		private Prescription _prescription;
		private Medicine _medicine;
		private LookUp _doseUnit;

		public virtual long ID {
			get;
			set;
		}

		public virtual long PrescriptionId {
			get { return _prescriptionId; }
			set {
				// Example: with Prescription.ID 10, assigning 12 clears Prescription, which
				// removes the line from prescription 10's consumables, and the key becomes 12. No
				// flag is needed because no fixup here resets a key on null.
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

		public virtual string Code {
			get;
			set;
		}

		public virtual string Quantity {
			get;
			set;
		}

		public virtual string ResidualQuantity {
			get;
			set;
		}

		public virtual string Participation {
			get;
			set;
		}

		public virtual long DoseUnitId {
			get { return _doseUnitId; }
			set {
				if (_doseUnitId != value) {
					if (DoseUnit != null && DoseUnit.ID != value) {
						DoseUnit = null;
					}
					_doseUnitId = value;
				}
			}
		}

		public virtual string DoseQuantity {
			get;
			set;
		}

		public virtual decimal RetailPrice {
			get;
			set;
		}

		public virtual decimal ParticipationPrice {
			get;
			set;
		}

		public virtual string MedicinePrescribedByDoctor {
			get;
			set;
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

		public virtual LookUp DoseUnit {
			get { return _doseUnit; }
			set {
				if (!ReferenceEquals(_doseUnit, value)) {
					var previousValue = _doseUnit;
					_doseUnit = value;
					FixupDoseUnit(previousValue);
				}
			}
		}


		// Foreign key fixup logic
	
		private void FixupPrescription(Prescription previousValue) {
			// This runs after _prescription holds the new value, so the old prescription's removal
			// handler sees the line pointing elsewhere and leaves it. A null new value only
			// removes the line, and PrescriptionId keeps its old number.
			if (previousValue != null && previousValue.PrescriptionConsumables.Contains(this)) {
				previousValue.PrescriptionConsumables.Remove(this);
			}

			if (Prescription != null) {
				// The Contains check stops the line from being listed twice. The prescription's
				// handler then assigns this same prescription back, and the setter ignores it as
				// an unchanged reference.
				if (!Prescription.PrescriptionConsumables.Contains(this)) {
					Prescription.PrescriptionConsumables.Add(this);
				}
				if (PrescriptionId != Prescription.ID) {
					PrescriptionId = Prescription.ID;
				}
			}
		}

		private void FixupMedicine(Medicine previousValue) {
			if (previousValue != null && previousValue.PrescriptionConsumables.Contains(this)) {
				previousValue.PrescriptionConsumables.Remove(this);
			}

			if (Medicine != null) {
				if (!Medicine.PrescriptionConsumables.Contains(this)) {
					Medicine.PrescriptionConsumables.Add(this);
				}
				if (MedicineId != Medicine.ID) {
					MedicineId = Medicine.ID;
				}
			}
		}

		/// <summary>
		/// Clearing DoseUnit leaves DoseUnitId as it was.
		/// </summary>
		private void FixupDoseUnit(LookUp previousValue) {
			if (DoseUnit != null)
			{if (!(DoseUnitId == DoseUnit.ID)) {
				DoseUnitId = DoseUnit.ID;
			}}
		}

	}
}
