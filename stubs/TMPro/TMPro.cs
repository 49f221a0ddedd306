// Stand-in for TextMesh Pro (TMPro): text components and the input field, only the members the game's scripts call; nothing is drawn, values are kept.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>Base of the text components: the text and its face colour (white by default), besides Graphic's colour.</summary>
    public abstract class TMP_Text : Graphic
    {
        private string content = "";
        private Color face = Color.white;

        public virtual string text
        {
            get { return content; }
            set { content = value ?? ""; }
        }

        public Color faceColor
        {
            get { return face; }
            set { face = value; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>A one-line text field: its text (cut to characterLimit), caret, focus and the submit event.</summary>
    public class TMP_InputField : Selectable
    {
        private string content = "";
        private int limit;
        private int caret;
        private bool focused;
        private UnityEvent<string> submitEvent = new UnityEvent<string>();

        /// <summary>Setting it keeps only the first characterLimit characters when characterLimit is above 0.</summary>
        public string text
        {
            get { return content; }
            set
            {
                string v = value ?? "";
                if (limit > 0 && v.Length > limit)
                {
                    v = v.Substring(0, limit);
                }
                content = v;
                if (caret > content.Length)
                {
                    caret = content.Length;
                }
            }
        }

        /// <summary>0 means no limit; it applies to text set afterwards.</summary>
        public int characterLimit
        {
            get { return limit; }
            set { limit = value < 0 ? 0 : value; }
        }

        /// <summary>Invoked with the text when Enter is pressed in the field.</summary>
        public UnityEvent<string> onSubmit
        {
            get { return submitEvent; }
            set { submitEvent = value; }
        }

        /// <summary>Kept between 0 and the text's length.</summary>
        public int caretPosition
        {
            get { return caret; }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                else if (value > content.Length)
                {
                    value = content.Length;
                }
                caret = value;
            }
        }

        /// <summary>Gives the field the keyboard focus, when it is interactable, enabled and active.</summary>
        public void ActivateInputField()
        {
            if (CanBeUsed)
            {
                focused = true;
            }
        }

        public void DeactivateInputField()
        {
            focused = false;
        }

        /// <summary>Whether ActivateInputField gave it the focus (for tests).</summary>
        internal bool HasFocus => focused;

        internal override void OnCloned()
        {
            base.OnCloned();
            submitEvent = submitEvent.Copy();
        }
    }
}
