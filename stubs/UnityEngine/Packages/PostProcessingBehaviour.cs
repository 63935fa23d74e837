// Stand-in for UnityEngine.PostProcessing.PostProcessingBehaviour (Post-processing Stack v1): keeps the profile it renders with.
namespace UnityEngine.PostProcessing
{
    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }
}
