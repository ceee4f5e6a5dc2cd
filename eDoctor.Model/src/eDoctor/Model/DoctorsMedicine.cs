/*
 * Holds a Count against one medicine plus an optional last-disease entry, keeping MedicineID in
 * step with MDMedicine and LastDiseaseID in step with LastDisease. Navigation setters store the
 * object and copy its ID into the key, while key setters drop a loaded object with a different ID.
 * Both key setters raise _settingFK during the change. FixupLastDisease checks that flag so an
 * ID-driven reset does not null the new key. No collection on the other side is updated.
 */
namespace eDoctor.Model
{
    public class DoctorsMedicine
    {
        #region Primitive properties {AUTO-GENERATED PART - DO NOT MODIFY}

        public virtual long ID { get; set; }

        private long _medicineID;
        public virtual long MedicineID
        {
            get { return _medicineID; }
            set
            {
                try
                {
                    _settingFK = true;
                    if (_medicineID != value)
                    {
                        if (this.MDMedicine != null && this.MDMedicine.ID != value)
                        {
                            this.MDMedicine = null;
                        }
                        _medicineID = value;
                    }
                }
                finally
                {
                    _settingFK = false;
                }
            }
        }
        /// <summary>
        /// Only FixupLastDisease reads this flag, and it is true only inside a key setter.
        /// </summary>
        private bool _settingFK = false;
        
        public virtual long Count { get; set; }

        private long? _lastDiseaseID;
        public virtual long? LastDiseaseID
        {
            get { return _lastDiseaseID; }
            set
            {
                try
                {
                    _settingFK = true;
                    if (_lastDiseaseID != value)
                    {
                        // Example: LastDisease has ID 3 and the new key is 8. LastDisease is
                        // cleared, its fixup skips the null branch because the flag is set, and
                        // then 8 is stored.
                        if (LastDisease != null && LastDisease.ID != value)
                        {
                            LastDisease = null;
                        }
                        _lastDiseaseID = value;
                    }
                }
                finally
                {
                    _settingFK = false;
                }
            }
        }

        #endregion

        #region Navigation properties {AUTO-GENERATED PART - DO NOT MODIFY}

        private MDMedicine _mDMedicine;
        public virtual MDMedicine MDMedicine
        {
            get { return _mDMedicine; }
            set
            {
                if (!ReferenceEquals(_mDMedicine, value))
                {
                    var previousValue = _mDMedicine;
                    // The field is stored before the fixup so that the MedicineID write sees a
                    // matching ID.
                    _mDMedicine = value;
                    FixupMDMedicine(previousValue);
                }
            }
        }

        private MDMedicineDisease _lastDisease;
        public virtual MDMedicineDisease LastDisease
        {
            get { return _lastDisease; }
            set
            {
                if (!ReferenceEquals(_lastDisease, value))
                {
                    var previousValue = _lastDisease;
                    _lastDisease = value;
                    FixupLastDisease(previousValue);
                }
            }
        }

        #endregion

        #region Association Fixup {AUTO-GENERATED PART - DO NOT MODIFY}
        
        private void FixupMDMedicine(MDMedicine previousValue)
        {
            // MedicineID is a non-nullable long, so clearing MDMedicine keeps the old ID.
            if (MDMedicine != null)
            {
                if (MedicineID != MDMedicine.ID)
                {
                    MedicineID = MDMedicine.ID;
                }
            }
        }
        
        private void FixupLastDisease(MDMedicineDisease previousValue)
        {
            if (LastDisease != null)
            {
                if (LastDiseaseID != LastDisease.ID)
                {
                    LastDiseaseID = LastDisease.ID;
                }
            }
            else if (!_settingFK)
            {
                // Only a direct LastDisease = null reaches this line and clears LastDiseaseID;
                // during a key setter the flag keeps the key that is being written.
                LastDiseaseID = null;
            }
        }
        
        #endregion
    }
}
