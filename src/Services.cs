/*
 * Holds the application's service components as a singleton and starts them in a fixed order,
 * reporting progress to listeners. Awake registers the instance. Init then loads client.conf,
 * builds the backend API client and pings the backend. Only a successful ping with a compatible
 * version goes on to InitWorlds and then InitServices. Each failing stage fires its own listener
 * event and stops, so per Init call at most one error event or InitializationComplete follows
 * InitializationStarted.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

using com.jalbero.jm.unity.net.curl;
using com.jalbero.jm.unity.resource;

using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

/// <summary>
/// Unity adds each listed component when Services is added to a GameObject, so the GetComponent
/// calls in InitWorlds and InitServices find them on the same object.
/// </summary>
[RequireComponent(typeof(WorldService))]
[RequireComponent(typeof(AccessControlService))]
[RequireComponent(typeof(BackendService))]
[RequireComponent(typeof(NetworkManager))]
[RequireComponent(typeof(NotificationsService))]
[RequireComponent(typeof(InputService))]
[RequireComponent(typeof(DownloadManagerService))]
[RequireComponent(typeof(ResourceCacheService))]
[RequireComponent(typeof(ResourceLoaderService))]
[RequireComponent(typeof(UserService))]

public class Services : MonoBehaviour
{
    public enum Platform {
        CLIENT,
        SERVER
    }

    /// <summary>
    /// Callbacks for the stages of Init. Listeners must be added before Init is called to receive
    /// InitializationStarted.
    /// </summary>
    public interface ServicesListener
    {
        void InitializationStarted();
        void ConfigError();
        void BackendClientInitError();
        void BackendAccessError();
        void VersionError();
        void WorldInfoError();
        void ServiceInitError(Exception ex);
        void InitializationComplete();
    }

    /// <summary>
    /// Set in Awake, so Get returns null before that; a later Awake on another Services instance
    /// replaces it.
    /// </summary>
    private static Services inst;

    private Platform platform;

    private readonly List<ServicesListener> listeners = new List<ServicesListener>();

    public bool netcodeReady = false;

    private NetworkManager netcode;
    private LoggerService logger;

    private AccessControlService accessControl;

    private BackendAPI api;
    private ConfigurationService config;
    private WorldService worlds;
    private BackendService backend;

    private NotificationsService notifications;
    private InputService input;

    private DownloadManagerService downloadManager;
    private ResourceCacheService resourceCache;
    private ResourceLoaderService resourceLoader;
    private UserService user;

    public void AddListener(ServicesListener listener)
    {
        listeners.Add(listener);
    }

    public void RemoveListener(ServicesListener listener)
    {
        listeners.Remove(listener);
    }

    public static Services Get() {
        return inst;
    }

    public ConfigurationService Config() {
        return config;
    }

    public WorldService Worlds()
    {
        return worlds;
    }

    public AccessControlService AccessControl()
    {
        return accessControl;
    }

    public BackendService Backend()
    {
        return backend;
    }

    public NetworkManager Netcode()
    {
        return netcode;
    }

    public LoggerService Log() {
        return logger;
    }

    public Platform GetPlatform() {
        return platform;
    }

    public NotificationsService Notifications() {
        return notifications;
    }

    public InputService Input()
    {
        return input;
    }

    public DownloadManagerService DownloadManager()
    {
        return downloadManager;
    }

    public ResourceCacheService ResourceCache()
    {
        return resourceCache;
    }

    public ResourceLoaderService ResourceLoader()
    {
        return resourceLoader;
    }

    public UserService User()
    {
        return user;
    }

    /// <summary>
    /// The stages up to the ping run directly and return on failure; the version check and all
    /// service start-up continue inside the ping callbacks.
    /// </summary>
    public void Init() {
        FireInitializationStarted();

        try {
            // A missing file, a line without '=', a repeated key, or a framerate that is missing
            // or not an int all end up here as ConfigError.
            config = new ConfigurationService("client.conf");
            config.Refresh();
            Application.targetFrameRate = config.Get<int>("platform", "framerate");
        }
        catch (Exception ex) {
            Debug.Log("SERVICES ERROR config error: " + ex.Source + " " + ex.Message);
            FireConfigError();
            return;
        }

        try {
            // A missing backend.uri key throws ConfigurationException here and is reported as a
            // backend client error, not a config error.
            api = new BackendAPI(config.Get<string>("backend", "uri"));
        }
        catch (Exception ex) {
            Debug.Log("SERVICES ERROR backend API initialization failed: " + ex.Source + " " + ex.Message);
            FireBackendClientInitError();
            return;
        }

        api.Ping(
            (long code, BackendAPI.Contract.PingResponse response) => {

                // The version must start with the prefix checked below, or VersionError fires and
                // worlds are never initialized. This is a plain prefix test, so '4.10' also
                // passes. A throw inside this callback fires no listener event.
                var version = response.data.ver;

                //-------------------
                //-- Update checks --
                //-------------------
                if (!version.StartsWith("4.1")) {
                    Debug.Log("SERVICES ERROR incompatible version");
                    FireVersionError();
                    return;
                }
                InitWorlds();
            },
            (long code, string message, string error) => {
                Debug.Log("SERVICES ERROR backend ping failed");
                FireBackendAccessError();
            }
        );
    }

    /// <summary>
    /// A throw from WorldService.Initialize fires ServiceInitError, as one from InitServices does.
    /// </summary>
    protected void InitWorlds()
    {
        try {
            worlds = GetComponent<WorldService>();
            worlds.Initialize(api);
        }
        catch (Exception ex) {
            Debug.LogException(ex);
            FireServiceInitError(ex);
            return;
        }

        // Reached only when WorldService initialized without throwing; a failure there skips every
        // later service.
        InitServices();
    }

    /// <summary>
    /// Fetches and initializes the remaining components in this order inside one try block. A throw
    /// at any step leaves the later fields unassigned and fires ServiceInitError instead of
    /// InitializationComplete.
    /// </summary>
    protected void InitServices() {
        try {
            accessControl = GetComponent<AccessControlService>();
            accessControl.Initialize(api);

            backend = GetComponent<BackendService>();
            backend.Initialize(api);

            netcode = GetComponent<NetworkManager>();
            // Turns on connection approval in the NetworkManager config, so Netcode connections go
            // through its approval check.
            netcode.NetworkConfig.ConnectionApproval = true;

            notifications = GetComponent<NotificationsService>();
            input = GetComponent<InputService>();

            downloadManager = GetComponent<DownloadManagerService>();
            // The concurrency limit of 2 is fixed here, while the maxdl value comes from the net
            // section; a missing key throws ConfigurationException into the catch below.
            downloadManager.SetMaxConcurrentDownloads(2);
            downloadManager.SetMaxSpeed(config.Get<int>("net", "maxdl"));

            resourceCache = GetComponent<ResourceCacheService>();
            resourceCache.Initialize("c:/impulsecache");
            resourceCache.SetOnline(true);

            resourceLoader = GetComponent<ResourceLoaderService>();

            user = GetComponent<UserService>();
            user.Initialize(api);
        }
        catch (Exception ex) {
            Debug.LogError("SERVICE ERROR " + ex.Source + " " + ex.Message);
            Debug.LogException(ex);
            FireServiceInitError(ex);
            return;
        }

        Debug.Log("SERVICES init complete");
        FireInitializationComplete();
    }

    /// <summary>
    /// Registers this instance for Get and marks it with DontDestroyOnLoad, so it survives scene
    /// changes; the platform is always set to CLIENT.
    /// </summary>
    protected void Awake() {
        DontDestroyOnLoad(this);

        platform = Platform.CLIENT;
        Debug.Log("PLATFORM client");

        inst = this;
    }

    /// <summary>
    /// Each Fire method walks listeners in registration order; adding or removing a listener inside
    /// a callback makes the enumeration throw.
    /// </summary>
    protected void FireInitializationStarted() {
        foreach (var it in listeners) {
            it.InitializationStarted();
        }
    }

    protected void FireConfigError() {
        foreach (var it in listeners) {
            it.ConfigError();
        }
    }

    protected void FireBackendClientInitError() {
        foreach (var it in listeners)
        {
            it.BackendClientInitError();
        }
    }

    protected void FireBackendAccessError() {
        foreach (var it in listeners) {
            it.BackendAccessError();
        }
    }

    protected void FireVersionError() {
        foreach (var it in listeners) {
            it.VersionError();
        }
    }

    protected void FireWorldInfoError() {
        foreach (var it in listeners) {
            it.WorldInfoError();
        }
    }

    protected void FireServiceInitError(Exception ex) {
        foreach (var it in listeners) {
            it.ServiceInitError(ex);
        }
    }

    protected void FireInitializationComplete() {
        foreach (var it in listeners) {
            it.InitializationComplete();
        }
    }
}
