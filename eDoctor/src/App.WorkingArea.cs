namespace eDoctor
{
    /// <summary>
    /// The working area (patients, visits, searches), one for the whole session: the commands of
    /// the main page navigate to it.
    /// </summary>
    public partial class App
    {
        public WorkingAreaView WorkingAreaView { get; set; }

        partial void CreateWorkingAreaView()
        {
            WorkingAreaView = new WorkingAreaView();
        }
    }
}
