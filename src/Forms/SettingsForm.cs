/*
 * Settings window with two tabs: a General tab built as one scrolling top-down FlowLayoutPanel
 * (behaviour checkboxes, language, licence, updates, about links) and a Log tab hosting a
 * LogControl. The constructor builds the controls, fills their texts, then loads their values from
 * AppState, in that order, since the later steps write into controls the first one creates.
 * Changes from AppState, Loc, Updater and LicenseService all funnel into OnChanged, which
 * reapplies texts and values on the form's thread. The _suppress flag separates code-driven
 * control updates from user edits, and the window height is refitted to the General content
 * whenever that tab is showing.
 */
using System.Diagnostics;
using System.Drawing;

namespace BackupUSB.Forms;

/// <summary>
/// Okno „Ustawienia” z zakładkami; zawartość ogólna w przewijanym pionowym FlowLayoutPanel-u.
/// </summary>
public sealed class SettingsForm : Form
{
    /// <summary>
    /// True while ApplyTexts or RefreshUi set control values; the change handlers then skip writing
    /// back, so loading a value never saves it again or calls SetLaunchAtLogin, which would raise
    /// Changed and queue another refresh.
    /// </summary>
    private bool _suppress;
    /// <summary>
    /// Null until BuildUi runs; FitHeightToContent returns early while it is null.
    /// </summary>
    private FlowLayoutPanel? _general;   // bieżąca zawartość zakładki Ustawienia (przewijana)

    // --- Kontrolki ---
    private readonly TabControl _tabs = new() { Dock = DockStyle.Fill };
    private readonly TabPage _generalTab = new();
    private readonly TabPage _logTab = new();

    // General
    private readonly Label _behaviorHeading = new();
    private readonly CheckBox _launchAtLogin = new();
    private readonly CheckBox _autoBackup = new();
    private readonly CheckBox _notify = new();
    private readonly Label _languageLabel = new();
    private readonly ComboBox _language = new();
    private readonly Label _footer = new();
    private readonly Label _error = new();
    private readonly Label _licenseHeading = new();
    private readonly Label _licenseStatus = new();
    private readonly Button _openLicense = new();
    private readonly Label _updatesHeading = new();
    private readonly Label _updateStatus = new();
    private readonly Button _checkNow = new();
    private readonly Label _aboutHeading = new();
    private readonly LinkLabel _supportLink = new();
    private readonly LinkLabel _appsLink = new();

    // Log
    private readonly LogControl _log = new();

    /// <summary>
    /// During construction there is no handle yet, so RefreshUi skips height fitting here and
    /// OnShown does the first fit.
    /// </summary>
    public SettingsForm()
    {
        Icon = AppIcons.Idle;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(540, 500);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;
        Font = new Font("Segoe UI", 9f);
        AutoScaleMode = AutoScaleMode.Dpi;

        BuildUi();
        ApplyTexts();
        RefreshUi();

        AppState.Shared.Changed += OnChanged;
        Loc.Changed             += OnChanged;
        Updater.Changed         += OnChanged;
        Licensing.LicenseService.Changed += OnChanged;
        // The four sources are static or shared and outlive the form; detaching on close keeps
        // them from holding the form and calling into it after disposal.
        FormClosed += (_, _) => { AppState.Shared.Changed -= OnChanged; Loc.Changed -= OnChanged; Updater.Changed -= OnChanged; Licensing.LicenseService.Changed -= OnChanged; };
    }

    private void BuildUi()
    {
        Controls.Add(_tabs);
        _tabs.TabPages.Add(_generalTab);
        _tabs.TabPages.Add(_logTab);
        // The height is not fitted while the Log tab shows (see RefreshUi), so it is fitted again on return.
        _tabs.SelectedIndexChanged += (_, _) => { if (_tabs.SelectedTab == _generalTab) { FitHeightToContent(); SyncScrollArea(_general!); } };

        // --- Zawartość zakładki „Ustawienia”: przewijany panel pionowy ---
        // AutoScroll + AutoScrollMargin daje natywny pasek przewijania i zapas na dole.
        // Wysokość okna jest dopasowywana do treści (FitHeightToContent),
        // więc pasek przewijania zjawia się tylko wyjątkowo — na bardzo niskim ekranie.
        var general = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            FlowDirection = FlowDirection.TopDown,
            WrapContents = false,
            AutoScroll = true,
            Padding = new Padding(16, 14, 16, 14),
            AutoScrollMargin = new Size(0, 16),   // zapas pod dolną granicą, by nic nie ucięło
        };
        // Panel ma Dock=Fill w zakładce — FitHeightToContent używa _general.Height.
        _general = general;
        // Docked to fill the tab, so its Height is the space below the tab strip, which
        // FitHeightToContent uses to measure the window chrome.
        _generalTab.Controls.Add(general);

        // Behavior section
        _behaviorHeading.Font = new Font("Segoe UI", 9.5f, FontStyle.Bold);
        _behaviorHeading.AutoSize = true;
        _behaviorHeading.Margin = new Padding(0, 0, 0, 6);
        general.Controls.Add(_behaviorHeading);

        foreach (var cb in new[] { _launchAtLogin, _autoBackup, _notify })
        {
            cb.AutoSize = true;
            cb.Margin = new Padding(0, 2, 0, 2);
            general.Controls.Add(cb);
        }

        // Each user click goes straight to AppState; AutoBackup and Notify persist through the
        // registry flags and raise Changed, which comes back here through OnChanged.
        _launchAtLogin.CheckedChanged += (_, _) => { if (!_suppress) AppState.Shared.SetLaunchAtLogin(_launchAtLogin.Checked); };
        _autoBackup.CheckedChanged    += (_, _) => { if (!_suppress) AppState.Shared.AutoBackup = _autoBackup.Checked; };
        _notify.CheckedChanged        += (_, _) => { if (!_suppress) AppState.Shared.Notify = _notify.Checked; };

        // Language row
        var langRow = new FlowLayoutPanel
        {
            FlowDirection = FlowDirection.LeftToRight,
            WrapContents = false,
            AutoSize = true,
            Margin = new Padding(0, 10, 0, 0),
        };
        _languageLabel.AutoSize = true;
        _languageLabel.Margin = new Padding(0, 6, 8, 0);
        _language.DropDownStyle = ComboBoxStyle.DropDownList;
        _language.Width = 160;
        _language.Items.AddRange(new object[] { "Polski", "English" });
        // Index 1 selects English and any other index Polish, matching the item order added just
        // above.
        _language.SelectedIndexChanged += (_, _) => { if (!_suppress) Loc.Set(_language.SelectedIndex == 1 ? AppLang.En : AppLang.Pl, true); };
        langRow.Controls.Add(_languageLabel);
        langRow.Controls.Add(_language);
        general.Controls.Add(langRow);

        _footer.ForeColor = Color.Gray;
        _footer.AutoSize = true;
        // A maximum height of 0 lets the label wrap at 480 px and grow downward instead of
        // widening the panel.
        _footer.MaximumSize = new Size(480, 0);
        _footer.Margin = new Padding(0, 12, 0, 0);
        general.Controls.Add(_footer);

        _error.ForeColor = Color.DarkOrange;
        _error.AutoSize = true;
        _error.MaximumSize = new Size(480, 0);
        _error.Margin = new Padding(0, 8, 0, 0);
        // Hidden until RefreshUi finds a LastError; hidden controls add nothing to ContentBottom,
        // so the window grows only when an error shows.
        _error.Visible = false;
        general.Controls.Add(_error);

        // --- O licencji ---------------------------------------------------------
        var licenseSep = new Label
        {
            BorderStyle = BorderStyle.Fixed3D,
            Height = 2,
            Width = 480,
            Margin = new Padding(0, 16, 0, 10),
        };
        general.Controls.Add(licenseSep);

        _licenseHeading.Font = new Font("Segoe UI", 9.5f, FontStyle.Bold);
        _licenseHeading.AutoSize = true;
        _licenseHeading.Margin = new Padding(0, 0, 0, 6);
        general.Controls.Add(_licenseHeading);

        _licenseStatus.AutoSize = true;
        _licenseStatus.MaximumSize = new Size(480, 0);
        _licenseStatus.Margin = new Padding(0, 0, 0, 8);
        general.Controls.Add(_licenseStatus);

        _openLicense.AutoSize = true;
        _openLicense.Margin = new Padding(0, 0, 0, 2);
        // Each click opens a new LicenseForm owned by this window.
        _openLicense.Click += (_, _) => new LicenseForm().Show(this);
        general.Controls.Add(_openLicense);

        // --- Aktualizacje -------------------------------------------------------
        var updSep = new Label
        {
            BorderStyle = BorderStyle.Fixed3D,
            Height = 2,
            Width = 480,
            Margin = new Padding(0, 16, 0, 10),
        };
        general.Controls.Add(updSep);

        _updatesHeading.Font = new Font("Segoe UI", 9.5f, FontStyle.Bold);
        _updatesHeading.AutoSize = true;
        _updatesHeading.Margin = new Padding(0, 0, 0, 6);
        general.Controls.Add(_updatesHeading);

        _updateStatus.AutoSize = true;
        _updateStatus.MaximumSize = new Size(480, 0);
        _updateStatus.Margin = new Padding(0, 0, 0, 8);
        general.Controls.Add(_updateStatus);

        _checkNow.AutoSize = true;
        _checkNow.Margin = new Padding(0, 0, 0, 2);
        _checkNow.Click += (_, _) => Updater.CheckAtUserRequest();
        general.Controls.Add(_checkNow);

        // --- O aplikacji --------------------------------------------------------
        var separator = new Label
        {
            BorderStyle = BorderStyle.Fixed3D,
            Height = 2,
            Width = 480,
            Margin = new Padding(0, 16, 0, 10),
        };
        general.Controls.Add(separator);

        _aboutHeading.Font = new Font("Segoe UI", 9.5f, FontStyle.Bold);
        _aboutHeading.AutoSize = true;
        _aboutHeading.Margin = new Padding(0, 0, 0, 6);
        general.Controls.Add(_aboutHeading);

        // Logo marki (transparentny PNG).
        var logo = new PictureBox
        {
            Image = Branding.Logo,
            SizeMode = PictureBoxSizeMode.Zoom,
            Size = new Size(230, 46),
            BackColor = Color.Transparent,
            Margin = new Padding(0, 2, 0, 10),
        };
        general.Controls.Add(logo);

        // Linki: wsparcie + nasze aplikacje (w kolorach marki).
        foreach (var link in new[] { _supportLink, _appsLink })
        {
            link.AutoSize = true;
            link.Margin = new Padding(0, 2, 0, 2);
            link.LinkColor = Branding.BrandRed;
            link.ActiveLinkColor = Branding.BrandDark;
            link.VisitedLinkColor = Branding.BrandRed;
        }
        _supportLink.LinkClicked += (_, _) => OpenUrl("mailto:support@vendor.example");
        _appsLink.LinkClicked += (_, _) => OpenUrl("https://www.vendor.example/software");
        general.Controls.Add(_supportLink);
        general.Controls.Add(_appsLink);

        // --- Zawartość zakładki „Dziennik” --------------------------------------
        _logTab.Padding = new Padding(8);
        _log.Dock = DockStyle.Fill;
        _logTab.Controls.Add(_log);
    }

    private void ApplyTexts()
    {
        // Setting _language.SelectedIndex below raises SelectedIndexChanged; the flag stops that
        // from calling Loc.Set again while texts are being applied.
        _suppress = true;
        Text = Loc.T("set.title");
        _generalTab.Text = Loc.T("set.tabGeneral");
        _logTab.Text = Loc.T("set.tabLog");
        _behaviorHeading.Text = Loc.T("set.behavior");
        _launchAtLogin.Text = Loc.T("set.launchAtLogin");
        _autoBackup.Text = Loc.T("set.autoBackup");
        _notify.Text = Loc.T("set.notify");
        _languageLabel.Text = Loc.T("set.language") + ":";
        _language.SelectedIndex = Loc.Lang == AppLang.En ? 1 : 0;
        _footer.Text = Loc.T("set.footer", DriveConfig.FileName);
        _licenseHeading.Text = Loc.T("lic.section");
        _openLicense.Text = Loc.T("lic.open");
        _updatesHeading.Text = Loc.T("set.updates");
        _checkNow.Text = Loc.T("set.checkNow");
        _aboutHeading.Text = Loc.T("set.about");
        SetPrefixedLink(_supportLink, Loc.T("set.support"), "support@vendor.example");
        SetPrefixedLink(_appsLink, Loc.T("set.ourApps"), "https://www.vendor.example/software");
        _suppress = false;
    }

    private void OnChanged()
    {
        // Every source's change reapplies all texts as well as values, since a language switch
        // arrives through the same handler.
        if (IsHandleCreated && !IsDisposed)
            BeginInvoke(new Action(() => { ApplyTexts(); RefreshUi(); }));
    }

    private void RefreshUi()
    {
        var s = AppState.Shared;
        _suppress = true;
        _launchAtLogin.Checked = s.LaunchAtLogin;
        _autoBackup.Checked = s.AutoBackup;
        _notify.Checked = s.Notify;
        _suppress = false;

        // An empty or null LastError hides the warning line; any other value shows it behind a
        // warning sign.
        if (string.IsNullOrEmpty(s.LastError))
        {
            _error.Visible = false;
        }
        else
        {
            _error.Text = "⚠ " + s.LastError;
            _error.Visible = true;
        }

        // The log is re-rendered on every refresh, even while the Log tab is not the one showing.
        _log.Render(s.Log);
        RefreshUpdateStatus();
        RefreshLicenseStatus(_licenseStatus);

        // Wysokość zależy od widoczności komunikatu błędu — dopasuj okno po jego ustawieniu.
        // On the hidden General tab every control reports invisible, so only fit while it shows.
        if (IsHandleCreated && Visible && _tabs.SelectedTab == _generalTab)
        {
            // Fitting must follow the error label's visibility change above, because ContentBottom
            // counts only visible controls.
            FitHeightToContent();
            SyncScrollArea(_general!);
        }
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // The form is visible here and the General tab is selected, so controls report real
        // visibility and layout for the first fit.
        FitHeightToContent();
        SyncScrollArea(_general!);
    }

    /// <summary>Dół zawartości panelu w układzie przewijanym (kompensuje bieżące <c>AutoScrollPosition.Y</c>).</summary>
    private static int ContentBottom(FlowLayoutPanel panel)
    {
        // AutoScrollPosition.Y is zero or negative; subtracting it turns on-screen positions into
        // content positions. Example: scrolled down 40 px, a control whose Bottom is 300 ends at
        // 300 - (-40) = 340 within the content.
        int offset = panel.AutoScrollPosition.Y;
        int bottom = 0;
        // Only visible controls count, so the hidden error label and any other hidden control
        // leave the height alone.
        foreach (Control c in panel.Controls.Cast<Control>().Where(c => c.Visible))
            bottom = Math.Max(bottom, c.Bottom - offset);
        // The panel's bottom padding (14 px) is added so the last control keeps its spacing.
        return bottom + panel.Padding.Bottom;
    }

    /// <summary>Minimalny obszar przewijania panelu sięga dołu jego zawartości.</summary>
    private static void SyncScrollArea(FlowLayoutPanel panel)
    {
        // Sets the scrollable height to the content bottom plus 8 px, so a scroll bar appears only
        // when the panel is shorter than that.
        panel.AutoScrollMinSize = new Size(0, ContentBottom(panel) + 8);
    }

    /// <summary>
    /// Wysokość okna dopasowana do treści (bez paska przewijania). Clamp do dostępnego obszaru
    /// roboczego, by nie wychodzić poza ekran.
    /// </summary>
    private void FitHeightToContent()
    {
        if (_general is null) return;

        // Whatever the client area has beyond the panel, that is the tab strip and tab padding.
        // Example: client height 500 with panel height 460 gives chrome 40.
        int chrome = ClientSize.Height - _general.Height;          // pasek tab + .Padding góra/dół
        // Desired client height: content bottom plus chrome plus an 8 px margin, e.g. content 600
        // and chrome 40 give 648.
        int ideal = ContentBottom(_general) + chrome + 8;          // +margines
        // The cap keeps 80 px of the screen's working area free for the title bar and borders.
        int maxH = Screen.FromControl(this).WorkingArea.Height - 80;

        // Clamps the height to at least 420 and at most the cap, but never below 420: ideal 380
        // gives 420; ideal 648 with cap 960 gives 648; ideal 648 with a 460 px work area (cap 380)
        // gives 420.
        ClientSize = new Size(ClientSize.Width, Math.Min(Math.Max(ideal, 420), Math.Max(420, maxH)));
    }

    /// <summary>
    /// Takes the label to fill as an argument and reads no instance state, so it can set any label
    /// from the current licence status.
    /// </summary>
    internal static void RefreshLicenseStatus(Label label)
    {
        // Checking reuses the updates' checking text; the default arm covers Locked and any value
        // not listed.
        var status = Licensing.LicenseService.Info.Status;
        (label.Text, label.ForeColor) = status.Kind switch
        {
            Licensing.LicenseStatusKind.Checking =>
                (Loc.T("set.updateChecking"), Color.Gray),
            Licensing.LicenseStatusKind.Full =>
                (Loc.T("lic.status.full"), Color.ForestGreen),
            Licensing.LicenseStatusKind.FullOffline =>
                (Loc.T("lic.banner.offline", status.DaysRemaining), Color.ForestGreen),
            Licensing.LicenseStatusKind.Trial =>
                (Loc.T("lic.banner.trial", status.DaysRemaining), Branding.BrandDark),
            Licensing.LicenseStatusKind.GraceExpired =>
                (Loc.T("lic.banner.grace", status.DaysRemaining), Color.DarkOrange),
            _ =>
                (Loc.T("lic.banner.locked"), Branding.BrandRed),
        };
    }

    private void RefreshUpdateStatus()
    {
        // The button stays disabled until Updater reports ready.
        _checkNow.Enabled = Updater.IsReady;
        // Precedence: an available update outranks an update error, which outranks the plain
        // current-version line.
        if (Updater.UpdateAvailable)
        {
            // A missing version number formats as an empty string rather than null.
            _updateStatus.Text = Loc.T("set.updateAvailable", Updater.AvailableVersion ?? "");
            _updateStatus.ForeColor = Branding.BrandRed;
        }
        else if (!string.IsNullOrEmpty(Updater.LastError))
        {
            _updateStatus.Text = "⚠ " + Updater.LastError;
            _updateStatus.ForeColor = Color.DarkOrange;
        }
        else
        {
            // Before the first completed check the suffix reads as still checking, afterwards as
            // up to date.
            _updateStatus.Text = Loc.T("set.updateCurrent", Updater.CurrentVersion)
                + "  •  " + Loc.T(Updater.HasChecked ? "set.updateUpToDate" : "set.updateChecking");
            _updateStatus.ForeColor = Color.Gray;
        }
    }

    /// <summary>Etykieta "prefiks: wartość" z klikalnym tylko właściwym linkiem.</summary>
    private static void SetPrefixedLink(LinkLabel label, string prefix, string value)
    {
        // Example: prefix "Help" and value "abc" give "Help: abc"; IndexOf finds the value at 6,
        // so only characters 6–8 are clickable.
        label.Text = prefix + ": " + value;
        int idx = label.Text.IndexOf(value, StringComparison.Ordinal);
        // If the value is not found, an empty link area leaves the label unclickable.
        label.LinkArea = idx >= 0 ? new LinkArea(idx, value.Length) : new LinkArea(0, 0);
    }

    private void OpenUrl(string url)
    {
        // UseShellExecute lets the shell hand the mailto or web address to its default handler;
        // any failure shows a warning owned by this window instead of propagating.
        try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "BackupUSB", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
    }
}
