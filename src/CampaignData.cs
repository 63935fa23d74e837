/*
 * Inspector-authored asset for one campaign: its Campaign value, ordered levels, award conditions
 * and display text, read through getters. The list getters refill a caller's list, and lookups
 * return -1 or null when nothing matches. Two context-menu actions on the awards field either sort
 * the awards by type or copy a tab-separated summary of them to the clipboard.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System;

[CreateAssetMenu(menuName = "Insurgency/CampaignData")]
public class CampaignData : ScriptableObject
{   
    [SerializeField] private Campaign _campaign;

    /// <summary>
    /// A level's position here is the index that GetLevelIndex returns and the indexer accepts.
    /// </summary>
    [SerializeField] private LevelData[] _levels;

    [ContextMenuItem("Sort", "SortAwards")]
    [ContextMenuItem("Pull", "PullAwards")]
    [SerializeField] private AwardCondition[] _awards;

    [SerializeField] private string _title;

    [SerializeField] private string _subtitle;

    [SerializeField] private string _description;

    public Campaign Campaign
    {
        get
        {
            return _campaign;
        }
    }

    public LevelData this[int index]
    {
        get
        {
            return _levels[index];
        }
    }

    public int AwardCount
    {
        get
        {
            return _awards.Length;
        }
    }

    public string Title
    {
        get
        {
            return _title;
        }
    }

    public string Subtitle
    {
        get
        {
            return _subtitle;
        }
    }

    public string Description
    {
        get
        {
            return _description;
        }
    }

    /// <summary>
    /// Clears result first, so it ends up holding exactly the levels in array order, and changing
    /// the list leaves the asset's array untouched.
    /// </summary>
    public void GetLevels(List<LevelData> result)
    {
        result.Clear();
        result.AddRange(_levels);
    }

    public void GetAwards(List<AwardCondition> result)
    {
        result.Clear();
        result.AddRange(_awards);
    }

    public int GetLevelIndex(LevelData level)
    {
        for (int i = 0; i < _levels.Length; i++)
        {
            if (_levels[i] == level)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// First match wins, so any award types duplicated after the first are unreachable.
    /// </summary>
    public AwardCondition FindAwardCondition(AwardType awardType)
    {
        for (int i = 0; i < _awards.Length; i++)
        {
            if (_awards[i].AwardType == awardType)
            {
                return _awards[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Invoked from the awards field's context menu; it sorts the array in place, ascending by
    /// AwardType.
    /// </summary>
    private void SortAwards()
    {
        Array.Sort(_awards, (AwardCondition a, AwardCondition b) => { return a.AwardType.CompareTo(b.AwardType); });
    }

    private void PullAwards()
    {
        StringBuilder awardClipBuilder = new StringBuilder();

        int assets = 0;

        foreach (var award in _awards)
        {
            // A type name that differs from the asset name is only logged, pinging the asset; that
            // award's row is still written.
            if (award.AwardType.ToString() != award.name)
            {
                Debug.LogFormat(award, "{0} {1}", award.AwardType.ToString(), award.name); 
            }

            assets++;

            awardClipBuilder.AppendFormat("{0}\t\"{1}\"\t\"{2}\n{3}\"\t\"Client\"\t\"\"\t\"{4}.jpg\"\t\"U_{4}.jpg\"\n",
                                           (int)award.AwardType,
                                           award.AwardType,
                                           award.AwardTitle,
                                           award.AwardDescription,
                                           award.AwardIcon.name);
        }

        GUIUtility.systemCopyBuffer = awardClipBuilder.ToString();
    }
}
