using Unity.Netcode;
using UnityEngine;
using System;
using Unity.Collections;

// Represents a primitive shape object in the world.
public class PrimObject : WorldObject
{
	// The URL of the asset collection holding the texture.
	[SerializeField]
	public NetworkVariable<FixedString512Bytes> textureAssetCollectionURL = new NetworkVariable<FixedString512Bytes>();

	// The ID of the texture asset.
	[SerializeField]
	public NetworkVariable<FixedString64Bytes> textureAssetID = new NetworkVariable<FixedString64Bytes>();

	// The primitive shape type. 0=Sphere, 1=Capsule, 2=Cylinder, 3=Cube, 4=Plane, 5=Quad.
	[SerializeField]
	public NetworkVariable<PrimitiveType> primType = new NetworkVariable<PrimitiveType>(PrimitiveType.Sphere);

	// The color of the object.
	[SerializeField]
	public NetworkVariable<Color> primColor = new NetworkVariable<Color>();

	// The url of the object's texture image.
	[SerializeField]
	public NetworkVariable<FixedString512Bytes> primTextureURL = new NetworkVariable<FixedString512Bytes>();

	// Converts this object to using the "Opaque" render mode.
	public static void MakeOpaque(Material material)
	{
		// The empty tag and render queue -1 make the material fall back to the shader's own opaque
		// defaults.
		material.SetOverrideTag("RenderType", "");
		material.SetFloat("_Mode", 0);
		material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
		material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
		material.SetInt("_ZWrite", 1);
		material.DisableKeyword("_ALPHATEST_ON");
		material.DisableKeyword("_ALPHABLEND_ON");
		material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
		material.renderQueue = -1;
	}

	// Converts this object to using the "Transparent" render mode.
	public static void MakeTransparent(Material material)
	{
		// Queue 3000 is the transparent queue, so the object draws after opaque geometry.
		material.SetOverrideTag("RenderType", "Transparent");
		material.SetFloat("_Mode", 3);
		material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
		material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
		// Depth writes are off so surfaces behind a transparent one still show through.
		material.SetInt("_ZWrite", 0);
		material.DisableKeyword("_ALPHATEST_ON");
		material.EnableKeyword("_ALPHABLEND_ON");
		material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
		material.renderQueue = 3000;
	}

	// Sets up this NetworkBehavior. The server initializes its PrimObject variables and the client hooks up
	// all the event listeners.
	public override void OnNetworkSpawn() 
	{
		base.OnNetworkSpawn();

		// Listeners are attached before the initial state is applied, so later server changes
		// refresh the texture and notify listeners.
		textureAssetCollectionURL.OnValueChanged += OnCollectionURLChanged;
		textureAssetID.OnValueChanged += OnAssetIDChanged;
		primColor.OnValueChanged += OnColorChanged;
		primTextureURL.OnValueChanged += OnURLChanged;

		Debug.Log("PRIM_OBJECT CLIENT adding mesh for " + objectName.Value + " from " + primType.Value);
		MeshRenderer r = GetComponent<MeshRenderer>();
		// Each object gets its own material instance, so setting color or texture never affects
		// other prims sharing the shader.
		r.material = new Material(Shader.Find("Standard"));
		r.material.color = primColor.Value;
		// UpdateTexture is async, so the texture arrives after spawn returns; the color shows
		// until then.
		UpdateTexture();

		MeshFilter meshFilter = GetComponent<MeshFilter>();
		// Only Cube, Sphere and Cylinder receive a mesh and collider; other values leave the
		// MeshFilter and collider as they are.
		switch(primType.Value)
		{
			case PrimitiveType.Cube:
				meshFilter.mesh = Resources.GetBuiltinResource<Mesh>("Cube.fbx");
				gameObject.AddComponent<BoxCollider>();
				break;
			case PrimitiveType.Sphere:
				meshFilter.mesh = Resources.GetBuiltinResource<Mesh>("Sphere.fbx");
				gameObject.AddComponent<SphereCollider>();
				break;
			case PrimitiveType.Cylinder:
				meshFilter.mesh = Resources.GetBuiltinResource<Mesh>("Cylinder.fbx");
				// A cylinder gets a box collider, so collisions follow its bounding box rather
				// than its round sides.
				gameObject.AddComponent<BoxCollider>();
				break;
		}
	}

	// Per frame update.
	protected void Update()
	{
	}

	// Called when color has changed.
	private void OnColorChanged(Color oldValue, Color newValue)
	{
		GetComponent<MeshRenderer>().material.color = newValue;
		FireWorldObjectChanged();
	}
	
	// Called when texture URL has changed.
	protected async void UpdateTexture()
	{
		Debug.Log("PRIM_OBJECT CLIENT setting texture for " + objectName.Value + " to " + primTextureURL.Value);
		// An empty URL leaves any existing texture on the material untouched.
		if(!primTextureURL.Value.IsEmpty)
		{
			string uri_string = primTextureURL.Value.ToString();

			// Fetch the image
			Uri uri = new Uri(uri_string);
			// The URL is resolved through the cache with the user's token before the image is
			// fetched.
			System.Uri real_uri = await Services.Get().ResourceCache().GetResourceURI(uri, Services.Get().User().GetToken());
			Texture2D tex = await Services.Get().ResourceLoader().LoadTexture2D(real_uri);

			// A load overtaken by a later URL change leaves the texture to that change.
			if(primTextureURL.Value.ToString() != uri_string)
			{
				return;
			}

			// Put it on the material
			MeshRenderer r = GetComponent<MeshRenderer>();
			r.material.mainTexture = tex;
		}
	}

	// Called when texture URL has changed.
	private void OnURLChanged(FixedString512Bytes oldValue, FixedString512Bytes newValue)
	{
		// The texture load runs in the background, so listeners are told of the change before the
		// new texture is applied.
		UpdateTexture();
		FireWorldObjectChanged();
	}

	// Called when collection URL has changed.
	private void OnCollectionURLChanged(FixedString512Bytes oldValue, FixedString512Bytes newValue)
	{
		FireWorldObjectChanged();
	}

	// Called when asset ID has changed.
	private void OnAssetIDChanged(FixedString64Bytes oldValue, FixedString64Bytes newValue)
	{
		FireWorldObjectChanged();
	}
}
