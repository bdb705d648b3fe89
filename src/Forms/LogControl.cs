using System.Drawing;
using System.Linq;

namespace BackupUSB.Forms;

/// <summary>
/// Wspólna zawartość logu kopii (używana w oknie dziennika i w SettingsForm).
/// Pokazuje tylko ostatnią listę (<see cref="AppState.Log"/>).
/// </summary>
public sealed class LogControl : UserControl
{
    /// <summary>
    /// Every write goes through the shared selection, so append and styling must stay on the UI
    /// thread and never run interleaved with another render.
    /// </summary>
    private readonly RichTextBox _box;
    private readonly Font _bold;

    public LogControl()
    {
        _box = new RichTextBox
        {
            Dock = DockStyle.Fill,
            ReadOnly = true,
            BorderStyle = BorderStyle.None,
            BackColor = Color.White,
            Font = new Font("Segoe UI", 9f),
            DetectUrls = false,
        };
        _bold = new Font(_box.Font, FontStyle.Bold);
        Controls.Add(_box);
        // Under Mono, text added before the box has a window is laid out at no width, and showing
        // the box then throws; creating the window first avoids that.
        _ = _box.Handle;
    }

    public void Render(IReadOnlyList<LogEntry> log)
    {
        // Render always rebuilds the whole text; with only the last list shown, appending to the
        // old content would duplicate entries.
        _box.Clear();

        // An empty log still shows two grey hint lines, so the box is never blank.
        if (log.Count == 0)
        {
            AppendLine(Loc.T("log.empty"), Color.Gray, false);
            AppendLine(Loc.T("log.emptyDesc"), Color.Gray, false);
            return;
        }

        foreach (var e in log)
        {
            var badgeColor = e.Kind switch
            {
                LogEntry.EntryKind.Success => Color.SeaGreen,
                LogEntry.EntryKind.Failure => Color.Firebrick,
                _ => Color.Gray,
            };
            Append("● ", badgeColor, true);
            Append(e.Message + "\n", Color.Black, false);
            AppendLine($"   {e.Volume} • {e.Date:HH:mm:ss}", Color.Gray, false);

            // Szczegóły błędów (gdy wystąpił co najmniej jeden problem).
            if (e.Details.Count > 0)
            {
                AppendLine("   " + Loc.T("log.errorDetails", e.Details.Count), Color.Firebrick, true);
                // Only the first 100 issues per entry are written, to keep a run with thousands of
                // failures from flooding the box; the rest are summarised as a count.
                foreach (var issue in e.Details.Take(100))
                {
                    if (!string.IsNullOrEmpty(issue.Path))
                        AppendLine("      • " + issue.Path, Color.Black, true);
                    AppendLine("        " + issue.Reason, Color.Black, false);
                    if (!string.IsNullOrEmpty(issue.SystemMessage))
                        AppendLine("        " + issue.SystemMessage, Color.Gray, false);
                    if (!string.IsNullOrEmpty(issue.Suggestion))
                        AppendLine("        💡 " + issue.Suggestion, Color.RoyalBlue, false);
                }
                // With 250 issues, 100 are listed and the trailing line reports 150 more.
                if (e.Details.Count > 100)
                    AppendLine("      " + Loc.T("log.moreProblems", e.Details.Count - 100), Color.Gray, false);
            }

            AppendLine("", Color.Black, false);   // pusta linia-separator
        }

        // After the appends the caret sits at the end, so scroll back to the top to show the
        // newest list from its first line.
        _box.SelectionStart = 0;
        _box.ScrollToCaret();
    }

    private void Append(string text, Color color, bool bold)
    {
        // Collapsing the selection at the end makes the colour and font apply only to the text
        // appended next, not to earlier lines.
        _box.SelectionStart = _box.TextLength;
        _box.SelectionLength = 0;
        _box.SelectionColor = color;
        // Every append shares the box's base font or the one bold font made from it.
        _box.SelectionFont = bold ? _bold : _box.Font;
        _box.AppendText(text);
    }

    private void AppendLine(string text, Color color, bool bold)
    {
        Append(text + "\n", color, bold);
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing) _bold.Dispose();
    }
}
