using UnityEngine;
using UnityEngine.UI;

/// <summary>The chance of winning a fight, shown over the target's cell while aiming.</summary>
public class CombatChanceDisplay : MonoBehaviour
{
    [SerializeField]
    private Text _chanceText;

    public void Show(int chancePercent, Vector3 position)
    {
        gameObject.SetActive(true);
        _chanceText.text = chancePercent + "%";

        RectTransform rectTransform = (RectTransform)transform;
        Vector2 viewportPosition = GameCamera.Instance.MainCamera.WorldToViewportPoint(position);
        rectTransform.anchorMin = viewportPosition;
        rectTransform.anchorMax = viewportPosition;
        rectTransform.anchoredPosition = Vector2.zero;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
