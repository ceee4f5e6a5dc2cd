using System.Runtime.InteropServices;

namespace mshtml
{
    /// <summary>
    /// An MSHTML select element (COM interface of the MSHTML type library); the program only hands
    /// it on, so none of its members is declared.
    /// </summary>
    [Guid("3050F244-98B5-11CF-BB82-00AA00BDCE0B")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLSelectElement
    {
    }
}
