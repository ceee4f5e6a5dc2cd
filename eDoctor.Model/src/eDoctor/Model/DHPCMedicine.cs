/*
 * Links a medicine ID and a medicine group ID to a message record, keeping the message ID and the
 * MDDHPCMessage object in step. Setting MDDHPCMessage runs FixupMDDHPCMessage, which takes this
 * entry out of the old message's DHPCMedicine collection, adds it to the new one if it is absent
 * and copies the message ID. Setting MDDHPCMessageID to another value drops a message object whose
 * ID differs.
 */
using System.Collections.Generic;

namespace eDoctor.Model
{
    public class DHPCMedicine
    {
        #region Primitive properties {AUTO-GENERATED PART - DO NOT MODIFY}

        public virtual long ID { get; set; }

        /// <summary>
        /// These are plain values with no navigation object, and nothing here checks them against
        /// other records.
        /// </summary>
        public virtual long MedicineID { get; set; }
        
        public virtual long MedicineGroupID { get; set; }

        private long _mDDHPCMessageID;
        public virtual long MDDHPCMessageID
        {
            get { return _mDDHPCMessageID; }
            set
            {
                if (_mDDHPCMessageID != value)
                {
                    if (this.MDDHPCMessage != null && this.MDDHPCMessage.ID != value)
                    {
                        this.MDDHPCMessage = null;
                    }
                    _mDDHPCMessageID = value;
                }
            }
        }
    
        #endregion

        #region Navigation properties {AUTO-GENERATED PART - DO NOT MODIFY}

        private MDDHPCMessage _mDDHPCMessage;
        public virtual MDDHPCMessage MDDHPCMessage
        {
            get { return _mDDHPCMessage; }
            set
            {
                if (!ReferenceEquals(_mDDHPCMessage, value))
                {
                    var previousValue = _mDDHPCMessage;
                    // The field is assigned before the fixup so that the ID write inside it finds
                    // a matching message and keeps it.
                    _mDDHPCMessage = value;
                    FixupMDDHPCMessage(previousValue);
                }
            }
        }
        
        #endregion

        #region Association Fixup {AUTO-GENERATED PART - DO NOT MODIFY}
        
        private void FixupMDDHPCMessage(MDDHPCMessage previousValue)
        {
            if (previousValue != null && previousValue.DHPCMedicine.Contains(this))
            {
                previousValue.DHPCMedicine.Remove(this);
            }
    
            if (this.MDDHPCMessage != null)
            {
                if (!this.MDDHPCMessage.DHPCMedicine.Contains(this))
                {
                    this.MDDHPCMessage.DHPCMedicine.Add(this);
                }
                // When the message is cleared to null this block is skipped and the ID keeps its
                // old value.
                if (MDDHPCMessageID != this.MDDHPCMessage.ID)
                {
                    MDDHPCMessageID = this.MDDHPCMessage.ID;
                }
            }
        }

        #endregion
    }
}
