using UnityEngine;
using UnityEngine.UI;

/// <summary>The election popup: the player picks a nominee among the candidates and an investment tier, then sees the election in progress.</summary>
public class ElectionDialog : UIManager.PopupDialog
{
    [SerializeField]
    private GameObject _selectionRoot;
    [SerializeField]
    private GameObject _inProgressRoot;
    [SerializeField]
    private Button[] _candidateButtons;
    [SerializeField]
    private Text[] _candidateNameTexts;
    [SerializeField]
    private Text[] _candidateBiographyTexts;
    [SerializeField]
    private Image[] _candidatePortraits;
    [SerializeField]
    private Slider _investmentSlider;
    [SerializeField]
    private Text _investmentText;
    [SerializeField]
    private Button _confirmButton;
    [SerializeField]
    private Text _inProgressText;

    private ElectionCandidate[] _candidates;
    private int _selectedIndex = -1;

    public bool IsCandidateSelected { get; private set; }

    public ElectionCandidate SelectedCandidate
    {
        get { return _selectedIndex < 0 ? null : _candidates[_selectedIndex]; }
    }

    public int InvestmentTier
    {
        get { return Mathf.RoundToInt(_investmentSlider.value); }
    }

    private void Awake()
    {
        for (int i = 0; i < _candidateButtons.Length; i++)
        {
            int index = i;
            _candidateButtons[i].onClick.AddListener(() => SelectCandidate(index));
        }
        _investmentSlider.onValueChanged.AddListener(value => UpdateInvestmentText());
        _confirmButton.onClick.AddListener(Confirm);
    }

    public void Populate(ElectionCandidate[] candidates)
    {
        _candidates = candidates;
        _selectedIndex = -1;
        IsCandidateSelected = false;

        for (int i = 0; i < _candidateButtons.Length; i++)
        {
            bool hasCandidate = i < candidates.Length;
            _candidateButtons[i].gameObject.SetActive(hasCandidate);
            if (hasCandidate)
            {
                _candidateNameTexts[i].text = candidates[i].DisplayName;
                _candidateBiographyTexts[i].text = candidates[i].Biography;
                _candidatePortraits[i].sprite = candidates[i].Portrait;
                _candidateButtons[i].interactable = true;
            }
        }

        _investmentSlider.wholeNumbers = true;
        _investmentSlider.value = 0;
        UpdateInvestmentText();
        _confirmButton.interactable = false;

        _selectionRoot.SetActive(true);
        _inProgressRoot.SetActive(false);
        AddToQueue();
    }

    public void ShowElectionInProgress()
    {
        // What the elections hold: the choice just made, or the one a loaded game restored.
        Elections elections = Elections.Instance;
        _inProgressText.text = string.Format("ELECTION IN PROGRESS\nNominee: {0}\nInvestment: {1} PP", elections.Nominee != null ? elections.Nominee.DisplayName : "-", elections.GetPPCostForInvestmentTier(elections.InvestmentTier));
        _selectionRoot.SetActive(false);
        _inProgressRoot.SetActive(true);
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

    // The nominee must be chosen: the guard only closes the in-progress notice.
    public override void OnGuardClicked()
    {
        if (_inProgressRoot.activeSelf)
        {
            RemoveFromQueue();
        }
    }

    private void SelectCandidate(int index)
    {
        _selectedIndex = index;
        for (int i = 0; i < _candidateButtons.Length; i++)
        {
            _candidateButtons[i].interactable = i != index;
        }
        _confirmButton.interactable = true;
    }

    private void UpdateInvestmentText()
    {
        _investmentText.text = string.Format("TIER {0}: {1} PP", InvestmentTier, Elections.Instance.GetPPCostForInvestmentTier(InvestmentTier));
    }

    private void Confirm()
    {
        if (_selectedIndex < 0)
        {
            return;
        }

        IsCandidateSelected = true;
        RemoveFromQueue();
    }
}
