using UnityEngine;
using UnityEngine.UI;

/// <summary>A world-space marker on a unit's path showing the turn it reaches that cell, and whether it moves or acts there.</summary>
public class TurnMarker : MonoBehaviour
{
    [SerializeField]
    private Image _icon;
    [SerializeField]
    private Text _turnText;
    [SerializeField]
    private GameObject _lastTurnHighlight;

    public void SetAdjacentMarker(int turn, TurnMarkerType markerType)
    {
        SetMarkerTurn(turn, markerType, false);
        _icon.color = turn <= 1 ? InkPot.Instance.AdjacentPathColor : InkPot.Instance.MultiTurnColor;
    }

    public void SetMarkerTurn(int turn, TurnMarkerType markerType, bool lastTurn)
    {
        _icon.sprite = InkPot.Instance.GetSprite(markerType);
        _icon.color = markerType == TurnMarkerType.Move ? InkPot.Instance.MultiTurnColor : InkPot.Instance.CurrentAttackColor;
        _turnText.text = turn.ToString();
        _lastTurnHighlight.SetActive(lastTurn);
    }
}
