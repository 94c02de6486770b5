using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace com.jalbero.jm.unity.net.curl
{
    /// <summary>
    /// Downloads URLs to files, at most a set number at once and each at most a set number of bytes
    /// a second.
    /// </summary>
    public class CURLDownloadManager : MonoBehaviour
    {
        private static readonly HttpClient client = new HttpClient();

        // One slot per download allowed at once.
        private SemaphoreSlim slots = new SemaphoreSlim(1);

        // Bytes a second each download may take; 0 means no cap.
        private int maxSpeed;

        public void SetMaxConcurrentDownloads(int count)
        {
            slots = new SemaphoreSlim(count);
        }

        public void SetMaxSpeed(int bytesPerSecond)
        {
            maxSpeed = bytesPerSecond;
        }

        /// <summary>
        /// Downloads the URL to the file, with the token as bearer when there is one. Throws when
        /// the response status is not a success.
        /// </summary>
        public async Task Download(Uri url, string path, string token)
        {
            SemaphoreSlim held = slots;
            await held.WaitAsync().ConfigureAwait(false);
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }
                using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    using (Stream input = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (FileStream output = File.Create(path))
                    {
                        byte[] buffer = new byte[8192];
                        long total = 0;
                        System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
                        int read;
                        while ((read = await input.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                        {
                            await output.WriteAsync(buffer, 0, read).ConfigureAwait(false);
                            total += read;
                            // Wait until the bytes so far are within the cap.
                            if (maxSpeed > 0)
                            {
                                TimeSpan due = TimeSpan.FromSeconds((double)total / maxSpeed);
                                if (due > clock.Elapsed)
                                {
                                    await Task.Delay(due - clock.Elapsed).ConfigureAwait(false);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                held.Release();
            }
        }
    }
}
