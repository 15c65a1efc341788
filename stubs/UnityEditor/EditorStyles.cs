// Stand-in for the editor's shared text styles.
using UnityEngine;

namespace UnityEditor
{
    public static class EditorStyles
    {
        public static readonly GUIStyle label = new GUIStyle();
        public static readonly GUIStyle boldLabel = new GUIStyle { fontStyle = FontStyle.Bold };
    }
}
