/*
 * Supplies the shared fixtures: Sandbox fakes a drive by pointing BACKUPUSB_DRIVES at a temp
 * folder and refreshing AppState, Settings reads and writes the program's registry values, and
 * FakeServer answers HTTP through BACKUPUSB_SERVER. Each sets process-wide environment or registry
 * state that AppState, LicenseService and Updater read, and its Dispose or a test's cleanup sets
 * it back.
 */
using System.Net;
using Microsoft.Win32;
using Xunit;

// AppState, LicenseService and Updater are process-wide, as in the program: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackupUSB.Tests;

/// <summary>A temporary folder that stands in for a USB drive (BACKUPUSB_DRIVES) and a destination beside it.</summary>
public sealed class Sandbox : IDisposable
{
    /// <summary>
    /// A fresh GUID per instance keeps sandboxes from colliding on leftover folders.
    /// </summary>
    public string Root { get; } = Path.Combine(Path.GetTempPath(), "backupusb-test-" + Guid.NewGuid().ToString("N"));
    public string Drive => Path.Combine(Root, "STICK");
    public string Destination => Path.Combine(Root, "dest");

    public Sandbox(bool plugIn = true)
    {
        Directory.CreateDirectory(Root);
        if (plugIn) Directory.CreateDirectory(Drive);
        // The variable must be set before RefreshVolumes, which then finds the Drive folder; with
        // plugIn false that folder is not created.
        Environment.SetEnvironmentVariable("BACKUPUSB_DRIVES", Drive);
        AppState.Shared.RefreshVolumes();
    }

    public string Write(string relativePath, string text)
    {
        var path = Path.Combine(Drive, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>
    /// Single throws unless exactly one refreshed volume has the Drive path.
    /// </summary>
    public VolumeInfo Volume => AppState.Shared.Volumes.Single(v => v.Path == Drive);

    /// <summary>Configures the drive as ConfigForm's Save does.</summary>
    public VolumeInfo Configure(BackupMode mode = BackupMode.Sync, bool mirror = false, bool autoRun = false, params string[] sources)
    {
        var draft = AppState.Shared.MakeDraft(Volume);
        draft.DestinationPath = Destination;
        draft.Mode = mode;
        draft.DeleteRemovedFiles = mirror;
        draft.AutoRunOnMount = autoRun;
        // With sources: "" the params array holds one empty string, which becomes one SourceItem.
        draft.Sources = sources.Select(s => new SourceItem(s)).ToList();
        AppState.Shared.SaveConfig(draft, Volume.Id);
        return Volume;
    }

    public void Dispose()
    {
        // Pointing the variable at a folder that is never created and refreshing makes AppState
        // drop the volume before its files are deleted.
        Environment.SetEnvironmentVariable("BACKUPUSB_DRIVES", Path.Combine(Root, "unplugged"));
        AppState.Shared.RefreshVolumes();
        try { Directory.Delete(Root, recursive: true); } catch (IOException) { }
    }
}

public static class Settings
{
    /// <summary>Writes (or with null deletes) a value under HKCU\Software\BackupUSB, where the program keeps its state.</summary>
    public static void Set(string name, object? value)
    {
        using var key = Registry.CurrentUser.CreateSubKey(@"Software\BackupUSB")!;
        if (value is null) key.DeleteValue(name, throwOnMissingValue: false);
        else key.SetValue(name, value);
    }

    public static object? Get(string name)
    {
        using var key = Registry.CurrentUser.OpenSubKey(@"Software\BackupUSB");
        return key?.GetValue(name);
    }

    /// <summary>
    /// Uses the yyyy-MM-dd form in which trialStart is stored and compared.
    /// </summary>
    public static string DaysAgo(int days) => DateTime.Today.AddDays(-days).ToString("yyyy-MM-dd");
}

/// <summary>A server on 127.0.0.1 that answers every request with one status code and body, as BACKUPUSB_SERVER.</summary>
public sealed class FakeServer : IDisposable
{
    private readonly HttpListener _listener = new();
    public List<string> Requests { get; } = new();

    public FakeServer(int status, string body = "")
    {
        // The port is drawn from 20000 to 39999, since Next's upper bound is exclusive.
        var port = new Random().Next(20000, 40000);
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        _listener.Start();
        Environment.SetEnvironmentVariable("BACKUPUSB_SERVER", $"http://127.0.0.1:{port}");
        Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch { return; }
                // The loop runs on a pool thread while tests read Requests, hence the lock.
                lock (Requests) Requests.Add(context.Request.Url.AbsolutePath);
                var bytes = System.Text.Encoding.UTF8.GetBytes(body);
                // The status is set before the body is written, since writing sends the headers.
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        });
    }

    public void Dispose()
    {
        _listener.Close();
        Environment.SetEnvironmentVariable("BACKUPUSB_SERVER", "http://127.0.0.1:9");
    }
}
