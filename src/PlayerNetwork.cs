/*
 * Drives the owning player from keyboard and mouse, and relays a wave gesture through the server
 * to the other clients. In Start the owner takes the main camera as a child. Every instance then
 * sets its animator speed from its own per-frame movement, so remote copies animate from synced
 * positions alone.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.EventSystems;
using Unity.Collections;

public class PlayerNetwork : NetworkBehaviour
{
    [SerializeField]
    private Animator animator;

    private int animatorParamVX;
    private int animatorParamVY;
    private int animatorParamWave;
    private Vector3 dir;
    private Vector3 rot;
    /// <summary>
    /// Together with mp, lets mouse look re-baseline when focus returns.
    /// </summary>
    bool wasFocused = false;
    private Vector3 mp;

    //keep animate data the same on server and other clients
    private Vector3 lastPos;

    public void Start()
    {
        animatorParamVX = Animator.StringToHash("vx");
        animatorParamVY = Animator.StringToHash("vy");
        animatorParamWave = Animator.StringToHash("wave");

        if (IsOwner)
        {
            dir = rot = Vector3.zero;
            // Seeds the speed calculation so the owner's first frame measures no movement.
            lastPos = transform.position;
            mp = Input.mousePosition;

            Camera.main.transform.parent = transform;
            Camera.main.transform.localPosition = new Vector3(0f, 3f, -3f);
            Camera.main.transform.localEulerAngles = new Vector3(20f, 0f, 0f);
            Camera.main.transform.localScale = Vector3.one;
        }
    }

    //(RPC) Server tells animation to play
    [ClientRpc]
    protected void WaveClientRpc(ulong ownerClientId)
    {
        // Skips the owner, which already triggered locally, and ignores calls carrying another
        // player's id.
        if (IsOwner == false && ownerClientId == OwnerClientId)
        {
            animator.SetTrigger(animatorParamWave);
        }
    }

    //(RPC) Alert the server that we want to play the animation
    [ServerRpc]
    protected void WaveServerRpc(ulong ownerClientId)
    {
        // Plays the wave on the server's copy, then broadcasts it to the clients.
        animator.SetTrigger(animatorParamWave);
        WaveClientRpc(ownerClientId);
    }

    public void Update()
    {
        if (Application.isFocused)
        {
            // Re-reads the cursor on regaining focus so cursor travel while unfocused does not
            // spin the camera.
            if (!wasFocused)
            {
                mp = Input.mousePosition;
                wasFocused = true;
            }
        }
        else
        {
            wasFocused = false;
        }

        if (IsOwner)
        {
            if (Application.isFocused)
            {
                //mouse look
                Vector3 v = Input.mousePosition - mp;
                mp = Input.mousePosition;
                // Moving the mouse 10 px right adds 5 degrees of yaw, and 10 px up adds 5 degrees
                // of pitch.
                Vector3 add = new Vector3(-v.y, -v.x, v.z) * 0.5f;
                Camera.main.transform.localEulerAngles -= add;

                //don't run these commands if the gameobject as a whole is selected
                if (EventSystem.current.currentSelectedGameObject == null)
                {
                    //Adjust speed
                    float speedMultiplier = Input.GetKey(KeyCode.LeftShift) ? 3f : 1f;

                    //Forward rotation
                    rot.y = Input.GetAxis("Horizontal") * 180f * speedMultiplier * Time.deltaTime;
                    // Full Horizontal input turns 180 degrees per second, or 540 with Shift.
                    transform.Rotate(rot, Space.Self);

                    //Forward displacement
                    dir.z = Input.GetAxis("Vertical") * 2f * speedMultiplier * Time.deltaTime;
                    // Full Vertical input moves 2 units per second along local forward, or 6 with
                    // Shift.
                    transform.position += transform.TransformDirection(dir);


                    //can't get animator to work on server.
                    if (Input.GetKeyDown(KeyCode.G))
                    {
                        animator.SetTrigger(animatorParamWave);

                        this.WaveServerRpc(OwnerClientId);
                    }
                }
            }
        }

        //Calculate ISPEED
        var pos = transform.position;
        var relVel = transform.InverseTransformPoint(lastPos);
        // lastPos in local space is the negated frame step, and dividing by half the frame time
        // doubles the speed: 0.1 forward in 0.02 s gives z = -10, so vy = 10.
        relVel /= Time.deltaTime / 2f;
        animator.SetFloat(animatorParamVY, -relVel.z);
        lastPos = pos;
    }
}
