/*
 * Stores world objects in an SQLite table named object in test.db, opening a new connection for
 * each operation. FetchAllObjects reads every row and hands its fields to a callback.
 * CreateObject, UpdateObject and DeleteObject flatten a WorldObject into column values and run one
 * of three parameterized statements selected by ObjectQueryType. SanitizePersistentState fills
 * empty creator and owner columns with the current world's owner.
 */
using Mono.Data.Sqlite;
using System.Data;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

public class PersistenceService : MonoBehaviour
{

    /// <summary>
    /// Called once per row by FetchAllObjects; a NULL texture URL or audio column arrives as an
    /// empty string, not null.
    /// </summary>
    public delegate void ObjectResultHandler(string uuid, string name, string creator, string owner, string mimeType, string modelURL, string textureURL, Vector3 position, Quaternion rotation, Vector3 scale, Color color, string audiosourceURL, string audiosourceAssetCollectionURL, string audiosourceAssetID);

    /// <summary>
    /// Key into queries; ExecuteObjectQuery picks the SQL text with it.
    /// </summary>
    protected enum ObjectQueryType
    {
        Create,
        Update,
        Delete
    }

    protected Dictionary<ObjectQueryType, string> queries = new Dictionary<ObjectQueryType, string>()
    {
        {
            ObjectQueryType.Create,
            "INSERT INTO object (" +
            "    uuid," +
            "    name," +
            "    creator," +
            "    owner," +
            "    mimetype," +
            "    model_url," +
            "    texture_url," +
            "    translation_x," +
            "    translation_y," +
            "    translation_z," +
            "    rotation_x," +
            "    rotation_y," +
            "    rotation_z," +
            "    rotation_w," +
            "    scale_x," +
            "    scale_y," +
            "    scale_z," +
            "    color_r," +
            "    color_g," +
            "    color_b," +
            "    texture_asset_collection_url," +
            "    texture_asset_id," +
            "    audio_url," +
            "    audio_asset_collection_url," +
            "    audio_asset_id" +
            ") VALUES (" +
            "    @uuid," +
            "    @name," +
            "    @creator," +
            "    @owner," +
            "    @mimetype," +
            "    @model_url," +
            "    @texture_url," +
            "    @translation_x," +
            "    @translation_y," +
            "    @translation_z," +
            "    @rotation_x," +
            "    @rotation_y," +
            "    @rotation_z," +
            "    @rotation_w," +
            "    @scale_x," +
            "    @scale_y," +
            "    @scale_z," +
            "    @color_r," +
            "    @color_g," +
            "    @color_b," +
            "    @texture_asset_collection_url," +
            "    @texture_asset_id," +
            "    @audio_url," +
            "    @audio_asset_collection_url," +
            "    @audio_asset_id" +
            ");"
        },
        {
            ObjectQueryType.Update,
            "UPDATE object SET " +
            "    name = @name," +
            "    creator = @creator," +
            "    owner = @owner," +
            "    mimetype = @mimetype," +
            "    model_url = @model_url," +
            "    texture_url = @texture_url," +
            "    translation_x = @translation_x," +
            "    translation_y = @translation_y," +
            "    translation_z = @translation_z," +
            "    rotation_x = @rotation_x," +
            "    rotation_y = @rotation_y," +
            "    rotation_z = @rotation_z," +
            "    rotation_w = @rotation_w," +
            "    scale_x = @scale_x," +
            "    scale_y = @scale_y," +
            "    scale_z = @scale_z," +
            "    color_r = @color_r," +
            "    color_g = @color_g," +
            "    color_b = @color_b," +
            "    texture_asset_collection_url = @texture_asset_collection_url," +
            "    texture_asset_id = @texture_asset_id," +
            "    audio_url = @audio_url," +
            "    audio_asset_collection_url = @audio_asset_collection_url," +
            "    audio_asset_id = @audio_asset_id" +
            " WHERE " +
            "    uuid=@uuid;"
        },
        {
            ObjectQueryType.Delete,
            "DELETE FROM object WHERE " +
            "    uuid=@uuid;"
        }
    };

    public void Start()
    {
    }

    /// <summary>
    /// Reads the whole table and calls objectResultHandler once per row; an empty table makes no
    /// calls. The handler runs while the connection and reader are still open. A throw from the
    /// handler or from a column read ends the scan, and the using declarations still release the
    /// reader, command and connection.
    /// </summary>
    public void FetchAllObjects(ObjectResultHandler objectResultHandler)
    {
        Debug.Log("################ FetchAllObjects BEGIN");

        using var dbConnection = new SqliteConnection("URI=file:test.db");

        dbConnection.Open();

        using var dbCommand = dbConnection.CreateCommand();

        dbCommand.CommandType = CommandType.Text;
        dbCommand.CommandText = "SELECT * FROM object;";

        using var reader = dbCommand.ExecuteReader();

        while (reader.Read())
        {
            string uuid = reader.GetString("uuid");
            string name = reader.GetString("name");
            // creator, owner and model_url go through GetValue(...).ToString(), which turns a NULL
            // column into an empty string instead of throwing.
            string creator = reader.GetValue("creator").ToString();
            string owner = reader.GetValue("owner").ToString();
            string mimeType = reader.GetString("mimetype");

            // texture_url and the three audio columns test IsDBNull explicitly, so NULL also
            // becomes an empty string.
            string textureURL = reader.IsDBNull("texture_url") ? "" : reader.GetString("texture_url");
            string modelURL = reader.GetValue("model_url").ToString();

            var position = new Vector3(reader.GetFloat("translation_x"), reader.GetFloat("translation_y"), reader.GetFloat("translation_z"));
            // Components are read in x, y, z, w order, the same order ExecuteObjectQuery stores
            // them in.
            var rotation = new Quaternion(reader.GetFloat("rotation_x"), reader.GetFloat("rotation_y"), reader.GetFloat("rotation_z"), reader.GetFloat("rotation_w"));

            // Scale is read as text and parsed with the invariant culture, so '1.5' gives 1.5
            // whatever the system's decimal separator is. Text that is not a number throws
            // FormatException.
            Vector3 scale = new Vector3(float.Parse(reader.GetString("scale_x"), CultureInfo.InvariantCulture), float.Parse(reader.GetString("scale_y"), CultureInfo.InvariantCulture), float.Parse(reader.GetString("scale_z"), CultureInfo.InvariantCulture));

            // Only red, green and blue are stored, and this Color constructor sets alpha to 1.
            var color = new Color(reader.GetFloat("color_r"), reader.GetFloat("color_g"), reader.GetFloat("color_b"));

            string audiosourceURL = reader.IsDBNull("audio_url") ? "" : reader.GetString("audio_url");
            string audiosourceAssetCollectionURL = reader.IsDBNull("audio_asset_collection_url") ? "" : reader.GetString("audio_asset_collection_url");
            string audiosourceAssetID = reader.IsDBNull("audio_asset_id") ? "" : reader.GetString("audio_asset_id");

            objectResultHandler(uuid, name, creator, owner, mimeType, modelURL, textureURL, position, rotation, scale, color, audiosourceURL, audiosourceAssetCollectionURL, audiosourceAssetID);
        }

        Debug.Log("################ FetchAllObjects END");
    }

    public void CreateObject(WorldObject worldObject)
    {
        ExecuteObjectQuery(ObjectQueryType.Create, worldObject);
    }

    public void UpdateObject(WorldObject worldObject)
    {
        ExecuteObjectQuery(ObjectQueryType.Update, worldObject);
    }

    public void DeleteObject(WorldObject worldObject)
    {
        ExecuteObjectQuery(ObjectQueryType.Delete, worldObject);
    }

    /// <summary>
    /// Flattens a WorldObject into column values. Identity, name, creator and audio fields come
    /// from the Value of the object's fields. Position, rotation and scale are local, so they are
    /// relative to the parent transform. Any type other than PrimObject or ModelObject throws
    /// InvalidOperationException before the database is opened.
    /// </summary>
    protected void ExecuteObjectQuery(ObjectQueryType queryType, WorldObject worldObject)
    {
        string uuid = worldObject.objectUUID.Value.ToString();
        string name = worldObject.objectName.Value.ToString();
        string creator = worldObject.creator.Value.ToString();
        // Owner is always written equal to creator, for inserts and updates alike.
        string owner = creator;
        Vector3 position = worldObject.gameObject.transform.localPosition;
        Quaternion rotation = worldObject.gameObject.transform.localRotation;
        Vector3 scale = worldObject.gameObject.transform.localScale;

        string mimeType;
        string textureURL;
        string modelURL;
        Color color;

        string texture_asset_collection_uri;
        string texture_asset_id;

        string audiosourceURL = worldObject.audiosourceURL.Value.ToString();
        string audiosourceAssetCollectionURL = worldObject.audiosourceAssetCollectionURL.Value.ToString();
        string audiosourceAssetID = worldObject.audiosourceAssetID.Value.ToString();

        if (worldObject is PrimObject)
        {
            var primObject = worldObject as PrimObject;

            mimeType = ObjectTypes.GetMimeTypeForPrimType(primObject.primType.Value);
            textureURL = primObject.primTextureURL.Value.ToString();
            // Prims get their mime type from the prim type and store texture URL, color and
            // texture asset fields; the model URL is passed as null.
            modelURL = null;
            color = primObject.primColor.Value;

            texture_asset_collection_uri = primObject.textureAssetCollectionURL.Value.ToString();
            texture_asset_id = primObject.textureAssetID.Value.ToString();
        }
        else if (worldObject is ModelObject)
        {
            var modelObject = worldObject as ModelObject;

            mimeType = ObjectTypes.GetMimeTypeForModel();
            modelURL = modelObject.modelURL.Value.ToString();
            textureURL = null;
            // Model objects always store white as their color and pass null for the texture URL
            // and texture asset fields.
            color = Color.white;

            texture_asset_collection_uri = null;
            texture_asset_id = null;
        }
        else
        {
            throw new InvalidOperationException();
        }

        ExecuteObjectQuery(queryType, uuid, name, creator, owner, mimeType, modelURL, textureURL, position, rotation, scale, color, texture_asset_collection_uri, texture_asset_id, audiosourceURL, audiosourceAssetCollectionURL, audiosourceAssetID);
    }

    /// <summary>
    /// Opens its own connection, binds all 25 parameters whatever the query type, and runs the
    /// statement once. The affected-row count is only logged, so an Update or Delete whose uuid
    /// matches no row finishes without error and logs 0.
    /// </summary>
    protected void ExecuteObjectQuery(ObjectQueryType queryType, string uuid, string name, string creator, string owner, string mimeType, string model_url, string texture_url, Vector3 translation, Quaternion rotation, Vector3 scale, Color color, string texture_asset_collection_uri, string texture_asset_id, string audio_url, string audio_asset_collection_url, string audio_asset_id)
    {
        Debug.Log("################ ObjectQuery BEGIN");

        using var dbConnection = new SqliteConnection("URI=file:test.db");

        dbConnection.Open();

        var dbCommand = dbConnection.CreateCommand();

        dbCommand.CommandType = CommandType.Text;
        dbCommand.CommandText = queries[queryType];

        Debug.Log(uuid);

        dbCommand.Parameters.AddWithValue("uuid", uuid);
        dbCommand.Parameters.AddWithValue("name", name);
        dbCommand.Parameters.AddWithValue("creator", creator);
        dbCommand.Parameters.AddWithValue("owner", owner);
        dbCommand.Parameters.AddWithValue("mimetype", mimeType);
        dbCommand.Parameters.AddWithValue("model_url", model_url);
        dbCommand.Parameters.AddWithValue("texture_url", texture_url);
        dbCommand.Parameters.AddWithValue("translation_x", translation.x);
        dbCommand.Parameters.AddWithValue("translation_y", translation.y);
        dbCommand.Parameters.AddWithValue("translation_z", translation.z);
        dbCommand.Parameters.AddWithValue("rotation_x", rotation.x);
        dbCommand.Parameters.AddWithValue("rotation_y", rotation.y);
        dbCommand.Parameters.AddWithValue("rotation_z", rotation.z);
        dbCommand.Parameters.AddWithValue("rotation_w", rotation.w);
        dbCommand.Parameters.AddWithValue("scale_x", scale.x);
        dbCommand.Parameters.AddWithValue("scale_y", scale.y);
        dbCommand.Parameters.AddWithValue("scale_z", scale.z);
        dbCommand.Parameters.AddWithValue("color_r", color.r);
        dbCommand.Parameters.AddWithValue("color_g", color.g);
        dbCommand.Parameters.AddWithValue("color_b", color.b);
        dbCommand.Parameters.AddWithValue("texture_asset_collection_url", texture_asset_collection_uri);
        dbCommand.Parameters.AddWithValue("texture_asset_id", texture_asset_id);
        dbCommand.Parameters.AddWithValue("audio_url", audio_url);
        dbCommand.Parameters.AddWithValue("audio_asset_collection_url", audio_asset_collection_url);
        dbCommand.Parameters.AddWithValue("audio_asset_id", audio_asset_id);

        // SQL errors are logged and passed on to the caller.
        try
        {
            int result = dbCommand.ExecuteNonQuery();

            Debug.Log(string.Format("################ Result: {0}", result));
        }
        catch (Exception exc)
        {
            Debug.LogException(exc);
            throw;
        }

        // Close runs only on success; if a statement throws, the using declaration still disposes
        // the connection.
        dbConnection.Close();

        Debug.Log("################ ObjectQuery END");
    }

    /// <summary>
    /// Fills in creator and owner on rows where either is empty or NULL, taking both values from
    /// the current world's owner. This needs Services to hold an initialized WorldService with a
    /// world set. The two updates run as separate statements on one connection with no transaction,
    /// so if the second fails, the first stays applied.
    /// </summary>
    public void SanitizePersistentState()
    {
        Debug.Log("################ SanitizePersistentState BEGIN");

        string worldOwnerID = Services.Get().Worlds().world.GetOwner();
        string avatarID = worldOwnerID;

        Debug.Log("################ " + avatarID + " " + worldOwnerID);

        using var dbConnection = new SqliteConnection("URI=file:test.db");

        dbConnection.Open();

        var dbCommand = dbConnection.CreateCommand();

        dbCommand.CommandType = CommandType.Text;
        // Both tests are needed, because in SQL NULL = '' is not true; a NULL creator would
        // otherwise be skipped.
        dbCommand.CommandText = "UPDATE object SET creator=@creator WHERE creator='' OR creator IS NULL";

        dbCommand.Parameters.AddWithValue("creator", avatarID);

        // Exceptions here propagate to the caller.
        int result = dbCommand.ExecuteNonQuery();

        Debug.Log(string.Format("################ Result: {0}", result));

        dbCommand = dbConnection.CreateCommand();

        dbCommand.CommandType = CommandType.Text;
        dbCommand.CommandText = "UPDATE object SET owner=@owner WHERE owner='' OR owner IS NULL";

        dbCommand.Parameters.AddWithValue("owner", worldOwnerID);

        result = dbCommand.ExecuteNonQuery();

        Debug.Log(string.Format("################ Result: {0}", result));

        dbConnection.Close();

        Debug.Log("################ SanitizePersistentState END");
    }
}
