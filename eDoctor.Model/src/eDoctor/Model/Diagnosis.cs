/*
 * Records one diagnosis text for a visit with an optional ICD10 lookup, keeping VisitId in step
 * with Visit and ICD10Id in step with ICD10. Navigation setters store the object, then run a fixup
 * that copies its ID back; for Visit, the fixup also moves this diagnosis between the old and new
 * visit's Diagnoses collections. Key setters drop a loaded object whose ID differs. They raise
 * _settingFK around the change so FixupICD10 does not null the key being written.
 */
using System.Collections.Generic;

namespace eDoctor.Model
{
    public class Diagnosis
    {
        #region Primitive properties {AUTO-GENERATED PART - DO NOT MODIFY}

        public virtual long ID { get; set; }

        private long _visitId;
        public virtual long VisitId
        {
            get { return _visitId; }
            set
            {
                try
                {
                    _settingFK = true;
                    if (_visitId != value)
                    {
                        if (this.Visit != null && this.Visit.ID != value)
                        {
                            this.Visit = null;
                        }
                        _visitId = value;
                    }
                }
                finally
                {
                    _settingFK = false;
                }
            }
        }
        /// <summary>
        /// Both key setters share this flag and only FixupICD10 reads it; it is true only while a
        /// key setter runs.
        /// </summary>
        private bool _settingFK = false;

        private long? _iCD10Id;
        public virtual long? ICD10Id
        {
            get { return _iCD10Id; }
            set
            {
                try
                {
                    _settingFK = true;
                    if (_iCD10Id != value)
                    {
                        // Example: ICD10 has ID 5 and the new key is 9. ICD10 becomes null,
                        // FixupICD10 sees the flag and skips its null branch, and then the key is
                        // stored as 9.
                        if (ICD10 != null && ICD10.ID != value)
                        {
                            ICD10 = null;
                        }
                        _iCD10Id = value;
                    }
                }
                finally
                {
                    _settingFK = false;
                }
            }
        }
        
        public virtual string DiagnosisText { get; set; }
    
        #endregion

        #region Navigation properties {AUTO-GENERATED PART - DO NOT MODIFY}

        private LookUp _iCD10;
        public virtual LookUp ICD10
        {
            get { return _iCD10; }
            set
            {
                if (!ReferenceEquals(_iCD10, value))
                {
                    var previousValue = _iCD10;
                    _iCD10 = value;
                    FixupICD10(previousValue);
                }
            }
        }

        private Visit _visit;
        public virtual Visit Visit
        {
            get { return _visit; }
            set
            {
                if (!ReferenceEquals(_visit, value))
                {
                    var previousValue = _visit;
                    _visit = value;
                    FixupVisit(previousValue);
                }
            }
        }

        #endregion

        #region Association Fixup {AUTO-GENERATED PART - DO NOT MODIFY}

        private void FixupICD10(LookUp previousValue)
        {
            // Unlike Visit, the ICD10 link is optional, so assigning ICD10 = null outside a key
            // setter also sets ICD10Id to null.
            if (ICD10 != null)
            {
                if (ICD10Id != ICD10.ID)
                {
                    ICD10Id = ICD10.ID;
                }
            }
            else if (!_settingFK)
            {
                ICD10Id = null;
            }
        }
        
        private void FixupVisit(Visit previousValue)
        {
            // The old visit is touched only if it still lists this diagnosis.
            if (previousValue != null && previousValue.Diagnoses.Contains(this))
            {
                previousValue.Diagnoses.Remove(this);
            }
    
            if (this.Visit != null)
            {
                if (!this.Visit.Diagnoses.Contains(this))
                {
                    this.Visit.Diagnoses.Add(this);
                }
                // VisitId is a non-nullable long, so clearing Visit skips this block and leaves
                // the previous VisitId in place.
                if (VisitId != this.Visit.ID)
                {
                    VisitId = this.Visit.ID;
                }
            }
        }

        #endregion
    }
}
