// Stand-in for Unity's scene (UnityEngine): objects, components, the transform hierarchy, box
// colliders with a real ray test, time, keys and an immediate-mode GUI that records what it draws.
// Unity is a host program no registry serves; nothing here renders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; } = "";
        /// <summary>
        /// This stub destroys at once, where Unity waits until the end of the current frame.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is GameObject g) g.Kill();
            else if (o is Component c) c.gameObject.Components.Remove(c);
        }
    }

    public sealed class GameObject : Object
    {
        static long _next;
        internal readonly List<Component> Components = new List<Component>();
        internal bool Destroyed;
        public nint Pointer { get; } = (nint)(++_next);
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => !Destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform(this);
            Components.Add(transform);
        }

        public void SetActive(bool on) => activeSelf = on;

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            Components.Add(c);
            return c;
        }

        public T GetComponent<T>() where T : Component => Components.OfType<T>().FirstOrDefault();

        /// <summary>A primitive with a renderer and a box collider one unit wide.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            g.AddComponent<MeshRenderer>();
            // Every primitive gets a BoxCollider here. In Unity only the cube does; the others get
            // sphere, capsule or mesh colliders.
            g.AddComponent<BoxCollider>();
            return g;
        }

        internal void Kill()
        {
            Destroyed = true;
            transform.SetParent(null);
            foreach (var t in transform.GetComponentsInChildren<Transform>(true)) t.gameObject.Destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Behaviour : Component { public bool enabled { get; set; } = true; }
    public sealed class Camera : Behaviour { }
    public sealed class Light : Behaviour
    {
        public LightType type { get; set; }
        public float range { get; set; }
        public float intensity { get; set; }
        public Color color { get; set; }
    }
    public enum LightType { Spot, Directional, Point }
    public class Renderer : Component { public Material sharedMaterial { get; set; } }
    public sealed class MeshRenderer : Renderer { }
    public sealed class Material : Object
    {
        public Color color { get; set; }
        readonly Dictionary<string, object> _props = new Dictionary<string, object>();
        public Material(string name) { this.name = name; }
        public void SetFloat(string prop, float v) => _props[prop] = v;
        public void SetColor(string prop, Color v) => _props[prop] = v;
        public void EnableKeyword(string k) => _props[k] = true;
    }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class Transform : Component
    {
        readonly List<Transform> _children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public new string name { get => gameObject.name; set => gameObject.name = value; }
        public int childCount => _children.Count;
        public Transform() { }
        internal Transform(GameObject g) { gameObject = g; }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = position; Quaternion rot = rotation;
            parent?._children.Remove(this);
            parent = p;
            p?._children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
        }

        public Transform GetChild(int i) => _children[i];
        /// <summary>
        /// This matches only a direct child's exact name, unlike Unity's Find, which also accepts a
        /// slash-separated path.
        /// </summary>
        public Transform Find(string n) => _children.FirstOrDefault(c => c.name == n);

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }
        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p)
        {
            var s = localScale;
            var v = localPosition + localRotation * new Vector3(p.x * s.x, p.y * s.y, p.z * s.z);
            return parent == null ? v : parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parent != null) p = parent.InverseTransformPoint(p);
            var v = Quaternion.Inverse(localRotation) * (p - localPosition);
            var s = localScale;
            return new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            var all = new List<T>();
            void Walk(Transform t)
            {
                if (!includeInactive && !t.gameObject.activeSelf) return;
                all.AddRange(t.gameObject.Components.OfType<T>());
                foreach (var c in t._children) Walk(c);
            }
            Walk(this);
            return all.ToArray();
        }
    }

    public class Collider : Component { public bool enabled { get; set; } = true; }

    public sealed class BoxCollider : Collider
    {
        static readonly List<BoxCollider> _all = new List<BoxCollider>();
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public BoxCollider() { _all.Add(this); }
        internal static IEnumerable<BoxCollider> Live =>
            _all.Where(b => b.enabled && b.gameObject.activeInHierarchy && b.gameObject.Components.Contains(b));
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public float distance { get; set; }
    }

    public static class Physics
    {
        /// <summary>The nearest box collider the ray meets, tested in each box's own space.</summary>
        public static bool Raycast(Vector3 origin, Vector3 dir, out RaycastHit hit, float maxDistance)
        {
            hit = default;
            dir = dir.normalized;
            float best = maxDistance;
            foreach (var b in BoxCollider.Live)
            {
                var t = b.transform;
                var o = t.InverseTransformPoint(origin) - b.center;
                var d = t.InverseTransformPoint(origin + dir) - b.center - o;
                // near starts at 0, so a ray that starts inside a box hits it at distance 0.
                // Unity's Raycast does not detect colliders that contain the ray's origin.
                float near = 0f, far = best;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                    float h = (i == 0 ? b.size.x : i == 1 ? b.size.y : b.size.z) * 0.5f;
                    if (Math.Abs(di) < 1e-9f) { miss = oi < -h || oi > h; continue; }
                    float t1 = (-h - oi) / di, t2 = (h - oi) / di;
                    near = Math.Max(near, Math.Min(t1, t2)); far = Math.Min(far, Math.Max(t1, t2));
                    miss = near > far;
                }
                if (miss || near >= best) continue;
                best = near;
                hit = new RaycastHit { collider = b, point = origin + dir * near, distance = near };
            }
            return hit.collider != null;
        }
    }

    public static class StaticBatchingUtility
    {
        /// <summary>Nothing is drawn here, so there is nothing to batch.</summary>
        public static void Combine(GameObject root) { }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }

        /// <summary>The host's part: starts the next frame and hands it the keys pressed for it.</summary>
        public static void Tick(float dt)
        {
            deltaTime = dt; unscaledTime += dt; frameCount++;
            Input.NextFrame();
        }
    }

    public enum KeyCode { None, E, R }

    public static class Input
    {
        static readonly HashSet<KeyCode> _pending = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>();
        public static void Press(KeyCode k) => _pending.Add(k);
        public static bool GetKeyDown(KeyCode k) => _down.Contains(k);
        internal static void NextFrame() { _down.Clear(); _down.UnionWith(_pending); _pending.Clear(); }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size is fixed at 1920×1080 here, while Unity reports the actual screen or
        /// window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold }
    public class Texture : Object { }
    public sealed class Texture2D : Texture { public static Texture2D whiteTexture { get; } = new Texture2D(); }

    public sealed class GUIStyle
    {
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
    }

    public static class GUI
    {
        /// <summary>The texts labelled since the host last cleared it.</summary>
        public static readonly List<string> Drawn = new List<string>();
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// Nothing is drawn here; each distinct text is kept once until Drawn is cleared, whereas
        /// Unity draws on every call.
        /// </summary>
        public static void Label(Rect r, string text, GUIStyle style) { if (!Drawn.Contains(text)) Drawn.Add(text); }
        public static void DrawTexture(Rect r, Texture t) { }
    }
}
