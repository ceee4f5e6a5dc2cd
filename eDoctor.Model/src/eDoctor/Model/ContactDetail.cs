/*
 * Holds one address and phone record tied to a person and to a communication-type lookup, and
 * keeps each foreign-key ID in step with its navigation object. Assigning a navigation property
 * stores it and then runs the matching fixup. The fixup copies the object's ID into the key and,
 * for the person link, moves this record between the old and new PersonalDetail's ContactDetails
 * collections. Assigning a key that disagrees with the loaded object's ID drops that object, so
 * after a key change the key and the object do not name different rows.
 */
using System.Collections.Generic;

namespace eDoctor.Model
{
    public class ContactDetail
    {
        #region Primitive properties {AUTO-GENERATED PART - DO NOT MODIFY}

        public virtual long ID { get; set; }

        private long _communicationTypeId;
        public virtual long CommunicationTypeId
        {
            get { return _communicationTypeId; }
            set
            {
                // Equal values return early, which also ends the round trip when
                // FixupCommunicationType writes back the ID it just read.
                if (_communicationTypeId != value)
                {
                    // A loaded lookup with another ID is cleared first; for example,
                    // CommunicationType with ID 4 and a new key of 6 leaves CommunicationType null
                    // and the key at 6.
                    if (CommunicationType != null && CommunicationType.ID != value)
                    {
                        CommunicationType = null;
                    }
                    _communicationTypeId = value;
                }
            }
        }

        public virtual string StreetNumber { get; set; }
        
        public virtual string PostCode { get; set; }

        public virtual string City { get; set; }
        
        public virtual string PhoneNumber { get; set; }

        private long _personID;
        public virtual long PersonID
        {
            get { return _personID; }
            set
            {
                if (_personID != value)
                {
                    // A person object whose ID differs from the new key is dropped before the key
                    // is stored, so PersonalDetail is either null or matches PersonID.
                    if (this.PersonalDetail != null && this.PersonalDetail.ID != value)
                    {
                        this.PersonalDetail = null;
                    }
                    _personID = value;
                }
            }
        }
    
        #endregion

        #region Navigation properties {AUTO-GENERATED PART - DO NOT MODIFY}

        private PersonalDetail _personalDetail;
        public virtual PersonalDetail PersonalDetail
        {
            get { return _personalDetail; }
            set
            {
                if (!ReferenceEquals(_personalDetail, value))
                {
                    var previousValue = _personalDetail;
                    // The field is written before the fixup so that, when the fixup sets PersonID,
                    // the key setter sees a matching PersonalDetail.ID and does not null the
                    // object back out.
                    _personalDetail = value;
                    FixupPersonalDetail(previousValue);
                }
            }
        }

        private LookUp _communicationType;
        public virtual LookUp CommunicationType
        {
            get { return _communicationType; }
            set
            {
                if (!ReferenceEquals(_communicationType, value))
                {
                    var previousValue = _communicationType;
                    _communicationType = value;
                    FixupCommunicationType(previousValue);
                }
            }
        }

        #endregion

        #region Association Fixup {AUTO-GENERATED PART - DO NOT MODIFY}

        private void FixupPersonalDetail(PersonalDetail previousValue)
        {
            // The old person is detached only if it still lists this record, so a previous owner
            // that already dropped it is left alone.
            if (previousValue != null && previousValue.ContactDetails.Contains(this))
            {
                previousValue.ContactDetails.Remove(this);
            }
    
            if (this.PersonalDetail != null)
            {
                if (!this.PersonalDetail.ContactDetails.Contains(this))
                {
                    this.PersonalDetail.ContactDetails.Add(this);
                }
                // Example: moving to a PersonalDetail with ID 7 while PersonID is 3 sets PersonID
                // to 7; assigning null skips this block and leaves PersonID at its last value.
                if (PersonID != this.PersonalDetail.ID)
                {
                    PersonID = this.PersonalDetail.ID;
                }
            }
        }

        private void FixupCommunicationType(LookUp previousValue)
        {
            // This fixup only copies the ID: clearing CommunicationType leaves CommunicationTypeId
            // unchanged, and LookUp has no collection to update.
            if (CommunicationType != null && CommunicationTypeId != CommunicationType.ID)
            {
                CommunicationTypeId = CommunicationType.ID;
            }
        }

        #endregion
    }
}
