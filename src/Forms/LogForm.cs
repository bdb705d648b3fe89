/*
 * Standalone log window: a LogControl filling the form is re-rendered from AppState.Shared.Log
 * whenever the app state or the language changes, with each change queued onto the window's own
 * thread.
 */
using System.Drawing;

namespace BackupUSB.Forms;

/// <summary>
/// Osobne okno dziennika kopii — to samo co zakładka „Dziennik” w Ustawieniach.
/// </summary>
public sealed class LogForm : Form
{
    private readonly LogControl _log = new() { Dock = DockStyle.Fill };

    public LogForm()
    {
        Text = "BackupUSB — " + Loc.T("set.tabLog");
        Icon = AppIcons.Idle;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(560, 460);
        MinimumSize = new Size(420, 320);
        ShowInTaskbar = false;
        Padding = new Padding(8);
        Controls.Add(_log);

        AppState.Shared.Changed += OnChanged;
        Loc.Changed += OnChanged;
        FormClosed += (_, _) => { AppState.Shared.Changed -= OnChanged; Loc.Changed -= OnChanged; };
        Refresh();   // tekst + zawartość z aktualnego stanu
    }

    private void OnChanged()
    {
        // Changed can arrive off the UI thread; without a handle, or once disposed, BeginInvoke
        // would throw, so those events are dropped.
        if (IsHandleCreated && !IsDisposed)
            BeginInvoke(new Action(Refresh));
    }

    /// <summary>
    /// Hides Control.Refresh, so the constructor's call retitles the window and renders the log.
    /// </summary>
    public new void Refresh()
    {
        Text = "BackupUSB — " + Loc.T("set.tabLog");
        _log.Render(AppState.Shared.Log);
    }
}
