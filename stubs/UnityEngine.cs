// Stand-in for the Unity engine, which cannot run outside the game: only the members that the
// mod calls, plus Engine, through which the host (example/) drives a plain scene of
// GameObjects, frames, coroutines and mouse presses. No physics solver and no rendering.
// Simplifications: Rotate adds to the local angles; SetParent keeps the world position but not
// the world rotation; scale takes no part in world positions; a raycast hits a collider whose
// object's position lies within a SphereCollider's radius of the ray, or within 0.1 for any
// other collider.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The host's side of the engine: the scene, the frame step, layer names and mouse presses.
    /// </summary>
    public static class Engine
    {
        internal static List<GameObject> roots = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static HashSet<int> down = new HashSet<int>(), next = new HashSet<int>();
        static List<GameObject> dying = new List<GameObject>();
        static int frame;
        static bool inFrame, atEnd;
        public static Dictionary<string, int> Layers = new Dictionary<string, int>();

        /// <summary>
        /// Called every frame after the scripts' Update: the mod loader's call of each mod's Update.
        /// </summary>
        public static Action Updating;

        /// <summary>
        /// Empties the scene, as a new game does.
        /// </summary>
        public static void Reset()
        {
            roots.Clear();
            coroutines.Clear();
            dying.Clear();
            next.Clear();
            Layers.Clear();
        }

        /// <summary>
        /// Presses a mouse button for the next frame.
        /// </summary>
        public static void Press(int button) => next.Add(button);

        public static void Frame()
        {
            frame++;
            inFrame = true;
            down = next;
            next = new HashSet<int>();
            foreach (MonoBehaviour b in Scene().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList())
            {
                if (!b.started)
                {
                    b.started = true;
                    Call(b, "Start");
                }
                Call(b, "Update");
            }
            Run(Updating);
            Resume(false);
            atEnd = true;
            Resume(true);
            dying.ForEach(g => g.Remove());
            dying.Clear();
            down.Clear();
            inFrame = atEnd = false;
        }

        internal static IEnumerable<GameObject> Scene() => roots.ToList().SelectMany(g => g.Active());

        internal static void Destroy(GameObject g) => dying.Add(g);

        /// <summary>
        /// Calls a script's method by its name, private ones too, as the engine does.
        /// </summary>
        internal static void Call(object target, string method, params object[] args)
        {
            MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null)
            {
                Run(() => m.Invoke(target, args));
            }
        }

        /// <summary>
        /// Runs a script's code; an exception is logged as the engine logs it, and the frame goes on.
        /// </summary>
        internal static void Run(Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null)
                {
                    e = e.InnerException;
                }
                Console.WriteLine(e.GetType().Name + ": " + e.Message + Environment.NewLine + e.StackTrace?.Split('\n')[0]);
            }
        }

        /// <summary>
        /// Runs a coroutine up to its next yield: null waits for the next frame, WaitForEndOfFrame
        /// for the end of this one (of the next one, outside a frame or at its end).
        /// </summary>
        internal static void Step(Coroutine c)
        {
            bool more = false;
            Run(() => more = c.routine.MoveNext());
            c.done |= !more;
            c.atEnd = c.routine.Current is WaitForEndOfFrame;
            c.frame = c.atEnd && inFrame && !atEnd ? frame : frame + 1;
        }

        static void Resume(bool end)
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                c.done |= !c.owner;
                if (!c.done && c.atEnd == end && c.frame <= frame)
                {
                    Step(c);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }
    }

    public class Object
    {
        public string name { get; set; }

        internal virtual bool Alive => true;

        public static implicit operator bool(Object o) => o is object && o.Alive;

        /// <summary>
        /// Copies a GameObject with its children and components into the scene, named "(Clone)".
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject copy = ((GameObject)(Object)original).Copy(null);
            copy.name += "(Clone)";
            return copy as T;
        }

        /// <summary>
        /// Takes the object and its children out of the scene at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj) => Engine.Destroy((GameObject)obj);
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        bool destroyed;
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            transform = Add(new Transform());
            Engine.roots.Add(this);
        }

        public Transform transform { get; }

        public bool activeSelf { get; private set; } = true;

        internal override bool Alive => !destroyed;

        public void SetActive(bool value) => activeSelf = value;

        public static GameObject Find(string name) => Engine.Scene().FirstOrDefault(g => g.name == name);

        public T AddComponent<T>() where T : Component, new() => Add(new T());

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Calls the named method on each script of the object.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
            {
                Engine.Call(b, methodName, value);
            }
        }

        internal T Add<T>(T c) where T : Component
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        internal IEnumerable<GameObject> Active() => activeSelf
            ? transform.children.ToList().SelectMany(t => t.gameObject.Active()).Prepend(this)
            : Enumerable.Empty<GameObject>();

        internal GameObject Copy(Transform parent)
        {
            var c = new GameObject(name) { activeSelf = activeSelf, tag = tag, layer = layer };
            c.transform.SetParent(parent);
            c.transform.localPosition = transform.localPosition;
            c.transform.localEulerAngles = transform.localEulerAngles;
            c.transform.localScale = transform.localScale;
            components.Where(k => !(k is Transform)).ToList().ForEach(k => c.Add(k.Copy()));
            transform.children.ToList().ForEach(t => t.gameObject.Copy(c.transform));
            return c;
        }

        internal void Remove()
        {
            if (transform.parent != null)
            {
                transform.parent.children.Remove(transform);
            }
            Engine.roots.Remove(this);
            Kill();
        }

        void Kill()
        {
            destroyed = true;
            transform.children.ForEach(t => t.gameObject.Kill());
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        internal override bool Alive => gameObject.Alive;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal Component Copy() => (Component)MemberwiseClone();
    }

    public class Transform : Component, IEnumerable
    {
        internal List<Transform> children = new List<Transform>();
        Transform up;
        Vector3 angles;
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        public Transform parent
        {
            get => up;
            set => SetParent(value);
        }

        /// <summary>
        /// Reads back in 0..360, as the engine gives it.
        /// </summary>
        public Vector3 localEulerAngles
        {
            get => new Vector3(Wrap(angles.x), Wrap(angles.y), Wrap(angles.z));
            set => angles = value;
        }

        public Vector3 position => up == null ? localPosition : up.position + up.TransformDirection(localPosition);

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        /// <summary>
        /// Finds a child by a '/' path, inactive ones too.
        /// </summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                if ((t = t.children.FirstOrDefault(c => c.gameObject.name == part)) == null)
                {
                    return null;
                }
            }
            return t;
        }

        /// <summary>
        /// Keeps the world position, as the engine does.
        /// </summary>
        public void SetParent(Transform p)
        {
            Vector3 world = position;
            up?.children.Remove(this);
            Engine.roots.Remove(gameObject);
            up = p;
            if (p != null)
            {
                p.children.Add(this);
            }
            else
            {
                Engine.roots.Add(gameObject);
            }
            localPosition = p == null ? world : p.InverseTransformDirection(world - p.position);
        }

        /// <summary>
        /// Moves along the object's own axes.
        /// </summary>
        public void Translate(float x, float y, float z) => localPosition += Turn(new Vector3(x, y, z), angles, false);

        public void Rotate(float xAngle, float yAngle, float zAngle) => angles += new Vector3(xAngle, yAngle, zAngle);

        internal Vector3 TransformDirection(Vector3 v)
        {
            v = Turn(v, angles, false);
            return up == null ? v : up.TransformDirection(v);
        }

        internal Vector3 InverseTransformDirection(Vector3 v) => Turn(up == null ? v : up.InverseTransformDirection(v), angles, true);

        static float Wrap(float a) => (a % 360f + 360f) % 360f;

        /// <summary>
        /// Turns a vector by Euler angles in the engine's order (z, then x, then y), or back.
        /// </summary>
        static Vector3 Turn(Vector3 v, Vector3 e, bool back) => back
            ? Axis(Axis(Axis(v, 1, -e.y), 0, -e.x), 2, -e.z)
            : Axis(Axis(Axis(v, 2, e.z), 0, e.x), 1, e.y);

        static Vector3 Axis(Vector3 v, int axis, float degrees)
        {
            double r = degrees * Math.PI / 180.0;
            float c = (float)Math.Cos(r), s = (float)Math.Sin(r);
            return axis == 0 ? new Vector3(v.x, c * v.y - s * v.z, s * v.y + c * v.z)
                : axis == 1 ? new Vector3(c * v.x + s * v.z, v.y, c * v.z - s * v.x)
                : new Vector3(c * v.x - s * v.y, s * v.x + c * v.y, v.z);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        /// <summary>
        /// Runs the routine at once up to its first yield.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(c);
            Engine.Step(c);
            return c;
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine((IEnumerator)GetType()
            .GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, null));

        public void StopCoroutine(Coroutine routine) => routine.done = true;
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int frame;
        internal bool atEnd, done;
    }

    public class WaitForEndOfFrame
    {
    }

    [Serializable]
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public static float Distance(Vector3 a, Vector3 b) => (float)Math.Sqrt(Dot(a - b, a - b));

        public override string ToString() => $"({F(x)}, {F(y)}, {F(z)})";

        static string F(float v) => (Math.Round(v, 6) + 0.0).ToString("0.######", CultureInfo.InvariantCulture);
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Mesh : Object
    {
    }

    public enum CollisionDetectionMode
    {
        Discrete,
        Continuous
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public CollisionDetectionMode collisionDetectionMode;
    }

    public class FixedJoint : Component
    {
    }

    public static class LayerMask
    {
        public static int NameToLayer(string layerName) => Engine.Layers.TryGetValue(layerName, out int layer) ? layer : -1;
    }

    public static class Input
    {
        public static Vector3 mousePosition => Vector3.zero;

        /// <summary>
        /// True during the frame that the host pressed the button for.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => Engine.down.Contains(button);
    }

    public static class Time
    {
        public static float deltaTime => 0.02f;
    }

    public struct Ray
    {
        public Vector3 origin, direction;
    }

    public struct RaycastHit
    {
        public Collider collider;
        internal float distance;

        public Transform transform => collider.transform;
    }

    public class Camera : Component
    {
        public static Camera main => Engine.Scene().Where(g => g.tag == "MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        /// <summary>
        /// A ray from the camera along its forward axis, the view's centre.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos) => new Ray { origin = transform.position, direction = transform.TransformDirection(new Vector3(0f, 0f, 1f)) };
    }

    public static class Physics
    {
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (GameObject g in Engine.Scene().Where(g => (layerMask & 1 << g.layer) != 0))
            {
                foreach (Collider c in g.components.OfType<Collider>())
                {
                    Vector3 p = g.transform.position - ray.origin;
                    float t = Vector3.Dot(p, ray.direction), r = c is SphereCollider s ? s.radius : 0.1f;
                    if (t >= 0f && t <= maxDistance && Vector3.Dot(p, p) - t * t <= r * r)
                    {
                        hits.Add(new RaycastHit { collider = c, distance = t });
                    }
                }
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }

    /// <summary>
    /// Reads the bundle placeholder's plain-text listing, one asset a line: its name, then words
    /// "layer=N", "tag=T", "child=NAME" and component names. The assets are not in the scene.
    /// </summary>
    public class AssetBundle : Object
    {
        readonly Dictionary<string, GameObject> assets = new Dictionary<string, GameObject>();

        public static AssetBundle LoadFromFile(string path)
        {
            var bundle = new AssetBundle();
            foreach (string line in File.ReadAllLines(path).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")))
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var g = new GameObject(Path.GetFileNameWithoutExtension(words[0]));
                Engine.roots.Remove(g);
                foreach (string[] w in words.Skip(1).Select(w => w.Split('=')))
                {
                    if (w[0] == "layer")
                    {
                        g.layer = int.Parse(w[1]);
                    }
                    else if (w[0] == "tag")
                    {
                        g.tag = w[1];
                    }
                    else if (w[0] == "child")
                    {
                        new GameObject(w[1]).transform.SetParent(g.transform);
                    }
                    else
                    {
                        Component c = g.Add((Component)Activator.CreateInstance(Type.GetType("UnityEngine." + w[0], true)));
                        if (c is MeshFilter f)
                        {
                            f.mesh = new Mesh { name = g.name };
                        }
                        if (c is MeshCollider m)
                        {
                            m.sharedMesh = new Mesh { name = g.name };
                        }
                    }
                }
                bundle.assets[words[0]] = g;
            }
            return bundle;
        }

        public Object LoadAsset(string name) => assets.TryGetValue(name, out GameObject g) ? g : null;

        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }
}
