/*
 * Holds a player's persistent profile: surname, rank and rank points, awards in the order earned,
 * progress per campaign and named integer metrics. Unity cannot serialize the metrics dictionary,
 * so OnBeforeSerialize copies it into parallel key and value lists and OnAfterDeserialize rebuilds
 * it from them. ValidateProfile fills a missing surname from Steam and pads progress to one entry
 * per Campaign value. The progress methods index that list by campaign, so the entries must exist
 * first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ProfileData : ISerializationCallbackReceiver
{
    public const int MIN_CAMPAIGN_PROGRESS = 0;

    [SerializeField] private string _surname;
    [SerializeField] private Rank _rank;
    [SerializeField] private int _rankPoints;
    [SerializeField] private int _seenCount;
    /// <summary>
    /// Indexed by the Campaign enum's integer value; ValidateProfile and ResetCampaign grow it as
    /// needed.
    /// </summary>
    [SerializeField, EnumIndexed(typeof(Campaign))] private List<int> _campaignProgress;

    [SerializeField]
    private List<AwardType> _awards = new List<AwardType>();

    [SerializeField]
    private List<string> _metricKeys = new List<string>();

    [SerializeField]
    private List<int> _metricValues = new List<int>();
    /// <summary>
    /// Runtime copy of the metrics, rebuilt from the two serialized lists.
    /// </summary>
    private Dictionary<string, int> _metrics = new Dictionary<string, int>();


    public string Surname
    {
        get { return _surname; }
    }

    public Rank Rank
    {
        get { return _rank; }
    }

    public int RankPoints
    {
        get { return _rankPoints; }
    }

    public int SeenCount
    {
        get { return _seenCount; }
    }

    public List<int> CampaignProgress
    {
        get { return _campaignProgress; }
    }

    public void ValidateProfile()
    {
        if (string.IsNullOrEmpty(_surname) && SteamManager.Initialized)
        {
            _surname = Steamworks.SteamFriends.GetPersonaName();
        }

        if (_campaignProgress == null)
        {
            _campaignProgress = new List<int>();
        }

        // Entries beyond the enum's value count are left untouched, and existing entries below the
        // minimum are raised to it.
        int campaignCount = Enum.GetValues(typeof(Campaign)).Length;
        for (int i=0; i< campaignCount; i++)
        {
            if(_campaignProgress.Count <= i)
            {
                _campaignProgress.Add(MIN_CAMPAIGN_PROGRESS);
            }
            else
            {
                _campaignProgress[i] = Mathf.Max(_campaignProgress[i], MIN_CAMPAIGN_PROGRESS);
            }
        }
    }

    public bool HasAward(AwardType awardType)
    {
        return GetAwardOrder(awardType) > 0;
    }

    /// <summary>
    /// Returns the award's 1-based position in earn order, or 0 when absent, which is why HasAward
    /// tests for greater than zero.
    /// </summary>
    public int GetAwardOrder(AwardType awardType)
    {
        for (int i = 0; i < _awards.Count; i++)
        {
            if (_awards[i] == awardType)
            {
                return i + 1;
            }
        }

        return 0;
    }

    /// <summary>
    /// Returns false for an award already held. For a new award, if Steam is initialized and the
    /// achievement named after the enum value reads as not yet unlocked, it is set and the stats
    /// are stored.
    /// </summary>
    public bool AddAward(AwardType awardType)
    {
        if (!HasAward(awardType))
        {
            _awards.Add(awardType);

            if (SteamManager.Initialized
                && Steamworks.SteamUserStats.GetAchievement(awardType.ToString(), out bool isAchieved)
                && !isAchieved)
            {
                Steamworks.SteamUserStats.SetAchievement(awardType.ToString());
                Steamworks.SteamUserStats.StoreStats();
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Adds the points, then scans rankScores from the highest index down to 1 and takes the first
    /// threshold met, so index i maps to Rank value i and index 0 is never checked. E.g. with
    /// scores {0, 100, 300}, a total of 250 gives Rank value 1, and totals below every threshold
    /// fall back to SecondLieutenant.
    /// </summary>
    public bool AddRankPoints(int points, int[] rankScores)
    {
        if (points > 0)
        {
            _rankPoints += points;

            Rank newRank = Rank.SecondLieutenant;

            for (int i = rankScores.Length - 1; i > 0; i--)
            {
                if (_rankPoints >= rankScores[i])
                {
                    newRank = (Rank)i;
                    break;
                }
            }

            _rank = newRank;
            return true;
        }

        return false;
    }

    public void ClearMetric(string key)
    {
        if (_metrics.ContainsKey(key))
        {
            _metrics.Remove(key);
        }
    }

    /// <summary>
    /// Adds to an existing metric or creates it with the given value, and returns the resulting
    /// total.
    /// </summary>
    public int IncreaseMetric(string key, int value)
    {
        if (_metrics.TryGetValue(key, out int metric))
        {
            metric += value;
            _metrics[key] = metric;

            return metric;
        }

        _metrics.Add(key, value);
        return value;
    }

    /// <summary>
    /// Keeps the larger value and returns true whenever it stores one, including the first value
    /// for a key.
    /// </summary>
    public bool StoreMaxMetric(string key, int value)
    {
        if (_metrics.TryGetValue(key, out int metric))
        {
            if(value > metric)
            {
                _metrics[key] = value;
                return true;
            }

            return false;
        }

        _metrics.Add(key, value);
        return true;
    }

    public int GetMetric(string key)
    {
        if (_metrics.TryGetValue(key, out int metric))
        {
            return metric;
        }

        // -1 marks a missing key, so callers see the same result as for a stored -1.
        return -1;
    }

    public void OnBeforeSerialize()
    {
        _metricKeys.Clear();
        _metricValues.Clear();

        foreach(var metric in _metrics)
        {
            _metricKeys.Add(metric.Key);
            _metricValues.Add(metric.Value);
        }
    }

    /// <summary>
    /// Pairs keys and values by index; OnBeforeSerialize writes both lists in step.
    /// </summary>
    public void OnAfterDeserialize()
    {
        _metrics.Clear();

        for(int i=0; i< _metricKeys.Count; i++)
        {
            _metrics.Add(_metricKeys[i], _metricValues[i]);
        }
    }

    /// <summary>
    /// Returns true only when the stored surname actually changes.
    /// </summary>
    public bool SetSurname(string value)
    {
        if(string.Compare(_surname, value) != 0)
        {
            _surname = value;
            return true;
        }

        return false;
    }

    public void SetAllAwardsAsSeen()
    {
        // Awards earned later push _awards.Count above this count, which lets the difference be
        // treated as unseen.
        _seenCount = _awards.Count;
    }

    public bool SetCampaignProgress(Campaign campaign, int lastLevel)
    {
        // Progress only ever rises here, and the campaign's entry must already exist.
        if (lastLevel > _campaignProgress[(int)campaign])
        {
            _campaignProgress[(int)campaign] = lastLevel;
            return true;
        }

        return false;
    }

    public bool CheckCampaignProgress(Campaign campaign, int testLevel)
    {
        return _campaignProgress[(int)campaign] >= testLevel;
    }

    public void ResetCampaign(CampaignData campaignData)
    {
        int campaignIndex = (int)campaignData.Campaign;

        // Pads the list up to this campaign's index before resetting it, so the reset also works
        // on a profile that was never validated.
        while (campaignIndex >= _campaignProgress.Count)
        {
            _campaignProgress.Add(MIN_CAMPAIGN_PROGRESS);
        }

        _campaignProgress[campaignIndex] = MIN_CAMPAIGN_PROGRESS;
    }
}
