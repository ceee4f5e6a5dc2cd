namespace eDoctor.Model
{
    /// <summary>
    /// Unit that executes a medicine (master data); the table holds only these two columns.
    /// </summary>
    public class MDExecutionUnit
    {
        #region Primitive properties

        public virtual long ID { get; set; }

        public virtual string Title { get; set; }

        #endregion
    }
}
