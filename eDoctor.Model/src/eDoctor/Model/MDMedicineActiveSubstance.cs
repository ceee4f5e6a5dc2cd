/*
 * Keeps a medicine-to-active-substance link consistent in two ways. The foreign key
 * ActiveSubstanceID always matches the ActiveSubstance reference when one is set, and the link
 * sits in the MDMedicineActiveSubstances collection of the substance it points to. Setting either
 * side updates the other through the fixup. Each setter returns early when nothing changed, so the
 * two setters call each other at most once.
 */
namespace eDoctor.Model
{
    /// <summary>
    /// Link of a medicine to one of its active substances; MainActiveSubstance marks the main one.
    /// </summary>
    public class MDMedicineActiveSubstance
    {
        #region Primitive properties

        public virtual long ID { get; set; }

        public virtual long MedicineID { get; set; }

        private long _activeSubstanceID;
        public virtual long ActiveSubstanceID
        {
            get { return _activeSubstanceID; }
            set
            {
                if (_activeSubstanceID != value)
                {
                    // A loaded ActiveSubstance with a different ID is dropped so the new key wins.
                    if (ActiveSubstance != null && ActiveSubstance.ID != value)
                    {
                        ActiveSubstance = null;
                    }
                    _activeSubstanceID = value;
                }
            }
        }

        public virtual bool MainActiveSubstance { get; set; }

        #endregion

        #region Navigation properties and fixup

        private MDActiveSubstance _activeSubstance;
        public virtual MDActiveSubstance ActiveSubstance
        {
            get { return _activeSubstance; }
            set
            {
                if (!ReferenceEquals(_activeSubstance, value))
                {
                    // The old value is kept so the fixup can take this link out of that
                    // substance's collection.
                    var previousValue = _activeSubstance;
                    _activeSubstance = value;
                    FixupActiveSubstance(previousValue);
                }
            }
        }

        private void FixupActiveSubstance(MDActiveSubstance previousValue)
        {
            if (previousValue != null && previousValue.MDMedicineActiveSubstances.Contains(this))
            {
                previousValue.MDMedicineActiveSubstances.Remove(this);
            }

            // A null ActiveSubstance leaves ActiveSubstanceID as it is.
            if (ActiveSubstance != null)
            {
                if (!ActiveSubstance.MDMedicineActiveSubstances.Contains(this))
                {
                    ActiveSubstance.MDMedicineActiveSubstances.Add(this);
                }
                // ActiveSubstance is already set at this point, so the ID setter sees matching IDs
                // and does not null the reference again.
                if (ActiveSubstanceID != ActiveSubstance.ID)
                {
                    ActiveSubstanceID = ActiveSubstance.ID;
                }
            }
        }

        #endregion
    }
}
