using UnityEngine;

public class idle_mocap_follow_player : MonoBehaviour

{
    public GameObject Player;
    // Height of camera 
    public float cameraHeight = 10f;

    // Distance between player and camera 
    public float cameraDistance = 5f;

    private void Update()
    {
        // Store the player's current position 
        Vector3 playerPosition = Player.transform.position;
        // This logs the player's x position on every frame.
        Debug.Log(playerPosition.x);

        // The camera keeps a fixed height rather than following the player's y.
        playerPosition.y = cameraHeight;

        // Add some distance to camera 
        playerPosition.x = cameraDistance + playerPosition.x;

        // Update camera position 
        transform.position = playerPosition;
    }
}
