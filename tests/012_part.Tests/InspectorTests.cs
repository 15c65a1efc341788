using UnityEditor;
using UnityEngine;
using Xunit;

public class InspectorTests
{
    class Spawner : ScriptableObject
    {
        [TagSelector] public string targetTag = "Player";
        [TagSelector] public int count = 3;
    }

    [Fact]
    public void ReadmeEditorDrawsTheReadmeWithItsImportStateAndNoHeader()
    {
        var editor = new ReadmeEditor { target = new Readme { ImportClicked = true } };
        GUI.Log.Clear();
        GUI.changed = false;

        editor.DrawHeader();
        editor.OnInspectorGUI();

        Assert.True(GUI.changed);
        Assert.Equal("READ ME - Already Imported 'Examples' and 'Documentation(Japanese)'", GUI.Log[0]);
        Assert.Contains("どんなもの？", GUI.Log);
        Assert.Contains("DMX信号をUnity上から送受信出来ます。", GUI.Log);

        GUI.Log.Clear();
        new ReadmeEditor { target = new Spawner() }.OnInspectorGUI();
        Assert.Empty(GUI.Log);
    }

    [Fact]
    public void PickingAlreadyImportedInTheReadmePopupSetsImportClicked()
    {
        var readme = new Readme();
        var editor = new ReadmeEditor { target = readme };
        editor.OnInspectorGUI();
        Assert.False(readme.ImportClicked);

        EditorGUILayout.SetPopupChoice("READ ME - Already Imported 'Examples' and 'Documentation(Japanese)'");
        editor.OnInspectorGUI();

        Assert.True(readme.ImportClicked);
    }

    [Fact]
    public void TagSelectorDrawsStringFieldsAsTagFieldsAndOthersAsDefaultFields()
    {
        var spawner = new Spawner();
        var drawer = new TagSelectorPropertyDrawer();
        GUI.Log.Clear();

        drawer.OnGUI(new Rect(0, 0, 200, 18), new SerializedProperty(spawner, "targetTag"), new GUIContent("Target Tag"));
        drawer.OnGUI(new Rect(0, 20, 200, 18), new SerializedProperty(spawner, "count"), new GUIContent("Count"));

        Assert.Equal(new[] { "TagField Target Tag: Player", "PropertyField Count: 3" }, GUI.Log);
    }
}
