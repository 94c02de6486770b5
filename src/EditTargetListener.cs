using UnityEngine;

/// <summary>
/// Told when the object editor's target changes; either target may be null.
/// </summary>
public interface EditTargetListener
{
    void OnEditTargetChanged(GameObject target, GameObject priorTarget);
}
