using System.Runtime.InteropServices;

namespace mshtml
{
    /// <summary>
    /// An MSHTML element, called through IDispatch by the DISPIDs of the MSHTML type library; only
    /// the members that the program calls.
    /// </summary>
    [Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLElement
    {
        /// <param name="lFlags">1: the attribute name is matched case-sensitively.</param>
        [DispId(-2147417611)]
        void setAttribute([In] [MarshalAs(UnmanagedType.BStr)] string strAttributeName, [In] [MarshalAs(UnmanagedType.Struct)] object AttributeValue, [In] [Optional] [DefaultParameterValue(1)] int lFlags);

        [DispId(-2147418038)]
        IHTMLStyle style
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(-2147417086)]
        string innerHTML
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(-2147417085)]
        string innerText
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(-2147417079)]
        void click();
    }
}
