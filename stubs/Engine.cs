// Stand-in for the Unity player loop (scenes, frames, coroutines, destruction, Instantiate), with the small host API
// that the start and the tests use to build scenes and feed input. Written for this project; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Engine
    {
        /// <summary>
        /// Each frame advances time by this fixed step times timeScale in this stub, unlike Unity,
        /// where deltaTime is the measured length of the last frame.
        /// </summary>
        public static float frameTime = 0.02f;
        public static bool quit;
        public static Action<string> log = Console.WriteLine;
        public static readonly List<string> errors = new List<string>();
        public static Vector3 mouse;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly HashSet<string> held = new HashSet<string>(), heldBefore = new HashSet<string>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static float time, timeScale = 1;
        internal static int frame;
        internal static string activeScene = "";
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object target, float due)> doomed = new List<(Object, float)>();
        static readonly Queue<(string name, AsyncOperation op)> pendingLoads = new Queue<(string, AsyncOperation)>();
        static bool building, endOfFrame;

        public static void Reset()
        {
            foreach (GameObject g in objects.ToList()) Kill(g);
            objects.Clear();
            scenes.Clear();
            coroutines.Clear();
            doomed.Clear();
            held.Clear();
            heldBefore.Clear();
            axes.Clear();
            errors.Clear();
            Physics2D.touching.Clear();
            SceneManager.Clear();
            pendingLoads.Clear();
            time = 0;
            timeScale = 1;
            frame = 0;
            quit = false;
            activeScene = "";
            mouse = Vector3.zero;
            (Screen.width, Screen.height) = (1920, 1080);
        }

        public static void AddScene(string name, Action build) => scenes[name] = build;

        public static GameObject Prefab(GameObject go)
        {
            MarkPrefab(go, true);
            return go;
        }

        internal static void MarkPrefab(GameObject go, bool prefab)
        {
            go.prefab = prefab;
            if (prefab) objects.Remove(go);
            else if (!objects.Contains(go)) objects.Add(go);
            foreach (Transform t in go.transform.children) MarkPrefab(t.gameObject, prefab);
        }

        public static void Hold(params string[] names)
        {
            held.Clear();
            held.UnionWith(names);
        }

        public static void SetAxis(string name, float value) => axes[name] = value;

        public static void ClearInput()
        {
            held.Clear();
            axes.Clear();
        }

        public static void Quit()
        {
            foreach (MonoBehaviour b in Live().ToList()) Send(b, "OnApplicationQuit");
            quit = true;
        }

        public static void LoadScene(string name) => DoLoad(name, new AsyncOperation());

        internal static AsyncOperation RequestLoad(string name)
        {
            var op = new AsyncOperation();
            pendingLoads.Enqueue((name, op));
            return op;
        }

        static void DoLoad(string name, AsyncOperation op)
        {
            foreach (GameObject g in objects.Where(g => !g.transform.root.gameObject.keep).ToList()) DestroyNow(g, true);
            activeScene = name;
            building = true;
            try { scenes[name](); }
            catch (Exception e) { Error(e); }
            finally { building = false; }
            foreach (GameObject g in objects.ToList()) AwakeTree(g);
            SceneManager.Loaded(name);
            op.progress = 1;
            op.isDone = true;
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n && !quit; i++) Frame();
        }

        public static void Frame()
        {
            frame++;
            // Requested scenes load in turn: each is read in one frame (progress 0.9, as Unity reports it before
            // activation) and shown the next.
            if (pendingLoads.Count > 0)
            {
                var (name, op) = pendingLoads.Peek();
                if (op.progress < 0.9f) op.progress = 0.9f;
                else
                {
                    pendingLoads.Dequeue();
                    DoLoad(name, op);
                }
            }
            Cinemachine.CinemachineVirtualCamera.MoveMainCamera();
            foreach (MonoBehaviour b in Live().ToList())
                if (!b.started && b.awoken && b.isActiveAndEnabled && !b.destroyed && !doomed.Any(d => d.due <= time && (d.target == b || d.target == b.gameObject)))
                {
                    b.started = true;
                    Send(b, "Start");
                }
            // FixedUpdate and the physics step run exactly once per frame while timeScale is above
            // zero here, unlike Unity, which runs them zero or more times a frame at
            // fixedDeltaTime intervals.
            if (timeScale > 0)
            {
                foreach (MonoBehaviour b in Live().ToList()) if (b.started && b.isActiveAndEnabled) Send(b, "FixedUpdate");
                Physics2D.Step();
            }
            foreach (MonoBehaviour b in Live().ToList()) if (b.started && b.isActiveAndEnabled) Send(b, "Update");
            foreach (Coroutine c in coroutines.ToList()) if (Due(c)) Step(c);
            endOfFrame = true;
            foreach (Coroutine c in coroutines.ToList()) if (c.waitingFor is WaitForEndOfFrame && c.resumeFrame <= frame && Due(c)) Step(c);
            endOfFrame = false;
            foreach (var d in doomed.ToList())
                if (d.due <= time)
                {
                    doomed.Remove(d);
                    DestroyNow(d.target);
                }
            coroutines.RemoveAll(c => c.done);
            time += Time.deltaTime;
            heldBefore.Clear();
            heldBefore.UnionWith(held);
        }

        static IEnumerable<MonoBehaviour> Live() =>
            objects.Where(g => !g.destroyed).SelectMany(g => g.components.OfType<MonoBehaviour>());

        internal static void AwakeTree(GameObject go)
        {
            if (building || go.prefab || !go.activeInHierarchy) return;
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
                if (!b.awoken && !b.destroyed)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
            foreach (Transform t in go.transform.children.ToList()) AwakeTree(t.gameObject);
        }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static void Send(Component c, string message, params object[] args)
        {
            Type type = c.GetType();
            if (!methods.TryGetValue((type, message), out MethodInfo m))
            {
                for (Type t = type; m == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == message && x.GetParameters().Length == args.Length);
                methods[(type, message)] = m;
            }
            if (m == null || c.destroyed) return;
            try
            {
                object r = m.Invoke(c, args);
                if (r is IEnumerator e && c is MonoBehaviour b) StartCoroutine(b, e);
            }
            catch (TargetInvocationException e) { Error(e.InnerException); }
        }

        internal static void Error(Exception e)
        {
            string text = e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace;
            errors.Add(text);
            Console.Error.WriteLine(text);
        }

        // Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in coroutines) if (which(c)) c.done = true;
        }

        static bool Due(Coroutine c)
        {
            if (c.done) return false;
            if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) return !(c.done = true);
            switch (c.waitingFor)
            {
                case WaitForSeconds _: return time >= c.resumeTime;
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitUntil w: return w.predicate();
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                default: return frame >= c.resumeFrame;
            }
        }

        static void Step(Coroutine c)
        {
            while (c.stack.Count > 0)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Error(e);
                    break;
                }
                if (!more)
                {
                    c.stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.waitingFor = y;
                c.resumeFrame = frame + (y is WaitForEndOfFrame && !endOfFrame ? 0 : 1);
                if (y is WaitForSeconds w) c.resumeTime = time + w.seconds;
                return;
            }
            c.done = true;
        }

        // Destruction
        internal static void Destroy(Object obj, float t)
        {
            if (obj) doomed.Add((obj, time + t));
        }

        // Partners of a collider that goes get their exit messages first, while it is still there (not at a scene's unload).
        internal static void DestroyNow(Object obj, bool unloading = false)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                if (!unloading) go.SetActive(false);
                go.transform.parentTransform?.children.Remove(go.transform);
                go.transform.parentTransform = null;
                Kill(go);
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b) b.enabled = false;
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void Kill(GameObject go)
        {
            foreach (Transform t in go.transform.children.ToList()) Kill(t.gameObject);
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
            objects.Remove(go);
        }

        // Instantiate: a copy of the whole hierarchy, references inside it pointing to the copies.
        internal static T Clone<T>(T original, Transform parent, bool worldPositionStays, Action<Transform> place) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            if (parent != null)
            {
                copy.transform.SetParent(parent, false);
                if (worldPositionStays)
                {
                    copy.transform.position = source.transform.position;
                    copy.transform.rotation = source.transform.rotation;
                }
            }
            place?.Invoke(copy.transform);
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform)) Serialization.CopyFields(from, pair.Value, map);
            AwakeTree(copy);
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            copy.SetActiveQuietly(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
                if (!(c is Transform) && !c.destroyed)
                {
                    var n = (Component)Activator.CreateInstance(c.GetType());
                    n.go = copy;
                    copy.components.Add(n);
                    map[c] = n;
                }
            foreach (Transform child in source.transform.children)
            {
                GameObject c = CopyTree(child.gameObject, map);
                c.transform.parentTransform = copy.transform;
                copy.transform.children.Add(c.transform);
            }
            return copy;
        }
    }

    public sealed partial class GameObject
    {
        internal void SetActiveQuietly(bool value) => active = value;
    }

    public static partial class Time
    {
        public static float time => Engine.time;
        public static float deltaTime => Engine.frameTime * Engine.timeScale;
        public static float timeScale { get => Engine.timeScale; set => Engine.timeScale = value; }
    }

    /// <summary>
    /// Only these two key codes exist in this stub, unlike Unity's KeyCode, which names every key.
    /// </summary>
    public enum KeyCode { None, LeftShift }

    public static partial class Input
    {
        static string Name(KeyCode k) => k == KeyCode.LeftShift ? "left shift" : k.ToString().ToLowerInvariant();
        public static bool GetButton(string name) => Engine.held.Contains(name);
        public static bool GetButtonDown(string name) => Engine.held.Contains(name) && !Engine.heldBefore.Contains(name);
        /// <summary>
        /// Keys and buttons share one held set here, so a key and a button with the same name are
        /// the same input, whereas Unity keeps keys apart from the Input Manager's buttons.
        /// </summary>
        public static bool GetKey(string name) => GetButton(name);
        public static bool GetKey(KeyCode key) => GetButton(Name(key));
        public static bool GetKeyDown(string name) => GetButtonDown(name);
        public static bool GetKeyDown(KeyCode key) => GetButtonDown(Name(key));
        public static float GetAxis(string name) => Engine.axes.TryGetValue(name, out float v) ? v : 0;
        /// <summary>
        /// Axes return the value given to SetAxis with no smoothing here, so GetAxisRaw equals
        /// GetAxis; Unity smooths GetAxis for key-driven axes and GetAxisRaw skips that.
        /// </summary>
        public static float GetAxisRaw(string name) => GetAxis(name);
        public static Vector3 mousePosition => Engine.mouse;
    }

    public static partial class Application
    {
        /// <summary>
        /// Settable here and "." by default, unlike Unity, where persistentDataPath is read-only
        /// and set by the platform.
        /// </summary>
        public static string persistentDataPath { get; set; } = ".";
        public static void Quit() => Engine.Quit();
    }

    public static partial class Debug
    {
        public static void Log(object message) => Engine.log?.Invoke(message?.ToString());
        /// <summary>
        /// Both draw methods do nothing in this stub, unlike Unity, which draws the line in the
        /// Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0) { }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static partial class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static partial class Screen
    {
        /// <summary>
        /// Screen size is settable here and starts at 1920 by 1080, unlike Unity, where width and
        /// height are read-only and report the actual window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static partial class QualitySettings
    {
        public static int pixelLightCount { get; set; } = 4;
    }

    public static partial class RenderSettings
    {
        public static Color ambientLight { get; set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static partial class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>
        /// The returned scene carries only its name in this stub, while Unity's Scene also gives
        /// build index, path and root objects.
        /// </summary>
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };

        public static AsyncOperation LoadSceneAsync(string sceneName) => Engine.RequestLoad(sceneName);

        internal static void Loaded(string name)
        {
            try { sceneLoaded?.Invoke(new Scene { name = name }, LoadSceneMode.Single); }
            catch (Exception e) { Engine.Error(e); }
        }

        internal static void Clear() => sceneLoaded = null;
    }
}
