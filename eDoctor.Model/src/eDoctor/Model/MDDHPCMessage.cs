/*
 * Message record with a short title, a link, optional start and end dates and a message ID, owning
 * the DHPCMedicine entries that point to it. The DHPCMedicine collection is a FixupCollection
 * built on first read. Its handler sets each added entry's MDDHPCMessage to this message and
 * clears it on removed entries still pointing here. DHPCMedicine's own fixup then keeps its
 * MDDHPCMessageID and collection membership in step.
 */
using System;
using System.Collections.Generic;

namespace eDoctor.Model
{
    public class MDDHPCMessage
    {
        #region Primitive properties {AUTO-GENERATED PART - DO NOT MODIFY}

        public virtual long ID { get; set; }
        
        public virtual string ShortTitle { get; set; }
        
        public virtual string MessageUrl { get; set; }

        public virtual DateTime? DateFm { get; set; }
        
        public virtual DateTime? DateTo { get; set; }

        public virtual long MessageID { get; set; }
    
        #endregion

        #region Navigation properties {AUTO-GENERATED PART - DO NOT MODIFY}

        private ICollection<DHPCMedicine> _dHPCMedicine;
        public virtual ICollection<DHPCMedicine> DHPCMedicine
        {
            get
            {
                if (_dHPCMedicine == null)
                {
                    // Example: Add(entry) inserts the entry, and FixupDHPCMedicine then sets
                    // entry.MDDHPCMessage to this message. That setter's fixup removes the entry
                    // from its previous message's collection, finds it already in this one so adds
                    // nothing, and copies this ID into MDDHPCMessageID.
                    var newCollection = new FixupCollection<DHPCMedicine>();
                    newCollection.CollectionChanged += FixupDHPCMedicine;
                    _dHPCMedicine = newCollection;
                }
                return _dHPCMedicine;
            }
            set
            {
                if (!ReferenceEquals(_dHPCMedicine, value))
                {
                    var previousValue = _dHPCMedicine as FixupCollection<DHPCMedicine>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupDHPCMedicine;
                    }
                    _dHPCMedicine = value;
                    // A replacement that is not a FixupCollection gets no handler, so entries
                    // added to it keep their old message link.
                    var newValue = value as FixupCollection<DHPCMedicine>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupDHPCMedicine;
                    }
                }
            }
        }
        
        #endregion 

        #region Association Fixup {AUTO-GENERATED PART - DO NOT MODIFY}
        
        private void FixupDHPCMedicine(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (DHPCMedicine item in e.NewItems)
                {
                    item.MDDHPCMessage = this;
                }
            }

            if (e.OldItems != null)
            {
                foreach (DHPCMedicine item in e.OldItems)
                {
                    // Only entries still linked here are cleared, which leaves entries reassigned
                    // elsewhere intact.
                    if (ReferenceEquals(item.MDDHPCMessage, this))
                    {
                        item.MDDHPCMessage = null;
                    }
                }
            }
        }
        
        #endregion
    }
}
