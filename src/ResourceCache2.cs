using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace com.jalbero.jm.unity.resource
{
    /// <summary>
    /// Keeps local copies of URLs in a cache folder; a URL not yet cached is downloaded once, while
    /// online.
    /// </summary>
    public class ResourceCache2 : MonoBehaviour
    {
        private string dir;
        private bool online;

        // Downloads in flight by local path, so that requests for the same URL share one.
        private readonly Dictionary<string, Task> downloads = new Dictionary<string, Task>();

        public void Initialize(string dir)
        {
            this.dir = dir;
            Directory.CreateDirectory(dir);
        }

        public void SetOnline(bool online)
        {
            this.online = online;
        }

        /// <summary>
        /// The file URI of the local copy of the URL. Throws when it is not cached and we are
        /// offline, or when its download fails.
        /// </summary>
        public async Task<Uri> GetResourceURI(Uri uri, string token)
        {
            // Named by the URL's hash, with the URL's extension so that loaders know the format.
            string path = Path.GetFullPath(Path.Combine(dir, Hash(uri.AbsoluteUri) + Path.GetExtension(uri.AbsolutePath)));
            Task download;
            lock (downloads)
            {
                if (!downloads.TryGetValue(path, out download) && !File.Exists(path))
                {
                    if (!online)
                    {
                        throw new IOException("Not cached and offline: " + uri);
                    }
                    download = Fetch(uri, path, token);
                    downloads[path] = download;
                }
            }
            if (download != null)
            {
                await download.ConfigureAwait(false);
            }
            return new Uri(path);
        }

        // Downloads to a temporary name and then moves it in place, so a failed download leaves no
        // file.
        private async Task Fetch(Uri uri, string path, string token)
        {
            string temp = path + ".part";
            try
            {
                await Services.Get().DownloadManager().Download(uri, temp, token).ConfigureAwait(false);
                File.Move(temp, path);
            }
            catch (Exception)
            {
                File.Delete(temp);
                throw;
            }
            finally
            {
                lock (downloads)
                {
                    downloads.Remove(path);
                }
            }
        }

        private static string Hash(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
