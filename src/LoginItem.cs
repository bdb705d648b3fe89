using System;
using System.Reflection;
using Microsoft.Win32;

namespace BackupUSB;

/// <summary>
/// Autostart w Windows przez klucz HKCU\Software\Microsoft\Windows\CurrentVersion\Run
/// (bez uprawnień administratora). Wpis nazwany "BackupUSB" ze ścieżką bieżącego pliku .exe.
/// </summary>
public static class LoginItem
{
    /// <summary>
    /// Per-user Run key: Windows starts each listed value at this user's logon, without
    /// administrator rights.
    /// </summary>
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string ValueName = "BackupUSB";

    /// <summary>
    /// The process's main module gives the running .exe. The entry assembly location is only a
    /// fallback for when it is unavailable.
    /// </summary>
    private static string? ExecutablePath => System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName
        ?? Assembly.GetEntryAssembly()?.Location;

    public static bool IsEnabled
    {
        get
        {
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(RunKey, writable: false);
                // An empty string counts as disabled, as does any registry error.
                return key?.GetValue(ValueName) is string s && s.Length > 0;
            }
            catch
            {
                return false;
            }
        }
    }

    public static void SetEnabled(bool enabled)
    {
        // Unlike IsEnabled, errors here propagate to the caller, which can report them to the
        // user.
        using var key = Registry.CurrentUser.CreateSubKey(RunKey, writable: true)
            ?? throw new InvalidOperationException("Nie można otworzyć klucza autostartu w rejestrze.");

        if (enabled)
        {
            // Quoted so that a path containing spaces launches as one command. Enabling again
            // overwrites the value with the current path.
            key.SetValue(ValueName, $"\"{ExecutablePath}\"");
        }
        else if (key.GetValue(ValueName) != null)
        {
            // The existence check above avoids a needless write. With throwOnMissingValue false, a
            // value that vanishes in between still does not throw.
            key.DeleteValue(ValueName, throwOnMissingValue: false);
        }
    }
}
