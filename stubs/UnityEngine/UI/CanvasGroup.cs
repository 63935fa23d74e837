// Stand-in for UnityEngine.CanvasGroup: alpha and interactability shared by the UI elements beneath it.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }
}
