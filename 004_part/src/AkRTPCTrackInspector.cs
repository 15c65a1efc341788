/*
 * Registers an empty, obsolete inspector for AkRTPCTrack; using it gives a warning, not an error.
 */
using System;
using UnityEditor;

[Obsolete("This functionality is deprecated as of Wwise v2019.2.0 and will be removed in a future release.", false)]
[CustomEditor(typeof(AkRTPCTrack))]
public class AkRTPCTrackInspector : Editor
{
	public void OnEnable() { }

	public override void OnInspectorGUI() { }
}
