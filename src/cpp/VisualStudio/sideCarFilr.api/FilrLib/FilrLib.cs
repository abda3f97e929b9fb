/*
 * Holds the constants shared by the overlay code: the icon file name and the sync states.
 */
namespace FilrLib
{
    public static class FilrStrings
    {
        //in the Filr install folder
        public const string ConflictIconString = "ConflictOverlay.ico";
    }

    public enum FilrSyncStatusOptions
    {
        Conflicted = 1,
        LocalConflicted = 2
    }
}
