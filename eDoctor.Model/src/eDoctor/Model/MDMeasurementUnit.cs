namespace eDoctor.Model
{
    /// <summary>
    /// Measurement unit (master data); only its key is read by the program.
    /// </summary>
    public class MDMeasurementUnit
    {
        #region Primitive properties

        public virtual long ID { get; set; }

        #endregion
    }
}
