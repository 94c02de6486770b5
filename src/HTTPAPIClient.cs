using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.Networking;

/// <summary>
/// Sends GET and POST requests to paths under a base URI and parses the JSON bodies. Callbacks run
/// on the main thread.
/// </summary>
public class HTTPAPIClient
{
    // The base URI, ending in a slash, that request paths resolve under.
    private readonly string baseUri;

    public HTTPAPIClient(string baseUri)
    {
        this.baseUri = new Uri(baseUri).AbsoluteUri.TrimEnd('/') + "/";
    }

    public void Get<T>(
        string path,
        Action<long, T> onSuccess,
        Action<long, string, string> onFailure,
        Dictionary<string, string> requestHeader = null)
    {
        Send(UnityWebRequest.Get(baseUri + path.TrimStart('/')), onSuccess, onFailure, requestHeader);
    }

    public void Post<T>(
        string path,
        Action<long, T> onSuccess,
        Action<long, string, string> onFailure,
        Dictionary<string, string> formFields,
        Dictionary<string, string> requestHeader = null)
    {
        Send(UnityWebRequest.Post(baseUri + path.TrimStart('/'), formFields), onSuccess, onFailure, requestHeader);
    }

    /// <summary>
    /// On success the body is parsed into T. On failure the status is 0 when the server was not
    /// reached, and message and error are the body's message and code, or else the transport's
    /// error text.
    /// </summary>
    private void Send<T>(
        UnityWebRequest request,
        Action<long, T> onSuccess,
        Action<long, string, string> onFailure,
        Dictionary<string, string> requestHeader)
    {
        if (requestHeader != null)
        {
            foreach (KeyValuePair<string, string> header in requestHeader)
            {
                request.SetRequestHeader(header.Key, header.Value);
            }
        }
        request.SendWebRequest().completed += operation =>
        {
            if (request.result == UnityWebRequest.Result.Success)
            {
                onSuccess(request.responseCode, JsonConvert.DeserializeObject<T>(request.downloadHandler.text));
            }
            else if (onFailure != null)
            {
                BackendAPI.Contract.StandardResponse body = ParseStandardResponse(request.downloadHandler.text);
                if (body != null && body.message != null)
                {
                    onFailure(request.responseCode, body.message, body.code);
                }
                else
                {
                    onFailure(request.responseCode, request.error, request.error);
                }
            }
        };
    }

    // The body as the backend's standard response, or null when it is not one.
    private static BackendAPI.Contract.StandardResponse ParseStandardResponse(string text)
    {
        try
        {
            return JsonConvert.DeserializeObject<BackendAPI.Contract.StandardResponse>(text);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
