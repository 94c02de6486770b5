/*
 * Holds process-wide player defaults in static fields and one lazily created instance whose
 * dictionary maps client ids to PlayerVars.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

public class PlayerData
{
    /// <summary>
    /// Filled by PlayerVars on spawn.
    /// </summary>
    public Dictionary<ulong, PlayerVars> playerVars;
    public static Color color = Color.white;
    public static string alias = "Unknown";

    private static PlayerData inst = null;
    public static PlayerData GetPlayerData()
    {
        if (inst == null)
        {
            inst = new PlayerData();
        }
        return inst;
    }

    private PlayerData()
    {
        playerVars = new Dictionary<ulong, PlayerVars>();
    }
}
