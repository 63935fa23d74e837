using UnityEngine;
using UnityEngine.UI;

/// <summary>The prompt over an enemy under the cursor: what an attack on it would be and its chance of success.</summary>
public class AttackPrompt : MonoBehaviour
{
    [SerializeField]
    private Text _targetText;
    [SerializeField]
    private Text _chanceText;

    public void Set(IRangedAttacker attacker, IDefenderAction defender)
    {
        gameObject.SetActive(true);
        _targetText.text = "ATTACK " + defender.CellObject.name.ToUpper();
        _chanceText.text = Mathf.FloorToInt(attacker.GetCombatChance(defender) * 100) + "%";

        RectTransform rectTransform = (RectTransform)transform;
        Vector2 viewportPosition = GameCamera.Instance.MainCamera.WorldToViewportPoint(defender.CellObject.transform.position);
        rectTransform.anchorMin = viewportPosition;
        rectTransform.anchorMax = viewportPosition;
        rectTransform.anchoredPosition = Vector2.zero;
    }

    public void Clear()
    {
        gameObject.SetActive(false);
    }
}
