// Stand-in for the editor's attribute: the editor runs the class's static constructor when it loads.
using System;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class)]
    public class InitializeOnLoadAttribute : Attribute
    {
    }
}
