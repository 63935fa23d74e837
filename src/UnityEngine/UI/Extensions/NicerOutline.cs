/*
 * Draws an outline around a UI graphic by adding eight offset, recolored copies of its triangles
 * behind the original. ModifyMesh reads the vertex stream, scales the offset for best-fit text,
 * and runs ApplyShadow eight times over successive ranges, each pass working on the copy that the
 * previous pass appended. The property setters store or clamp values and mark the graphic's
 * vertices dirty so the mesh is rebuilt.
 */
using System.Collections.Generic;

namespace UnityEngine.UI.Extensions
{
    [AddComponentMenu("UI/Effects/Extensions/Nicer Outline")]
    public class NicerOutline : BaseMeshEffect
    {
        [SerializeField]
        private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

        [SerializeField]
        private Vector2 m_EffectDistance = new Vector2(1f, -1f);

        [SerializeField]
        private bool m_UseGraphicAlpha = true;

        #region Properties

        public Color effectColor
        {
            get { return m_EffectColor; }
            set
            {
                m_EffectColor = value;
                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        public Vector2 effectDistance
        {
            get
            {
                return m_EffectDistance;
            }
            set
            {
                // Each axis is clamped to -600..600, so (700, -800) becomes (600, -600); an
                // unchanged value returns early without a rebuild.
                if (value.x > 600)
                    value.x = 600;
                if (value.x < -600)
                    value.x = -600;

                if (value.y > 600)
                    value.y = 600;
                if (value.y < -600)
                    value.y = -600;

                if (m_EffectDistance == value)
                    return;

                m_EffectDistance = value;

                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        public bool useGraphicAlpha
        {
            get
            {
                return m_UseGraphicAlpha;
            }
            set
            {
                m_UseGraphicAlpha = value;
                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        #endregion

        protected void ApplyShadowZeroAlloc(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            UIVertex vt;

            var neededCpacity = verts.Count * 2;
            if (verts.Capacity < neededCpacity)
                verts.Capacity = neededCpacity;

            // For each vertex in the range, an unmodified copy is appended to the end, and the
            // vertex in place becomes the shadow, moved by (x, y) and given the effect color.
            for (int i = start; i < end; ++i)
            {
                vt = verts[i];
                verts.Add(vt);

                Vector3 v = vt.position;
                v.x += x;
                v.y += y;
                vt.position = v;
                var newColor = color;
                if (m_UseGraphicAlpha)
                    newColor.a = (byte)((newColor.a * verts[i].color.a) / 255);
                vt.color = newColor;
                verts[i] = vt;
            }
        }

        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            var neededCpacity = verts.Count * 2;
            if (verts.Capacity < neededCpacity)
                verts.Capacity = neededCpacity;
            ApplyShadowZeroAlloc(verts, color, start, end, x, y);
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
                return;

            var verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);

            var text = GetComponent<Text>();
            float scaleFactor = 1;
            // With best fit, the offset scales by the font size actually used over one less than
            // the maximum size: 20 with a maximum of 41 gives 0.5, so a distance of (1, -1)
            // becomes (0.5, -0.5).
            if (text && text.resizeTextForBestFit)
                scaleFactor = (float)text.cachedTextGenerator.fontSizeUsedForBestFit / (text.resizeTextMaxSize - 1);
            float x = effectDistance.x * scaleFactor;
            float y = effectDistance.y * scaleFactor;

            int start = 0;
            int end = verts.Count;
            // Eight passes over a mesh of N vertices: pass k turns vertices k*N to (k+1)*N into a
            // shadow and appends the original, leaving 9N vertices with the original last, so it
            // is drawn over the eight shadows.
            ApplyShadow(verts, effectColor, start, verts.Count, x, y);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, x, -y);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, -x, y);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, -x, -y);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, x, 0);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, -x, 0);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, 0, y);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, 0, -y);

            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }

    }
}
