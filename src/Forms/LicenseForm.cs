/*
 * Shows the licence state and lets the user activate with a store account, move an existing
 * licence to this machine, read the identifiers or release the stored licence. BuildUi empties the
 * single top-down panel and fills it again from localized texts. It runs at construction and
 * again, queued to the UI thread, whenever LicenseService or Loc raise Changed, and both handlers
 * are removed when the form closes. The status, e-mail, password and result controls are fields
 * that are reused on every rebuild, so typed text and the last answer survive a language switch.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using BackupUSB.Licensing;

namespace BackupUSB.Forms;

/// <summary>Okno licencji: stan, aktywacja kontem sklepu, identyfikatory i zwolnienie licencji.</summary>
public sealed class LicenseForm : Form
{
    /// <summary>
    /// Shared width for text boxes and wrapped labels; labels take it as MaximumSize with height 0,
    /// so long texts wrap downward instead of widening the panel.
    /// </summary>
    private const int ContentWidth = 440;
    private const string BuyUrl = "https://www.vendor.example/software";

    /// <summary>
    /// The one container: top-down, no wrapping and AutoScroll, so content taller than the
    /// 520-pixel client area scrolls instead of being cut off.
    /// </summary>
    private readonly FlowLayoutPanel _content = new()
    {
        Dock = DockStyle.Fill,
        FlowDirection = FlowDirection.TopDown,
        WrapContents = false,
        AutoScroll = true,
        Padding = new Padding(16, 14, 16, 14),
    };
    private readonly Label _status = new() { AutoSize = true, MaximumSize = new Size(ContentWidth, 0), Margin = new Padding(0, 0, 0, 6) };
    // The fields outlive a language change, which rebuilds everything else.
    private readonly TextBox _email = new() { Width = ContentWidth };
    private readonly TextBox _password = new() { Width = ContentWidth, UseSystemPasswordChar = true };
    private readonly Label _result = new() { AutoSize = true, MaximumSize = new Size(ContentWidth, 0), Margin = new Padding(0, 6, 0, 0) };

    public LicenseForm()
    {
        Icon = AppIcons.Idle;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(480, 520);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;
        Font = new Font("Segoe UI", 9f);
        Controls.Add(_content);
        BuildUi();

        // Both events are static, so unsubscribing on FormClosed keeps them from holding on to a
        // closed window; OnChanged handles calls from other threads.
        LicenseService.Changed += OnChanged;
        Loc.Changed += OnChanged;
        FormClosed += (_, _) => { LicenseService.Changed -= OnChanged; Loc.Changed -= OnChanged; };
    }

    private void BuildUi()
    {
        Text = Loc.T("lic.window");
        // Clearing drops the previous build; the field controls are added back, which keeps their
        // text across rebuilds.
        _content.Controls.Clear();
        _content.Controls.Add(_status);

        _content.Controls.Add(Heading(Loc.T("lic.activate.title")));
        _content.Controls.Add(Hint(Loc.T("lic.email"), Color.Black));
        _content.Controls.Add(_email);
        _content.Controls.Add(Hint(Loc.T("lic.password"), Color.Black));
        _content.Controls.Add(_password);
        var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, AutoSize = true, WrapContents = false, Margin = new Padding(0, 8, 0, 4) };
        // Both buttons go through Activate; moveHere only chooses the "swap" request over
        // "activate".
        buttons.Controls.Add(Btn(Loc.T("lic.activateBtn"), () => Activate(moveHere: false)));
        buttons.Controls.Add(Btn(Loc.T("lic.swap"), () => Activate(moveHere: true)));
        _content.Controls.Add(buttons);
        var buy = new LinkLabel { Text = Loc.T("lic.buy"), AutoSize = true, LinkColor = Branding.BrandRed, ActiveLinkColor = Branding.BrandDark };
        buy.LinkClicked += (_, _) => OpenUrl(BuyUrl);
        _content.Controls.Add(buy);
        _content.Controls.Add(Hint(Loc.T("lic.activate.help"), Color.Gray));
        _content.Controls.Add(_result);

        _content.Controls.Add(Heading(Loc.T("lic.identifiers")));
        _content.Controls.Add(Hint(Loc.T("lic.appId") + ": " + MachineId.ProductName, Color.Black));
        _content.Controls.Add(Hint(Loc.T("lic.machineId") + ": " + MachineId.BaseString, Color.Black));
        // Account is "" when no token counts, and is shown as a dash.
        var account = LicenseService.Info.Account;
        _content.Controls.Add(Hint(Loc.T("lic.account") + ": " + (account.Length > 0 ? account : "—"), Color.Black));

        var release = Btn(Loc.T("lic.release"), Release);
        release.Margin = new Padding(0, 16, 0, 4);
        _content.Controls.Add(release);
        _content.Controls.Add(Hint(Loc.T("lic.release.help"), Color.Gray));

        // SettingsForm's shared routine fills the status label, so both windows word the licence
        // state alike.
        SettingsForm.RefreshLicenseStatus(_status);
    }

    private async void Activate(bool moveHere)
    {
        // Nothing is sent without both fields.
        if (_email.Text.Trim().Length == 0 || _password.Text.Length == 0) return;
        // Grey "activating" text stays visible while the request is awaited.
        _result.ForeColor = Color.Gray;
        _result.Text = Loc.T("lic.activating");
        var answer = await LicenseService.Activate(_email.Text.Trim(), _password.Text, moveHere);
        // The await resumes on the UI thread; if the window closed meanwhile, its controls are
        // gone and the answer is dropped.
        if (IsDisposed) return;
        // Activate returns only a display string, so success is recognised by matching the
        // localized "lic.ok" text; any other answer (offline, credentials, server code) shows in
        // red.
        _result.ForeColor = answer == Loc.T("lic.ok") ? Color.ForestGreen : Color.Firebrick;
        _result.Text = answer;
    }

    private void Release()
    {
        // Only Yes continues; Release then refreshes the licence, which raises Changed and
        // rebuilds this window.
        if (MessageBox.Show(this, Loc.T("lic.release.confirm"), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
        LicenseService.Release();
        MessageBox.Show(this, Loc.T("lic.release.done"), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>The licence may change off the UI thread (activation, the check at start).</summary>
    private void OnChanged()
    {
        // BeginInvoke needs a window handle, so events before the handle exists or after disposal
        // are ignored; the constructor's BuildUi already covers the first state.
        if (IsHandleCreated && !IsDisposed) BeginInvoke(new Action(BuildUi));
    }

    private void OpenUrl(string url)
    {
        // UseShellExecute hands the address to the system's default handler; a failure shows its
        // message instead of escaping the click handler.
        try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "BackupUSB", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
    }

    private static Label Heading(string text) => new()
    {
        Text = text, Font = new Font("Segoe UI", 9.5f, FontStyle.Bold), AutoSize = true, Margin = new Padding(0, 14, 0, 4)
    };

    private static Label Hint(string text, Color color) => new()
    {
        Text = text, ForeColor = color, AutoSize = true, MaximumSize = new Size(ContentWidth, 0), Margin = new Padding(0, 2, 0, 2)
    };

    private static Button Btn(string text, Action onClick)
    {
        // AutoSize with GrowAndShrink fits each localized caption, MinimumSize keeps short ones at
        // 100×28, and the right margin spaces neighbouring buttons.
        var button = new Button { Text = text, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, MinimumSize = new Size(100, 28), Margin = new Padding(0, 0, 6, 0) };
        button.Click += (_, _) => onClick();
        return button;
    }
}
