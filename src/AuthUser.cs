namespace com.jalbero.jm.auth
{
    /// <summary>
    /// A user as the auth code sees it.
    /// </summary>
    public interface AuthUser
    {
        string GetDisplayName();
        string GetEmail();
        string GetUId();
    }
}
