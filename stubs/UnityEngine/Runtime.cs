// Stands in for the Unity engine: time, logging, application, resources, legacy input and coroutine types.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime => Engine.FrameTime;
        public static float time { get; internal set; }
        public static float realtimeSinceStartup => (float)Engine.clock.Elapsed.TotalSeconds;
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Print(message?.ToString());
        /// <summary>
        /// Unity logs this at warning level; here it is a printed line with a prefix.
        /// </summary>
        public static void LogWarning(object message) => Engine.Print("Warning: " + message);
    }

    public static class Application
    {
        // A per-user folder under the XDG config folder, made on first use.
        public static string persistentDataPath
        {
            get
            {
                string config = System.Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                if (string.IsNullOrEmpty(config))
                {
                    config = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".config");
                }
                string path = Path.Combine(config, "unity3d", "Factory");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void Quit() => Engine.quitRequested = true;
    }

    public static class Resources
    {
        static readonly Dictionary<string, GameObject> loaded = new Dictionary<string, GameObject>();

        // The resources asked for are art: each path gives a blank placeholder, the same one each time.
        public static Object Load(string path)
        {
            if (!loaded.TryGetValue(path, out GameObject placeholder) || placeholder == null)
            {
                loaded[path] = placeholder = Engine.CreateOutsideScenes(Path.GetFileName(path));
            }
            return placeholder;
        }

        internal static void Reset() => loaded.Clear();
    }

    public enum KeyCode
    {
        LeftShift = 304,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);

        internal static void SetKey(KeyCode key, bool down)
        {
            if (down) held.Add(key); else held.Remove(key);
        }

        internal static void Reset()
        {
            held.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public enum CursorLockMode
    {
        Confined = 2,
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Only stored; this stub runs no physics.
        /// </summary>
        public bool freezeRotation { get; set; }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitFor;
        internal float resumeAt;
        internal int lastFrame;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal int sceneIndex;
        internal Engine.SceneData unload;

        public bool allowSceneActivation { get; set; } = true;
        public float progress { get; internal set; }
        internal bool isDone { get; private set; }

        internal void Finish()
        {
            progress = 1f;
            isDone = true;
        }
    }
}
