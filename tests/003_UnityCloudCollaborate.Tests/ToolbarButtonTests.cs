using Unity.Cloud.Collaborate;
using UnityEditor;
using UnityEditor.Connect;
using UnityEngine;
using Xunit;

public class ToolbarButtonTests
{
    [Fact]
    public void ButtonDrawsItsDropdownCentredAndAClickOnItOpensTheCollaborationWindow()
    {
        var button = new BELBENEXToolbarButton();
        var container = new Rect(0, 0, 400, 40);
        GUI.color = Color.red;

        Event.current = new Event { type = EventType.MouseDown, mousePosition = new Vector2(10, 15) };
        button.OnGUI(container);

        Assert.Equal(Color.white, GUI.color);
        Assert.Contains("Collaborate", GUI.Log);
        Assert.IsNotType<UnityCollabWindow>(EditorWindow.focusedWindow);

        Event.current = new Event { type = EventType.MouseDown, mousePosition = new Vector2(200, 15) };
        button.OnGUI(container);

        Assert.IsType<UnityCollabWindow>(EditorWindow.focusedWindow);
    }
}
