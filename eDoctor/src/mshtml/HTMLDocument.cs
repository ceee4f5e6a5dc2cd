using System.Runtime.InteropServices;

namespace mshtml
{
    /// <summary>
    /// The MSHTML document (the WebBrowser control's Document), called through IDispatch by the
    /// DISPIDs of the MSHTML type library; only the members that the program calls.
    /// </summary>
    [Guid("3050F55F-98B5-11CF-BB82-00AA00BDCE0B")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface HTMLDocument
    {
        [DispId(1075)]
        IHTMLElement documentElement
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(1086)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IHTMLElementCollection getElementsByName([In] [MarshalAs(UnmanagedType.BStr)] string v);

        [DispId(1088)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IHTMLElement getElementById([In] [MarshalAs(UnmanagedType.BStr)] string v);
    }
}
