// Stand-in for Telerik UI for WPF (not served by any registry): the chart data point that the
// program's pie slice style selector reads.
namespace Telerik.Charting
{
    public class PieDataPoint
    {
        /// <summary>The item of the chart's ItemsSource that the slice stands for.</summary>
        public object DataItem { get; set; }
    }
}
