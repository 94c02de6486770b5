/*
 * Lazily creates one GameState on a new GameObject on the first GetGameState call, then returns
 * that same static instance.
 */
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

public class GameState : NetworkBehaviour
{
    private static GameState inst;
    public static GameState GetGameState()
    {
        if (inst == null)
        {
            inst = new GameObject("GameState").AddComponent<GameState>();
        }
        return inst;

    }

    public GameState() { }

}
