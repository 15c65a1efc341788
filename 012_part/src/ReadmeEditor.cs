/*
 * Replaces the Inspector for Readme assets with a popup bound to the asset's ImportClicked flag,
 * followed by section headings and bold help labels. Each redraw reads the flag to choose which
 * popup entry is shown.
 */
using UnityEditor;
using UnityEngine;

[InitializeOnLoad]
[CustomEditor(typeof(Readme))]
public class ReadmeEditor : Editor
{
  /// <summary>
  /// The empty override suppresses the default Inspector header.
  /// </summary>
  protected override void OnHeaderGUI()
  {
  }

  public override void OnInspectorGUI()
  {
    var readme = target as Readme;
    // Stop drawing when the inspected object isn't a Readme.
    if (readme == null)
      return;

    GUI.changed = true;
    var wordWrapMiddleLabel = new GUIStyle(EditorStyles.label)
    {
      wordWrap = true
    };
    int clicked = EditorGUILayout.Popup(
        readme.ImportClicked ? 1 : 0,
        new string[] { "READ ME - Please Import 'Serialization', 'Examples', 'Documentation(Japanese)'", "READ ME - Already Imported 'Examples' and 'Documentation(Japanese)'" ,},
        wordWrapMiddleLabel,
        GUILayout.MinHeight(25));
    // Only index 1 writes the flag. Picking index 0 leaves ImportClicked true, so once it is set
    // the popup keeps showing the second entry.
    if (clicked == 1)
    {
      readme.ImportClicked = true;
    }

    EditorGUILayout.Space();

    // A shared 20pt bold heading style for the four section titles below.
    GUIStyle H1Style = new GUIStyle(EditorStyles.label)
    {
      fontSize = 20, fontStyle = FontStyle.Bold
    };
    GUILayout.Label("どんなもの？", H1Style);
    GUILayout.Label("DMX信号をUnity上から送受信出来ます。", EditorStyles.boldLabel);
    GUILayout.Label("無料アセットなのでご自由にお使いください。", EditorStyles.boldLabel);
    GUILayout.Label("Example内には実装例があります。参考にしてください。", EditorStyles.boldLabel);

    EditorGUILayout.Space();
    GUILayout.Label("ドキュメント", H1Style);

    GUILayout.Label("基本的にソースコードのコメントを参照してください。", EditorStyles.boldLabel);
    GUILayout.Label("Documentationフォルダ内にPDFが格納されたフォルダがあります。", EditorStyles.boldLabel);

    EditorGUILayout.Space();
    GUILayout.Label("使い方", H1Style);
    GUILayout.Label("１.DMXクラスを継承したコンポーネントを作成", EditorStyles.boldLabel);
    GUILayout.Label("２.オブジェクトにアタッチしてください。", EditorStyles.boldLabel);

    EditorGUILayout.Space();
    GUILayout.Label("Example", H1Style);
    GUILayout.Label("DMXInputLightController：受信した信号を出力", EditorStyles.boldLabel);
    GUILayout.Label("DMXOutputLightController：オブジェクトの色からDMX信号を送信。160チャンネル出力。", EditorStyles.boldLabel);
  }
}
