using System;
using System.Text.Json.Serialization;

namespace BackupUSB.Licensing;

/// <summary>The JSON payload embedded in a <see cref="LicenseToken"/>.</summary>
public sealed class LicensePayload
{
    /// <summary>Product code the license is for.</summary>
    [JsonPropertyName("p")]
    public string P { get; set; } = "";

    /// <summary><see cref="MachineId.ExpectedPassword"/> - what binds the license to this computer.</summary>
    [JsonPropertyName("k")]
    public string K { get; set; } = "";

    /// <summary>Licensee e-mail (may be empty).</summary>
    [JsonPropertyName("e")]
    public string E { get; set; } = "";

    /// <summary>Unix timestamp (seconds, UTC) when the token was made.</summary>
    [JsonPropertyName("iat")]
    public long Iat { get; set; }

    /// <summary>Unix timestamp (seconds, UTC) when the license stops working.</summary>
    [JsonPropertyName("exp")]
    public long Exp { get; set; }

    /// <summary>UTC time the token was issued.</summary>
    public DateTime Issued => DateTimeOffset.FromUnixTimeSeconds(Iat).UtcDateTime;

    /// <summary>UTC time the license stops working.</summary>
    public DateTime Expires => DateTimeOffset.FromUnixTimeSeconds(Exp).UtcDateTime;

    /// <summary>UTC time halfway through the license's life, when it should be renewed.</summary>
    public DateTime RenewAt => DateTimeOffset.FromUnixTimeSeconds(Iat + (Exp - Iat) / 2).UtcDateTime;
}
