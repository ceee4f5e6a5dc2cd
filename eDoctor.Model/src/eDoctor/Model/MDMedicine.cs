/*
 * Holds one medicine's master data and keeps its links consistent in memory. DrugCategoryID and
 * DrugCategory are kept in step. Setting the category runs FixupDrugCategory, which moves this
 * medicine between the categories' MDMedicines lists and copies the category's ID into the key.
 * Setting a different key drops a loaded category that no longer matches. The three child
 * collections are created lazily as FixupCollections whose change events run the matching Fixup
 * method: active substances and diseases receive the key, and SPC filters receive a reference to
 * this object.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace eDoctor.Model
{
    /// <summary>
    /// Medicine master data, as the master-data sync stores it. Its active substances, diseases
    /// and SPC filters follow it: adding a row to one of its collections points that row here.
    /// </summary>
    public class MDMedicine
    {
        #region Primitive properties

        public virtual long ID { get; set; }

        public virtual string CommercialName { get; set; }

        public virtual string Eofcode { get; set; }

        public virtual string Barcode { get; set; }

        public virtual string FormCode { get; set; }

        public virtual bool InCirculation { get; set; }

        public virtual string Content { get; set; }

        public virtual decimal PiecesPerPackage { get; set; }

        public virtual decimal DosePerPackage { get; set; }

        public virtual decimal WholesalePrice { get; set; }

        public virtual decimal RetailPrice { get; set; }

        public virtual decimal RetailReducedPrice { get; set; }

        public virtual decimal HospitalPrice { get; set; }

        public virtual bool Withdrawn { get; set; }

        public virtual bool NonPrescriptable { get; set; }

        public virtual bool HighCost { get; set; }

        public virtual bool ExecutedAtIka { get; set; }

        public virtual bool Drug { get; set; }

        public virtual bool DesensitizationVaccine { get; set; }

        public virtual bool HospitalMedicine { get; set; }

        public virtual bool Ifet { get; set; }

        public virtual string ATCCode { get; set; }

        public virtual bool SpecialAntibiotics { get; set; }

        public virtual string DoseUnit { get; set; }

        public virtual string PackageForm { get; set; }

        public virtual string DailyDose { get; set; }

        public virtual string Producer { get; set; }

        public virtual string MedicineType { get; set; }

        public virtual decimal ReferencePrice { get; set; }

        public virtual decimal ReferenceReducedPrice { get; set; }

        public virtual decimal? ParticipationPercentage { get; set; }

        public virtual long? MedicineGroupID { get; set; }

        public virtual bool DefaultPercentage { get; set; }

        public virtual bool NoInn { get; set; }

        public virtual bool NegativeList { get; set; }

        public virtual bool PositiveList { get; set; }

        public virtual bool SpecialImport { get; set; }

        public virtual bool N3816 { get; set; }

        public virtual long? ExecutionUnitID { get; set; }

        public virtual string GroupInfo { get; set; }

        public virtual bool InClusterWithGeneric { get; set; }

        public virtual string ClusterCode { get; set; }

        public virtual bool OnlyByProtocol { get; set; }

        public virtual bool NotInPharCost { get; set; }

        public virtual bool EopyyPreapproval { get; set; }

        public virtual bool ivf { get; set; }

        public virtual string MedicineTypeAll { get; set; }

        public virtual string InfoPopup { get; set; }

        public virtual bool? Vaccine { get; set; }

        public virtual bool IsConsumable { get; set; }

        public virtual bool IsFluantiviral { get; set; }

        public virtual System.DateTime? UpdateDate { get; set; }

        public virtual System.DateTime InsertDate { get; set; }

        public virtual bool TypeOException { get; set; }

        public virtual bool? DefaultDosageRequired { get; set; }

        public virtual long? DefaultDoseDaysNo { get; set; }

        public virtual long? DefaultMedicineFrequencyID { get; set; }

        public virtual decimal? DefaultDoseUnitNo { get; set; }

        public virtual long? DefaultQuantityPrescribed { get; set; }

        public virtual decimal? ValUnderdoseThres { get; set; }

        public virtual decimal? ValOverdoseThres { get; set; }

        public virtual string UnderdoseMessageType { get; set; }

        public virtual string OverdoseMessageType { get; set; }

        public virtual bool? LimitedExecution { get; set; }

        public virtual long? LimitedExecutionUnitID { get; set; }

        public virtual bool? isDeliverable { get; set; }

        public virtual bool? medOpinionRequired { get; set; }

        public virtual string ContentInternal { get; set; }

        public virtual bool NotAllowedInRepeated { get; set; }

        public virtual bool UninsuredAllowed { get; set; }

        public virtual string OnlyByProtocolAgeLimit { get; set; }

        public virtual bool? EPresEnabled { get; set; }

        public virtual bool? IsAntibiotic { get; set; }

        /// <summary>
        /// Backing field that the DrugCategoryID setter compares against, so that assigning an
        /// unchanged key does no work.
        /// </summary>
        private long? _drugCategoryID;
        public virtual long? DrugCategoryID
        {
            get { return _drugCategoryID; }
            set
            {
                if (_drugCategoryID != value)
                {
                    // A loaded category with another ID is dropped so the new key wins.
                    if (DrugCategory != null && DrugCategory.ID != value)
                    {
                        // Nulling the navigation property runs FixupDrugCategory, which takes this
                        // medicine out of the old category's MDMedicines. With DrugCategory now
                        // null it leaves the key alone, so the assignment below decides the key.
                        // Example: key 5 with category 5 loaded, then set to 7: category 5 loses
                        // this medicine, the key becomes 7 and DrugCategory stays null.
                        DrugCategory = null;
                    }
                    _drugCategoryID = value;
                }
            }
        }

        #endregion

        #region Navigation properties

        private MDDrugCategory _drugCategory;
        public virtual MDDrugCategory DrugCategory
        {
            get { return _drugCategory; }
            set
            {
                // Setting the same instance does nothing, so the fixup runs only on a real change
                // and the categories' lists are not touched.
                if (!ReferenceEquals(_drugCategory, value))
                {
                    var previousValue = _drugCategory;
                    // The field is written before the fixup, so FixupDrugCategory already sees the
                    // new category through DrugCategory while it receives the old one as its
                    // argument.
                    _drugCategory = value;
                    FixupDrugCategory(previousValue);
                }
            }
        }

        private ICollection<MDMedicineActiveSubstance> _mDMedicineActiveSubstances;
        public virtual ICollection<MDMedicineActiveSubstance> MDMedicineActiveSubstances
        {
            get
            {
                // Created on first read as a FixupCollection with its handler attached, so callers
                // can add rows at once without a null check, and each add is fixed up.
                if (_mDMedicineActiveSubstances == null)
                {
                    var newCollection = new FixupCollection<MDMedicineActiveSubstance>();
                    newCollection.CollectionChanged += FixupMDMedicineActiveSubstances;
                    _mDMedicineActiveSubstances = newCollection;
                }
                return _mDMedicineActiveSubstances;
            }
            set
            {
                if (!ReferenceEquals(_mDMedicineActiveSubstances, value))
                {
                    // The handler moves with the collection. It is detached from the old one, so
                    // later changes there no longer touch rows, and attached to the new one only
                    // when that is a FixupCollection. A plain list gets no fixup, and rows already
                    // in an assigned collection are not updated.
                    var previousValue = _mDMedicineActiveSubstances as FixupCollection<MDMedicineActiveSubstance>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupMDMedicineActiveSubstances;
                    }
                    _mDMedicineActiveSubstances = value;
                    var newValue = value as FixupCollection<MDMedicineActiveSubstance>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupMDMedicineActiveSubstances;
                    }
                }
            }
        }

        private ICollection<MDMedicineDisease> _mDMedicineDiseases;
        public virtual ICollection<MDMedicineDisease> MDMedicineDiseases
        {
            get
            {
                // Created lazily with FixupMDMedicineDiseases attached, in the same way as the
                // active substances.
                if (_mDMedicineDiseases == null)
                {
                    var newCollection = new FixupCollection<MDMedicineDisease>();
                    newCollection.CollectionChanged += FixupMDMedicineDiseases;
                    _mDMedicineDiseases = newCollection;
                }
                return _mDMedicineDiseases;
            }
            set
            {
                if (!ReferenceEquals(_mDMedicineDiseases, value))
                {
                    // Moves FixupMDMedicineDiseases from the old collection to the new one only if
                    // the new one is a FixupCollection; rows already in it are not updated.
                    var previousValue = _mDMedicineDiseases as FixupCollection<MDMedicineDisease>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupMDMedicineDiseases;
                    }
                    _mDMedicineDiseases = value;
                    var newValue = value as FixupCollection<MDMedicineDisease>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupMDMedicineDiseases;
                    }
                }
            }
        }

        private ICollection<MDMedicineSPCFilter> _mDMedicineSPCFilters;
        public virtual ICollection<MDMedicineSPCFilter> MDMedicineSPCFilters
        {
            get
            {
                // Created lazily with FixupMDMedicineSPCFilters attached, so added filters point
                // here from the start.
                if (_mDMedicineSPCFilters == null)
                {
                    var newCollection = new FixupCollection<MDMedicineSPCFilter>();
                    newCollection.CollectionChanged += FixupMDMedicineSPCFilters;
                    _mDMedicineSPCFilters = newCollection;
                }
                return _mDMedicineSPCFilters;
            }
            set
            {
                if (!ReferenceEquals(_mDMedicineSPCFilters, value))
                {
                    // Moves FixupMDMedicineSPCFilters to the new collection only if it is a
                    // FixupCollection; filters already in it keep whatever medicine they
                    // reference.
                    var previousValue = _mDMedicineSPCFilters as FixupCollection<MDMedicineSPCFilter>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupMDMedicineSPCFilters;
                    }
                    _mDMedicineSPCFilters = value;
                    var newValue = value as FixupCollection<MDMedicineSPCFilter>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupMDMedicineSPCFilters;
                    }
                }
            }
        }

        #endregion

        #region Association Fixup

        /// <summary>
        /// Called after the field holds the new category, with the old one passed in. Example:
        /// moving from category 3 to category 9 removes this medicine from 3's MDMedicines, adds it
        /// to 9's if it is absent, then sets DrugCategoryID to 9. That key setter finds the loaded
        /// category's ID equal to 9, so it keeps DrugCategory and only stores the key.
        /// </summary>
        private void FixupDrugCategory(MDDrugCategory previousValue)
        {
            // Removal happens only when the medicine is present, so an old category whose list no
            // longer holds it is left as it is.
            if (previousValue != null && previousValue.MDMedicines.Contains(this))
            {
                previousValue.MDMedicines.Remove(this);
            }

            if (DrugCategory != null)
            {
                // Adding only when absent keeps a single entry for this medicine even if the
                // category's list already holds it.
                if (!DrugCategory.MDMedicines.Contains(this))
                {
                    DrugCategory.MDMedicines.Add(this);
                }
                // The key is copied only when it differs, so setting a category that matches the
                // stored key does not go through the key setter.
                if (DrugCategoryID != DrugCategory.ID)
                {
                    DrugCategoryID = DrugCategory.ID;
                }
            }
        }

        // Rows added to these two collections take this medicine's key; a removed row keeps it.
        private void FixupMDMedicineActiveSubstances(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (MDMedicineActiveSubstance item in e.NewItems)
                {
                    // The current ID value is copied at the moment the row is added, and a later
                    // change to ID does not reach rows already added. Rows added before ID is
                    // assigned therefore get 0.
                    item.MedicineID = ID;
                }
            }
        }

        private void FixupMDMedicineDiseases(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (MDMedicineDisease item in e.NewItems)
                {
                    item.MedicineID = ID;
                }
            }
        }

        private void FixupMDMedicineSPCFilters(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (MDMedicineSPCFilter item in e.NewItems)
                {
                    // SPC filters get a reference to this object rather than a copy of ID.
                    item.MDMedicine = this;
                }
            }

            if (e.OldItems != null)
            {
                foreach (MDMedicineSPCFilter item in e.OldItems)
                {
                    // Only a filter that still points here is cleared, so a filter already moved
                    // to another medicine keeps that link.
                    if (ReferenceEquals(item.MDMedicine, this))
                    {
                        item.MDMedicine = null;
                    }
                }
            }
        }

        #endregion
    }
}
