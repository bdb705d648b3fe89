/*
 * Exercises LicenseService's trial clock, stored token and activation calls against registry
 * values written through Settings and against FakeServer answers. Check reads trialStart and
 * licenseToken and fills LicenseService.Info, Activate calls the server and returns a Loc message,
 * and Release drops the token. xUnit builds a new instance per test, so the constructor gives each
 * test a fresh first start.
 */
using BackupUSB.Licensing;
using Xunit;

namespace BackupUSB.Tests;

public class LicenseServiceTests
{
    public LicenseServiceTests()
    {
        Settings.Set("trialStart", null);
        Settings.Set("licenseToken", null);
    }

    [Fact]
    public async Task FirstStartIsATrialOfThirtyDays()
    {
        await LicenseService.Check();
        Assert.Equal(LicenseStatusKind.Trial, LicenseService.Info.Status.Kind);
        Assert.Equal(30, LicenseService.Info.Status.DaysRemaining);
        Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), Settings.Get("trialStart"));
    }

    [Fact]
    public async Task ExpiredTrialPausesAutomaticBackupsThenLocksAll()
    {
        using var sandbox = new Sandbox();
        sandbox.Write("a.txt", "a");
        var volume = sandbox.Configure(sources: "");
        try
        {
            // Day 31 is past the 30-day trial and leaves 6 days of grace, so the grace has run out
            // by day 38 below; in that window only automatic runs are refused.
            Settings.Set("trialStart", Settings.DaysAgo(31));
            await LicenseService.Check();
            Assert.Equal(LicenseStatusKind.GraceExpired, LicenseService.Info.Status.Kind);
            Assert.Equal(6, LicenseService.Info.Status.DaysRemaining);
            await AppState.Shared.RunBackup(volume.Id, automatic: true);
            Assert.Equal(Loc.T("lic.blocked.auto"), AppState.Shared.Log[0].Message);
            await AppState.Shared.RunBackup(volume.Id);
            Assert.Equal(BackupStatusKind.Done, volume.Status);

            Settings.Set("trialStart", Settings.DaysAgo(38));
            await LicenseService.Check();
            Assert.Equal(LicenseStatusKind.Locked, LicenseService.Info.Status.Kind);
            // The destination is removed first, so its absence afterwards proves that the locked
            // run wrote nothing.
            Directory.Delete(sandbox.Destination, recursive: true);
            await AppState.Shared.RunBackup(volume.Id);
            Assert.Equal(Loc.T("lic.blocked.locked"), AppState.Shared.Log[0].Message);
            Assert.Equal(Loc.T("lic.blocked.locked"), AppState.Shared.LastError);
            Assert.False(Directory.Exists(sandbox.Destination));
        }
        finally
        {
            // LicenseService and AppState are shared statics, so the locked state is undone here
            // for the tests that follow.
            Settings.Set("trialStart", null);
            AppState.Shared.LastError = null;
            await LicenseService.Check();
        }
    }

    [Fact]
    public async Task ATokenNotSignedByTheSellerLeavesTheTrial()
    {
        // Builds a base64url token body with the expected product and key fields but a signature
        // of repeated 'A's, which Check must reject, keeping the Trial state and an empty account.
        var body = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(
            $"{{\"p\":\"{MachineId.ProductName}\",\"k\":\"{MachineId.ExpectedPassword}\",\"e\":\"a@b.c\",\"iat\":0,\"exp\":4102444800}}"))
            .TrimEnd('=').Replace('+', '-').Replace('/', '_');
        Settings.Set("licenseToken", body + "." + new string('A', 86));
        await LicenseService.Check();
        Assert.Equal(LicenseStatusKind.Trial, LicenseService.Info.Status.Kind);
        Assert.Equal("", LicenseService.Info.Account);
    }

    [Theory]
    [InlineData(401, "lic.errCreds")]
    [InlineData(409, "lic.errBound")]
    [InlineData(403, "lic.errNotBuy")]
    [InlineData(429, "lic.errTooMany")]
    public async Task ServerAnswersBecomeTheirMessages(int status, string key)
    {
        // Each status must give the same message whether Activate goes to the activate endpoint
        // or, with moveHere, to swap.
        using var server = new FakeServer(status);
        Assert.Equal(Loc.T(key), await LicenseService.Activate("a@b.c", "secret", moveHere: false));
        Assert.Equal(Loc.T(key), await LicenseService.Activate("a@b.c", "secret", moveHere: true));
        Assert.Equal(new[] { "/backupusb/activate", "/backupusb/swap" }, server.Requests);
    }

    [Fact]
    public async Task ARefusedTokenOrOtherCodeIsAServerError()
    {
        // A 200 whose token fails verification is reported like any other unexpected code, with
        // the status as the message argument.
        using (new FakeServer(200, "{\"token\":\"abc.def\"}"))
            Assert.Equal(Loc.T("lic.errServer", 200), await LicenseService.Activate("a@b.c", "secret", moveHere: false));
        using (new FakeServer(500))
            Assert.Equal(Loc.T("lic.errServer", 500), await LicenseService.Activate("a@b.c", "secret", moveHere: false));
        // Neither answer may leave a token stored; once both servers are closed, BACKUPUSB_SERVER
        // points at a port where nothing answers, which yields the offline message.
        Assert.Null(Settings.Get("licenseToken"));
        Assert.Equal(Loc.T("lic.errOffline"), await LicenseService.Activate("a@b.c", "secret", moveHere: false));
    }

    [Fact]
    public async Task ReleaseDeletesTheTokenButKeepsTheTrialStart()
    {
        Settings.Set("trialStart", Settings.DaysAgo(10));
        Settings.Set("licenseToken", "stored.token");
        LicenseService.Release();
        Assert.Null(Settings.Get("licenseToken"));
        Assert.Equal(Settings.DaysAgo(10), Settings.Get("trialStart"));
        await LicenseService.Check();
        // Release keeps trialStart, so the trial resumes ten days in: 30 − 10 leaves 20.
        Assert.Equal(20, LicenseService.Info.Status.DaysRemaining);
    }
}
