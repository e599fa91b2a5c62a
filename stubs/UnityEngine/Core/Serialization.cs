// Unity's serialization rules as the stand-in needs them: which fields a scene or prefab holds,
// empty arrays and lists on new components, and Instantiate's copy with references remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serialization
    {
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Fields(Type type)
        {
            if (s_Fields.TryGetValue(type, out FieldInfo[] fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly && IsSerializable(f.FieldType))
                        list.Add(f);
            return s_Fields[type] = list.ToArray();
        }

        /// <summary>What Instantiate copies: serialized fields of scripts, and the whole state of built-in components.</summary>
        internal static IEnumerable<FieldInfo> CloneFields(Type type)
        {
            IEnumerable<FieldInfo> own = Enumerable.Empty<FieldInfo>();
            for (Type t = type; t != typeof(Behaviour) && t != typeof(Component) && t.Assembly == typeof(Object).Assembly; t = t.BaseType)
                own = own.Concat(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !f.IsInitOnly));
            return own.Concat(Fields(type));
        }

        internal static bool IsSerializable(Type t)
        {
            // Collections of collections such as int[][] or List<List<int>> pass this check
            // through the recursive calls, while Unity does not serialize a collection whose
            // elements are themselves arrays or lists.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            if (t.IsValueType) return t.Assembly == typeof(Object).Assembly || t.IsSerializable;
            return t.IsSerializable || t.Assembly == typeof(Object).Assembly && !t.IsGenericType && t.Namespace == "UnityEngine.Events";
        }

        static bool IsPlainClass(Type t)
        {
            return !t.IsValueType && !t.IsArray && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));
        }

        /// <summary>Serialized arrays, lists and [Serializable] class fields start empty, not null, as a scene leaves them.</summary>
        internal static void FillEmpty(object obj, int depth = 0)
        {
            if (depth > 6) return;
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                if (f.GetValue(obj) != null) { if (IsPlainClass(f.FieldType) && depth > 0) { } continue; }
                Type t = f.FieldType;
                if (t.IsArray) f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(obj, Activator.CreateInstance(t));
                else if (IsPlainClass(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null && t != obj.GetType())
                {
                    object v = Activator.CreateInstance(t, true);
                    FillEmpty(v, depth + 1);
                    f.SetValue(obj, v);
                }
            }
        }

        /// <summary>Copies a serialized value; Unity objects are mapped through map when they point inside the copied tree.</summary>
        internal static object Copy(object value, Type type, Dictionary<Object, Object> map, int depth = 0)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            if (value is string || type.IsPrimitive || type.IsEnum) return value;
            if (value is IDictionary) return Activator.CreateInstance(value.GetType(), value);
            if (value is Array arr)
            {
                Array copy = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(Copy(arr.GetValue(i), arr.GetType().GetElementType(), map, depth + 1), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                Type et = value.GetType().GetGenericArguments()[0];
                foreach (object e in list) copy.Add(Copy(e, et, map, depth + 1));
                return copy;
            }
            if (depth > 8 || value is Delegate) return value;
            // a [Serializable] class without a parameterless constructor is copied without running one, as Unity does
            object c = value.GetType().IsValueType ? value : value.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(value.GetType(), true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(value.GetType());
            foreach (FieldInfo f in DataFields(value.GetType())) f.SetValue(c, Copy(f.GetValue(value), f.FieldType, map, depth + 1));
            return c;
        }

        /// <summary>The fields a copy takes: serialized ones of game classes, all of the engine's own data classes.</summary>
        internal static IEnumerable<FieldInfo> DataFields(Type type)
        {
            if (type.Assembly != typeof(Object).Assembly) return Fields(type);
            IEnumerable<FieldInfo> all = Enumerable.Empty<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                all = all.Concat(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !f.IsInitOnly));
            return all;
        }
    }

    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                if (original is ScriptableObject so)
                {
                    var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                    foreach (FieldInfo f in Serialization.Fields(so.GetType())) f.SetValue(copy, Serialization.Copy(f.GetValue(so), f.FieldType, new Dictionary<Object, Object>()));
                    copy.name = so.name + "(Clone)";
                    return copy;
                }
                if (original.GetType().Assembly == typeof(Object).Assembly)
                {
                    var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                    foreach (FieldInfo f in Serialization.DataFields(original.GetType())) f.SetValue(copy, Serialization.Copy(f.GetValue(original), f.FieldType, new Dictionary<Object, Object>()));
                    copy.name = original.name + "(Clone)";
                    return copy;
                }
                return original;
            }

            var map = new Dictionary<Object, Object>();
            var created = new List<GameObject>();
            GameObject clone;
            Engine.s_DeferAwake++;
            bool asset = Engine.s_BuildingAsset;
            Engine.s_BuildingAsset = false;
            try
            {
                clone = CloneTree(source, map, created);
                foreach (var pair in map.ToArray())
                {
                    if (!(pair.Key is Component from) || from is Transform) continue;
                    foreach (FieldInfo f in Serialization.CloneFields(from.GetType()))
                        f.SetValue(pair.Value, Serialization.Copy(f.GetValue(from), f.FieldType, map));
                }
                clone.name = source.name + "(Clone)";
                Transform t = clone.transform;
                if (position.HasValue)
                {
                    t.SetParent(parent, false);
                    t.position = position.Value;
                    t.rotation = rotation.Value;
                }
                else
                {
                    t.SetParent(parent, false);
                    if (worldPositionStays && parent != null)
                    {
                        t.position = source.transform.position;
                        t.rotation = source.transform.rotation;
                    }
                }
            }
            finally { Engine.s_DeferAwake--; Engine.s_BuildingAsset = asset; }
            if (Engine.s_DeferAwake == 0) Engine.AwakeAll(created);
            return original is Component oc ? (Object)map[oc] : clone;
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<GameObject> created)
        {
            var go = new GameObject(source.name);
            created.Add(go);
            map[source] = go;
            go.layer = source.layer;
            go.tag = source.tag;
            if (!source.activeSelf) go.SetActive(false);
            Transform st = source.transform;
            if (st.GetType() != typeof(Transform))
            {
                Component rt = go.AddComponent(st.GetType());
                for (Type t = st.GetType(); t != typeof(Transform); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly) f.SetValue(rt, f.GetValue(st));
            }
            go.transform.localPosition = st.localPosition;
            go.transform.localRotation = st.localRotation;
            go.transform.localScale = st.localScale;
            map[st] = go.transform;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component copy = go.GetComponent(c.GetType()) is Component existing && !map.ContainsValue(existing) ? existing : go.AddComponent(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                map[c] = copy;
            }
            foreach (Transform child in st.m_Children.ToArray())
                CloneTree(child.gameObject, map, created).transform.SetParent(go.transform, false);
            return go;
        }
    }
}
