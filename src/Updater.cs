using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using BackupUSB.Licensing;

namespace BackupUSB;

/// <summary>
/// Sprawdzanie aktualizacji: kanał appcast (RSS) pod &lt;serwer&gt;/backupusb/appcast.xml; najwyższa wersja
/// <c>sparkle:version</c> z enclosure powyżej bieżącej to dostępna aktualizacja.
/// </summary>
public static class Updater
{
    private static readonly XNamespace Sparkle = "http://www.andymatuschak.org/xml-namespaces/sparkle";
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };

    public static string CurrentVersion { get; } = Assembly.GetExecutingAssembly().GetName().Version!.ToString(3);
    /// <summary>False while a check runs.</summary>
    public static bool IsReady { get; private set; } = true;
    public static bool HasChecked { get; private set; }
    public static bool UpdateAvailable { get; private set; }
    public static string? AvailableVersion { get; private set; }
    public static string? LastError { get; private set; }

    public static event Action? Changed;

    /// <summary>Starts a check off the UI thread (at start and from Settings' "Check now"); one at a time.</summary>
    public static Task CheckAtUserRequest()
    {
        if (!IsReady) return Task.CompletedTask;
        IsReady = false;
        Changed?.Invoke();
        return Task.Run(async () =>
        {
            try
            {
                var feed = XDocument.Parse(await Http.GetStringAsync(LicenseService.ServerUrl + "/backupusb/appcast.xml"));
                var newest = feed.Descendants("enclosure")
                    .Select(e => Version.TryParse((string?)e.Attribute(Sparkle + "version"), out var v) ? v : null)
                    .Where(v => v != null)
                    .Max();
                UpdateAvailable = newest != null && newest > Version.Parse(CurrentVersion);
                AvailableVersion = UpdateAvailable ? newest!.ToString() : null;
                LastError = null;
                HasChecked = true;
            }
            catch
            {
                LastError = Loc.T("upd.errorCheck");
            }
            IsReady = true;
            Changed?.Invoke();
        });
    }
}
