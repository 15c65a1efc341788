/*
 * Editor window opened from Window > Wwise Picker. Its static m_treeView starts null and is shared
 * by every instance, and static Refresh takes ignoreIfWaapi, which defaults to false.
 */
using UnityEditor;
using UnityEngine;

public class AkWwisePicker : EditorWindow
{
    [MenuItem("Window/Wwise Picker", false, (int)AkWwiseWindowOrder.WwisePicker)]
    public static void InitPickerWindow()
    {
    }

    public static AkWwiseTreeView m_treeView = null;
    
    public void OnEnable()
    {
    }

    public void OnDisable()
    {
    }

    public static void Refresh(bool ignoreIfWaapi = false)
    {
    }

    public void RequestRepaint()
    {
	}

    public void OnGUI()
    {
    }
}
