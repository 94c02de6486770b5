// Stand-in for Netcode for GameObjects (Unity.Netcode): no server; the world server's part runs in-process and an RPC is a plain call.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkConfig
    {
        public bool ConnectionApproval;
        public NetworkTransport NetworkTransport;
        public GameObject PlayerPrefab;
    }

    public abstract class NetworkTransport : MonoBehaviour { }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }

        public NetworkConfig NetworkConfig = new NetworkConfig();
        /// <summary>
        /// Always 0, the id Netcode gives the server, so the local client also owns everything made
        /// with Spawn() and counts as owner of server objects.
        /// </summary>
        public ulong LocalClientId => 0;
        public bool IsClient { get; private set; }
        /// <summary>
        /// Fixed to false: this stub has no server or host mode.
        /// </summary>
        public bool IsServer => false;
        public bool IsHost => false;
        public bool IsListening { get; private set; }
        public event Action<ulong> OnClientConnectedCallback;

        protected void Awake() => Singleton = this;

        protected void OnDestroy()
        {
            if (Singleton == this)
            {
                Singleton = null;
            }
        }

        // Connects at once: the connection is reported now, the local player is spawned at the end of the frame.
        public bool StartClient()
        {
            if (IsListening)
            {
                Debug.LogWarning("Cannot start Client while an instance is already running");
                return false;
            }
            Singleton = this;
            IsClient = IsListening = true;
            var transport = NetworkConfig.NetworkTransport as Transports.UTP.UnityTransport;
            Debug.Log("NETCODE client connected to " + (transport == null ? "?" : transport.ConnectionData.Address + ":" + transport.ConnectionData.Port));
            OnClientConnectedCallback?.Invoke(LocalClientId);
            EngineLoop.AtEndOfFrame(() =>
            {
                if (IsListening && NetworkConfig.PlayerPrefab != null)
                {
                    Instantiate(NetworkConfig.PlayerPrefab).GetComponent<NetworkObject>().SpawnAsPlayerObject(LocalClientId);
                }
            });
            return true;
        }

        /// <summary>
        /// Only clears the flags: spawned objects stay spawned and are not destroyed, unlike
        /// Netcode's shutdown.
        /// </summary>
        public void Shutdown() => IsClient = IsListening = false;
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong OwnerClientId { get; private set; }
        public bool IsPlayerObject { get; private set; }
        public bool IsSpawned { get; private set; }
        public bool IsOwner => OwnerClientId == NetworkBehaviour.LocalClientId;
        public bool IsLocalPlayer => IsOwner && IsPlayerObject;

        /// <summary>
        /// Any caller may spawn and destroyWithScene is ignored; Netcode lets only the server spawn
        /// and throws on a client.
        /// </summary>
        public void Spawn(bool destroyWithScene = false) => DoSpawn(0, false);
        public void SpawnWithOwnership(ulong clientId, bool destroyWithScene = false) => DoSpawn(clientId, false);
        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false) => DoSpawn(clientId, true);

        // A client receives the spawn after the server's RPC has set the variables: OnNetworkSpawn waits for the frame's end.
        void DoSpawn(ulong owner, bool player)
        {
            OwnerClientId = owner;
            IsPlayerObject = player;
            EngineLoop.AtEndOfFrame(() =>
            {
                if (this != null && !IsSpawned)
                {
                    IsSpawned = true;
                    ForEachBehaviour(b => b.OnNetworkSpawn());
                }
            });
        }

        public void Despawn(bool destroy = true)
        {
            if (IsSpawned)
            {
                IsSpawned = false;
                ForEachBehaviour(b => b.OnNetworkDespawn());
            }
            if (destroy)
            {
                Destroy(gameObject);
            }
        }

        void ForEachBehaviour(Action<NetworkBehaviour> call)
        {
            foreach (NetworkBehaviour b in GetComponentsInChildren<NetworkBehaviour>())
            {
                try
                {
                    call(b);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        internal static ulong LocalClientId => Unity.Netcode.NetworkManager.Singleton != null ? Unity.Netcode.NetworkManager.Singleton.LocalClientId : 0;

        public NetworkObject NetworkObject => gameObject == null ? null : GetComponentInParent<NetworkObject>();
        public NetworkManager NetworkManager => Unity.Netcode.NetworkManager.Singleton;
        public ulong OwnerClientId => NetworkObject != null ? NetworkObject.OwnerClientId : 0;
        public bool IsOwner => OwnerClientId == LocalClientId;
        public bool IsLocalPlayer => IsOwner && NetworkObject != null && NetworkObject.IsPlayerObject;
        public bool IsServer => false;
        /// <summary>
        /// True even before StartClient and after Shutdown; Netcode reports false when not
        /// connected.
        /// </summary>
        public bool IsClient => true;
        public bool IsHost => false;
        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;

        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
    }

    public enum NetworkVariableReadPermission { Everyone, Owner }
    public enum NetworkVariableWritePermission { Server, Owner }

    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);

        public OnValueChangedDelegate OnValueChanged;
        T value;

        /// <summary>
        /// The permissions are ignored, so any side may write Value and fire OnValueChanged;
        /// Netcode refuses a write without write permission.
        /// </summary>
        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            this.value = value;
        }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                {
                    return;
                }
                T previous = this.value;
                this.value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    // Refers to a NetworkObject. The engine also asks that it be spawned; here a spawn completes at the frame's end,
    // after the server RPC that spawned it has already passed it on, so that is not checked.
    public struct NetworkObjectReference
    {
        readonly NetworkObject networkObject;

        public NetworkObjectReference(NetworkObject networkObject)
        {
            if (networkObject == null)
            {
                throw new ArgumentNullException(nameof(networkObject));
            }
            this.networkObject = networkObject;
        }

        public NetworkObjectReference(GameObject gameObject)
        {
            if (gameObject == null)
            {
                throw new ArgumentNullException(nameof(gameObject));
            }
            networkObject = gameObject.GetComponent<NetworkObject>();
            if (networkObject == null)
            {
                throw new ArgumentException("Cannot create NetworkObjectReference from GameObject without a NetworkObject component.");
            }
        }

        public static implicit operator NetworkObjectReference(NetworkObject networkObject) => new NetworkObjectReference(networkObject);
        public static implicit operator NetworkObjectReference(GameObject gameObject) => new NetworkObjectReference(gameObject);
        public static implicit operator NetworkObject(NetworkObjectReference reference) => reference.networkObject;
        public static implicit operator GameObject(NetworkObjectReference reference) => reference.networkObject == null ? null : reference.networkObject.gameObject;
    }

    public enum SendTo { Owner, NotOwner, Server, NotServer, Me, NotMe, Everyone, ClientsAndHost }
    public enum RpcInvokePermission { Server, Owner, Everyone }

    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public SendTo Target;
        public RpcInvokePermission InvokePermission { get; set; }
        public RpcAttribute(SendTo target) { Target = target; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership { get; set; } = true;
    }
}

namespace Unity.Netcode.Components
{
    /// <summary>
    /// Empty here: the transform is never synchronized and OnIsServerAuthoritative is never called.
    /// </summary>
    public class NetworkTransform : NetworkBehaviour
    {
        protected virtual bool OnIsServerAuthoritative() => true;
    }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : NetworkTransport
    {
        public struct ConnectionAddressData
        {
            public string Address;
            public ushort Port;
            public string ServerListenAddress;
        }

        public ConnectionAddressData ConnectionData;

        public void SetConnectionData(string ipv4Address, ushort port, string listenAddress = null) =>
            ConnectionData = new ConnectionAddressData { Address = ipv4Address, Port = port, ServerListenAddress = listenAddress };
    }
}
