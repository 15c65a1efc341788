/*
 * Registers an obsolete inspector for AkRTPCPlayable whose empty override replaces Unity's default
 * fields.
 */
using System;
using UnityEditor;

[Obsolete("This functionality is deprecated as of Wwise v2019.2.0 and will be removed in a future release.", false)]
[CustomEditor(typeof(AkRTPCPlayable))]
public class AkRTPCPlayableInspector : Editor
{
	public void OnEnable() { }

	public override void OnInspectorGUI() { }
}
