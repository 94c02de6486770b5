using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using System.Collections.Generic;
using static BackendAPI.Contract;

// Service responsible for managing asset collections.
public class AssetService : MonoBehaviour
{
	// Our collections by name.
	private readonly Dictionary<string, CollectionInfo> collections = new Dictionary<string, CollectionInfo>();
	
	// Our assets for our collections, by collection ID and then asset ID.
	private readonly Dictionary<string, Dictionary<string, AssetInfo>> assets = new Dictionary<string, Dictionary<string, AssetInfo>>();
}
