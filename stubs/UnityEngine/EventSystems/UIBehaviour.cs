// Stand-in for UnityEngine.EventSystems.UIBehaviour: base of the UI components, with overridable enable/disable messages.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }

        public virtual bool IsActive() => isActiveAndEnabled;
    }
}
