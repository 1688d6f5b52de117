// Stand-in for Unity's engine API (UnityEngine), written from the game's calls: only the members that src/,
// example/ and the tests use. No renderer and no speaker: a sprite keeps only its colour and bounds, and each
// sound played, web page opened or quit prints a line. The frame loop and the physics step are in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp(t, 0, 1);
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color red => new Color(1, 0, 0);
        public static Color white => new Color(1, 1, 1);
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 extents => size * 0.5f;
        public bool Contains(Vector3 p) =>
            Math.Abs(p.x - center.x) <= extents.x && Math.Abs(p.y - center.y) <= extents.y && Math.Abs(p.z - center.z) <= extents.z;
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Resolution { public int width, height; }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Floor(float f) => (float)Math.Floor(f);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        /// <summary>
        /// Here the tolerance never drops below an absolute 1e-6, so Approximately(0, 1e-7f) is
        /// true. In Unity the tolerance shrinks toward a few float epsilons near zero, so the same
        /// call is false.
        /// </summary>
        public static bool Approximately(float a, float b) => Math.Abs(a - b) < 1e-6f * Math.Max(1, Math.Max(Math.Abs(a), Math.Abs(b)));
        public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);
        /// <summary>
        /// The % here keeps the sign of a negative t, so PingPong(-1, 2) gives -1. Unity wraps t
        /// first with Repeat and gives 1.
        /// </summary>
        public static float PingPong(float t, float length) => length - Math.Abs(t % (2 * length) - length);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static float value => (float)random.NextDouble();
        public static float Range(float min, float max) => min + (max - min) * value;
    }

    public static class Time
    {
        /// <summary>
        /// Only Engine.Frame advances the time, by a fixed 1/60 s each frame, and deltaTime is
        /// always that step. In Unity both follow real frame time.
        /// </summary>
        public static float time { get; internal set; }
        public static float deltaTime => Engine.step;
    }

    // the window: the host sets its size and resolutions
    public static class Screen
    {
        public static int width = 1440, height = 900;
        public static bool showCursor, lockCursor, fullScreen;
        public static Resolution[] resolutions = new Resolution[0];
        public static void SetResolution(int width, int height, bool fullScreen)
        {
            Screen.width = width; Screen.height = height; Screen.fullScreen = fullScreen;
        }
    }

    public enum KeyCode { Escape, F11 }

    // what the host sets: the mouse, and the press and the keys released that last one frame
    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool mouseButton, mouseButtonDown;
        public static HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseButtonDown;
        /// <summary>
        /// Only Fire1 exists, and it maps to the mouse button alone, so any other name gives false.
        /// Unity throws for a button missing from its input settings, and its default Fire1 also
        /// answers to Left Ctrl.
        /// </summary>
        public static bool GetButton(string name) => name == "Fire1" && mouseButton;
        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);
    }

    public static class Application
    {
        public static void Quit() { Console.WriteLine("quit"); Engine.quit = true; }
        public static void OpenURL(string url) => Console.WriteLine("open: " + url);
    }

    public class Object
    {
        public string name { get; set; }
        internal bool destroyed;

        public static implicit operator bool(Object o) => o != null && !o.destroyed;

        // a copy with a new instance of each component, whose public fields are the original's
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var source = (GameObject)original;
            var copy = new GameObject(source.name + "(Clone)");
            copy.transform.position = position;
            foreach (var component in source.components.Skip(1))
            {
                var added = copy.Add((Component)Activator.CreateInstance(component.GetType()));
                // Copies only public fields, and reference values such as lists end up shared with
                // the original. Unity clones all serialized fields, private ones included, gives
                // the clone its own lists, and copies child objects too.
                foreach (var field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                    field.SetValue(added, field.GetValue(component));
            }
            foreach (var component in copy.components.ToList()) Engine.Call(component, "Awake");
            return copy;
        }

        public static void DestroyObject(Object o)
        {
            // Destruction takes effect at once here, while Unity waits until the current frame's
            // updates are done. A destroyed component is only flagged and stays on its object, so
            // the engine loop still calls it.
            o.destroyed = true;
            if (o is GameObject gameObject) Engine.scene.Remove(gameObject);
        }

        public static T[] FindObjectsOfType<T>() where T : Component =>
            Engine.scene.SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            Add(new Transform());
            Engine.scene.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public Collider collider => GetComponent<Collider>();
        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = Add((Component)Activator.CreateInstance(type));
            Engine.Call(component, "Awake");
            return component;
        }

        internal Component Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public static GameObject Find(string name) => Engine.scene.FirstOrDefault(g => g.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public Renderer renderer => GetComponent<Renderer>();
        public Collider collider => GetComponent<Collider>();
        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public AudioSource audio => GetComponent<AudioSource>();
        public Camera camera => GetComponent<Camera>();
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public Component GetComponent(string type) => gameObject.components.FirstOrDefault(c => c.GetType().Name == type);
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.Start(routine);
        public void Invoke(string methodName, float time) => Engine.invokes.Add((Time.time + time, this, methodName));
    }

    // a child keeps its offset from its parent and moves with it
    public class Transform : Component
    {
        Vector3 local, angles;
        Transform parentTransform;

        public Vector3 position
        {
            get => parentTransform == null ? local : parentTransform.position + local;
            set => local = parentTransform == null ? value : value - parentTransform.position;
        }

        public Vector3 eulerAngles { get => angles; set => angles = value; }

        public Transform parent
        {
            get => parentTransform;
            set { var keep = position; parentTransform = value; position = keep; }
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            // Turns only in the xy plane about plus or minus z. An axis with no z component leaves
            // the position unchanged, yet eulerAngles.z still grows. Unity turns about any axis,
            // and a child here never inherits its parent's rotation.
            float radians = angle * Mathf.PI / 180 * Math.Sign(axis.z), cos = Mathf.Cos(radians), sin = Mathf.Sin(radians);
            var d = position - point;
            position = point + new Vector3(d.x * cos - d.y * sin, d.x * sin + d.y * cos, d.z);
            angles.z += angle;
        }
    }

    // orthographic, looking along z; the screen is the window
    public class Camera : Component
    {
        public float orthographicSize = 5;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        float aspect => (float)pixelWidth / pixelHeight;

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(c.x + (p.x / pixelWidth - 0.5f) * 2 * orthographicSize * aspect,
                c.y + (p.y / pixelHeight - 0.5f) * 2 * orthographicSize, c.z + p.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 p) => ScreenToWorldPoint(new Vector3(p.x * pixelWidth, p.y * pixelHeight, p.z));

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(((p.x - c.x) / (2 * orthographicSize * aspect) + 0.5f) * pixelWidth,
                ((p.y - c.y) / (2 * orthographicSize) + 0.5f) * pixelHeight, p.z - c.z);
        }
    }

    public class Material
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void SetFloat(string name, float value) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out var value) ? (float)value : 0;
        public void SetColor(string name, Color value) => values[name] = value;
    }

    // draws nothing: keeps the sprite's material and size
    public class Renderer : Component
    {
        public Material sharedMaterial;
        public bool enabled = true;
        public Vector3 size;
        public Bounds bounds => new Bounds(transform.position, size);
    }

    public class TrailRenderer : Component
    {
        public float startWidth, endWidth, time;
        public Material material = new Material();
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;
        public abstract Bounds bounds { get; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size;
        public override Bounds bounds => new Bounds(transform.position, size);
    }

    public class SphereCollider : Collider
    {
        public float radius;
        public override Bounds bounds => new Bounds(transform.position, Vector3.one * (2 * radius));
    }

    public enum CollisionDetectionMode { Discrete, Continuous }

    public class Collision { public Vector3 relativeVelocity; }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float drag;
        public CollisionDetectionMode collisionDetectionMode;
        internal Vector3 force;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public void AddForce(Vector3 force) => this.force += force;

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
        {
            explosionPosition.y -= upwardsModifier;
            var away = position - explosionPosition;
            if (away.magnitude < explosionRadius) AddForce(away.normalized * (explosionForce * (1 - away.magnitude / explosionRadius)));
        }
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    // no speaker: each sound played prints one line
    public class AudioSource : Component
    {
        public AudioClip clip;
        public void PlayOneShot(AudioClip clip, float volume) => PlayClipAtPoint(clip, transform.position, volume);
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) =>
            Console.WriteLine("sound: " + clip.name + " " + volume.ToString("0.##", CultureInfo.InvariantCulture));
    }

    public enum TextureFormat { RGB24 }

    // nothing is drawn, so the pixels read are blank; EncodeToPNG writes them as a real PNG file
    public class Texture2D : Object
    {
        readonly int width, height;
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.width = width; this.height = height; }
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal)) zlib.Write(new byte[(width * 3 + 1) * height]);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", [.. BigEndian(width), .. BigEndian(height), 8, 2, 0, 0, 0]);
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", []);
            return png.ToArray();
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] body = [.. Encoding.ASCII.GetBytes(type), .. data];
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; ++k) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            png.Write(BigEndian(data.Length));
            png.Write(body);
            png.Write(BigEndian((int)~crc));
        }

        static byte[] BigEndian(int v) => [(byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v];
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate { }

    public sealed class WaitForEndOfFrame { }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal object wait;
        internal float until;
        internal int frame;
        internal bool done;
    }

    // kept in one file in the working directory, so that a restart finds them
    public static class PlayerPrefs
    {
        const string file = "PlayerPrefs.txt";
        internal static Dictionary<string, string> values;

        static Dictionary<string, string> Values => values ??= File.Exists(file)
            ? File.ReadAllLines(file).Select(line => line.Split('=', 2)).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) ? int.Parse(v) : defaultValue;
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetInt(string key, int value) => SetString(key, value.ToString());
        /// <summary>
        /// Rewrites the whole file on every set. Unity keeps changes in memory until Save is called
        /// or the application quits.
        /// </summary>
        public static void SetString(string key, string value) { Values[key] = value; Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        static void Save() => File.WriteAllLines(file, Values.Select(p => p.Key + "=" + p.Value));
    }
}
