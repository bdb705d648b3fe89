using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace BackupUSB;

/// <summary>Serializuje BackupMode jako "sync" / "dated".</summary>
public sealed class BackupModeConverter : JsonConverter<BackupMode>
{
    /// <summary>
    /// Any value other than "dated", including null, reads as Sync, so an unknown or missing mode
    /// in a drive's file never fails deserialization.
    /// </summary>
    public override BackupMode Read(ref System.Text.Json.Utf8JsonReader reader, Type typeToConvert, System.Text.Json.JsonSerializerOptions options) =>
        reader.GetString()?.ToLowerInvariant() == "dated" ? BackupMode.Dated : BackupMode.Sync;

    /// <summary>
    /// Writes the lowercase names that Read accepts, keeping the stored file independent of the
    /// enum member names.
    /// </summary>
    public override void Write(System.Text.Json.Utf8JsonWriter writer, BackupMode value, System.Text.Json.JsonSerializerOptions options) =>
        writer.WriteStringValue(value == BackupMode.Dated ? "dated" : "sync");
}

public static class BackupModeExtensions
{
    /// <summary>
    /// The fallback arm covers undefined enum values cast from integers.
    /// </summary>
    public static string Label(this BackupMode mode) => mode switch
    {
        BackupMode.Sync => Loc.T("mode.sync.label"),
        BackupMode.Dated => Loc.T("mode.dated.label"),
        _ => mode.ToString(),
    };

    public static string ShortLabel(this BackupMode mode) => mode switch
    {
        BackupMode.Sync => Loc.T("mode.sync.short"),
        BackupMode.Dated => Loc.T("mode.dated.short"),
        _ => mode.ToString(),
    };
}

/// <summary>Pojedynczy wskazany element do skopiowania z nośnika; ścieżka względem katalogu głównego.</summary>
public sealed class SourceItem
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = Guid.NewGuid().ToString();

    [JsonPropertyName("relativePath")]
    public string RelativePath { get; set; } = "";

    public SourceItem() { }

    public SourceItem(string relativePath)
    {
        RelativePath = relativePath;
    }

    /// <summary>
    /// Not serialized, so the drive's file holds only the id and the path.
    /// </summary>
    [JsonIgnore]
    public string DisplayName => string.IsNullOrEmpty(RelativePath) ? "(cały nośnik)" : RelativePath;
}

/// <summary>Konfiguracja nośnika: plik <c>.backupusb.json</c> (ukryty) w jego głównym katalogu.</summary>
public sealed class DriveConfig
{
    public const string FileName = ".backupusb.json";

    [JsonPropertyName("sources")]
    public List<SourceItem> Sources { get; set; } = new();

    /// <summary>May start with ~ for the user's profile folder.</summary>
    [JsonPropertyName("destinationPath")]
    public string DestinationPath { get; set; } = "";

    /// <summary>Stored as "sync" / "dated" through BackupModeConverter.</summary>
    [JsonPropertyName("mode")]
    public BackupMode Mode { get; set; }

    [JsonPropertyName("autoRunOnMount")]
    public bool AutoRunOnMount { get; set; }

    [JsonPropertyName("deleteRemovedFiles")]
    public bool DeleteRemovedFiles { get; set; }
}

/// <summary>Podłączony nośnik USB, tak jak go pokazuje menu zasobnika.</summary>
public sealed class VolumeInfo
{
    public VolumeInfo(string path, string name, string capacityText)
    {
        Path = path;
        Name = name;
        CapacityText = capacityText;
    }

    /// <summary>The root path: stable while the drive stays connected.</summary>
    public string Id => Path;
    public string Path { get; }
    public string Name { get; }
    /// <summary>"" when the drive's size is unknown.</summary>
    public string CapacityText { get; }
    /// <summary>The drive's readable config, or null.</summary>
    public DriveConfig? Config { get; set; }
    public bool IsConfigured => Config != null;
    public BackupStatusKind Status { get; set; }
    /// <summary>The outcome of the last run, for the Done / Failed status text.</summary>
    public BackupResult? LastResult { get; set; }

    public string StatusText => Status switch
    {
        BackupStatusKind.Running => Loc.T("status.running", Config?.Mode.ShortLabel() ?? ""),
        BackupStatusKind.Done => Loc.T("status.done", LastResult?.Summary ?? ""),
        BackupStatusKind.Failed => Loc.T("status.failed", Loc.T("status.failedCount", LastResult?.Issues.Count ?? 0)),
        BackupStatusKind.Configured => Loc.T("status.ready", Config?.Mode.ShortLabel() ?? ""),
        _ => Loc.T("status.unconfigured"),
    };
}

/// <summary>Jeden problem kopii: którego pliku dotyczy, dlaczego i co zrobić.</summary>
public sealed class BackupIssue
{
    public string Path { get; set; } = "";
    public string Reason { get; set; } = "";
    public string SystemMessage { get; set; } = "";
    public string Suggestion { get; set; } = "";
}

/// <summary>Wpis dziennika kopii.</summary>
public sealed class LogEntry
{
    public enum EntryKind { Info, Success, Failure }

    public EntryKind Kind { get; set; }
    public string Message { get; set; } = "";
    /// <summary>The drive's name.</summary>
    public string Volume { get; set; } = "";
    public DateTime Date { get; set; } = DateTime.Now;
    public List<BackupIssue> Details { get; set; } = new();
}
