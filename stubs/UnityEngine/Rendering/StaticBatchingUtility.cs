// Stand-in for UnityEngine.StaticBatchingUtility: batching is a draw-time optimisation, so Combine changes nothing.
namespace UnityEngine
{
    public sealed class StaticBatchingUtility
    {
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
    }
}
