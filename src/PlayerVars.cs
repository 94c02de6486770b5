/*
 * On spawn, registers itself in the shared PlayerData dictionary under its owner's client id,
 * overwriting any earlier entry for that id.
 */
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

public class PlayerVars : NetworkBehaviour
{
    public NetworkVariable<FixedString64Bytes> alias = new NetworkVariable<FixedString64Bytes>("", NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        PlayerData.GetPlayerData().playerVars[OwnerClientId] = this;
    }
}
