// Stand-in for the collaboration toolbar's styles of its button and dropdown label.
using UnityEngine;

namespace UnityEditor.Connect
{
    public static class Styles
    {
        public static readonly GUIStyle DropDown = new GUIStyle { fontSize = 12 };
        public static readonly GUIStyle Button = new GUIStyle { fontSize = 12 };
    }
}
