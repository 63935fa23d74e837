/*
 * Shows or hides its GameObject for the current quality level, either by a fixed minimum level or
 * by one random roll compared against a per-level probability.
 */
using UnityEngine;

public class RequiresQualityLevel : MonoBehaviour, IQualityChangeListener
{
    [SerializeField] private bool _probabilistic; 

    [SerializeField]  private GameSettings.QualityLevel _minimumQualityLevel;

    [SerializeField, EnumIndexed(typeof(GameSettings.QualityLevel))]
    private float[] _qualityProbablilities;

    private float _chance = -1f;

    private void Awake()
    {
        GameSettings.RegisterQualityChangeListener(this);
    }

    private void OnDestroy()
    {
        GameSettings.DeregisterQualityChangeListener(this);
    }

    private void Start()
    {
        OnQualityLevelChanged(GameSettings.currentQualityLevel);
    }

    public void OnQualityLevelChanged(GameSettings.QualityLevel quality) 
    {
        // The roll is drawn once and kept, so every quality change reuses it: a roll of 0.4 stays
        // active at probability 0.5 and hides at 0.3.
        if (_chance < 0f)
        {
            _chance = Random.value;
        }

        if (_probabilistic)
        {
            gameObject.SetActive(_chance <= _qualityProbablilities[(int)quality]);
        }
        else
        {
            gameObject.SetActive(quality >= _minimumQualityLevel);
        }
    }
}
