/*
 * Holds a Count against one ICD10 entry, keeping ICD10ID in step with the MDICD10 object. Setting
 * MDICD10 copies its ID into ICD10ID, and setting a different ICD10ID drops a loaded MDICD10 whose
 * ID no longer matches. Nothing is added to any collection.
 */
namespace eDoctor.Model
{
    public class DoctorsICD10
    {
        #region Primitive properties {AUTO-GENERATED PART - DO NOT MODIFY}

        public virtual long ID { get; set; }

        private long _iCD10ID;
        public virtual long ICD10ID
        {
            get { return _iCD10ID; }
            set
            {
                if (_iCD10ID != value)
                {
                    // Example: MDICD10 has ID 20 and ICD10ID is set to 21, so MDICD10 is cleared
                    // and 21 is stored.
                    if (this.MDICD10 != null && this.MDICD10.ID != value)
                    {
                        this.MDICD10 = null;
                    }
                    _iCD10ID = value;
                }
            }
        }
    
        public virtual long Count { get; set; }

        #endregion

        #region Navigation properties {AUTO-GENERATED PART - DO NOT MODIFY}

        private MDICD10 _mDICD10;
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

        #endregion

        #region Association Fixup {AUTO-GENERATED PART - DO NOT MODIFY}

        private void FixupMDICD10(MDICD10 previousValue)
        {
            // Assigning null leaves ICD10ID unchanged, since the key is a non-nullable long.
            if (MDICD10 != null)
            {
                if (ICD10ID != MDICD10.ID)
                {
                    ICD10ID = MDICD10.ID;
                }
            }
        }
        
        #endregion
    }
}
