// Stand-in for UnityEngine.UI.LayoutElement: size wishes a layout group reads; no layout runs here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private float m_PreferredHeight = -1f;

        public float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
    }
}
