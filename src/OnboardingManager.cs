using UnityEngine;
using UnityEngine.Video;
using System.Collections;

public class OnboardingManager : MonoBehaviour, BackendService.BackendStateListener
{
	// The entry point UI.
	[SerializeField]
	private GameObject EntryPointUI;

	// The user login UI.
	[SerializeField]
	private GameObject LoginUI;

	// The service unavailable UI.
	[SerializeField]
	private GameObject ServiceUnavailableUI;

	// The background video player UI element.
	[SerializeField]
	private VideoPlayer BackgroundVideo;

	// Called after a component is initialized and before Start is called.
	protected void Awake()
	{
		// The UI resets in Awake, so the entry screen shows before the backend check begins in
		// Start.
		ResetUI();
	}

	// Called before the first frame update.
	protected void Start()
	{
		StartCoroutine(Connect());
	}

	// Waits a few seconds for the backend to either be up or not. Then sets up the UI accordingly.
	protected IEnumerator Connect()
	{
		// Wait up to 5 seconds to see if the server said something
		long then = System.DateTime.Now.Ticks;
		yield return new WaitForSecondsRealtime(0.1f);
		BackendService backend = Services.Get().Backend();
		// The loop exits early once the backend is up.
		while(!backend.IsUp() && System.DateTime.Now.Ticks - then < 5f * System.TimeSpan.TicksPerSecond)
		{
			yield return new WaitForSecondsRealtime(1f);
		}

		// Look at explicit status, or now if the server has gone silent, assume offline
		UpdateUI(backend.IsUp());
		// The listener is added only after the first UpdateUI, so later state changes update the
		// UI from then on.
		backend.AddBackendListener(this);
	}

	// Called when the app is tearing dows.
	protected void OnDestroy()
	{
		// Unregistering stops the backend calling into this destroyed component.
		Services.Get().Backend().RemoveBackendListener(this);
	}

	// Resets the UI to the entry point state.
	protected void ResetUI()
	{
		LoginUI.SetActive(false);
		ServiceUnavailableUI.SetActive(false);
		EntryPointUI.SetActive(true);
		
		// Things go weird if the background gets transitioned immediately
		BackgroundVideo.Play();
		// Play then Pause readies the background video while it stays paused on the entry screen.
		BackgroundVideo.Pause();
	}

	// Updates the UI elements to reflect the onboarding process.
	// isBackendUp True if the backend service is up.
	protected void UpdateUI(bool isBackendUp)
	{
		LoginUI.SetActive(isBackendUp);
		ServiceUnavailableUI.SetActive(!isBackendUp);
		EntryPointUI.SetActive(false);
		
		// Play the background if our backend says it's up
		if(isBackendUp)
		{
			BackgroundVideo.Play();
		}
		else
		{
			BackgroundVideo.Pause();
		}
	}

	// Called when the backend service changes state.
	public void OnBackendStateChange(bool isBackendUp)
	{
		UpdateUI(isBackendUp);
	}
}
