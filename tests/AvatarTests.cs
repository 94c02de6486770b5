// Avatars: each avatar controller of the player prefab, another user's avatar, and the camera.
using TMPro;
using Unity.Netcode;
using UnityEngine;
using Xunit;

[Collection("App")]
public class AvatarTests
{
    /// <summary>
    /// Presses every key named in the '+'-separated list, steps the given number of 1/60 s frames,
    /// then releases the keys; for example "W+LeftShift" held for 30 frames is half a second of
    /// both keys down.
    /// </summary>
    static void Hold(string keys, int frames)
    {
        foreach (string key in keys.Split('+'))
        {
            // Each name must be an exact KeyCode member name, because Enum.Parse throws on any
            // other text.
            Input.SetKey((KeyCode)System.Enum.Parse(typeof(KeyCode), key), true);
        }
        for (int i = 0; i < frames; i++)
        {
            EngineLoop.Frame(1f / 60f);
        }
        foreach (string key in keys.Split('+'))
        {
            Input.SetKey((KeyCode)System.Enum.Parse(typeof(KeyCode), key), false);
        }
        // This extra frame runs after the release, so controllers see the key go up before the
        // caller checks anything.
        EngineLoop.Frame(1f / 60f);
    }

    // Walks, runs, turns and waves the local avatar; returns it.
    static GameObject Drive(string avatar)
    {
        Harness.ToWorld(avatar: avatar);
        GameObject player = Harness.Find<PlayerVars>().gameObject;
        Assert.True(player.GetComponent<NetworkObject>().IsLocalPlayer);
        // Thirty frames at 1/60 s is half a second, so the walk assertion below means 2 units per
        // second, checked to one decimal place.
        Hold("W", 30);
        float walked = player.transform.position.z;
        Assert.Equal(1f, walked, 1);
        Hold("W+LeftShift", 30);
        // Running adds 3 units in the same half second, which is 6 units per second.
        Assert.Equal(3f, player.transform.position.z - walked, 1);
        Hold("D", 30);
        // Precision 0 compares the yaw to the nearest whole degree.
        Assert.Equal(90f, player.transform.eulerAngles.y, 0);
        Hold("G", 1);
        Assert.Contains(Animator.StringToHash("wave"), player.GetComponent<Animator>().triggers);
        return player;
    }

    // Another user's avatar arrives from the world server and later changes alias and colour.
    static void Visitor()
    {
        // The three numbers are colour components: 0 1 0 is checked as green below, and 1 0 0
        // later as red.
        Harness.Do("visitor Zed 0 1 0");
        // The ?. keeps the poll from throwing during the frames before the visitor exists, and
        // Until gives up after 10 seconds.
        Assert.True(Harness.Until(() => Harness.Find("Visitor")?.GetComponent<NetworkObject>().IsSpawned == true));
        GameObject visitor = Harness.Find("Visitor");
        Assert.False(visitor.GetComponent<NetworkObject>().IsOwner);
        // The visitor's PlayerVars must be the object at index 1 of PlayerData's playerVars.
        Assert.Same(visitor.GetComponent<PlayerVars>(), PlayerData.GetPlayerData().playerVars[1]);
        Assert.Equal("Zed", visitor.GetComponentInChildren<TMP_Text>().text);
        Assert.Equal(Color.green, visitor.GetComponentInChildren<MeshRenderer>().material.GetColor("_Color"));
        // The same visitor object is checked again, so the second command must update it in place
        // rather than spawn another object.
        Harness.Do("visitor Zoe 1 0 0");
        Assert.Equal("Zoe", visitor.GetComponentInChildren<TMP_Text>().text);
        Assert.Equal(Color.red, visitor.GetComponentInChildren<MeshRenderer>().material.GetColor("_Color"));
    }

    [Fact]
    public void NetCharacterController_MovesShowsAliasAndTakesTheCamera()
    {
        GameObject player = Drive("NetCharacterController");
        Assert.Equal("Alice", player.GetComponentInChildren<TMP_Text>().text);
        Assert.Same(player.transform, Camera.main.transform.parent);
        Visitor();
    }

    [Fact]
    public void JMNetCharacterController_MovesAndShowsAliasThroughItsVirtualBody()
    {
        GameObject player = Drive("JMNetCharacterController");
        Assert.Equal("Alice", player.GetComponentInChildren<TMP_Text>().text);
        Assert.Equal(Color.white, player.GetComponentInChildren<MeshRenderer>().material.GetColor("_Color"));
        Visitor();
    }

    [Fact]
    public void PlayerNetwork_MovesAndTakesTheCamera()
    {
        GameObject player = Drive("PlayerNetwork");
        Assert.Same(player.transform, Camera.main.transform.parent);
        // The camera sits 3 units up and 3 units back in the player's local space.
        Assert.Equal(new Vector3(0f, 3f, -3f), Camera.main.transform.localPosition);
    }

    [Fact]
    public void FollowScripts_KeepTheCameraBesideThePlayer()
    {
        // Reset without Boot leaves an empty scene, so only the objects made here take part.
        EngineLoop.Reset();
        var player = new GameObject("Player");
        player.transform.position = new Vector3(1f, 0.5f, 2f);
        var idle = new GameObject("IdleCamera").AddComponent<idle_mocap_follow_player>();
        var moving = new GameObject("MovingCamera").AddComponent<movement_mocap_follow_player>();
        idle.Player = moving.Player = player;
        EngineLoop.Frame(1f / 60f);
        // With the player at (1, 0.5, 2), both cameras end at (6, 10, 2): x is 5 greater, z is the
        // same, and y is 10.
        Assert.Equal(new Vector3(6f, 10f, 2f), idle.transform.position);
        Assert.Equal(new Vector3(6f, 10f, 2f), moving.transform.position);
    }
}
