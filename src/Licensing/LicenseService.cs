using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace BackupUSB.Licensing;

/// <summary>A licence state and, for Trial, GraceExpired and FullOffline, the days it has left.</summary>
public sealed class LicenseStatus
{
    public LicenseStatus(LicenseStatusKind kind, int daysRemaining = 0)
    {
        Kind = kind;
        DaysRemaining = daysRemaining;
    }

    public LicenseStatusKind Kind { get; }
    public int DaysRemaining { get; }
}

/// <summary>What the licence window and Settings show.</summary>
public sealed class LicenseInfo
{
    public LicenseInfo(LicenseStatus status, string account)
    {
        Status = status;
        Account = account;
    }

    public LicenseStatus Status { get; }
    /// <summary>The e-mail of the counted token, "" without one.</summary>
    public string Account { get; }
}

/// <summary>
/// Licencja: okres próbny liczony od pierwszego uruchomienia (30 dni, potem 7 dni bez auto-backupu, potem
/// blokada) albo token sprzedawcy przypisany do tego produktu i tej maszyny. Aktywacja i odnowienie przez
/// serwer sprzedawcy (adres z BACKUPUSB_SERVER).
/// </summary>
public static class LicenseService
{
    public const int TrialDays = 30;
    public const int GraceDays = 7;

    private const string RegKey = @"Software\BackupUSB";
    private const string TrialStartValue = "trialStart";
    private const string TokenValue = "licenseToken";

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };

    public static LicenseInfo Info { get; private set; } = new(new LicenseStatus(LicenseStatusKind.Checking), "");

    public static event Action? Changed;

    /// <summary>The vendor's server, or the one that BACKUPUSB_SERVER names.</summary>
    public static string ServerUrl =>
        (Environment.GetEnvironmentVariable("BACKUPUSB_SERVER") is { Length: > 0 } url ? url : "https://www.vendor.example").TrimEnd('/');

    /// <summary>The check at start: Checking while it runs; a token past its renewal date is renewed first.</summary>
    public static Task Check()
    {
        SetInfo(new LicenseInfo(new LicenseStatus(LicenseStatusKind.Checking), Info.Account));
        return Task.Run(async () =>
        {
            if (CountedPayload() is { } payload && DateTime.UtcNow >= payload.RenewAt)
                await Send("renew", new Dictionary<string, string> { ["token"] = ReadValue(TokenValue) ?? "" });
            Refresh();
        });
    }

    /// <summary>The state from the stored token and trial start, without the server.</summary>
    public static LicenseStatus Evaluate()
    {
        var now = DateTime.UtcNow;
        var payload = CountedPayload();
        if (payload != null && now < payload.RenewAt) return new LicenseStatus(LicenseStatusKind.Full);
        if (payload != null && now < payload.Expires)
            return new LicenseStatus(LicenseStatusKind.FullOffline, (int)Math.Ceiling((payload.Expires - now).TotalDays));

        var days = Math.Max(0, (DateTime.Today - TrialStart()).Days);
        if (days < TrialDays) return new LicenseStatus(LicenseStatusKind.Trial, TrialDays - days);
        if (days < TrialDays + GraceDays) return new LicenseStatus(LicenseStatusKind.GraceExpired, TrialDays + GraceDays - days);
        return new LicenseStatus(LicenseStatusKind.Locked);
    }

    /// <summary>Activation, or with <paramref name="moveHere"/> the move of the licence to this machine; the answer as the window shows it.</summary>
    public static Task<string> Activate(string email, string password, bool moveHere) =>
        Send(moveHere ? "swap" : "activate", new Dictionary<string, string>
        {
            ["email"] = email,
            ["password"] = password,
            ["product"] = MachineId.ProductName,
            ["key"] = MachineId.ExpectedPassword,
        });

    /// <summary>Deletes the stored token on this computer; the trial keeps its start date.</summary>
    public static void Release()
    {
        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(RegKey);
            key?.DeleteValue(TokenValue, throwOnMissingValue: false);
        }
        catch { }
        Refresh();
    }

    /// <summary>Posts to the server; a token that it answers with is stored only when it counts here.</summary>
    private static async Task<string> Send(string action, Dictionary<string, string> body)
    {
        int code;
        string answer;
        try
        {
            using var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
            using var response = await Http.PostAsync($"{ServerUrl}/backupusb/{action}", content);
            code = (int)response.StatusCode;
            answer = await response.Content.ReadAsStringAsync();
        }
        catch
        {
            return Loc.T("lic.errOffline");
        }
        if (code == 200 && TokenIn(answer) is { } token && Counts(LicenseToken.Verify(token)))
        {
            WriteValue(TokenValue, token);
            Refresh();
            return Loc.T("lic.ok");
        }
        return code switch
        {
            401 => Loc.T("lic.errCreds"),
            409 => Loc.T("lic.errBound"),
            403 or 404 => Loc.T("lic.errNotBuy"),
            429 => Loc.T("lic.errTooMany"),
            _ => Loc.T("lic.errServer", code),
        };
    }

    private static string? TokenIn(string json)
    {
        try { return JsonDocument.Parse(json).RootElement.GetProperty("token").GetString(); }
        catch { return null; }
    }

    /// <summary>A token counts when the seller signed it for this product and this machine.</summary>
    private static bool Counts(LicensePayload? payload) =>
        payload != null && payload.P == MachineId.ProductName && payload.K == MachineId.ExpectedPassword;

    private static LicensePayload? CountedPayload()
    {
        var payload = LicenseToken.Verify(ReadValue(TokenValue));
        return Counts(payload) ? payload : null;
    }

    private static void Refresh() => SetInfo(new LicenseInfo(Evaluate(), CountedPayload()?.E ?? ""));

    private static void SetInfo(LicenseInfo info)
    {
        Info = info;
        Changed?.Invoke();
    }

    /// <summary>The first start's date, written on that start. A value that does not read as a date ends the trial.</summary>
    private static DateTime TrialStart()
    {
        var stored = ReadValue(TrialStartValue);
        if (stored is null)
        {
            WriteValue(TrialStartValue, DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            return DateTime.Today;
        }
        return DateTime.TryParseExact(stored, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : DateTime.MinValue;
    }

    private static string? ReadValue(string name)
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(RegKey);
            return key?.GetValue(name) as string;
        }
        catch { return null; }
    }

    private static void WriteValue(string name, string value)
    {
        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(RegKey);
            key?.SetValue(name, value);
        }
        catch { }
    }
}
