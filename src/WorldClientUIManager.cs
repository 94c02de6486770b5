using TMPro;
using UnityEngine;

/// <summary>
/// Holds the world's create and edit panels and shows the name of the object being edited.
/// </summary>
public class WorldClientUIManager : MonoBehaviour, EditTargetListener, WorldObjectListener
{
    [SerializeField] private GameObject createPanel;
    [SerializeField] private GameObject editPanel;
    [SerializeField] private TMP_Text editTargetName;

    public void SetObjectEditor(ObjectEditor objectEditor)
    {
        objectEditor.AddEditTargetListener(this);
    }

    public void SetCreatePanelActive(bool active)
    {
        createPanel.SetActive(active);
    }

    public void SetEditPanelActive(bool active)
    {
        editPanel.SetActive(active);
    }

    // Follows the world object of the new target instead of the prior one.
    public void OnEditTargetChanged(GameObject target, GameObject priorTarget)
    {
        if (priorTarget != null)
        {
            priorTarget.GetComponent<WorldObject>().RemoveWorldObjectListener(this);
        }
        if (target != null)
        {
            WorldObject worldObject = target.GetComponent<WorldObject>();
            worldObject.AddWorldObjectListener(this);
            editTargetName.text = worldObject.objectName.Value.ToString();
        }
        else
        {
            editTargetName.text = "";
        }
    }

    public void OnWorldObjectChanged(WorldObject worldObject)
    {
        editTargetName.text = worldObject.objectName.Value.ToString();
    }
}
