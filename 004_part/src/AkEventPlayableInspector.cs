/*
 * Registers an obsolete, empty inspector for AkEventPlayable, so its Inspector draws no fields.
 */
using System;
using UnityEditor;

[Obsolete("This functionality is deprecated as of Wwise v2019.2.0 and will be removed in a future release.", false)]
[CustomEditor(typeof(AkEventPlayable))]
public class AkEventPlayableInspector : Editor
{
	public void OnEnable() { }

	public override void OnInspectorGUI() { }

	/// <summary>
	/// Unity calls this on editor load; the empty body does nothing.
	/// </summary>
	[InitializeOnLoadMethod]
	public static void SetupSoundbankSetting() { }
}
