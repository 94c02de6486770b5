/*
 * Loads a texture or an audio clip from a URI by building the matching UnityWebRequest, awaiting
 * it through Send, and then taking the result from its download handler. Send turns the request's
 * completion into a Task, so a failed request surfaces as an IOException at the await and
 * GetContent is reached only after success.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace com.jalbero.jm.unity.resource
{
    /// <summary>
    /// Loads textures and audio clips through the engine's web requests.
    /// </summary>
    public class ResourceLoader : MonoBehaviour
    {
        public async Task<Texture2D> LoadTexture2D(Uri uri)
        {
            UnityWebRequest request = UnityWebRequestTexture.GetTexture(uri);
            await Send(request);
            return DownloadHandlerTexture.GetContent(request);
        }

        // The audio format follows the file extension.
        public async Task<AudioClip> LoadAudioClip(Uri uri)
        {
            UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(uri, GetAudioType(uri));
            await Send(request);
            return DownloadHandlerAudioClip.GetContent(request);
        }

        // Completes when the request is done; a failed request throws with its error.
        private static Task Send(UnityWebRequest request)
        {
            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
            // The completed event fires once the request ends, whether it succeeded or failed, so
            // result is checked here to pick the outcome.
            request.SendWebRequest().completed += operation =>
            {
                if (request.result == UnityWebRequest.Result.Success)
                {
                    done.SetResult(true);
                }
                else
                {
                    done.SetException(new IOException(request.error));
                }
            };
            return done.Task;
        }

        private static AudioType GetAudioType(Uri uri)
        {
            // The extension is lower-cased first, so "clip.OGG" gives OGGVORBIS, and a query is
            // not part of AbsolutePath, so "a.mp3?x=1" gives MPEG; any other extension, or none,
            // gives UNKNOWN.
            switch (Path.GetExtension(uri.AbsolutePath).ToLowerInvariant())
            {
                case ".wav":
                    return AudioType.WAV;
                case ".ogg":
                    return AudioType.OGGVORBIS;
                case ".mp3":
                    return AudioType.MPEG;
                default:
                    return AudioType.UNKNOWN;
            }
        }
    }
}
