namespace eDoctor.Model
{
    /// <summary>
    /// MDC master-data row; only its key is read by the program.
    /// </summary>
    public class MDMDC
    {
        #region Primitive properties

        public virtual long ID { get; set; }

        #endregion
    }
}
