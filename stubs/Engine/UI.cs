// Stand-in for the Unity UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems) and
// TextMeshPro (TMPro): data holders for what the plug-in sets, and events that call their
// listeners. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>Calls its listeners in the order they were added.</summary>
    public class UnityEvent
    {
        private readonly List<UnityAction> _calls = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
                _calls.Add(call);
        }

        public void Invoke()
        {
                foreach (UnityAction call in _calls.ToArray()) call();
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// This stub is built with no arguments; Unity's PointerEventData takes the EventSystem in its
    /// constructor.
    /// </summary>
    public class PointerEventData
    {
        /// <summary>The pointer's move since the last event, in screen pixels.</summary>
        public Vector2 delta;
    }

    public interface IBeginDragHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    /// <summary>Something drawn in a UI rectangle.</summary>
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public Material material;
        public bool raycastTarget = true;

        public RectTransform rectTransform
        {
                get { return transform as RectTransform; }
        }
    }

    public class Image : Graphic
    {
        public enum Type
        {
                Simple,
                Sliced
        }

        public Sprite sprite;
        public Type type;
        public float pixelsPerUnitMultiplier = 1f;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    /// <summary>
    /// This stub never moves content; Unity's ScrollRect scrolls content by drag and wheel and
    /// holds or springs it back by movementType.
    /// </summary>
    public class ScrollRect : MonoBehaviour
    {
        public enum MovementType
        {
                Unrestricted,
                Elastic,
                Clamped
        }

        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public MovementType movementType = MovementType.Elastic;
        public float scrollSensitivity = 1f;
    }

    /// <summary>
    /// This stub clips nothing; Unity's RectMask2D hides children outside its rectangle.
    /// </summary>
    public class RectMask2D : MonoBehaviour
    {
    }
}

namespace TMPro
{
    public enum FontStyles
    {
            Normal,
            Bold
    }

    public enum TextAlignmentOptions
    {
            Left,
            Center
    }

    public enum TextWrappingModes
    {
            Normal,
            NoWrap
    }

    public enum TextOverflowModes
    {
            Overflow,
            Ellipsis
    }

    /// <summary>A placeholder font: it has a name and no glyphs.</summary>
    public sealed class TMP_FontAsset : UnityEngine.Object
    {
    }

    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public UnityEngine.Material fontSharedMaterial;
        public float fontSize = 36f;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment;
        public TextWrappingModes textWrappingMode;
        public TextOverflowModes overflowMode;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
