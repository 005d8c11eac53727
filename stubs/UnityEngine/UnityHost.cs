// Stand-in for Unity (no rendering, physics or audio output): the engine's player loop, which the host drives.
// The host (the example player, or a test) builds scenes, feeds input and calls Frame(); this class calls the
// scripts' Awake/OnEnable/Start/Update/LateUpdate/OnDisable/OnDestroy and runs their coroutines in Unity's order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class UnityHost
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int suspend, nextOrder;
        static int pendingScene = -1;
        static Vector2? pendingClick;

        /// <summary>The build list: scene name and the code that builds its objects with their inspector values.</summary>
        public static readonly List<(string name, Action build)> BuildScenes = new List<(string, Action)>();
        public static readonly List<string> Log = new List<string>();
        public static readonly List<string> Errors = new List<string>();
        public static bool QuitRequested { get; set; }
        public static bool Echo { get; set; } = true;
        public static Scene ActiveScene { get; private set; }

        /// <summary>Forgets every object and all engine state (tests call it between runs).</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToList()) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); destroyQueue.Clear();
            Log.Clear(); Errors.Clear();
            suspend = 0; pendingScene = -1; pendingClick = null; QuitRequested = false;
            Time.Reset(); Input.Reset(); LayerMask.Reset();
            ActiveScene = default;
        }

        // ── Registry ───────────────────────────────────────────────────────
        internal static void Register(GameObject go) { go.order = nextOrder++; objects.Add(go); }

        internal static IEnumerable<Component> LiveComponents() =>
            objects.Where(g => g.IsLive).SelectMany(g => g.components).Where(c => !c.destroyed).ToList();

        /// <summary>Live (non-prefab) scene objects, in creation order.</summary>
        public static IReadOnlyList<GameObject> SceneObjects => objects.Where(g => g.IsLive).ToList();

        internal static IEnumerable<GameObject> Hierarchy(GameObject root)
        {
            yield return root;
            foreach (var child in root.transform.children.ToList())
                foreach (var g in Hierarchy(child.gameObject)) yield return g;
        }

        /// <summary>A UI element's rectangle in screen pixels.</summary>
        public static Rect ScreenRect(RectTransform rt) => rt.ScreenRect();

        /// <summary>Marks an object (and its children) as a prefab asset: not live, never awoken, not found.</summary>
        public static GameObject MakePrefab(GameObject go) { go.isPrefab = true; return go; }

        // ── Life cycle ─────────────────────────────────────────────────────
        internal static void ComponentAdded(Component c)
        {
            if (c is not MonoBehaviour mb) return;
            behaviours.Add(mb);
            if (suspend == 0 && mb.gameObject.IsLive && mb.gameObject.activeInHierarchy) AwakeAndEnable(mb);
        }

        internal static void Activated(GameObject root)
        {
            if (suspend > 0 || !root.IsLive) return;
            foreach (var go in Hierarchy(root).Where(g => g.activeInHierarchy).ToList())
                foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
                    if (go.activeInHierarchy) AwakeAndEnable(mb);
        }

        internal static void Deactivated(List<GameObject> affected)
        {
            foreach (var go in affected)
                if (go.IsLive)
                    foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
                    {
                        coroutines.RemoveAll(co => co.owner == mb && (co.done = true));
                        if (mb.onEnableCalled) { mb.onEnableCalled = false; Call(mb, "OnDisable"); }
                    }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.awoken || !mb.gameObject.activeInHierarchy || !mb.gameObject.IsLive) return;
            if (mb.enabled && !mb.onEnableCalled) { mb.onEnableCalled = true; Call(mb, "OnEnable"); }
            else if (!mb.enabled && mb.onEnableCalled) { mb.onEnableCalled = false; Call(mb, "OnDisable"); }
        }

        static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
            if (mb.enabled && !mb.onEnableCalled && mb.gameObject.activeInHierarchy)
            {
                mb.onEnableCalled = true;
                Call(mb, "OnEnable");
            }
        }

        static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (m != null) break;
            }
            return methods[(type, name)] = m;
        }

        static void Call(MonoBehaviour mb, string name)
        {
            var m = Find(mb.GetType(), name);
            if (m == null) return;
            try
            {
                var result = m.Invoke(mb, null);
                if (result is IEnumerator e && name == "Start") StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
        }

        // ── Coroutines ─────────────────────────────────────────────────────
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                co.done = true;
                return co;
            }
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co) { co.done = true; coroutines.Remove(co); }
        internal static void StopAllCoroutines(MonoBehaviour owner) => coroutines.RemoveAll(co => co.owner == owner && (co.done = true));

        static void Step(Coroutine co)
        {
            bool moved;
            try { moved = co.routine.MoveNext(); }
            catch (Exception ex) { Debug.LogException(ex); moved = false; }
            if (co.done) return;
            if (!moved) { co.done = true; coroutines.Remove(co); return; }
            object y = co.routine.Current;
            co.wait = y;
            co.frame = Time.frameCount;
            if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
            else if (y is IEnumerator nested) co.wait = StartCoroutine(co.owner, nested);
        }

        // A coroutine never resumes in the frame it yielded in.
        static bool Ready(Coroutine co)
        {
            if (co.frame >= Time.frameCount) return false;
            switch (co.wait)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= co.resumeAt - 1e-5f;
                case WaitUntil u: return u.predicate();
                case Coroutine child: return child.done;
                // Any other yielded value resumes on the next frame, unlike Unity, where for
                // example WaitForEndOfFrame resumes at the end of the same frame.
                default: return true;
            }
        }

        static void RunCoroutines()
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; coroutines.Remove(co); continue; }
                bool ready;
                try { ready = Ready(co); } catch (Exception ex) { Debug.LogException(ex); ready = false; }
                if (ready) Step(co);
            }
        }

        // ── Destruction ────────────────────────────────────────────────────
        internal static void QueueDestroy(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject || obj is Component) destroyQueue.Add(obj);
            else obj.destroyed = true;
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            // Destroying a Transform falls through to destroying its whole GameObject, unlike
            // Unity, which refuses to destroy a Transform component and logs an error.
            if (obj is Component comp && !(obj is Transform))
            {
                DestroyComponent(comp);
                comp.destroyed = true;
                comp.gameObject.components.Remove(comp);
                return;
            }
            var go = obj as GameObject ?? ((Component)obj).gameObject;
            var hierarchy = Hierarchy(go).Reverse().ToList();
            foreach (var g in hierarchy)        // OnDestroy still finds the hierarchy's components, as in Unity
                foreach (var c in g.components.ToList()) DestroyComponent(c);
            foreach (var g in hierarchy)
            {
                foreach (var c in g.components) c.destroyed = true;
                g.destroyed = true;
                objects.Remove(g);
            }
            go.transform._parent?.children.Remove(go.transform);
            go.transform._parent = null;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                coroutines.RemoveAll(co => co.owner == mb && (co.done = true));
                if (mb.onEnableCalled) { mb.onEnableCalled = false; Call(mb, "OnDisable"); }
                if (mb.awoken) Call(mb, "OnDestroy");
                behaviours.Remove(mb);
            }
        }

        // ── Frame loop ─────────────────────────────────────────────────────
        /// <summary>Runs one frame: UI click, Start, Update, coroutines, LateUpdate, destruction, scene load.</summary>
        public static void Frame()
        {
            // Only Start, Update and LateUpdate are called on scripts here; FixedUpdate and OnGUI
            // never run, unlike in Unity's player loop.
            Time.Advance();
            Graphics.InstancesThisFrame.Clear();
            if (pendingClick is Vector2 click) { pendingClick = null; DeliverClick(click); }

            foreach (var mb in Runnable().Where(m => !m.started).ToList())
                if (!mb.started && mb.isActiveAndEnabled && !mb.destroyed) { mb.started = true; Call(mb, "Start"); }
            foreach (var mb in Runnable().Where(m => m.started).ToList())
                if (mb.isActiveAndEnabled && !mb.destroyed) Call(mb, "Update");
            RunCoroutines();
            foreach (var mb in Runnable().Where(m => m.started).ToList())
                if (mb.isActiveAndEnabled && !mb.destroyed) Call(mb, "LateUpdate");

            while (destroyQueue.Count > 0)
            {
                var batch = destroyQueue.ToList();
                destroyQueue.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
            if (pendingScene >= 0) { int s = pendingScene; pendingScene = -1; LoadSceneNow(s); }
            PlayerPrefs.Flush();
            Input.EndFrame();
        }

        static IEnumerable<MonoBehaviour> Runnable() =>
            behaviours.Where(m => m.awoken && !m.destroyed && m.gameObject.IsLive && m.isActiveAndEnabled);

        /// <summary>Runs frames for the given number of seconds of game time.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / Time.fixedFrameTime));
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        // ── Scenes ─────────────────────────────────────────────────────────
        public static int SceneIndex(string name) => BuildScenes.FindIndex(s => s.name == name);

        internal static void RequestScene(int index)
        {
            if (index < 0 || index >= BuildScenes.Count)
            {
                Debug.LogError($"Scene with build index {index} couldn't be loaded because it has not been added to the build settings");
                return;
            }
            pendingScene = index;
        }

        /// <summary>Unloads every scene object and builds the scene at once (the host's first load).</summary>
        public static void LoadSceneNow(int index)
        {
            foreach (var go in objects.Where(g => g.transform.parent is null).ToList()) DestroyNow(go);
            ActiveScene = new Scene(BuildScenes[index].name, index);
            int first = nextOrder;
            suspend++;
            try { BuildScenes[index].build(); }
            finally { suspend--; }
            foreach (var go in objects.Where(g => g.order >= first && g.IsLive).ToList())
                if (go.activeInHierarchy)
                    foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
                        if (go.activeInHierarchy) AwakeAndEnable(mb);
        }

        /// <summary>Suspends Awake/OnEnable while the host or Instantiate assembles objects.</summary>
        internal static void Suspend() => suspend++;
        internal static void Resume() => suspend--;
        internal static void AwakeTree(GameObject root)
        {
            if (suspend == 0 && root.IsLive && root.activeInHierarchy) Activated(root);
        }

        // ── Input from the host ────────────────────────────────────────────
        /// <summary>A left click at a screen point in the next frame: scripts see the mouse button, and the
        /// topmost Button under the point (on canvases with a GraphicRaycaster) is clicked.</summary>
        public static void Click(Vector2 screenPoint)
        {
            Input.mousePosition = screenPoint;
            Input.mouseDown = true;
            pendingClick = screenPoint;
        }

        /// <summary>
        /// The Button is pressed in the frame's first step and needs no EventSystem in the scene,
        /// unlike Unity, where an EventSystem must exist and onClick fires only after the pointer
        /// is released over the button.
        /// </summary>
        static void DeliverClick(Vector2 point)
        {
            Graphic top = null;
            (int, int) best = (int.MinValue, int.MinValue);
            int index = 0;
            foreach (var go in objects.Where(g => g.IsLive && g.transform.parent is null).ToList())
                foreach (var g in Hierarchy(go))
                {
                    index++;
                    if (!g.activeInHierarchy) continue;
                    var graphic = g.GetComponent<Graphic>();
                    if (graphic == null || !graphic.enabled || !graphic.raycastTarget) continue;
                    var canvas = g.GetComponentInParentCanvas();
                    if (canvas == null || canvas.GetComponent<GraphicRaycaster>() == null) continue;
                    if (!((RectTransform)g.transform).ScreenRect().Contains(point)) continue;
                    var key = (canvas.sortingOrder, index);
                    if (key.CompareTo(best) > 0) { best = key; top = graphic; }
                }
            for (var t = top?.transform; t is not null; t = t.parent)
            {
                var button = t.GetComponent<Button>();
                if (button != null && button.isActiveAndEnabled && button.interactable) { Press(button); return; }
            }
        }

        /// <summary>Clicks the active Button on the GameObject of that name; false if there is none.</summary>
        public static bool ClickButton(string name)
        {
            var button = SceneObjects.Where(g => g.name == name && g.activeInHierarchy)
                .Select(g => g.GetComponent<Button>()).FirstOrDefault(b => b != null && b.isActiveAndEnabled);
            if (button == null) return false;
            Press(button);
            return true;
        }

        static void Press(Button button)
        {
            try { button.onClick.Invoke(); }
            catch (Exception ex) { Debug.LogException(ex); }
        }

        internal static void Record(string line, bool error)
        {
            Log.Add(line);
            if (error) Errors.Add(line);
            if (Echo) Console.WriteLine(line);
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal object wait;
        internal int frame;
        internal float resumeAt;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }
}
