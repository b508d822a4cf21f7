// Stands in for the Unity engine: the player loop, object life cycle, scenes, coroutines, cloning and typed input.
// host/ registers the scenes and runs the loop; tests step frames with it.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace UnityEngine
{
    public static class Engine
    {
        internal sealed class SceneData
        {
            public string name;
            public int buildIndex;
            public bool isLoaded = true;
        }

        public const float FrameTime = 0.02f;

        internal static readonly List<(string name, System.Action build)> buildList = new List<(string, System.Action)>();
        internal static readonly List<SceneData> loadedScenes = new List<SceneData>();
        internal static SceneData activeScene;
        static readonly SceneData keptScene = new SceneData { name = "DontDestroyOnLoad", buildIndex = -1 };
        static SceneData buildingScene;
        static int building;
        static int mouseStillAt;

        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        static readonly Dictionary<int, Object> byId = new Dictionary<int, Object>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<AsyncOperation> sceneOperations = new List<AsyncOperation>();
        internal static int? singleLoad;
        static readonly Dictionary<(System.Type, string), MethodInfo> methods = new Dictionary<(System.Type, string), MethodInfo>();
        static readonly Dictionary<System.Type, int> orders = new Dictionary<System.Type, int>();

        internal static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

        static int frameCount;
        public static bool quitRequested { get; internal set; }
        public static TextWriter Output { get; set; } = System.Console.Out;
        public static List<System.Exception> Errors { get; } = new List<System.Exception>();

        public static void RegisterScene(string name, System.Action build) => buildList.Add((name, build));

        // Forgets every object, scene and registered scene, so a test can start the game afresh.
        public static void Reset()
        {
            foreach (GameObject g in gameObjects) { g.destroyed = true; g.components.ForEach(c => c.destroyed = true); }
            gameObjects.Clear(); scripts.Clear(); byId.Clear(); destroyQueue.Clear(); coroutines.Clear();
            sceneOperations.Clear(); loadedScenes.Clear(); buildList.Clear();
            activeScene = null; singleLoad = null; building = 0; buildingScene = null;
            frameCount = 0; mouseStillAt = 0; Time.time = 0; quitRequested = false; Errors.Clear();
            Input.Reset(); Resources.Reset(); SceneManager.ClearHandlers();
        }

        // Loads scene 0 at once, then runs the [RuntimeInitializeOnLoadMethod] methods.
        public static void Start()
        {
            BuildScene(0, LoadSceneMode.Single);
            foreach (Assembly assembly in System.AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly != typeof(Engine).Assembly && !assembly.GetReferencedAssemblies().Any(a => a.Name == "UnityEngine")) continue;
                foreach (MethodInfo method in assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
                {
                    // Every such method runs here, after scene 0's Awake calls, whatever load type
                    // its attribute names. Unity runs BeforeSceneLoad methods before the first
                    // scene loads.
                    if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null) method.Invoke(null, null);
                }
            }
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames && !quitRequested; i++) Frame();
        }

        // Plays typed lines, one a frame; `wait` holds the next line for that long.
        public static void Run(params string[] lines)
        {
            foreach (string line in lines)
            {
                if (quitRequested) return;
                Step(System.Math.Max(1, Type(line)));
            }
        }

        // Runs the loop at 50 frames a second, reading typed lines from input, until Quit or the end of input.
        public static void RunRealtime(TextReader input)
        {
            var lines = new System.Collections.Concurrent.BlockingCollection<string>();
            var reader = new System.Threading.Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();
            var wall = System.Diagnostics.Stopwatch.StartNew();
            int hold = 0;
            for (long frame = 1; !quitRequested; frame++)
            {
                if (hold > 0) hold--;
                else if (lines.TryTake(out string line)) hold = Type(line);
                else if (lines.IsCompleted) break;
                Frame();
                int sleep = (int)(frame * 1000 * FrameTime - wall.ElapsedMilliseconds);
                if (sleep > 0) System.Threading.Thread.Sleep(sleep);
            }
        }

        static void Frame()
        {
            frameCount++;
            // Time here advances a fixed 0.02 s per frame, whatever the wall clock does. In Unity,
            // Time.time follows real elapsed time, scaled by timeScale.
            Time.time = frameCount * FrameTime;
            // A mouse moved on the last frame and not since reports no movement, as a still mouse does.
            if (frameCount == mouseStillAt) SendAction("MouseMove", Vector2.zero, false);
            scripts.RemoveAll(s => s.destroyed);
            List<MonoBehaviour> ordered = scripts.OrderBy(Order).ToList();
            foreach (MonoBehaviour s in ordered)
            {
                if (s.awoken && !s.started && !s.destroyed && s.isActiveAndEnabled) { s.started = true; Call(s, "Start"); }
            }
            // FixedUpdate runs exactly once per frame here. Unity runs it zero or more times per
            // frame to keep pace with its fixed timestep.
            Phase(ordered, "FixedUpdate");
            Phase(ordered, "Update");
            RunCoroutines();
            Phase(ordered, "LateUpdate");
            ProcessDestroys();
            ProcessSceneOperations();
            ProcessDestroys();
        }

        static void Phase(List<MonoBehaviour> ordered, string message)
        {
            foreach (MonoBehaviour s in ordered)
            {
                if (s.started && !s.destroyed && s.isActiveAndEnabled) Call(s, message);
            }
        }

        static int Order(MonoBehaviour s)
        {
            System.Type type = s.GetType();
            if (!orders.TryGetValue(type, out int order))
            {
                orders[type] = order = type.GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;
            }
            return order;
        }

        // Calls a script method by name, with the value when it takes one; prints what it throws.
        internal static bool Call(MonoBehaviour script, string name, object value = null)
        {
            System.Type type = script.GetType();
            if (!methods.TryGetValue((type, name), out MethodInfo method))
            {
                for (System.Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                }
                methods[(type, name)] = method;
            }
            if (method == null) return false;
            try
            {
                ParameterInfo[] parameters = method.GetParameters();
                // A button's text argument is read as the number the method takes.
                if (value is string text && parameters.Length == 1 && parameters[0].ParameterType != typeof(string))
                {
                    value = System.Convert.ChangeType(text, parameters[0].ParameterType, CultureInfo.InvariantCulture);
                }
                method.Invoke(script, parameters.Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
            return true;
        }

        internal static void Report(System.Exception e)
        {
            Errors.Add(e);
            string at = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
            Print($"Exception: {e.GetType().Name}: {e.Message} {at}");
        }

        internal static void Print(string line) => Output.WriteLine(line);

        // ---- Objects ----

        internal static void Created(GameObject g)
        {
            g.scene = buildingScene ?? activeScene;
            gameObjects.Add(g);
            byId[g.GetInstanceID()] = g;
            byId[g.transform.GetInstanceID()] = g.transform;
        }

        internal static void Added(Component component)
        {
            byId[component.GetInstanceID()] = component;
            if (component is MonoBehaviour script)
            {
                scripts.Add(script);
                if (building == 0 && component.gameObject.activeInHierarchy) Wake(new List<MonoBehaviour> { script });
            }
        }

        internal static Object ById(int id) => byId.TryGetValue(id, out Object o) && o != null ? o : null;

        internal static void ActivityChanged(GameObject g, bool wasActive)
        {
            if (building == 0 && !wasActive && g.activeInHierarchy) Wake(Scripts(g));
        }

        static List<MonoBehaviour> Scripts(GameObject g)
        {
            var found = new List<MonoBehaviour>();
            if (!g.activeSelf) return found;
            found.AddRange(g.components.OfType<MonoBehaviour>().Where(s => !s.awoken));
            foreach (Transform child in g.transform.children) found.AddRange(Scripts(child.gameObject));
            return found;
        }

        static void Wake(List<MonoBehaviour> found)
        {
            foreach (MonoBehaviour s in found.OrderBy(Order).ToList())
            {
                if (s.destroyed || s.awoken || !s.gameObject.activeInHierarchy) continue;
                s.awoken = true;
                Call(s, "Awake");
            }
        }

        // Components of live, active objects, in creation order.
        static IEnumerable<T> Active<T>() =>
            gameObjects.Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components.OfType<T>());

        internal static T Find<T>() where T : Object => Active<T>().FirstOrDefault();

        internal static IEnumerable<T> AllComponents<T>() => Active<T>().ToList();

        internal static GameObject FindActive(string name) =>
            gameObjects.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.name == name);

        internal static GameObject CreateOutsideScenes(string name)
        {
            var g = new GameObject(name);
            g.scene = null;
            return g;
        }

        internal static void QueueDestroy(Object obj)
        {
            if (obj != null) destroyQueue.Add(obj);
        }

        static void ProcessDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                List<Object> batch = destroyQueue.ToList();
                destroyQueue.Clear();
                batch.ForEach(DestroyNow);
            }
        }

        static void DestroyNow(Object o)
        {
            if (o is null || o.destroyed) return;
            if (o is GameObject g)
            {
                foreach (Transform child in g.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in g.components.Where(c => !(c is Transform)).ToList()) DestroyNow(c);
                g.transform.parent?.children.Remove(g.transform);
                g.destroyed = g.transform.destroyed = true;
                gameObjects.Remove(g);
                byId.Remove(g.GetInstanceID());
                byId.Remove(g.transform.GetInstanceID());
            }
            else if (o is Transform t)
            {
                DestroyNow(t.gameObject);
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour s && s.awoken) Call(s, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                byId.Remove(c.GetInstanceID());
            }
            else
            {
                o.destroyed = true;
            }
        }

        internal static void KeepOnLoad(Object target)
        {
            GameObject g = target as GameObject ?? (target as Component)?.gameObject;
            // A child object moves its whole root into the kept scene here. Unity only logs a
            // warning for a non-root object and leaves it where it is.
            if (g != null) g.transform.root.gameObject.scene = keptScene;
        }

        // Copies the hierarchy, then its serialized fields, pointing references inside it at the copies.
        internal static T Clone<T>(T original, Transform parent, (Vector3 position, Quaternion rotation)? pose) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            building++;
            GameObject copy;
            try
            {
                copy = CopyHierarchy(source, parent, map);
                copy.name = source.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is Component).ToList())
                {
                    Serialization.CopyFields(pair.Key, pair.Value, map);
                }
                if (pose.HasValue)
                {
                    copy.transform.position = pose.Value.position;
                    copy.transform.rotation = pose.Value.rotation;
                }
            }
            finally
            {
                building--;
            }
            if (building == 0) Wake(Scripts(copy));
            return (T)map[original];
        }

        static GameObject CopyHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer };
            copy.activeSelf = source.activeSelf;
            if (parent != null) copy.transform.SetParent(parent, false);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                map[c] = copy.AddComponent(c.GetType());
            }
            foreach (Transform child in source.transform.children) CopyHierarchy(child.gameObject, copy.transform, map);
            return copy;
        }

        // ---- Scenes ----

        internal static int BuildIndex(string name) => buildList.FindIndex(s => s.name == name);

        internal static IEnumerable<GameObject> Roots(SceneData scene) =>
            gameObjects.Where(g => !g.destroyed && g.transform.parent == null && g.scene == scene).ToList();

        static void BuildScene(int index, LoadSceneMode mode)
        {
            var scene = new SceneData { name = buildList[index].name, buildIndex = index };
            loadedScenes.Add(scene);
            if (mode == LoadSceneMode.Single || activeScene == null) activeScene = scene;
            SceneData outer = buildingScene;
            building++;
            buildingScene = scene;
            try
            {
                buildList[index].build();
            }
            finally
            {
                buildingScene = outer;
                building--;
            }
            if (building == 0) Wake(Roots(scene).SelectMany(Scripts).ToList());
            SceneManager.RaiseLoaded(new Scene(scene), mode);
        }

        static void Unload(SceneData scene)
        {
            foreach (GameObject root in Roots(scene)) DestroyNow(root);
            scene.isLoaded = false;
            loadedScenes.Remove(scene);
            if (activeScene == scene) activeScene = loadedScenes.FirstOrDefault();
        }

        static void ProcessSceneOperations()
        {
            if (singleLoad is int index)
            {
                singleLoad = null;
                foreach (SceneData scene in loadedScenes.ToList()) Unload(scene);
                BuildScene(index, LoadSceneMode.Single);
            }
            foreach (AsyncOperation operation in sceneOperations.ToList())
            {
                if (operation.unload != null)
                {
                    sceneOperations.Remove(operation);
                    Unload(operation.unload);
                    operation.Finish();
                }
                else if (!operation.allowSceneActivation)
                {
                    operation.progress = 0.9f;
                }
                else
                {
                    sceneOperations.Remove(operation);
                    BuildScene(operation.sceneIndex, LoadSceneMode.Additive);
                    operation.Finish();
                }
            }
        }

        // ---- Coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            Advance(coroutine);
            if (!coroutine.done) coroutines.Add(coroutine);
            return coroutine;
        }

        static void Advance(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext()) { c.done = true; return; }
            }
            catch (System.Exception e)
            {
                Report(e);
                c.done = true;
                return;
            }
            c.waitFor = c.routine.Current;
            c.lastFrame = frameCount;
            if (c.waitFor is WaitForSeconds wait) c.resumeAt = Time.time + wait.seconds;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.done) continue;
                // Coroutines also end here once their owner is destroyed or its object becomes
                // inactive in the hierarchy. Disabling only the script does not stop them, as in
                // Unity.
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                bool ready = c.waitFor switch
                {
                    WaitForSeconds _ => frameCount > c.lastFrame && Time.time >= c.resumeAt - 1e-4f,
                    AsyncOperation operation => operation.isDone,
                    Coroutine inner => inner.done,
                    _ => frameCount > c.lastFrame,
                };
                if (ready) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---- Typed input ----

        // Carries out one typed line; returns how many frames the next line waits.
        public static int Type(string line)
        {
            string[] parts = line.Trim().Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return 0;
            try
            {
                // A typed line is carried out at once, before the next frame runs. A "wait" line
                // only reports how many frames the following line is held, for example 0.5 / 0.02
                // = 25 frames.
                switch (parts[0])
                {
                    case "wait":
                        return (int)System.Math.Round(Number(parts[1]) / FrameTime);
                    case "mouse":
                        var position = new Vector3(Number(parts[1]), Number(parts[2]), 0);
                        Vector3 delta = position - Input.mousePosition;
                        Input.mousePosition = position;
                        SendAction("MouseMove", new Vector2(delta.x, delta.y));
                        // Two frames later, Frame sends a zero movement unless another mouse line
                        // has moved the pointer again.
                        mouseStillAt = frameCount + 2;
                        break;
                    case "key":
                        Input.SetKey((KeyCode)System.Enum.Parse(typeof(KeyCode), parts[1]), parts[2] != "0");
                        break;
                    case "click":
                        Click(parts[1], parts[2], parts.Length > 3 ? parts[3] : null);
                        break;
                    case "type":
                        string[] words = line.Trim().Split(' ', 3);
                        TMP_InputField field = Named(parts[1])?.GetComponent<TMP_InputField>();
                        if (field != null) field.text = words.Length > 2 ? words[2] : "";
                        break;
                    case "slide":
                        Slider slider = Named(parts[1])?.GetComponent<Slider>();
                        if (slider != null) slider.value = Number(parts[2]);
                        break;
                    default:
                        object value = parts.Length == 1 ? 1f : parts.Length == 2 ? Number(parts[1]) : (object)new Vector2(Number(parts[1]), Number(parts[2]));
                        SendAction(parts[0], value);
                        break;
                }
            }
            catch (System.Exception e) when (e is System.FormatException || e is System.IndexOutOfRangeException || e is System.ArgumentException)
            {
                // A line that cannot be parsed is reported and skipped, so a bad line does not
                // stop the run.
                Print($"Cannot read the line '{line}'");
            }
            return 0;
        }

        static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        static GameObject Named(string name)
        {
            GameObject g = FindActive(name);
            if (g == null) Print($"No active object named {name}");
            return g;
        }

        static void Click(string name, string method, string argument)
        {
            GameObject g = Named(name);
            if (g != null && !g.SendMessage(method, argument)) Print($"{name} has no method {method}");
        }

        static void SendAction(string action, object value, bool typed = true)
        {
            bool received = false;
            foreach (PlayerInput input in AllComponents<PlayerInput>())
            {
                // The action reaches every active PlayerInput's object as a message named "On"
                // plus the action, wrapped in an InputValue.
                received |= input.gameObject.SendMessage("On" + action, new InputValue(value));
            }
            if (!received && typed) Print($"No receiver for the action {action}");
        }
    }
}
