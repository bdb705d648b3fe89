/*
 * Drives BackupEngine through AppState.Shared.RunBackup on a Sandbox drive, then reads the copied
 * tree and the volume's LastResult counts to check mirror deletion, dated folders and the skipped
 * drive config. The Classify cases call the static method directly and compare its Reason,
 * Suggestion and SystemMessage with the Loc text for each expected key.
 */
using Xunit;

namespace BackupUSB.Tests;

/// <summary>The engine's rules, run as RunBackup runs them.</summary>
public class BackupEngineTests
{
    [Fact]
    public async Task MirrorDeletesWhatTheDriveLostAndSkipsTheDriveConfig()
    {
        using var sandbox = new Sandbox();
        sandbox.Write("keep.txt", "k");
        var dropped = sandbox.Write("drop.txt", "d");
        sandbox.Write("Old/x.txt", "x");
        sandbox.Write("Old/Deep/y.txt", "y");
        // The single empty source backs up the whole drive, so files land directly under
        // Destination/STICK.
        var volume = sandbox.Configure(mirror: true, sources: "");
        await AppState.Shared.RunBackup(volume.Id);
        var target = Path.Combine(sandbox.Destination, "STICK");
        Assert.False(File.Exists(Path.Combine(target, ".backupusb.json")));

        File.Delete(dropped);
        Directory.Delete(Path.Combine(sandbox.Drive, "Old"), recursive: true);
        await AppState.Shared.RunBackup(volume.Id);
        // After drop.txt and the Old tree vanish, Deleted is 3 and keep.txt is the one unchanged
        // file; the entry list holding only keep.txt shows that emptied folders are removed too.
        Assert.Equal(3, volume.LastResult!.Deleted);
        Assert.Equal(1, volume.LastResult.Unchanged);
        Assert.Equal(new[] { Path.Combine(target, "keep.txt") }, Directory.GetFileSystemEntries(target));
    }

    [Fact]
    public async Task DatedModeFillsTodaysFolderAndNeverDeletes()
    {
        using var sandbox = new Sandbox();
        var file = sandbox.Write("Docs/a.txt", "a");
        var volume = sandbox.Configure(BackupMode.Dated, mirror: true, sources: "Docs");
        await AppState.Shared.RunBackup(volume.Id);
        File.Delete(file);
        sandbox.Write("Docs/b.txt", "b");
        await AppState.Shared.RunBackup(volume.Id);

        // Dated mode writes into a folder named for today's date under the drive's name, so both
        // runs share it, and a.txt survives even with mirroring on.
        var today = Path.Combine(sandbox.Destination, "STICK", DateTime.Today.ToString("yyyy-MM-dd"), "Docs");
        Assert.True(File.Exists(Path.Combine(today, "a.txt")));
        Assert.True(File.Exists(Path.Combine(today, "b.txt")));
        Assert.Equal(0, volume.LastResult!.Deleted);
    }

    [Theory]
    [InlineData(0x80070070, "eng.diskFull")]
    [InlineData(0x80070020, "eng.inUse")]
    [InlineData(0x80070013, "eng.readOnly")]
    [InlineData(0x80070017, "eng.io")]
    public void IoErrorsAreToldApartByTheirWin32Code(uint hresult, string key)
    {
        // The unchecked cast turns each HRESULT, which is above int.MaxValue as a uint, into the
        // negative int that IOException stores.
        var issue = BackupEngine.Classify("f", new IOException("system says", unchecked((int)hresult)));
        Assert.Equal(Loc.T(key + ".reason"), issue.Reason);
        Assert.Equal(Loc.T(key + ".suggestion"), issue.Suggestion);
        Assert.Equal("system says", issue.SystemMessage);
    }

    [Fact]
    public void OtherErrorsHaveTheirOwnReasons()
    {
        Assert.Equal(Loc.T("eng.noPerm.reason"), BackupEngine.Classify("f", new UnauthorizedAccessException()).Reason);
        Assert.Equal(Loc.T("eng.pathTooLong.reason"), BackupEngine.Classify("f", new PathTooLongException()).Reason);
        Assert.Equal(Loc.T("eng.gone.reason"), BackupEngine.Classify("f", new FileNotFoundException()).Reason);
        Assert.Equal(Loc.T("eng.copyFailed"), BackupEngine.Classify("f", new InvalidOperationException()).Reason);
    }
}
