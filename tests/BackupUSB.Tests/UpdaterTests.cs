/*
 * Serves a generated feed through FakeServer and checks what Updater.CheckAtUserRequest concludes
 * from it. Feed builds one item per version, each with an enclosure carrying the version
 * attribute.
 */
using Xunit;

namespace BackupUSB.Tests;

public class UpdaterTests
{
    private static string Feed(params string[] versions) =>
        "<rss version=\"2.0\" xmlns:sparkle=\"http://www.andymatuschak.org/xml-namespaces/sparkle\"><channel>"
        + string.Concat(versions.Select(v => $"<item><enclosure url=\"https://x/{v}.msi\" sparkle:version=\"{v}\"/></item>"))
        + "</channel></rss>";

    [Fact]
    public async Task AHigherVersionInTheFeedIsAnUpdate()
    {
        using var server = new FakeServer(200, Feed("0.9.0", "1.2.0", "1.10.1"));
        await Updater.CheckAtUserRequest();
        Assert.True(Updater.UpdateAvailable);
        // 1.10.1 wins over 1.2.0, so versions compare by number and not as text, where "1.2.0"
        // would sort higher.
        Assert.Equal("1.10.1", Updater.AvailableVersion);
        Assert.Equal(new[] { "/backupusb/appcast.xml" }, server.Requests);
    }

    [Fact]
    public async Task TheSameVersionIsUpToDate()
    {
        using var server = new FakeServer(200, Feed(Updater.CurrentVersion));
        await Updater.CheckAtUserRequest();
        Assert.True(Updater.HasChecked);
        Assert.False(Updater.UpdateAvailable);
        Assert.Null(Updater.LastError);
    }

    [Fact]
    public async Task AMissingFeedIsACheckError()
    {
        using var server = new FakeServer(404);
        await Updater.CheckAtUserRequest();
        Assert.True(Updater.IsReady);
        // A 404 still leaves the updater ready, with the check error as LastError.
        Assert.Equal(Loc.T("upd.errorCheck"), Updater.LastError);
    }
}
