using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using Microsoft.Win32;
using FilrLib;
using FilrAPILib;

namespace ShellExtension
{
    /// <summary>
    /// Explorer icon overlay handler that marks files and folders in the current user's merged view
    /// when their sync state is a conflict. IsMemberOf returns 0 (S_OK) to show the overlay and 1
    /// (S_FALSE) otherwise.
    /// </summary>
    [ComVisible(true)]
    [Guid("052AFD79-F0D7-4B26-99C2-14D2AAA37503")]
    public class FilrConflictOverlayExt : IShellIconOverlayHandler
    {
        //imports to get long path if path contains ~
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U4)]
        static extern int GetLongPathName([MarshalAs(UnmanagedType.LPTStr)] string lpszShortPath,
        [MarshalAs(UnmanagedType.LPTStr)] StringBuilder lpszLongPath, [MarshalAs(UnmanagedType.U4)] int cchBuffer);

        public int IsMemberOf(string path, uint attributes)
        {
            int result = 1; // S_FALSE

            try
            {
                //get the mergedview folder path of the current user
                string mergedViewPath = FilrAPI.GetCurrentUserMergedViewPath();
                if (!string.IsNullOrEmpty(mergedViewPath))
                {
                    // The trailing separator makes the prefix check match only items inside the
                    // merged folder, not sibling folders whose names begin the same way.
                    mergedViewPath += "\\";
                }

                // if the path contains "~" in it
                if (path.Contains("~"))
                {
                    //first remove the "\\?\"
                    if (path.Contains("\\\\?\\"))
                    {
                        // Drops the four characters of "\\?\", on the assumption that the prefix
                        // leads the path.
                        path = path.Remove(0, 4);
                    }

                    //convert path to long path
                    StringBuilder longPath = new StringBuilder(2048);
                    int longpathLength = GetLongPathName(path, longPath, longPath.Capacity);
                    // GetLongPathName returns 0 on failure and a value of at least the capacity
                    // when the buffer is too small. Only a smaller, nonzero length means the
                    // buffer holds the full long path.
                    if (longpathLength > 0 && longpathLength < longPath.Capacity)
                    {
                        path = longPath.ToString(0, longpathLength);
                    }
                    else
                    {
                        path = new FileInfo(path).FullName;
                    }
                }

                //add the "\\?\" to be compatible with Shell code
                if (!path.Contains("\\\\?\\"))
                {
                    path = "\\\\?\\" + path;
                }

                //if not the Merged folder path return non-applicable status
                if (!path.StartsWith(mergedViewPath))
                {
                    return result;
                }

                // The method gives up only when the conversion fails and also yields no backend
                // path. A failed call that still fills sourceDir carries on.
                string sourceDir;

                //convert the mergedview path to the backendpath or Sync folder path
                //the dll needs long path, if it contains "~" it will be converted to it
                // the function will  return end backend path
                if (!FilrAPI.ConvertMergedViewPathtoBackendPath(path, out sourceDir) && string.IsNullOrEmpty(sourceDir))
                {
                    //if conversion fails without a backend path, return non-applicable status
                    return result;
                }

                //check if the folder or file exists
                if (!Directory.Exists(sourceDir) && !File.Exists(sourceDir))
                {
                    return result;
                }

                //check the state of the folder or file
                FilrSyncStatusOptions syncStatus = 0;
                // The state is queried with the merged-view path, not the backend path.
                if (0x10u == (attributes & 0x10u)) // FILE_ATTRIBUTE_DIRECTORY
                {
                    syncStatus = FilrAPI.GetDirectoryState(path);
                }
                else
                {
                    syncStatus = FilrAPI.GetFileState(path);
                }

                // if the path contains a file or folder that is conflicted
                if (FilrSyncStatusOptions.Conflicted == syncStatus || FilrSyncStatusOptions.LocalConflicted == syncStatus)
                {
                    result = 0; // S_OK
                }
            }
            catch
            {
                //on any error the overlay is not applied
            }

            return result;
        }

        public int GetOverlayInfo(IntPtr iconFileBuffer, int iconFileBufferSize, out int iconIndex, out uint flags)
        {
            string shellIconPath = FilrAPI.GetFilrProductInstallPath();

            string fileName = Path.Combine(shellIconPath, FilrStrings.ConflictIconString);

            byte[] icon = Encoding.Unicode.GetBytes(fileName);
            // Writes the UTF-16 bytes plus a two-byte null terminator only when they fit.
            // Otherwise the buffer is left untouched and S_OK is still returned.
            if (icon.Length + 2 < iconFileBufferSize)
            {
                for (int i = 0; i < icon.Length; i++)
                {
                    Marshal.WriteByte(iconFileBuffer, i, icon[i]);
                }
                Marshal.WriteByte(iconFileBuffer, icon.Length, 0);
                Marshal.WriteByte(iconFileBuffer, icon.Length + 1, 0);
            }
            iconIndex = 0;
            flags = 1; // ISIOI_ICONFILE

            return 0; // S_OK
        }

        public int GetPriority(out int priority)
        {
            // Zero is the highest overlay priority.
            priority = 0;
            return 0; // S_OK
        }

        //register this overlay handler with the shell
        [ComRegisterFunction]
        public static void Register(Type t)
        {

            // Explorer loads a limited number of overlay identifiers in name order. The leading
            // spaces sort this key ahead of others.
            RegistryKey rk = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ShellIconOverlayIdentifiers\\ 3" + t.Name);
            rk.SetValue(string.Empty, t.GUID.ToString("B").ToUpper());
            rk.Close();
            // 0x08000000 is SHCNE_ASSOCCHANGED, which makes Explorer refresh its icons.
            ShellInterop.SHChangeNotify(0x08000000, 0x0000, IntPtr.Zero, IntPtr.Zero);
        }

        //unregister the shell when needed.
        [ComUnregisterFunction]
        public static void Unregister(Type t)
        {
            // DeleteSubKeyTree throws if the key is absent.
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ShellIconOverlayIdentifiers\\ 3" + t.Name);
            ShellInterop.SHChangeNotify(0x08000000, 0x0000, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
