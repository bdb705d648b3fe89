/*
 * Opens SettingsForm, pumps messages with DoEvents so layout runs, and compares client heights
 * across tab switches while AppState.Shared.LastError changes.
 */
using System.Windows.Forms;
using BackupUSB.Forms;
using Xunit;

namespace BackupUSB.Tests;

/// <summary>The settings window as the tray menu opens it.</summary>
public class SettingsFormTests
{
    [Fact]
    public void TheWindowKeepsItsHeightOnTheLogTabAndRefitsOnReturn()
    {
        using var form = new SettingsForm();
        form.Show();
        Application.DoEvents();
        var height = form.ClientSize.Height;
        var tabs = form.Controls.OfType<TabControl>().Single();

        tabs.SelectedIndex = 1;
        AppState.Shared.LastError = "disk full";
        Application.DoEvents();
        // An error raised while the log tab is shown must not resize the window; back on tab 0 it
        // refits taller.
        Assert.Equal(height, form.ClientSize.Height);

        tabs.SelectedIndex = 0;
        Application.DoEvents();
        AppState.Shared.LastError = null;
        Assert.True(form.ClientSize.Height > height);
    }
}
