/*
 * Lets a networked player switch create and edit modes, select a world object by clicking in the
 * scene, and request that objects be spawned, deleted, moved, recoloured, retextured or given
 * audio. Each public request method checks the current mode, the selected target and
 * access-control permissions on the calling client, then passes the work to a server RPC. Those
 * RPCs instantiate prefabs, despawn objects, change transforms or write network variables on the
 * object's WorldObject components. Selection lives in the private target field, which changes only
 * through SetTarget while editing; SetTarget moves a red outline and notifies registered
 * listeners. Update drives selection from mouse clicks each frame.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;

public class ObjectEditor : NetworkBehaviour
{
    public enum CreateMode
    {
        Idle, Creating
    }
    public enum EditMode
    {
        Idle, Editing
    }
    /// <summary>
    /// Awake never sets this, so it starts at Idle, the enum's default first value, and both modes
    /// begin idle.
    /// </summary>
    private CreateMode createMode;
    /// <summary>
    /// Gates Update, SetTarget and every target-related request; only SetEditing changes it.
    /// </summary>
    private EditMode editMode;

    /// <summary>
    /// The spawn RPCs read NetworkObject and ModelObject or PrimObject straight off the new
    /// instance, so the prefabs need those components on their root.
    /// </summary>
    [SerializeField]
    private GameObject modelObjectPrefab;
    [SerializeField]
    private GameObject primObjectPrefab;

    /// <summary>
    /// Listeners are notified in registration order on each target change. A listener added twice
    /// is notified twice, and RemoveEditTargetListener drops only one occurrence.
    /// </summary>
    private readonly List<EditTargetListener> editTargetListeners = new List<EditTargetListener>();

    /// <summary>
    /// The currently selected object, or null when nothing is selected; a selected object carries
    /// the outline added by SetTarget.
    /// </summary>
    private GameObject target;

    public void AddEditTargetListener(EditTargetListener listener)
    {
        editTargetListeners.Add(listener);
    }

    public void RemoveEditTargetListener(EditTargetListener listener)
    {
        editTargetListeners.Remove(listener);
    }

    public EditMode GetEditMode()
    {
        return editMode;
    }

    public CreateMode GetCreateMode()
    {
        return createMode;
    }

    /// <summary>
    /// Only editMode is reset here; createMode relies on its default value.
    /// </summary>
    protected void Awake()
    {
        editMode = EditMode.Idle;
    }

    /// <summary>
    /// Adds a new Outline on every call. SetTarget calls this only when the selection actually
    /// changes, so reselecting the same object does not stack outlines.
    /// </summary>
    protected static void AddOutline(GameObject target)
    {
        if (target != null)
        {
            Outline outline = target.AddComponent<Outline>();
            outline.OutlineColor = Color.red;
            outline.OutlineWidth = 5f;
            outline.OutlineMode = Outline.Mode.OutlineAll;
            outline.enabled = true;
        }
    }

    /// <summary>
    /// Removes only the first Outline found. Destroy takes effect at the end of the frame, not
    /// immediately.
    /// </summary>
    protected static void RemoveOutline(GameObject target)
    {
        if (target != null)
        {
            Outline outline = target.GetComponent<Outline>();
            if (outline != null)
            {
                Destroy(outline);
            }
        }
    }

    /// <summary>
    /// Permission is checked only when turning creation on; turning it off always succeeds. The
    /// info notice appears only on the Idle to Creating transition, so calling SetCreating(true)
    /// twice shows it once.
    /// </summary>
    public void SetCreating(bool isCreating) 
    { 
        if (isCreating && !Services.Get().AccessControl().CanCreateWorldContent())
        {
            Services.Get().Notifications().Error("You do not have permission to create content in this world");
            return;
        }
        if (createMode != CreateMode.Creating && isCreating)
        {
            Services.Get().Notifications().Info("Creating mode");
        }
        createMode = isCreating ? CreateMode.Creating : CreateMode.Idle; 
    }

    /// <summary>
    /// Permission is checked only when turning editing on, and a refusal leaves the mode unchanged.
    /// </summary>
    public void SetEditing(bool isEditing) 
    {
        if (isEditing && !Services.Get().AccessControl().CanEditWorld())
        {
            Services.Get().Notifications().Error("You do not have permission to edit this world");
            return;
        }
        if (editMode != EditMode.Editing && isEditing)
        {
            Services.Get().Notifications().Info("Editing mode");
        }
        if (!isEditing)
        {
            // This runs while editMode is still Editing, because SetTarget returns early in any
            // other mode. If the mode were set to Idle first, the old outline would stay and
            // listeners would not hear of the deselection.
            SetTarget(null);
        }
        editMode = isEditing ? EditMode.Editing : EditMode.Idle; 
    }

    /// <summary>
    /// Toggles go through the setters, so permission checks and notices still apply. A refused
    /// toggle leaves the mode as it was.
    /// </summary>
    public void ToggleCreating()
    {
        SetCreating(!(createMode == CreateMode.Creating));
    }

    public void ToggleEditing()
    {
        SetEditing(!(editMode == EditMode.Editing));
    }

    /// <summary>
    /// Does nothing outside edit mode or when the object is already selected. Listeners receive
    /// (new, prior), and either may be null; deselecting passes (null, old target).
    /// </summary>
    protected void SetTarget(GameObject target)
    {
        if (editMode != EditMode.Editing)
        {
            return;
        }
        if (this.target != target)
        {
            GameObject priorTarget = this.target;
            RemoveOutline(this.target);
            this.target = target;
            AddOutline(this.target);
            foreach (EditTargetListener listener in editTargetListeners)
            {
                listener.OnEditTargetChanged(this.target, priorTarget);
            }
        }
    }

    /// <summary>
    /// Returns null when nothing is selected, so callers must check before using the transform.
    /// </summary>
    public Transform GetTarget()
    {
        if (target == null)
        {
            return null;
        }
        return target.transform;
    }

    /// <summary>
    /// Selection changes on release of the left mouse button, not on press.
    /// </summary>
    protected void Update()
    {
        if (editMode != EditMode.Editing)
        {
            return;
        }

        if (Input.GetMouseButtonUp(0))
        {
            // Releases over a UI element are ignored, so clicking a panel button neither changes
            // nor clears the selection.
            if (EventSystem.current.IsPointerOverGameObject())
            {
                return;
            }

            GameObject newTarget = null;

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            // Casts from the main camera through the cursor, up to 10000 units. A hit counts only
            // if the collider's own GameObject has a WorldObject. A collider on a child without
            // one clears the selection.
            if (Physics.Raycast(ray, out hit, 10000f))
            {
                if (hit.collider.gameObject.GetComponent<WorldObject>() != null)
                {
                    newTarget = hit.collider.gameObject;
                }
            }

            // Clicking empty space or a non-WorldObject clears the current selection.
            if (newTarget != null)
            {
                Debug.Log("OBJECT_EDITOR TARGET " + newTarget.name);
                SetTarget(newTarget);
            } else
            {
                Debug.Log("OBJECT_EDITOR TARGET none");
                SetTarget(null);
            }
        }
    }

    /// <summary>
    /// Defaults to a scale of 1 and no audio source.
    /// </summary>
    public void SpawnModel(
        string url,
        string name)
    {
        SpawnModel(url, name, 1f, null, null, null);
    }

    public void SpawnModel(
        string url,
        string name,
        float scale)
    {
        SpawnModel(url, name, scale, null, null, null);
    }

    public void SpawnModel(
        string url,
        string name,
        float scale,
        string audiosourceURL,
        string audiosourceAssetCollectionURL,
        string audiosourceAssetID)
    {
        Vector3 worldPosition;

        // The spawn point is 3 units along the forward axis of the camera's parent, so the
        // camera's own local pitch does not move it. The camera must have a parent for this to
        // work.
        Transform cameraTransform = Camera.main.transform;
        worldPosition = cameraTransform.parent.TransformPoint(Vector3.forward * 3f);

        // Keeps only the camera's yaw. For example, a camera at pitch 30 and yaw 90 spawns an
        // upright object facing yaw 90.
        Quaternion worldRotation = Quaternion.Euler(0f, cameraTransform.rotation.eulerAngles.y, 0f);

        // The scalar becomes a uniform scale; for example, 2 gives (2, 2, 2).
        SpawnModel(
            url,
            name,
            worldPosition,
            worldRotation,
            Vector3.one * scale,
            audiosourceURL,
            audiosourceAssetCollectionURL,
            audiosourceAssetID
        );
    }

    public void SpawnModel(
        string url,
        string name,
        Vector3 position,
        Quaternion rotation,
        Vector3 scale,
        string audiosourceURL,
        string audiosourceAssetCollectionURL,
        string audiosourceAssetID)
    {
        // Returns silently when not in creating mode. A permission failure, by contrast, shows an
        // error.
        if (createMode != CreateMode.Creating)
        {
            return;
        }
        if (!Services.Get().AccessControl().CanCreateWorldContent())
        {
            Services.Get().Notifications().Error("You do not have permission to create content in this world");
            return;
        }

        // The current user's email is sent as the creator value stored on the spawned object.
        string sender = Services.Get().User().GetCurrentUser().email;

        SpawnModelServerRpc(OwnerClientId, url, name, sender, position, rotation, scale, audiosourceURL, audiosourceAssetCollectionURL, audiosourceAssetID);
    }

    public void SpawnPrim(
        PrimitiveType type,
        string name,
        string textureAssetCollectionURI,
        string textureAssetID)
    {
        SpawnPrim(
            type,
            name,
            textureAssetCollectionURI,
            textureAssetID,
            null,
            null,
            null);
    }

    public void SpawnPrim(
        PrimitiveType type,
        string name,
        string textureAssetCollectionURI,
        string textureAssetID,
        string audiosourceURL,
        string audiosourceAssetCollectionURL,
        string audiosourceAssetID)
    {
        Vector3 worldPosition;

        Transform cameraTransform = Camera.main.transform;
        worldPosition = cameraTransform.parent.TransformPoint(Vector3.forward * 3f);

        Quaternion worldRotation = Quaternion.Euler(0f, cameraTransform.rotation.eulerAngles.y, 0f);

        // Prims spawned this way are white, have no direct texture URI and use unit scale.
        SpawnPrim(
            type,
            name,
            Color.white,
            null,
            worldPosition,
            worldRotation,
            Vector3.one,
            textureAssetCollectionURI,
            textureAssetID,
            audiosourceURL,
            audiosourceAssetCollectionURL,
            audiosourceAssetID
        );
    }

    public void SpawnPrim(
        PrimitiveType type,
        string name,
        Color color,
        string textureURI,
        Vector3 position,
        Quaternion rotation,
        Vector3 scale,
        string textureAssetCollectionURI,
        string textureAssetID,
        string audiosourceURL,
        string audiosourceAssetCollectionURL,
        string audiosourceAssetID)
    {
        if (createMode != CreateMode.Creating)
        {
            return;
        }
        if (!Services.Get().AccessControl().CanCreateWorldContent())
        {
            Services.Get().Notifications().Error("You do not have permission to create content in this world");
            return;
        }

        string sender = Services.Get().User().GetCurrentUser().email;

        SpawnPrimServerRpc(OwnerClientId, type, name, sender, color, textureURI, position, rotation, scale, textureAssetCollectionURI, textureAssetID, audiosourceURL, audiosourceAssetCollectionURL, audiosourceAssetID);
    }

    /// <summary>
    /// Returns silently when not editing or with no selection. Permission is checked against the
    /// target's WorldObject.
    /// </summary>
    public void DeleteTarget()
    {
        if (editMode != EditMode.Editing)
        {
            return;
        }
        if (target == null)
        {
            return;
        }
        if (!Services.Get().AccessControl().CanDeleteWorldObject(target.GetComponent<WorldObject>()))
        {
            Services.Get().Notifications().Error("You do not have permission to delete " + target.GetComponent<WorldObject>().objectName.Value.ToString());
            return;
        }

        // The GameObject converts implicitly to a NetworkObjectReference, so the target must be a
        // spawned network object.
        DeleteTargetServerRpc(target);
    }

    /// <summary>
    /// All three values are relative to the current transform. Translation uses the object's local
    /// axes, rotation is added as Euler angles and scale is multiplied per axis, so zero
    /// translation, identity and Vector3.one leave the object unchanged.
    /// </summary>
    public void TransformTarget(Vector3 translation, Quaternion rotation, Vector3 scale)
    {
        if (editMode != EditMode.Editing)
        {
            return;
        }
        if (target == null)
        {
            return;
        }

        if (!Services.Get().AccessControl().CanEditWorldObject(target.GetComponent<WorldObject>()))
        {
            Services.Get().Notifications().Error("You do not have permission to edit " + target.GetComponent<WorldObject>().objectName.Value.ToString());
            return;
        }

        TransformTargetServerRpc(target, translation, rotation, scale);
    }

    public void MoveRight(bool fast)
    {
        if (editMode != EditMode.Editing)
        {
            return;
        }
        if (target == null)
        {
            return;
        }

        // Moves along the target's local x axis by 0.1, or 0.5 when fast. The checks repeat those
        // in TransformTarget, so a missing target returns before anything is built.
        Vector3 translation = new Vector3(fast ? 0.5f : 0.1f, 0, 0);
        TransformTarget(translation, Quaternion.identity, Vector3.one);
    }

    public void MoveLeft(bool fast)
    {
        if (editMode != EditMode.Editing)
        {
            return;
        }
        if (target == null)
        {
            return;
        }

        Vector3 translation = new Vector3(fast ? -0.5f : -0.1f, 0, 0);
        TransformTarget(translation, Quaternion.identity, Vector3.one);
    }

    /// <summary>
    /// Returns true as soon as the request is sent, not when the server applies it, and false on
    /// wrong mode, no target or denied permission. The server changes the colour only on PrimObject
    /// targets.
    /// </summary>
    public bool SetTargetColor(Color color)
    {
        if (editMode != EditMode.Editing)
        {
            return false;
        }
        if (target == null)
        {
            return false;
        }
        if (!Services.Get().AccessControl().CanEditWorldObject(target.GetComponent<WorldObject>()))
        {
            Services.Get().Notifications().Error("You do not have permission to edit " + target.GetComponent<WorldObject>().objectName.Value.ToString());
            return false;
        }

        SetTargetColorServerRpc(target, color);
        return true;
    }

    public void SetTargetTexture(
        string textureURL,
        string textureAssetID,
        string textureAssetCollectionURL)
    {
        if (editMode != EditMode.Editing)
        {
            return;
        }
        if (target == null)
        {
            return;
        }
        if (!Services.Get().AccessControl().CanEditWorldObject(target.GetComponent<WorldObject>()))
        {
            Services.Get().Notifications().Error("You do not have permission to edit " + target.GetComponent<WorldObject>().objectName.Value.ToString());
            return;
        }

        SetTargetTextureServerRpc(target, textureURL, textureAssetID, textureAssetCollectionURL);
    }

    public void SetTargetAudiosource(
        string audiosourceURL,
        string audiosourceAssetID,
        string audiosourceAssetCollectionURL)
    {
        if (editMode != EditMode.Editing)
        {
            return;
        }
        if (target == null)
        {
            return;
        }
        if (!Services.Get().AccessControl().CanEditWorldObject(target.GetComponent<WorldObject>()))
        {
            Services.Get().Notifications().Error("You do not have permission to edit " + target.GetComponent<WorldObject>().objectName.Value.ToString());
            return;
        }

        SetTargetAudiosourceServerRpc(target, audiosourceURL, audiosourceAssetID, audiosourceAssetCollectionURL);
    }

    #region Model
    /// <summary>
    /// Any client may invoke this, and it runs on the server. The object is spawned before its
    /// network variables are written, and Spawn(true) marks it to be destroyed with the scene.
    /// </summary>
    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    public void SpawnModelServerRpc(
        ulong invoker,
        string url,
        string name,
        string creator,
        Vector3 position,
        Quaternion rotation,
        Vector3 scale,
        string audiosourceURL,
        string audiosourceAssetCollectionURL,
        string audiosourceAssetID)
    {
        GameObject targetObject = Instantiate(modelObjectPrefab, position, rotation);
        targetObject.transform.localScale = scale;

        NetworkObject targetObjectNetworkObject = targetObject.GetComponent<NetworkObject>();
        targetObjectNetworkObject.Spawn(true);

        ModelObject worldObject = targetObject.GetComponent<ModelObject>();
        worldObject.objectName.Value = name;
        worldObject.creator.Value = creator;

        worldObject.modelURL.Value = url;
        worldObject.audiosourceURL.Value = audiosourceURL;
        worldObject.audiosourceAssetCollectionURL.Value = audiosourceAssetCollectionURL;
        worldObject.audiosourceAssetID.Value = audiosourceAssetID;

        ModelObjectSpawnedClientRpc(targetObject);
    }

    [ClientRpc]
    protected void ModelObjectSpawnedClientRpc(NetworkObjectReference target)
    {
        return;
    }
    #endregion Model

    #region Prim
    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    public void SpawnPrimServerRpc(
        ulong invoker,
        PrimitiveType type,
        string name,
        string creator,
        Color color,
        string textureURI,
        Vector3 position,
        Quaternion rotation,
        Vector3 scale,
        string textureAssetCollectionURI,
        string textureAssetID,
        string audiosourceURL,
        string audiosourceAssetCollectionURL,
        string audiosourceAssetID)
    {
        GameObject targetObject = Instantiate(primObjectPrefab, position, rotation);
        targetObject.transform.localScale = scale;

        NetworkObject targetObjectNetworkObject = targetObject.GetComponent<NetworkObject>();
        targetObjectNetworkObject.Spawn(true);

        PrimObject worldObject = targetObject.GetComponent<PrimObject>();
        worldObject.primType.Value = type;
        worldObject.objectName.Value = name;
        worldObject.creator.Value = creator;

        worldObject.primColor.Value = color;
        worldObject.primTextureURL.Value = textureURI;
        worldObject.textureAssetCollectionURL.Value = textureAssetCollectionURI;
        worldObject.textureAssetID.Value = textureAssetID;
        worldObject.audiosourceURL.Value = audiosourceURL;
        worldObject.audiosourceAssetCollectionURL.Value = audiosourceAssetCollectionURL;
        worldObject.audiosourceAssetID.Value = audiosourceAssetID;

        PrimObjectSpawnedClientRpc(targetObject);
    }

    [ClientRpc]
    protected void PrimObjectSpawnedClientRpc(NetworkObjectReference target)
    {
        return;
    }

    /// <summary>
    /// Runs on every client. Reading meshRenderer.material gives that renderer its own material
    /// instance, so only this object changes colour. Objects without a MeshRenderer on the root are
    /// skipped.
    /// </summary>
    [ClientRpc]
    protected void PrimColorSetClientRpc(NetworkObjectReference target, Color color)
    {
        GameObject targetGameObject = target;

        MeshRenderer meshRenderer = targetGameObject.GetComponent<MeshRenderer>();
        if (meshRenderer == null)
        {
            return;
        }
        meshRenderer.material.color = color;
    }

    [ClientRpc]
    protected void TextureSetClientRpc(NetworkObjectReference target, string textureURL)
    {
        return;
    }

    [ClientRpc]
    protected void AudiosourceSetClientRpc(NetworkObjectReference target, string audiosourceURL)
    {
        return;
    }
    #endregion Prim

    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    protected void DeleteTargetServerRpc(NetworkObjectReference target)
    {
        // The reference converts implicitly back to the GameObject it points to on the server.
        GameObject targetGameObject = target;

        NetworkObject targetNetworkObject = targetGameObject.GetComponent<NetworkObject>();
        targetNetworkObject.Despawn();
    }

    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    protected void TransformTargetServerRpc(NetworkObjectReference target, Vector3 translation, Quaternion rotation, Vector3 scale)
    {
        GameObject targetGameObject = target;

        NetworkObject targetNetworkObject = targetGameObject.GetComponent<NetworkObject>();
        // Translation is in local space. For example, a fast MoveRight on an object yawed 90
        // degrees moves it 0.5 along world -z.
        targetNetworkObject.transform.Translate(translation, Space.Self);
        // Euler angles are applied in local space, on top of the current rotation.
        targetNetworkObject.transform.Rotate(rotation.eulerAngles, Space.Self);
        // Per-axis multiply; for example, (2, 2, 2) scaled by (1, 0.5, 1) gives (2, 1, 2).
        targetNetworkObject.transform.localScale = Vector3.Scale(targetNetworkObject.transform.localScale, scale);
    }

    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    protected void SetTargetColorServerRpc(NetworkObjectReference target, Color color)
    {
        GameObject targetGameObject = target;

        NetworkObject targetNetworkObject = targetGameObject.GetComponent<NetworkObject>();
        PrimObject worldObject = targetNetworkObject.GetComponent<PrimObject>();
        // Targets without a PrimObject are left unchanged, although SetTargetColor has already
        // returned true on the client.
        if (worldObject != null)
        {
            worldObject.primColor.Value = color;
            PrimColorSetClientRpc(targetNetworkObject, color);
        }
    }

    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    protected void SetTargetTextureServerRpc(
        NetworkObjectReference target,
        string textureURL,
        string textureAssetID,
        string textureAssetCollectionURL)
    {
        GameObject targetGameObject = target;

        NetworkObject targetNetworkObject = targetGameObject.GetComponent<NetworkObject>();
        PrimObject worldObject = targetNetworkObject.GetComponent<PrimObject>();
        if (worldObject != null)
        {
            // All three texture fields are written together as network variables before clients
            // are notified.
            worldObject.primTextureURL.Value = textureURL;
            worldObject.textureAssetCollectionURL.Value = textureAssetCollectionURL;
            worldObject.textureAssetID.Value = textureAssetID;
            TextureSetClientRpc(targetNetworkObject, textureURL);
        }
    }

    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    protected void SetTargetAudiosourceServerRpc(
        NetworkObjectReference target,
        string audiosourceURL,
        string audiosourceAssetID,
        string audiosourceAssetCollectionURL)
    {
        GameObject targetGameObject = target;

        NetworkObject targetNetworkObject = targetGameObject.GetComponent<NetworkObject>();
        // Audio applies to any WorldObject. Colour and texture, by contrast, require a PrimObject.
        WorldObject worldObject = targetNetworkObject.GetComponent<WorldObject>();
        worldObject.audiosourceURL.Value = audiosourceURL;
        worldObject.audiosourceAssetCollectionURL.Value = audiosourceAssetCollectionURL;
        worldObject.audiosourceAssetID.Value = audiosourceAssetID;
        AudiosourceSetClientRpc(targetNetworkObject, audiosourceURL);
    }
}
