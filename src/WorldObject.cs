using Unity.Netcode;
using UnityEngine;
using System;
using System.Collections.Generic;
using Unity.Collections;

// Represents an object in the world.
public class WorldObject : NetworkBehaviour
{
	// The unique identifier of this world object.
	[SerializeField]
	public NetworkVariable<FixedString64Bytes> objectUUID = new NetworkVariable<FixedString64Bytes>();
	
	// The name of this world object.
	[SerializeField]
	public NetworkVariable<FixedString64Bytes> objectName = new NetworkVariable<FixedString64Bytes>();
	
	// The user who created this object.
	[SerializeField]
	public NetworkVariable<FixedString64Bytes> creator = new NetworkVariable<FixedString64Bytes>();
	
	// The user who currently owns this object.
	[SerializeField]
	public NetworkVariable<FixedString64Bytes> owner = new NetworkVariable<FixedString64Bytes>();
	
	// The URL to the asset of this object.
	[SerializeField]
	public NetworkVariable<FixedString512Bytes> audiosourceAssetCollectionURL = new NetworkVariable<FixedString512Bytes>();
	
	// The ID of the asset of this object.
	[SerializeField]
	public NetworkVariable<FixedString64Bytes> audiosourceAssetID = new NetworkVariable<FixedString64Bytes>();
	
	// The URL of this object's audiosource.
	[SerializeField]
	public NetworkVariable<FixedString512Bytes> audiosourceURL = new NetworkVariable<FixedString512Bytes>();
	
	// Our list of registered listeners.
	private readonly List<WorldObjectListener> listeners = new List<WorldObjectListener>();

	public override void OnNetworkSpawn() 
	{
		// Subclasses call this first, so these listeners and the audio load run before their own
		// setup.
		base.OnNetworkSpawn();

		Debug.Log("WORLD_OBJECT CLIENT NetworkSpawn " + objectUUID.Value + " " + objectName.Value + " " + creator.Value + " " + owner.Value);

		// Set the name of the game object in Unity. Useful for debugging.
		gameObject.name = objectName.Value.ToString();

		// Each variable change notifies every registered listener with this object.
		objectUUID.OnValueChanged += (previousValue, newValue) => FireWorldObjectChanged();
		objectName.OnValueChanged += (previousValue, newValue) => FireWorldObjectChanged();
		creator.OnValueChanged += (previousValue, newValue) => FireWorldObjectChanged();
		owner.OnValueChanged += (previousValue, newValue) => FireWorldObjectChanged();

		audiosourceAssetCollectionURL.OnValueChanged += (previousValue, newValue) => FireWorldObjectChanged();
		audiosourceAssetID.OnValueChanged += (previousValue, newValue) => FireWorldObjectChanged();
		// Only the audio URL triggers a reload; the collection URL and asset ID just notify
		// listeners.
		audiosourceURL.OnValueChanged += (previousValue, newValue) => {UpdateAudiosource(); FireWorldObjectChanged();};

		// Audio set at spawn time does not fire OnValueChanged, so it is loaded here explicitly.
		UpdateAudiosource();
	}

	// Adds a listener to this objects.
	public void AddWorldObjectListener(WorldObjectListener listener)
	{
		// The same listener added twice is notified twice; Remove drops only one entry.
		listeners.Add(listener);
	}

	// Removes a listener from this objects.
	public void RemoveWorldObjectListener(WorldObjectListener listener)
	{
		listeners.Remove(listener);
	}

	// Get all our listeners and tell them we changed.
	protected void FireWorldObjectChanged()
	{
		// A listener that adds or removes listeners while being notified changes the list during
		// enumeration, which throws.
		foreach(WorldObjectListener listener in listeners)
		{
			listener.OnWorldObjectChanged(this);
		}
	}

	// Called when the audiosource URL has changed.
	protected async void UpdateAudiosource()
	{
		Debug.Log("WORLD_OBJECT CLIENT setting texture for " + objectName.Value + " to " + audiosourceURL.Value);
		// An empty URL leaves the current clip playing.
		if(!audiosourceURL.Value.IsEmpty)
		{
			string uri_string = audiosourceURL.Value.ToString();

			// Fetch the audio clip
			Uri uri = new Uri(uri_string);
			// The URL is resolved through the cache with the user's token, then the clip is loaded
			// and played from the start.
			System.Uri real_uri = await Services.Get().ResourceCache().GetResourceURI(uri, Services.Get().User().GetToken());
			AudioClip clip = await Services.Get().ResourceLoader().LoadAudioClip(real_uri);

			// A load overtaken by a later URL change leaves the clip to that change.
			if(audiosourceURL.Value.ToString() != uri_string)
			{
				return;
			}
			
			// Play it
			AudioSource a = GetComponent<AudioSource>();
			a.clip = clip;
			a.Play();
		}
	}
}
