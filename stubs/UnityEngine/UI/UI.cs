// Stand-in for UnityEngine.UI: the UI components keep what the game sets (text, sprite, colour,
// fill, input text, scroll position); nothing is drawn and no layout is computed beyond a plain
// preferred height.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        private Material _material;

        public Color color { get; set; } = Color.white;

        /// <summary>The material set, else a shared default UI material, as in Unity.</summary>
        public Material material
        {
            get { return _material ?? DefaultMaterial; }
            set { _material = value; }
        }

        private static Material _defaultMaterial;

        private static Material DefaultMaterial
        {
            get
            {
                if (_defaultMaterial == null) _defaultMaterial = new Material { name = "Default UI Material" };
                return _defaultMaterial;
            }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public class Text : Graphic
    {
        private string _text = "";

        public string text
        {
            get { return _text; }
            set { _text = value ?? ""; }
        }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return _onClick; }
            set { _onClick = value ?? new ButtonClickedEvent(); }
        }
    }

    public class InputField : Selectable
    {
        private string _text = "";

        public string text
        {
            get { return _text; }
            set { _text = value ?? ""; }
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content { get; set; }

        /// <summary>0 is the bottom of the content, 1 the top.</summary>
        public float verticalNormalizedPosition { get; set; } = 1f;
    }

    public class LayoutElement : MonoBehaviour
    {
        public float minHeight { get; set; } = -1f;
    }

    public static class LayoutRebuilder
    {
        /// <summary>Nothing to rebuild: no layout is computed here.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }

    public static class LayoutUtility
    {
        private const float LineHeight = 30f;

        /// <summary>One line height per active child (at least one line).</summary>
        public static float GetPreferredHeight(RectTransform rect)
        {
            if (rect == null) return 0f;
            int lines = 0;
            for (int i = 0; i < rect.childCount; i++)
            {
                if (rect.GetChild(i).gameObject.activeSelf) lines++;
            }
            return LineHeight * System.Math.Max(1, lines);
        }
    }
}
