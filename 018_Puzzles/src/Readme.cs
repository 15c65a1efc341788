/*
 * Asset holding a title, an icon and a list of sections, each with heading, text, link text and
 * URL, plus two flags.
 */
using System;
using UnityEngine;

public class Readme : ScriptableObject
{
    public Texture2D icon;
    public string title;
    public Section[] sections;
    public bool loadedLayout;
    public bool ImportClicked;

    [Serializable]
    public class Section
    {
        public string heading, text, linkText, url;
    }
}
