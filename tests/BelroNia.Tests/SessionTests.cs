/*
 * Covers MinecraftSessionService sign-in, sign-out and silent sign-in after a restart, plus
 * persistence of user settings for TestLauncher instances that share a base path.
 */
using BelroNia.ErrorReporter;
using BelroNia.Sessions;
using CmlLib.Core.Auth.Microsoft;
using XboxAuthNet.OAuth;

namespace BelroNia.Tests;

public class SessionTests
{
    [Fact]
    public async Task SignInNeedsTheGameAndSignOutEndsIt()
    {
        using var server = new TestServer();
        using var launcher = new TestLauncher(server);
        launcher.Setting.AuthenticationHandler = "WebView2";
        var sessions = launcher.Get<MinecraftSessionService>();

        // signed out everywhere, there is no offline session
        await sessions.Signout();
        await Assert.ThrowsAsync<MicrosoftOAuthException>(() => sessions.AuthenticateSilently());
        Assert.Throws<InvalidOperationException>(() => sessions.GetSession());

        // With no game owner profile the interactive sign-in is refused, and the error reporter
        // classifies that failure under the id asserted below.
        JELoginHandler.GameOwnerProfile = null;
        var refused = await Assert.ThrowsAsync<JEAuthException>(() => sessions.AuthenticateInteractively());
        Assert.False(sessions.IsAuthenticated);
        var report = await ErrorReportTests.Initialize(launcher).Report(refused, ErrorContexts.MicrosoftXboxLogin, true);
        Assert.Equal("MinecraftAuthException_NOT_FOUND", report.Id);

        // Once a profile is set, the same call succeeds and the session carries its username.
        JELoginHandler.GameOwnerProfile = ("Alex", Guid.NewGuid().ToString("N"));
        await sessions.AuthenticateInteractively();
        Assert.Equal("Alex", sessions.GetSession().Username);

        // the next start signs in silently
        using var restarted = new TestLauncher(server, basePath: launcher.BasePath);
        var silent = restarted.Get<MinecraftSessionService>();
        await silent.AuthenticateSilently();
        Assert.Equal("Alex", silent.GetSession().Username);

        // Sign-out clears the stored account, so a later silent sign-in fails again.
        await silent.Signout();
        Assert.False(silent.IsAuthenticated);
        await Assert.ThrowsAsync<MicrosoftOAuthException>(() => silent.AuthenticateSilently());
    }

    [Fact]
    public void UserSettingsSurviveARestart()
    {
        using var server = new TestServer();
        string basePath, installId;
        // Disposed at the end of this block, before a second launcher opens the same base path.
        using (var launcher = new TestLauncher(server))
        {
            basePath = launcher.BasePath;
            installId = launcher.Setting.InstallId!;
            launcher.Setting.Xmx = 1234;
        }

        using var restarted = new TestLauncher(server, basePath: basePath);
        Assert.Equal((1234, installId), (restarted.Setting.Xmx, restarted.Setting.InstallId));
        Assert.NotEmpty(installId);

        // A fresh base path gets a new InstallId.
        using var other = new TestLauncher(server);
        Assert.NotEqual(installId, other.Setting.InstallId);
    }
}
