using System;
using UnityEngine;

/// <summary>
/// Lists the worlds on the backend and holds the world the user chose.
/// </summary>
public class WorldService : MonoBehaviour
{
    // The world chosen in the lobby; null until one is chosen.
    public WorldInfo world;

    private BackendAPI api;

    public void Initialize(BackendAPI api)
    {
        this.api = api;
    }

    // Lists the worlds with the current user's token.
    public void GetWorlds(
        Action<long, BackendAPI.Contract.WorldListResponse> onSuccess,
        Action<long, string, string> onFailure)
    {
        api.GetWorlds(Services.Get().User().GetToken(), onSuccess, onFailure);
    }
}
