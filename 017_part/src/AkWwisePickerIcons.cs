/*
 * Supplies picker icons keyed by WwiseObjectType, with kIconWidth fixing the icon width at 18;
 * GetTexture and GetIcon both return null.
 */
using UnityEditor;
using UnityEditor.IMGUI.Controls;
using UnityEngine;
using UnityEditor.Callbacks;
using AK.Wwise;


public class AkWwisePickerIcons
{
    public const float kIconWidth = 18f;

    protected Texture2D GetTexture(string texturePath)
    {
        return null;
    }

    public void LoadIcons()
    {
    }

    public Texture2D GetIcon(WwiseObjectType type)
    {
        return null;
    }
}
