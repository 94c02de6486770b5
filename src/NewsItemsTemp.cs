/*
 * Shows the first three RSS items under a heading. A background thread waits two seconds, fetches
 * the feed from the configured news URL, and swaps in the new list. OnGUI reads that list under
 * the same lock.
 */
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
        string url = Services.Get().Config().Get<string>("news", "url");
        (new Thread(NewsItemsReader)).Start(url);
    }

    protected void OnGUI()
    {
        RectTransform rt = (RectTransform)(transform);
        // The area starts at a fixed offset of 110,110 and takes the RectTransform's size minus 20
        // on each axis.
        GUILayout.BeginArea(new Rect(110, 110, rt.sizeDelta.x - 20, rt.sizeDelta.y - 20));
        GUILayout.BeginVertical(GUILayout.ExpandWidth(true));
        GUILayout.Label("<b>Latest News</b>");
        GUILayout.Space(5);
        lock (itemsLock) {
            // More than two items are needed. A feed with one or two items keeps showing the
            // waiting text.
            if (items.Count > 2) {
                GUILayout.Label("<color='#AAAAAA'>" +  FormatDate(items[0].pubDate) + "</color> " + items[0].title);
                GUILayout.Label("<color='#AAAAAA'>" +  FormatDate(items[1].pubDate) + "</color> " + items[1].title);
                GUILayout.Label("<color='#AAAAAA'>" +  FormatDate(items[2].pubDate) + "</color> " + items[2].title);
            } else {
                GUILayout.Label("<color='#AAAAAA'>Fetching, please wait...</color>");
            }
        }
        GUILayout.EndVertical();
        GUILayout.EndArea();
    }

    // The date as the feed gave it when it is missing or cannot be parsed.
    private static string FormatDate(string pubDate)
    {
        // The "f" format gives the full date with short time in the current culture.
        return DateTime.TryParse(pubDate, out DateTime date) ? date.ToString("f") : pubDate;
    }

    private void NewsItemsReader(object url)
    {
        Thread.Sleep(2000);
        RSSReader reader = new RSSReader((string) url);
        List<RSSReader.item> fetched = reader.GetRSSItems();
        lock (itemsLock) {
            // The whole list is replaced rather than filled in place, so OnGUI never sees a
            // half-built list.
            this.items = fetched;
            Debug.Log("LOBBY fetch RSS done");
        }
    }
}
