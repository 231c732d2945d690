// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement): only the
// members the scripts call, plus the host's side in Engine (run a frame, the scene-loaded notice).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>The host's side: runs frames, prints, and says which scene to build.</summary>
    public static class Engine
    {
        public static Action<string> SceneLoaded;
        public static readonly List<string> Output = new List<string>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        public static IReadOnlyList<GameObject> Objects => objects;
        internal static readonly List<MonoBehaviour> starting = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<Object> dying = new List<Object>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        internal static string sceneToLoad;
        internal static int frame;

        public static void Print(string line)
        {
            lock (Output) Output.Add(line);
            Console.WriteLine(line);
        }

        /// <summary>Runs the action at the start of the next frame, on the main loop.</summary>
        internal static void Post(Action action) => posted.Enqueue(action);

        public static void Step(float dt)
        {
            frame++;
            Time.deltaTime = dt;
            Time.time += dt;
            for (int n = posted.Count; n > 0 && posted.TryDequeue(out Action action); n--) Guard(action);
            foreach (MonoBehaviour b in starting.ToList())
            {
                starting.Remove(b);
                if (b != null) Call(b, "Start");
            }
            foreach (GameObject o in objects.Where(o => o.activeInHierarchy).ToList())
            {
                // Each active behaviour gets exactly one FixedUpdate and one Update per frame.
                // Unity runs FixedUpdate on its fixed timestep, zero or more times a frame.
                foreach (MonoBehaviour b in o.GetComponents<MonoBehaviour>()) { Call(b, "FixedUpdate"); Call(b, "Update"); }
                // Bodies move by velocity alone, with none of the gravity, drag or collisions
                // Unity's physics applies.
                foreach (Rigidbody r in o.GetComponents<Rigidbody>()) r.transform.position += r.velocity * dt;
            }
            // Coroutines go on whether or not their object is active, whereas Unity stops an
            // object's coroutines when it is deactivated.
            foreach (Coroutine c in routines.ToList()) if (routines.Contains(c) && c.Ready()) c.Resume();
            foreach (Object o in dying.ToList()) Kill(o);
            dying.Clear();
            if (sceneToLoad == null) return;
            string scene = sceneToLoad;
            sceneToLoad = null;
            foreach (GameObject o in objects.Where(o => !o.Root.kept).ToList()) Kill(o);
            Print("scene: " + scene);
            SceneLoaded?.Invoke(scene);
        }

        /// <summary>Destroys every object and forgets all state, for a clean start.</summary>
        public static void Reset()
        {
            foreach (GameObject o in objects.ToList()) Kill(o);
            dying.Clear();
            posted.Clear();
            sceneToLoad = null;
            Time.time = 0;
            PlayerPrefs.values.Clear();
            lock (Output) Output.Clear();
        }

        static void Kill(Object o)
        {
            GameObject go = o as GameObject ?? ((Component)o).gameObject;
            if (go.destroyed) return;
            foreach (GameObject child in objects.Where(c => ReferenceEquals(c.transform.parent, go.transform)).ToList()) Kill(child);
            // Destruction calls only OnDisable; Unity also calls OnDestroy.
            foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>()) if (!b.destroyed) Call(b, "OnDisable");
            foreach (Component c in go.components) c.destroyed = true;
            go.destroyed = true;
            objects.Remove(go);
            routines.RemoveAll(r => r.owner.destroyed);
        }

        internal static void Call(MonoBehaviour b, string method, params object[] args)
        {
            MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null) Guard(() => m.Invoke(b, args));
        }

        /// <summary>As the engine does, an exception in a script is logged and the frame goes on.</summary>
        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogError((e as TargetInvocationException)?.InnerException ?? e); }
        }
    }

    public class Object
    {
        public string name;
        internal bool destroyed;

        public static void Destroy(Object o) => Engine.dying.Add(o);
        public static void DontDestroyOnLoad(Object o) => (o as GameObject ?? ((Component)o).gameObject).kept = true;

        // A destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) =>
            a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool kept, active = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform, so GetComponent<RectTransform>() works on plain
            // objects here. In Unity only UI objects have one.
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        internal GameObject Root => transform.parent == null ? this : transform.parent.gameObject.Root;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Changing activity calls neither OnEnable nor OnDisable here, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            if (c is MonoBehaviour b)
            {
                Engine.Call(b, "Awake");
                if (activeInHierarchy) Engine.Call(b, "OnEnable");
                Engine.starting.Add(b);
            }
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

        public void SendMessage(string method, object value)
        {
            // A message that no behaviour answers is silently dropped. Unity's default SendMessage
            // logs an error when there is no receiver.
            foreach (MonoBehaviour b in GetComponents<MonoBehaviour>()) Engine.Call(b, method, value);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    }

    public class Transform : Component
    {
        public Transform parent;
        public Vector3 position, eulerAngles, localScale = new Vector3(1f, 1f, 1f);
        /// <summary>
        /// localPosition is the same value as position and ignores the parent; in Unity it is
        /// relative to the parent.
        /// </summary>
        public Vector3 localPosition { get => position; set => position = value; }
    }

    public class RectTransform : Transform { }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
    }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(IEnumerator routine) => new Coroutine(this, routine, null);

        public Coroutine StartCoroutine(string method) =>
            new Coroutine(this, (IEnumerator)GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, null), method);

        public void StopCoroutine(IEnumerator routine) => Engine.routines.RemoveAll(r => r.root == routine);
        public void StopCoroutine(string method) => Engine.routines.RemoveAll(r => r.owner == this && r.name == method);
    }

    /// <summary>Runs at once up to its first yield, then once a frame while what it waits on is done.</summary>
    public class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly string name;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object wait;
        float until;
        int frame;

        internal Coroutine(MonoBehaviour owner, IEnumerator root, string name)
        {
            this.owner = owner;
            this.root = root;
            this.name = name;
            stack.Push(root);
            Engine.routines.Add(this);
            Resume();
        }

        internal bool Ready() => frame < Engine.frame && (wait is WWW www ? www.isDone : Time.time >= until);

        internal void Resume()
        {
            while (stack.Count > 0)
            {
                IEnumerator e = stack.Peek();
                bool more = false;
                Engine.Guard(() => more = e.MoveNext());
                if (!more) { stack.Pop(); continue; }
                if (e.Current is IEnumerator inner) { stack.Push(inner); continue; }
                wait = e.Current;
                until = wait is WaitForSeconds w ? Time.time + w.seconds : 0;
                frame = Engine.frame;
                return;
            }
            Engine.routines.Remove(this);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>A real HTTP GET, or POST where data is given.</summary>
    public class WWW
    {
        static readonly HttpClient http = new HttpClient();
        readonly Task task;
        byte[] bytes = new byte[0];
        public string error;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            task = Fetch(url, postData, headers);
        }

        async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null) request.Content = new ByteArrayContent(postData);
                foreach (var h in headers ?? new Dictionary<string, string>())
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value)) request.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                HttpResponseMessage response = await http.SendAsync(request);
                bytes = await response.Content.ReadAsByteArrayAsync();
                if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e) { error = e.Message; }
        }

        public bool isDone => task.IsCompleted;

        /// <summary>Takes the size from a PNG's header; other data leaves the texture as it is.</summary>
        public void LoadImageIntoTexture(Texture2D t)
        {
            // Pixels are never decoded here, whereas Unity loads the image itself, JPG as well as
            // PNG.
            if (bytes.Length < 24 || bytes[1] != 'P' || bytes[2] != 'N' || bytes[3] != 'G') return;
            t.width = bytes[16] << 24 | bytes[17] << 16 | bytes[18] << 8 | bytes[19];
            t.height = bytes[20] << 24 | bytes[21] << 16 | bytes[22] << 8 | bytes[23];
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }
        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class Time
    {
        public static float time, deltaTime;
        /// <summary>
        /// There is no smoothing: this is just the last frame's time, unlike Unity.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Print(message.ToString());
        public static void LogError(object message) => Engine.Print("error: " + message);
    }

    public enum RuntimePlatform { LinuxPlayer, IPhonePlayer }

    public static class Application
    {
        /// <summary>
        /// Always LinuxPlayer here; Unity reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate;
    }

    public static class SleepTimeout { public const int NeverSleep = -1; }
    public static class Screen { public static int sleepTimeout; }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in memory for this process, whereas Unity's PlayerPrefs keep them
        /// between runs.
        /// </summary>
        internal static readonly Dictionary<string, string> values = new Dictionary<string, string>();
        public static string GetString(string key, string defaultValue) => values.TryGetValue(key, out string v) ? v : defaultValue;
        public static void SetString(string key, string value) => values[key] = value;
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class AudioClip : Object { }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool loop, isPlaying;
        public void Play() { isPlaying = true; Engine.Print("sound: " + clip?.name + (loop ? " (loop)" : "")); }
        /// <summary>
        /// The delay is ignored and the clip starts at once, whereas Unity waits the given seconds.
        /// </summary>
        public void PlayDelayed(float delay) => Play();
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip oneShot) => Engine.Print("sound: " + oneShot?.name);
    }

    public enum TextureFormat { ARGB32, DXT1 }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { name = texture.name };
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }

    public class Image : Component
    {
        public Sprite sprite;
        /// <summary>
        /// The colour defaults to all zeros here, whereas a Unity Image starts white.
        /// </summary>
        public Color color;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadScene(string scene) => Engine.sceneToLoad = scene;
    }
}
