using System.Runtime.InteropServices;

namespace mshtml
{
    /// <summary>
    /// A collection of MSHTML elements (COM interface of the MSHTML type library); the program reads
    /// it late-bound (dynamic), so none of its members is declared.
    /// </summary>
    [Guid("3050F21F-98B5-11CF-BB82-00AA00BDCE0B")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLElementCollection
    {
    }
}
