/*
 * Fails a scenario objective once the human player's political points have been negative for
 * enough consecutive past turns. Awake registers with the initializer, and Initialize then hooks
 * Evaluate to each neutral player turn start. Evaluate counts back through History. Reaching the
 * threshold sets the defeat flag and fails the objective. Being exactly one turn short queues a
 * newspaper warning.
 */
using UnityEngine;

public class PoliticalDefeat : SingletonBehaviour<PoliticalDefeat>, IInitializable {
  [SerializeField, ObjectiveKey("< Nothing >")]
  private string _objectiveKey;
  [SerializeField]
  private NewspaperData _newspaperData;
  private bool _isPoliticalDefeat;

  [Tooltip("The number of consecutive turns with a negative PP score that results in a loss")]
  [SerializeField, NotNegative]
  private int _minConsecutiveTurns = 6;

  public bool IsPoliticalDefeat {
    get { return _isPoliticalDefeat; }
  }

  public override void Awake() {
    base.Awake();
    Initializer.Register(this, InitializerOrder.Scenario);
    _isPoliticalDefeat = false;
  }

  public void Initialize() {
    SingletonBehaviour<PlayerManager>.Instance.NeutralPlayer.onTurnStart.AddListener(Evaluate);
  }

  private void Evaluate() {
		int numConsecutiveNegativePP = CountPreviousConsecutiveNegativePP();
    if (numConsecutiveNegativePP >= _minConsecutiveTurns) {
      _isPoliticalDefeat = true;
      Failed();
    }
    else if (numConsecutiveNegativePP >= _minConsecutiveTurns - 1) {
      SingletonBehaviour<UIManager>.Instance.NewspaperDialog.Add(_newspaperData);
    }
  }

  private int CountPreviousConsecutiveNegativePP() {
    History history = SingletonBehaviour<History>.Instance;
    int turn = SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.CurrentTurn - 1;
    int consecutiveCount = 0;

    // Scans from the turn before the current one down to turn 1 and stops at the first
    // non-negative score. For example, at current turn 8, with turns 7, 6 and 5 negative and turn
    // 4 non-negative, the count is 3.
    for (; turn > 0; turn--) {
      if (history.GetPoliticalPoints(turn) >= 0)
        break;
      consecutiveCount++;
    }

    return consecutiveCount;
  }

  private void Failed() {
		// If the key matches no objective, the defeat flag stays set and only a warning is logged.
		ScenarioObjective obj = SingletonBehaviour<Scenario>.Instance.GetObjective(_objectiveKey);
		if (obj != null)
			obj.SetStatus(ScenarioStatus.Failed);
		else
			Debug.LogWarningFormat("Failed to set objective status for {0}, objective key {1} not found.", name, _objectiveKey);
	}
}
