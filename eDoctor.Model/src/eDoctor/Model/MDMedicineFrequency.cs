namespace eDoctor.Model
{
    /// <summary>
    /// Dose frequency (master data).
    /// </summary>
    public class MDMedicineFrequency
    {
        #region Primitive properties

        public virtual long ID { get; set; }

        public virtual string Name { get; set; }

        #endregion
    }
}
