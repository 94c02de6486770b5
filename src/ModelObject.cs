using Unity.Netcode;
using UnityEngine;
using System;
using GLTFast;
using Unity.Collections;

// Represents an object in the world.
public class ModelObject : WorldObject
{
	// The URL for the model asset.
	[SerializeField]
	public NetworkVariable<FixedString512Bytes> modelURL = new NetworkVariable<FixedString512Bytes>();

	// Sets up this NetworkBehavior. The server initializes its WorldObject variables and the client hooks up
	// all the event listeners.
	public override async void OnNetworkSpawn() 
	{
		// The base call comes first so the shared WorldObject listeners and audio load are set up
		// before the model load starts.
		base.OnNetworkSpawn();

		Debug.Log("MODEL_OBJECT CLIENT loading model for " + objectName.Value + " from " + modelURL.Value);

		GltfBoundsAsset gltf = gameObject.AddComponent<GltfBoundsAsset>();
		// Automatic loading is turned off so the load waits until the resource cache has resolved
		// the URL.
		gltf.LoadOnStartup = false;

		System.Uri real_uri = await Services.Get().ResourceCache().GetResourceURI(new Uri(modelURL.Value.ToString()), Services.Get().User().GetToken());

		// load only the render meshes
		gltf.InstantiationSettings = new InstantiationSettings();
		// Mesh-only masking skips cameras, lights and animation in the glTF, so only render meshes
		// are instantiated.
		gltf.InstantiationSettings.Mask = ComponentType.Mesh;

		await gltf.Load(real_uri.AbsolutePath);
	}
}
