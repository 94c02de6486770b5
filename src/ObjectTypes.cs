/*
 * Converts between three Unity primitive shapes and their string model types, and gives the single
 * string used for glTF models. The two dictionaries must stay exact mirrors of each other.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ObjectTypes
{
    // Must match server/src/NetworkedThing.ts
    private static readonly Dictionary<PrimitiveType, string> modelMimeTypes = new Dictionary<PrimitiveType, string> {
        {PrimitiveType.Cube,   "prim/box"},
        {PrimitiveType.Sphere, "prim/sphere"},
        {PrimitiveType.Cylinder, "prim/cylinder"}
    };

    // Must match server/src/NetworkedThing.ts
    private static readonly Dictionary<string, PrimitiveType> modelPrimTypes = new Dictionary<string, PrimitiveType> {
        {"prim/box",      PrimitiveType.Cube},
        {"prim/sphere",   PrimitiveType.Sphere},
        {"prim/cylinder", PrimitiveType.Cylinder}
    };

    public static string GetMimeTypeForPrimType(PrimitiveType primitiveType)
    {
        // The indexer throws KeyNotFoundException for a shape outside the three, such as Plane or
        // Capsule.
        return modelMimeTypes[primitiveType];
    }

    public static PrimitiveType GetPrimTypeForMimeType(string modelMimeType)
    {
        // Unknown strings throw here too, instead of falling back to a default shape.
        return modelPrimTypes[modelMimeType];
    }

    public static string GetMimeTypeForModel()
    {
        return "model/gltf";
    }
}
