/*
 * Holds a medicine filter row whose foreign-key ids and navigation references are kept in step
 * both ways. Assigning a reference copies its ID into the matching id property, and assigning an
 * id that differs from the loaded reference's ID drops that reference. The MDMedicine reference
 * also adds this filter to, or removes it from, the medicine's MDMedicineSPCFilters collection;
 * the MDSex and MDICD10 references touch no collection. The shared _settingFK flag tells the
 * nullable-id fixups that an id setter is already running, so dropping a reference there does not
 * reset the new id to null.
 */
using System;
using System.Collections.Generic;
namespace eDoctor.Model
{
    public class MDMedicineSPCFilter
    {
        private long _mDMedicineID;
        private long? _mDSexID;
        private long? _mDICD10ID;
        private MDMedicine _mDMedicine;
        private MDSex _mDSex;
        private MDICD10 _mDICD10;
        /// <summary>
        /// True only while an id setter runs; FixupMDSex and FixupMDICD10 read it to decide whether
        /// a cleared reference should also null the id.
        /// </summary>
        private bool _settingFK;

        public virtual long ID { get; set; }

        public virtual long MDMedicineID
        {
            get { return _mDMedicineID; }
            set
            {
                try
                {
                    // The finally block resets the flag even if a fixup throws, so a failed
                    // assignment cannot leave later reference clears unable to null their ids.
                    _settingFK = true;
                    if (_mDMedicineID != value)
                    {
                        // Example: MDMedicineID = 9 while MDMedicine.ID is 4 drops the reference
                        // and then stores 9; a reference whose ID already equals the value is
                        // kept.
                        if (MDMedicine != null && MDMedicine.ID != value)
                        {
                            MDMedicine = null;
                        }
                        _mDMedicineID = value;
                    }
                }
                finally
                {
                    _settingFK = false;
                }
            }
        }

        public virtual long? MDSexID
        {
            get { return _mDSexID; }
            set
            {
                try
                {
                    _settingFK = true;
                    if (_mDSexID != value)
                    {
                        // Example: MDSexID = 5 while MDSex.ID is 3 sets MDSex to null, FixupMDSex
                        // sees _settingFK and leaves the id alone, then 5 is stored. Assigning
                        // null always drops a loaded reference, since a long ID never equals null.
                        if (MDSex != null && MDSex.ID != value)
                        {
                            MDSex = null;
                        }
                        _mDSexID = value;
                    }
                }
                finally
                {
                    _settingFK = false;
                }
            }
        }

        public virtual long? AgeFrom { get; set; }

        public virtual long? AgeTo { get; set; }

        public virtual long? WeightFrom { get; set; }

        public virtual long? WeightTo { get; set; }

        public virtual long? Quantity { get; set; }

        public virtual long? MedicalLimitDays { get; set; }

        public virtual long? MDSpecialtyID { get; set; }

        public virtual DateTime? InsertDate { get; set; }

        public virtual DateTime? UpdateDate { get; set; }

        public virtual long? MDICD10ID
        {
            get { return _mDICD10ID; }
            set
            {
                try
                {
                    _settingFK = true;
                    // Behaves like MDSexID: a mismatched MDICD10 is dropped under the _settingFK
                    // guard before the new id, possibly null, is stored.
                    if (_mDICD10ID != value)
                    {
                        if (MDICD10 != null && MDICD10.ID != value)
                        {
                            MDICD10 = null;
                        }
                        _mDICD10ID = value;
                    }
                }
                finally
                {
                    _settingFK = false;
                }
            }
        }

        /// <summary>
        /// Plain text with no link to MDICD10ID or the MDICD10 reference; nothing in this class
        /// keeps them consistent.
        /// </summary>
        public virtual String MDICD10IDstr { get; set; }

        public virtual long? Threshold { get; set; }

        public virtual long? TotalQuantity { get; set; }

        public virtual MDMedicine MDMedicine
        {
            get { return _mDMedicine; }
            set
            {
                // Assigning the instance already held does nothing, so no fixup runs and no
                // collection is touched.
                if (!ReferenceEquals(_mDMedicine, value))
                {
                    var previousValue = _mDMedicine;
                    _mDMedicine = value;
                    FixupMDMedicine(previousValue);
                }
            }
        }

        public virtual MDSex MDSex
        {
            get { return _mDSex; }
            set
            {
                if (!ReferenceEquals(_mDSex, value))
                {
                    var previousValue = _mDSex;
                    _mDSex = value;
                    FixupMDSex(previousValue);
                }
            }
        }

        public virtual MDICD10 MDICD10
        {
            get { return _mDICD10; }
            set
            {
                if (!ReferenceEquals(_mDICD10, value))
                {
                    var previousValue = _mDICD10;
                    _mDICD10 = value;
                    FixupMDICD10(previousValue);
                }
            }
        }

        /// <summary>
        /// Unlinks the filter from the previous medicine's collection, links it into the new one
        /// and copies the new ID. Clearing the reference leaves MDMedicineID at its old value,
        /// because that id cannot be null.
        /// </summary>
        private void FixupMDMedicine(MDMedicine previousValue)
        {
            if (previousValue != null && previousValue.MDMedicineSPCFilters.Contains(this))
            {
                previousValue.MDMedicineSPCFilters.Remove(this);
            }

            if (MDMedicine != null)
            {
                // The Contains check keeps the filter listed at most once in the medicine's
                // collection.
                if (!MDMedicine.MDMedicineSPCFilters.Contains(this))
                {
                    MDMedicine.MDMedicineSPCFilters.Add(this);
                }
                if (MDMedicineID != MDMedicine.ID)
                {
                    // Goes through the MDMedicineID setter; since the IDs now match, that setter
                    // keeps the reference just assigned.
                    MDMedicineID = MDMedicine.ID;
                }
            }
        }

        private void FixupMDSex(MDSex previousValue)
        {
            if (MDSex != null)
            {
                // The id setter keeps the reference here because its ID now equals the value being
                // stored.
                if (MDSexID != MDSex.ID)
                {
                    MDSexID = MDSex.ID;
                }
            }
            else if (!_settingFK)
            {
                // Reached only when null is assigned to MDSex directly; when MDSexID's setter
                // caused the null, the flag keeps the id it is about to store.
                MDSexID = null;
            }
        }

        private void FixupMDICD10(MDICD10 previousValue)
        {
            if (MDICD10 != null)
            {
                if (MDICD10ID != MDICD10.ID)
                {
                    MDICD10ID = MDICD10.ID;
                }
            }
            else if (!_settingFK)
            {
                // Same rule as for MDSex: only a direct null assignment to MDICD10 clears
                // MDICD10ID.
                MDICD10ID = null;
            }
        }
    }
}
