using System.Runtime.InteropServices;

namespace mshtml
{
    /// <summary>
    /// COM interface of the MSHTML type library, the base of IHTMLDocument2; the program calls
    /// none of its own members.
    /// </summary>
    [Guid("626FC520-A41E-11CF-A731-00A0C9082637")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument
    {
    }
}
