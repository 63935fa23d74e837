// Stand-in for UnityEngine.UI.InputField: editable text, passed char by char through onValidateInput when set; a change invokes onValueChanged, and onEndEdit carries the text when editing ends.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [SerializeField] private string m_Text = "";
        [SerializeField] private ContentType m_ContentType;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (onValidateInput != null)
                {
                    // a validator answering '\0' drops the character
                    var validated = new System.Text.StringBuilder();
                    foreach (char c in value)
                    {
                        char kept = onValidateInput(validated.ToString(), validated.Length, c);
                        if (kept != '\0') validated.Append(kept);
                    }
                    value = validated.ToString();
                }
                if (m_Text == value) return;
                m_Text = value;
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public ContentType contentType { get => m_ContentType; set => m_ContentType = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public OnValidateInput onValidateInput { get; set; }
    }
}
