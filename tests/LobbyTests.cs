// Log in, world list and join, lobby news.
using System;
using System.IO;
using System.Linq;
using TMPro;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Every test class joins the "App" collection, so xUnit runs them one at a time and never in
/// parallel. They need this because they all drive the same static state: EngineLoop, Services and
/// the last toast.
/// </summary>
[Collection("App")]
public class LobbyTests
{
    [Fact]
    public void Login_WrongPasswordIsRefused_RightOneEntersTheLobby()
    {
        Harness.ToLogin();
        // The status label is looked up once and read all through the test, because the login
        // screen stays loaded until the lobby scene replaces it.
        TMP_Text status = Harness.Find("Status").GetComponent<TMP_Text>();
        Harness.Do("login alice@example.com wrong");
        // The "Logging in..." text is set as soon as the command runs, before the backend answers,
        // so it is checked without waiting.
        Assert.Equal("Logging in...", status.text);
        Assert.True(Harness.Until(() => status.text.StartsWith("Login failed")));
        // A refused login shows the HTTP status, the backend's error code and its message in one
        // line, turns the label red and keeps the player in Onboarding.
        Assert.Equal("Login failed (error 401, AUTH_FAILED: \"Invalid email or password\")", status.text);
        Assert.Equal(Color.red, status.color);
        Assert.Equal("Onboarding", EngineLoop.CurrentScene);

        Harness.Do("login alice@example.com alice123");
        Assert.True(Harness.Until(() => status.text == "Logged in as Alice"));
        Assert.Equal(Color.white, status.color);
        Assert.Equal("success", ToastNotification.LastStyle);
        Assert.Equal("Logged in as Alice", ToastNotification.Last);
        Assert.True(Harness.Until(() => EngineLoop.CurrentScene == "Lobby"));
        // The current user's id is the email used to log in, not the display name shown in the
        // status.
        Assert.Equal("alice@example.com", Services.Get().User().GetCurrentUser().GetUId());

        // The login screen went with its scene, so a later login no longer reaches it.
        ToastNotification.Last = null;
        // The user object is kept so the wait below can tell when the second login has replaced
        // it.
        var user = Services.Get().User().GetCurrentUser();
        Services.Get().User().Login("alice@example.com", "alice123");
        // The wait is on the user swap rather than on a toast, because no toast is expected; the
        // null check after it proves none came.
        Assert.True(Harness.Until(() => Services.Get().User().GetCurrentUser() != user));
        Assert.Null(ToastNotification.Last);
    }

    [Fact]
    public void Lobby_ListsTheWorlds_AndJoinsOnlyARunningOne()
    {
        Harness.ToLobby();
        // The first three children of the world list are the world rows, and each has its name
        // label somewhere below it.
        TMP_Text[] names = Enumerable.Range(0, 3).Select(i => Scenes.WorldList.GetChild(i).GetComponentInChildren<TMP_Text>()).ToArray();
        Assert.Equal(new[] { "Plaza", "Garden", "Docks" }, names.Select(n => n.text));
        // A gray name marks the one world that is not running, and the join below refuses that
        // world.
        Assert.Equal(new[] { Color.white, Color.white, Color.gray }, names.Select(n => n.color));

        Image plaza = Scenes.WorldList.GetChild(0).GetComponent<Image>(), docks = Scenes.WorldList.GetChild(2).GetComponent<Image>();
        // The third row's resting colour is recorded rather than written out, so the hover checks
        // compare against it without depending on its value.
        Color resting = docks.color;
        // Hovering the running world turns it blue, while hovering the world that is not running
        // leaves its colour as it was.
        Harness.Do("hover 1", "hover 3");
        Assert.Equal(Color.blue, plaza.color);
        Assert.Equal(resting, docks.color);
        Harness.Do("leave 1");
        Assert.Equal(resting, plaza.color);

        Harness.Do("join 3");
        // The condition never holds, so this only lets 0.2 of time pass, giving a refused join the
        // chance to act before the checks.
        Harness.Until(() => false, 0.2f);
        Assert.Null(Services.Get().Worlds().world);
        Assert.Equal("Lobby", EngineLoop.CurrentScene);

        Harness.Do("join 1");
        // A join sets the world at once, before the scene switch, and points the Netcode transport
        // at the world server.
        Assert.Equal("w-plaza", Services.Get().Worlds().world.GetUUID());
        var transport = (UnityTransport)Services.Get().Netcode().NetworkConfig.NetworkTransport;
        Assert.Equal("127.0.0.1", transport.ConnectionData.Address);
        Assert.Equal(7777, transport.ConnectionData.Port);
        Assert.True(Harness.Until(() => EngineLoop.CurrentScene == "World"));
    }

    [Fact]
    public void LobbyNews_ShowsFetchingThenTheThreeNewestHeadlines()
    {
        Harness.ToLobby();
        // A condition that never holds lets a short time pass, so the placeholder label is drawn
        // before the news fetch returns.
        Harness.Until(() => false, 0.1f);
        Assert.Contains("<color='#AAAAAA'>Fetching, please wait...</color>", GUILayout.Labels);
        // The list ends with four labels: a heading, then the three newest headlines, each after a
        // grey-coloured prefix.
        Assert.True(Harness.Until(() => GUILayout.Labels.Count == 4));
        Assert.Equal("<b>Latest News</b>", GUILayout.Labels[0]);
        Assert.EndsWith("</color> Plaza reopens after maintenance", GUILayout.Labels[1]);
        Assert.EndsWith("</color> New benches in the Garden", GUILayout.Labels[2]);
        Assert.EndsWith("</color> Docks closed for repairs", GUILayout.Labels[3]);
        Assert.Contains("2026", GUILayout.Labels[1]);
    }

    [Fact]
    public void LobbyNews_ShowsAnUndatedHeadlineWithoutADate()
    {
        // This backend gets a port of its own, so its edited news feed runs beside the shared
        // backend without replacing it.
        int port = Harness.Port + 4;
        Directory.CreateDirectory("undated/files");
        // The copy follows the layout of the build output, with data.json beside files/news.xml,
        // and the feed loses one pubDate element.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "data.json"), "undated/data.json", true);
        File.WriteAllText("undated/files/news.xml", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "files", "news.xml"))
            .Replace("<pubDate>Mon, 07 Dec 2026 10:00:00 GMT</pubDate>", ""));
        Harness.StartBackend(port, "undated/data.json");
        try
        {
            Harness.ToLobby(port: port);
            Assert.True(Harness.Until(() => GUILayout.Labels.Count == 4));
            // With no date, the grey colour tag is left empty, but the headline still follows it.
            Assert.Equal("<color='#AAAAAA'></color> Plaza reopens after maintenance", GUILayout.Labels[1]);
            // The next headline keeps its date, so only the undated item is shown without one.
            Assert.Contains("2026", GUILayout.Labels[2]);
        }
        finally
        {
            // The extra backend is stopped even when an assertion fails, so its port is free for
            // later tests.
            Harness.StopBackend(port);
        }
    }
}
