// Persistence: the object table in test.db through PersistenceService.
using System;
using System.Collections.Generic;
using System.IO;
using Mono.Data.Sqlite;
using UnityEngine;
using Xunit;

[Collection("App")]
public class PersistenceTests
{
    /// <summary>
    /// Builds a fresh test.db from schema.sql and closes that connection before the service is
    /// created. File.Delete does not throw when the file is absent.
    /// </summary>
    static PersistenceService NewDatabase()
    {
        File.Delete("test.db");
        var connection = new SqliteConnection("URI=file:test.db");
        connection.Open();
        var command = connection.CreateCommand();
        command.CommandText = File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "schema.sql"));
        command.ExecuteNonQuery();
        connection.Close();
        return new GameObject("Persistence").AddComponent<PersistenceService>();
    }

    /// <summary>
    /// Flattens each row into strings in this order: uuid, name, creator, owner, mime type, model
    /// URL, texture URL, position, scale, colour, audio. Rotation and the audio collection columns
    /// are dropped, so index 7 is the position.
    /// </summary>
    static List<string[]> Rows(PersistenceService service)
    {
        var rows = new List<string[]>();
        service.FetchAllObjects((uuid, name, creator, owner, mimeType, modelURL, textureURL, position, rotation, scale, color, audio, audioCollection, audioID) =>
            rows.Add(new[] { uuid, name, creator, owner, mimeType, modelURL, textureURL, position.ToString(), scale.ToString(), color.ToString(), audio }));
        return rows;
    }

    /// <summary>
    /// Creates the component on a new GameObject and sets only its uuid, name and creator values.
    /// </summary>
    static T Make<T>(string uuid, string name, string creator) where T : WorldObject
    {
        T o = new GameObject(name).AddComponent<T>();
        o.objectUUID.Value = uuid;
        o.objectName.Value = name;
        o.creator.Value = creator;
        return o;
    }

    [Fact]
    public void Objects_AreCreatedReadUpdatedAndDeleted()
    {
        EngineLoop.Reset();
        PersistenceService service = NewDatabase();
        PrimObject prim = Make<PrimObject>("u-1", "Box", "alice@example.com");
        prim.primType.Value = PrimitiveType.Cube;
        prim.primColor.Value = Color.red;
        prim.transform.localScale = new Vector3(1.5f, 1f, 1f);
        ModelObject model = Make<ModelObject>("u-2", "Crate", "alice@example.com");
        model.modelURL.Value = "http://127.0.0.1/files/box.gltf";
        service.CreateObject(prim);
        service.CreateObject(model);

        List<string[]> rows = Rows(service);
        Assert.Equal(2, rows.Count);
        // Owner comes back equal to the creator although only the creator was set. The unset URLs
        // and audio read back as empty strings, and vectors print with two decimals.
        Assert.Equal(new[] { "u-1", "Box", "alice@example.com", "alice@example.com", "prim/box", "", "", "(0.00, 0.00, 0.00)", "(1.50, 1.00, 1.00)", Color.red.ToString(), "" }, rows[0]);
        // Rows come back in the order they were inserted, so the model is the second row.
        Assert.Equal("model/gltf", rows[1][4]);
        Assert.Equal("http://127.0.0.1/files/box.gltf", rows[1][5]);
        Assert.Equal("", rows[1][6]);

        prim.transform.localPosition = new Vector3(1f, 2f, 3f);
        service.UpdateObject(prim);
        Assert.Equal("(1.00, 2.00, 3.00)", Rows(service)[0][7]);
        // A read that fails part way leaves the file free for the next write.
        Assert.Throws<InvalidOperationException>(() => service.FetchAllObjects((_, _, _, _, _, _, _, _, _, _, _, _, _, _) => throw new InvalidOperationException()));
        // This delete can only succeed if the failed read above released the database file.
        service.DeleteObject(prim);
        Assert.Equal(new[] { "u-2" }, Rows(service).ConvertAll(r => r[0]));
    }

    [Fact]
    public void Rows_WithNullColumnsReadBackEmpty_AndSanitizeFillsCreatorAndOwner()
    {
        // The app is booted so that Services holds a Worlds service, whose current world is what
        // sanitizing reads.
        Harness.Conf();
        Harness.Boot();
        Assert.True(Harness.Until(() => EngineLoop.CurrentScene == "Onboarding"));
        // The third argument is the creator that sanitizing later writes into the empty creator
        // and owner columns.
        Services.Get().Worlds().world = new WorldInfo("w-plaza", "Plaza", "alice@example.com");
        PersistenceService service = NewDatabase();
        var connection = new SqliteConnection("URI=file:test.db");
        connection.Open();
        var insert = connection.CreateCommand();
        // The row leaves creator, owner, the URLs and audio as NULL, and stores the scale values
        // as text.
        insert.CommandText = "INSERT INTO object (uuid, name, mimetype, translation_x, translation_y, translation_z, rotation_x, rotation_y, rotation_z, rotation_w, scale_x, scale_y, scale_z, color_r, color_g, color_b)"
            + " VALUES ('u-3', 'Old', 'prim/sphere', 0, 0, 0, 0, 0, 0, 1, '1', '1', '1', 1, 1, 1);";
        insert.ExecuteNonQuery();
        connection.Close();

        // NULL columns read back as empty strings, and a colour of 1, 1, 1 reads back as white.
        Assert.Equal(new[] { "u-3", "Old", "", "", "prim/sphere", "", "", "(0.00, 0.00, 0.00)", "(1.00, 1.00, 1.00)", Color.white.ToString(), "" }, Rows(service)[0]);
        service.SanitizePersistentState();
        Assert.Equal("alice@example.com", Rows(service)[0][2]);
        Assert.Equal("alice@example.com", Rows(service)[0][3]);
    }
}
