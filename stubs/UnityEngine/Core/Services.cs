// Stand-in for the Unity engine (UnityEngine): Time, Application, Debug, Random, Input, Screen, Cursor, SystemInfo.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        internal static void ResetAll()
        {
            deltaTime = time = unscaledDeltaTime = unscaledTime = realtimeSinceStartup = 0f;
            frameCount = 0; timeScale = 1f; fixedDeltaTime = 0.02f;
        }
    }

    public enum SystemLanguage { English = 10 }

    public static class Application
    {
        /// <summary>
        /// These are fixed values: isPlaying is always true and isEditor always false, even under a
        /// test runner. systemLanguage is always English, rather than the language Unity reads from
        /// the operating system.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static string loadedLevelName { get; internal set; } = "";
        public static string persistentDataPath
        {
            get
            {
                // The folder comes from the GAME_DATA_PATH environment variable, or else
                // ./savedata under the current directory, and it is created on every read. Unity
                // instead gives a folder based on the company and product names.
                string p = Path.GetFullPath(Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? "./savedata");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static void LoadLevel(string name) { Engine.LoadLevel(name, false); }
        public static void LoadLevelAdditive(string name) { Engine.LoadLevel(name, true); }
        public static void Quit() { Engine.QuitRequested = true; Engine.Log("[app] quit"); Engine.BroadcastAll("OnApplicationQuit"); PlayerPrefs.Save(); }
        public static void OpenURL(string url)
        {
            Engine.LastOpenedURL = url;
            Engine.Log("[app] open url " + url);
            (Engine.OpenURLHandler ?? Browser.Open)(url);
        }
        public static void CaptureScreenshot(string filename) { CaptureScreenshot(filename, 1); }
        public static void CaptureScreenshot(string filename, int superSize)
        {
            // No frame is rendered; a black PNG of the screen size times superSize is written
            // instead of the frame Unity captures.
            int s = Math.Max(1, superSize), w = Screen.width * s, h = Screen.height * s;
            File.WriteAllBytes(filename, Png.Blank(w, h));
        }
    }

    static class Png
    {
        // A black RGB image: zlib stream of "stored" deflate blocks, so no compressor is needed.
        internal static byte[] Blank(int w, int h)
        {
            var raw = new byte[(w * 3 + 1) * h];
            var z = new MemoryStream();
            z.WriteByte(0x78); z.WriteByte(0x01);
            for (int off = 0; off < raw.Length || off == 0; off += 65535)
            {
                int n = Math.Min(65535, raw.Length - off);
                z.WriteByte((byte)(off + n >= raw.Length ? 1 : 0));
                z.WriteByte((byte)n); z.WriteByte((byte)(n >> 8)); z.WriteByte((byte)~n); z.WriteByte((byte)(~n >> 8));
                z.Write(raw, off, n);
                if (n == 0) break;
            }
            uint a = 1, b = 0;
            foreach (byte x in raw) { a = (a + x) % 65521; b = (b + a) % 65521; }
            Be(z, (b << 16) | a);
            var o = new MemoryStream();
            o.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var hdr = new MemoryStream();
            Be(hdr, (uint)w); Be(hdr, (uint)h); hdr.Write(new byte[] { 8, 2, 0, 0, 0 }, 0, 5);
            Chunk(o, "IHDR", hdr.ToArray()); Chunk(o, "IDAT", z.ToArray()); Chunk(o, "IEND", new byte[0]);
            return o.ToArray();
        }
        static void Be(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
        static void Chunk(Stream o, string type, byte[] data)
        {
            Be(o, (uint)data.Length);
            var td = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) td[i] = (byte)type[i];
            Buffer.BlockCopy(data, 0, td, 4, data.Length);
            o.Write(td, 0, td.Length);
            uint c = 0xffffffff;
            foreach (byte x in td) { c ^= x; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xedb88320 ^ (c >> 1) : c >> 1; }
            Be(o, ~c);
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Engine.Log(message == null ? "Null" : message.ToString()); }
        public static void LogWarning(object message) { Engine.Log("[warning] " + message); }
        public static void LogError(object message) { Engine.Log("[error] " + message); }
        public static void LogException(Exception exception) { Engine.Log("[exception] " + exception); }
    }

    public static class Random
    {
        static uint x, y, z, w;
        /// <summary>
        /// The generator starts from seed 0, so every run gives the same sequence unless InitState
        /// is called; Unity seeds its generator randomly at startup.
        /// </summary>
        static Random() { InitState(0); }
        public static void InitState(int seed)
        {
            x = (uint)seed; y = x * 1812433253u + 1; z = y * 1812433253u + 1; w = z * 1812433253u + 1;
        }
        static uint Next()
        {
            uint t = x ^ (x << 11); x = y; y = z; z = w;
            return w = w ^ (w >> 19) ^ t ^ (t >> 8);
        }
        public static float value { get { return (Next() & 0x7FFFFF) / 8388607f; } }
        public static float Range(float min, float max) { return min + (max - min) * value; }
        public static int Range(int min, int max) { return max <= min ? min : min + (int)(Next() % (uint)(max - min)); }
    }

    public enum KeyCode { Escape = 27, I = 105, O = 111 }

    public static class Input
    {
        class State { public bool held; public int downFrame = -1, upFrame = -1; }
        static readonly Dictionary<KeyCode, State> sKeys = new Dictionary<KeyCode, State>();
        static string sTyped = ""; static int sTypedFrame = -1;

        public static Vector3 mousePosition { get; private set; }
        public static string inputString { get { return Time.frameCount == sTypedFrame ? sTyped : ""; } }
        public static bool GetKeyDown(KeyCode key) { return Get(sKeys, key).downFrame == Time.frameCount; }
        public static bool GetKeyUp(KeyCode key) { return Get(sKeys, key).upFrame == Time.frameCount; }
        // Devices for host and tests (stand-in hooks): what is pressed between steps counts in the next step.
        public static void SetKey(KeyCode key, bool down) { Set(Get(sKeys, key), down); }
        public static void SetMousePosition(Vector3 position) { mousePosition = position; }
        public static void TypeText(string text)
        {
            if (sTypedFrame != Time.frameCount + 1) sTyped = "";
            sTyped += text; sTypedFrame = Time.frameCount + 1;
        }
        internal static void ResetAll() { sKeys.Clear(); sTyped = ""; sTypedFrame = -1; mousePosition = Vector3.zero; }

        static State Get<K>(Dictionary<K, State> d, K k) { State s; if (!d.TryGetValue(k, out s)) d[k] = s = new State(); return s; }
        static void Set(State s, bool down)
        {
            if (down == s.held) return;
            s.held = down;
            if (down) s.downFrame = Time.frameCount + 1; else s.upFrame = Time.frameCount + 1;
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        /// <summary>
        /// fullscreen is ignored, and width and height change at once, while Unity applies a new
        /// resolution only when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static string deviceUniqueIdentifier
        {
            get
            {
                using (var md5 = System.Security.Cryptography.MD5.Create())
                    return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName))).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
