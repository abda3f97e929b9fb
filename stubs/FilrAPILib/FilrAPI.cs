//Stand-in for the Filr desktop client's API: reads the FILR_ settings that README.md describes
using System;
using System.IO;
using FilrLib;

namespace FilrAPILib
{
    public static class FilrAPI
    {
        public static string GetCurrentUserMergedViewPath()
        {
            string path = Environment.GetEnvironmentVariable("FILR_MERGED_VIEW");
            return path == null ? null : "\\\\?\\" + path;
        }

        public static bool ConvertMergedViewPathtoBackendPath(string path, out string backendPath)
        {
            string relative = RelativePath(path);
            backendPath = relative == null ? null : Path.Combine(Environment.GetEnvironmentVariable("FILR_BACKEND"), relative.Replace('\\', '/'));
            return backendPath != null;
        }

        //0 when the states file does not list the item
        public static FilrSyncStatusOptions GetFileState(string path)
        {
            string relative = RelativePath(path);
            foreach (string line in File.ReadAllLines(Environment.GetEnvironmentVariable("FILR_STATES")))
            {
                int space = line.IndexOf(' ');
                if (space > 0 && line.Substring(space + 1) == relative)
                {
                    return (FilrSyncStatusOptions)Enum.Parse(typeof(FilrSyncStatusOptions), line.Substring(0, space));
                }
            }
            return 0;
        }

        public static FilrSyncStatusOptions GetDirectoryState(string path)
        {
            return GetFileState(path);
        }

        public static string GetFilrProductInstallPath()
        {
            return Environment.GetEnvironmentVariable("FILR_INSTALL");
        }

        //the path relative to the merged view, null when it is outside it
        static string RelativePath(string path)
        {
            string mergedViewPath = GetCurrentUserMergedViewPath() + "\\";
            return mergedViewPath.Length > 1 && path.StartsWith(mergedViewPath) ? path.Substring(mergedViewPath.Length) : null;
        }
    }
}
