using UnityEngine;
using UnityEngine.UI;

/// <summary>Shows the training progress of a garrisoned unit's UnitTrainer; hidden when the unit is not training.</summary>
public class GarrisonedUnitTrainingDisplay : MonoBehaviour
{
    [SerializeField]
    private Image _progressFill;
    [SerializeField]
    private Text _turnsText;
    [SerializeField]
    private Image _unitIcon;

    public void Setup(Unit unit)
    {
        UnitTrainer trainer = unit.GetComponent<UnitTrainer>();
        bool isTraining = trainer != null && trainer.IsCurrentlyTraining;
        gameObject.SetActive(isTraining);
        if (!isTraining)
        {
            return;
        }

        _progressFill.fillAmount = trainer.TrainingProgress;
        _turnsText.text = trainer.TurnsRemaining == 1 ? "1 TURN" : trainer.TurnsRemaining + " TURNS";
        _unitIcon.sprite = trainer.TrainablePrefabUnit.PortraitIcon;
    }
}
