/*
 * Holds readme content as an icon, a title, a layout flag and sections of heading, text and link
 * fields.
 */
using System;
using UnityEngine;

/// <summary>ScriptableObject for Readme data.</summary>
public class Readme : ScriptableObject
{
    public Texture2D icon;
    public string title;
    public Section[] sections;
    public bool loadedLayout;

    [Serializable]
    public class Section
    {
        public string heading, text, linkText, url;
    }
}
