// Test helpers: the backend stand-in in its own process, a working folder with client.conf, and the program
// booted in-process through the example's scenes and commands, as the start command runs it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using Debug = UnityEngine.Debug;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Every test class joins this collection, so the backends stop when the tests are done.
[CollectionDefinition("App")]
public class App : ICollectionFixture<App>, IDisposable
{
    /// <summary>
    /// Runs once after every test in the collection, so all backend processes are killed.
    /// </summary>
    public void Dispose() => Harness.StopAll();
}

public static class Harness
{
    // A port of this run's own, so that no backend left by another run answers.
    public static readonly int Port = 20000 + Environment.ProcessId % 20000;
    /// <summary>
    /// Base URL for files served by this run's own backend.
    /// </summary>
    public static readonly string Files = "http://127.0.0.1:" + Port + "/files/";
    /// <summary>
    /// Holds every stdout line from every backend; it is locked because OutputDataReceived fires on
    /// another thread.
    /// </summary>
    public static readonly List<string> BackendLog = new List<string>();
    private static readonly Dictionary<int, Process> backends = new Dictionary<int, Process>();

    static Harness()
    {
        // Each test process gets its own temp folder as the current directory, so the relative
        // client.conf lands there.
        string dir = Path.Combine(Path.GetTempPath(), "client-tests-" + Environment.ProcessId);
        Directory.CreateDirectory(dir);
        Environment.CurrentDirectory = dir;
        // Kills the backends even if the fixture's Dispose never runs.
        AppDomain.CurrentDomain.ProcessExit += (s, e) => StopAll();
    }

    /// <summary>
    /// ToList copies the keys first, because StopBackend removes entries while they are being
    /// walked.
    /// </summary>
    public static void StopAll() => backends.Keys.ToList().ForEach(StopBackend);

    public static void StartBackend(int port, string dataFile = null)
    {
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Backend.dll"));
        info.ArgumentList.Add(port.ToString());
        if (dataFile != null)
        {
            info.ArgumentList.Add(dataFile);
        }
        Process p = Process.Start(info);
        var ready = new ManualResetEventSlim();
        // The handler is attached before BeginOutputReadLine, so no early output line is missed.
        p.OutputDataReceived += (s, e) =>
        {
            lock (BackendLog)
            {
                // A null line marks the end of the stream and is stored as an empty string.
                BackendLog.Add(e.Data ?? "");
            }
            if (e.Data != null && e.Data.Contains("listening"))
            {
                ready.Set();
            }
        };
        p.BeginOutputReadLine();
        // Fails the test if no line containing "listening" arrives within 30 seconds.
        Assert.True(ready.Wait(30000), "backend did not start");
        backends[port] = p;
    }

    public static void StopBackend(int port)
    {
        // The port must already be a key, otherwise the dictionary indexer throws.
        backends[port].Kill();
        backends[port].WaitForExit();
        backends.Remove(port);
    }

    public static int Requests(string path)
    {
        lock (BackendLog)
        {
            // The trailing space stops a path such as "/a" from also counting requests for "/ab".
            return BackendLog.Count(l => l.StartsWith("BACKEND GET " + path + " "));
        }
    }

    /// <summary>
    /// Starts the default backend on first use, then writes client.conf; a port of 0 points the
    /// client at that default backend, and any other port points it elsewhere.
    /// </summary>
    public static void Conf(int port = 0, string framerate = "60", int maxdl = 0)
    {
        if (!backends.ContainsKey(Port))
        {
            StartBackend(Port);
        }
        string backend = "http://127.0.0.1:" + (port == 0 ? Port : port) + "/";
        File.WriteAllText("client.conf", "platform.framerate = " + framerate + "\nbackend.uri = " + backend
            + "\nnet.maxdl = " + maxdl + "\ninstall.title = Test World\nnews.url = " + backend + "files/news.xml\n");
    }

    // Starts the program at scene Init, as the engine does.
    public static void Boot(string avatar = "NetCharacterController")
    {
        EngineLoop.Reset();
        // Clearing the toast and the log lines means Logged and toast checks only see this boot.
        ToastNotification.Last = null;
        lock (Debug.Lines)
        {
            Debug.Lines.Clear();
        }
        Scenes.Register(avatar);
        EngineLoop.Begin("Init");
    }

    /// <summary>
    /// Steps 1/60 s frames until done is true or the wall-clock limit passes; the short sleep gives
    /// backend threads time to run, and the final call reports the outcome.
    /// </summary>
    public static bool Until(Func<bool> done, float seconds = 10f)
    {
        var watch = Stopwatch.StartNew();
        while (!done() && watch.Elapsed.TotalSeconds < seconds)
        {
            EngineLoop.Frame(1f / 60f);
            Thread.Sleep(1);
        }
        return done();
    }

    public static void Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            Commands.Apply(command);
        }
    }

    public static GameObject Find(string name) => EngineLoop.Objects.FirstOrDefault(g => g.name == name);
    public static bool Active(string name) => Find(name)?.activeInHierarchy ?? false;
    /// <summary>
    /// Returns the first component of type T on any live object, or the default when none has one.
    /// </summary>
    public static T Find<T>() => EngineLoop.Objects.SelectMany(g => g.GetComponents<T>()).FirstOrDefault();
    public static bool Logged(string text)
    {
        lock (Debug.Lines)
        {
            return Debug.Lines.Any(l => l.Contains(text));
        }
    }

    public static void ToLogin(string avatar = "NetCharacterController", int port = 0)
    {
        Conf(port);
        Boot(avatar);
        Assert.True(Until(() => Active("LoginUI")), "login screen");
    }

    public static void ToLobby(string email = "alice@example.com", string password = "alice123", string avatar = "NetCharacterController", int port = 0)
    {
        ToLogin(avatar, port);
        Do("login " + email + " " + password);
        // The lobby counts as ready only once its world list has exactly three children.
        Assert.True(Until(() => EngineLoop.CurrentScene == "Lobby" && Scenes.WorldList.childCount == 3), "lobby");
    }

    public static void ToWorld(string email = "alice@example.com", string password = "alice123", string avatar = "NetCharacterController")
    {
        ToLobby(email, password, avatar);
        Do("join 1");
        Assert.True(Until(() => Find<PlayerVars>() != null && Logged("ACCESS_CONTROL access")), "world");
        // This condition is never true, so it just runs frames for 0.1 s of wall-clock time to let
        // the world settle.
        Until(() => false, 0.1f);
    }
}
