// Stand-in for UnityEngine.UI.Graphic: colour, texture and rect of a UI element; nothing is drawn, so dirty marks have no effect.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        protected static Texture2D s_WhiteTexture => Texture2D.whiteTexture;

        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color
        {
            get => m_Color;
            set
            {
                if (m_Color == value) return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public RectTransform rectTransform => transform as RectTransform;

        public virtual Texture mainTexture => s_WhiteTexture;

        public virtual void SetVerticesDirty() { }

        public virtual void SetMaterialDirty() { }

        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }

    // Stand-in for UnityEngine.UI.MaskableGraphic: a Graphic that a mask can clip.
    public abstract class MaskableGraphic : Graphic
    {
    }
}
