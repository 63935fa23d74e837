// Stand-in for UnityEngine.Canvas: the root of a UI; keeps its scale factor, nothing is drawn.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }
}
