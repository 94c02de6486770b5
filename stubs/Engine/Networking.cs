// Stand-in for UnityEngine.Networking: web requests over one HttpClient (file:// read from disk), completed on the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using StbImageSharp;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        /// <summary>
        /// Every request is bound by HttpClient's default 100-second timeout and ends as a
        /// connection error when it runs out; UnityWebRequest has no timeout unless one is set.
        /// </summary>
        static readonly HttpClient client = new HttpClient();
        readonly string method;
        readonly Dictionary<string, string> form;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public string url { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        /// <summary>
        /// Every request starts with a plain handler here, so data is always filled; Unity's
        /// constructor with url and method leaves downloadHandler null.
        /// </summary>
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();

        public UnityWebRequest(string url, string method, Dictionary<string, string> form = null)
        {
            this.url = url;
            this.method = method;
            this.form = form;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields) => new UnityWebRequest(uri, "POST", formFields);

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation(this);
            Task.Run(async () =>
            {
                (Result result, long code, string error, byte[] data) r = await Fetch();
                if (r.result == Result.Success)
                {
                    string failure = downloadHandler.Process(r.data, url);
                    if (failure != null)
                    {
                        r = (Result.DataProcessingError, r.code, failure, r.data);
                    }
                }
                EngineLoop.Post(() =>
                {
                    downloadHandler.data = r.data;
                    (result, responseCode, error, isDone) = (r.result, r.code, r.error, true);
                    operation.Finish();
                });
            });
            return operation;
        }

        async Task<(Result, long, string, byte[])> Fetch()
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    return File.Exists(uri.LocalPath)
                        ? (Result.Success, 200L, null, File.ReadAllBytes(uri.LocalPath))
                        : (Result.ConnectionError, 0L, "Cannot connect to destination host", null);
                }
                using var message = new HttpRequestMessage(new HttpMethod(method), uri);
                if (form != null)
                {
                    message.Content = new FormUrlEncodedContent(form);
                }
                foreach (KeyValuePair<string, string> header in headers)
                {
                    // Content headers such as Content-Type are refused on the request's own
                    // headers, so they are dropped here, while Unity sends them.
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                using HttpResponseMessage response = await client.SendAsync(message);
                byte[] body = await response.Content.ReadAsByteArrayAsync();
                int code = (int)response.StatusCode;
                if (code >= 400)
                {
                    return (Result.ProtocolError, code, "HTTP/1.1 " + code + " " + response.ReasonPhrase, body);
                }
                return (Result.Success, code, null, body);
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is IOException || ex is UnauthorizedAccessException || ex is TaskCanceledException)
            {
                return (Result.ConnectionError, 0L, "Cannot connect to destination host", null);
            }
            catch (Exception ex)
            {
                return (Result.ConnectionError, 0L, ex.Message, null);
            }
        }

        /// <summary>
        /// Empty here: the request still runs and sets its fields after disposal; Unity's Dispose
        /// frees the request's native resources.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        internal void Finish() => Complete();
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? "" : Encoding.UTF8.GetString(data);

        // Runs on the request's worker thread; returns an error text when the bytes can't be used.
        internal virtual string Process(byte[] bytes, string url) => null;

        internal static string FileName(string url) => Path.GetFileName(new Uri(url).LocalPath);
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        int width, height;
        string name;
        Texture2D texture;

        internal override string Process(byte[] bytes, string url)
        {
            ImageInfo? info = ImageInfo.FromStream(new MemoryStream(bytes));
            if (info == null)
            {
                return "Failed to decode texture";
            }
            (width, height, name) = (info.Value.Width, info.Value.Height, FileName(url));
            return null;
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            var handler = (DownloadHandlerTexture)www.downloadHandler;
            if (handler.texture == null && handler.width > 0)
            {
                // The size and name come from the image header only; no pixels are decoded, unlike
                // Unity's handler, which loads the image into the texture.
                handler.texture = new Texture2D(handler.width, handler.height) { name = handler.name };
            }
            return handler.texture;
        }
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        int channels, frequency, samples;
        string name;
        AudioClip clip;

        public AudioType audioType { get; }

        public DownloadHandlerAudioClip(AudioType audioType) { this.audioType = audioType; }

        // Reads a RIFF/WAVE header: channels, rate and bits from "fmt ", the length from "data".
        internal override string Process(byte[] bytes, string url)
        {
            if (bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
            {
                return "Unsupported audio format (only WAV is decoded here)";
            }
            int bits = 0, dataSize = -1;
            for (int at = 12; at + 8 <= bytes.Length; )
            {
                string id = Encoding.ASCII.GetString(bytes, at, 4);
                int size = BitConverter.ToInt32(bytes, at + 4);
                if (id == "fmt " && at + 24 <= bytes.Length)
                {
                    channels = BitConverter.ToInt16(bytes, at + 10);
                    frequency = BitConverter.ToInt32(bytes, at + 12);
                    bits = BitConverter.ToInt16(bytes, at + 22);
                }
                else if (id == "data")
                {
                    dataSize = Math.Min(size, bytes.Length - at - 8);
                }
                at += 8 + size + (size & 1);
            }
            if (channels <= 0 || bits <= 0 || frequency <= 0 || dataSize < 0)
            {
                return "Failed to decode WAV header";
            }
            samples = dataSize / (channels * ((bits + 7) / 8));
            name = FileName(url);
            return null;
        }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            var handler = (DownloadHandlerAudioClip)www.downloadHandler;
            if (handler.clip == null && handler.frequency > 0)
            {
                // The clip has the header's length and format but no samples, and audioType is
                // ignored; Unity decodes the audio into the clip.
                handler.clip = AudioClip.Create(handler.name, handler.samples, handler.channels, handler.frequency, false);
            }
            return handler.clip;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
        public static UnityWebRequest GetTexture(Uri uri) => GetTexture(uri.AbsoluteUri);
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerAudioClip(audioType) };
        public static UnityWebRequest GetAudioClip(Uri uri, AudioType audioType) => GetAudioClip(uri.AbsoluteUri, audioType);
    }
}
