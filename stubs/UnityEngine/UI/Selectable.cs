// Stand-in for UnityEngine.UI.Selectable: a UI control that can be made non-interactable, by itself or by a CanvasGroup above it.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }

        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            foreach (CanvasGroup group in GetComponentsInParent<CanvasGroup>())
            {
                if (group.enabled && !group.interactable) return false;
            }
            return true;
        }

        // A left click on an active, interactable control.
        protected bool IsClickable(PointerEventData eventData) => eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable();
    }
}
