using UnityEngine;
using UnityEngine.UI;

/// <summary>The banner shown while the computer players take their turns.</summary>
public class EnemyTurnDisplay : MonoBehaviour
{
    [SerializeField]
    private Text _text;

    public void Show()
    {
        gameObject.SetActive(true);
        if (PlayerManager.HasInstance && PlayerManager.Instance.CurrentPlayer != null)
        {
            _text.text = PlayerManager.Instance.CurrentPlayer.name.ToUpper() + " TURN";
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
