using System;
using System.Text.Json.Serialization;

namespace BackupUSB;

public enum BackupMode
{
    Sync,
    Dated,
}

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
        Id = Guid.NewGuid().ToString();
        RelativePath = relativePath;
    }

    /// <summary>
    /// Not serialized, so the drive's file holds only the id and the path.
    /// </summary>
    [JsonIgnore]
    public string DisplayName => string.IsNullOrEmpty(RelativePath) ? "(cały nośnik)" : RelativePath;
}
