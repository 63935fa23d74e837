using UnityEngine;
using UnityEngine.UI;

/// <summary>The HUD's political points; flashes when the player cannot afford something.</summary>
public class ResourceDisplay : MonoBehaviour
{
    [SerializeField]
    private Text _politicalPointsText;
    [SerializeField]
    private Color _normalColor = Color.white;
    [SerializeField]
    private Color _cantAffordColor = Color.red;
    [SerializeField]
    private float _feedbackDuration = 1.0f;

    private float _feedbackTime = float.NegativeInfinity;

    public void ShowCantAffordFeedback()
    {
        _feedbackTime = Time.realtimeSinceStartup;
    }

    private void Update()
    {
        if (PlayerManager.HasInstance && PlayerManager.Instance.HumanPlayer != null)
        {
            _politicalPointsText.text = Symbol.PP + " " + PlayerManager.Instance.HumanPlayer.PoliticalPoints;
        }

        float feedback = 1.0f - Mathf.Clamp01((Time.realtimeSinceStartup - _feedbackTime) / _feedbackDuration);
        _politicalPointsText.color = Color.Lerp(_normalColor, _cantAffordColor, feedback);
    }
}
