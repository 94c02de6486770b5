using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Sets an animator trigger on the owner and relays it through the server to the other clients.
/// </summary>
public class JMNetPlayeAnimationTrigger : NetworkBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private string trigger = "wave";

    public void Invoke()
    {
        if (IsOwner)
        {
            animator.SetTrigger(trigger);
            TriggerServerRpc(OwnerClientId);
        }
    }

    //(RPC) Alert the server that we set the trigger
    [ServerRpc]
    protected void TriggerServerRpc(ulong ownerClientId)
    {
        animator.SetTrigger(trigger);
        TriggerClientRpc(ownerClientId);
    }

    //(RPC) Server tells the other clients to set the trigger
    [ClientRpc]
    protected void TriggerClientRpc(ulong ownerClientId)
    {
        // The owner already set it.
        if (IsOwner == false && ownerClientId == OwnerClientId)
        {
            animator.SetTrigger(trigger);
        }
    }
}
