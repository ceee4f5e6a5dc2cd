/*
 * Holds a Count against one examination, keeping ExaminationID in step with the MDExamination
 * object. Setting MDExamination copies its ID into ExaminationID, and setting a different
 * ExaminationID drops a loaded examination whose ID no longer matches. No collection on the
 * examination side is updated.
 */
namespace eDoctor.Model
{
    public class DoctorsExamination
    {
        #region Primitive properties {AUTO-GENERATED PART - DO NOT MODIFY}

        public virtual long ID { get; set; }

        private long _examinationID;
        public virtual long ExaminationID
        {
            get { return _examinationID; }
            set
            {
                if (_examinationID != value)
                {
                    if (this.MDExamination != null && this.MDExamination.ID != value)
                    {
                        this.MDExamination = null;
                    }
                    _examinationID = value;
                }
            }
        }
    
        /// <summary>
        /// Count is a plain value, and none of the fixup code updates it.
        /// </summary>
        public virtual long Count { get; set; }

        #endregion

        #region Navigation properties {AUTO-GENERATED PART - DO NOT MODIFY}

        private MDExamination _mDExamination;
        public virtual MDExamination MDExamination
        {
            get { return _mDExamination; }
            set
            {
                if (!ReferenceEquals(_mDExamination, value))
                {
                    var previousValue = _mDExamination;
                    // The field is written before the fixup so that the ID write in it finds a
                    // matching object and keeps it.
                    _mDExamination = value;
                    FixupMDExamination(previousValue);
                }
            }
        }

        #endregion

        #region Association Fixup {AUTO-GENERATED PART - DO NOT MODIFY}

        private void FixupMDExamination(MDExamination previousValue)
        {
            // Assigning null skips this block and leaves ExaminationID at its previous value.
            if (MDExamination != null)
            {
                if (ExaminationID != MDExamination.ID)
                {
                    ExaminationID = MDExamination.ID;
                }
            }
        }
        
        #endregion
    }
}
