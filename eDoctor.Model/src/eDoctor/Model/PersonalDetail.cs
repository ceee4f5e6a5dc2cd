/*
 * Holds one person's identity and contact data, and keeps the related objects consistent as they
 * are edited. SexId and the Sex lookup are synced both ways: assigning a lookup copies its ID into
 * the key through FixupSex, and assigning a different key drops a lookup whose ID no longer
 * matches. The three child collections are created on first read and hooked to a Fixup handler.
 * That handler points each added child back at this person and detaches removed ones. The
 * _settingFK flag links the key setter to FixupSex for the length of one assignment.
 */
using System;
using System.Collections.Generic;

namespace eDoctor.Model {

	public class PersonalDetail {
		private Nullable<long> _sexId;
		private LookUp _sex;
		private ICollection<ContactDetail> _contactDetails;
		private ICollection<Doctor> _doctors;
		private ICollection<Patient> _patients;
		/// <summary>
		/// Raised only while the SexId setter runs, so that when that setter clears a stale Sex,
		/// FixupSex does not reset the key being assigned.
		/// </summary>
		private bool _settingFK = false;

		public virtual long ID {
			get;
			set;
		}

		public virtual string AMKA {
			get;
			set;
		}

		public virtual string Surname {
			get;
			set;
		}

		public virtual string Name {
			get;
			set;
		}

		public virtual string FatherName {
			get;
			set;
		}

		public virtual string MotherName {
			get;
			set;
		}

		public virtual DateTime DateOfBirth {
			get;
			set;
		}

		public virtual Nullable<long> SexId {
			get { return _sexId; }
			set {
				try {
					_settingFK = true;
					// Example: with Sex.ID 2 and SexId 2, assigning 5 clears Sex because 2 differs
					// from 5. FixupSex sees _settingFK and leaves the key, so _sexId becomes 5.
					// Assigning the current value does nothing.
					if (_sexId != value) {
						if (Sex != null && Sex.ID != value) {
							Sex = null;
						}
						_sexId = value;
					}
				}
				finally {
					_settingFK = false;
				}
			}
		}

		public virtual string AFM {
			get;
			set;
		}

		public virtual string MobileNumber {
			get;
			set;
		}

		public virtual string Email {
			get;
			set;
		}

		public virtual string SearchField {
			get;
			set;
		}

		public virtual string PhoneForMobileApp {
			get;
			set;
		}

		public virtual string Suggestion {
			get;
			set;
		}

		public virtual LookUp Sex {
			get { return _sex; }
			set {
				// Only a different reference runs the fixup, and the field is written first so
				// FixupSex reads the new lookup.
				if (!ReferenceEquals(_sex, value)) {
					var previousValue = _sex;
					_sex = value;
					FixupSex(previousValue);
				}
			}
		}

		public virtual ICollection<ContactDetail> ContactDetails {
			get {
				// Created on first read, so the getter returns a collection unless null was
				// assigned through the setter.
				if (_contactDetails == null) {
					var newCollection = new FixupCollection<ContactDetail>();
					newCollection.CollectionChanged += FixupContactDetails;
					_contactDetails = newCollection;
				}
				return _contactDetails;
			}
			set {
				// The old collection is unsubscribed so its later changes stop touching this
				// person. Only a FixupCollection gets the handler, and items already inside the
				// assigned collection are not visited.
				if (!ReferenceEquals(_contactDetails, value)) {
					var previousValue = _contactDetails as FixupCollection<ContactDetail>;
					if (previousValue != null) {
						previousValue.CollectionChanged -= FixupContactDetails;
					}
					_contactDetails = value;
					var newValue = value as FixupCollection<ContactDetail>;
					if (newValue != null) {
						newValue.CollectionChanged += FixupContactDetails;
					}
				}
			}
		}

		public virtual ICollection<Doctor> Doctors {
			get {
				if (_doctors == null) {
					var newCollection = new FixupCollection<Doctor>();
					newCollection.CollectionChanged += FixupDoctors;
					_doctors = newCollection;
				}
				return _doctors;
			}
			set {
				if (!ReferenceEquals(_doctors, value)) {
					var previousValue = _doctors as FixupCollection<Doctor>;
					if (previousValue != null) {
						previousValue.CollectionChanged -= FixupDoctors;
					}
					_doctors = value;
					var newValue = value as FixupCollection<Doctor>;
					if (newValue != null) {
						newValue.CollectionChanged += FixupDoctors;
					}
				}
			}
		}

		public virtual ICollection<Patient> Patients {
			get {
				if (_patients == null) {
					var newCollection = new FixupCollection<Patient>();
					newCollection.CollectionChanged += FixupPatients;
					_patients = newCollection;
				}
				return _patients;
			}
			set {
				if (!ReferenceEquals(_patients, value)) {
					var previousValue = _patients as FixupCollection<Patient>;
					if (previousValue != null) {
						previousValue.CollectionChanged -= FixupPatients;
					}
					_patients = value;
					var newValue = value as FixupCollection<Patient>;
					if (newValue != null) {
						newValue.CollectionChanged += FixupPatients;
					}
				}
			}
		}


		// Foreign key fixup logic
	
		private void FixupSex(LookUp previousValue) {
			// A null SexId never equals Sex.ID, so it is filled in; a lookup with ID 7 sets SexId
			// to 7, and the key setter keeps it since 7 matches. Clearing the lookup directly
			// nulls the key, but not when the clear comes from the SexId setter.
			if (Sex != null)
			{if (!(SexId == Sex.ID)) {
				SexId = Sex.ID;
			}}
			else if (!_settingFK)
			{SexId = default(Nullable<long>);}
		}

		/// <summary>
		/// Added children are pointed at this person. Removed ones are cleared only if they still
		/// point here, so a child already moved to another person keeps its new owner. The foreach
		/// casts each item, so an item of another type throws InvalidCastException.
		/// </summary>
		private void FixupContactDetails(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
			if (e.NewItems != null) {
				foreach (ContactDetail item in e.NewItems) {
					item.PersonalDetail = this;
				}
			}
			if (e.OldItems != null) {
				foreach (ContactDetail item in e.OldItems) {
					if (ReferenceEquals(item.PersonalDetail, this)) {
						item.PersonalDetail = null;
					}
				}
			}
		}

		/// <summary>
		/// Same add and remove rules as FixupContactDetails, applied to Doctor children.
		/// </summary>
		private void FixupDoctors(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
			if (e.NewItems != null) {
				foreach (Doctor item in e.NewItems) {
					item.PersonalDetail = this;
				}
			}
			if (e.OldItems != null) {
				foreach (Doctor item in e.OldItems) {
					if (ReferenceEquals(item.PersonalDetail, this)) {
						item.PersonalDetail = null;
					}
				}
			}
		}

		/// <summary>
		/// Same rules again, for Patient children.
		/// </summary>
		private void FixupPatients(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
			if (e.NewItems != null) {
				foreach (Patient item in e.NewItems) {
					item.PersonalDetail = this;
				}
			}
			if (e.OldItems != null) {
				foreach (Patient item in e.OldItems) {
					if (ReferenceEquals(item.PersonalDetail, this)) {
						item.PersonalDetail = null;
					}
				}
			}
		}

	}
}
