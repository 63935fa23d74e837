using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The end-of-mission debrief: the outcome, the turns played and each visible objective with its result; its buttons replay the mission or leave it.</summary>
public class DebriefDialog : MonoBehaviour
{
    [SerializeField]
    private Text _titleText;
    [SerializeField]
    private Text _turnsText;
    [SerializeField]
    private Text _objectivesText;
    [SerializeField]
    private Button _retryButton;

    private void Awake()
    {
        _retryButton.onClick.AddListener(() => GameManager.Instance.ReloadScene());
    }

    public void Populate(ScenarioStatus outcome)
    {
        _titleText.text = outcome == ScenarioStatus.Completed ? "MISSION ACCOMPLISHED" : outcome == ScenarioStatus.Failed ? "MISSION FAILED" : "MISSION ENDED";
        _turnsText.text = PlayerManager.HasInstance ? string.Format("Turns played: {0}", PlayerManager.Instance.HumanPlayer.CurrentTurn) : string.Empty;

        StringBuilder objectives = new StringBuilder();
        if (Scenario.HasInstance)
        {
            foreach (ScenarioObjective objective in Scenario.Instance.ScenarioObjectives)
            {
                if (objective.IsVisible)
                {
                    objectives.AppendFormat("{0}: {1}", objective.Title, objective.IsCompleted ? "Completed" : objective.IsFailed ? "Failed" : "Incomplete").AppendLine();
                }
            }
        }
        _objectivesText.text = objectives.ToString();

        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
