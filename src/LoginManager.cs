using UnityEngine;
using UnityEngine.UI;
using TMPro;
using com.ganast.jm.auth;
using UnityEngine.SceneManagement;
using System.Collections;

// Handles events pertaining to the login dialog.
public class LoginManager : MonoBehaviour, AuthListener
{
	// Text element of the login dialog that displays the status of login.
	[SerializeField]
	private TMP_Text messageText;

	// The email input text field.
	[SerializeField]
	private TMP_InputField inputFieldEmail;

	// The password input text field.
	[SerializeField]
	private TMP_InputField inputFieldPassword;

	// The login message text.
	[SerializeField]
	private TMP_Text txtMessage;

	// The lobby scene that we go to after login has succeeded.
	[SerializeField]
	private string afterLogin;
	
	// Start.
	public void Start()
	{
		messageText.SetText("Welcome to " + Services.Get().Config().Get<string>("install", "title") + "!\nPlease enter your email and password to login.");
		// This screen registers for auth events, so the On* callbacks below update its message
		// text.
		Services.Get().User().AddAuthListener(this);
	}

	// Called when this screen is destroyed, such as when the lobby scene loads; it hears no more
	// auth events.
	public void OnDestroy()
	{
		Services.Get().User().RemoveAuthListener(this);
	}
	
	// Called when the user presses the login button in the login dialog.
	public void OnLoginButtonClick()
	{
		// The result arrives asynchronously through OnActionStarted, OnActionSucceeded or
		// OnActionFailed.
		Services.Get().User().Login(inputFieldEmail.text, inputFieldPassword.text);
	}
	
	// Called when a user has logged in.
	public void OnLoggedIn(string uid)
	{
		txtMessage.color = Color.white;
		// The name comes from the current user, which is expected to be set once login has
		// reported success.
		txtMessage.text = "Logged in as " + Services.Get().User().GetCurrentUser().GetDisplayName();
		Services.Get().Notifications().Success("Logged in as " + Services.Get().User().GetCurrentUser().GetDisplayName());
	}
	
	// Called when a user has logged out.
	public void OnLoggedOut()
	{
	}
	
	// Called when an auth-related action has started.
	public void OnActionStarted(AuthListener.Action action)
	{
		if(action == AuthListener.Action.LOG_IN)
		{
			txtMessage.color = Color.white;
			txtMessage.text = "Logging in...";
		}
	}
	
	// Called when an auth-related action has been cancelled.
	public void OnActionCancelled(AuthListener.Action action, string message)
	{
	}
	
	// Called when an auth-related action has succeeded.
	public void OnActionSucceeded(AuthListener.Action action, string message)
	{
		Debug.Log("LOGIN " + action + " " + message);
		if(action == AuthListener.Action.LOG_IN)
		{
			// Scene loading is deferred to a coroutine rather than done inside the auth callback.
			StartCoroutine(ProceedAfterLogin());
		}
	}
	
	// Called when an auth-related action has failed.
	public void OnActionFailed(AuthListener.Action action, long code, string message, string error)
	{
		Debug.Log("LOGIN ERROR " + action + " " + code + " " + error + ": " + message + " ");
		if(action == AuthListener.Action.LOG_IN)
		{
			txtMessage.color = Color.red;
			// For example a failure shows as: Login failed (error 401, code: "message").
			txtMessage.text = "Login failed (error " + code + ", " + error + ": \"" + message + "\")";
		}
	}

	// Coroutine to go to the lobby scene after login is done.
	protected IEnumerator ProceedAfterLogin()
	{
		// A short real-time wait lets the success message and notification appear before the scene
		// changes.
		yield return new WaitForSecondsRealtime(0.1f);
		SceneManager.LoadScene(afterLogin);
	}
}
