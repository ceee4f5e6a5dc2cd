namespace eDoctor.Model
{
    /// <summary>
    /// A medicine reported in shortage from EffectiveFrom until EffectiveTo; a null EffectiveTo leaves it open-ended.
    /// </summary>
    public class MDMedicineInShortage
    {
        #region Primitive properties

        public virtual long ID { get; set; }

        public virtual long MedicineId { get; set; }

        public virtual string InfoMessage { get; set; }

        public virtual System.DateTime EffectiveFrom { get; set; }

        public virtual System.DateTime? EffectiveTo { get; set; }

        #endregion
    }
}
