using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using BackupUSB.Licensing;
using Microsoft.Win32;

namespace BackupUSB;

/// <summary>Tryb kopii na USB.</summary>
[JsonConverter(typeof(BackupModeConverter))]
public enum BackupMode
{
    /// <summary>
    /// Written to JSON through BackupModeConverter, so renaming members affects the stored form
    /// only as that converter decides.
    /// </summary>
    Sync,
    Dated,
}

/// <summary>Język interfejsu.</summary>
public enum AppLang
{
    /// <summary>
    /// Pl is the default value of the enum and the fallback for any non-English selection.
    /// </summary>
    Pl,
    En,
}

/// <summary>Stan kopii pokazywany w interfejsie.</summary>
public enum BackupStatusKind
{
    Idle,
    Configured,
    Running,
    Done,
    Failed,
}

/// <summary>
/// Stan aplikacji: podłączone nośniki, ich konfiguracje, dziennik i ustawienia. <see cref="Changed"/> może
/// przyjść spoza wątku UI — okna same przechodzą na swój wątek.
/// </summary>
public sealed class AppState
{
    public static AppState Shared { get; } = new();

    /// <summary>Raised after every change of the state.</summary>
    public event Action? Changed;

    /// <summary>Balloon text for the tray (title, text, with errors), raised only while <see cref="Notify"/> is on.</summary>
    public event Action<string, string, bool>? Notified;

    /// <summary>Same key as Loc's "lang".</summary>
    private const string RegKey = @"Software\BackupUSB";

    private readonly object _lock = new();
    private List<VolumeInfo> _volumes = new();
    private readonly List<LogEntry> _log = new();
    private string? _lastError;

    /// <summary>The connected USB drives; replaced as a whole on every change, so readers may enumerate it freely.</summary>
    public IReadOnlyList<VolumeInfo> Volumes => _volumes;

    /// <summary>Newest first.</summary>
    public IReadOnlyList<LogEntry> Log
    {
        get { lock (_lock) return _log.ToList(); }
    }

    public string? LastError
    {
        get => _lastError;
        set { _lastError = value; Changed?.Invoke(); }
    }

    public bool LaunchAtLogin => LoginItem.IsEnabled;

    public void SetLaunchAtLogin(bool enabled)
    {
        try { LoginItem.SetEnabled(enabled); }
        catch (Exception ex) { _lastError = Loc.T("err.launchAtLogin", ex.Message); }
        Changed?.Invoke();
    }

    public bool AutoBackup
    {
        get => ReadFlag("autoBackup");
        set => WriteFlag("autoBackup", value);
    }

    public bool Notify
    {
        get => ReadFlag("notify");
        set => WriteFlag("notify", value);
    }

    // MARK: ------------- Drives

    /// <summary>
    /// Root paths of the connected removable drives. The variable BACKUPUSB_DRIVES (folders separated by
    /// Path.PathSeparator) stands in for USB drives on machines without one: each folder counts as plugged in
    /// while it exists.
    /// </summary>
    private static IEnumerable<(string Path, string Label)> ConnectedDrives()
    {
        var standIn = Environment.GetEnvironmentVariable("BACKUPUSB_DRIVES");
        if (!string.IsNullOrEmpty(standIn))
            return standIn!.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries)
                .Where(Directory.Exists)
                .Select(p => (Path.GetFullPath(p), Path.GetFileName(Path.GetFullPath(p).TrimEnd(Path.DirectorySeparatorChar))));
        return DriveInfo.GetDrives()
            .Where(d => d.DriveType == DriveType.Removable && d.IsReady)
            .Select(d => (d.RootDirectory.FullName, d.VolumeLabel));
    }

    /// <summary>
    /// The poll: adds the drives that appeared, drops those that are gone. A drive that appears with a config
    /// that runs on mount starts its backup while <see cref="AutoBackup"/> is on.
    /// </summary>
    public void RefreshVolumes()
    {
        var appeared = new List<VolumeInfo>();
        lock (_lock)
        {
            var found = ConnectedDrives().ToList();
            var kept = _volumes.Where(v => found.Any(f => f.Path == v.Id)).ToList();
            foreach (var (path, label) in found.Where(f => kept.All(v => v.Id != f.Path)))
            {
                var volume = new VolumeInfo(path, string.IsNullOrEmpty(label) ? Loc.T("vol.unnamed", path) : label, CapacityText(path));
                volume.Config = ReadConfig(path);
                volume.Status = volume.IsConfigured ? BackupStatusKind.Configured : BackupStatusKind.Idle;
                appeared.Add(volume);
            }
            if (appeared.Count == 0 && kept.Count == _volumes.Count) return;
            _volumes = kept.Concat(appeared).ToList();
        }
        Changed?.Invoke();
        if (!AutoBackup) return;
        foreach (var volume in appeared.Where(v => v.Config?.AutoRunOnMount == true))
            RunBackup(volume.Id, automatic: true);
    }

    private static string CapacityText(string path)
    {
        try
        {
            var drive = new DriveInfo(Path.GetPathRoot(path)!);
            return Loc.T("vol.capacity", FormatSize(drive.AvailableFreeSpace), FormatSize(drive.TotalSize));
        }
        catch { return ""; }
    }

    private static string FormatSize(long bytes) =>
        bytes >= 1L << 30 ? $"{bytes / (double)(1L << 30):0.#} GB" : $"{bytes / (double)(1L << 20):0.#} MB";

    private static DriveConfig? ReadConfig(string root)
    {
        try { return JsonSerializer.Deserialize<DriveConfig>(File.ReadAllText(Path.Combine(root, DriveConfig.FileName))); }
        catch { return null; }
    }

    // MARK: ------------- Configuration

    /// <summary>A copy of the drive's config to edit, or the defaults for a new drive.</summary>
    public DriveConfig MakeDraft(VolumeInfo volume) =>
        volume.Config is { } config
            ? JsonSerializer.Deserialize<DriveConfig>(JsonSerializer.Serialize(config))!
            : new DriveConfig
            {
                Mode = BackupMode.Sync,
                DestinationPath = "~" + Path.DirectorySeparatorChar + "BackupUSB",
                AutoRunOnMount = true,
                DeleteRemovedFiles = false,
            };

    public void SaveConfig(DriveConfig draft, string volumeId)
    {
        var volume = Find(volumeId);
        if (volume is null) return;
        try
        {
            var file = Path.Combine(volume.Path, DriveConfig.FileName);
            // Windows refuses to overwrite a hidden file, so the attribute goes off for the write.
            if (File.Exists(file)) File.SetAttributes(file, FileAttributes.Normal);
            File.WriteAllText(file, JsonSerializer.Serialize(draft, new JsonSerializerOptions { WriteIndented = true }));
            File.SetAttributes(file, FileAttributes.Hidden);
            // A copy, so edits that the form makes after saving stay out of the state until saved.
            volume.Config = JsonSerializer.Deserialize<DriveConfig>(JsonSerializer.Serialize(draft));
            if (volume.Status != BackupStatusKind.Running) volume.Status = BackupStatusKind.Configured;
            AddLog(LogEntry.EntryKind.Info, Loc.T("log.configSaved"), volume.Name);
        }
        catch (Exception ex)
        {
            _lastError = Loc.T("log.configSaveError", ex.Message);
            AddLog(LogEntry.EntryKind.Failure, _lastError, volume.Name);
        }
    }

    public void RemoveConfig(string volumeId)
    {
        var volume = Find(volumeId);
        if (volume is null) return;
        try
        {
            File.Delete(Path.Combine(volume.Path, DriveConfig.FileName));
            volume.Config = null;
            if (volume.Status != BackupStatusKind.Running) volume.Status = BackupStatusKind.Idle;
            AddLog(LogEntry.EntryKind.Info, Loc.T("log.configRemoved"), volume.Name);
        }
        catch (Exception ex)
        {
            _lastError = ex.Message;
            AddLog(LogEntry.EntryKind.Failure, ex.Message, volume.Name);
        }
    }

    // MARK: ------------- Backup

    /// <summary>
    /// Starts the drive's backup off the UI thread; the task ends with the run. Ignored while that drive's
    /// backup runs. A locked licence stops every run; an expired trial only the automatic ones.
    /// </summary>
    public Task RunBackup(string volumeId, bool automatic = false)
    {
        var volume = Find(volumeId);
        var config = volume?.Config;
        if (volume is null || config is null || volume.Status == BackupStatusKind.Running) return Task.CompletedTask;
        var licence = LicenseService.Info.Status.Kind;
        // While the start's check runs, the stored state decides.
        if (licence == LicenseStatusKind.Checking) licence = LicenseService.Evaluate().Kind;
        if (licence == LicenseStatusKind.Locked || (automatic && licence == LicenseStatusKind.GraceExpired))
        {
            var message = Loc.T(licence == LicenseStatusKind.Locked ? "lic.blocked.locked" : "lic.blocked.auto");
            if (licence == LicenseStatusKind.Locked) _lastError = message;
            AddLog(LogEntry.EntryKind.Failure, message, volume.Name);
            return Task.CompletedTask;
        }
        lock (_lock)
        {
            if (volume.Status == BackupStatusKind.Running) return Task.CompletedTask;
            volume.Status = BackupStatusKind.Running;
        }
        var mode = config.Mode.ShortLabel();
        AddLog(LogEntry.EntryKind.Info, Loc.T("log.backupStarted", mode), volume.Name);
        Balloon(volume.Name, Loc.T("notif.started", mode), false);
        return Task.Run(() =>
        {
            var result = BackupEngine.Run(volume, config);
            volume.LastResult = result;
            volume.Status = result.Issues.Count == 0 ? BackupStatusKind.Done : BackupStatusKind.Failed;
            if (result.Issues.Count == 0)
            {
                AddLog(LogEntry.EntryKind.Success, Loc.T("log.done", result.Summary), volume.Name);
                Balloon(volume.Name, Loc.T("log.done", result.Summary), false);
            }
            else
            {
                AddLog(LogEntry.EntryKind.Failure, Loc.T("log.doneErrors", result.Summary, result.Issues.Count), volume.Name, result.Issues);
                Balloon(Loc.T("notif.titleErrors", volume.Name), Loc.T("notif.bodyErrors", result.Summary, result.Issues.Count), true);
            }
        });
    }

    // MARK: ------------- Helpers

    private VolumeInfo? Find(string volumeId) => _volumes.FirstOrDefault(v => v.Id == volumeId);

    private void AddLog(LogEntry.EntryKind kind, string message, string volume, List<BackupIssue>? details = null)
    {
        lock (_lock) _log.Insert(0, new LogEntry { Kind = kind, Message = message, Volume = volume, Details = details ?? new() });
        Changed?.Invoke();
    }

    private void Balloon(string title, string text, bool errors)
    {
        if (Notify) Notified?.Invoke(title, text, errors);
    }

    /// <summary>Settings default to on; a registry error reads as on and a failed write is dropped.</summary>
    private static bool ReadFlag(string name)
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(RegKey);
            return key?.GetValue(name) is not int value || value != 0;
        }
        catch { return true; }
    }

    private void WriteFlag(string name, bool value)
    {
        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(RegKey);
            key?.SetValue(name, value ? 1 : 0, RegistryValueKind.DWord);
        }
        catch { }
        Changed?.Invoke();
    }
}
