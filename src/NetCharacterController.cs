using Unity.Netcode;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using Unity.Collections;

/// <summary>
/// Only the owner writes alias and color; other instances just read them and update the visuals.
/// </summary>
public class NetCharacterController : NetworkBehaviour
{
    //The 'value' or 'input' of the network variable needs to be set in the client's "OnNetworkSpawn()" method.
    //This will cause that client to sync that value up with the server and set the value on all clients.
    //However, changes made on the server are not synced to the client.
    NetworkVariable<FixedString64Bytes> alias = new NetworkVariable<FixedString64Bytes>("", NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    /// <summary>
    /// Owner write permission means a server-side assignment to these values is not accepted.
    /// </summary>
    NetworkVariable<Color> color = new NetworkVariable<Color>(Color.white, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);

    [SerializeField]
    private MeshRenderer skin;
    [SerializeField]
    private Avatar avatar;
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private JMNetPlayeAnimationTrigger waveGesture;

    private int animatorParamVX;
    private int animatorParamVY;
    private int animatorParamWave;

    [SerializeField]
    private TMP_Text text;

    public void Start()
    {
        // Hashing the parameter names once here lets each frame's animator calls skip the string
        // lookup.
        animatorParamVX = Animator.StringToHash("vx");
        animatorParamVY = Animator.StringToHash("vy");
        animatorParamWave = Animator.StringToHash("wave");

        if (IsOwner)
        {
            // Only the owning instance takes the main camera, so each client's view follows its
            // own avatar.
            Camera.main.transform.parent = transform;
            // The camera sits 3 units up and 3 behind, tilted 20 degrees down toward the avatar.
            Camera.main.transform.localPosition = new Vector3(0f, 3f, -3f);
            Camera.main.transform.localEulerAngles = new Vector3(20f, 0f, 0f);
            Camera.main.transform.localScale = Vector3.one;
        }
    }

    //(RPC) Server tells animation to play
    [ClientRpc]
    protected void WaveClientRpc(ulong ownerClientId)
    {
        // The owner already played the wave locally, so it skips the broadcast to avoid a second
        // trigger.
        if (IsOwner == false && ownerClientId == OwnerClientId)
        {
            animator.SetTrigger(animatorParamWave);
        }
    }

    //(RPC) Alert the server that we want to play the animation
    [ServerRpc]
    protected void WaveServerRpc(ulong ownerClientId)
    {
        // The server plays the wave on its own copy before relaying it to the other clients.
        animator.SetTrigger(animatorParamWave);
        WaveClientRpc(ownerClientId);
    }

    //(hook) When the alias changes on the server side, send it so the clients
    private void OnAliasChanged(FixedString64Bytes oldAlias, FixedString64Bytes newAlias)
    {
        // The owner already set its visuals in OnNetworkSpawn, so only other instances react here.
        if (IsOwner == false)
        {
            SetAvatarAlias(newAlias.Value.ToString());
        }
    }

    //(hook) When the color changes on the server side, send it to the clients
    private void OnColorChanged(Color oldColor, Color newColor)
    {
        if (IsOwner == false)
        {
            SetAvatarColor(newColor);
        }
    }
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        // The owner copies its local PlayerData into the network variables, which sends them to
        // the others.
        if (IsOwner)
        {
            alias.Value = PlayerData.alias;
            SetAvatarAlias(alias.Value.ToString());

            color.Value = PlayerData.color;
            SetAvatarColor(color.Value);
        }
        else
        {
            // The current value is applied before subscribing, since a value that came with the
            // spawn fires no change event.
            SetAvatarAlias(alias.Value.ToString());
            alias.OnValueChanged += OnAliasChanged;

            SetAvatarColor(color.Value);
            color.OnValueChanged += OnColorChanged;
        }
    }

    public void Update()
    {
        if (Application.isFocused)
        {
            //don't run these commands if the gameobject as a whole is selected
            if (IsOwner)
            {
               // Movement keys are ignored while a UI element has focus, so typing in a field does
               // not move the avatar.
               if (EventSystem.current.currentSelectedGameObject == null)
                {
                    //Adjust speed
                    float speedMultiplier = Input.GetKey(KeyCode.LeftShift) ? 3f : 1f;

                    //Forward rotation
                    Vector3 rot = new Vector3(0f, Input.GetAxis("Horizontal") * 180f * speedMultiplier * Time.deltaTime, 0f);
                    transform.Rotate(rot, Space.Self);

                    //Forward displacement
                    Vector3 dir = new Vector3(0f, 0f, Input.GetAxis("Vertical") * 2f * speedMultiplier * Time.deltaTime);
                    transform.position += transform.TransformDirection(dir);


                    //can't get animator to work on server.
                    if (Input.GetKeyDown(KeyCode.G))
                    {
                        waveGesture.Invoke();
                    }
                }
            }
        }
    }

    public void SetAvatarAlias(string alias)
    {
        text.text = alias;
    }

    public void SetAvatarColor(Color color)
    {
        skin.material.SetColor("_Color", color);
    }

    public void SetColor(float r, float g, float b)
    {
        SetAvatarColor(new Color(r, g, b));
    }

    /// <summary>
    /// This runs an action locally on the owner and then relays it through the server to the other
    /// clients.
    /// </summary>
    public abstract class NetCharacterAction
    {
        private NetworkBehaviour networkBehaviour;

        protected abstract void Action();

        public NetCharacterAction(NetworkBehaviour networkBehaviour)
        {
            this.networkBehaviour = networkBehaviour;
        }

        public void Invoke()
        {
            // On the server the invoker id is always 0, so the client side only acts on instances
            // owned by client 0.
            if (networkBehaviour.IsServer)
            {
                // The client side skips owners, so a host runs its own avatar's action here.
                if (networkBehaviour.IsLocalPlayer)
                {
                    Action();
                }
                InvokeActionOnClient(0);
            }
            else
            {
                // Non-owner clients never start the action; they only run it when it arrives from
                // the server.
                if (networkBehaviour.IsLocalPlayer)
                {
                    Action();
                    InvokeActionOnServer(networkBehaviour.OwnerClientId);
                }
            }
        }

        //(RPC) Server tells animation to play
        [ClientRpc]
        protected void InvokeActionOnClient(ulong invoker)
        {
            if (networkBehaviour.IsOwner == false && networkBehaviour.OwnerClientId == invoker)
            {
                Action();
            }
        }

        //(RPC) Alert the server that we want to play the animation
        [ServerRpc]
        protected void InvokeActionOnServer(ulong invoker)
        {
            InvokeActionOnClient(invoker);
        }
    }
}
