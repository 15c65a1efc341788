// Stand-in for the editor's callback attributes namespace, which 017's files import: the editor calls a static
// method marked with it after scripts are reloaded. Nothing in the parts uses it yet.
using System;

namespace UnityEditor.Callbacks
{
    [AttributeUsage(AttributeTargets.Method)]
    public class DidReloadScripts : Attribute
    {
    }
}
