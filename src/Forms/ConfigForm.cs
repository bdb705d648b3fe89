/*
 * Lets the user edit one drive's backup settings: its sources, destination, mode and options.
 * Edits go into a draft from AppState.Shared.MakeDraft, and only the Save and Save-and-run buttons
 * pass that draft to SaveConfig. Each control's event handler writes straight into the draft.
 * ReloadSources, SyncModeControls and UpdateSaveRunEnabled then update the source list, the mirror
 * option and the Save-and-run button from it. Sources are stored relative to the drive's path, and
 * picks outside the drive are refused with a warning.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BackupUSB.Forms;

/// <summary>Sources, destination, mode and options for one drive.</summary>
public sealed class ConfigForm : Form
{
    /// <summary>
    /// One width shared by the source list, the destination row and the wrapping hint and warning
    /// labels, so their edges line up.
    /// </summary>
    private const int ContentWidth = 540;

    private readonly string _volumeId;
    private readonly VolumeInfo _volume;
    /// <summary>
    /// The draft that all handlers change and both save buttons pass to SaveConfig; it is not
    /// readonly.
    /// </summary>
    private DriveConfig _draft;
    private readonly ListBox _sourcesList = new();
    private readonly TextBox _destination = new();
    private readonly RadioButton _modeSync = new();
    private readonly RadioButton _modeDated = new();
    private readonly CheckBox _autoRun = new();
    private readonly CheckBox _deleteRemoved = new();
    private readonly Label _mirrorWarning = new();
    private readonly Button _saveRun = new();

    public ConfigForm(string volumeId)
    {
        _volumeId = volumeId;
        // First throws if no volume has this id, so the form can only open for a volume listed in
        // AppState.Shared.Volumes.
        _volume = AppState.Shared.Volumes.First(v => v.Id == volumeId);
        _draft = AppState.Shared.MakeDraft(_volume);

        Text = Loc.T("cfg.title");
        Icon = AppIcons.Idle;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(580, 660);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = false;
        ShowInTaskbar = false;
        Font = new Font("Segoe UI", 9f);
        AutoScaleMode = AutoScaleMode.Font;
        // BuildUi must run first: ReloadSources fills _sourcesList and sets _saveRun.Enabled, and
        // SyncModeControls reads _deleteRemoved.Checked, all of which BuildUi sets up.
        BuildUi();
        ReloadSources();
        SyncModeControls();
    }

    private void BuildUi()
    {
        // Scrollable content on top, buttons fixed at the bottom
        var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 2 };
        // The first row takes all remaining height and scrolls; the second row stays at 56 pixels
        // for the buttons.
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 56f));
        Controls.Add(layout);

        var content = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            FlowDirection = FlowDirection.TopDown,
            WrapContents = false,
            AutoScroll = true,
            Padding = new Padding(16, 12, 16, 12)
        };
        layout.Controls.Add(content, 0, 0);

        content.Controls.Add(new Label { Text = _volume.Name, Font = new Font("Segoe UI", 13f, FontStyle.Bold), AutoSize = true, Margin = new Padding(0, 0, 0, 0) });
        // Shows the path alone, or "path • capacity" when CapacityText is not empty.
        content.Controls.Add(new Label { Text = _volume.CapacityText.Length > 0 ? _volume.Path + " • " + _volume.CapacityText : _volume.Path, ForeColor = Color.Gray, AutoSize = true, Margin = new Padding(2, 0, 0, 10) });

        content.Controls.Add(Section(Loc.T("cfg.sources")));
        content.Controls.Add(Hint(Loc.T("cfg.sourcesHint")));
        _sourcesList.Size = new Size(ContentWidth, 120);
        _sourcesList.SelectionMode = SelectionMode.MultiExtended;
        _sourcesList.Margin = new Padding(0, 2, 0, 6);
        content.Controls.Add(_sourcesList);
        // The whole-drive button replaces every chosen source with one SourceItem built from an
        // empty string, then reloads the list.
        content.Controls.Add(ButtonRow(
            Btn(Loc.T("cfg.addFolders"), 118, AddFolder),
            Btn(Loc.T("cfg.addFiles"), 108, AddFiles),
            Btn(Loc.T("cfg.wholeDrive"), 100, () => { _draft.Sources = new List<SourceItem> { new("") }; ReloadSources(); }),
            Btn(Loc.T("cfg.removeSelected"), 126, RemoveSelectedSources)));

        content.Controls.Add(Section(Loc.T("cfg.destination")));
        var destRow = new TableLayoutPanel { ColumnCount = 2, RowCount = 1, AutoSize = false, Width = ContentWidth, Height = 30, Margin = new Padding(0, 2, 0, 0) };
        destRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        destRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        _destination.Dock = DockStyle.Fill;
        _destination.Text = _draft.DestinationPath;
        // Copies each keystroke into the draft with no check; the path is only tested when
        // ChooseDestination opens its dialog.
        _destination.TextChanged += (_, _) => _draft.DestinationPath = _destination.Text;
        destRow.Controls.Add(_destination, 0, 0);
        destRow.Controls.Add(Btn(Loc.T("cfg.choose"), 96, ChooseDestination), 1, 0);
        content.Controls.Add(destRow);
        content.Controls.Add(Hint(Loc.T("cfg.destHint")));

        content.Controls.Add(Section(Loc.T("cfg.mode")));
        _modeSync.Text = BackupModeExtensions.Label(BackupMode.Sync);
        _modeSync.AutoSize = true;
        _modeSync.Margin = new Padding(4, 2, 0, 0);
        // Checked is set before the handler is attached, so the starting state does not run
        // SyncModeControls or rewrite the mode.
        _modeSync.Checked = _draft.Mode == BackupMode.Sync;
        // Switching raises CheckedChanged on both radio buttons; the if makes only the newly
        // checked one write the mode.
        _modeSync.CheckedChanged += (_, _) => { if (_modeSync.Checked) { _draft.Mode = BackupMode.Sync; SyncModeControls(); } };
        content.Controls.Add(_modeSync);
        _modeDated.Text = BackupModeExtensions.Label(BackupMode.Dated);
        _modeDated.AutoSize = true;
        _modeDated.Margin = new Padding(4, 2, 0, 0);
        _modeDated.Checked = _draft.Mode == BackupMode.Dated;
        _modeDated.CheckedChanged += (_, _) => { if (_modeDated.Checked) { _draft.Mode = BackupMode.Dated; SyncModeControls(); } };
        content.Controls.Add(_modeDated);

        content.Controls.Add(Section(Loc.T("cfg.options")));
        _autoRun.Text = Loc.T("cfg.autoRun");
        _autoRun.AutoSize = true;
        _autoRun.Margin = new Padding(4, 2, 0, 0);
        // As with the mode buttons, the starting value is set before the handler, so loading the
        // draft does not write back to it.
        _autoRun.Checked = _draft.AutoRunOnMount;
        _autoRun.CheckedChanged += (_, _) => _draft.AutoRunOnMount = _autoRun.Checked;
        content.Controls.Add(_autoRun);
        _deleteRemoved.Text = Loc.T("cfg.mirror");
        _deleteRemoved.AutoSize = true;
        _deleteRemoved.Margin = new Padding(4, 2, 0, 0);
        _deleteRemoved.Checked = _draft.DeleteRemovedFiles;
        // Unchecking also calls SyncModeControls so the mirror warning hides again.
        _deleteRemoved.CheckedChanged += (_, _) => { _draft.DeleteRemovedFiles = _deleteRemoved.Checked; SyncModeControls(); };
        content.Controls.Add(_deleteRemoved);
        _mirrorWarning.Text = Loc.T("cfg.mirrorWarn");
        _mirrorWarning.ForeColor = Color.DarkOrange;
        _mirrorWarning.AutoSize = true;
        // Width capped with height 0 lets the warning wrap at ContentWidth and grow downward.
        _mirrorWarning.MaximumSize = new Size(ContentWidth, 0);
        _mirrorWarning.Margin = new Padding(22, 2, 0, 0);
        content.Controls.Add(_mirrorWarning);

        // Buttons pinned at the bottom
        var bottom = new Panel { Dock = DockStyle.Fill, Padding = new Padding(16, 12, 16, 12) };
        layout.Controls.Add(bottom, 0, 1);

        // Remove is offered only for a drive that already has a config; it removes that config and
        // closes without saving the draft.
        if (_volume.IsConfigured)
        {
            var remove = Btn(Loc.T("cfg.removeConfig"), 140, () => { AppState.Shared.RemoveConfig(_volumeId); Close(); });
            remove.ForeColor = Color.Firebrick;
            remove.Anchor = AnchorStyles.Left;
            remove.Location = new Point(0, 12);
            bottom.Controls.Add(remove);
        }
        var rowRight = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Right, AutoSize = true, WrapContents = false };
        _saveRun.Text = Loc.T("cfg.saveRun");
        _saveRun.Size = new Size(150, 30);
        _saveRun.Margin = new Padding(6, 6, 0, 0);
        // Saves before calling RunBackup, then closes the form.
        _saveRun.Click += (_, _) => { AppState.Shared.SaveConfig(_draft, _volumeId); AppState.Shared.RunBackup(_volumeId); Close(); };
        // Enter presses Save-and-run, but only while it is enabled, which means at least one
        // source is chosen.
        AcceptButton = _saveRun;
        rowRight.Controls.Add(_saveRun);
        // Saves without closing, so editing can go on; this button is never disabled, even with no
        // sources.
        var saveOnly = Btn(Loc.T("cfg.save"), 100, () => AppState.Shared.SaveConfig(_draft, _volumeId));
        saveOnly.Margin = new Padding(6, 6, 0, 0);
        rowRight.Controls.Add(saveOnly);
        bottom.Controls.Add(rowRight);
    }

    // MARK: ------------- Sources

    private void ReloadSources()
    {
        // BeginUpdate/EndUpdate stop repaints during the refill. The list rows keep the order of
        // _draft.Sources, and RemoveSelectedSources depends on that.
        _sourcesList.BeginUpdate();
        _sourcesList.Items.Clear();
        foreach (var item in _draft.Sources) _sourcesList.Items.Add(item.DisplayName);
        _sourcesList.EndUpdate();
        UpdateSaveRunEnabled();
    }

    private void AddFolder()
    {
        // The folder dialog opens at the drive's own path and hides its new-folder button.
        using var dlg = new FolderBrowserDialog
        {
            Description = Loc.T("cfg.folderDlg", _volume.Name),
            SelectedPath = _volume.Path,
            ShowNewFolderButton = false
        };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        AddSourcePath(dlg.SelectedPath);
        ReloadSources();
    }

    private void AddFiles()
    {
        using var dlg = new OpenFileDialog
        {
            Title = Loc.T("cfg.filesDlg", _volume.Name),
            InitialDirectory = _volume.Path,
            Multiselect = true,
            CheckFileExists = true
        };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        foreach (var file in dlg.FileNames) AddSourcePath(file);
        ReloadSources();
    }

    private void AddSourcePath(string fullPath)
    {
        // A null result means the pick is not under the drive's path.
        var rel = PathUtil.RelativePath(fullPath, _volume.Path);
        if (rel is null)
        {
            // The message is stored in LastError as well as shown in a warning box.
            AppState.Shared.LastError = Loc.T("cfg.notOnDrive", System.IO.Path.GetFileName(fullPath));
            MessageBox.Show(this, AppState.Shared.LastError, "BackupUSB", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        // Duplicates are skipped silently and without regard to case, so "Photos" and "photos"
        // count as one source.
        if (_draft.Sources.Any(s => string.Equals(s.RelativePath, rel, StringComparison.OrdinalIgnoreCase))) return;
        _draft.Sources.Add(new SourceItem(rel));
    }

    private void RemoveSelectedSources()
    {
        // Removes from the highest index down, so each removal leaves lower indices unchanged. For
        // selection {1, 3}, index 3 goes first, then index 1. The bounds check skips any index
        // outside the list.
        foreach (var index in _sourcesList.SelectedIndices.Cast<int>().OrderByDescending(i => i))
        {
            if (index >= 0 && index < _draft.Sources.Count) _draft.Sources.RemoveAt(index);
        }
        ReloadSources();
    }

    private void ChooseDestination()
    {
        using var dlg = new FolderBrowserDialog { Description = Loc.T("cfg.destDlg"), ShowNewFolderButton = true };
        // The stored path may use a tilde; it is expanded only to preselect a folder that exists.
        // The pick is stored in shortened form again.
        var current = PathUtil.ExpandTilde(_draft.DestinationPath);
        if (System.IO.Directory.Exists(current)) dlg.SelectedPath = current;
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        _draft.DestinationPath = PathUtil.AbbreviateTilde(dlg.SelectedPath);
        // Setting Text fires TextChanged, which writes the same value to the draft once more.
        _destination.Text = _draft.DestinationPath;
    }

    private void SyncModeControls()
    {
        var isSync = _draft.Mode == BackupMode.Sync;
        // The delete option only works in Sync mode. In Dated mode the checkbox keeps its state
        // and the draft keeps its value; only the control is disabled.
        _deleteRemoved.Enabled = isSync;
        // The warning shows only when Sync mode and deleting removed files are both on.
        _mirrorWarning.Visible = isSync && _deleteRemoved.Checked;
    }

    /// <summary>
    /// Save-and-run is enabled only while the draft has at least one source.
    /// </summary>
    private void UpdateSaveRunEnabled() => _saveRun.Enabled = _draft.Sources.Count > 0;

    // MARK: ------------- UI helpers

    private static Label Section(string text) => new()
    {
        Text = text, Font = new Font("Segoe UI", 10f, FontStyle.Bold), AutoSize = true,
        Margin = new Padding(0, 12, 0, 2)
    };

    /// <summary>
    /// Gray note text that wraps at ContentWidth and grows downward.
    /// </summary>
    private static Label Hint(string text) => new()
    {
        Text = text, ForeColor = Color.Gray, AutoSize = true,
        MaximumSize = new Size(ContentWidth, 0), Margin = new Padding(0, 0, 0, 2)
    };

    private static FlowLayoutPanel ButtonRow(params Control[] buttons)
    {
        var row = new FlowLayoutPanel
        {
            FlowDirection = FlowDirection.LeftToRight, WrapContents = false,
            AutoSize = true, Margin = new Padding(0, 0, 0, 4)
        };
        foreach (var button in buttons)
        {
            // Overwrites each button's own margin, leaving a 6-pixel gap to its right.
            button.Margin = new Padding(0, 0, 6, 0);
            row.Controls.Add(button);
        }
        return row;
    }

    private static Button Btn(string text, int minWidth, Action onClick)
    {
        // The button grows with its text but is never narrower than minWidth or shorter than 28
        // pixels.
        var button = new Button
        {
            Text = text, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
            MinimumSize = new Size(minWidth, 28), Padding = new Padding(8, 0, 8, 0)
        };
        // The Click handler ignores the sender and event arguments and just runs the given action.
        button.Click += (_, _) => onClick();
        return button;
    }
}
