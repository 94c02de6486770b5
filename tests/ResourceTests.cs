// Resources: the cache, the download manager and the loader, as the world objects use them.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

[Collection("App")]
public class ResourceTests
{
    /// <summary>
    /// Each test boots against a client.conf whose maxdl is passed in, 0 by default.
    /// </summary>
    static void Start(int maxdl = 0)
    {
        Harness.Conf(maxdl: maxdl);
        Harness.Boot();
        Assert.True(Harness.Until(() => EngineLoop.CurrentScene == "Onboarding"));
    }

    /// <summary>
    /// Until waits until the task finishes, and then its result is returned.
    /// </summary>
    static T Wait<T>(Task<T> task)
    {
        Assert.True(Harness.Until(() => task.IsCompleted));
        return task.Result;
    }

    [Fact]
    public void Cache_DownloadsAUrlOnce_ThenServesItFromTheCache_AndTheLoaderDecodesIt()
    {
        Start();
        // A new query string on every run gives a URL that no earlier run has cached, so the first
        // call has to download it.
        string query = "?miss=" + Guid.NewGuid().ToString("N");
        var png = new Uri(Harness.Files + "blank.png" + query);
        Uri local = Wait(Services.Get().ResourceCache().GetResourceURI(png, null));
        Assert.True(local.IsFile);
        Assert.True(File.Exists(local.LocalPath));
        // The backend logs a request after answering it.
        Assert.True(Harness.Until(() => Harness.Requests("/files/blank.png" + query) == 1));
        // A second call returns the same local URI, and the backend's request count stays at 1.
        Assert.Equal(local, Wait(Services.Get().ResourceCache().GetResourceURI(png, null)));
        Assert.Equal(1, Harness.Requests("/files/blank.png" + query));

        Texture2D texture = Wait(Services.Get().ResourceLoader().LoadTexture2D(local));
        Assert.Equal(64, texture.width);
        Assert.Equal(32, texture.height);
        Uri wav = Wait(Services.Get().ResourceCache().GetResourceURI(new Uri(Harness.Files + "tone.wav" + query), null));
        AudioClip clip = Wait(Services.Get().ResourceLoader().LoadAudioClip(wav));
        // 2000 samples lasting 0.25 s means a rate of 8000 Hz.
        Assert.Equal(2000, clip.samples);
        Assert.Equal(0.25f, clip.length, 3);
    }

    [Fact]
    public void Cache_OfflineAndNotCached_Fails_ButACachedUrlIsStillServed()
    {
        Start();
        var cached = new Uri(Harness.Files + "blank.png?offline=" + Guid.NewGuid().ToString("N"));
        // The first URL is fetched while online, so it is already cached when the cache goes
        // offline.
        Wait(Services.Get().ResourceCache().GetResourceURI(cached, null));
        Services.Get().ResourceCache().SetOnline(false);
        Assert.True(Wait(Services.Get().ResourceCache().GetResourceURI(cached, null)).IsFile);
        // This URL has never been fetched, so offline there is nothing to serve.
        Task<Uri> missing = Services.Get().ResourceCache().GetResourceURI(new Uri(Harness.Files + "blank.png?" + Guid.NewGuid().ToString("N")), null);
        Assert.True(Harness.Until(() => missing.IsCompleted));
        // The failure arrives as a faulted task, not as an exception thrown by the call itself.
        Assert.True(missing.IsFaulted);
    }

    [Fact]
    public void Download_KeepsToTheSpeedCap()
    {
        Start(maxdl: 1000);
        var watch = Stopwatch.StartNew();
        Task<Uri> task = Services.Get().ResourceCache().GetResourceURI(new Uri(Harness.Files + "tone.wav?cap=" + Guid.NewGuid().ToString("N")), null);
        Assert.True(Harness.Until(() => task.IsCompleted));
        Assert.True(task.IsCompletedSuccessfully);
        // With the file at 2044 bytes and a cap of 1000, the download should take about 2044 /
        // 1000 ≈ 2.04 s, just above the lower bound of 1.9.
        Assert.InRange(watch.Elapsed.TotalSeconds, 1.9, 6.0);
        // Even with the cap, the whole file is written.
        Assert.Equal(2044, new FileInfo(task.Result.LocalPath).Length);
    }
}
