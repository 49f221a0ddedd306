// Stand-in for Unity's UI package (UnityEngine.UI): only the members the game's scripts call; nothing is drawn, values are kept.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>The tints a Selectable would show in each state; kept, never drawn.</summary>
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;

        /// <summary>White at rest, slightly darker when hovered or selected, darker when pressed, half transparent when disabled.</summary>
        internal static ColorBlock Default
        {
            get
            {
                ColorBlock block;
                block.normalColor = new Color(1f, 1f, 1f, 1f);
                block.highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f);
                block.pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f);
                block.selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f);
                block.disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f);
                return block;
            }
        }
    }

    /// <summary>Base of everything that would be drawn: keeps its colour (white by default).</summary>
    public abstract class Graphic : MonoBehaviour
    {
        private Color graphicColor = Color.white;

        public virtual Color color
        {
            get { return graphicColor; }
            set { graphicColor = value; }
        }
    }

    public class Image : Graphic
    {
        private float fill = 1f;

        /// <summary>Kept between 0 and 1.</summary>
        public float fillAmount
        {
            get { return fill; }
            set
            {
                if (value < 0f)
                {
                    value = 0f;
                }
                else if (value > 1f)
                {
                    value = 1f;
                }
                fill = value;
            }
        }
    }

    /// <summary>A control that can be made non-interactable, keeps its state tints and can be selected.</summary>
    public class Selectable : MonoBehaviour
    {
        private bool isInteractable = true;
        private ColorBlock colorBlock = ColorBlock.Default;

        /// <summary>The control last selected with Select(), if any.</summary>
        internal static Selectable Selected { get; private set; }

        public bool interactable
        {
            get { return isInteractable; }
            set
            {
                isInteractable = value;
                if (!value && Selected == this)
                {
                    Selected = null;
                }
            }
        }

        public ColorBlock colors
        {
            get { return colorBlock; }
            set { colorBlock = value; }
        }

        public void Select()
        {
            Selected = this;
        }

        /// <summary>Interactable, enabled and on an active object: what a pointer needs to use it.</summary>
        internal bool CanBeUsed => interactable && isActiveAndEnabled;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        private UnityEvent clickEvent = new UnityEvent();

        public UnityEvent onClick
        {
            get { return clickEvent; }
            set { clickEvent = value; }
        }

        /// <summary>Invokes onClick when the button is interactable, enabled and active.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!CanBeUsed)
            {
                return;
            }
            clickEvent.Invoke();
        }

        internal override void OnCloned()
        {
            base.OnCloned();
            clickEvent = clickEvent.Copy();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        private bool on = true;
        private UnityEvent<bool> valueChangedEvent = new UnityEvent<bool>();

        public UnityEvent<bool> onValueChanged
        {
            get { return valueChangedEvent; }
            set { valueChangedEvent = value; }
        }

        /// <summary>Setting a different value invokes onValueChanged with it.</summary>
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value)
                {
                    return;
                }
                on = value;
                valueChangedEvent.Invoke(value);
            }
        }

        /// <summary>Flips isOn when the toggle is interactable, enabled and active.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!CanBeUsed)
            {
                return;
            }
            isOn = !isOn;
        }

        internal override void OnCloned()
        {
            base.OnCloned();
            valueChangedEvent = valueChangedEvent.Copy();
        }
    }

    public class Slider : Selectable
    {
        private float min;
        private float max = 1f;
        private float current;

        /// <summary>The object of the fill Image (the scripts only ask it for components).</summary>
        public Transform fillRect;

        public float minValue
        {
            get { return min; }
            set
            {
                min = value;
                current = Clamp(current);
            }
        }

        public float maxValue
        {
            get { return max; }
            set
            {
                max = value;
                current = Clamp(current);
            }
        }

        /// <summary>Kept between minValue and maxValue.</summary>
        public float value
        {
            get { return current; }
            set { current = Clamp(value); }
        }

        private float Clamp(float v)
        {
            float low = min < max ? min : max;
            float high = min < max ? max : min;
            if (v < low)
            {
                return low;
            }
            if (v > high)
            {
                return high;
            }
            return v;
        }
    }
}
