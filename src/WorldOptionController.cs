/*
 * Represents one entry in the world list. Initialize stores the summary, writes the name and
 * description, greys out worlds whose up value is not 1, and adds enter, exit and click handlers
 * to the EventTrigger. Only worlds that are up react to hover or click. A click records the chosen
 * world, points the transport at that world's host and port, and starts the network client.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;

public class WorldOptionController : MonoBehaviour
{
    [SerializeField] private TMP_Text worldName;
    [SerializeField] private TMP_Text worldDescription;

    private BackendAPI.Contract.WorldInfoSummary world;

    protected void Awake()
    {
        world = null;
    }

    public void Initialize(BackendAPI.Contract.WorldInfoSummary world)
    {
        this.world = world;

        // Only the value 1 counts as up. Any other value, such as 0, is treated as down.
        bool isUp = world.up == 1;

        worldName.text = world.name;
        worldDescription.text = world.description;

        worldName.color = worldDescription.color = isUp ? Color.white : Color.gray;

        // An EventTrigger component is required here. Each call adds three more entries, so
        // calling Initialize twice would run every handler twice.
        EventTrigger trigger = GetComponent<EventTrigger>();
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerEnter;
        entry.callback.AddListener((data) => { OnPointerEnter((PointerEventData)data); });
        trigger.triggers.Add(entry);
        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerExit;
        entry.callback.AddListener((data) => { OnPointerExit((PointerEventData)data); });
        trigger.triggers.Add(entry);
        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener((data) => { OnPointerClick((PointerEventData)data); });
        trigger.triggers.Add(entry);
    }

    public void OnPointerEnter(PointerEventData data)
    {
        if (world.up == 1) {
            GetComponent<Image>().color = Color.blue;
        }
    }

    public void OnPointerExit(PointerEventData data)
    {
        if (world.up == 1) {
            // The colour is a fixed semi-transparent tint and is not read from the prefab. If the
            // prefab's colour changes, this value must change with it.
            GetComponent<Image>().color = new Color(0.3529412f, 0.3529412f, 0.3921569f, 0.5f);
        }
    }

    public void OnPointerClick(PointerEventData data)
    {
        if (world.up == 1) {
            // The world is set before the client starts, so the world scene can read its title.
            Services.Get().Worlds().world = new WorldInfo(world.uuid, world.name, world.owner);
            Debug.Log(world.name ?? "");
            ((UnityTransport)(Services.Get().Netcode().NetworkConfig.NetworkTransport))
                .SetConnectionData(world.host, (ushort)world.port);
            // Before this call the transport is cast to UnityTransport and given the host and
            // port. The port is narrowed to ushort, so a value of 70000 would become 4464.
            Services.Get().Netcode().StartClient();
        }
    }
}
