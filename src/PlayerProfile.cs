/*
 * Keeps the player's lasting profile (surname, rank, rank points, awards, metrics, campaign
 * progress) as a ProfileData object stored as JSON under one PlayerPrefs key, loaded in Awake and
 * written back after most changes and on destroy. It listens to GameManager's game start and game
 * over events. On start, every campaign award condition whose award the profile does not yet hold
 * is registered as pending. On game over, each pending condition sees the outcome and is
 * deregistered, and rank points are granted from casualties and the result. Each Save raises
 * onProfileChanged and marks the uniform texture dirty, so the next RefreshUniformTexture rebuilds
 * it in an additively loaded scene instead of reading the cached image file.
 */
using Steamworks;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class PlayerProfile : SingletonBehaviour<PlayerProfile>
{
    public const string PlayerPrefsKey = "player_profile_save_data";

    public class UniformTextureEvent : UnityEvent<Texture> { }
    public class AwardEvent : UnityEvent<AwardType> { }

    /// <summary>
    /// Rank points added for a win, a decisive win, a political defeat and any other defeat;
    /// AwardRankPoints adds exactly one of these per game.
    /// </summary>
    [SerializeField] private int _victoryPoints = 10;
    [SerializeField] private int _decisiveVictoryPoints = 15;
    [SerializeField] private int _politicalDefeatPoints;
    [SerializeField] private int _defeatPoints = 3;
    /// <summary>
    /// Caps the casualty bonus: with 20 enemy and 4 human casualties the margin of 16 is clamped to
    /// 15 at the default value.
    /// </summary>
    [SerializeField] private int _maxCasualtyPoints = 15;
    /// <summary>
    /// Both arrays are indexed by the Rank value; _rankScores holds the point threshold at which
    /// each rank starts, which GetRankProgress reads and AddRankPoints receives.
    /// </summary>
    [SerializeField, EnumIndexed(typeof(Rank))] private int[] _rankScores;
    [SerializeField, EnumIndexed(typeof(Rank))] private string[] _rankNames;
    /// <summary>
    /// Scene loaded additively by RefreshUniform when the uniform texture has to be rebuilt.
    /// </summary>
    [SerializeField] SceneReference _uniformScene;

    public AwardEvent onAwardAchieved = new AwardEvent();
    public UnityEvent onProfileChanged = new UnityEvent();
    public UniformTextureEvent onUniformTextureUpdated = new UniformTextureEvent();

    public string Surname
    {
        get { return _profileData.Surname; }
    }

    public Rank Rank
    {
        get { return _profileData.Rank; }
    }

    public string RankName
    {
        // Falls back to Rookie when the rank's index has no configured name.
        get { return ((int)_profileData.Rank < _rankNames.Length) ? _rankNames[(int)_profileData.Rank] : "Rookie"; }
    }

    private ProfileData _profileData;

    /// <summary>
    /// Set by Load and Save and cleared only after a successful rebuild; _isRefreshingUniform stops
    /// a second coroutine from starting while one runs.
    /// </summary>
    private bool _uniformTextureDirty;
    private bool _isRefreshingUniform;

    /// <summary>
    /// Conditions registered for the current game; a condition is added only while its award is not
    /// yet held and is never added twice.
    /// </summary>
    private List<AwardCondition> _pendingAwards;
    
    public override void Awake()
    {
        base.Awake();

        // Created before OnGameStart can run below, since it adds to this list.
        _pendingAwards = new List<AwardCondition>();
        Load();

        GameManager gm = GameManager.Instance;
        gm.onGameStart.AddListener(OnGameStart);
        gm.onGameOver.AddListener(OnGameOver);
        if (gm.HasGameBeenStarted)
        {
            // we may have missing awards from the previous gameplay
            // so, we have to create it again
            OnGameStart();
        }
    }

    public override void OnDestroy()
    {
        Save();
        ClearPendingAwards();

        base.OnDestroy();

        // Guarded because GameManager may already be gone when this object is torn down.
        if (GameManager.HasInstance)
        {
            GameManager.Instance.onGameOver.RemoveListener(OnGameOver);
            GameManager.Instance.onGameStart.RemoveListener(OnGameStart);
        }
    }

    public bool HasAward(AwardType awardType)
    {
        return _profileData.HasAward(awardType);
    }

    public bool HasSeenAward(AwardType awardType)
    {
        // An award counts as seen once SeenCount reaches its order: an award with order 3 is seen
        // when SeenCount is 3 or more.
        return GetAwardOrder(awardType) <= _profileData.SeenCount;
    }

    public int GetAwardOrder(AwardType awardType)
    {
        return _profileData.GetAwardOrder(awardType);
    }

    public bool AchieveAward(AwardType awardType)
    {
        // Listeners are told and the profile saved only when AddAward reports a change; the return
        // value passes that result on.
        if (_profileData.AddAward(awardType))
        {
            onAwardAchieved.Invoke(awardType);
            Save();

            return true;
        }

        return false;
    }

    public void AddPendingAward(AwardCondition awardCondition)
    {
        // Skips conditions whose award is already held or that are already pending, so OnRegister
        // runs once per pending entry.
        if (!_profileData.HasAward(awardCondition.AwardType) && !_pendingAwards.Contains(awardCondition))
        {
            _pendingAwards.Add(awardCondition);
            awardCondition.OnRegister();
        }
    }

    public void ApplyPendingAward(AwardCondition awardCondition)
    {
        if (_pendingAwards.Contains(awardCondition))
        {
            // Removing before OnDeregister and AchieveAward means a second call for the same
            // condition does nothing.
            _pendingAwards.Remove(awardCondition);

            awardCondition.OnDeregister();
            AchieveAward(awardCondition.AwardType);
        }
    }

    public void ClearMetric(string key)
    {
        _profileData.ClearMetric(key);
        Save();
    }

    public int GetMetric(string key)
    {
        return _profileData.GetMetric(key);
    }

    public int IncreaseMetric(string key, int value)
    {
        // Returns the metric's new total, which VictoryCount compares against its target.
        int metric = _profileData.IncreaseMetric(key, value);
        Save();
        return metric;
    }

    public void StoreMaxMetric(string key, int value)
    {
        if (_profileData.StoreMaxMetric(key, value))
        {
            Save();
        }
    }

    public void RefreshUniformTexture()
    {
        // Refuses while a refresh is running or while the object is inactive, since Unity cannot
        // start a coroutine on an inactive GameObject.
        if (!_isRefreshingUniform && gameObject.activeInHierarchy)
        {
            StartCoroutine(RefreshUniform());
        }
    }

    public void SetAllAwardsAsSeen()
    {
        // Not saved here; the change is written out by the next Save.
        _profileData.SetAllAwardsAsSeen();
    }

    public void SetSurname(string value)
    {
        // The name is trimmed before storing, and the profile is saved only if SetSurname reports
        // a change.
        if (_profileData.SetSurname(value.Trim()))
        {
            Save();
        }
    }

    public void SetCampaignProgress(Campaign campaign, int lastLevel)
    {
        if (_profileData.SetCampaignProgress(campaign, lastLevel))
        {
            Save();
        }
    }

    public bool CheckCampaignProgress(Campaign campaign, int testLevel)
    {
        return _profileData.CheckCampaignProgress(campaign, testLevel);
    }

    public float GetRankProgress()
    {
        int rankIndex = (int)_profileData.Rank;
        int rankIndexNext = rankIndex + 1;

        // The top rank has no next threshold, so progress is reported as full.
        if (rankIndexNext >= _rankScores.Length)
        {
            return 1f;
        }

        // Fraction of the way from this rank's threshold to the next: with thresholds 100 and 250
        // and 175 points it gives 75 / 150 = 0.5.
        return (float)(_profileData.RankPoints - _rankScores[rankIndex])
            / (float)(_rankScores[rankIndexNext] - _rankScores[rankIndex]);
    }

    private void ClearPendingAwards()
    {
        for (int i = 0; i < _pendingAwards.Count; i++)
        {
            _pendingAwards[i].OnDeregister();
        }

        _pendingAwards.Clear();
    }

    private IEnumerator RefreshUniform()
    {
        _isRefreshingUniform = true;

        // A clean texture is reused from the file at UniformSceneManager.UniformPath; a dirty
        // texture or a missing file falls through to rebuilding from the scene.
        if (!_uniformTextureDirty)
        {
            string uniformFile = UniformSceneManager.UniformPath;

            if (File.Exists(uniformFile))
            {
                byte[] texBuffer = File.ReadAllBytes(uniformFile);

                // LoadImage replaces the 2x2 placeholder with the image's real size.
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(texBuffer);

                onUniformTextureUpdated.Invoke(tex);
                // The flag must be cleared on this early exit too, or every later refresh would be
                // refused.
                _isRefreshingUniform = false;
                yield break;
            }
        }

        var loadOperation = _uniformScene.LoadAsync(LoadSceneMode.Additive);

        while (!loadOperation.isDone)
        {
            yield return null;
        }

        // If the loaded scene brings no UniformSceneManager, the texture stays dirty and no event
        // fires, but the scene is still unloaded.
        if (UniformSceneManager.HasInstance)
        {
            Texture tex = UniformSceneManager.Instance.RefreshUniform();
            _uniformTextureDirty = false;

            onUniformTextureUpdated.Invoke(tex);
        }

        SceneManager.UnloadSceneAsync(_uniformScene.Name);

        _isRefreshingUniform = false;
    }

    public void ResetCampaign(CampaignData campaignData)
    {
        _profileData.ResetCampaign(campaignData);
        Save();
    }

    private void Load()
    {
        // A missing key, an empty string or JSON that yields null all end in a fresh ProfileData,
        // which is validated just like a loaded one.
        _profileData = null;

        if (PlayerPrefs.HasKey(PlayerPrefsKey))
        {
            string data = PlayerPrefs.GetString(PlayerPrefsKey);

            if (!string.IsNullOrEmpty(data))
            {
                _profileData = JsonUtility.FromJson<ProfileData>(data);
            }
        }

        if (_profileData == null)
        {
            _profileData = new ProfileData();
        }

        _profileData.ValidateProfile();

        NotifyProfileChanged();
    }

    private void NotifyProfileChanged()
    {
        // Any load or save marks the uniform texture dirty, so the next refresh rebuilds it
        // instead of reading the cached file.
        _uniformTextureDirty = true;
        onProfileChanged.Invoke();
    }

    private void Save()
    {
        string data = JsonUtility.ToJson(_profileData);
        PlayerPrefs.SetString(PlayerPrefsKey, data);

        NotifyProfileChanged();
    }

    private void OnGameStart()
    {
        // Registers the campaign's award conditions using the same held-or-pending test as
        // AddPendingAward.
        List<AwardCondition> awards = new List<AwardCondition>();
        GameManager.Instance.CampaignData.GetAwards(awards);

        for (int i = 0; i < awards.Count; i++)
        {
            AwardCondition awardCondition = awards[i];

            if (!_profileData.HasAward(awardCondition.AwardType) && !_pendingAwards.Contains(awardCondition))
            {
                _pendingAwards.Add(awardCondition);
                awardCondition.OnRegister();
            }
        }
    }

    private void OnGameOver(ScenarioStatus outcome)
    {
        // Walks from the end, so if a condition's OnGameOver removes itself through
        // ApplyPendingAward, the entries still to visit keep their indices.
        for (int i = _pendingAwards.Count - 1; i >= 0; i--)
        {
            AwardCondition pendingAward = _pendingAwards[i];
            pendingAward.OnGameOver(outcome);
            pendingAward.OnDeregister();
        }

        // Tutorial levels give no rank points, but the profile is still saved.
        if (!GameManager.Instance.LevelData.IsTutorial)
        {
            AwardRankPoints(outcome);
        }

        Save();
    }

    private void AwardRankPoints(ScenarioStatus outcome)
    {
        int humanCasualties = 0;
        int enemyCasualties = 0;

        // Sums the recorded casualties of every army type that counts as human and of every army
        // type that counts as enemy.
        ArmyType[] armyTypes = (ArmyType[])System.Enum.GetValues(typeof(ArmyType));
        for (int i = 0; i < armyTypes.Length; i++)
        {
            if (armyTypes[i].IsHuman())
            {
                humanCasualties += History.Instance.GetCasualtyCount(armyTypes[i]);
            }

            if (armyTypes[i].IsEnemy())
            {
                enemyCasualties += History.Instance.GetCasualtyCount(armyTypes[i]);
            }
        }

        // The margin of enemy over human casualties, never below zero: 8 enemy and 12 human
        // casualties give 0.
        int points = Mathf.Clamp(enemyCasualties - humanCasualties, 0, _maxCasualtyPoints);

        // Exactly one outcome bonus is added: decisive or normal victory for Completed, else the
        // political defeat value if a PoliticalDefeat instance reports one, else the plain defeat
        // value.
        if (outcome == ScenarioStatus.Completed)
        {
            if (PlayerManager.Instance.HumanPlayer.QualifiesForDecisiveVictory)
            {
                points += _decisiveVictoryPoints;
            }
            else
            {
                points += _victoryPoints;
            }
        }
        else if (PoliticalDefeat.HasInstance && PoliticalDefeat.Instance.IsPoliticalDefeat)
        {
            points += _politicalDefeatPoints;
        }
        else
        {
            points += _defeatPoints;
        }

        AwardRankPoints(points);
    }

    private void AwardRankPoints(int points)
    {
        // The thresholds are passed along with the points; the profile is saved only when
        // AddRankPoints reports a change.
        if (_profileData.AddRankPoints(points, _rankScores))
        {
            Save();
            NotifyProfileChanged();
        }
    }
}
