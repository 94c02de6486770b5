using TMPro;
using UnityEngine;

/// <summary>
/// Shows an avatar's alias on its text and its colour on its skin.
/// </summary>
public class VirtualBodyController : MonoBehaviour
{
    [SerializeField] private MeshRenderer skin;
    [SerializeField] private TMP_Text text;

    public void SetAvatarAlias(string alias)
    {
        text.text = alias;
    }

    public void SetAvatarColor(Color color)
    {
        skin.material.SetColor("_Color", color);
    }
}
