/*
 * Runs AppState.Shared end to end against a Sandbox whose Drive folder appears as a volume named
 * STICK, with Destination as the backup target. The tests cover detection on refresh, saving,
 * reloading and removing the drive's config file, drafts kept apart from the state, copy and
 * unchanged counts with log and balloon order, a missing source, auto-run on plug-in, the path
 * helpers and the language switch. Each test restores any shared flag it changes, because the
 * state is one shared instance.
 */
using BackupUSB.Licensing;
using Xunit;

namespace BackupUSB.Tests;

/// <summary>What the tray menu and ConfigForm do with a drive, run through AppState.</summary>
public class AppStateTests
{
    /// <summary>
    /// xUnit creates a new instance for every test, so this resets the stored trial start before
    /// each one.
    /// </summary>
    public AppStateTests() => Settings.Set("trialStart", null);

    [Fact]
    public void DriveComesAndGoesWithItsFolder()
    {
        using var sandbox = new Sandbox();
        Assert.Equal("STICK", sandbox.Volume.Name);
        Assert.Equal(BackupStatusKind.Idle, sandbox.Volume.Status);
        Assert.Equal(Loc.T("status.unconfigured"), sandbox.Volume.StatusText);

        // Deleting the drive folder and refreshing must drop the volume; recreating it and
        // refreshing must bring back exactly one entry for that path.
        Directory.Delete(sandbox.Drive);
        AppState.Shared.RefreshVolumes();
        Assert.DoesNotContain(AppState.Shared.Volumes, v => v.Path == sandbox.Drive);

        Directory.CreateDirectory(sandbox.Drive);
        AppState.Shared.RefreshVolumes();
        Assert.Single(AppState.Shared.Volumes, v => v.Path == sandbox.Drive);
    }

    [Fact]
    public void SavedConfigIsReadBackAndRemoved()
    {
        using var sandbox = new Sandbox();
        // A draft for an unconfigured drive carries the defaults: "~" plus the platform separator
        // plus "BackupUSB", with auto-run on.
        var fresh = AppState.Shared.MakeDraft(sandbox.Volume);
        Assert.Equal("~" + Path.DirectorySeparatorChar + "BackupUSB", fresh.DestinationPath);
        Assert.True(fresh.AutoRunOnMount);

        sandbox.Configure(BackupMode.Dated, sources: "Docs");
        var file = Path.Combine(sandbox.Drive, ".backupusb.json");
        Assert.Contains("\"mode\": \"dated\"", File.ReadAllText(file));
        // Log[0] is the newest entry, so the save must be the last thing logged.
        Assert.Equal(Loc.T("log.configSaved"), AppState.Shared.Log[0].Message);

        // Replugging reads the file again, as a new start does.
        Directory.Move(sandbox.Drive, sandbox.Drive + "-out");
        // Moving the folder away and refreshing acts as an unplug; moving it back and refreshing
        // makes AppState read the config file from disk again.
        AppState.Shared.RefreshVolumes();
        Directory.Move(sandbox.Drive + "-out", sandbox.Drive);
        AppState.Shared.RefreshVolumes();
        var draft = AppState.Shared.MakeDraft(sandbox.Volume);
        Assert.Equal(BackupMode.Dated, draft.Mode);
        Assert.Equal("Docs", draft.Sources.Single().RelativePath);
        Assert.Equal(sandbox.Destination, draft.DestinationPath);

        AppState.Shared.RemoveConfig(sandbox.Volume.Id);
        Assert.False(File.Exists(file));
        Assert.False(sandbox.Volume.IsConfigured);
        Assert.Equal(Loc.T("log.configRemoved"), AppState.Shared.Log[0].Message);
    }

    [Fact]
    public void DraftEditsStayOutOfTheStateUntilSaved()
    {
        using var sandbox = new Sandbox();
        sandbox.Configure(sources: "Docs");
        var draft = AppState.Shared.MakeDraft(sandbox.Volume);
        // The draft holds its own Sources list: clearing it leaves the stored config's single
        // source until a save.
        draft.Sources.Clear();
        Assert.Single(sandbox.Volume.Config!.Sources);
    }

    [Fact]
    public async Task BackupCopiesThenCountsUnchangedAndLogsNewestFirst()
    {
        using var sandbox = new Sandbox();
        sandbox.Write("Docs/a.txt", "a");
        sandbox.Write("Docs/sub/b.txt", "b");
        sandbox.Write("other.txt", "not chosen");
        var volume = sandbox.Configure(sources: "Docs");
        var balloons = new List<string>();
        Action<string, string, bool> onBalloon = (_, text, _) => balloons.Add(text);
        AppState.Shared.Notified += onBalloon;
        try
        {
            // Only the chosen "Docs" folder is copied under Destination/STICK, subfolders
            // included; other.txt stays behind.
            await AppState.Shared.RunBackup(volume.Id);
            var target = Path.Combine(sandbox.Destination, "STICK");
            Assert.Equal("b", File.ReadAllText(Path.Combine(target, "Docs", "sub", "b.txt")));
            Assert.False(File.Exists(Path.Combine(target, "other.txt")));
            // The copy keeps the source's write time, which lets the next run count it unchanged.
            var kept = File.GetLastWriteTimeUtc(Path.Combine(target, "Docs", "a.txt")) - File.GetLastWriteTimeUtc(Path.Combine(sandbox.Drive, "Docs", "a.txt"));
            Assert.True(Math.Abs(kept.TotalSeconds) < 0.001);
            Assert.Equal(BackupStatusKind.Done, volume.Status);

            // "a" becomes "changed", so the size differs and a.txt is copied again, while b.txt
            // matches in size and time: the summary reads 1 copied, 1 unchanged, 0 deleted.
            sandbox.Write("Docs/a.txt", "changed");
            await AppState.Shared.RunBackup(volume.Id);
            Assert.Equal("changed", File.ReadAllText(Path.Combine(target, "Docs", "a.txt")));
            var summary = string.Join(", ", Loc.T("summary.files", 1), Loc.T("summary.unchanged", 1), Loc.T("summary.deleted", 0));
            Assert.Equal(LogEntry.EntryKind.Success, AppState.Shared.Log[0].Kind);
            Assert.Equal(Loc.T("log.done", summary), AppState.Shared.Log[0].Message);
            Assert.Equal(Loc.T("log.backupStarted", BackupMode.Sync.ShortLabel()), AppState.Shared.Log[1].Message);
            // Skip(2) passes over the first run's start and done balloons; the second run must add
            // exactly its start notice and then its done notice.
            Assert.Equal(new[] { Loc.T("notif.started", BackupMode.Sync.ShortLabel()), Loc.T("log.done", summary) }, balloons.Skip(2));

            AppState.Shared.Notify = false;
            await AppState.Shared.RunBackup(volume.Id);
            // With Notify off, the third run adds no balloon, so the count stays at the four from
            // the first two runs.
            Assert.Equal(4, balloons.Count);
        }
        finally
        {
            AppState.Shared.Notified -= onBalloon;
            // Restored in finally, so a failed assertion can't leave the handler or the flag
            // changed for later tests.
            AppState.Shared.Notify = true;
        }
    }

    [Fact]
    public async Task MissingSourceEndsAsFailureWithDetails()
    {
        using var sandbox = new Sandbox();
        sandbox.Write("Docs/a.txt", "a");
        // "Gone" is absent on the drive: Run records one source-missing issue for it, still copies
        // Docs, and the run is logged as Failure with that issue as its only detail.
        var volume = sandbox.Configure(sources: new[] { "Docs", "Gone" });
        await AppState.Shared.RunBackup(volume.Id);

        var entry = AppState.Shared.Log[0];
        Assert.Equal(LogEntry.EntryKind.Failure, entry.Kind);
        var issue = Assert.Single(entry.Details);
        Assert.Equal(Path.Combine(sandbox.Drive, "Gone"), issue.Path);
        Assert.Equal(Loc.T("eng.srcMissing.reason"), issue.Reason);
        Assert.Equal(BackupStatusKind.Failed, volume.Status);
        Assert.True(File.Exists(Path.Combine(sandbox.Destination, "STICK", "Docs", "a.txt")));
    }

    [Fact]
    public async Task PluggingInStartsTheBackupOnlyWhenBothSwitchesAreOn()
    {
        using var sandbox = new Sandbox();
        sandbox.Write("a.txt", "a");
        var copy = Path.Combine(sandbox.Destination, "STICK", "a.txt");

        void Replug()
        {
            Directory.Move(sandbox.Drive, sandbox.Drive + "-out");
            AppState.Shared.RefreshVolumes();
            Directory.Move(sandbox.Drive + "-out", sandbox.Drive);
            AppState.Shared.RefreshVolumes();
        }

        // With the per-drive auto-run off, a replug leaves the status at Configured and starts
        // nothing.
        sandbox.Configure(autoRun: false, sources: "");
        Replug();
        Assert.Equal(BackupStatusKind.Configured, sandbox.Volume.Status);

        sandbox.Configure(autoRun: true, sources: "");
        // Turning the global switch off stores 0 under "autoBackup"; with only the per-drive
        // switch on, a replug still starts nothing.
        AppState.Shared.AutoBackup = false;
        try
        {
            Assert.Equal(0, Settings.Get("autoBackup"));
            Replug();
            Assert.Equal(BackupStatusKind.Configured, sandbox.Volume.Status);
        }
        finally { AppState.Shared.AutoBackup = true; }
        Assert.False(File.Exists(copy));

        Replug();
        // The auto-started backup runs asynchronously, so the test polls up to 50 × 100 ms, five
        // seconds, for Done.
        for (var i = 0; i < 50 && sandbox.Volume.Status != BackupStatusKind.Done; i++) await Task.Delay(100);
        Assert.True(File.Exists(copy));
    }

    [Fact]
    public void FilesOutsideTheDriveAreRefused()
    {
        using var sandbox = new Sandbox();
        // A file below the drive gives its relative path, and the drive with a trailing separator
        // gives "". A sibling "STICK2" gives null, because the compared prefix ends with a
        // separator and "STICK" alone doesn't match it.
        Assert.Equal(Path.Combine("Docs", "a.txt"), PathUtil.RelativePath(Path.Combine(sandbox.Drive, "Docs", "a.txt"), sandbox.Drive));
        Assert.Equal("", PathUtil.RelativePath(sandbox.Drive + Path.DirectorySeparatorChar, sandbox.Drive));
        Assert.Null(PathUtil.RelativePath(Path.Combine(sandbox.Root, "STICK2", "a.txt"), sandbox.Drive));
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        // Abbreviating a profile path and expanding it again must return the same path.
        Assert.Equal(Path.Combine(home, "Backups"), PathUtil.ExpandTilde(PathUtil.AbbreviateTilde(Path.Combine(home, "Backups"))));
        Assert.StartsWith("~", PathUtil.AbbreviateTilde(Path.Combine(home, "Backups")));
    }

    [Fact]
    public void LanguageSwitchChangesTheStatusText()
    {
        using var sandbox = new Sandbox();
        try
        {
            // StatusText follows the current language at once, and setting the language stores its
            // code under "lang"; finally returns to Polish for the other tests.
            Loc.Set(AppLang.En);
            Assert.Equal("not configured", sandbox.Volume.StatusText);
            Loc.Set(AppLang.Pl);
            Assert.Equal("nieskonfigurowany", sandbox.Volume.StatusText);
            Assert.Equal("pl", Settings.Get("lang"));
        }
        finally { Loc.Set(AppLang.Pl); }
    }
}
