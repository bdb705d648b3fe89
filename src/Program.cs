using System;
using System.Linq;
using System.Threading;
using BackupUSB.Forms;
using BackupUSB.Licensing;

namespace BackupUSB;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new TrayContext());
    }
}

/// <summary>
/// Ikona w zasobniku z menu budowanym przy każdym otwarciu (w bieżącym języku): nośniki z ich stanem,
/// Ustawienia, Dziennik, Zakończ. Uruchamia odpytywanie nośników, sprawdzenie licencji i aktualizacji.
/// </summary>
internal sealed class TrayContext : ApplicationContext
{
    /// <summary>How often the connected drives are polled.</summary>
    private const int PollMilliseconds = 3000;

    private readonly ContextMenuStrip _menu = new();
    private readonly NotifyIcon _icon;
    private readonly SynchronizationContext _ui;
    private readonly System.Threading.Timer _poll;

    public TrayContext()
    {
        // Creating the menu installs the WinForms context that events from other threads are posted to.
        _ui = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
        _menu.Opening += (_, e) => { BuildMenu(); e.Cancel = false; };
        _icon = new NotifyIcon { Icon = AppIcons.Idle, Text = Loc.T("tray.tooltipIdle"), ContextMenuStrip = _menu, Visible = true };

        AppState.Shared.Changed += () => _ui.Post(_ => UpdateTooltip(), null);
        Loc.Changed += UpdateTooltip;
        AppState.Shared.Notified += (title, text, errors) =>
            _ui.Post(_ => _icon.ShowBalloonTip(5000, title, text, errors ? ToolTipIcon.Warning : ToolTipIcon.Info), null);

        _ = LicenseService.Check();
        _ = Updater.CheckAtUserRequest();
        _poll = new System.Threading.Timer(_ => AppState.Shared.RefreshVolumes(), null, 0, PollMilliseconds);
    }

    private void UpdateTooltip()
    {
        var running = AppState.Shared.Volumes.Any(v => v.Status == BackupStatusKind.Running);
        _icon.Text = Loc.T(running ? "tray.tooltipRunning" : "tray.tooltipIdle");
    }

    private void BuildMenu()
    {
        _menu.Items.Clear();
        var volumes = AppState.Shared.Volumes;
        foreach (var volume in volumes)
        {
            var id = volume.Id;
            var item = new ToolStripMenuItem($"{volume.Name} — {volume.StatusText}");
            item.DropDownItems.Add(Loc.T(volume.IsConfigured ? "tray.configure" : "tray.configureNew"), null, (_, _) => new ConfigForm(id).Show());
            if (volume.IsConfigured)
                item.DropDownItems.Add(Loc.T("tray.backupNow"), null, (_, _) => AppState.Shared.RunBackup(id));
            _menu.Items.Add(item);
        }
        if (volumes.Count == 0) _menu.Items.Add(new ToolStripMenuItem(Loc.T("tray.noVolumes")) { Enabled = false });
        _menu.Items.Add(new ToolStripSeparator());
        _menu.Items.Add(Loc.T("tray.settings"), null, (_, _) => new SettingsForm().Show());
        _menu.Items.Add(Loc.T("tray.log"), null, (_, _) => new LogForm().Show());
        _menu.Items.Add(Loc.T("tray.quit"), null, (_, _) => Quit());
    }

    private void Quit()
    {
        _poll.Dispose();
        _icon.Visible = false;
        _icon.Dispose();
        ExitThread();
    }
}

/// <summary>Ikony aplikacji (osadzone w pliku .exe).</summary>
public static class AppIcons
{
    /// <summary>Placeholder art: a plain square until the real icon is drawn.</summary>
    public static Icon Idle { get; } = new(typeof(AppIcons).Assembly.GetManifestResourceStream("BackupUSB.AppIcon.ico")!);
}

/// <summary>Logo i kolory marki.</summary>
public static class Branding
{
    /// <summary>Placeholder art: a blank transparent PNG until the real logo is drawn.</summary>
    public static Image Logo { get; } = Image.FromStream(typeof(Branding).Assembly.GetManifestResourceStream("BackupUSB.Logo.png")!);
    public static Color BrandRed { get; } = Color.FromArgb(200, 30, 45);
    public static Color BrandDark { get; } = Color.FromArgb(40, 44, 52);
}
