/*
 * Shows the handler's life cycle in order. It registers the handler and prints the overlay key's
 * default value. It reads the icon file, index, flags and priority that Explorer would ask for,
 * then queries each command-line path. It unregisters last and prints the key again.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using ShellExtension;

//does the part of regasm and Explorer; a path on the command line that ends in \ is a folder
class Program
{
    /// <summary>
    /// The subkey name keeps its leading space, and Register and Unregister must write and remove
    /// exactly this name for the two reads below to find it.
    /// </summary>
    const string Key = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ShellIconOverlayIdentifiers\\ 3FilrConflictOverlayExt";

    static void Main(string[] args)
    {
        FilrConflictOverlayExt.Register(typeof(FilrConflictOverlayExt));
        Console.WriteLine("registered: " + Registry.GetValue(Key, "", null));

        IShellIconOverlayHandler handler = new FilrConflictOverlayExt();
        // 260 UTF-16 characters of two bytes each make 520 bytes.
        IntPtr iconFile = Marshal.AllocHGlobal(520); // MAX_PATH UTF-16 characters
        // A zero terminator makes the buffer read back as an empty string if the handler writes
        // nothing.
        Marshal.WriteInt16(iconFile, 0);
        int iconIndex, priority;
        uint flags;
        handler.GetOverlayInfo(iconFile, 260, out iconIndex, out flags);
        handler.GetPriority(out priority);
        Console.WriteLine("icon " + Marshal.PtrToStringUni(iconFile) + ", index " + iconIndex + ", flags " + flags + ", priority " + priority);

        foreach (string path in args)
        {
            // FILE_ATTRIBUTE_DIRECTORY or FILE_ATTRIBUTE_NORMAL
            int result = handler.IsMemberOf(path.TrimEnd('\\'), path.EndsWith("\\") ? 0x10u : 0x80u);
            // 0 (S_OK) means the item gets the overlay, while any other value such as 1 (S_FALSE)
            // means it does not.
            Console.WriteLine(path + (result == 0 ? ": conflict overlay" : ": no overlay"));
        }

        FilrConflictOverlayExt.Unregister(typeof(FilrConflictOverlayExt));
        // Registry.GetValue gives null once the key no longer exists.
        Console.WriteLine("unregistered: key " + (Registry.GetValue(Key, "", null) ?? "gone"));
    }
}
