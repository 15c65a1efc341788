// Stand-in for UnityEngine.ScriptableObject: data objects made by CreateInstance (Awake/OnEnable are called).
using System;

namespace UnityEngine
{
    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            so.Created();
            return so;
        }
        public static ScriptableObject CreateInstance(string className)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var t in SafeTypes(asm))
                    if (t.Name == className && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
            return null;
        }
        static Type[] SafeTypes(System.Reflection.Assembly asm) { try { return asm.GetTypes(); } catch { return new Type[0]; } }

        internal void Created()
        {
            Host.Invoke(this, "Awake", null, false);
            Host.Invoke(this, "OnEnable", null, false);
        }

        public void SetDirty() { }
    }
}
