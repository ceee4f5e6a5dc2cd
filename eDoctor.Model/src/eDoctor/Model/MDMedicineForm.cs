namespace eDoctor.Model
{
    /// <summary>
    /// Medicine form (master data).
    /// </summary>
    public class MDMedicineForm
    {
        #region Primitive properties

        public virtual long ID { get; set; }

        public virtual string Description { get; set; }

        #endregion
    }
}
