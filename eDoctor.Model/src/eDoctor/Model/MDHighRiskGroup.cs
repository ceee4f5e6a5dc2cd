namespace eDoctor.Model
{
    /// <summary>
    /// High-risk group (master data) that a prescribed medicine may name.
    /// </summary>
    public class MDHighRiskGroup
    {
        #region Primitive properties

        public virtual long ID { get; set; }

        public virtual string Description { get; set; }

        #endregion
    }
}
