// Stand-in for the engine's scene parts (UnityEngine): transforms, camera, physics, rendering data, audio, animation, video, GUI.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class SpaceAttribute : Attribute { public SpaceAttribute(float height = 8f) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type;
        public RequireComponent(Type type) { m_Type = type; }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Transform : Component
    {
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentField;

        internal void CopyFrom(Transform o)
        {
            localPosition = o.localPosition;
            localRotation = o.localRotation;
            localScale = o.localScale;
        }

        internal void Replace(Transform o)
        {
            CopyFrom(o);
            children.AddRange(o.children);
            children.ForEach(c => c.parentField = this);
            parentField = o.parentField;
            if (parentField != null)
            {
                parentField.children[parentField.children.IndexOf(o)] = this;
            }
        }

        public Transform parent
        {
            get => parentField;
            set => SetParent(value, true);
        }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            parentField?.children.Remove(this);
            parentField = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            get => parentField == null ? localPosition : parentField.TransformPoint(localPosition);
            set => localPosition = parentField == null ? value : parentField.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentField == null ? localRotation : parentField.rotation * localRotation;
            set => localRotation = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value;
        }

        public Vector3 lossyScale => parentField == null ? localScale : Vector3.Scale(parentField.lossyScale, localScale);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentField == null ? local : parentField.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = parentField == null ? p : parentField.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                localRotation = localRotation * q;
            }
            else
            {
                rotation = q * rotation;
            }
        }

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        public static Camera main => EngineLoop.objects
            .Where(g => !g.destroyed && g.activeInHierarchy && g.tag == "MainCamera")
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        float TanHalf => (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        float Aspect => (float)Screen.width / Screen.height;

        public Ray ScreenPointToRay(Vector3 p)
        {
            float nx = 2f * p.x / Screen.width - 1f, ny = 2f * p.y / Screen.height - 1f;
            Vector3 dir = new Vector3(nx * TanHalf * Aspect, ny * TanHalf, 1f);
            return new Ray(transform.position, transform.rotation * dir);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3((v.x / (v.z * TanHalf * Aspect) + 1f) * 0.5f * Screen.width, (v.y / (v.z * TanHalf) + 1f) * 0.5f * Screen.height, v.z);
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = float.PositiveInfinity)
        {
            hit = default;
            float best = maxDistance;
            foreach (Collider c in EngineLoop.objects.Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.GetComponents<Collider>()))
            {
                if (c.enabled && c.Hit(ray, out float d) && d <= best)
                {
                    best = d;
                    hit = new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) };
                }
            }
            return hit.collider != null;
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        internal abstract bool Hit(Ray ray, out float distance);

        internal Bounds MeshBounds()
        {
            MeshFilter f = gameObject.GetComponent<MeshFilter>();
            return f != null && f.mesh != null ? f.mesh.bounds : new Bounds(Vector3.zero, Vector3.one);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override void OnAdded()
        {
            Bounds b = MeshBounds();
            center = b.center;
            size = b.size;
        }

        // Slab test against the world-space box around the collider's corners.
        internal override bool Hit(Ray ray, out float distance)
        {
            var world = new Bounds(transform.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                world.Encapsulate(transform.TransformPoint(center + Vector3.Scale(corner, size)));
            }
            float tmin = 0f, tmax = float.PositiveInfinity;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { world.min.x, world.min.y, world.min.z }, hi = { world.max.x, world.max.y, world.max.z };
            for (int a = 0; a < 3; a++)
            {
                if (Math.Abs(d[a]) < 1e-8f)
                {
                    if (o[a] < lo[a] || o[a] > hi[a]) { distance = 0; return false; }
                    continue;
                }
                float t1 = (lo[a] - o[a]) / d[a], t2 = (hi[a] - o[a]) / d[a];
                tmin = Math.Max(tmin, Math.Min(t1, t2));
                tmax = Math.Min(tmax, Math.Max(t1, t2));
            }
            distance = tmin;
            return tmin <= tmax;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override void OnAdded()
        {
            Bounds b = MeshBounds();
            center = b.center;
            radius = Math.Max(b.extents.x, Math.Max(b.extents.y, b.extents.z));
        }

        internal override bool Hit(Ray ray, out float distance)
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            Vector3 oc = ray.origin - transform.TransformPoint(center);
            float b = Vector3.Dot(oc, ray.direction), c = Vector3.Dot(oc, oc) - r * r, disc = b * b - c;
            distance = disc < 0 ? 0 : Math.Max(0f, -b - (float)Math.Sqrt(disc));
            return disc >= 0 && -b + Math.Sqrt(disc) >= 0;
        }
    }

    public class Shader : Object
    {
        static readonly string[] known = { "Standard", "glTF/PbrMetallicRoughness", "glTF/PbrSpecularGlossiness", "glTF/Unlit" };
        public static Shader Find(string name) => known.Contains(name) ? new Shader { name = name } : null;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; } = -1;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader?.name ?? "";
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string name, Color value) => values[name] = value;
        public Color GetColor(string name) => values.TryGetValue(name, out object v) ? (Color)v : Color.white;
        public void SetFloat(string name, float value) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out object v) ? Convert.ToSingle(v) : 0f;
        public void SetInt(string name, int value) => values[name] = value;
        public void SetOverrideTag(string tag, string value) => values["tag:" + tag] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
    }

    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
        public int vertexCount { get; set; }
    }

    public static class Resources
    {
        // The engine's built-in primitive meshes, by their bounds.
        static readonly Dictionary<string, Vector3> builtin = new Dictionary<string, Vector3>
        {
            { "Cube.fbx", Vector3.one }, { "Sphere.fbx", Vector3.one }, { "Cylinder.fbx", new Vector3(1, 2, 1) },
            { "Capsule.fbx", new Vector3(1, 2, 1) }, { "Plane.fbx", new Vector3(10, 0, 10) }, { "Quad.fbx", new Vector3(1, 1, 0) },
        };

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (typeof(T) != typeof(Mesh) || !builtin.ContainsKey(path))
            {
                return null;
            }
            return (T)(Object)new Mesh { name = path.Replace(".fbx", ""), bounds = new Bounds(Vector3.zero, builtin[path]), vertexCount = 24 };
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
        public Mesh sharedMesh { get => mesh; set => mesh = value; }
    }

    public class Renderer : Component
    {
        Material materialField;
        public bool enabled { get; set; } = true;
        public Material material { get => materialField ??= new Material(Shader.Find("Standard")); set => materialField = value; }
        public Material sharedMaterial { get => material; set => material = value; }
    }

    public class MeshRenderer : Renderer { }

    public enum AudioType { UNKNOWN, MPEG, OGGVORBIS, WAV }

    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency == 0 ? 0f : (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
    }

    public class Avatar : Object { }

    public class Animator : Behaviour
    {
        /// <summary>Host side: triggers set and not yet reset, and float parameters, by hash.</summary>
        public readonly HashSet<int> triggers = new HashSet<int>();
        public readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        // A stable hash (FNV-1a), the same in every run.
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name ?? "")
            {
                h = (h ^ c) * 16777619;
            }
            return (int)h;
        }

        public void SetTrigger(int id) => triggers.Add(id);
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void ResetTrigger(string name) => triggers.Remove(StringToHash(name));
        public void SetFloat(int id, float value) => floats[id] = value;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public float GetFloat(string name) => floats.TryGetValue(StringToHash(name), out float v) ? v : 0f;
    }

    public class GUILayoutOption { }

    /// <summary>Records the labels drawn; nothing is rendered.</summary>
    public static class GUILayout
    {
        public static readonly List<string> Labels = new List<string>();
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void Space(float pixels) { }
        public static void Label(string text, params GUILayoutOption[] options) => Labels.Add(text);
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();
    }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }

        public void Play()
        {
            isPlaying = true;
            isPaused = false;
        }

        public void Pause()
        {
            isPlaying = false;
            isPaused = true;
        }
    }
}
