using System.Collections.Generic;
using System.Threading;
using System;
using ModernProgramming;
using UnityEngine;

public class NewsItemsTemp : MonoBehaviour
{
    private List<RSSReader.item> items = new List<RSSReader.item>();
    private readonly object itemsLock = new object();

    protected void Start()
    {
        // Fetched on a worker thread so the RSS download does not block the main thread.
        string url = Services.Get().Config().Get<string>("news", "url");
        (new Thread(NewsItemsReader)).Start(url);
    }

    /// <summary>
    /// Runs on the main thread while the reader thread may replace items, so access goes through
    /// the lock.
    /// </summary>
    protected void OnGUI()
    {
        RectTransform rt = (RectTransform)(transform);
        GUILayout.BeginArea(new Rect(110, 110, rt.sizeDelta.x - 20, rt.sizeDelta.y - 20));
        GUILayout.BeginVertical(GUILayout.ExpandWidth(true));
        GUILayout.Label("<b>Latest News</b>");
        GUILayout.Space(5);
        lock (itemsLock) {
            // Headlines appear only once more than two items exist; with two or fewer it keeps
            // showing the waiting text.
            if (items.Count > 2) {
                // Throws if pubDate is null or in a format DateTime cannot parse.
                GUILayout.Label("<color='#AAAAAA'>" +  DateTime.Parse(items[0].pubDate).ToString("f") + "</color> " + items[0].title);
                GUILayout.Label("<color='#AAAAAA'>" +  DateTime.Parse(items[1].pubDate).ToString("f") + "</color> " + items[1].title);
                GUILayout.Label("<color='#AAAAAA'>" +  DateTime.Parse(items[2].pubDate).ToString("f") + "</color> " + items[2].title);
            } else {
                GUILayout.Label("<color='#AAAAAA'>Fetching, please wait...</color>");
            }
        }
        GUILayout.EndVertical();
        GUILayout.EndArea();
    }

    private void NewsItemsReader(object url)
    {
        // Delays the fetch by 2 seconds after startup.
        Thread.Sleep(2000);
        RSSReader reader = new RSSReader((string) url);
        List<RSSReader.item> fetched = reader.GetRSSItems();
        lock (itemsLock) {
            // The whole list is swapped under the lock, so OnGUI never sees a half-filled list.
            this.items = fetched;
            Debug.Log("LOBBY fetch RSS done");
        }
    }
}
