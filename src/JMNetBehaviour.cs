using UnityEngine;
using Unity.Netcode;
using UnityEngine.UIElements;

/// All kinds of avatars are managed by this class.
/// 1. Client-owned avatar - Avatar whose ownership is assigned to the NetworkClient that created the avatar (Player)
/// 2. Server-owned avatar - Avatar whose ownership is assigned to the Server. (NPC)
/// 3. Parent/Child Avatar - Avatar object that has a Avatar object as parent/child.
public abstract class JMNetBehaviour : NetworkBehaviour
{
    /// <summary>
    /// Each hook dispatches on IsServer and IsLocalPlayer; a host running its own player gets both
    /// the server hook and the player hook.
    /// </summary>
    public void Awake()
    {
        CommonAwake();
        if (IsServer)
        {
            ServerAwake();
        }
        // Every instance that is not the local player, including server-owned NPCs, falls through
        // to the Avatar hook.
        if (IsLocalPlayer)
        {
            PlayerAwake();
        }
        else
        {
            AvatarAwake();
        }
    }

    public void Start()
    {
        if (IsServer)
        {
            ServerStart();
        }
        if (IsLocalPlayer)
        {
            PlayerStart();
        }
        else
        {
            AvatarStart();
        }
    }

    public void Update()
    {
        if (IsServer)
        {
            ServerUpdate();
        }
        if (IsLocalPlayer)
        {
            PlayerUpdate();
        }
        else
        {
            AvatarUpdate();
        }
    }

    /// <summary>
    /// Role flags are only reliable once the object has spawned, which makes this the dependable
    /// place to split by role.
    /// </summary>
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        if (IsServer)
        {
            ServerOnNetworkSpawn();
        }
        if (IsLocalPlayer)
        {
            PlayerOnNetworkSpawn();
        }
        else
        {
            AvatarOnNetworkSpawn();
        }
    }

    protected virtual void CommonAwake() { }
    protected virtual void ServerAwake() { }
    protected virtual void PlayerAwake() { }
    protected virtual void AvatarAwake() { }
    protected virtual void ServerStart() { }
    protected virtual void PlayerStart() { }
    protected virtual void AvatarStart() { }
    protected virtual void ServerUpdate() { }
    protected virtual void PlayerUpdate() { }
    protected virtual void AvatarUpdate() { }
    /// <summary>
    /// These defaults call base.OnNetworkSpawn again, after the call already made in
    /// OnNetworkSpawn.
    /// </summary>
    protected virtual void ServerOnNetworkSpawn() {
        base.OnNetworkSpawn();
    }
    protected virtual void PlayerOnNetworkSpawn() {
        base.OnNetworkSpawn();
    }
    protected virtual void AvatarOnNetworkSpawn() {
        base.OnNetworkSpawn();
    }
}
