using System.Collections.Generic;
using UnityEngine;
using com.ganast.jm.auth;

/// <summary>
/// Logs the user in through the backend and keeps the token and profile of the current user.
/// </summary>
public class UserService : MonoBehaviour
{
    private BackendAPI api;

    private readonly List<AuthListener> listeners = new List<AuthListener>();

    // The bearer token of the current user; null before login.
    private string token;

    // The profile of the current user; null before login.
    private BackendAPI.Contract.UserInfo user;

    public void Initialize(BackendAPI api)
    {
        this.api = api;
    }

    public void AddAuthListener(AuthListener listener)
    {
        listeners.Add(listener);
    }

    public void RemoveAuthListener(AuthListener listener)
    {
        listeners.Remove(listener);
    }

    public BackendAPI.Contract.UserInfo GetCurrentUser()
    {
        return user;
    }

    public string GetToken()
    {
        return token;
    }

    /// <summary>
    /// Authenticates, then fetches the profile with the token; the listeners hear the outcome.
    /// </summary>
    public void Login(string email, string password)
    {
        foreach (AuthListener listener in listeners)
        {
            listener.OnActionStarted(AuthListener.Action.LOG_IN);
        }
        api.AuthenticateUser(email, password, (code, auth) =>
        {
            token = auth.data.auth;
            api.GetUserProfile(email, token, (profileCode, profile) => OnLoggedIn(profile.data, auth.message), OnLoginFailed);
        }, OnLoginFailed);
    }

    protected void OnLoggedIn(BackendAPI.Contract.UserInfo user, string message)
    {
        this.user = user;
        // The local avatar shows this alias.
        PlayerData.alias = user.GetDisplayName();
        foreach (AuthListener listener in listeners)
        {
            listener.OnLoggedIn(user.GetUId());
        }
        foreach (AuthListener listener in listeners)
        {
            listener.OnActionSucceeded(AuthListener.Action.LOG_IN, message);
        }
    }

    protected void OnLoginFailed(long code, string message, string error)
    {
        foreach (AuthListener listener in listeners)
        {
            listener.OnActionFailed(AuthListener.Action.LOG_IN, code, message, error);
        }
    }
}
