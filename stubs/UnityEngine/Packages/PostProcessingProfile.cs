// Stand-in for UnityEngine.PostProcessing.PostProcessingProfile (Post-processing Stack v1): an asset of effect settings.
namespace UnityEngine.PostProcessing
{
    public class PostProcessingProfile : ScriptableObject
    {
    }
}
