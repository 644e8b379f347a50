/*
 * Declares a COM interface, identified by its GUID, through which a COM object is handed a native
 * window handle via Initialize.
 */
using System;

namespace TuneBrowserCS
{
    [global::System.Runtime.InteropServices.GuidAttribute("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1")]
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.InterfaceTypeAttribute(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInitializeWithWindow
    {
        void Initialize(IntPtr hwnd);
    }
}
