// Stand-in for UnityEngine.EventSystems.RaycastResult: an object hit by a UI raycast.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }
}
