// Stand-ins for UnityEngine.GUISkin, GUIStyle, GUIStyleState, GUIContent and Font: look settings, kept.
using System;

namespace UnityEngine
{
    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle label = new GUIStyle();
        public GUIStyle button = new GUIStyle();
        public GUIStyle horizontalSlider = new GUIStyle();
        public GUIStyle horizontalSliderThumb = new GUIStyle();
        public GUIStyle verticalScrollbar = new GUIStyle();
        public GUIStyle verticalScrollbarThumb = new GUIStyle();
        public GUIStyle verticalScrollbarUpButton = new GUIStyle();
        public GUIStyle verticalScrollbarDownButton = new GUIStyle();
    }

    [Serializable]
    public sealed class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState hover = new GUIStyleState();
        public GUIStyleState active = new GUIStyleState();
        public GUIStyleState focused = new GUIStyleState();
        public float fixedWidth;
        public float fixedHeight;
        public int fontSize;
    }

    [Serializable]
    public sealed class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
    }

    public sealed class GUIContent
    {
        public string text;
        public Texture image;

        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { this.image = image; }
    }

    public sealed class Font : Object { }
}
