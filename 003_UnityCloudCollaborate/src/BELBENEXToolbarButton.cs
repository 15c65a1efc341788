using UnityEditor;
using UnityEditor.Connect;
using UnityEngine;

namespace Unity.Cloud.Collaborate
{
    internal class BELBENEXToolbarButton : SubToolbar {

        /// <summary>
        ///     Draw the Toolbar
        /// </summary>
        /// <param name="rect">Container</param>
        public override void OnGUI(Rect rect)
        {
            // Calculate dimensions for drawing the button
            var calc = new Layout();
            // Reset tint so a colour left by earlier toolbar drawing does not carry into the
            // button.
            GUI.color = Color.white;
            // Measures with two trailing spaces so the width leaves room after the label for the
            // dropdown arrow.
            calc.TextSize = Styles.DropDown.CalcSize(new GUIContent("Collaborate  "));

            // Width is icon slot (16) plus measured text plus dropdown arrow slot (12); e.g. text
            // 80 wide gives 108.
            calc.TotalWidth = Layout.ICON_SIZE + calc.TextSize.x + Layout.DROPDOWN_ICON_SIZE;
            calc.DropDownIconX = Layout.ICON_SIZE / 2 + Layout.DROPDOWN_ICON_SIZE;
            calc.IconX = 0;
            calc.TextX = Layout.ICON_SIZE / 2;

            // Draw the button at the center of the container
            rect = new Rect(rect.x + rect.width / 2 - calc.TotalWidth / 2, rect.y + 5, calc.TotalWidth, 24);
            // Draw the dropdown menu
            if (EditorGUI.DropdownButton(rect, new GUIContent("Collaborate"), FocusType.Passive,
                Styles.Button))
            {
                // Display the collaboration window
                UnityCollabWindow.ShowCollab();
            }
        }

        /// <summary>
        /// Holds per-frame offsets for drawing the button; rebuilt on every OnGUI call.
        /// </summary>
        private struct Layout
        {
            internal const int DROPDOWN_ICON_SIZE = 12;
            internal const int ICON_SIZE = 16;

            internal float IconX;
            internal Vector2 TextSize;
            internal float TextX;
            internal float DropDownIconX;
            internal float TotalWidth;
        }
    }
}
