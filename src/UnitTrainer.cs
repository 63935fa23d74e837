/*
 * Lets a unit that sits in a base spend political points to train a unit from a prefab over
 * several turns. Pressing the garrison option calls TryBeginTraining, which charges the human
 * player and then links the trainer to the base, the player's in-training count and the unit's
 * omission sources. OnTurnEnd counts turns and, once TurnsToTrain is reached, queues a
 * BuildUnitCommand that is given this trainer. OnTrainingCompleted hands the new unit to the base
 * and undoes those links in CleanupTraining. Only the turn count and the training flag are saved,
 * so OnWasLoaded rebuilds the base link and counters.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Unit))]
public class UnitTrainer : UnitBehaviour, IGarrisonOption, ITurnListener, IOmissionSource, ISavablePost, ITooltip
{
    [Tooltip("The icon to display on the Option button.")]
    [SerializeField]
    Sprite _optionIcon;

    [Tooltip("The unit prefab that this unit is able to train at a base.")]
    [SerializeField]
    GameObject _trainableUnitPrefab;

    [SerializeField]
    int _turnsToTrainUnit;

	[Tooltip("Popup notification when unit is trained")]
	[SerializeField]
	private string _completionNotification;

    [SaveValue]
    int _turnsTraining;

    [SaveValue]
    bool _isCurrentlyTraining;

    int _politicalPointsSpentToStartTraining;
    Unit _trainableUnit;
    UnitBuildCost _trainingCost;
    Base _currentTrainingBase;

    /// <summary>
    /// Adding the prefab name means trainers for different prefabs on the same unit save under
    /// separate names.
    /// </summary>
    public override string SaveClassName
    {
        get
        {
            return string.Format("{0}_{1}", base.SaveClassName, _trainableUnitPrefab.name);
        }
    }

    /// <summary>
    /// Units that are missing or not human-owned always take one turn. For a human player, a
    /// positive per-trainer value is added to the scenario modifier (3 turns plus a modifier of 1
    /// gives 4); otherwise the player's own default applies.
    /// </summary>
    public int TurnsToTrain
    {
        get
        {
            if (_unit == null || !_unit.Player.IsHuman)
            {
                return 1;
            }
            else
            {
                if (_turnsToTrainUnit > 0)
                {
                    return SingletonBehaviour<Scenario>.Instance.AdditionalTurnsToTrainUnitsModifier + _turnsToTrainUnit;
                }
                else
                {
                    return ((HumanPlayer)_unit.Player).TurnsToTrainUnits;
                }
            }
        }
    }

    public int TurnsRemaining
    {
        get
        {
            return TurnsToTrain - _turnsTraining;
        }
    }

    public bool IsCurrentlyTraining
    {
        get
        {
            return _isCurrentlyTraining;
        }
    }

    public int PoliticalPointsSpentToStartTraining
    {
        get
        {
            return _politicalPointsSpentToStartTraining;
        }
    }

    /// <summary>
    /// With TurnsToTrain 4 and one turn done, TurnsRemaining is 3, so progress is 1 - 3/4 = 0.25.
    /// </summary>
    public float TrainingProgress
    {
        get
        {
            return 1f - (float)TurnsRemaining / (float)TurnsToTrain;
        }
    }

    public Unit TrainablePrefabUnit
    {
        get
        {
            return _trainableUnit;
        }
    }

    /// <summary>
    /// _trainingCost can be null, and that case is treated as free training later on.
    /// </summary>
    void Awake()
    {
        _trainingCost = _trainableUnitPrefab.GetComponent<UnitBuildCost>();
        _trainableUnit = _trainableUnitPrefab.GetComponent<Unit>();
    }

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);
    }

    /// <summary>
    /// Training starts only when nothing is in progress and the base accepts the unit's category.
    /// Without a UnitBuildCost the cost is 0 and a deficit is allowed. Points always come from the
    /// human player, and if the spend fails no state changes.
    /// </summary>
    public void TryBeginTraining(Base trainingBase)
    {
        if (!_isCurrentlyTraining && trainingBase.CanTrainUnitOfCategory(_trainableUnit.UnitCategory))
        {
            int cost = 0;
            bool allowDeficitSpend = true;
            if (_trainingCost != null)
            {
                cost = _trainingCost.GetCurrentCost();
                allowDeficitSpend = _trainingCost.PoliticalPointsAllowDeficitSpend;
            }

            if (SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.TrySpendPoliticalPoints(cost, PoliticalPointsCause.Reinforcements, allowDeficitSpend))
            {
                SetupTraning(trainingBase, cost);
            }
        }
    }

    /// <summary>
    /// The unit is built at the cell of the storage that holds this unit. Training state stays set
    /// until OnTrainingCompleted runs.
    /// </summary>
    void CompleteTraining()
    {
        SingletonBehaviour<CommandManager>.Instance.AddCommand(
            new BuildUnitCommand(_trainableUnitPrefab, _unit.CurrentStorage.CellObject.Cell, this),
            _unit.Player
        );
    }

    public void CancelTraining()
    {
        CleanupTraining();
    }

    /// <summary>
    /// If the base link is gone, it is taken from the storage's Base component. The trained unit is
    /// registered before cleanup, because CleanupTraining clears _currentTrainingBase.
    /// </summary>
    public void OnTrainingCompleted(Unit completedUnit)
    {
        if (_currentTrainingBase == null)
        {
            if (Unit.IsStored)
            {
                Base trainingBase = Unit.CurrentStorage.GetComponent<Base>();
                if (trainingBase != null)
                {
                    // This is a storage onto a base! Store it
                    _currentTrainingBase = trainingBase;
                }
            }
        }

        _currentTrainingBase.RegisterTrainedUnit(completedUnit);
        CleanupTraining();

        SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.onUnitTrained.Invoke(completedUnit);

		VoiceOverManager.PushVO("Bark_Training_Complete");

		if (!string.IsNullOrEmpty(_completionNotification))
		{
            SingletonBehaviour<UIManager>.Instance.EventLog.AddMessage(_completionNotification, transform.position);
        }
    }

    /// <summary>
    /// Each registration and counter added here is undone in CleanupTraining, so the two must stay
    /// paired.
    /// </summary>
    void SetupTraning(Base trainingBase, int cost)
    {
        _currentTrainingBase = trainingBase;
        _turnsTraining = 0;
        _isCurrentlyTraining = true;

        _currentTrainingBase.RegisterUnitBeingTrained(_trainableUnit);

        _politicalPointsSpentToStartTraining = cost;

        SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.AddUnitInTraining();
        _unit.AddOmissionSource(this);
    }

    /// <summary>
    /// _turnsTraining and the recorded cost are left as they are. SetupTraning resets the turn
    /// count, and no refund is made here.
    /// </summary>
    void CleanupTraining()
    {
        _unit.RemoveOmissionSource(this);
        SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.RemoveUnitInTraining();

        _currentTrainingBase.DeregisterUnitBeingTrained(_trainableUnit);

        _currentTrainingBase = null;
        _isCurrentlyTraining = false;
    }

    public void OnTurnStart()
    {
    }

    /// <summary>
    /// Turns are counted at turn end, so training that starts mid-turn already has its first turn
    /// counted at the next end.
    /// </summary>
    public void OnTurnEnd()
    {
        if (_isCurrentlyTraining)
        {
            _turnsTraining += 1;

            if (_turnsTraining >= TurnsToTrain)
            {
                CompleteTraining();
            }
        }
    }

    public Sprite GetButtonIcon()
    {
        if (_optionIcon != null)
        {
            return _optionIcon;
        }
        else
        {
            return _trainableUnitPrefab.GetComponent<Unit>().PortraitIcon;
        }
    }

    /// <summary>
    /// The option is hidden while any UnitTrainer on this game object is training, so only one
    /// training runs per unit.
    /// </summary>
    public bool ShouldShowButton(Garrison garrison)
    {
        if (_unit.CurrentStorage.HasUnit)
        {
            return false;
        }

        Base baseStructure = garrison.GetComponent<Base>();

        List<UnitTrainer> unitTrainers = new List<UnitTrainer>();
        GetComponents<UnitTrainer>(unitTrainers);

        return unitTrainers.TrueForAll((t) => !t.IsCurrentlyTraining) && baseStructure.CanTrainUnitOfCategory(_trainableUnitPrefab.GetComponent<Unit>().UnitCategory);
    }

    public void OnGarrisonOptionButtonPressed()
    {
        TryBeginTraining(SingletonBehaviour<UIManager>.Instance.BaseDialog.Base);

        SingletonBehaviour<UIManager>.Instance.BaseDialog.RefreshDialog();
    }

    public string GetTooltipText()
    {
        if (_trainingCost != null)
            return "Begin training " + _trainableUnitPrefab.name + "\n\nCost: " + _trainingCost.GetCurrentCost() + " " + Symbol.PP + "\nDuration: " + TurnsToTrain + " turns";
        else
            return "Begin training " + _trainableUnitPrefab.name + "\n\nDuration: " + TurnsToTrain + " turns";

    }

    /// <summary>
    /// The base is found through the cell at this object's position, not through the storage. The
    /// cost spent is not saved, so after loading it reads as 0.
    /// </summary>
    public void OnWasLoaded()
    {
        if(_isCurrentlyTraining)
		{
            if (Unit.IsStored)
            {
                var cell = SingletonBehaviour<CellManager>.Instance.GetCellAtPosition(transform.position);
                if (cell.HasStructure)
                {
                    Base trainingBase = cell.Structure.GetComponent<Base>();

                    if (trainingBase != null)
                    {
                        // This is a storage onto a base! Store it
                        _currentTrainingBase = trainingBase;
                        _currentTrainingBase.RegisterUnitBeingTrained(_trainableUnit);
                    }
                }
            }
            _unit.AddOmissionSource(this);
            SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.AddUnitInTraining();
        }
    }

	/// <summary>
	/// Explicit interface member that returns the Unity object's name.
	/// </summary>
	string IOmissionSource.name
	{
		get
		{
			return  base.name;
		}
	}
}
