// Stand-in for UnityEngine.GameObject: components, active flags (with the OnEnable/OnDisable they cause), tag,
// layer, Find by name and tag, SendMessage, CreatePrimitive.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        Transform transformComponent;
        bool activeSelfFlag = true;
        internal bool dontDestroyOnLoad;
        internal bool registered;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transformComponent = new Transform();
            Attach(transformComponent);
            Register();
            foreach (var t in components) AddComponent(t);
        }

        GameObject(string name, bool noRegister)
        {
            this.name = name;
        }

        internal void Register()
        {
            foreach (var go in Tree())
            {
                if (go.registered) continue;
                go.registered = true;
                Host.Objects.Add(go);
            }
            // Awake/OnEnable for the components of a tree that came alive at once (Instantiate).
            foreach (var go in Tree().ToArray())
                foreach (var c in go.components.ToArray()) c.Arrive();
        }

        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (var child in transform.children.ToArray())
                foreach (var go in child.gameObject.Tree()) yield return go;
        }

        void Attach(Component c)
        {
            c.go = this;
            c.SetNameOnly(name);
            components.Add(c);
        }

        public Transform transform { get { return transformComponent; } }
        public GameObject gameObject { get { return this; } }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool isStatic { get; set; }
        /// <summary>
        /// Every object not flagged DontDestroyOnLoad reports the active scene in this stub, unlike
        /// Unity, which reports the scene the object belongs to, so the two differ when several
        /// scenes are loaded.
        /// </summary>
        public SceneManagement.Scene scene { get { return dontDestroyOnLoad ? SceneManagement.Scene.DontDestroyOnLoadScene : SceneManagement.SceneManager.GetActiveScene(); } }

        public override string name { get { return base.name; } set { base.name = value; if (components != null) foreach (var c in components) c.SetNameOnly(value); } }

        public bool activeSelf { get { return activeSelfFlag; } }
        public bool activeInHierarchy
        {
            get { return activeSelfFlag && (transformComponent == null || transformComponent.parent == null || transformComponent.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfFlag) return;
            var before = Tree().Select(g => new KeyValuePair<GameObject, bool>(g, g.activeInHierarchy)).ToArray();
            activeSelfFlag = value;
            foreach (var pair in before)
            {
                if (pair.Key.activeInHierarchy == pair.Value || pair.Key.destroyed) continue;
                foreach (var c in pair.Key.components.ToArray())
                {
                    if (pair.Value) c.Deactivated(); else c.Arrive();
                }
            }
        }

        public bool CompareTag(string tag) { return this.tag == tag; }

        // Components
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            if (componentType == typeof(Transform) || componentType == typeof(RectTransform) && transformComponent is RectTransform)
                return transformComponent;
            Component c;
            if (componentType == typeof(RectTransform))
            {
                var rt = new RectTransform();
                rt.TakeOver(transformComponent);
                components[components.IndexOf(transformComponent)] = rt;
                rt.go = this;
                rt.SetNameOnly(name);
                transformComponent = rt;
                return rt;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(componentType) || componentType.IsAbstract)
                throw new ArgumentException("AddComponent asking for invalid type " + componentType.Name);
            c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            if (registered) c.Arrive();
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
        public Component GetComponent(string type) { return components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type); }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive) { return GetComponentsInChildren(type, includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();
        }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents(type)).ToArray();
        }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive) { return GetComponentsInParent<T>(includeInactive).FirstOrDefault(); }
        public Component GetComponentInParent(Type type) { return GetComponentsInParent<Component>(false).FirstOrDefault(type.IsInstanceOfType); }
        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var list = new List<T>();
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        // Messages
        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver, false); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver, true); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options, false); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { SendMessage(methodName, value, options, true); }
        void SendMessage(string methodName, object value, SendMessageOptions options, bool hasArg)
        {
            bool received = false;
            foreach (var c in components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb == null || mb.destroyed) continue;
                if (Host.Invoke(mb, methodName, value, hasArg || value != null)) received = true;
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is ignored and every level gets DontRequireReceiver, so no "has
            // no receiver" error is logged; Unity logs one under RequireReceiver when no component
            // takes the message.
            for (var t = transform; t != null; t = t.parent) t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // As in SendMessageUpwards, options is ignored, so a broadcast with no receiver logs
            // nothing here, unlike Unity with RequireReceiver.
            foreach (var g in Tree().ToArray()) if (g.activeInHierarchy) g.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
        }

        // Finding
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.Trim('/').Split('/');
                foreach (var root in Host.Objects.Where(g => !g.destroyed && g.activeInHierarchy && g.transform.parent == null && g.name == parts[0]))
                {
                    var t = root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (parts.Length == 1) return root;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Host.Objects.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.name == name);
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        /// <summary>
        /// A tag that was never defined just finds nothing and gives null in this stub, unlike
        /// Unity, which throws a UnityException.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) { return Host.Objects.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.tag == tag); }
        public static GameObject[] FindGameObjectsWithTag(string tag) { return Host.Objects.Where(g => !g.destroyed && g.activeInHierarchy && g.tag == tag).ToArray(); }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // Only the components are added: no mesh is assigned to the MeshFilter and no material
            // to the MeshRenderer, unlike Unity's primitives.
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Quad: case PrimitiveType.Plane: go.AddComponent<MeshCollider>(); break;
                default: go.AddComponent<BoxCollider>(); break;
            }
            return go;
        }

        // Clone of this tree (Instantiate): new objects, components of the same types, not yet registered.
        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            // Each copied component is built with Activator.CreateInstance, so its fields keep
            // their defaults; only the transform's local position, rotation and scale and the
            // enabled flags are carried over, unlike Unity's Instantiate, which copies serialized
            // field values.
            var copy = new GameObject(name, true);
            copy.tag = tag;
            copy.layer = layer;
            copy.activeSelfFlag = activeSelfFlag;
            map[this] = copy;
            foreach (var c in components)
            {
                if (c.destroyed) continue;
                Component cc;
                if (c is Transform)
                {
                    var t = (Transform)c;
                    var nt = c is RectTransform ? new RectTransform() : new Transform();
                    nt.localPosition = t.localPosition;
                    nt.localRotation = t.localRotation;
                    nt.localScale = t.localScale;
                    copy.transformComponent = nt;
                    cc = nt;
                }
                else cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(cc);
                var b = c as Behaviour;
                if (b != null) ((Behaviour)cc).enabledFlag = b.enabledFlag;
                map[c] = cc;
            }
            foreach (var child in transform.children)
            {
                var cc = child.gameObject.CloneTree(map);
                cc.transform.parentTransform = copy.transform;
                copy.transform.children.Add(cc.transform);
            }
            return copy;
        }

        internal void DestroyTree()
        {
            if (destroyed) return;
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyTree();
            bool wasActive = activeInHierarchy;
            foreach (var c in components.ToArray())
            {
                if (wasActive) c.Deactivated();
                c.Destroyed();
            }
            if (transform.parent != null) transform.parent.children.Remove(transform);
            destroyed = true;
            Host.Objects.Remove(this);
        }
    }
}
