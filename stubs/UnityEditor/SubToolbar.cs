// Stand-in for the editor toolbar's base of a section that draws itself in the rectangle it is given.
using UnityEngine;

namespace UnityEditor
{
    public abstract class SubToolbar
    {
        public abstract void OnGUI(Rect rect);
    }
}
