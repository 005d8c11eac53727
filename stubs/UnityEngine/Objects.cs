// Stand-in for Unity (no rendering, physics or audio output): objects, game objects, components, transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string _name = "";

        public virtual string name { get => _name; set => _name = value ?? ""; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object o) => o is Object other ? this == other : o is null && destroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => $"{name} ({GetType().Name})";

        public static void Destroy(Object obj) => UnityHost.QueueDestroy(obj);
        /// <summary>
        /// The delay t is ignored here and the object is queued for destruction just as with no
        /// delay, while Unity waits t seconds before destroying it.
        /// </summary>
        public static void Destroy(Object obj, float t) => UnityHost.QueueDestroy(obj);

        public static T Instantiate<T>(T original) where T : Object => Cloner.Instantiate(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            Cloner.Instantiate(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Cloner.Instantiate(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Cloner.Instantiate(original, parent, true, position, rotation);

        /// <summary>
        /// Only live components are searched here, so asking for GameObject finds nothing, while
        /// Unity returns the active game objects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            UnityHost.LiveComponents().Where(c => c.gameObject.activeInHierarchy).OfType<T>().ToArray();
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool isPrefab;
        [NonSerialized] internal int order;
        bool _activeSelf = true;
        int _layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            // Every game object here is given a RectTransform, while Unity gives a plain Transform
            // to game objects that are not UI.
            var t = new RectTransform();
            t.gameObject = this;
            components.Add(t);
            UnityHost.Register(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        internal bool IsLive => !destroyed && !PrefabInHierarchy;
        internal bool PrefabInHierarchy => isPrefab || (transform.parent is not null && transform.parent.gameObject.PrefabInHierarchy);

        public int layer
        {
            get => _layer;
            set
            {
                if (value < 0 || value > 31) { Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]"); return; }
                _layer = value;
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var need in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (need != null && GetComponent(need) == null) AddComponent(need);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            UnityHost.ComponentAdded(c);
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform.children.ToArray())
                Collect(child.gameObject, includeInactive, list);
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            if (value)
            {
                _activeSelf = true;
                if (activeInHierarchy) UnityHost.Activated(this);
            }
            else
            {
                bool was = activeInHierarchy;
                var affected = was ? UnityHost.Hierarchy(this).Where(g => g.activeInHierarchy).ToList() : null;
                _activeSelf = false;
                if (was) UnityHost.Deactivated(affected);
            }
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject _gameObject;
        public GameObject gameObject { get => _gameObject; internal set => _gameObject = value; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject != null ? gameObject.name : base.name; set { if (gameObject != null) gameObject.name = value; else base.name = value; } }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb) UnityHost.EnabledChanged(mb);
            }
        }
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started, onEnableCalled;

        public Coroutine StartCoroutine(IEnumerator routine) => UnityHost.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) UnityHost.StopCoroutine(routine); }
        public void StopAllCoroutines() => UnityHost.StopAllCoroutines(this);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            return so;
        }
    }

    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 _localPosition = Vector3.zero;
        internal Quaternion _localRotation = Quaternion.identity;
        internal Vector3 _localScale = Vector3.one;

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }
        public Vector3 lossyScale => _parent is null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public Vector3 position
        {
            get => _parent is null ? _localPosition : _parent.TransformPoint(_localPosition);
            set => _localPosition = _parent is null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent is null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(rotation) * (p - position);
            var s = lossyScale;
            return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int i) => children[i];

        public void SetParent(Transform newParent) => SetParent(newParent, true);
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (_parent == newParent && !(newParent is null)) return;
            Vector3 pos = position; Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            _parent?.children.Remove(this);
            _parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
            bool nowActive = gameObject.activeInHierarchy;
            // Only a change to active is reported here; moving an object under an inactive parent
            // sends no deactivation, while Unity disables the moved objects and calls their
            // OnDisable.
            if (!wasActive && nowActive) UnityHost.Activated(gameObject);
        }

        public void Rotate(float x, float y, float z) => Rotate(x, y, z, Space.Self);
        public void Rotate(float x, float y, float z, Space space)
        {
            var q = Quaternion.Euler(x, y, z);
            if (space == Space.Self) _localRotation = _localRotation * q;
            else rotation = q * rotation;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// The fields anchoredPosition and sizeDelta are plain fields here and do not affect
        /// position, localPosition or the other Transform values, while in Unity they stay in sync
        /// with the transform.
        /// </summary>
        public Vector2 anchoredPosition = Vector2.zero;
        public Vector2 sizeDelta = new Vector2(100, 100);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var max = offsetMax; sizeDelta = max - value; anchoredPosition = value + Vector2.Scale(sizeDelta, pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var min = offsetMin; sizeDelta = value - min; anchoredPosition = min + Vector2.Scale(sizeDelta, pivot); }
        }

        // The rectangle in screen pixels: a root overlay canvas covers the screen, children follow anchors.
        internal Rect ScreenRect()
        {
            var canvas = gameObject.GetComponent<Canvas>();
            var parentRt = _parent as RectTransform;
            if (canvas != null && (parentRt is null || parentRt.gameObject.GetComponentInParentCanvas() == null))
                return new Rect(0, 0, Screen.width, Screen.height);
            Rect p = parentRt is null ? new Rect(0, 0, Screen.width, Screen.height) : parentRt.ScreenRect();
            float ax0 = p.x + anchorMin.x * p.width, ax1 = p.x + anchorMax.x * p.width;
            float ay0 = p.y + anchorMin.y * p.height, ay1 = p.y + anchorMax.y * p.height;
            float w = ax1 - ax0 + sizeDelta.x, h = ay1 - ay0 + sizeDelta.y;
            float px = ax0 + (ax1 - ax0) * pivot.x + anchoredPosition.x;
            float py = ay0 + (ay1 - ay0) * pivot.y + anchoredPosition.y;
            return new Rect(px - pivot.x * w, py - pivot.y * h, w, h);
        }
    }

    internal static class HierarchyExtensions
    {
        internal static Canvas GetComponentInParentCanvas(this GameObject go)
        {
            for (var t = go.transform; t is not null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<Canvas>();
                if (c != null) return c;
            }
            return null;
        }
    }

    // Inspector and menu attributes: markers only.
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public class MinAttribute : Attribute { public MinAttribute(float min) { } }
    [AttributeUsage(AttributeTargets.Method)] public class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type a, Type b) { m_Type0 = a; m_Type1 = b; }
        public RequireComponent(Type a, Type b, Type c) { m_Type0 = a; m_Type1 = b; m_Type2 = c; }
    }
}

namespace UnityEngine
{
    /// <summary>Rect geometry of screen-space overlay UI (the camera argument is not needed there).</summary>
    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            rect != null && rect.ScreenRect().Contains(screenPoint);

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            var r = rect.ScreenRect();
            localPoint = screenPoint - new Vector2(r.x + rect.pivot.x * r.width, r.y + rect.pivot.y * r.height);
            return true;
        }
    }
}
