// Stand-in for glTFast (GLTFast): loads a glTF file with SharpGLTF into one child per mesh node and a box collider around them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Gltf = SharpGLTF.Schema2;
using SN = System.Numerics;

namespace GLTFast
{
    [Flags]
    public enum ComponentType { None = 0, Mesh = 1, Animation = 2, Camera = 4, Light = 8, All = ~0 }

    public class InstantiationSettings
    {
        public ComponentType Mask = ComponentType.All;
    }

    public class GltfBoundsAsset : MonoBehaviour
    {
        /// <summary>
        /// This is never read here and no url is kept, so nothing loads until Load is called;
        /// glTFast's asset loads its url in Start when this is set.
        /// </summary>
        public bool LoadOnStartup { get; set; } = true;
        public InstantiationSettings InstantiationSettings { get; set; } = new InstantiationSettings();

        // Reads the file on a worker thread; the objects are made where the await resumes (the main thread).
        public async Task<bool> Load(string url)
        {
            Gltf.ModelRoot model;
            try
            {
                string path = LocalPath(url);
                model = await Task.Run(() => Gltf.ModelRoot.Load(path));
            }
            catch (Exception ex)
            {
                Debug.LogError("GLTFAST failed to load " + url + ": " + ex.Message);
                return false;
            }
            if (this == null)
            {
                return false;
            }
            // Only the Mesh bit is honoured; animations, cameras and lights are never built,
            // whatever the mask.
            if ((InstantiationSettings.Mask & ComponentType.Mesh) != 0)
            {
                Build(model);
            }
            return true;
        }

        // A file URI, a path, or a path still escaped as in a URI (Uri.AbsolutePath).
        static string LocalPath(string url)
        {
            if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                return new Uri(url).LocalPath;
            }
            return File.Exists(url) ? url : Uri.UnescapeDataString(url);
        }

        // glTF is right-handed and the engine left-handed: x is mirrored, as glTFast does.
        void Build(Gltf.ModelRoot model)
        {
            var children = new List<Transform>();
            foreach (Gltf.Node node in model.LogicalNodes)
            {
                if (node.Mesh == null)
                {
                    continue;
                }
                // Each mesh node becomes a direct child placed by its world matrix, so the node
                // tree is flattened; glTFast keeps one GameObject per node in the hierarchy.
                var child = new GameObject(node.Name ?? node.Mesh.Name ?? "Node" + node.LogicalIndex);
                child.transform.SetParent(transform, false);
                if (SN.Matrix4x4.Decompose(node.WorldMatrix, out SN.Vector3 s, out SN.Quaternion r, out SN.Vector3 t))
                {
                    child.transform.localPosition = new Vector3(Mirror(t.X), t.Y, t.Z);
                    child.transform.localRotation = new Quaternion(r.X, -r.Y, -r.Z, r.W);
                    child.transform.localScale = new Vector3(s.X, s.Y, s.Z);
                }
                // The mesh gets only a vertex count and position bounds, and the renderer a
                // default material: no vertex data, triangles or imported materials as glTFast
                // would make.
                child.AddComponent<MeshFilter>().mesh = MakeMesh(node.Mesh.Name ?? node.Name, node.Mesh);
                child.AddComponent<MeshRenderer>().material = new Material(Shader.Find("glTF/PbrMetallicRoughness"));
                children.Add(child.transform);
            }
            if (children.Count == 0)
            {
                return;
            }
            Bounds? all = null;
            foreach (Transform child in children)
            {
                Bounds b = child.GetComponent<MeshFilter>().mesh.bounds;
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y, (i & 4) == 0 ? b.min.z : b.max.z);
                    Vector3 p = transform.InverseTransformPoint(child.TransformPoint(corner));
                    Bounds grown = all ?? new Bounds(p, Vector3.zero);
                    grown.Encapsulate(p);
                    all = grown;
                }
            }
            BoxCollider box = gameObject.AddComponent<BoxCollider>();
            box.center = all.Value.center;
            box.size = all.Value.size;
        }

        static float Mirror(float x) => x == 0f ? 0f : -x;

        static Mesh MakeMesh(string name, Gltf.Mesh source)
        {
            var mesh = new Mesh { name = name ?? "Mesh" };
            Bounds? bounds = null;
            int count = 0;
            foreach (Gltf.MeshPrimitive primitive in source.Primitives)
            {
                Gltf.Accessor positions = primitive.GetVertexAccessor("POSITION");
                if (positions == null)
                {
                    continue;
                }
                count += positions.Count;
                var (min, max) = positions.Bounds;
                var points = new List<Vector3>();
                if (min != null && max != null && min.Count >= 3 && max.Count >= 3)
                {
                    points.Add(new Vector3((float)min[0], (float)min[1], (float)min[2]));
                    points.Add(new Vector3((float)max[0], (float)max[1], (float)max[2]));
                }
                else
                {
                    foreach (SN.Vector3 v in positions.AsVector3Array())
                    {
                        points.Add(new Vector3(v.X, v.Y, v.Z));
                    }
                }
                foreach (Vector3 p in points)
                {
                    var mirrored = new Vector3(Mirror(p.x), p.y, p.z);
                    Bounds grown = bounds ?? new Bounds(mirrored, Vector3.zero);
                    grown.Encapsulate(mirrored);
                    bounds = grown;
                }
            }
            mesh.vertexCount = count;
            mesh.bounds = bounds ?? new Bounds(Vector3.zero, Vector3.zero);
            return mesh;
        }
    }
}
