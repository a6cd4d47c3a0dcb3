// Stand-in for the Unity engine: UI objects that hold what GameUI sets. Nothing is drawn.
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay }

    public class Canvas : Component
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot, anchoredPosition, sizeDelta, offsetMin, offsetMax;
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : Component
    {
        public enum ScaleMode { ScaleWithScreenSize }

        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
        public float matchWidthOrHeight;
    }

    public class Graphic : Component
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        /// <summary>
        /// This gives null when the transform is a plain Transform; in Unity a UI Graphic always
        /// has a RectTransform.
        /// </summary>
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic { }
}

namespace TMPro
{
    public class TMP_FontAsset : UnityEngine.ScriptableObject { }

    public enum TextAlignmentOptions { Center }

    public class TextMeshProUGUI : Graphic
    {
        public TMP_FontAsset font;
        public float fontSize;
        public TextAlignmentOptions alignment;
        public string text = "";
    }
}
