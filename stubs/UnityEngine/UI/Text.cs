// Stand-in for UnityEngine.UI.Text: the string a label shows, with its font and best-fit settings.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] private Font m_Font;
        [SerializeField] private string m_Text = "";
        [SerializeField] private bool m_BestFit;
        [SerializeField] private int m_MaxSize = 40;
        [SerializeField] private int m_FontSize = 14;
        private readonly TextGenerator m_Generator = new TextGenerator();

        public virtual string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                SetVerticesDirty();
            }
        }

        public Font font
        {
            get => m_Font;
            set
            {
                m_Font = value;
                SetVerticesDirty();
                SetMaterialDirty();
            }
        }

        public bool resizeTextForBestFit { get => m_BestFit; set { m_BestFit = value; SetVerticesDirty(); } }
        public int resizeTextMaxSize { get => m_MaxSize; set { m_MaxSize = value; SetVerticesDirty(); } }

        // Without layout the text is taken to fit at the largest size best fit allows.
        public TextGenerator cachedTextGenerator
        {
            get
            {
                m_Generator.fontSizeUsedForBestFit = m_BestFit ? m_MaxSize : m_FontSize;
                return m_Generator;
            }
        }
    }
}
