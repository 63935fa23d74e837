// Stand-ins for UnityEngine.Light, ReflectionProbe and Projector: component state only.
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public sealed class ReflectionProbe : Behaviour
    {
        public int RenderProbe() => 0;
    }

    public sealed class Projector : Behaviour
    {
        public Material material { get; set; }
    }
}
