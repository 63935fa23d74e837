/*
 * Swaps the post-processing profile to the one assigned for each quality level, applying the
 * current level in Awake and later changes while the component is enabled.
 */
using UnityEngine;
using UnityEngine.PostProcessing;
using System.Collections.Generic;

public class VisualQualityChecker : MonoBehaviour, IQualityChangeListener
{
    /// <summary>
    /// Indexed by the quality enum's integer value, so it needs one entry per level, in that order.
    /// </summary>
    [SerializeField] 
    [EnumIndexed(typeof(GameSettings.QualityLevel))]
    private List<QualitySet> _qualitySets;

    [SerializeField] private PostProcessingBehaviour _postProcessing;

    private void Awake() 
    {
        if (_postProcessing == null)
        {
            _postProcessing = GetComponent<PostProcessingBehaviour>();    
        }

        OnQualityLevelChanged(GameSettings.currentQualityLevel);
    }

    private void OnEnable()
    {
        GameSettings.RegisterQualityChangeListener(this);
    }

    private void OnDisable()
    {
        GameSettings.DeregisterQualityChangeListener(this);
    }

    public void OnQualityLevelChanged(GameSettings.QualityLevel quality)
    {
        _qualitySets[(int)quality].Apply(this);
    }

    [System.Serializable]
    public class QualitySet
    {
        public PostProcessingProfile profile;

        /// <summary>
        /// As a nested class it can set the outer class's private _postProcessing field, which it
        /// uses to assign this set's profile.
        /// </summary>
        public void Apply(VisualQualityChecker qualityChecker)
        {
            qualityChecker._postProcessing.profile = profile;
        }
    }
}
