// Stand-in for Unity (no rendering, physics or audio output): Object.Instantiate.
// Clones the whole hierarchy, copies the serialized fields (as Unity's serializer sees them) and points
// references inside the clone at the cloned objects; references outside it are kept.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly Engine = typeof(Object).Assembly;
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static T Instantiate<T>(T original, Transform parent, bool world, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            var srcRoot = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject root;
            UnityHost.Suspend();
            try
            {
                root = CloneTree(srcRoot, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component c && !(c is Transform))
                        CopyFields(c, (Object)pair.Value, map);
                root.name = srcRoot.name + "(Clone)";
                if (parent is not null) root.transform.SetParent(parent, false);
                if (world) { root.transform.position = position.Value; root.transform.rotation = rotation.Value; }
                else if (parent is null) { root.transform.position = srcRoot.transform.position; root.transform.rotation = srcRoot.transform.rotation; }
            }
            finally { UnityHost.Resume(); }
            UnityHost.AwakeTree(root);
            return original is GameObject ? (T)(Object)root : (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { tag = src.tag };
            go.layer = src.layer;
            if (!src.activeSelf) go.SetActive(false);
            map[src] = go;
            var st = src.transform; var dt = go.transform;
            map[st] = dt;
            dt._localPosition = st._localPosition; dt._localRotation = st._localRotation; dt._localScale = st._localScale;
            if (st is RectTransform sr && dt is RectTransform dr)
            {
                dr.anchorMin = sr.anchorMin; dr.anchorMax = sr.anchorMax; dr.pivot = sr.pivot;
                dr.anchoredPosition = sr.anchoredPosition; dr.sizeDelta = sr.sizeDelta;
            }
            foreach (var c in src.components.Skip(1).Where(c => !c.destroyed).ToList())
            {
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.gameObject = go;
                go.components.Add(clone);
                UnityHost.ComponentAdded(clone);
                map[c] = clone;
            }
            foreach (var child in st.children.ToList())
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform._parent = dt;
                dt.children.Add(cc.transform);
            }
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                    if (IsSerialized(f))
                        f.SetValue(dst, Copy(f.GetValue(src), map, depth + 1));
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsNotSerialized || f.IsLiteral || f.IsStatic) return false;
            if (f.DeclaringType.Assembly == Engine) return true;
            if (f.IsInitOnly) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            return IsSerializable(f.FieldType);
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            if (t.Assembly == Engine) return t.IsValueType || t.IsSerializable;
            return t.IsSerializable && !t.IsAbstract;
        }

        static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return value;
            }
            var t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > 10) return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (value is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var item in list) copy.Add(Copy(item, map, depth + 1));
                return copy;
            }
            if (t.IsValueType)
            {
                if (t.Assembly == Engine) return value;
                object boxed = System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(value);
                CopyFields(value, boxed, map, depth);
                return boxed;
            }
            var instance = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(value, instance, map, depth);
            return instance;
        }
    }
}
