using System.Windows;

namespace eDoctor
{
    /// <summary>
    /// The program's start.
    /// </summary>
    public partial class App : Application
    {
    }
}
