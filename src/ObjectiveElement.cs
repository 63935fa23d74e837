using UnityEngine;
using UnityEngine.UI;

/// <summary>One line of the objective list: the objective's title and a mark for its status; hidden while the objective is not visible.</summary>
public class ObjectiveElement : MonoBehaviour
{
    [SerializeField]
    private Text _titleText;
    [SerializeField]
    private Image _statusImage;
    [SerializeField]
    private Sprite _pendingSprite;
    [SerializeField]
    private Sprite _completedSprite;
    [SerializeField]
    private Sprite _failedSprite;

    private ScenarioObjective _objective;

    public void Populate(ScenarioObjective objective)
    {
        _objective = objective;
        UpdateObjective();
    }

    public void UpdateObjective()
    {
        if (_objective == null)
        {
            return;
        }

        gameObject.SetActive(_objective.IsVisible);
        _titleText.text = _objective.Title;
        _statusImage.sprite = _objective.IsCompleted ? _completedSprite : _objective.IsFailed ? _failedSprite : _pendingSprite;
    }
}
