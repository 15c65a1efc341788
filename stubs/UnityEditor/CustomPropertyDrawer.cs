// Stand-in for the editor's attribute that names the field type or attribute a drawer draws.
using System;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CustomPropertyDrawer : Attribute
    {
        public readonly Type type;

        public CustomPropertyDrawer(Type type)
        {
            this.type = type;
        }
    }
}
