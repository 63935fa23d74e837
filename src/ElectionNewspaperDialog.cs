using UnityEngine;
using UnityEngine.UI;

/// <summary>The newspaper popup announcing the elected president, the winning share of the vote and whether the player's nominee won.</summary>
public class ElectionNewspaperDialog : UIManager.PopupDialog
{
    [SerializeField]
    private Image _portrait;
    [SerializeField]
    private Text _headlineText;
    [SerializeField]
    private Text _subHeadlineText;
    [SerializeField]
    private Text _resultText;

    public void Populate(ElectionCandidate president, int votePercentage, bool nomineeWon)
    {
        _portrait.sprite = president.Portrait;
        _headlineText.text = president.ElectedHeadline;
        _subHeadlineText.text = president.ElectedSubHeadline;
        _resultText.text = string.Format("{0} wins with {1}% of the vote. {2}", president.DisplayName, votePercentage, nomineeWon ? "Your nominee won the election." : "Your nominee lost the election.");
        AddToQueue();
    }

    public override void OnShowDialog()
    {
        _isShowing = true;
        gameObject.SetActive(true);
    }

    public override void OnHideDialog()
    {
        _isShowing = false;
        gameObject.SetActive(false);
    }

    public override void OnGuardClicked()
    {
        RemoveFromQueue();
    }
}
