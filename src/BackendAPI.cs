using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Manages communication between the game server (Backend) and its
/// clients (frontends and game servers).
///
/// This class is NOT thread-safe and all invocations must happen on the main thread.
/// </summary>
public class BackendAPI
{
    // The HTTP client.
    private readonly HTTPAPIClient client;

    /// <summary>
    /// Creates a new API for the backend at the specific URI.
    /// </summary>
    /// <param name="uri">The base URI of the backend REST API server.</param>
    public BackendAPI(string uri)
    {
        // Every request made through this instance resolves its relative path against this base
        // URI.
        client = new HTTPAPIClient(uri);
    }

    /// <summary>
    /// Pings the backend.
    /// </summary>
    /// <param name="onPingSuccess">The action to invoke upon success.</param>
    /// <param name="onFailure">The action to invoke upon failure.</param>
    public void Ping(
        System.Action<long, Contract.PingResponse> onPingSuccess,
        System.Action<long, string, string> onFailure = null
    )
    {
        // The success callback receives the HTTP status code and the parsed response; the failure
        // callback is optional and may be null.
        client.Get(
            "info",
            onPingSuccess,
            onFailure
        );
    }

    /// <summary>
    /// Authenticates a user by password. The user name is appended to the path as is, without
    /// escaping, so it must be a valid path segment.
    /// </summary>
    public void AuthenticateUser(
        string user,
        string password,
        System.Action<long, Contract.AuthInfoResponse> onSuccess,
        System.Action<long, string, string> onFailure = null
    )
    {
        // The password goes in the request body, not in the URL.
        client.Post(
            "user/" + user + "/auth",
            onSuccess,
            onFailure,
            new Dictionary<string, string> { { "password", password } }
        );
    }

    /// <summary>
    /// Fetches a user profile. The bearer token comes from a previous authentication, and an empty
    /// token still sends a "Bearer " header.
    /// </summary>
    public void GetUserProfile(
        string user,
        string bearer,
        System.Action<long, Contract.UserInfoResponse> onSuccess,
        System.Action<long, string, string> onFailure = null
    )
    {
        client.Get(
            "user/" + user,
            onSuccess,
            onFailure,
            requestHeader: new Dictionary<string, string> {
                { "Authorization", "Bearer " + bearer },
            }
        );
    }

    /// <summary>
    /// Lists the worlds visible to the bearer token holder.
    /// </summary>
    public void GetWorlds(
        string bearer,
        System.Action<long, Contract.WorldListResponse> onSuccess,
        System.Action<long, string, string> onFailure = null
    )
    {
        client.Get(
            "worlds",
            onSuccess,
            onFailure,
            requestHeader: new Dictionary<string, string> {
                { "Authorization", "Bearer " + bearer },
            }
        );
    }

    /// <summary>
    /// Lists the asset collections visible to the bearer token holder.
    /// </summary>
    public void GetCollections(
        string bearer,
        System.Action<long, Contract.CollectionListResponse> onSuccess,
        System.Action<long, string, string> onFailure = null
    )
    {
        client.Get(
            "collections",
            onSuccess,
            onFailure,
            requestHeader: new Dictionary<string, string> {
                { "Authorization", "Bearer " + bearer },
            }
        );
    }

    /// <summary>
    /// Asks what access the bearer token holder has to a single world.
    /// </summary>
    public void GetWorldAccess(
        string bearer,
        string worldId,
        System.Action<long, Contract.WorldAccessResponse> onSuccess,
        System.Action<long, string, string> onFailure = null
    )
    {
        // Unlike the other paths, this one starts with a slash, so how it joins the base URI
        // depends on the HTTP client.
        client.Get(
            "/me/access/world/" + worldId,
            onSuccess,
            onFailure,
            requestHeader: new Dictionary<string, string> {
                { "Authorization", "Bearer " + bearer },
            }
        );
    }


    /// <summary>
    /// Shapes of the JSON bodies the backend returns. Field names must match the JSON keys exactly,
    /// because they are bound by name.
    /// </summary>
    public static class Contract
    {

        /// <summary>
        /// Base class of all responses.
        /// </summary>
        public abstract class BaseResponse
        {
            /// <summary>
            /// Status code and message sent with every response, whether it succeeded or failed.
            /// </summary>
            public string code;
            public string message;
        }

        /// <summary>
        /// Base class of all responses with a JSON payload.
        /// </summary>
        /// <typeparam name="T">The type of the data field in the JSON payload.</typeparam>
        public abstract class BaseResponseWithData<T> : BaseResponse
        {
            /// <summary>
            /// Null when the payload has no "data" field.
            /// </summary>
            public T data;
        }

        /// <summary>
        /// A standard response from the backend.
        /// </summary>
        public class StandardResponse : BaseResponse
        {
        }

        /// <summary>
        /// A response containing backend ping information.
        /// </summary>
        public class PingResponse : BaseResponseWithData<BackendInfo>
        {
        }

        /// <summary>
        /// A response containing an authentication token.
        /// </summary>
        public class AuthInfoResponse : BaseResponseWithData<AuthInfo>
        {
        }

        /// <summary>
        /// A response containing information about a user.
        /// </summary>
        public class UserInfoResponse : BaseResponseWithData<UserInfo>
        {
        }

        /// <summary>
        /// A response containing a list of worlds.
        /// </summary>
        public class WorldListResponse : BaseResponseWithData<WorldInfoSummary[]>
        {
        }

        /// <summary>
        /// A response containing information about a world.
        /// </summary>
        public class WorldInfoResponse : BaseResponseWithData<WorldInfoFull>
        {
        }

        /// <summary>
        /// A response containing a list of asset collections.
        /// </summary>
        public class CollectionListResponse : BaseResponseWithData<CollectionInfo[]>
        {
        }

        /// <summary>
        /// A response containing a list of assets.
        /// </summary>
        public class AssetListResponse : BaseResponseWithData<AssetInfo[]>
        {
        }

        /// <summary>
        /// A response carrying the caller's access level for one world.
        /// </summary>
        public class WorldAccessResponse : BaseResponseWithData<WorldAccessInfo>
        {
        }

        /// <summary>
        /// Information about the backend instance.
        /// </summary>
        [System.Serializable]
        public class BackendInfo
        {
            /// Version number
            public string ver;

            /// Host name
            public string host;

            /// Time zone
            public string tz;

            /// Current time
            public string now;
        }

        /// <summary>
        /// The token in "auth" is what the other calls pass as the bearer.
        /// </summary>
        [System.Serializable]
        public class AuthInfo
        {
            public string auth;
        }

        [System.Serializable]
        public class UserInfo : com.jalbero.jm.auth.AuthUser
        {
            public string email;
            public string alias;
            public string name_first;
            public string name_last;
            public string organization;
            public int access;
            public long registered_on;
            public long last_seen_on;
            public long last_seen_ip;

            /// <summary>
            /// The display name is the alias, so it can be null or empty if the user never set one.
            /// </summary>
            public string GetDisplayName()
            {
                return alias;
            }

            public string GetEmail()
            {
                return email;
            }

            /// <summary>
            /// The e-mail address doubles as the unique id, so two accounts must never share one.
            /// </summary>
            public string GetUId()
            {
                return email;
            }
        }

        [System.Serializable]
        public class WorldInfoSummary
        {
            public string uuid;
            public string name;
            public string description;
            public string owner;
            public string host;
            public int port;
            public string home;
            /// <summary>
            /// The lobby treats a world as running only when this is exactly 1.
            /// </summary>
            public int up;
        }

        [System.Serializable]
        public class WorldInfoFull
        {
            public string uuid;
            public string name;
            public string description;
            public string owner;
            public string host;
            public int port;
            public string home;
            /// <summary>
            /// Holds the last-seen time as an int, unlike the long timestamps in UserInfo.
            /// </summary>
            public int lastSeenOn;
        }

        [System.Serializable]
        public class CollectionInfo
        {
            public string uri;
            public string name;
            public string description;
            public string organization;
            public string curator;
            public string contact;
            public string homepage;
            public LicenseInfo license;
        }

        [System.Serializable]
        public class AssetInfo
        {
            public string title;
            public string assetID;
            public string description;
            public string author;
            public string contentType;
            public string homepage;
            public string assetURI;
            public string previewURI;
            public float scale;
            public LicenseInfo license;
        }

        [System.Serializable]
        public class WorldAccessInfo
        {
            public string access;
        }

        [System.Serializable]
        public class LicenseInfo
        {
            public string title;
            public string text;
            public string url;
        }
    }
}
