// Stand-in for Unity's UnityEngine.Object: identity with "destroyed means null", Instantiate, Destroy, Find (Unity is not rebuilt here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }

        internal virtual void MarkDestroyed() => destroyed = true;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject || original is Component)
            {
                var source = original as GameObject ?? ((Component)(Object)original).gameObject;
                var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
                var clone = CloneTree(source, map);
                foreach (var pair in map)
                    if (pair.Key is Component c) Serialization.CopyFields(c, pair.Value, map, 0);
                clone.name = source.name + "(Clone)";
                foreach (var go in map.Values.OfType<GameObject>()) Engine.objects.Add(go);
                if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
                clone.RefreshTree();
                return (T)map[original];
            }
            var copy = original.CloneAsset();
            copy.name = original.name + "(Clone)";
            return (T)copy;
        }

        internal virtual Object CloneAsset()
        {
            var copy = (Object)MemberwiseClone();
            Serialization.CopyFields(this, copy, new Dictionary<Object, Object>(), 0);
            return copy;
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, source.transform.GetType()) { activeSelfValue = source.activeSelf };
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var c in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObjectValue = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
            {
                var t = CloneTree(child.gameObject, map).transform;
                t.parentValue = go.transform;
                go.transform.children.Add(t);
            }
            return go;
        }

        public static void Destroy(Object obj) => Engine.Destroy(obj, 0);
        public static void Destroy(Object obj, float t) => Engine.Destroy(obj, t);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // This stub marks the root of any given object's hierarchy to be kept, while Unity
            // applies DontDestroyOnLoad only to root GameObjects or their components and logs a
            // warning for others.
            if (go) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static Object FindObjectOfType(Type type) => FindAll(type).FirstOrDefault();
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        static IEnumerable<Object> FindAll(Type type)
        {
            foreach (var go in Engine.objects.ToArray())
            {
                if (!go || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.components)
                    if (type.IsInstanceOfType(c)) yield return c;
            }
        }
    }

    /// <summary>Unity's serialization rules (which fields are kept), shared by Instantiate and JsonUtility.</summary>
    internal static class Serialization
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var fields)) return fields;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    list.InsertRange(0, t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .Where(f => !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false)
                            && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType)));
                return fieldCache[type] = list.ToArray();
            }
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElement(t.GetGenericArguments()[0]);
            return IsElement(t);
        }

        static bool IsElement(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
            || !t.IsAbstract && !t.IsInterface && t.IsDefined(typeof(SerializableAttribute), false)
               && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t);

        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(source.GetType())) f.SetValue(target, CopyValue(f.GetValue(source), map, depth + 1));
        }

        /// <summary>A deep copy of a serialized value; references into the cloned hierarchy point to the clone's objects.</summary>
        internal static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case UnityEventBase e: return e.CloneWith(map);
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                    return array;
                case IList l:
                    var list = (IList)Activator.CreateInstance(l.GetType());
                    foreach (var item in l) list.Add(CopyValue(item, map, depth));
                    return list;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            if (depth > 10) return null;
            var copy = type.IsValueType ? value : New(type);
            CopyFields(value, copy, map, depth);
            return copy;
        }

        internal static object New(Type type) => type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);

        /// <summary>What Unity's serializer gives a fresh component: no null strings, lists, arrays, events or serializable objects, at any depth.</summary>
        internal static void FillNulls(object target, int depth, bool strings = true)
        {
            foreach (var f in Fields(target.GetType()))
            {
                var t = f.FieldType;
                if (typeof(Object).IsAssignableFrom(t) || t.IsValueType || !strings && t == typeof(string)) continue;
                object value = f.GetValue(target) ?? (t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : depth < 7 ? New(t) : null);
                foreach (var item in value is IList list ? list.Cast<object>() : new[] { value })
                    if (item != null && depth < 7 && item.GetType().IsClass && !(item is string) && !(item is Object) && !(item is IList)) FillNulls(item, depth + 1, strings);
                f.SetValue(target, value);
            }
        }
    }
}
