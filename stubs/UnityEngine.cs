// Stand-in for the Unity engine (UnityEngine, its scene manager and TextMeshPro): only the members that src/ and
// example/ call, a plain frame loop and sphere physics. There is no renderer or speaker, so what a player would
// see or hear is printed as one line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // Unity objects test false once destroyed.
        public static implicit operator bool(Object o){ return o is not null && !o.destroyed; }

        /// <summary>
        /// The stub calls no OnDestroy on the removed scripts, unlike Unity, which does.
        /// </summary>
        public static void Destroy(Object o, float t = 0){ Engine.doomed.Add((o, Time.time + t)); }

        /// <summary>
        /// Only a GameObject can be cloned here, since a component given as original casts to null;
        /// Unity clones a component's whole GameObject and returns the copied component. Fields are
        /// copied as MemberwiseClone copies them, not through Unity's serialization, and no Awake
        /// runs on the copies.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object {
            var map = new Dictionary<Object, Object>();
            Copy(original as GameObject, null, map);
            // Fields that point into the copied tree point at the copies.
            foreach (Component c in map.Values.OfType<Component>()){
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType){
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)){
                        object v = f.GetValue(c);
                        if (v is Object o && map.TryGetValue(o, out Object copy)){
                            f.SetValue(c, copy);
                        } else if (v is Object[] a){
                            a = (Object[])a.Clone();
                            for (int i = 0; i < a.Length; i++){
                                if (a[i] != null && map.TryGetValue(a[i], out Object item)){
                                    a[i] = item;
                                }
                            }
                            f.SetValue(c, a);
                        }
                    }
                }
            }
            return (T)map[original];
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation){
            GameObject g = Instantiate(original);
            g.transform.position = position;
            g.transform.rotation = rotation;
            return g;
        }

        static void Copy(GameObject g, Transform parent, Dictionary<Object, Object> map){
            var c = new GameObject(g.name);
            map[g] = c;
            map[g.transform] = c.transform;
            c.activeSelf = g.activeSelf;
            c.transform.parent = parent;
            c.transform.localPosition = g.transform.localPosition;
            c.transform.rotation = g.transform.rotation;
            c.transform.localScale = g.transform.localScale;
            foreach (Component k in g.components.Skip(1)){
                var n = (Component)k.MemberwiseClone();
                n.gameObject = c;
                c.components.Add(n);
                map[k] = n;
            }
            foreach (Transform child in g.transform.children){
                Copy(child.gameObject, c.transform, map);
            }
        }

        public static T[] FindObjectsOfType<T>(){
            return Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        }

        public static T FindObjectOfType<T>(){ return FindObjectsOfType<T>().FirstOrDefault(); }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public Transform transform;
        public bool activeSelf = true;

        public GameObject(string name){
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes here; Unity would also call OnEnable or OnDisable on the object's
        /// scripts.
        /// </summary>
        public void SetActive(bool value){ activeSelf = value; }

        /// <summary>
        /// No Awake or OnEnable runs here, unlike Unity on an active object; a script's first call
        /// is Start, at the next start pass of Engine.Frame.
        /// </summary>
        public T AddComponent<T>() where T : Component, new(){
            var c = new T{ gameObject = this };
            components.Add(c);
            return c;
        }

        public T GetComponent<T>(){ return components.OfType<T>().FirstOrDefault(); }
        /// <summary>
        /// These two search inactive children as well, unlike Unity's forms without arguments,
        /// which skip inactive objects.
        /// </summary>
        public T GetComponentInChildren<T>(){ return GetComponentsInChildren<T>().FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(){
            return components.OfType<T>().Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>())).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;

        public T GetComponent<T>(){ return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>(){ return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(){ return gameObject.GetComponentsInChildren<T>(); }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition, localScale = Vector3.one;
        public Quaternion rotation;

        // Children follow their parent's position; rotation and scale are not passed down.
        public Vector3 position {
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        public Transform parent {
            get { return parentTransform; }
            set {
                Vector3 p = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = p;
            }
        }

        public void Rotate(Vector3 axis, float angle){ rotation.eulerAngles += axis * angle; }
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Only velocity moves a body here: no gravity, drag or push between overlapping bodies,
        /// and angularVelocity is never applied, unlike Unity's Rigidbody.
        /// </summary>
        public Vector3 velocity, angularVelocity;
    }

    /// <summary>A sphere, the only collider shape the stand-in knows.</summary>
    public class Collider : Component
    {
        public float radius = 0.5f;
    }

    public class Collision
    {
        public Transform transform;
        public ContactPoint[] contacts;
    }

    public struct ContactPoint
    {
        public Collider thisCollider, otherCollider;
    }

    public class Renderer : Component
    {
        public Material material;
        /// <summary>
        /// One field backs both here; in Unity, reading material gives the renderer its own copy,
        /// and only sharedMaterial is the shared one.
        /// </summary>
        public Material sharedMaterial { get { return material; } set { material = value; } }
    }

    public class Material : Object {}
    public class AudioClip : Object {}

    public class AudioSource : Component
    {
        public AudioClip clip;
        public void Play(){ Console.WriteLine("play " + clip.name); }
        public void PlayOneShot(AudioClip c){ Console.WriteLine("play " + c.name); }
    }

    public class ParticleSystem : Component
    {
        public void Emit(int count){ Console.WriteLine("emit " + count); }
    }

    public class Camera : Component
    {
        public Rect rect = new Rect(0, 0, 1, 1);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height){ this.x = x; this.y = y; this.width = width; this.height = height; }
        public override string ToString(){ return FormattableString.Invariant($"(x:{x:F3}, y:{y:F3}, width:{width:F3}, height:{height:F3})"); }
    }

    /// <summary>Keeps Euler angles only: enough for turns about one axis.</summary>
    public struct Quaternion
    {
        public Vector3 eulerAngles;
        public static Quaternion identity => new Quaternion();
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z){ this.x = x; this.y = y; this.z = z; }

        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 back => new Vector3(0, 0, -1);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 one => new Vector3(1, 1, 1);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : new Vector3();

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t){ return a + (b - a) * Math.Clamp(t, 0, 1); }
        public static float Distance(Vector3 a, Vector3 b){ return (a - b).magnitude; }

        public static Vector3 operator +(Vector3 a, Vector3 b){ return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b){ return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d){ return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator /(Vector3 a, float d){ return new Vector3(a.x / d, a.y / d, a.z / d); }

        public override string ToString(){ return FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})"); }
    }

    public static class Mathf
    {
        public static float Max(float a, float b){ return Math.Max(a, b); }
        public static int Max(int a, int b){ return Math.Max(a, b); }
        public static float Sin(float f){ return (float)Math.Sin(f); }
    }

    public static class Random
    {
        static System.Random random = new System.Random();
        public static int Range(int min, int max){ return random.Next(min, max); }
    }

    public static class Time
    {
        /// <summary>
        /// Each frame lasts exactly 1/60 s here, where Unity measures the real time between frames.
        /// </summary>
        public static float time, deltaTime = 1 / 60f;
    }

    public static class Screen
    {
        /// <summary>
        /// Assignable here so a host can set a size; Unity's Screen.width and height are read-only.
        /// </summary>
        public static int width = 1920, height = 1080;
    }

    public static class Debug
    {
        public static void Log(object message){ Console.WriteLine(message); }
    }

    public static class Application
    {
        public static void Quit(){
            Console.WriteLine("quit");
            Engine.quit = true;
        }
    }

    public static class Physics
    {
        public static void IgnoreCollision(Collider a, Collider b){
            Engine.ignored.Add((a, b));
            Engine.ignored.Add((b, a));
        }
    }

    /// <summary>
    /// The engine's frame loop: the host sets buildScene and calls Frame once a frame.
    /// </summary>
    public static class Engine
    {
        public static Action<string> buildScene;
        public static bool quit;
        internal static string nextScene;
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<(Object o, float t)> doomed = new List<(Object, float)>();
        internal static HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static float fixedTime;
        const float fixedStep = 0.02f;

        public static void Frame(){
            // A scene asked for last frame replaces the old one before this frame starts.
            if (nextScene != null){
                foreach (GameObject g in objects){
                    g.destroyed = true;
                    g.components.ForEach(c => c.destroyed = true);
                }
                objects.Clear();
                doomed.Clear();
                ignored.Clear();
                touching.Clear();
                Console.WriteLine("scene " + nextScene);
                string scene = nextScene;
                nextScene = null;
                buildScene(scene);
            }

            Time.time += Time.deltaTime;
            Send("Start", null, true);
            while (fixedTime + fixedStep <= Time.time){
                fixedTime += fixedStep;
                Send("FixedUpdate", null);
                Step();
            }
            Send("Update", null);

            foreach (var d in doomed.Where(d => d.t <= Time.time).ToList()){
                doomed.Remove(d);
                Remove(d.o);
            }
        }

        static void Send(string method, object arg, bool start = false, GameObject only = null){
            foreach (GameObject g in only != null ? new[]{ only } : objects.Where(g => g.activeInHierarchy).ToArray()){
                foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToArray()){
                    // Start runs once, before a script's first update.
                    if (start && b.started){
                        continue;
                    }
                    b.started |= start;
                    var key = (b.GetType(), method);
                    if (!methods.TryGetValue(key, out MethodInfo m)){
                        methods[key] = m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    }
                    m?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, arg == null ? null : new[]{ arg }, null);
                }
            }
        }

        // Moves each body by its velocity, then tells both sides of each pair of spheres that starts to overlap.
        static void Step(){
            GameObject[] live = objects.Where(g => g.activeInHierarchy).ToArray();
            foreach (Rigidbody r in live.SelectMany(g => g.components.OfType<Rigidbody>())){
                r.transform.position += r.velocity * fixedStep;
            }
            // Any two colliders report contact here, even with no Rigidbody on either, while Unity
            // needs a Rigidbody on at least one side.
            Collider[] colliders = live.SelectMany(g => g.components.OfType<Collider>()).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Length; i++){
                for (int j = i + 1; j < colliders.Length; j++){
                    Collider a = colliders[i], b = colliders[j];
                    if (Vector3.Distance(a.transform.position, b.transform.position) >= a.radius + b.radius || ignored.Contains((a, b))){
                        continue;
                    }
                    now.Add((a, b));
                    if (!touching.Contains((a, b)) && !touching.Contains((b, a))){
                        Hit(a, b);
                        Hit(b, a);
                    }
                }
            }
            touching = now;
        }

        static void Hit(Collider a, Collider b){
            var collision = new Collision{ transform = b.transform, contacts = new[]{ new ContactPoint{ thisCollider = a, otherCollider = b } } };
            Send("OnCollisionEnter", collision, false, a.gameObject);
        }

        static void Remove(Object o){
            if (o is Component c){
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                return;
            }
            var g = (GameObject)o;
            g.transform.parent = null;
            foreach (Transform t in g.GetComponentsInChildren<Transform>()){
                objects.Remove(t.gameObject);
                t.gameObject.destroyed = true;
                t.gameObject.components.ForEach(k => k.destroyed = true);
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string name){ Engine.nextScene = name; }
    }
}

namespace TMPro
{
    public class TextMeshPro : UnityEngine.Component
    {
        public string text;
    }
}
