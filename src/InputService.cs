/*
 * Binds Input System actions to the object editor and the world UI panels. Start subscribes a
 * handler to each action and enables it. Every handler reads the objectEditor and
 * worldClientUIManager fields at the moment the action fires, so the setters can swap these
 * references after Start. The toggle handlers first flip the editor's mode, then show or hide the
 * matching panel according to the mode the editor reports back.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class InputService : MonoBehaviour
{
    [Header("World UI")]
    [Space]
    [SerializeField] private ObjectEditor objectEditor;
    [SerializeField] private WorldClientUIManager worldClientUIManager;

    [SerializeField] private InputActionReference deleteObject;
    [SerializeField] private InputActionReference toggleCreateMode;
    [SerializeField] private InputActionReference toggleEditMode;
    [SerializeField] private InputActionReference objectTranslateRight;
    [SerializeField] private InputActionReference objectTranslateLeft;

    /// <summary>
    /// Needs all five action references assigned: an unset one throws here, and the bindings after
    /// it are never made.
    /// </summary>
    protected void Start()
    {
        Debug.Log("<color='red'>INPUT_SERVICE Start</color>");

        deleteObject.action.performed += OnDeleteObject;
        deleteObject.action.Enable();

        toggleCreateMode.action.performed += OnToggleCreateMode;
        toggleCreateMode.action.Enable();

        toggleEditMode.action.performed += OnToggleEditMode;
        toggleEditMode.action.Enable();

        objectTranslateRight.action.performed += OnObjectTranslateRight;
        objectTranslateRight.action.Enable();

        objectTranslateLeft.action.performed += OnObjectTranslateLeft;
        objectTranslateLeft.action.Enable();
    }

    public void SetObjectEditor(ObjectEditor objectEditor)
    {
        Debug.Log(string.Format("<color='red'>INPUT_SERVICE SetObjectEditor objectEditor={0}</color>", objectEditor));

        this.objectEditor = objectEditor;
    }

    public void SetWorldClientUIManager(WorldClientUIManager worldClientUIManager)
    {
        Debug.Log(string.Format("<color='red'>INPUT_SERVICE SetWorldClientUIManager worldClientUIManager={0}</color>", worldClientUIManager));

        this.worldClientUIManager = worldClientUIManager;
    }

    protected void OnDeleteObject(InputAction.CallbackContext context)
    {
        objectEditor.DeleteTarget();
    }

    protected void OnObjectTranslateRight(InputAction.CallbackContext context)
    {
        // Whether left Shift is held is read through the legacy Input class when the action fires,
        // then passed to MoveRight as its flag.
        objectEditor.MoveRight(Input.GetKey(KeyCode.LeftShift));
    }

    protected void OnObjectTranslateLeft(InputAction.CallbackContext context)
    {
        objectEditor.MoveLeft(Input.GetKey(KeyCode.LeftShift));
    }

    protected void OnToggleCreateMode(InputAction.CallbackContext context)
    {
        objectEditor.ToggleCreating();
        // The panel state is read back from the editor after toggling rather than flipped locally,
        // so the panel follows the editor's actual mode.
        worldClientUIManager.SetCreatePanelActive(objectEditor.GetCreateMode() == ObjectEditor.CreateMode.Creating);
    }

    protected void OnToggleEditMode(InputAction.CallbackContext context)
    {
        Debug.Log(string.Format("INPUT_SERVICE OnToggleEditMode objectEditor={0}, worldClientUIManager={1}", objectEditor, worldClientUIManager));

        objectEditor.ToggleEditing();
        worldClientUIManager.SetEditPanelActive(objectEditor.GetEditMode() == ObjectEditor.EditMode.Editing);
    }
}
