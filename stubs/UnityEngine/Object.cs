// Stand-in for UnityEngine.Object: names, destroyed objects compare equal to null, Instantiate (clone), Destroy,
// DontDestroyOnLoad, FindObjectOfType and its kin over the objects the host holds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }
    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public partial class Object
    {
        static int nextId;
        /// <summary>
        /// IDs here count up from 1 for every object, clones included, while in Unity objects made
        /// at runtime get negative IDs.
        /// </summary>
        readonly int instanceId = ++nextId;
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value ?? ""; } }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() { return instanceId; }
        public override int GetHashCode() { return instanceId; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        // Instantiate
        public static Object Instantiate(Object original) { return Clone(original, null, null, null, true); }
        public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, null, null, false); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Clone(original, parent, null, null, instantiateInWorldSpace); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, null, position, rotation, true); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Clone(original, parent, position, rotation, true); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, null, null, true); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, null, null, false); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Clone(original, parent, null, null, worldPositionStays); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, null, position, rotation, true); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Clone(original, parent, position, rotation, true); }

        static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldStays)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var comp = original as Component;
            var go = original as GameObject ?? (comp != null ? comp.gameObject : null);
            if (go == null)
            {
                var so = original as ScriptableObject;
                Object copy;
                if (so == null)
                {
                    copy = (Object)original.MemberwiseClone();
                    copy.instanceIdReset();
                }
                else
                {
                    copy = (Object)Activator.CreateInstance(original.GetType(), true);
                    for (var t = original.GetType(); t != typeof(ScriptableObject); t = t.BaseType) CopyDeclared(t, original, copy, new Dictionary<Object, Object>(), 0);
                }
                copy.name = original.name + "(Clone)";
                if (so != null) ((ScriptableObject)copy).Created();
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var clone = go.CloneTree(map);
            clone.name = go.name + "(Clone)";
            clone.transform.SetPositionAndRotation(go.transform.position, go.transform.rotation);
            foreach (var pair in map.ToArray()) if (pair.Key is Component) CopyFields((Component)pair.Key, (Component)pair.Value, map);
            if (parent != null) clone.transform.SetParent(parent, worldStays);
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            clone.Register();
            return comp != null ? map[comp] : clone;
        }

        void instanceIdReset()
        {
            typeof(Object).GetField("instanceId", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this, ++nextId);
            destroyed = false;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
                CopyDeclared(t, from, to, map, 0);
        }

        // The engine copies what it serializes. Its own objects keep their whole state; of a script's fields, only the
        // public and [SerializeField] ones (not static, readonly or [NonSerialized]) of a type it serializes: a number,
        // enum, string, engine type or Object, a [Serializable] class or struct, or an array or List of one of these.
        // Every other field (a Dictionary, a private field) keeps the new object's own initial value.
        static readonly Assembly Engine = typeof(Object).Assembly;

        static void CopyDeclared(Type t, object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (t.Assembly == Engine || Serialized(f)) f.SetValue(to, Copy(f.GetValue(from), map, depth));
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsNotSerialized) return false;
            if (f.IsDefined(typeof(SerializeReference), false)) return true;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            var t = f.FieldType;
            if (t.IsArray && t.GetArrayRank() == 1) t = t.GetElementType();
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) t = t.GetGenericArguments()[0];
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || t.Assembly == Engine && !typeof(Delegate).IsAssignableFrom(t) || Data(t) && !t.IsAbstract;
        }

        // A [Serializable] class or struct copied field by field: an event, a curve, a script's own (not the engine's
        // vectors and colours, which are copied whole, nor the runtime's collections).
        static bool Data(Type t)
        {
            return t.IsSerializable && !t.IsEnum && !typeof(Delegate).IsAssignableFrom(t) && !(t.IsValueType && t.Assembly == Engine)
                && t.Assembly != typeof(object).Assembly && !t.Assembly.GetName().Name.StartsWith("System");
        }

        // A reference to an Object in the copied hierarchy points at its copy, any other at the same Object. Arrays, Lists
        // and Data are new ones, ten levels deep at most as the engine's are.
        static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            var o = value as Object;
            if (!ReferenceEquals(o, null)) { Object m; return map.TryGetValue(o, out m) ? m : o; }
            var type = value == null ? null : value.GetType();
            var arr = value as Array;
            if (arr != null && arr.Rank == 1)
            {
                var copy = (Array)arr.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Copy(copy.GetValue(i), map, depth), i);
                return copy;
            }
            if (type != null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) list.Add(Copy(item, map, depth));
                return list;
            }
            if (type == null || !Data(type)) return value;
            if (depth == 10) return null;
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            var data = ctor != null ? ctor.Invoke(null) : System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
            for (var t = type; t != typeof(object) && t != typeof(ValueType); t = t.BaseType) CopyDeclared(t, value, data, map, depth + 1);
            return data;
        }

        // Destroy
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            // Called outside a frame step with no delay, the object is destroyed at once here,
            // while Unity always defers Destroy until after the current update loop.
            if (t <= 0f && !Host.InFrame) { DestroyNow(obj); return; }
            Host.PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + Mathf.Max(0f, t)));
        }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) DestroyNow(obj); }
        /// <summary>
        /// allowDestroyingAssets is ignored here; Unity refuses to destroy an asset unless it is
        /// true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyImmediate(obj); }

        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj)) return;
            var go = obj as GameObject;
            if (go != null) { go.DestroyTree(); return; }
            var c = obj as Component;
            if (c != null) { c.DestroyComponent(); return; }
            obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // For an object that has a parent, this stub marks its root, while Unity applies
            // DontDestroyOnLoad only to root objects and warns otherwise.
            if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        // Find
        static IEnumerable<Object> All(Type type, bool includeInactive)
        {
            foreach (var go in Host.Objects.ToArray())
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.components.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)All(typeof(T), false).FirstOrDefault(); }
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object { return (T)All(typeof(T), includeInactive).FirstOrDefault(); }
        public static Object FindObjectOfType(Type type) { return All(type, false).FirstOrDefault(); }
        public static Object FindObjectOfType(Type type, bool includeInactive) { return All(type, includeInactive).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return All(typeof(T), false).Cast<T>().ToArray(); }
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object { return All(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type) { return All(type, false).ToArray(); }
        public static T FindFirstObjectByType<T>() where T : Object { return FindObjectOfType<T>(); }
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object { return FindObjectOfType<T>(inactive == FindObjectsInactive.Include); }
        public static T FindAnyObjectByType<T>() where T : Object { return FindObjectOfType<T>(); }
        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive) where T : Object { return FindObjectOfType<T>(inactive == FindObjectsInactive.Include); }
        /// <summary>
        /// sortMode is ignored here and results keep the host's order even for InstanceID, whereas
        /// Unity sorts them by instance ID in that mode.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object { return FindObjectsOfType<T>(); }
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object { return FindObjectsOfType<T>(inactive == FindObjectsInactive.Include); }
    }
}
