// Small parts, and the configuration rules that start-up rests on.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using GLTFast;
using UnityEngine;
using Xunit;

[Collection("App")]
public class PartsTests
{
    [Fact]
    public void ObjectTypes_MapPrimsToMimeTypesAndBack()
    {
        foreach (PrimitiveType type in new[] { PrimitiveType.Cube, PrimitiveType.Sphere, PrimitiveType.Cylinder })
        {
            // Mapping a primitive to its mime type and back gives the same primitive for each of
            // the three shapes that have a mapping.
            Assert.Equal(type, ObjectTypes.GetPrimTypeForMimeType(ObjectTypes.GetMimeTypeForPrimType(type)));
        }
        Assert.Equal("prim/box", ObjectTypes.GetMimeTypeForPrimType(PrimitiveType.Cube));
        Assert.Equal("model/gltf", ObjectTypes.GetMimeTypeForModel());
        // Neither lookup falls back to a default: Capsule has no mime type, and the model mime
        // type has no primitive, so both throw.
        Assert.Throws<KeyNotFoundException>(() => ObjectTypes.GetMimeTypeForPrimType(PrimitiveType.Capsule));
        Assert.Throws<KeyNotFoundException>(() => ObjectTypes.GetPrimTypeForMimeType("model/gltf"));
    }

    [Fact]
    public void Colliderator_GivesEachMeshOfALoadedModelACollider_Once()
    {
        EngineLoop.Reset();
        var root = new GameObject("Model");
        Task<bool> load = root.AddComponent<GltfBoundsAsset>().Load(Path.Combine(System.AppContext.BaseDirectory, "files", "box.gltf"));
        // Until waits for the load task to finish, and the task's result must be true for the glTF
        // file to count as loaded.
        Assert.True(Harness.Until(() => load.IsCompleted) && load.Result);
        Colliderator.Colliderify(root);
        // Colliderify runs twice on purpose: the mesh must still end up with exactly one
        // BoxCollider.
        Colliderator.Colliderify(root);
        GameObject mesh = root.transform.GetChild(0).gameObject;
        Assert.Single(mesh.GetComponents<BoxCollider>());
        // The ObjectInfo goes on the mesh child and points back to the model root, and the root
        // itself gets none.
        Assert.Same(root, mesh.GetComponent<ObjectInfo>().objectRoot);
        Assert.Null(root.GetComponent<ObjectInfo>());
    }

    [Fact]
    public void GameState_IsOneSharedInstanceOnAnObject()
    {
        EngineLoop.Reset();
        GameState state = GameState.GetGameState();
        Assert.NotNull(state.gameObject);
        // Calling GetGameState again returns the same instance rather than a new one.
        Assert.Same(state, GameState.GetGameState());
    }

    [Fact]
    public void Notifications_ShowToastsByStyle()
    {
        var notifications = new GameObject("Notifications").AddComponent<NotificationsService>();
        notifications.Alert("Low memory");
        // Alert shows its text with the "alert" style, and Error uses the "error" style.
        Assert.Equal(("Low memory", "alert"), (ToastNotification.Last, ToastNotification.LastStyle));
        notifications.Error("Failed");
        Assert.Equal("error", ToastNotification.LastStyle);
    }

    [Fact]
    public void Configuration_ReadsKeyValueLines_AndRefusesMissingOrDuplicateKeys()
    {
        // The file holds a comment line, a blank line, a value that itself contains '=' with
        // spaces around the entry, and an integer.
        File.WriteAllText("rules.conf", "# comment\n\n a.b = c = d \nnet.maxdl = 12\n");
        var config = new ConfigurationService("rules.conf");
        config.Refresh();
        // Only the first '=' splits the key from the value, and both sides are trimmed, so a.b
        // reads back as "c = d"; each key is looked up as a section and a name.
        Assert.Equal("c = d", config.Get<string>("a", "b"));
        Assert.Equal(12, config.Get<int>("net", "maxdl"));
        // Asking for a key that is not there throws ConfigurationException rather than returning a
        // default.
        Assert.Throws<ConfigurationException>(() => config.Get<string>("a", "c"));
        File.AppendAllText("rules.conf", "a.b = e\n");
        // Once a second a.b line is appended, the next Refresh rejects the duplicate key.
        Assert.Throws<System.ArgumentException>(() => config.Refresh());
        // A missing file already fails in the constructor, before any Refresh.
        Assert.Throws<System.ArgumentException>(() => new ConfigurationService("absent.conf"));
    }
}
