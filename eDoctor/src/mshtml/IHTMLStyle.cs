using System.Runtime.InteropServices;

namespace mshtml
{
    /// <summary>
    /// The inline style of an MSHTML element, called through IDispatch by the DISPIDs of the MSHTML
    /// type library; only the members that the program calls.
    /// </summary>
    [Guid("3050F25E-98B5-11CF-BB82-00AA00BDCE0B")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLStyle
    {
        [DispId(-2147413102)]
        string overflow
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
