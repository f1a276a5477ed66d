// Stand-in for the engine's player (UnityEngine): the frame loop, scenes, time, input, the log,
// the application and PlayerPrefs. The host (and the tests) drive it through Player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal float seconds;
        public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public float progress;
        public bool isDone;
        public bool allowSceneActivation = true;
        internal string scene;
        internal int activationFrames;
    }

    public static class Player
    {
        /// <summary>The length of one frame in seconds, before Time.timeScale.</summary>
        public static float Step = 0.02f;
        public static string ActiveScene = "";
        public static bool QuitRequested;
        public static List<string> Errors = new List<string>();
        public static int TouchCount;
        public static Vector3 Acceleration;

        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Object> destroyQueue = new List<Object>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Invocation> invokes = new List<Invocation>();
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static AsyncOperation pendingLoad;
        static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static bool loading;

        internal class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float due;
        }

        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        /// <summary>Loads a scene at once (the host's start); scripts use SceneManager.</summary>
        public static void LoadScene(string name)
        {
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null && !go.persistent) DestroyNow(go);
            ActiveScene = name;
            loading = true;
            try { scenes[name](); }
            finally { loading = false; }
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null) Refresh(go);
            SceneManagement.SceneManager.Loaded(name);
        }

        /// <summary>Every live object, in the order they were made.</summary>
        public static IEnumerable<GameObject> Objects { get { return objects; } }

        public static void PressKey(KeyCode key) { keysDown.Add(key); }

        /// <summary>Delivers a contact between two objects' colliders to both sides, as physics would.</summary>
        public static bool Contact(GameObject a, GameObject b)
        {
            Collider ca = a.GetComponent<Collider>(), cb = b.GetComponent<Collider>();
            if (ca == null || cb == null || !ca.enabled || !cb.enabled || !a.activeInHierarchy || !b.activeInHierarchy)
                return false;
            if (ca.isTrigger || cb.isTrigger)
            {
                a.SendMessage("OnTriggerEnter", cb, SendMessageOptions.DontRequireReceiver);
                b.SendMessage("OnTriggerEnter", ca, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                a.SendMessage("OnCollisionEnter", new Collision { collider = cb }, SendMessageOptions.DontRequireReceiver);
                b.SendMessage("OnCollisionEnter", new Collision { collider = ca }, SendMessageOptions.DontRequireReceiver);
            }
            return true;
        }

        /// <summary>Runs frames until the condition holds or the seconds run out; says whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, float seconds = 30)
        {
            for (float t = 0; t < seconds && !QuitRequested; t += Step)
            {
                if (condition()) return true;
                Frame();
            }
            return condition();
        }

        /// <summary>Destroys every object and clears time, input and queues (a fresh start).</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null) DestroyNow(go);
            objects.Clear();
            destroyQueue.Clear();
            coroutines.Clear();
            invokes.Clear();
            keysDown.Clear();
            scenes.Clear();
            pendingLoad = null;
            ActiveScene = "";
            QuitRequested = false;
            Errors.Clear();
            TouchCount = 0;
            Acceleration = Vector3.zero;
            Time.Reset();
            SceneManagement.SceneManager.sceneLoaded = null;
            Social.Active = Social.None;
            AndroidJavaObject.StartedActivities.Clear();
            PlayerPrefs.path = null;
        }

        public static void Frame()
        {
            Time.Advance();
            MonoBehaviour[] all = AllBehaviours();
            foreach (MonoBehaviour mb in all)
            {
                if (mb.live && !mb.started)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
            all = AllBehaviours();
            // FixedUpdate runs exactly once per frame whenever timeScale is above zero. The engine
            // instead runs it zero or more times per frame at its own fixed timestep.
            if (Time.timeScale > 0) Broadcast(all, "FixedUpdate");
            Broadcast(all, "Update");

            foreach (Invocation i in invokes.ToArray())
            {
                if (Time.time + 1e-5f >= i.due && invokes.Remove(i) && i.owner != null)
                    Call(i.owner, i.method);
            }

            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && c.resumedFrame != Time.frameCount && Ready(c, false)) Resume(c);

            Broadcast(AllBehaviours(), "LateUpdate");

            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && Ready(c, true)) Resume(c);

            foreach (Object o in destroyQueue.ToArray()) DestroyNow(o);
            destroyQueue.Clear();
            coroutines.RemoveAll(c => c.done);

            if (pendingLoad != null)
            {
                AsyncOperation op = pendingLoad;
                op.progress = Math.Min(0.9f, op.progress + 0.3f);
                if (op.progress >= 0.9f && op.allowSceneActivation && --op.activationFrames < 0)
                {
                    pendingLoad = null;
                    LoadScene(op.scene);
                    op.progress = 1;
                    op.isDone = true;
                }
            }
            keysDown.Clear();
        }

        static MonoBehaviour[] AllBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in objects)
                foreach (Component c in go.components)
                    if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
            return list.ToArray();
        }

        static void Broadcast(MonoBehaviour[] all, string message)
        {
            foreach (MonoBehaviour mb in all)
                if (mb.live && mb.started && !mb.destroyed) Call(mb, message);
        }

        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            string key = type.FullName + ":" + name + ":" + parameters;
            MethodInfo m;
            if (methods.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == parameters);
            methods[key] = m;
            return m;
        }

        /// <summary>Calls a message on a behaviour by name; says whether it has one.</summary>
        internal static bool Call(MonoBehaviour mb, string name, object value = null)
        {
            MethodInfo m = value == null ? null : FindMethod(mb.GetType(), name, 1);
            object[] args = m != null ? new[] { value } : null;
            if (m == null) m = FindMethod(mb.GetType(), name, 0);
            if (m == null) return false;
            try
            {
                object result = m.Invoke(mb, args);
                if (result is IEnumerator) StartCoroutine(mb, (IEnumerator)result, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, methodName = name };
            c.stack.Push(routine);
            coroutines.Add(c);
            Resume(c);
            return c;
        }

        static void Resume(Coroutine c)
        {
            c.resumedFrame = Time.frameCount;
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    return;
                }
                if (!more)
                {
                    c.stack.Pop();
                    c.done = c.stack.Count == 0;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator)
                {
                    c.stack.Push((IEnumerator)y);
                    continue;
                }
                c.waitingOn = y;
                if (y is WaitForSeconds) c.waitUntil = Time.time + ((WaitForSeconds)y).seconds;
                if (y is WaitForSecondsRealtime) c.waitUntil = Time.unscaledTime + ((WaitForSecondsRealtime)y).seconds;
                return;
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            object y = c.waitingOn;
            if (y is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (y is WaitForSeconds) return Time.time + 1e-5f >= c.waitUntil;
            if (y is WaitForSecondsRealtime) return Time.unscaledTime + 1e-5f >= c.waitUntil;
            if (y is WWW) return ((WWW)y).Wait();
            if (y is AsyncOperation) return ((AsyncOperation)y).isDone;
            if (y is Coroutine) return ((Coroutine)y).done;
            return true;
        }

        /// <summary>
        /// Brings a subtree's behaviours in line with its activity: Awake once active, OnEnable and
        /// OnDisable as they go live or not, and their coroutines end when the object goes inactive.
        /// Deferred while a scene or a copy is being built.
        /// </summary>
        internal static void Refresh(GameObject go)
        {
            if (loading || go.destroyed) return;
            foreach (Component c in go.components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb == null || mb.destroyed) continue;
                if (go.activeInHierarchy && !mb.awoken)
                {
                    mb.awoken = true;
                    Call(mb, "Awake");
                }
                bool live = go.activeInHierarchy && mb.enabledFlag && !mb.destroyed;
                if (live != mb.live)
                {
                    mb.live = live;
                    Call(mb, live ? "OnEnable" : "OnDisable");
                }
                if (!go.activeInHierarchy) mb.StopAllCoroutines();
            }
            foreach (Transform child in go.transform.children.ToArray()) Refresh(child.gameObject);
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            var go = o as GameObject;
            if (go == null)
            {
                var c = o as Component;
                if (c == null) { o.destroyed = true; return; } // an asset: a texture or a sprite
                var mb = c as MonoBehaviour;
                if (mb != null) EndBehaviour(mb);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                return;
            }
            foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour) EndBehaviour((MonoBehaviour)c);
                c.destroyed = true;
            }
            go.destroyed = true;
            if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
            objects.Remove(go);
        }

        static void EndBehaviour(MonoBehaviour mb)
        {
            if (mb.live)
            {
                mb.live = false;
                Call(mb, "OnDisable");
            }
            if (mb.awoken) Call(mb, "OnDestroy");
            mb.StopAllCoroutines();
            mb.CancelInvoke();
        }

        /// <summary>Copies a hierarchy; references inside it point into the copy.</summary>
        internal static void CloneTree(GameObject src, Dictionary<object, object> map)
        {
            bool wasLoading = loading;
            loading = true;
            GameObject copy;
            try
            {
                copy = CopyObjects(src, null, map);
                foreach (KeyValuePair<object, object> pair in map.ToArray())
                    if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
            }
            finally { loading = wasLoading; }
            Refresh(copy);
        }

        static GameObject CopyObjects(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name) { tag = src.tag, active = src.active };
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(n);
                map[c] = n;
            }
            foreach (Transform child in src.transform.children) CopyObjects(child.gameObject, go.transform, map);
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            // Every instance field declared below Behaviour is copied, private and unmarked ones
            // included, whereas the engine's copy carries only serialized fields. References to
            // objects inside the copied tree are redirected through the map.
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(to, MapValue(f.GetValue(from), map));
            if (from is Behaviour) ((Behaviour)to).enabledFlag = ((Behaviour)from).enabledFlag;
        }

        static object MapValue(object v, Dictionary<object, object> map)
        {
            object mapped;
            if (v is Object && map.TryGetValue(v, out mapped)) return mapped;
            var array = v as Array;
            if (array != null)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(MapValue(array.GetValue(i), map), i);
                return copy;
            }
            var list = v as IList;
            if (list != null && v.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object item in list) copy.Add(MapValue(item, map));
                return copy;
            }
            // Arrays and generic lists are copied one level deep. Any other reference, such as a
            // dictionary or a plain class instance, stays shared between the original and the
            // copy.
            return v;
        }
    }

    public static class Time
    {
        static float scale = 1;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return scale; }
            set { scale = Math.Max(0, value); }
        }

        internal static void Advance()
        {
            frameCount++;
            // Every frame is exactly Player.Step long rather than measured wall-clock time, and
            // only deltaTime and time are scaled. For example, at timeScale 0.5 with the default
            // 0.02 step, time grows 0.01 a frame while unscaledTime grows 0.02.
            unscaledDeltaTime = Player.Step;
            deltaTime = Player.Step * scale;
            time += deltaTime;
            unscaledTime += unscaledDeltaTime;
        }

        internal static void Reset()
        {
            scale = 1;
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0;
            frameCount = 0;
        }
    }

    public enum KeyCode { None, Escape }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) { return Player.keysDown.Contains(key); }
        public static Vector3 acceleration { get { return Player.Acceleration; } }
        public static int touchCount { get { return Player.TouchCount; } }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
            Player.Errors.Add(Convert.ToString(message));
        }

        public static void LogException(Exception e) { LogError(e.ToString()); }
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(DataPath);
                return DataPath;
            }
        }

        internal static string DataPath
        {
            get
            {
                // The path comes from GAME_DATA_PATH when it is set, otherwise a folder under the
                // user's local application data, rather than the engine's per-platform location.
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                return string.IsNullOrEmpty(path)
                    ? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "bike-game")
                    : path;
            }
        }

        /// <summary>
        /// This only raises QuitRequested, which ends RunUntil's loop; nothing is shut down, unlike
        /// the engine's quit.
        /// </summary>
        public static void Quit() { Player.QuitRequested = true; }
    }

    /// <summary>Kept in PlayerPrefs.json under Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        internal static string path;
        static Dictionary<string, JsonElement> values;

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                string p = System.IO.Path.Combine(Application.DataPath, "PlayerPrefs.json");
                if (p != path)
                {
                    path = p;
                    values = File.Exists(p)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(p))
                        : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }

        static void Set(string key, object value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
            Directory.CreateDirectory(Application.DataPath);
            // Every change is written to the file at once, where the engine keeps changes in
            // memory until PlayerPrefs.Save or quitting.
            File.WriteAllText(path, JsonSerializer.Serialize(values));
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        /// <summary>
        /// A float is stored as round-trip text plus "f", so 1.5 becomes "1.5f". GetInt and
        /// GetString on that key then give their defaults, much as a key of another type does in
        /// the engine.
        /// </summary>
        public static void SetFloat(string key, float value) { Set(key, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture) + "f"); }
        public static void SetString(string key, string value) { Set(key, "s" + value); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            JsonElement e;
            return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? e.GetInt32() : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0)
        {
            string s = Stored(key, "f");
            return s == null ? defaultValue : float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Stored(key, "s") ?? defaultValue;
        }

        // Floats are kept as their text with an "f" after it, strings with an "s" before it.
        static string Stored(string key, string mark)
        {
            JsonElement e;
            if (!Values.TryGetValue(key, out e) || e.ValueKind != JsonValueKind.String) return null;
            string s = e.GetString();
            if (mark == "s") return s.StartsWith("s") ? s.Substring(1) : null;
            return s.EndsWith("f") && !s.StartsWith("s") ? s.Substring(0, s.Length - 1) : null;
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key)) File.WriteAllText(path, JsonSerializer.Serialize(values));
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        public static void LoadScene(string name) { Player.pendingLoad = new AsyncOperation { scene = name, progress = 0.9f }; }

        /// <summary>
        /// With allowSceneActivation left true, progress reads 0.3, 0.6 and 0.9 after the first
        /// three frames. Activation then counts down from 15, so the scene loads at the end of the
        /// eighteenth frame instead of whenever the real load finishes.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string name)
        {
            // Loading reaches 0.9 in a few frames; activation then takes a few more.
            return Player.pendingLoad = new AsyncOperation { scene = name, activationFrames = 15 };
        }

        public static Scene GetActiveScene() { return new Scene { name = Player.ActiveScene }; }

        // Raised after a scene's objects are awake, before their Start.
        public static Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static void Loaded(string name)
        {
            if (sceneLoaded != null) sceneLoaded(new Scene { name = name }, LoadSceneMode.Single);
        }
    }
}
