namespace eDoctor.Forms.MobileManualSyncWindow
{
    /// <summary>
    /// How far the manual caller-ID export has got: a percentage (0-100) and the text of the step
    /// (e.g. "ΕΠΙΣΚΕΨΕΙΣ (3/12)"), as DataExporter.ExportPatients reports them.
    /// </summary>
    public class ProgressExport
    {
        public double progressValue { get; set; }
        public string description { get; set; }
    }
}
