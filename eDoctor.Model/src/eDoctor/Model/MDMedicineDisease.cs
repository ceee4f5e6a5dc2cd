/*
 * Keeps a medicine-disease link consistent with two parents, a disease and a participation
 * percentage, each held both as a foreign key and as an object reference. For each parent, the key
 * setter drops a reference whose ID differs. The reference setter's fixup moves the link between
 * MDMedicineDiseases collections and copies the parent's ID into the key. The two parents are
 * handled independently, so changing the disease never touches the percentage.
 */
namespace eDoctor.Model
{
    /// <summary>
    /// Link of a medicine to a disease, with the participation percentage that applies to it.
    /// </summary>
    public class MDMedicineDisease
    {
        #region Primitive properties

        public virtual long ID { get; set; }

        public virtual long MedicineID { get; set; }

        private long _diseaseID;
        public virtual long DiseaseID
        {
            get { return _diseaseID; }
            set
            {
                if (_diseaseID != value)
                {
                    // A loaded Disease with a different ID is dropped so the new key wins.
                    if (Disease != null && Disease.ID != value)
                    {
                        Disease = null;
                    }
                    _diseaseID = value;
                }
            }
        }

        private long _participationPercentageID;
        public virtual long ParticipationPercentageID
        {
            get { return _participationPercentageID; }
            set
            {
                if (_participationPercentageID != value)
                {
                    // A loaded ParticipationPercentage with a different ID is dropped so the new key wins.
                    if (ParticipationPercentage != null && ParticipationPercentage.ID != value)
                    {
                        ParticipationPercentage = null;
                    }
                    _participationPercentageID = value;
                }
            }
        }

        #endregion

        #region Navigation properties and fixup

        private MDDisease _disease;
        public virtual MDDisease Disease
        {
            get { return _disease; }
            set
            {
                if (!ReferenceEquals(_disease, value))
                {
                    // The previous disease is passed on so that its collection can lose this link.
                    var previousValue = _disease;
                    _disease = value;
                    FixupDisease(previousValue);
                }
            }
        }

        private void FixupDisease(MDDisease previousValue)
        {
            // The Contains check makes the removal a no-op when the link is already absent.
            if (previousValue != null && previousValue.MDMedicineDiseases.Contains(this))
            {
                previousValue.MDMedicineDiseases.Remove(this);
            }

            // A null Disease leaves DiseaseID as it is.
            if (Disease != null)
            {
                if (!Disease.MDMedicineDiseases.Contains(this))
                {
                    Disease.MDMedicineDiseases.Add(this);
                }
                // The ID setter called here finds Disease.ID equal to the new value and keeps the
                // reference, so control does not loop back into this fixup.
                if (DiseaseID != Disease.ID)
                {
                    DiseaseID = Disease.ID;
                }
            }
        }

        private MDParticipationPercentage _participationPercentage;
        public virtual MDParticipationPercentage ParticipationPercentage
        {
            get { return _participationPercentage; }
            set
            {
                if (!ReferenceEquals(_participationPercentage, value))
                {
                    var previousValue = _participationPercentage;
                    _participationPercentage = value;
                    FixupParticipationPercentage(previousValue);
                }
            }
        }

        private void FixupParticipationPercentage(MDParticipationPercentage previousValue)
        {
            // The participation percentage keeps its own MDMedicineDiseases collection, separate
            // from the disease's collection.
            if (previousValue != null && previousValue.MDMedicineDiseases.Contains(this))
            {
                previousValue.MDMedicineDiseases.Remove(this);
            }

            // A null ParticipationPercentage leaves ParticipationPercentageID as it is.
            if (ParticipationPercentage != null)
            {
                if (!ParticipationPercentage.MDMedicineDiseases.Contains(this))
                {
                    ParticipationPercentage.MDMedicineDiseases.Add(this);
                }
                // Copies the percentage's ID into the key; a null percentage instead keeps the old
                // key.
                if (ParticipationPercentageID != ParticipationPercentage.ID)
                {
                    ParticipationPercentageID = ParticipationPercentage.ID;
                }
            }
        }

        #endregion
    }
}
