// Stand-in for the editor's inspector base class: the host sets target and calls DrawHeader and OnInspectorGUI.
using UnityEngine;

namespace UnityEditor
{
    public class Editor : ScriptableObject
    {
        public Object target { get; set; }

        public void DrawHeader()
        {
            OnHeaderGUI();
        }

        protected virtual void OnHeaderGUI()
        {
            GUI.Log.Add(target == null ? "" : target.name);
        }

        public virtual void OnInspectorGUI()
        {
        }
    }
}
