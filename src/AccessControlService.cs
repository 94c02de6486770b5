using UnityEngine;
using System;

// Service responsible for checking access permissions in the current world.
public class AccessControlService : MonoBehaviour
{
	// Visit the world.
	private static int PERMISSION_VISIT = 1 << 0;
	
	// Add new world content.
	private static int PERMISSION_CREATE = 1 << 1;
	
	// Edit existing content.
	private static int PERMISSION_EDIT = 1 << 2;

	// Delete existing content.
	private static int PERMISSION_DELETE = 1 << 3;

	// True if we have successfully initialized.
	private bool initialized = false;

	// Our accumulation of elapsed time since the last time we synched access.
	private float elapsedSinceLastSync = 0f;

	// The API to use to communicate with the backend.
	private BackendAPI api;

	// Our access bitmask.
	private int access = 0;

	// Returns if we are initialized.
	public bool IsInitialized()
	{
		return initialized;
	}
	
	// Initializes us.
	public void Initialize(BackendAPI api)
	{
		this.api = api;
		initialized = true;
	}

	// Called every frame. Synchronizes access bitmask with backend.
	protected void Update()
	{
		elapsedSinceLastSync += Time.deltaTime;
		// Access is fetched again roughly every 10 seconds of scaled frame time.
		if(elapsedSinceLastSync > 10f)
		{
			elapsedSinceLastSync = 0f; 
			Sync();
		}
	}

	// Sync access bitmask with the backend.
	public void Sync()
	{		
		// No access if we can't or arent logged in or arent in a worlds
		if(Services.Get().User().GetCurrentUser() == null || Services.Get().Worlds().world == null)
		{
			// With no user or world, the last fetched access bitmask is kept as it is.
			return;
		}

		// Request our access
		String userToken = Services.Get().User().GetToken();
		String worldID = Services.Get().Worlds().world.GetUUID();
		Debug.Log("ACCESS_CONTROL syncing access for " + worldID);
		// Failures are only logged, so access keeps its previous value.
		api.GetWorldAccess(userToken, worldID, OnGetWorldAccessSuccess, (long code, string message, string error) => {Debug.Log(code + " " + message + " " + error);});
	}
	
	// True if we can delete the given world object.
	public bool CanDeleteWorldObject(WorldObject worldObject)
	{
		if(!initialized)
		{
			return false;
		}

		// The owner matches the current user's email, or the user holds the delete bit (8).
		return worldObject.owner.Value.ToString() == Services.Get().User().GetCurrentUser().email || HasPermission(PERMISSION_DELETE);
	}
	
	// True if we can edit the given world object.
	public bool CanEditWorldObject(WorldObject worldObject)
	{
		if(!initialized)
		{
			return false;
		}

		// The owner matches the current user's email, or the user holds the edit bit (4).
		return worldObject.owner.Value.ToString() == Services.Get().User().GetCurrentUser().email || HasPermission(PERMISSION_EDIT);
	}
	
	// True if we can instantiate new content in the world.
	public bool CanCreateWorldContent()
	{
		if(!initialized)
		{
			return false;
		}

		return HasPermission(PERMISSION_CREATE);
	}

	// True if we can edit the current world.
	public bool CanEditWorld()
	{
		if(!initialized)
		{
			return false;
		}

		// Either the create bit (2) or the edit bit (4) is enough to edit the world.
		return HasPermission(PERMISSION_CREATE) || HasPermission(PERMISSION_EDIT);
	}

	// Called when our access request has succeeded.
	// code The HTTP result code.
	// response The response from the backend.
	protected void OnGetWorldAccessSuccess(long code, BackendAPI.Contract.WorldAccessResponse response)
	{
		// The backend sends the bitmask as a decimal string; "6" means create and edit.
		access = int.Parse(response.data.access);
		Debug.Log("ACCESS_CONTROL access " + access);
	}

	// True if we have all of the given permissions.
	// permissionBitmask The bitmask representing the permissions to check.
	protected bool HasPermission(int permissionBitmask)
	{
		// Every requested bit must be set: with access 6, mask 2 passes and mask 10 fails.
		return (access & permissionBitmask) == permissionBitmask;
	}
}
