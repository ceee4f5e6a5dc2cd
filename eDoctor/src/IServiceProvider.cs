/*
 * Declares the standard COM IServiceProvider by its well-known IID, so QueryService can be called
 * on COM objects through managed interop.
 */
using System;
using System.Runtime.InteropServices;

namespace eDoctor
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("6d5140c1-7436-11ce-8034-00aa006009fa")]
    internal interface IServiceProvider
    {
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object QueryService(ref Guid guidService, ref Guid riid);
    }
}
