// Stand-in for Telerik UI for WPF (not served by any registry). The program names these
// namespaces in using directives without using any of their types; each holds one internal marker
// so that the directives resolve.
namespace Telerik.Windows.DragDrop { internal static class NamespaceMarker { } }
namespace Telerik.Windows.Documents { internal static class NamespaceMarker { } }
namespace Telerik.Windows.Documents.Extensibility { internal static class NamespaceMarker { } }
namespace Telerik.Windows.Documents.Primitives { internal static class NamespaceMarker { } }
namespace Telerik.Windows.Documents.Model.Shapes { internal static class NamespaceMarker { } }
namespace Telerik.Windows.Documents.Model.Styles { internal static class NamespaceMarker { } }
namespace Telerik.Windows.Controls.Primitives { internal static class NamespaceMarker { } }
namespace Telerik.Windows.Controls.Navigation { internal static class NamespaceMarker { } }
namespace Telerik.Windows.Controls.Charting { internal static class NamespaceMarker { } }
namespace Telerik.Windows.Controls.ChartView { internal static class NamespaceMarker { } }
namespace Telerik.Windows.Controls.Chart { internal static class NamespaceMarker { } }
namespace Telerik.Windows.Controls.TransitionControl { internal static class NamespaceMarker { } }
namespace Telerik.Windows.Controls.MenuControl { internal static class NamespaceMarker { } }
namespace Telerik.Windows.Controls.GridView.BatchEditCommitProcessing { internal static class NamespaceMarker { } }
