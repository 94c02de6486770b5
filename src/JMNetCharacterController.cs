using TMPro;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.UIElements;
using Unity.Netcode;
using UnityEngine.EventSystems;
using Unity.Collections;

public class JMNetCharacterController : JMNetBehaviour
{
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private string speedParam;
    [SerializeField]
    private JMNetPlayeAnimationTrigger waveGesture;
    [SerializeField]
    private VirtualBodyController virtualBodyController;

    //The 'value' or 'input' of the network variable needs to be set in the client's "OnNetworkSpawn()" method.
    //This will cause that client to sync that value up with the server and set the value on all clients.
    //However, changes made on the server are not synced to the client.
    NetworkVariable<FixedString64Bytes> alias = new NetworkVariable<FixedString64Bytes>("", NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<Color> color = new NetworkVariable<Color>(Color.white, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);

    private Vector3 lastPos;
    private int animatorParamVY;
    protected override void CommonAwake()
    {
        base.CommonAwake();
        // The animator parameter name comes from the inspector, so it is hashed here rather than
        // taken from a fixed string.
        animatorParamVY = Animator.StringToHash(speedParam);
    }

    protected override void PlayerStart()
    {
    }

    /// <summary>
    /// Remote avatars get their speed from how their synced transform moved, since they receive no
    /// input here.
    /// </summary>
    protected override void AvatarUpdate()
    {
        //Calculate Speed
        {
            var pos = transform.position;
            var relVel = transform.InverseTransformPoint(lastPos);
            // Dividing by deltaTime/2 doubles the speed; 0.04 units over 0.02 s gives 4.
            relVel /= Time.deltaTime / 2f;
            // The value is negated because moving forward leaves the last position behind, giving
            // it a negative z.
            animator.SetFloat(animatorParamVY, -relVel.z);
            lastPos = pos;
        }
    }

    protected override void PlayerUpdate()
    {
        //don't run these commands if the gameobject as a whole is selected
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

        //Calculate Speed
        {
            var pos = transform.position;
            var relVel = transform.InverseTransformPoint(lastPos);
            relVel /= Time.deltaTime / 2f;
            animator.SetFloat(animatorParamVY, -relVel.z);
            lastPos = pos;
        }
    }

    protected override void PlayerOnNetworkSpawn()
    {
        base.PlayerOnNetworkSpawn();
        {
            // Because the owner writes the value here, it is sent to every other instance.
            alias.Value = Services.Get().User().GetCurrentUser().GetDisplayName();
            virtualBodyController.SetAvatarAlias(this.alias.Value.ToString());

            this.color.Value = PlayerData.color;
            virtualBodyController.SetAvatarColor(this.color.Value);
        }
    }

    protected override void AvatarOnNetworkSpawn()
    {
        base.AvatarOnNetworkSpawn();
        {
            // The spawned value is applied before subscribing, since the change event does not
            // fire for it.
            virtualBodyController.SetAvatarAlias(this.alias.Value.ToString());
            alias.OnValueChanged += OnAliasChanged;

            virtualBodyController.SetAvatarColor(this.color.Value);
            color.OnValueChanged += OnColorChanged;
        }
    }

    //(hook) When the alias changes on the server side, send it so the clients
    private void OnAliasChanged(FixedString64Bytes oldAlias, FixedString64Bytes newAlias)
    {
        // Only non-owners subscribe, so this never overwrites the owner's own visuals.
        virtualBodyController.SetAvatarAlias(newAlias.Value.ToString());
    }

    //(hook) When the color changes on the server side, send it to the clients
    private void OnColorChanged(Color oldColor, Color newColor)
    {
        virtualBodyController.SetAvatarColor(newColor);
    }
}
