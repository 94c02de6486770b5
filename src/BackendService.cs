/*
 * Polls a backend API on a fixed interval from Unity's frame loop and reports up/down changes to
 * registered listeners. Initialize must run first. It builds the Pinger from the inspector period
 * and three callbacks. After that, Update forwards each frame to the Pinger while pinging is
 * enabled. The Pinger stores the latest status message and backend info. It calls back only when
 * the up/down state flips, and those calls reach FireBackendStateChange, which notifies each
 * listener in order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BackendService : MonoBehaviour {

    [Header("Pinging")]
    [Space]
    [SerializeField] private bool pinging;
    [SerializeField] [Tooltip("Time between pings, in seconds")]
    private long period;

    private bool initialized;

    private BackendAPI api;

    private Pinger pinger;
    private List<BackendStateListener> listeners;

    /// <summary>
    /// Each call builds a new Pinger and an empty listener list, so listeners added before a second
    /// call are dropped.
    /// </summary>
    public void Initialize(BackendAPI api) {
        initialized = false;
        
        this.api = api;
        pinger = new Pinger(api, period, OnBackendUp, OnBackendDown, OnBackendPing);
        listeners = new List<BackendStateListener>();

        initialized = true;
    }

    /// <summary>
    /// Sends a ping at once, whatever the timer says and even while another ping is outstanding.
    /// Calling it before Initialize throws, because pinger is still null.
    /// </summary>
    public void Ping() {
        pinger.Ping();
    }

    public bool IsUp() {
        return pinger.IsBackendUp();
    }

    public string GetStatus() {
        return pinger.GetStatus();
    }

    public BackendAPI.Contract.BackendInfo GetBackendInfo() {
        return pinger.GetBackendInfo();
    }

    public void Update() {
        if (initialized) {
            if (pinging) {
                pinger.Update();
            }
        }
    }

    private class Pinger {

        public static long MIN_PERIOD = 1;
        private static long TICKS_IN_SECOND = TimeSpan.TicksPerSecond;

        private readonly BackendAPI api;
        private readonly long period;

        private readonly Action onBackendUp;
        private readonly Action onBackendDown;
        private readonly Action onBackendPing;

        /// <summary>
        /// Set while a scheduled ping is outstanding and cleared by the success and failure
        /// callbacks, so Update never starts overlapping pings.
        /// </summary>
        private bool busy;
        private bool isBackendUp;
        /// <summary>
        /// Tick count of the last scheduled ping. It is seeded at construction, so the first ping
        /// waits a full period.
        /// </summary>
        private long then;

        private string status;

        private BackendAPI.Contract.BackendInfo backendInfo;

        public Pinger(BackendAPI api, long period, Action onBackendUp, Action onBackendDown, Action onBackendPing = null) {
            this.api = api;
            this.period = period;
            this.onBackendUp = onBackendUp;
            this.onBackendDown = onBackendDown;
            this.onBackendPing = onBackendPing;
            busy = false;
            isBackendUp = false;
            then = DateTime.Now.Ticks;
            status = null;
            backendInfo = null;
        }

        public bool IsBackendUp() {
            return isBackendUp;
        }

        public string GetStatus() {
            return status;
        }

        public BackendAPI.Contract.BackendInfo GetBackendInfo() {
            return backendInfo;
        }

        public void Ping() {
            busy = true;
            api.Ping(OnPingSuccess, OnPingFailure);
        }

        /// <summary>
        /// Example: a period of 5 gives 5 × 10,000,000 = 50,000,000 ticks, so a ping goes out on
        /// the first frame more than five seconds after the last one. A period below MIN_PERIOD
        /// disables scheduled pings.
        /// </summary>
        public void Update() {
            if (busy) {
                return;
            }

            busy = true;

            if (period < MIN_PERIOD) {
                return;
            }

            long now = DateTime.Now.Ticks;
            if (now - then > period * TICKS_IN_SECOND) {
                api.Ping(OnPingSuccess, OnPingFailure);
                then = now;
            } else {
                busy = false;
            }
        }

        protected void OnPingSuccess(long code, BackendAPI.Contract.PingResponse response) {
            status = response.message;
            backendInfo = response.data;

            if (onBackendPing != null) {
                onBackendPing();
            }

            // The up callback fires only on a down-to-up change. Since isBackendUp starts false,
            // the first successful ping fires it.
            if (!isBackendUp) {
                isBackendUp = true;
                onBackendUp();
            }

            busy = false;
        }

        protected void OnPingFailure(long code, string message, string error) {
            status = message;
            backendInfo = null;

            // The down callback fires only on an up-to-down change, so failures before any success
            // report nothing to listeners.
            if (isBackendUp) {
                isBackendUp = false;
                onBackendDown();
            }

            busy = false;
        }
    }

    public interface BackendStateListener {
        void OnBackendStateChange(bool isBackendUp);
    }

    public void AddBackendListener(BackendStateListener listener) {
        listeners.Add(listener);
    }

    public void RemoveBackendListener(BackendStateListener listener) {
        listeners.Remove(listener);
    }

    protected void OnBackendUp() {
        FireBackendStateChange(true);
    }

    protected void OnBackendDown() {
        FireBackendStateChange(false);
    }

    protected void OnBackendPing() {
    }

    /// <summary>
    /// Iterates the list directly, so a listener that adds or removes a listener inside its
    /// callback makes the enumeration throw.
    /// </summary>
    protected void FireBackendStateChange(bool isBackendUp) {

        foreach (var it in listeners) {
            it.OnBackendStateChange(isBackendUp);
        }
    }
}
