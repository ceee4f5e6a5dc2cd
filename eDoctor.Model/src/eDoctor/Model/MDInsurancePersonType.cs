namespace eDoctor.Model
{
    /// <summary>
    /// Insured person type (master data); only its key is read by the program.
    /// </summary>
    public class MDInsurancePersonType
    {
        #region Primitive properties

        public virtual long ID { get; set; }

        #endregion
    }
}
