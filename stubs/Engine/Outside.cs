// Stand-in for outside code the client uses (the Outline effect, ToastNotification, ModernProgramming.RSSReader): the called members only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using UnityEngine;

/// <summary>An outline effect; here it only keeps its settings.</summary>
public class Outline : MonoBehaviour
{
    public enum Mode { OutlineAll, OutlineVisible, OutlineHidden, OutlineAndSilhouette, SilhouetteOnly }

    public Mode OutlineMode { get; set; }
    public Color OutlineColor { get; set; } = Color.white;
    public float OutlineWidth { get; set; } = 2f;
}

/// <summary>Toasts are printed, and the last one is kept for the host.</summary>
public static class ToastNotification
{
    public static string Last { get; set; }
    public static string LastStyle { get; set; }

    public static void Show(string text, string style)
    {
        Last = text;
        LastStyle = style;
        Debug.Log("TOAST " + style + ": " + text);
    }
}

namespace ModernProgramming
{
    /// <summary>Downloads an RSS 2.0 feed and reads its items.</summary>
    public class RSSReader
    {
        public class item
        {
            public string title;
            public string link;
            public string description;
            public string pubDate;
        }

        static readonly HttpClient client = new HttpClient();
        readonly string url;

        public RSSReader(string url)
        {
            this.url = url;
        }

        // Blocks while the feed downloads (call it off the main thread); a failure is logged and gives no items.
        public List<item> GetRSSItems()
        {
            try
            {
                string xml = client.GetStringAsync(url).GetAwaiter().GetResult();
                return XDocument.Parse(xml).Descendants("item").Select(e => new item
                {
                    title = (string)e.Element("title"),
                    link = (string)e.Element("link"),
                    description = (string)e.Element("description"),
                    pubDate = (string)e.Element("pubDate"),
                }).ToList();
            }
            catch (Exception ex)
            {
                Debug.LogError("RSS feed " + url + " could not be read: " + ex.Message);
                return new List<item>();
            }
        }
    }
}
