// Enter a world, access control, create objects, edit objects.
using System.Threading;
using GLTFast;
using TMPro;
using UnityEngine;
using Xunit;

[Collection("App")]
public class WorldTests
{
    /// <summary>
    /// Advances the engine synchronously by count frames of 1/60 s each.
    /// </summary>
    static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            EngineLoop.Frame(1f / 60f);
        }
    }

    [Fact]
    public void EnterWorld_SyncsAccess_ShowsTheWorld_AndWiresTheEditor()
    {
        // The count is read first because the shared backend keeps its request counts across
        // tests.
        int before = Harness.Requests("/me/access/world/w-plaza");
        Harness.ToWorld();
        Assert.Equal("Entered Plaza", ToastNotification.Last);
        Assert.Equal("info", ToastNotification.LastStyle);
        Assert.True(Harness.Requests("/me/access/world/w-plaza") > before);
        Assert.True(Services.Get().AccessControl().CanCreateWorldContent());
        // Key E opens the edit panel and switches the editor into Editing mode.
        Harness.Do("key E");
        Assert.True(Harness.Active("EditPanel"));
        Assert.Equal(ObjectEditor.EditMode.Editing, Scenes.Editor.GetEditMode());
    }

    [Fact]
    public void Access_IsSyncedAgainEveryTenSeconds()
    {
        Harness.ToWorld();
        // The pause lets the request sent on entry finish and be logged before the count is taken.
        Thread.Sleep(200);
        int before = Harness.Requests("/me/access/world/w-plaza");
        // Ten seconds of 1/60 s frames are 600 frames: any 1200 frames in a row hold two syncs.
        Frames(2 * 600);
        // The pause gives the backend time to log the last sync, since it logs each request after
        // answering it.
        Thread.Sleep(500);
        // Exactly two more requests are expected, so the interval is neither shorter nor skipped.
        Assert.Equal(before + 2, Harness.Requests("/me/access/world/w-plaza"));
    }

    [Fact]
    public void Access_VisitOnlyUserMayNeitherCreateNorEdit()
    {
        Harness.ToWorld("bob@example.com", "bob123");
        Harness.Do("key C");
        Assert.Equal("You do not have permission to create content in this world", ToastNotification.Last);
        Assert.Equal("error", ToastNotification.LastStyle);
        Assert.False(Harness.Active("CreatePanel"));
        // With the create panel refused, the prim command does not create anything, even after a
        // short wait.
        Harness.Do("prim Cube Box");
        Harness.Until(() => false, 0.1f);
        Assert.Null(Harness.Find("Box"));
        Harness.Do("key E");
        Assert.Equal("You do not have permission to edit this world", ToastNotification.Last);
        Assert.False(Harness.Active("EditPanel"));
    }

    [Fact]
    public void Access_CreatorWithoutTheEditAndDeleteBitsIsRefusedEach()
    {
        // In the second world this user may create content but may not edit or delete it.
        Harness.ToLobby("bob@example.com", "bob123");
        Harness.Do("join 2");
        // Waits until the player exists and the access sync has granted creation, because both are
        // needed before creating.
        Assert.True(Harness.Until(() => Harness.Find<PlayerVars>() != null && Services.Get().AccessControl().CanCreateWorldContent()));
        Harness.Do("key C", "prim Cube Box");
        Assert.True(Harness.Until(() => Harness.Find("Box") != null));
        Harness.Do("key E", "click Box");
        GameObject box = Harness.Find("Box");
        Harness.Do("key RightArrow");
        Assert.Equal("You do not have permission to edit Box", ToastNotification.Last);
        // The refused move leaves the box where it was created.
        Assert.Equal(0f, box.transform.position.x, 3);
        Harness.Do("color 1 0 0");
        Assert.Equal(Color.white, box.GetComponent<MeshRenderer>().material.color);
        Harness.Do("key Delete");
        Assert.Equal("You do not have permission to delete Box", ToastNotification.Last);
        Harness.Until(() => false, 0.1f);
        Assert.NotNull(Harness.Find("Box"));
    }

    [Fact]
    public void Create_PrimsOfEachShapeAndAModel_ThreeUnitsBeforeTheAvatar()
    {
        Harness.ToWorld();
        Harness.Do("key C");
        Assert.True(Harness.Active("CreatePanel"));
        // The last argument of the model command is its scale, which gives the crate a local scale
        // of 2.
        Harness.Do("prim Cube Box", "prim Sphere Ball", "prim Cylinder Can", "model " + Harness.Files + "box.gltf Crate 2");
        // The model loads asynchronously, so the wait is for its mesh to appear.
        Assert.True(Harness.Until(() => Harness.Find("Crate")?.GetComponentInChildren<MeshFilter>() != null));

        GameObject box = Harness.Find("Box"), ball = Harness.Find("Ball"), can = Harness.Find("Can"), crate = Harness.Find("Crate");
        Assert.Equal("Cube", box.GetComponent<MeshFilter>().mesh.name);
        Assert.NotNull(box.GetComponent<BoxCollider>());
        Assert.Equal("Sphere", ball.GetComponent<MeshFilter>().mesh.name);
        Assert.NotNull(ball.GetComponent<SphereCollider>());
        Assert.Equal("Cylinder", can.GetComponent<MeshFilter>().mesh.name);
        // The sphere gets a SphereCollider, while the cylinder gets a BoxCollider just like the
        // cube.
        Assert.NotNull(can.GetComponent<BoxCollider>());
        Assert.Equal(Color.white, box.GetComponent<MeshRenderer>().material.color);
        // A new object is placed three units in front of the avatar, which here is (0, 0, 3).
        Assert.Equal(new Vector3(0f, 0f, 3f), box.transform.position);
        Assert.Equal("alice@example.com", box.GetComponent<WorldObject>().creator.Value.ToString());

        Assert.Equal(new Vector3(2f, 2f, 2f), crate.transform.localScale);
        // The loaded box model's mesh has 24 vertices.
        Assert.Equal(24, crate.GetComponentInChildren<MeshFilter>().mesh.vertexCount);
        Assert.NotNull(crate.GetComponent<BoxCollider>());
        Assert.NotNull(crate.GetComponent<GltfBoundsAsset>());
    }

    [Fact]
    public void Edit_SelectMoveColourTextureSoundAndDelete()
    {
        Harness.ToWorld();
        Harness.Do("key C", "prim Cube Box");
        Assert.True(Harness.Until(() => Harness.Find("Box") != null));
        GameObject box = Harness.Find("Box");
        TMP_Text targetName = Harness.Find("TargetName").GetComponent<TMP_Text>();

        Harness.Do("key E", "click Box");
        // An Outline component marks the selected object.
        Assert.NotNull(box.GetComponent<Outline>());
        Assert.Equal("Box", targetName.text);
        Harness.Do("key RightArrow");
        Assert.Equal(0.1f, box.transform.position.x, 3);
        Harness.Do("key LeftShift+LeftArrow");
        // One arrow press moves 0.1 and Shift moves 0.5, so 0.1 − 0.5 = −0.4; the scale stays
        // unchanged.
        Assert.Equal(-0.4f, box.transform.position.x, 3);
        Assert.Equal(Vector3.one, box.transform.localScale);

        Harness.Do("color 1 0 0", "texture " + Harness.Files + "blank.png", "audio " + Harness.Files + "tone.wav");
        Material material = box.GetComponent<MeshRenderer>().material;
        Assert.Equal(Color.red, material.color);
        // A colour that the world server sets by itself shows as well.
        box.GetComponent<PrimObject>().primColor.Value = Color.blue;
        // The material follows any change to primColor, not only changes made by the editor.
        Assert.Equal(Color.blue, material.color);
        // The texture and the sound load asynchronously, so both are waited for.
        Assert.True(Harness.Until(() => material.mainTexture != null && box.GetComponent<AudioSource>().isPlaying));
        Assert.Equal(64, material.mainTexture.width);
        Assert.Equal(32, material.mainTexture.height);
        Assert.Equal(8000, box.GetComponent<AudioSource>().clip.frequency);

        // Clicking "-" deselects, which removes the outline and clears the target name.
        Harness.Do("click -");
        Harness.Until(() => false, 0.05f);
        Assert.Null(box.GetComponent<Outline>());
        Assert.Equal("", targetName.text);

        Harness.Do("click Box", "key Delete");
        // Delete removes the box asynchronously, so the test waits for it to disappear.
        Assert.True(Harness.Until(() => Harness.Find("Box") == null));
    }
}
