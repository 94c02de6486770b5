using UnityEngine;

public class WorldBootstrap: MonoBehaviour {
    [SerializeField] private WorldClientUIManager worldClientUIManagerPrefab;
    [SerializeField] private ObjectEditor objectEditor;

    private WorldClientUIManager worldClientUIManager;

    protected void Awake() {
        // Created in Awake so that it exists before Start hands it to the input service.
        worldClientUIManager = Instantiate(worldClientUIManagerPrefab);
    }

    protected void Start() {
        // Assumes a world was already chosen in the lobby; otherwise the world lookup below fails.
        Debug.Log("WORLD_BOOTSTRAP START");

        // Set up access rules.
        Services.Get().AccessControl().Sync();

        // Show information about the world we entered.
        Services.Get().Notifications().Info("Entered " + Services.Get().Worlds().world.GetTitle());

        // Set the UI manager object where requested.
        worldClientUIManager.SetObjectEditor(objectEditor);
        // Both the UI manager and input must refer to the same editor.
        Services.Get().Input().SetObjectEditor(objectEditor);
        Services.Get().Input().SetWorldClientUIManager(worldClientUIManager);
    }
}
