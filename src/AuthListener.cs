namespace com.ganast.jm.auth
{
    /// <summary>
    /// Told of log-ins, log-outs and how auth actions go.
    /// </summary>
    public interface AuthListener
    {
        enum Action
        {
            LOG_IN
        }

        void OnLoggedIn(string uid);
        void OnLoggedOut();
        void OnActionStarted(Action action);
        void OnActionCancelled(Action action, string message);
        void OnActionSucceeded(Action action, string message);
        void OnActionFailed(Action action, long code, string message, string error);
    }
}
