using System.Text.Json.Serialization;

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
