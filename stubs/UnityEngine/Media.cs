// Stand-in for what the engine draws, plays or reads from the phone (UnityEngine): plain state
// only. Nothing is drawn or heard; an Animator runs the timed events the host gives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public static class RenderSettings
    {
        public static Color ambientLight = Color.white;
        public static float ambientIntensity = 1;
        public static Color fogColor = Color.white;
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed values that nothing updates, while the engine's Screen reports the
        /// device's resolution.
        /// </summary>
        public static int width = 1280, height = 720;
        public static int sleepTimeout;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public class Light : Behaviour
    {
        public float shadowStrength = 1;
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Color GetColor(string property)
        {
            Color c;
            return colors.TryGetValue(property, out c) ? c : Color.white;
        }

        public void SetColor(string property, Color c) { colors[property] = c; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constantMin, constantMax;
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
        }

        public struct EmissionModule
        {
            internal ParticleSystem system;
            public MinMaxCurve rate { get { return system.emissionRate; } set { system.emissionRate = value; } }
        }

        internal MinMaxCurve emissionRate;
        public EmissionModule emission { get { return new EmissionModule { system = this }; } }
    }

    public class AudioSource : Behaviour
    {
        public bool mute;
        /// <summary>How many times Play was called (the stand-in's record of sounds played).</summary>
        public int playCount;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            playCount++;
            // With no clip to run out, isPlaying stays true until Stop, whereas the engine clears
            // it when a non-looping clip ends.
            isPlaying = true;
        }

        public void Stop() { isPlaying = false; }
    }

    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    /// <summary>
    /// Plays no animation. The host gives a trigger (or "OnEnable", for the object's enabling)
    /// timed events, each calling a method on the object by name, as animation events do.
    /// </summary>
    public class Animator : MonoBehaviour
    {
        public AnimatorUpdateMode updateMode;
        public string lastTrigger;
        readonly Dictionary<string, List<KeyValuePair<float, string>>> events = new Dictionary<string, List<KeyValuePair<float, string>>>();

        public void AddEvent(string trigger, float time, string method)
        {
            if (!events.ContainsKey(trigger)) events[trigger] = new List<KeyValuePair<float, string>>();
            events[trigger].Add(new KeyValuePair<float, string>(time, method));
        }

        public void SetTrigger(string trigger)
        {
            lastTrigger = trigger;
            // Events fire by seconds counted from this trigger, not along an animation clip. A
            // trigger with no events only sets lastTrigger.
            if (events.ContainsKey(trigger)) StartCoroutine(Play(events[trigger].OrderBy(e => e.Key).ToList()));
        }

        void OnEnable() { SetTrigger("OnEnable"); }

        IEnumerator Play(List<KeyValuePair<float, string>> list)
        {
            float t = 0;
            foreach (KeyValuePair<float, string> e in list)
            {
                while (t + 1e-4f < e.Key)
                {
                    yield return null;
                    t += updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                }
                gameObject.SendMessage(e.Value);
            }
        }
    }

    public class TextAsset : Object
    {
        public readonly string text;
        public TextAsset(string text) { this.text = text; }
    }

    public static class Resources
    {
        /// <summary>Reads a text asset from the Resources folder beside the program.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string dir = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, path + ".*").FirstOrDefault() : null;
            // Only a TextAsset can come back. Any other T gives null even when a file matches,
            // where the engine would load that asset.
            return file == null ? null : new TextAsset(File.ReadAllText(file)) as T;
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { progress = 1, isDone = true }; }
    }

    public enum TextureFormat { RGB24 }

    public class Texture2D : Object
    {
        public readonly int width, height;

        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGB24, bool mipmap = false)
        {
            this.width = width;
            this.height = height;
        }

        // The screen is blank, so the pixels read stay black.
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }

        /// <summary>A real PNG of the texture's size.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                // Every row is one filter byte and width × 3 colour bytes, all zero, so the image
                // is black whatever was drawn. For example, a 4 × 2 texture gives two rows of 13
                // zero bytes.
                var row = new byte[1 + width * 3];
                for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new List<byte>();
            header.AddRange(BigEndian(width));
            header.AddRange(BigEndian(height));
            header.AddRange(new byte[] { 8, 2, 0, 0, 0 });
            Chunk(png, "IHDR", header.ToArray());
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte[] BigEndian(int v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] typed = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typed)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            s.Write(BigEndian(data.Length), 0, 4);
            s.Write(typed, 0, typed.Length);
            s.Write(BigEndian((int)~crc), 0, 4);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        /// <summary>
        /// Rect and pivot are ignored.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture }; }
    }

    /// <summary>
    /// Stand-in for the phone's Java bridge: records the calls made on each object and prints an
    /// activity when one is started, so a share intent built through it can be read back.
    /// </summary>
    public class AndroidJavaObject : IDisposable
    {
        public static List<AndroidJavaObject> StartedActivities = new List<AndroidJavaObject>();
        public readonly string className;
        public readonly List<string> calls = new List<string>();

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            if (args.Length > 0) Record("new", args);
        }

        void Record(string method, object[] args) { calls.Add(method + "(" + string.Join(", ", args) + ")"); }

        static T Result<T>(string name, object[] args)
        {
            // No Java runs. An AndroidJavaObject result is a new recording object named
            // class.method, and any other result type gives its default.
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(name, args) : default(T);
        }

        public void Call(string method, params object[] args)
        {
            Record(method, args);
            if (method == "startActivity")
            {
                StartedActivities.Add((AndroidJavaObject)args[0]);
                Console.WriteLine("Android activity started: " + args[0]);
            }
        }

        public T Call<T>(string method, params object[] args)
        {
            Record(method, args);
            return Result<T>(className + "." + method, args);
        }

        public T CallStatic<T>(string method, params object[] args) { return Call<T>(method, args); }

        public T GetStatic<T>(string field)
        {
            return typeof(T) == typeof(string) ? (T)(object)(className + "." + field) : Result<T>(className + "." + field, new object[0]);
        }

        public override string ToString() { return className + (calls.Count > 0 ? " {" + string.Join("; ", calls) + "}" : ""); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
