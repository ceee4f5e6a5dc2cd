using System.Runtime.InteropServices;

namespace mshtml
{
    /// <summary>
    /// An MSHTML input element, called through IDispatch by the DISPIDs of the MSHTML type library;
    /// only the members that the program calls.
    /// </summary>
    [Guid("3050F5D2-98B5-11CF-BB82-00AA00BDCE0B")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLInputElement
    {
        [DispId(-2147413011)]
        string value
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
