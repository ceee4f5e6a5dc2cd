namespace eDoctor.Model
{
    /// <summary>
    /// ICD-10 master-data row, as the master-data sync stores it; StartDate and EndDate bound the period in which the code is active.
    /// </summary>
    public class MDICD10
    {
        #region Primitive properties

        public virtual long ID { get; set; }

        public virtual string Code { get; set; }

        public virtual string Title { get; set; }

        public virtual string Description { get; set; }

        public virtual bool NotUpdPharCost { get; set; }

        public virtual bool OnlyByProtocol { get; set; }

        public virtual System.DateTime? UpdateDate { get; set; }

        public virtual System.DateTime InsertDate { get; set; }

        public virtual System.DateTime? StartDate { get; set; }

        public virtual System.DateTime? EndDate { get; set; }

        #endregion
    }
}
