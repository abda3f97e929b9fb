/*
 * Declares the COM interface Explorer calls on overlay handlers, and the shell32
 * change-notification call.
 */
using System;
using System.Runtime.InteropServices;

namespace ShellExtension
{
    //the shell's IShellIconOverlayIdentifier interface, which Explorer calls
    [ComImport]
    [Guid("0C6C4200-C589-11D0-999A-00C04FD655E1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellIconOverlayHandler
    {
        /// <summary>
        /// With PreserveSig the int returned is the HRESULT itself, so 0 (S_OK) and 1 (S_FALSE)
        /// reach the caller rather than being turned into exceptions.
        /// </summary>
        [PreserveSig] int IsMemberOf([MarshalAs(UnmanagedType.LPWStr)] string path, uint attributes);
        [PreserveSig] int GetOverlayInfo(IntPtr iconFileBuffer, int iconFileBufferSize, out int iconIndex, out uint flags);
        [PreserveSig] int GetPriority(out int priority);
    }

    public static class ShellInterop
    {
        /// <summary>
        /// SHChangeNotify tells Explorer that items changed so it can redraw their icons.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern void SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);
    }
}
