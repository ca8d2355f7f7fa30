// Stand-in for the Unity engine (not Unity itself): the player loop, messages, coroutines, time,
// input, cursor and application. Engine is the host API that the example and the tests drive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine {
    public static class Engine {
        /// <summary>One frame is 0.02 s of game time, and takes at least that long on the clock.</summary>
        public const float FrameTime = 0.02f;
        /// <summary>Where the screen lines go: what a player would see or hear change.</summary>
        public static TextWriter Out = Console.Out;
        public static bool quitRequested;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly Stopwatch clock = new Stopwatch();
        static int frameCount;
        static bool running;

        /// <summary>Empties the scene and the clock, for a new start in the same process.</summary>
        public static void Reset() {
            objects.Clear();
            coroutines.Clear();
            frameCount = 0;
            running = quitRequested = false;
            Time.time = 0;
            Input.EndFrame();
            Physics.touching.Clear();
            PlayerPrefs.prefs = null;
        }

        public static GameObject Find(string name) => objects.FirstOrDefault(o => o.name == name && o.inScene);

        /// <summary>Prefabs and a scene still being built print nothing.</summary>
        public static void Print(Object who, string what) {
            var owner = who as GameObject ?? (who as Component)?.gameObject;
            if (running && (owner is null || owner.inScene)) Print(who.name, what);
        }

        public static void Print(string who, string what) => Out.WriteLine($"[{Time.time,6:F2}] {who}: {what}");

        public static void Run(float seconds) {
            for (int i = 0; i < Math.Round(seconds / FrameTime) && !quitRequested; i++) Frame();
        }

        public static void Frame() {
            var wait = TimeSpan.FromSeconds(FrameTime) - clock.Elapsed;
            if (running && wait > TimeSpan.Zero) Thread.Sleep(wait);
            clock.Restart();
            running = true;
            Time.time = frameCount * FrameTime;

            foreach (var root in objects.Where(o => !o.transform.parent).ToList()) AwakeTree(root);
            foreach (var b in Behaviours().Where(b => b.enabled && !b.started).ToList()) {
                b.started = true;
                Send(b, "Start");
            }
            // FixedUpdate runs exactly once per frame here, whereas Unity may run it zero or
            // several times in one frame to keep to its fixed step.
            Broadcast("FixedUpdate");
            Physics.Step();
            if (Input.GetMouseButtonDown(0)) Physics.Click();
            Broadcast("Update");
            foreach (var c in Components<Component>().ToList()) c.EngineUpdate();
            // Only a CustomYieldInstruction holds a coroutine back; any other yielded value, such
            // as another Coroutine, resumes it on the next frame, where Unity would wait for the
            // nested coroutine to finish.
            RunCoroutines();
            Broadcast("LateUpdate");
            Input.EndFrame();
            frameCount++;
        }

        /// <summary>Ends the game as Unity's player does: OnApplicationQuit to every script.</summary>
        public static void Quit() {
            Broadcast("OnApplicationQuit");
            quitRequested = true;
        }

        /// <summary>Awake once for each script of an active object in the scene.</summary>
        internal static void AwakeTree(GameObject root) {
            if (!root || !root.activeInHierarchy || !root.inScene) return;
            foreach (var b in root.components.OfType<MonoBehaviour>().ToList()) {
                if (b.awoken) continue;
                b.awoken = true;
                Send(b, "Awake");
            }
            foreach (var child in root.transform.children.ToList()) AwakeTree(child.gameObject);
        }

        internal static IEnumerable<T> Components<T>() =>
            objects.Where(o => o.inScene && o.activeInHierarchy)
                .SelectMany(o => o.components.OfType<T>())
                .Where(c => !(c is Behaviour b) || b.enabled);

        static IEnumerable<MonoBehaviour> Behaviours() => Components<MonoBehaviour>();

        static void Broadcast(string message) {
            foreach (var b in Behaviours().Where(b => b.started).ToList()) {
                if (b && b.enabled) Send(b, message);
            }
        }

        /// <summary>Sends a message to every enabled script on one object.</summary>
        internal static void SendToObject(GameObject target, string message, params object[] args) {
            foreach (var b in target.components.OfType<MonoBehaviour>().Where(b => b.enabled).ToList()) {
                Send(b, message, args);
            }
        }

        static void Send(MonoBehaviour target, string message, params object[] args) {
            var key = (target.GetType(), message);
            if (!messages.TryGetValue(key, out var method)) {
                messages[key] = method = target.GetType().GetMethod(message,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            if (method == null) return;
            try {
                method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e) {
                Report(target, e.InnerException);
            }
        }

        /// <summary>An exception is logged and the game goes on, as in Unity.</summary>
        public static void Report(Object where, Exception e) {
            var at = e.StackTrace?.Split('\n')[0].Trim();
            Print(where, $"exception {e.GetType().Name}: {e.Message} {at}");
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            if (Step(coroutine)) coroutines.Add(coroutine);
            return coroutine;
        }

        /// <summary>Runs a coroutine to its next yield; false once it has ended.</summary>
        static bool Step(Coroutine c) {
            try {
                if (!c.routine.MoveNext()) return false;
            }
            catch (Exception e) {
                Report(c.owner, e);
                return false;
            }
            c.resumeFrame = frameCount + 1;
            return true;
        }

        static void RunCoroutines() {
            foreach (var c in coroutines.ToList()) {
                if (c.owner && (frameCount < c.resumeFrame ||
                                c.routine.Current is CustomYieldInstruction wait && wait.keepWaiting)) continue;
                if (!c.owner || !Step(c)) coroutines.Remove(c);
            }
        }

        public static string Describe(GameObject go) =>
            go.name + (go.activeInHierarchy ? "" : " (hidden)") + string.Concat(go.components.Select(c =>
                "\n  " + c.GetType().Name + ": " + c.Describe()));
    }

    public class Coroutine {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int resumeFrame;
    }

    public abstract class CustomYieldInstruction {
        public abstract bool keepWaiting { get; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction {
        readonly float until;

        public WaitForSecondsRealtime(float seconds) {
            until = Time.realtimeSinceStartup + seconds;
        }

        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }

    public static class Time {
        public static float time { get; internal set; }
        /// <summary>
        /// deltaTime is fixed at 0.02 s and fixedDeltaTime cannot be set, whereas in Unity
        /// deltaTime changes from frame to frame.
        /// </summary>
        public static float deltaTime => Engine.FrameTime;
        public static float fixedDeltaTime => Engine.FrameTime;
        /// <summary>The game runs frames in step with the clock, so game time is real time.</summary>
        public static float realtimeSinceStartup => time;
    }

    /// <summary>
    /// Only a few keys exist, and their numeric values are not those of Unity's KeyCode.
    /// </summary>
    public enum KeyCode {
        None, Space, Escape, A, D, E, Q, R, S, T, W,
        UpArrow, DownArrow, LeftArrow, RightArrow, LeftShift, RightShift, LeftControl, RightControl
    }

    public static class Input {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static float mouseX, mouseY;
        static bool mouseDown;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        /// <summary>
        /// Only "Jump" is known, and it is bound to Space alone; any other name gives false, where
        /// Unity throws an ArgumentException for a button that is not set up.
        /// </summary>
        public static bool GetButton(string button) => button == "Jump" && GetKey(KeyCode.Space);
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        /// <summary>
        /// GetAxis gives the raw value with no smoothing, unlike Unity, where the value moves
        /// toward its target at the axis's sensitivity and gravity.
        /// </summary>
        public static float GetAxis(string axis) => GetAxisRaw(axis);

        public static float GetAxisRaw(string axis) {
            switch (axis) {
                case "Horizontal": return Keys(KeyCode.D, KeyCode.RightArrow) - Keys(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Keys(KeyCode.W, KeyCode.UpArrow) - Keys(KeyCode.S, KeyCode.DownArrow);
                case "Mouse X": return mouseX;
                case "Mouse Y": return mouseY;
                default: throw new ArgumentException("Input Axis " + axis + " is not setup");
            }
        }

        static float Keys(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1 : 0;

        // Host API: typed input for the next frame.
        public static void Press(KeyCode key) {
            if (held.Add(key)) down.Add(key);
        }

        public static void Release(KeyCode key) {
            if (held.Remove(key)) up.Add(key);
        }

        public static void MoveMouse(float dx, float dy) {
            mouseX += dx;
            mouseY += dy;
        }

        public static void Click() => mouseDown = true;

        internal static void EndFrame() {
            down.Clear();
            up.Clear();
            mouseX = mouseY = 0;
            mouseDown = false;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor {
        static CursorLockMode mode;
        public static bool visible = true;

        public static CursorLockMode lockState {
            get => mode;
            set {
                mode = value;
                Engine.Print("Cursor", value == CursorLockMode.Locked ? "locked" : "free");
            }
        }
    }

    public static class Application {
        static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "farm");

        /// <summary>Exists whenever it is read, as in Unity; the host may point it elsewhere.</summary>
        public static string persistentDataPath {
            get => Directory.CreateDirectory(dataPath).FullName;
            set => dataPath = value;
        }

        /// <summary>
        /// Sends no OnApplicationQuit, unlike Unity's player, where Application.Quit sends it to
        /// every script; Engine.Quit does that here.
        /// </summary>
        public static void Quit() => Engine.quitRequested = true;

        /// <summary>There is no browser: the URL is printed for the person to open.</summary>
        public static void OpenURL(string url) => Engine.Print("Browser", "open " + url);
    }

    public static class Debug {
        public static void Log(object message) => Engine.Print("Log", message?.ToString());
    }
}
