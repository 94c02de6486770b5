/*
 * Fetches the world list on Start or on Refresh and replaces its child entries with one option per
 * returned world. It then forces a layout rebuild at the end of the frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(LayoutGroup))]
public class WorldListController : MonoBehaviour
{
    [SerializeField] private WorldOptionController worldOptionPrefab;

    public void Refresh() {
        Services.Get().Worlds().GetWorlds(OnGetWorldsSuccess, OnGetWorldsFailure);
    }

    protected void Start()
    {
        Refresh();
    }

    public void OnOptionPointerClick(PointerEventData data)
    {
        Debug.Log(data.pointerClick.name);
    }

    protected void OnGetWorldsSuccess(long code, BackendAPI.Contract.WorldListResponse response)
    {
        // The count is taken once before the loop. Destroy is deferred to the end of the frame, so
        // children stay at their indices while the loop runs.
        int childCount = transform.childCount;
        for (int i = 0; i != childCount; i++) {
            Destroy(transform.GetChild(i).gameObject);
        }
        foreach (BackendAPI.Contract.WorldInfoSummary world in response.data) {
            Debug.Log(string.Format(
                "LOBBY world {0} {1}",
                world.name,
                world.up
            ));
            // The option becomes a child of this layout group, so the group positions it, not the
            // zero position passed here.
            GameObject option = Instantiate(worldOptionPrefab.gameObject, Vector3.zero, Quaternion.identity, transform);
            option.GetComponent<WorldOptionController>().Initialize(world);
        }
        StartCoroutine(UpdateLayoutGroup());
        Debug.Log("LOBBY fetch world list done");
    }

    protected IEnumerator UpdateLayoutGroup()
    {
        // The wait lets the deferred destroys finish and the new options settle before the
        // rebuild.
        yield return new WaitForEndOfFrame();
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
    }

    /// <summary>
    /// On failure the code only logs, so the entries already shown stay in place.
    /// </summary>
    protected void OnGetWorldsFailure(long code, string message, string error)
    {
        Debug.Log(string.Format(
            "LOBBY ERROR {0} {1}: {2}",
            code,
            error,
            message
        ));
    }
}
