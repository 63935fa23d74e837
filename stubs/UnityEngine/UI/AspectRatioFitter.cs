// Stand-in for UnityEngine.UI.AspectRatioFitter: the width/height ratio a rect is fitted to; no layout runs here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class AspectRatioFitter : UIBehaviour
    {
        [SerializeField] private float m_AspectRatio = 1f;

        public float aspectRatio { get => m_AspectRatio; set => m_AspectRatio = value; }
    }
}
