/*
 * Runs a capped series of elections. At the start of a new game, decks of liberal and conservative
 * candidates and portraits are built, and each election draws one candidate from each deck to run
 * against the sitting president. ElectionRoutine waits for the player to pick a nominee and an
 * investment tier, charges political points, seeds a voting score from the tier and the villages,
 * and launches a random offensive. It then subscribes to game events that move the score until the
 * neutral player's turn reaches the result turn. EvaluateElectionResult then picks the winner and
 * unsubscribes. Save and Load store candidates and sprites by asset name as JSON, and OnWasLoaded
 * re-subscribes when a save was taken mid-election.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Elections : SingletonBehaviour<Elections>, ICustomSavable, ISavablePost
{
    #region SerializeFields
    /// <summary>
    /// Upper bound on started elections; ElectionRoutine does nothing once _electionsHeld reaches
    /// this value.
    /// </summary>
    [SerializeField]
    int _maxElections = 3;
    [SerializeField]
    [MinValue(1)]
    int _electionDuration = 5;
    /// <summary>
    /// Sampled once per village when an election starts and added on top of that village's
    /// HeartsAndMinds.
    /// </summary>
    [SerializeField]
    Interval _baseVotingScoreVillageVariation;
    [SerializeField]
    string _timelineNoticeText;
    [SerializeField]
    Sprite _timelineNoticeSprite;
    [SerializeField]
    int _timelineNoticePriority;
    /// <summary>
    /// Cost is linear in the tier: with the default 500, tier 3 costs 1500 political points.
    /// </summary>
    [SerializeField]
    int _ppCostPerInvestmentTier = 500;
    /// <summary>
    /// Each investment tier adds one integer sample from this range to the starting score, so tier
    /// 2 with the default closed 25..50 adds between 50 and 100.
    /// </summary>
    [SerializeField]
    Interval _investmentTierVotingRange = new Interval(Interval.TopologyType.Closed, 25, 50);
    [SerializeField]
    ElectionCandidate[] _candidates;
    [SerializeField]
    Sprite[] _conservativePortraits;
    [SerializeField]
    Sprite[] _liberalPortraits;
    /// <summary>
    /// Every handler whose EventType matches an event adds its adjustment, so several handlers may
    /// respond to one event type.
    /// </summary>
    [SerializeField]
    ElectionEventHandler[] _handlers;

    /// <summary>
    /// Offensive lists are tried in array order, and the first one whose TryLaunchOffensive
    /// succeeds stops the search.
    /// </summary>
    [SerializeField]
    WaterworksOffensive[] _waterworksOffensive;
    [SerializeField]
    FOBOffensive[] _FOBOffensive;
    [SerializeField]
    IEDOffensive[] _IEDOffensive;
    #endregion

    #region Attributes
    /// <summary>
    /// Blocks a second concurrent election and tells OnWasLoaded to restore event subscriptions.
    /// </summary>
    [SaveValue]
    bool _electionInProgress;
    /// <summary>
    /// Not a SaveValue field; Load restores it by candidate name through SetPresident so its
    /// effects are reapplied.
    /// </summary>
    ElectionCandidate _president;
    /// <summary>
    /// Running liberal score for the current election; at the result it is compared with villages ×
    /// 100, and half or more elects the nominee.
    /// </summary>
    [SaveValue]
    int _baseVotingScore;
    [SaveValue]
    int _electionsHeld;
    /// <summary>
    /// Neutral player turn at or after which OnNeutralPlayerTurnStart evaluates the result.
    /// </summary>
    [SaveValue]
    int _resultTurn;
    ElectionCandidate _nominee;
    [SaveValue]
    int _investmentTier;

    #endregion

    #region Fields
    /// <summary>
    /// Decks are drawn from by Pop in ElectionRoutine, one liberal and one conservative candidate
    /// per election.
    /// </summary>
    List<ElectionCandidate> _liberalDeck = new List<ElectionCandidate>();
    List<Sprite> _liberalPortraitDeck = new List<Sprite>();
    List<ElectionCandidate> _conservativeDeck = new List<ElectionCandidate>();
    List<Sprite> _conservativePortraitDeck = new List<Sprite>();
    /// <summary>
    /// Filled when an election starts and cleared when it is evaluated, so Save writes candidate
    /// names only while an election is running.
    /// </summary>
    List<ElectionCandidate> _electionCandidates = new List<ElectionCandidate>();
    #endregion

    #region Properties
    public int MaxElections { get { return _maxElections; } }
    public int ElectionDuration { get { return _electionDuration; } }
    public int PpCostPerInvestmentTier { get { return _ppCostPerInvestmentTier; } }
    public bool ElectionInProgress { get { return _electionInProgress; } }
    public ElectionCandidate President { get { return _president; } }
    public ElectionCandidate Nominee { get { return _nominee; } }
    public int InvestmentTier { get { return _investmentTier; } }
    public string SaveClassName { get { return GetType().Name; } }
    #endregion

    #region PublicMethods
    /// <summary>
    /// Tiers below 1 cost nothing: tier 0 gives 0, tier 2 gives 2 × _ppCostPerInvestmentTier.
    /// </summary>
    public int GetPPCostForInvestmentTier(int investmentTier)
    {
        if (investmentTier < 1) { return 0; }
        return investmentTier * _ppCostPerInvestmentTier;
    }
    [ContextMenu("Spawn New Election")]
    public void SpawnNewElection()
    {
        // The coroutine is owned by CommandManager's MonoBehaviour, so Unity ties its lifetime to
        // that object and not to this one.
        CommandManager.Instance.StartCoroutine(ElectionRoutine());
    }
    #endregion

    #region UnityMessages
    void Start()
    {
        // Decks and president are built only for a new game; a loaded game gets them from Load.
        if (!SaveController.Instance.WasLoaded) { PrepareDecks(); }
    }
    #endregion

    #region PrivateMethods
    /// <summary>
    /// Sorts a shuffled copy of the candidates into the decks. The first moderate in shuffled order
    /// becomes the opening president with a conservative portrait, and later moderates alternate,
    /// liberal first. For example, moderates M1, M2, M3 give M1 as president, M2 to the liberal
    /// deck and M3 to the conservative deck.
    /// </summary>
    void PrepareDecks()
    {
        _liberalDeck.Clear();
        _conservativeDeck.Clear();

        List<ElectionCandidate> candidates = new List<ElectionCandidate>();
        // Shuffles a copy so the serialized _candidates array keeps its inspector order.
        candidates.AddRange(_candidates);
        candidates.Shuffle();
        _conservativePortraitDeck.AddRange(_conservativePortraits);
        _conservativePortraitDeck.Shuffle();
        _liberalPortraitDeck.AddRange(_liberalPortraits);
        _liberalPortraitDeck.Shuffle();
        bool moderateSwitch = true;
        for (int i = 0; i < candidates.Count; i++)
        {
            ElectionCandidate candidate = candidates[i];
            switch (candidate.Policy)
            {
                case Policy.Conservative:
                    _conservativeDeck.Add(candidate);
                    break;
                case Policy.Moderate:
                    if (_president == null)
                    {
                        candidate.Portrait = GetNextPortrait(_conservativePortraitDeck);
                        SetPresident(candidate);
                    }
                    else
                    {
                        if (moderateSwitch)
                        {
                            _liberalDeck.Add(candidate);
                        }
                        else
                        {
                            _conservativeDeck.Add(candidate);
                        }
                        moderateSwitch = !moderateSwitch;
                    }
                    break;
                case Policy.Liberal:
                    _liberalDeck.Add(candidate);
                    break;
                default:
                    // Any Policy value other than the three handled ones is rejected.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// Removes the outgoing president's effects before applying the new one's, so at most one
    /// president's effects are active; passing null just clears them.
    /// </summary>
    void SetPresident(ElectionCandidate candidate)
    {
        if (_president != null)
        {
            _president.RemoveEffects();
        }
        _president = candidate;
        if (_president != null)
        {
            _president.ApplyEffects();
        }
    }
    IEnumerator ElectionRoutine()
    {
        // Silently exits when the cap is reached or an election is already running, so repeated
        // calls cannot stack elections.
        if (_electionsHeld >= _maxElections || _electionInProgress)
        {
            yield break;
        }
        _electionInProgress = true;
        // Counted before the player chooses, so the cap limits started elections, not finished
        // ones.
        _electionsHeld++;
        ElectionCandidate liberalCandidate = _liberalDeck.Pop();
        liberalCandidate.Portrait = GetNextPortrait(_liberalPortraitDeck);

        ElectionCandidate conservativeCandidate = _conservativeDeck.Pop();
        conservativeCandidate.Portrait = GetNextPortrait(_conservativePortraitDeck);

        // The incumbent is always first, which makes it win ties in the lowest-ConservativeScore
        // search in EvaluateElectionResult.
        _electionCandidates = new List<ElectionCandidate>
        {
            _president,
            liberalCandidate,
            conservativeCandidate
        };
        ElectionDialog electionDialog = UIManager.Instance.ElectionDialog;
        electionDialog.Populate(_electionCandidates.ToArray());
        // Polls once per frame until the dialog reports a selection.
        while (!electionDialog.IsCandidateSelected)
        {
            yield return null;
        }
        // Example: neutral turn 4 with a duration of 5 gives a result turn of 9.
        _resultTurn = PlayerManager.Instance.NeutralPlayer.CurrentTurn + _electionDuration;
        _nominee = electionDialog.SelectedCandidate;
        _investmentTier = electionDialog.InvestmentTier;
        HumanPlayer humanPlayer = PlayerManager.Instance.HumanPlayer;
        humanPlayer.LosePoliticalPoints(GetPPCostForInvestmentTier(_investmentTier), PoliticalPointsCause.Political);

        // Starting score = tier samples + Σ(HeartsAndMinds + variation). For example, tier 2
        // sampling 30 and 40, plus villages with 20 and 35 and variations −5 and +3, gives 70 + 15
        // + 38 = 123.
        _baseVotingScore = 0;
        for (int i = 0; i < _investmentTier; i++)
        {
            _baseVotingScore += _investmentTierVotingRange.SampleInteger();
        }

        Village[] villages = PlayerManager.Instance.NeutralPlayer.GetStructureBehaviours<Village>();
        for (int i = 0; i < villages.Length; i++)
        {
            _baseVotingScore += villages[i].HeartsAndMinds + _baseVotingScoreVillageVariation.SampleInteger();
        }
        LaunchOffensive();
        SetupElection();
    }
    /// <summary>
    /// Shared by a new election and a restored one: it shows the in-progress UI, attaches event
    /// listeners and posts a timeline notice on the result turn.
    /// </summary>
    void SetupElection()
    {
        UIManager.Instance.ElectionDialog.ShowElectionInProgress();
        SubscribeToEvents();
        UIManager.Instance.IntelMap.Timeline.AddNotice(_resultTurn, _timelineNoticeText, _timelineNoticeSprite, _timelineNoticePriority);
    }

    /// <summary>
    /// Support is score / (villages × 100). With 3 villages and a score of 123, support is 0.41,
    /// which is below 0.5, so the nominee loses. The candidate with the lowest ConservativeScore
    /// then becomes president, whoever the nominee was. The shown figure flips to 1 − 0.41, and
    /// CeilToInt(≈59 + 0.4) prints 60.
    /// </summary>
    void EvaluateElectionResult(Village[] villages)
    {
        // Detaching first makes this run once per election, because it is only reached from the
        // turn-start listener.
        UnsubscribeFromEvents();
        int maxVoteTotal = villages.Length * 100;
        float liberalSupport = _baseVotingScore / (float)maxVoteTotal;
        if (liberalSupport < 0.5f)
        {
            //Liberals Lose
            ElectionCandidate lowestScoringCandidate = _electionCandidates[0];
            for (int i = 1; i < _electionCandidates.Count; i++)
            {
                if (_electionCandidates[i].ConservativeScore < lowestScoringCandidate.ConservativeScore)
                {
                    lowestScoringCandidate = _electionCandidates[i];
                }
            }
            liberalSupport = 1 - liberalSupport;
            SetPresident(lowestScoringCandidate);
        }
        else
        {
            SetPresident(_nominee);
        }
        // The last argument is true only when the player's nominee ended up as president.
        UIManager.Instance.ElectionNewspaperDialog.Populate(_president, Mathf.CeilToInt(liberalSupport * 100f + 0.4f), _nominee == _president);
        _electionInProgress = false;
        _electionCandidates.Clear();
    }

    /// <summary>
    /// Moves the front sprite to the back and returns it, skipping a sprite equal to the current
    /// president's portrait while more than one sprite remains. For example, deck [A,B,C] with a
    /// president showing A rotates to [B,C,A], moves on to B, rotates to [C,A,B] and returns B. The
    /// deck size never changes, and a one-sprite deck returns its only sprite.
    /// </summary>
    Sprite GetNextPortrait(List<Sprite> portraitDeck)
    {
        Sprite sprite = portraitDeck[0];
        while (portraitDeck.Count > 1)
        {
            portraitDeck.Remove(sprite);
            portraitDeck.Add(sprite);
            if (President == null || President.Portrait != sprite)
            {
                break;
            }
            sprite = portraitDeck[0];
        }
        return sprite;
    }

    /// <summary>
    /// Must stay matched listener for listener with UnsubscribeFromEvents; an unmatched AddListener
    /// keeps adjusting the score after the election ends.
    /// </summary>
    void SubscribeToEvents()
    {
        NeutralPlayer neutralPlayer = PlayerManager.Instance.NeutralPlayer;
        EnemyPlayer enemyPlayer = PlayerManager.Instance.EnemyPlayer;
        HumanPlayer humanPlayer = PlayerManager.Instance.HumanPlayer;

        neutralPlayer.onAidDeliveredToVillage.AddListener(OnAidDeleiveredToVillage);
        neutralPlayer.onTurnStart.AddListener(OnNeutralPlayerTurnStart);
        enemyPlayer.onMineDisarmed.AddListener(OnMineCleared);
        enemyPlayer.onMineExploded.AddListener(OnMineDetonated);
        enemyPlayer.onStructureTakeHit.AddListener(OnStructureTakeHit);
        humanPlayer.onStructureTakeHit.AddListener(OnStructureTakeHit);
        neutralPlayer.onStructureTakeHit.AddListener(OnStructureTakeHit);

        enemyPlayer.onUnitTakeHit.AddListener(OnUnitTakeHit);
        humanPlayer.onUnitTakeHit.AddListener(OnUnitTakeHit);
        enemyPlayer.onUnitPerformedAmbush.AddListener(OnUnitPerformedAmbush);
        humanPlayer.onUnitPerformedAmbush.AddListener(OnUnitPerformedAmbush);
    }

    void UnsubscribeFromEvents()
    {
        NeutralPlayer neutralPlayer = PlayerManager.Instance.NeutralPlayer;
        EnemyPlayer enemyPlayer = PlayerManager.Instance.EnemyPlayer;
        HumanPlayer humanPlayer = PlayerManager.Instance.HumanPlayer;

        neutralPlayer.onAidDeliveredToVillage.RemoveListener(OnAidDeleiveredToVillage);
        neutralPlayer.onTurnStart.RemoveListener(OnNeutralPlayerTurnStart);
        enemyPlayer.onMineDisarmed.RemoveListener(OnMineCleared);
        enemyPlayer.onMineExploded.RemoveListener(OnMineDetonated);
        enemyPlayer.onStructureTakeHit.RemoveListener(OnStructureTakeHit);
        humanPlayer.onStructureTakeHit.RemoveListener(OnStructureTakeHit);
        neutralPlayer.onStructureTakeHit.RemoveListener(OnStructureTakeHit);

        enemyPlayer.onUnitTakeHit.RemoveListener(OnUnitTakeHit);
        humanPlayer.onUnitTakeHit.RemoveListener(OnUnitTakeHit);
        enemyPlayer.onUnitPerformedAmbush.RemoveListener(OnUnitPerformedAmbush);
        humanPlayer.onUnitPerformedAmbush.RemoveListener(OnUnitPerformedAmbush);
    }

    /// <summary>
    /// The IED offensive is always available, the FOB one only if the human player has a
    /// ForwardOperatingBase, and the waterworks one only if the neutral player has Waterworks.
    /// Random.Range with int bounds excludes the upper bound, so each available option is equally
    /// likely.
    /// </summary>
    void LaunchOffensive()
    {
        List<Action> availableActions = new List<Action>();

        if (PlayerManager.Instance.HumanPlayer.HasStructureBehaviour<ForwardOperatingBase>())
        { availableActions.Add(LaunchForwardOperatingBaseOffensive); }

        if (PlayerManager.Instance.NeutralPlayer.HasStructureBehaviour<Waterworks>())
        { availableActions.Add(LaunchWaterworksOffensive); }

        availableActions.Add(LaunchIEDOffensive);

        availableActions[UnityEngine.Random.Range(0, availableActions.Count)].Invoke();
    }

    /// <summary>
    /// If no entry succeeds, no IED offensive is launched.
    /// </summary>
    void LaunchIEDOffensive()
    {
        for (int i = 0; i < _IEDOffensive.Length; i++)
        {
            if (_IEDOffensive[i].TryLaunchOffensive()) { break; }
        }
    }

    void LaunchForwardOperatingBaseOffensive()
    {
        for (int i = 0; i < _FOBOffensive.Length; i++)
        {
            if (_FOBOffensive[i].TryLaunchOffensive()) { break; }
        }
    }

    void LaunchWaterworksOffensive()
    {
        for (int i = 0; i < _waterworksOffensive.Length; i++)
        {
            if (_waterworksOffensive[i].TryLaunchOffensive()) { break; }
        }
    }

    /// <summary>
    /// The HandleEvent overloads differ only in the context object passed to GetEventAdjustment;
    /// each sums the adjustments of every matching handler into _baseVotingScore.
    /// </summary>
    void HandleEvent(ElectionEventHandlerType eventType)
    {
        for (int i = 0; i < _handlers.Length; i++)
        {
            if (_handlers[i].EventType == eventType)
            {
                _baseVotingScore += _handlers[i].GetEventAdjustment();
            }
        }
    }
    void HandleEvent(ElectionEventHandlerType eventType, Unit unit)
    {
        for (int i = 0; i < _handlers.Length; i++)
        {
            if (_handlers[i].EventType == eventType)
            {
                _baseVotingScore += _handlers[i].GetEventAdjustment(unit);
            }
        }
    }
    void HandleEvent(ElectionEventHandlerType eventType, Structure structure)
    {
        for (int i = 0; i < _handlers.Length; i++)
        {
            if (_handlers[i].EventType == eventType)
            {
                _baseVotingScore += _handlers[i].GetEventAdjustment(structure);
            }
        }
    }
    void HandleEvent(ElectionEventHandlerType eventType, Mine mine)
    {
        for (int i = 0; i < _handlers.Length; i++)
        {
            if (_handlers[i].EventType == eventType)
            {
                _baseVotingScore += _handlers[i].GetEventAdjustment(mine);
            }
        }
    }

    /// <summary>
    /// Runs each neutral turn during an election: each village can add both the highway and the
    /// waterworks adjustment. These are applied before the result check, so the final turn's
    /// bonuses count.
    /// </summary>
    void OnNeutralPlayerTurnStart()
    {
        Village[] villages = PlayerManager.Instance.NeutralPlayer.GetStructureBehaviours<Village>();
        for (int i = 0; i < villages.Length; i++)
        {
            if (villages[i].IsConnectedToHighway) { HandleEvent(ElectionEventHandlerType.ForEachVillageConnectedToHighway); }
            if (villages[i].HasFunctionalWaterworks) { HandleEvent(ElectionEventHandlerType.ForEachWaterworksFunctional); }
        }

        // Uses >= rather than == so a result turn that was skipped past is still evaluated.
        if (PlayerManager.Instance.NeutralPlayer.CurrentTurn >= _resultTurn)
        {
            EvaluateElectionResult(villages);
        }
    }

    void OnAidDeleiveredToVillage(Village village)
    {
        HandleEvent(ElectionEventHandlerType.OnAidDeleiveredToVillage);
    }

    void OnMineCleared(Mine mine)
    {
        HandleEvent(ElectionEventHandlerType.OnMineCleared, mine);
    }

    void OnMineDetonated(Mine mine)
    {
        HandleEvent(ElectionEventHandlerType.OnMineDetonated, mine);
    }

    /// <summary>
    /// Hits count toward the score only when they leave the structure dead.
    /// </summary>
    void OnStructureTakeHit(Structure structure, CellObject source)
    {
        if (structure.Health.IsDead) { HandleEvent(ElectionEventHandlerType.OnStructureDestroyed, structure); }
    }

    void OnUnitPerformedAmbush(Unit unit)
    {
        HandleEvent(ElectionEventHandlerType.OnUnitPerformedAmbush, unit);
    }

    /// <summary>
    /// A killing hit counts twice, once as a hit and once as a kill.
    /// </summary>
    void OnUnitTakeHit(Unit unit, CellObject source)
    {
        HandleEvent(ElectionEventHandlerType.OnUnitTakeHit, unit);
        if (unit.Health.IsDead) { HandleEvent(ElectionEventHandlerType.OnUnitKilled, unit); }
    }

    /// <summary>
    /// Stores assets by name so Load can resolve them against the serialized arrays. The
    /// president's portrait name is written whenever there is a president. Candidate lists are
    /// written only mid-election, and the nominee is written as an empty string when there is none.
    /// </summary>
    public string Save()
    {
        ElectionSaveData electionData = new ElectionSaveData();
        electionData.baseVotingScore = _baseVotingScore;
        electionData.electionsHeld = _electionsHeld;
        electionData.electionInProgress = _electionInProgress;

        if (President != null)
        {
            electionData.president = President.name;
            electionData.presidentPortrait = President.Portrait.name;
        }
        else
        {
            electionData.president = string.Empty;
        }
        electionData.liberalDeck = _liberalDeck.ConvertAll(e => e.name);
        electionData.liberalPortraitDeck = _liberalPortraitDeck.ConvertAll(e => e.name);
        electionData.conservativeDeck = _conservativeDeck.ConvertAll(e => e.name);
        electionData.conservativePortraitDeck = _conservativePortraitDeck.ConvertAll(e => e.name);

        if (_electionCandidates.Count > 0)
        {
            electionData.electionCandidates = _electionCandidates.ConvertAll(c => c.name);
            electionData.electionCandidatePortraits = _electionCandidates.ConvertAll(c => c.Portrait.name);
        }

        if (_nominee != null)
        {
            electionData.playerNominee = _nominee.name;
        }
        else
        {
            electionData.playerNominee = string.Empty;
        }
        return JsonUtility.ToJson(electionData);
    }

    /// <summary>
    /// Resolves saved names against _candidates and the portrait arrays. A president portrait found
    /// in neither array throws, while a president name matching no candidate leaves the president
    /// unset. Deck names that match nothing become null entries through Find.
    /// </summary>
    public void Load(SaveData saveData)
    {
        ElectionSaveData electionData = JsonUtility.FromJson<ElectionSaveData>(saveData.customData);
        _baseVotingScore = electionData.baseVotingScore;
        _electionsHeld = electionData.electionsHeld;
        _electionInProgress = electionData.electionInProgress;

        List<ElectionCandidate> candidates = new List<ElectionCandidate>(_candidates);
        if (!string.IsNullOrEmpty(electionData.president))
        {
            ElectionCandidate candidate;
            if (candidates.TryFind(e => e.name == electionData.president, out candidate))
            {
                Sprite portrait;
                if (!_liberalPortraits.TryFind(s => s.name == electionData.presidentPortrait, out portrait) &&
                    !_conservativePortraits.TryFind(s => s.name == electionData.presidentPortrait, out portrait))
                {
                    throw new UnityException();
                }
                candidate.Portrait = portrait;
                SetPresident(candidate);
            }
        }
        // Liberal portrait names are resolved against liberal sprites only. The list is then
        // widened with conservative sprites, because candidate portraits may come from either
        // side.
        List<Sprite> portraits = new List<Sprite>(_liberalPortraits);
        _liberalDeck = electionData.liberalDeck.ConvertAll(n => candidates.Find(c => c.name == n));
        _liberalPortraitDeck = electionData.liberalPortraitDeck.ConvertAll(n => portraits.Find(p => p.name == n));
        portraits.AddRange(_conservativePortraits);
        _conservativeDeck = electionData.conservativeDeck.ConvertAll(n => candidates.Find(c => c.name == n));
        _conservativePortraitDeck = electionData.conservativePortraitDeck.ConvertAll(n => portraits.Find(p => p.name == n));
        _electionCandidates = electionData.electionCandidates.ConvertAll(n => candidates.Find(c => c.name == n));
        List<Sprite> candidatePortraits = electionData.electionCandidatePortraits.ConvertAll(n => portraits.Find(p => p.name == n));
        // Relies on the candidate and portrait lists having been saved together, index for index.
        for (int i = 0; i < _electionCandidates.Count; i++)
        {
            _electionCandidates[i].Portrait = candidatePortraits[i];
        }
        // A nominee name that matches no candidate leaves _nominee null.
        if (electionData.playerNominee != null)
        {
            _nominee = candidates.Find(c => electionData.playerNominee.Equals(c.name));
        }
    }

    /// <summary>
    /// Event listeners are not part of the saved data, so an election saved in progress gets its
    /// UI, subscriptions and timeline notice rebuilt here.
    /// </summary>
    public void OnWasLoaded()
    {
        if (_electionInProgress)
        {
            SetupElection();
        }
    }
    #endregion

    #region SubClasses
    /// <summary>
    /// JSON shape written by Save and read by Load through JsonUtility; every asset reference is
    /// held as its name.
    /// </summary>
    [Serializable]
    public class ElectionSaveData
    {
        public int baseVotingScore;
        public int electionsHeld;
        public bool electionInProgress;
        public string president;
        public string presidentPortrait;
        public List<string> liberalDeck;
        public List<string> liberalPortraitDeck;
        public List<string> conservativeDeck;
        public List<string> conservativePortraitDeck;
        public List<string> electionCandidates;
        public List<string> electionCandidatePortraits;
        public string playerNominee;

    }
    #endregion
}
