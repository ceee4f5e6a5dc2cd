/*
 * COM interop declaration of the MSHTML document interface, exposing only the document body and
 * execCommand.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;

namespace mshtml
{
    [TypeIdentifier]
    [Guid("332C4425-26CB-11D0-B483-00C04FD90119")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument2 : IHTMLDocument
    {
        /// <summary>
        /// The interface is dispatch-only, so members are reached by these DispId numbers, which
        /// must match the COM interface's ids.
        /// </summary>
        [DispId(1004)]
        IHTMLElement body
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1004)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Runs a named command on the document. showUI defaults to false, and the optional value
        /// is marshalled as a VARIANT.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1065)]
        bool execCommand([In] [MarshalAs(UnmanagedType.BStr)] string cmdID, [In] [Optional] [DefaultParameterValue(false)] bool showUI, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object value);
    }
}
