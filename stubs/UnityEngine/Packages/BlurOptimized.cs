// Stand-in for UnityStandardAssets.ImageEffects.BlurOptimized (Standard Assets): keeps the blur settings; nothing is drawn.
namespace UnityStandardAssets.ImageEffects
{
    using UnityEngine;

    public class BlurOptimized : PostEffectsBase
    {
        public float blurSize = 3.0f;

        public override bool CheckResources() => CheckSupport(false);
    }
}
