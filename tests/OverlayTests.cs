/*
 * Tests the overlay handler against settings held in environment variables. The constructor builds
 * a backend folder and a states file under the temp path and points the FILR_ variables at them,
 * with C:\F as the merged view. The tests check registration, then the overlay info and priority,
 * then IsMemberOf, which returns 0 for an item that gets the overlay and 1 otherwise.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using ShellExtension;
using Xunit;
using static System.Environment;

//one class, so that no two tests run at once: the FILR_ settings are process-wide
public class OverlayTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a fresh handler and freshly
    /// reset variables.
    /// </summary>
    readonly IShellIconOverlayHandler handler = new FilrConflictOverlayExt();

    public OverlayTests()
    {
        string backend = Path.GetTempPath() + "filr-tests";
        Directory.CreateDirectory(backend + "/d");
        File.WriteAllText(backend + "/d/a", "");
        File.WriteAllText(backend + "/d/b", "");
        File.WriteAllText(backend + "/d/A~1", "");
        // Each line holds a state name, a space, and a path relative to the merged view. The
        // "d\gone" line names an item with no backend file.
        File.WriteAllText(backend + "/states", "Conflicted d\\a\nLocalConflicted d\nConflicted d\\A~1\nConflicted d\\gone");
        SetEnvironmentVariable("FILR_MERGED_VIEW", "C:\\F");
        SetEnvironmentVariable("FILR_BACKEND", backend);
        SetEnvironmentVariable("FILR_STATES", backend + "/states");
        SetEnvironmentVariable("FILR_INSTALL", "/opt/Filr");
    }

    [Fact]
    public void RegisterWritesTheKeyAndUnregisterRemovesIt()
    {
        const string key = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ShellIconOverlayIdentifiers\\ 3FilrConflictOverlayExt";
        FilrConflictOverlayExt.Register(typeof(FilrConflictOverlayExt));
        Assert.Equal("{052AFD79-F0D7-4B26-99C2-14D2AAA37503}", Registry.GetValue(key, "", null));
        FilrConflictOverlayExt.Unregister(typeof(FilrConflictOverlayExt));
        Assert.Null(Registry.GetValue(key, "", null));
    }

    [Fact]
    public void OverlayInfoGivesTheIconFileAndPriorityZero()
    {
        IntPtr buffer = Marshal.AllocHGlobal(520);
        int iconIndex, priority;
        uint flags;
        handler.GetOverlayInfo(buffer, 520, out iconIndex, out flags);
        handler.GetPriority(out priority);
        // The expected icon path is FILR_INSTALL joined with ConflictOverlay.ico. Flags 1 is
        // ISIOI_ICONFILE, meaning only the file is given and not the index.
        Assert.Equal("/opt/Filr/ConflictOverlay.ico 0 1 0", Marshal.PtrToStringUni(buffer) + " " + iconIndex + " " + flags + " " + priority);

        //a buffer too small is left alone
        Marshal.WriteInt16(buffer, 0);
        // A size of 20 is below the 29 characters of "/opt/Filr/ConflictOverlay.ico", so the
        // handler must leave the buffer empty.
        handler.GetOverlayInfo(buffer, 20, out iconIndex, out flags);
        Assert.Equal("", Marshal.PtrToStringUni(buffer));
    }

    /// <summary>
    /// The folder d gets the overlay from its LocalConflicted line. The b row exists but is not
    /// listed. The gone row is listed Conflicted yet expects no overlay. Paths under C:\G lie
    /// outside the merged view. Items are expected to match both with and without the \\?\ prefix.
    /// </summary>
    [Theory]
    [InlineData("C:\\F\\d\\a", 0x80u, 0)]
    [InlineData("C:\\F\\d", 0x10u, 0)]
    [InlineData("\\\\?\\C:\\F\\d\\A~1", 0x80u, 0)]
    [InlineData("\\\\?\\C:\\F\\d\\a", 0x80u, 0)]
    [InlineData("C:\\F\\d\\b", 0x80u, 1)]
    [InlineData("C:\\F\\d\\gone", 0x80u, 1)]
    [InlineData("C:\\G\\d\\a", 0x80u, 1)]
    public void IsMemberOfGivesTheOverlayToConflictedItemsOnly(string path, uint attributes, int expected)
    {
        Assert.Equal(expected, handler.IsMemberOf(path, attributes));
    }

    [Fact]
    public void IsMemberOfGivesNoOverlayWithoutMergedView()
    {
        // With the merged view unset, the stub's prefix is just "\", so no path counts as inside
        // the merged view.
        SetEnvironmentVariable("FILR_MERGED_VIEW", null);
        Assert.Equal(1, handler.IsMemberOf("C:\\F\\d\\a", 0x80));
    }
}
