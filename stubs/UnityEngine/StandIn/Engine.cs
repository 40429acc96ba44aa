// Stand-in for the Unity engine: the player loop that runs the scripts (frames, messages, coroutines, Destroy, quit) for the player and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static bool loading;
        private static bool inFrame;
        private static bool endPhase;

        // Game time added per frame (seconds).
        private const float FrameTime = 1f / 60f;

        // Frames run since Reset.
        public static int FrameCount { get; private set; }

        // Set by Application.Quit once its wantsToQuit handlers agree; the run ends at the end of the frame.
        public static bool QuitRequested { get; internal set; }

        // True once OnApplicationQuit has been sent and the scene torn down.
        public static bool HasQuit { get; private set; }

        // Every exception a script threw inside a message or coroutine (also printed to standard error).
        public static readonly List<Exception> Exceptions = new List<Exception>();

        // Clears the scene, time, input, screen size and quit state.
        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                MarkDestroyed(go);
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            Exceptions.Clear();
            loading = false;
            inFrame = false;
            endPhase = false;
            FrameCount = 0;
            QuitRequested = false;
            HasQuit = false;
            Time.timeField = 0f;
            Time.deltaTimeField = 0f;
            Input.Reset();
            Cursor.texture = null;
            // The screen size starts at a fixed 1920 by 1080 pixels. In Unity it comes from the
            // player window or display.
            Screen.widthField = 1920;
            Screen.heightField = 1080;
        }

        // Builds a scene like Unity loads one: the objects made inside build get no messages until it returns; then
        // every active object receives Awake and OnEnable (Start comes with the first frame).
        public static void LoadScene(Action build)
        {
            loading = true;
            try
            {
                build();
            }
            finally
            {
                loading = false;
            }
            SyncCanvases();
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parentT == null)
                {
                    RefreshTree(go);
                }
            }
        }

        // Calls the static [RuntimeInitializeOnLoadMethod] methods of an assembly (Unity does so after the scene loads).
        public static void InvokeRuntimeInitializeMethods(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // The attribute's load type is never read, so methods marked to run before the
                    // scene loads run here too, at whatever point the caller invokes this. Unity
                    // runs each method at the moment its load type names.
                    if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false) && m.GetParameters().Length == 0)
                    {
                        try
                        {
                            m.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null);
                        }
                        catch (Exception e)
                        {
                            LogException(e);
                        }
                    }
                }
            }
        }

        // A GameObject carrying a RectTransform, as UI objects do in Unity.
        public static GameObject NewUIObject(string name, Transform parent = null)
        {
            GameObject go = new GameObject(name, true);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            return go;
        }

        // Takes a GameObject (and its children) out of the scene: Find* skips it, it gets no messages; Instantiate copies it into the scene.
        public static void MakePrefab(GameObject go)
        {
            go.outOfScene = true;
            RefreshTree(go);
        }

        public static void SetScreenSize(int width, int height)
        {
            Screen.widthField = width;
            Screen.heightField = height;
            SyncCanvases();
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames && !HasQuit; i++)
            {
                StepFrame();
            }
        }

        // Runs whole frames until at least the given game time has passed.
        public static void RunSeconds(float seconds)
        {
            Step(Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 1e-4)));
        }

        // The player's loop: feedFrame applies the input for the next frame and returns false to stop; ends on quit.
        public static void Run(Func<bool> feedFrame)
        {
            while (!HasQuit)
            {
                if (QuitRequested)
                {
                    Quit();
                    break;
                }
                if (!feedFrame())
                {
                    break;
                }
                StepFrame();
            }
        }

        private static void StepFrame()
        {
            FrameCount++;
            // Every frame advances game time by exactly one sixtieth of a second, however long the
            // frame really took. Unity measures the real time between frames.
            Time.deltaTimeField = FrameTime;
            Time.timeField += FrameTime;
            Input.BeginFrame();
            SyncCanvases();
            inFrame = true;
            endPhase = false;
            MonoBehaviour[] list = behaviours.ToArray();
            // Only Start, Update and LateUpdate are sent in a frame. Unity also runs FixedUpdate
            // and physics steps, which this loop has no phase for.
            foreach (MonoBehaviour b in list)
            {
                if (b.isOn && !b.started)
                {
                    CallStart(b);
                }
            }
            foreach (MonoBehaviour b in list)
            {
                if (b.isOn)
                {
                    if (!b.started)
                    {
                        CallStart(b);
                    }
                    if (b.isOn)
                    {
                        Send(b, "Update");
                    }
                }
            }
            RunCoroutines(false);
            foreach (MonoBehaviour b in list)
            {
                if (b.isOn && b.started)
                {
                    Send(b, "LateUpdate");
                }
            }
            endPhase = true;
            // End-of-frame coroutines resume right after LateUpdate because nothing is rendered.
            // In Unity they resume after the frame has been rendered.
            RunCoroutines(true);
            ProcessDestroy();
            inFrame = false;
            endPhase = false;
            if (QuitRequested)
            {
                Quit();
            }
        }

        private static void CallStart(MonoBehaviour b)
        {
            b.started = true;
            Send(b, "Start");
        }

        // OnApplicationQuit to every awake behaviour of the scene, then the scene is torn down (OnDisable, OnDestroy).
        private static void Quit()
        {
            HasQuit = true;
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.awoken && !b.destroyed && Active(b.owner))
                {
                    Send(b, "OnApplicationQuit");
                }
            }
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parentT == null)
                {
                    DestroyNow(go);
                }
            }
            Compact();
        }

        internal static T FindFirst<T>() where T : Object
        {
            foreach (GameObject go in objects)
            {
                if (!go.Findable)
                {
                    continue;
                }
                if (go is T g)
                {
                    return g;
                }
                foreach (Component c in go.components)
                {
                    if (c is T found)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        internal static void SyncCanvases()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.GetComponentOfType(typeof(Canvas)) is Canvas canvas)
                {
                    canvas.Sync();
                }
            }
        }

        // Brings a behaviour's messages up to date with its state: Awake once its GameObject is active in the scene,
        // OnEnable/OnDisable when "active and enabled" changes; leaving the active hierarchy stops its coroutines.
        internal static void Refresh(MonoBehaviour b)
        {
            if (loading || b.destroyed || b.owner == null)
            {
                return;
            }
            GameObject go = b.owner;
            bool active = Active(go);
            if (active && !b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
                if (b.destroyed)
                {
                    return;
                }
                active = Active(go);
            }
            bool on = active && b.enabledField;
            if (on && !b.isOn)
            {
                b.isOn = true;
                Send(b, "OnEnable");
            }
            else if (!on && b.isOn)
            {
                b.isOn = false;
                Send(b, "OnDisable");
            }
            if (!active)
            {
                StopCoroutines(b);
            }
        }

        // Active in the scene (not in a prefab).
        private static bool Active(GameObject go)
        {
            return go.InScene && go.activeInHierarchy;
        }

        internal static void RefreshTree(GameObject go)
        {
            if (loading)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    Refresh(mb);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                RefreshTree(child.owner);
            }
        }

        // Calls a message method (any access level, declared on the script or a base below MonoBehaviour); a Start that
        // returns IEnumerator runs as a coroutine. Exceptions are logged and the loop goes on.
        internal static void Send(MonoBehaviour b, string message)
        {
            MethodInfo m = FindMessage(b.GetType(), message);
            if (m == null)
            {
                return;
            }
            try
            {
                object result = m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
                if (result is IEnumerator routine)
                {
                    StartCoroutine(b, routine);
                }
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }

        private static MethodInfo FindMessage(Type type, string message)
        {
            if (messages.TryGetValue((type, message), out MethodInfo cached))
            {
                return cached;
            }
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(message, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, Type.EmptyTypes, null);
                if (found != null && !found.IsAbstract)
                {
                    break;
                }
                found = null;
            }
            messages[(type, message)] = found;
            return found;
        }

        internal static void LogException(Exception e)
        {
            Exceptions.Add(e);
            // The script's frames only, as Unity prints them (the stand-in's reflection frames are left out).
            List<string> frames = new List<string>();
            foreach (string line in (e.StackTrace ?? "").Split('\n'))
            {
                if (line.Contains("System.Reflection.") || line.Contains("InvokeStub_"))
                {
                    break;
                }
                frames.Add(line.TrimEnd('\r'));
            }
            Console.Error.WriteLine("Exception: " + e.GetType().Name + ": " + e.Message + Environment.NewLine + string.Join(Environment.NewLine, frames));
        }

        // ---- Coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                Console.Error.WriteLine("Error: StartCoroutine: the routine is null.");
                return null;
            }
            if (owner.destroyed || !Active(owner.owner))
            {
                Console.Error.WriteLine("Error: Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Resume(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines)
            {
                if (co.owner == owner)
                {
                    co.done = true;
                }
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (!co.done && Ready(co, endOfFrame))
                {
                    Resume(co);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        private static bool Ready(Coroutine co, bool endOfFrame)
        {
            if (co.endOfFrame)
            {
                return endOfFrame && FrameCount >= co.frame;
            }
            if (endOfFrame || FrameCount < co.frame)
            {
                return false;
            }
            switch (co.wait)
            {
                case WaitForSeconds _:
                    return Time.timeField >= co.until - 1e-5f;
                case WaitUntil w:
                    try
                    {
                        return w.predicate();
                    }
                    catch (Exception e)
                    {
                        LogException(e);
                        co.done = true;
                        return false;
                    }
                case Coroutine other:
                    return other.done;
                case AsyncOperation op:
                    return op.Finished;
                default:
                    return true;
            }
        }

        // Runs the coroutine to its next yield; a yielded IEnumerator runs nested at once.
        private static void Resume(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e);
                    co.done = true;
                    return;
                }
                if (co.done)
                {
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        co.done = true;
                        ResumeWaiters(co);
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.wait = y;
                co.endOfFrame = y is WaitForEndOfFrame;
                co.frame = co.endOfFrame && inFrame && !endPhase ? FrameCount : FrameCount + 1;
                if (y is WaitForSeconds w)
                {
                    co.until = Time.timeField + w.seconds;
                }
                return;
            }
        }

        // A coroutine waiting on one that just finished goes on at once, as in Unity.
        private static void ResumeWaiters(Coroutine finished)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (!co.done && co.wait == finished && co.stack.Count > 0)
                {
                    Resume(co);
                }
            }
        }

        // ---- Destroy ----

        internal static void ScheduleDestroy(Object obj)
        {
            if (!obj.destroyPending)
            {
                obj.destroyPending = true;
                pendingDestroy.Add(obj);
            }
        }

        private static void ProcessDestroy()
        {
            if (pendingDestroy.Count == 0)
            {
                return;
            }
            while (pendingDestroy.Count > 0)
            {
                Object[] list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object obj in list)
                {
                    DestroyNow(obj);
                }
            }
            Compact();
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                List<GameObject> tree = new List<GameObject>();
                Collect(go, tree);
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c is MonoBehaviour mb)
                        {
                            DisableForDestroy(mb);
                        }
                    }
                }
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
                        {
                            Send(mb, "OnDestroy");
                        }
                    }
                }
                foreach (GameObject g in tree)
                {
                    MarkDestroyed(g);
                }
                Transform t = go.transform;
                if (t.parentT != null)
                {
                    t.parentT.children.Remove(t);
                    t.parentT = null;
                }
            }
            else if (obj is Transform)
            {
                Console.Error.WriteLine("Error: Destroying the transform component is not permitted. Destroy the GameObject instead.");
                obj.destroyPending = false;
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    DisableForDestroy(mb);
                    if (mb.awoken)
                    {
                        Send(mb, "OnDestroy");
                    }
                }
                c.destroyed = true;
                if (c.owner != null)
                {
                    c.owner.components.Remove(c);
                }
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void DisableForDestroy(MonoBehaviour mb)
        {
            if (mb.isOn)
            {
                mb.isOn = false;
                Send(mb, "OnDisable");
            }
            StopCoroutines(mb);
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components)
            {
                c.destroyed = true;
            }
        }

        private static void Collect(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (Transform child in go.transform.children)
            {
                Collect(child.owner, tree);
            }
        }

        private static void Compact()
        {
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
        }
    }
}
