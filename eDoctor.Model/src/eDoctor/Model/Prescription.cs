/*
 * Holds one prescription's header data and keeps its keys, lookups, owning visit and line
 * collections consistent. Each key setter drops a lookup or visit whose ID no longer matches. Each
 * navigation setter copies the new object's ID into its key through a Fixup method. FixupVisit
 * also moves this prescription between visits' Prescriptions collections. The medicine and
 * consumable collections are created on first read, and their handlers point added lines here and
 * detach removed ones. All four key setters raise the shared _settingFK flag, but only
 * FixupZeroPartitipation reads it.
 */
using System;
using System.Collections.Generic;

namespace eDoctor.Model {

	public class Prescription {
		private long _statusId;
		private long _repetitionId;
		private Nullable<long> _zeroPartipationForEntirePrescriptionId;
		private long _visitId;
		private LookUp _repetition;
		private LookUp _status;
		private LookUp _zeroPartitipation;
		private ICollection<PrescriptionMedicine> _prescriptionMedicines;
		private ICollection<PrescriptionConsumable> _prescriptionConsumables;
		private Visit _visit;
		/// <summary>
		/// Set by every key setter, but it only matters when ZeroPartitipation is cleared. There it
		/// stops the nullable key that is being assigned from being reset.
		/// </summary>
		private bool _settingFK = false;

		public virtual long ID {
			get;
			set;
		}

		public virtual string PrescriptionNumber {
			get;
			set;
		}

		public virtual long StatusId {
			get { return _statusId; }
			set {
				try {
					_settingFK = true;
					if (_statusId != value) {
						// Example: with Status.ID 3, assigning StatusId 4 clears Status.
						// FixupStatus has no branch for a null lookup, so the key is simply stored
						// as 4.
						if (Status != null && Status.ID != value) {
							Status = null;
						}
						_statusId = value;
					}
				}
				finally {
					_settingFK = false;
				}
			}
		}

		public virtual string PrescriptionType {
			get;
			set;
		}

		public virtual long RepetitionId {
			get { return _repetitionId; }
			set {
				try {
					_settingFK = true;
					if (_repetitionId != value) {
						if (Repetition != null && Repetition.ID != value) {
							Repetition = null;
						}
						_repetitionId = value;
					}
				}
				finally {
					_settingFK = false;
				}
			}
		}

		public virtual DateTime PublicationDate {
			get;
			set;
		}

		public virtual Nullable<bool> IsMonthTreatment {
			get;
			set;
		}

		public virtual Nullable<bool> IsOneDose {
			get;
			set;
		}

		public virtual Nullable<bool> IsTwoMonths {
			get;
			set;
		}

		public virtual Nullable<bool> IsEkasBeneficiary {
			get;
			set;
		}

		public virtual Nullable<bool> IsHighCost {
			get;
			set;
		}

		public virtual Nullable<bool> IsPerformedOnlyByIkaPharmacy {
			get;
			set;
		}

		public virtual Nullable<long> ZeroPartipationForEntirePrescriptionId {
			get { return _zeroPartipationForEntirePrescriptionId; }
			set {
				try {
					_settingFK = true;
					// This is the only nullable key. Null compares unequal to any ID, so assigning
					// null drops any lookup, and _settingFK keeps FixupZeroPartitipation from
					// touching the incoming value.
					if (_zeroPartipationForEntirePrescriptionId != value) {
						if (ZeroPartitipation != null && ZeroPartitipation.ID != value) {
							ZeroPartitipation = null;
						}
						_zeroPartipationForEntirePrescriptionId = value;
					}
				}
				finally {
					_settingFK = false;
				}
			}
		}

		public virtual Nullable<bool> IsDrugs {
			get;
			set;
		}

		public virtual string Comments {
			get;
			set;
		}

		public virtual long VisitId {
			get { return _visitId; }
			set {
				try {
					_settingFK = true;
					if (_visitId != value) {
						// Clearing Visit here goes through FixupVisit, which removes this
						// prescription from the old visit's Prescriptions before the new key is
						// stored.
						if (Visit != null && Visit.ID != value) {
							Visit = null;
						}
						_visitId = value;
					}
				}
				finally {
					_settingFK = false;
				}
			}
		}

		public virtual Nullable<DateTime> DeadlineDate {
			get;
			set;
		}

		public virtual Nullable<DateTime> ExecutionDate {
			get;
			set;
		}

		public virtual string CountedInBudget {
			get;
			set;
		}

		public virtual Nullable<DateTime> LastSyncDate {
			get;
			set;
		}

		public virtual Nullable<bool> IsForConsumables {
			get;
			set;
		}

		public virtual LookUp Repetition {
			get { return _repetition; }
			set {
				if (!ReferenceEquals(_repetition, value)) {
					var previousValue = _repetition;
					_repetition = value;
					FixupRepetition(previousValue);
				}
			}
		}

		public virtual LookUp Status {
			get { return _status; }
			set {
				if (!ReferenceEquals(_status, value)) {
					var previousValue = _status;
					_status = value;
					FixupStatus(previousValue);
				}
			}
		}

		public virtual LookUp ZeroPartitipation {
			get { return _zeroPartitipation; }
			set {
				if (!ReferenceEquals(_zeroPartitipation, value)) {
					var previousValue = _zeroPartitipation;
					_zeroPartitipation = value;
					FixupZeroPartitipation(previousValue);
				}
			}
		}

		public virtual ICollection<PrescriptionMedicine> PrescriptionMedicines {
			get {
				if (_prescriptionMedicines == null) {
					var newCollection = new FixupCollection<PrescriptionMedicine>();
					newCollection.CollectionChanged += FixupPrescriptionMedicines;
					_prescriptionMedicines = newCollection;
				}
				return _prescriptionMedicines;
			}
			set {
				if (!ReferenceEquals(_prescriptionMedicines, value)) {
					var previousValue = _prescriptionMedicines as FixupCollection<PrescriptionMedicine>;
					if (previousValue != null) {
						previousValue.CollectionChanged -= FixupPrescriptionMedicines;
					}
					_prescriptionMedicines = value;
					var newValue = value as FixupCollection<PrescriptionMedicine>;
					// Only a FixupCollection is subscribed. Items already inside an assigned
					// collection are not visited, so this setter does not set their Prescription.
					if (newValue != null) {
						newValue.CollectionChanged += FixupPrescriptionMedicines;
					}
				}
			}
		}

		public virtual ICollection<PrescriptionConsumable> PrescriptionConsumables {
			get {
				if (_prescriptionConsumables == null) {
					var newCollection = new FixupCollection<PrescriptionConsumable>();
					newCollection.CollectionChanged += FixupPrescriptionConsumables;
					_prescriptionConsumables = newCollection;
				}
				return _prescriptionConsumables;
			}
			set {
				if (!ReferenceEquals(_prescriptionConsumables, value)) {
					var previousValue = _prescriptionConsumables as FixupCollection<PrescriptionConsumable>;
					if (previousValue != null) {
						previousValue.CollectionChanged -= FixupPrescriptionConsumables;
					}
					_prescriptionConsumables = value;
					var newValue = value as FixupCollection<PrescriptionConsumable>;
					if (newValue != null) {
						newValue.CollectionChanged += FixupPrescriptionConsumables;
					}
				}
			}
		}

		/// <summary>
		/// A consumable line carries no protocol of its own: a prescription issued for consumables
		/// (IsForConsumables) with consumable lines is one prescribed under a treatment protocol.
		/// </summary>
		public bool HasConsumableTreatmentProtocol() {
			// IsForConsumables is nullable, and null counts as false. Reading
			// PrescriptionConsumables creates an empty collection when none exists, which gives a
			// count of zero and a false result.
			return IsForConsumables == true && PrescriptionConsumables.Count > 0;
		}

		public virtual Visit Visit {
			get { return _visit; }
			set {
				// The field is written before FixupVisit runs, so handlers fired by the collection
				// changes already see the new visit.
				if (!ReferenceEquals(_visit, value)) {
					var previousValue = _visit;
					_visit = value;
					FixupVisit(previousValue);
				}
			}
		}


		// Foreign key fixup logic
	
		private void FixupRepetition(LookUp previousValue) {
			// The key is not nullable, so clearing Repetition leaves RepetitionId unchanged; the
			// same holds for Status and Visit.
			if (Repetition != null)
			{if (!(RepetitionId == Repetition.ID)) {
				RepetitionId = Repetition.ID;
			}}
		}

		private void FixupStatus(LookUp previousValue) {
			if (Status != null)
			{if (!(StatusId == Status.ID)) {
				StatusId = Status.ID;
			}}
		}

		private void FixupZeroPartitipation(LookUp previousValue) {
			// Clearing the lookup directly resets the key to null, but a clear made from the key
			// setter skips this so the incoming value is kept. Example: assigning a lookup with ID
			// 9 while the key is null stores 9, since null compares unequal to 9.
			if (ZeroPartitipation != null)
			{if (!(ZeroPartipationForEntirePrescriptionId == ZeroPartitipation.ID)) {
				ZeroPartipationForEntirePrescriptionId = ZeroPartitipation.ID;
			}}
			else if (!_settingFK)
			{ZeroPartipationForEntirePrescriptionId = default(Nullable<long>);}
		}

		private void FixupVisit(Visit previousValue) {
			// Leave the old visit first, then join the new one. The Contains checks stop the
			// prescription from appearing twice in a visit's collection, and a null Visit only
			// removes it.
			if (previousValue != null && previousValue.Prescriptions.Contains(this)) {
				previousValue.Prescriptions.Remove(this);
			}

			if (Visit != null) {
				if (!Visit.Prescriptions.Contains(this)) {
					Visit.Prescriptions.Add(this);
				}
				// The key is synced after joining, and the VisitId setter keeps Visit because its
				// ID now matches.
				if (VisitId != Visit.ID) {
					VisitId = Visit.ID;
				}
			}
		}

		/// <summary>
		/// Added lines are pointed at this prescription, and removed lines are cleared only if they
		/// still point here. When a line moves itself elsewhere, its own fixup removes it from this
		/// collection after its field has changed, so this handler leaves it alone.
		/// </summary>
		private void FixupPrescriptionMedicines(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
			if (e.NewItems != null) {
				foreach (PrescriptionMedicine item in e.NewItems) {
					item.Prescription = this;
				}
			}
			if (e.OldItems != null) {
				foreach (PrescriptionMedicine item in e.OldItems) {
					if (ReferenceEquals(item.Prescription, this)) {
						item.Prescription = null;
					}
				}
			}
		}

		/// <summary>
		/// Same rules for consumable lines. Pointing a line that already refers to this
		/// prescription is a no-op in its setter, because the reference is unchanged.
		/// </summary>
		private void FixupPrescriptionConsumables(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
			if (e.NewItems != null) {
				foreach (PrescriptionConsumable item in e.NewItems) {
					item.Prescription = this;
				}
			}
			if (e.OldItems != null) {
				foreach (PrescriptionConsumable item in e.OldItems) {
					if (ReferenceEquals(item.Prescription, this)) {
						item.Prescription = null;
					}
				}
			}
		}

	}
}
