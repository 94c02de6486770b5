// Start-up and backend status in onboarding.
using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

[Collection("App")]
public class StartupTests
{
    [Fact]
    public void StartUp_ReadsConfigPingsBackendAndReachesOnboarding()
    {
        Harness.Conf();
        Harness.Boot();
        Assert.True(Harness.Until(() => EngineLoop.CurrentScene == "Onboarding"));
        Assert.True(Harness.Logged("SERVICES init complete"));
        // Start-up applies the frame rate of 60 from client.conf.
        Assert.Equal(60, Application.targetFrameRate);
        // The bootstrap message stays hidden when start-up succeeds.
        Assert.False(Harness.Active("BootstrapUI"));
    }

    [Theory]
    [InlineData("no client.conf", "Missing or invalid configuration. Please re-install.")]
    [InlineData("bad framerate", "Missing or invalid configuration. Please re-install.")]
    [InlineData("backend down", "Could not reach the service backend. Please try again later.")]
    [InlineData("other version", "This client version is unsupported.")]
    public void StartUp_Failures_ShowTheBootstrapMessage(string fault, string message)
    {
        // The port chooses the case: Port+3 has no backend listening, Port+2 gets the backend with
        // the other version, and every other case uses the shared one. "fast" is the frame rate
        // that is not a number.
        Harness.Conf(fault == "backend down" ? Harness.Port + 3 : fault == "other version" ? Harness.Port + 2 : Harness.Port, fault == "bad framerate" ? "fast" : "60");
        if (fault == "no client.conf")
        {
            // The file is deleted after Conf writes it, so start-up finds no configuration at all.
            File.Delete("client.conf");
        }
        if (fault == "other version")
        {
            Directory.CreateDirectory("v5");
            // The copy changes only the version string, so the backend answers normally but with
            // an unsupported version.
            File.WriteAllText("v5/data.json", File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "data.json")).Replace("\"4.1.2\"", "\"5.0.0\""));
            Harness.StartBackend(Harness.Port + 2, "v5/data.json");
        }
        try
        {
            Harness.Boot();
            Assert.True(Harness.Until(() => Harness.Active("BootstrapUI")));
            // Only the start of the text is checked, so any detail after the message does not
            // matter.
            Assert.StartsWith(message, Harness.Find("BootstrapUI").GetComponent<TMP_Text>().text);
            Assert.Equal("Bootstrap", EngineLoop.CurrentScene);
        }
        finally
        {
            if (fault == "other version")
            {
                Harness.StopBackend(Harness.Port + 2);
            }
        }
    }

    [Fact]
    public void Onboarding_FollowsTheBackendGoingDownAndUp()
    {
        // This backend has a port of its own, so stopping it does not affect the other tests.
        Harness.StartBackend(Harness.Port + 1);
        Harness.Conf(Harness.Port + 1);
        Harness.Boot();
        Assert.True(Harness.Until(() => EngineLoop.CurrentScene == "Onboarding"));
        Assert.True(Harness.Active("EntryPointUI"));
        // The login screen appears only once the backend answers, after the entry screen.
        Assert.True(Harness.Until(() => Harness.Active("LoginUI")));
        Assert.False(Harness.Active("ServiceUnavailableUI"));
        Assert.True(Scenes.Video.isPlaying);

        Harness.StopBackend(Harness.Port + 1);
        // When the backend goes down, the unavailable screen replaces login and the video stops.
        Assert.True(Harness.Until(() => Harness.Active("ServiceUnavailableUI")));
        Assert.False(Harness.Active("LoginUI"));
        Assert.False(Scenes.Video.isPlaying);

        Harness.StartBackend(Harness.Port + 1);
        Assert.True(Harness.Until(() => Harness.Active("LoginUI")));
        // This stop is not in a finally block, so a failed assertion earlier leaves this backend
        // running.
        Harness.StopBackend(Harness.Port + 1);
    }
}
