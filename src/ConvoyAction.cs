/*
 * Joins units into a single-file convoy whose links are held by each unit's FollowAction, with
 * every ConvoyAction reading its leader and follower through that component. Clicking a unit makes
 * that unit's ConvoyAction append this one at the tail of its chain, and the execution routine
 * then gives this unit a mission to move to its leader's trail cell and follow it. The unit that
 * appends a follower recomputes traversal rates as the lowest value per entry across itself and
 * the units behind the head, and hands them out through GetTraversalRatesOverride. When a unit
 * leaves, its neighbours are relinked, and an interrupt on one unit interrupts all the others in
 * the chain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Retro.Collections;

/// <summary>
/// The attribute guarantees the FollowAction that Awake fetches, since every leader and follower
/// property below delegates to it.
/// </summary>
[RequireComponent(typeof(FollowAction))]
public class ConvoyAction : TargetableUnitAction, ITraversalRateOverride, IOmissionSource, IFollowListener, IInterruptListener
{
    private FollowAction _followAction;

    /// <summary>
    /// The FollowAction component used to manage following behaviors.
    /// </summary>
    public FollowAction FollowAction { get { return _followAction; } }

    public bool HasLeader { get { return _followAction.HasLeader; } }
    /// <summary>
    /// Resolves the neighbouring link to its ConvoyAction, so it yields null both when there is no
    /// leader and when the leader has no ConvoyAction.
    /// </summary>
    public ConvoyAction Leader { get { return _followAction.HasLeader ? _followAction.Leader.GetComponent<ConvoyAction>() : null; } }
    
    public bool HasFollower { get { return _followAction.HasFollower; } }
    public ConvoyAction Follower { get { return _followAction.HasFollower ? _followAction.Follower.GetComponent<ConvoyAction>() : null; } }

    
    public bool IsLeader { get { return _followAction.IsLeader; } }
    public bool IsFollower { get { return _followAction.IsFollower; } }
    
    /// <summary>
    /// Null until AddFollower computes it, and reset to null again whenever the chain has no units
    /// behind its head.
    /// </summary>
    private int[] _traversalRates;
    
    private List<Cell> _trail;
    private int _trailIndex;
    
    private bool _isInConvoy;
    
    public override string GetTooltipText()
    {
        return "Join a convoy";
    }
    
    public override bool ShowButton
    {
        get { return false; }
    }
    
    private void Awake()
    {
        _followAction = GetComponent<FollowAction>();
    }
    
    
    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);
    }
    
    public override ITargetable GetTargetAtCell(Cell targetCell)
    {                
        // Only a unit sharing this unit's primary occupancy type and carrying its own ConvoyAction
        // can be targeted.
        if (targetCell.HasUnit(Unit.PrimaryOccupancyType))
        {
            Unit unit = targetCell.GetUnit(Unit.PrimaryOccupancyType);
            if (unit.HasComponent<ConvoyAction>())
            {
                return unit;
            }
        }

        return null;
    }

    protected override IEnumerator ExecutionRoutine(ITargetable target)
    {       
        if (!(target is Unit))
        {
            yield break;
        }

        ConvoyAction leader = null;
        // A unit already following keeps its current leader rather than switching to the clicked
        // unit.
        if (this.Leader != null)
        {
            leader = Leader;
        }
        else
        {
            leader = (target as Unit).GetComponent<ConvoyAction>();
            Debug.Log(leader);


            if (leader == null)
            {
                yield break;
            }
        }

        Cell followCell = leader.FollowAction.TrailCell;

        UnitMission mission = new UnitMission(_unit);
        // The move step is skipped when the leader has no trail cell, but the follow command is
        // queued either way.
        if (followCell != null)
        {
            mission.AddCommand(new TargetableUnitActionCommand(this.Unit.MoveAction, followCell));
        }

        mission.AddCommand(new TargetableUnitActionCommand(this.FollowAction, followCell));
        _unit.AI.StartMission(mission);

        // If this unit was selected, the selection passes to the head of the convoy and its convoy
        // action.
        if (SingletonBehaviour<SelectionManager>.Instance.SelectedObject == this.Unit.SelectableObject)
        {
            SingletonBehaviour<SelectionManager>.Instance.SelectObject(GetConvoyLeader().Unit.SelectableObject);
            SingletonBehaviour<SelectionManager>.Instance.SelectUnitAction(GetConvoyLeader());
        }
    }
    

    public override void OnTargetClicked(ITargetable target)
    {            
        base.OnTargetClicked(target);
        
        if (!(target is Unit))
        {
            return;
        }
        
        Debug.Log(target);
        ConvoyAction convoy = (target as Unit).GetComponent<ConvoyAction>();
        Debug.Log(convoy);

        if (convoy == null)
        {
            return;
        }
         
        // The link is made on the clicked unit's convoy, so the traversal rates are recomputed on
        // that unit, not on this one.
        convoy.AddFollower(this);
        
    }


    /// <summary>
    /// Returns the leader of the convoy.
    /// </summary>
    private ConvoyAction GetConvoyLeader()
    {
        // Walks Leader links upward until a unit with no leader is found; a unit on its own
        // returns itself.
        ConvoyAction action = this;
        while (action != null)
        {
            if (action.Leader == null)
            {
                break;
            }

            action = action.Leader;
        }

        return action;
    }

    /// <summary>
    /// Collects the followers behind this action.
    /// </summary>
    private void GetMyFollowers(List<ConvoyAction> followers)
    {
        // Clear the current list.
        followers.Clear();

        // Accumulate the followers.
        ConvoyAction action = this.Follower;
        while (action != null)
        {
            followers.Add(action);
            action = action.Follower;
        }
    }

    /// <summary>
    /// Returns the convoy.
    /// </summary>
    private void GetConvoy(List<ConvoyAction> followers)
    {
        // Clear the current list.
        followers.Clear();

        // Accumulate the followers.
        ConvoyAction action = GetConvoyLeader();
        if (action != null)
        {
            // The list holds only the units behind the head, not the head itself.
            action.GetMyFollowers(followers);
        }
    }

    /// <summary>
    /// Returns the last follower of the convoy.
    /// </summary>
    private ConvoyAction GetConvoyTail()
    {
        // Starts at the unit behind the head, so a convoy without followers yields null;
        // AddFollower then uses Leader, or this unit.
        ConvoyAction action = GetConvoyLeader().Follower;
        while (action != null)
        {
            if (!action.HasFollower)
            {
                break;
            }

            action = action.Follower;
        }

        return action;
    }

    /// <summary>
    /// Adds a follower to the tail of the convoy.
    /// </summary>
    private void AddFollower(ConvoyAction follower)
    {

            List<ConvoyAction> followers = ListPool<ConvoyAction>.Get();
            GetConvoy(followers);
            // A unit already in the chain, or the head itself, is not appended a second time.
            if (!followers.Contains(follower) && follower != GetConvoyLeader())
            {
                ConvoyAction tail = GetConvoyTail();

                // Invalidate the traversals rates calculated previously.
                _traversalRates = null;

                if (tail == null)
                    tail = (Leader ?? this);

                if (tail != null)
                {
                    tail.FollowAction.Lead(follower.FollowAction);
                }

                _traversalRates = CalculateTraversalRatesOverride();
            }
         // The pooled list is released on both paths, whether or not a follower was added.
         ListPool<ConvoyAction>.Release(followers);
         
    }

    public Cell GetTrailCell(int index)
    {
        // Index 0 is the newest trail cell: with four cells, index 0 reads _trail[3] and index 3
        // reads _trail[0]; any other index returns null.
        if (_trail != null && index < _trail.Count && index >= 0)
        {
            return _trail[(_trail.Count - 1) - index];
        }

        return null;
    }

    public int[] GetTraversalRatesOverride()
    {
        return _traversalRates;
    }

    /// <summary>
    /// Finds the lowest traversal rates of this unit and all followers of the convoy.
    /// </summary>
    public int[] CalculateTraversalRatesOverride()
    {
        List<ConvoyAction> followers = ListPool<ConvoyAction>.Get();
        GetConvoy(followers);
        if (followers.Count == 0)
        {
            ListPool<ConvoyAction>.Release(followers);
            return null;
        }

        int[] rates;
        // Starts from a copy of this unit's own rates, so the minimums never write into its
        // MoveAction array.
        int[] result = new int[Unit.MoveAction.TraversalRates.Length];
        Array.Copy(Unit.MoveAction.TraversalRates, result, result.Length);
        

        for (int i = 0; i < followers.Count; i++)
        {
            rates = followers[i].Unit.MoveAction.TraversalRates;
            for (int j = 0; j < result.Length; j++)
            {
                // Keeps the slowest rate per entry: this unit [3,5] and a follower [4,2] give
                // [3,2]. The follower's array must be at least as long as this one.
                result[j] = Mathf.Min(result[j], rates[j]);
            }
        }

        ListPool<ConvoyAction>.Release(followers);

        return result;
    }
    
    public void OnEnterFollow()
    {
        Debug.Log("ENTER");

    }

    public void OnExitFollow()
    {
        Debug.Log("EXIT");

        // A unit in the middle hands its follower to its leader; a head unit frees its follower,
        // and a tail unit frees its leader.
        if (HasFollower && HasLeader)
        {
            Debug.LogFormat("<color=green>Reassigning leader/follower:</color> {0} {1}", Leader, Follower);
            Leader.FollowAction.Lead(Follower.FollowAction);
        }
        else if (HasFollower)
        {
            Debug.LogFormat("<color=yellow>Clearing leader:</color> {0}", Leader);
            Follower.FollowAction.ClearLeader(FollowAction);
        }
        else if (HasLeader)
        {
            Debug.LogFormat("<color=yellow>Clearing follower:</color> {0}", Follower);
            Leader.FollowAction.ClearFollower(FollowAction);
        }
    }

    public void OnInterrupt()
    {
        List<ConvoyAction> actions = ListPool<ConvoyAction>.Get();
        GetConvoy(actions);
        for (int i = 0; i < actions.Count; i++)
        {
            // This unit is skipped because its own interrupt is already in progress.
            if (actions[i] != this)
            {
                actions[i].Unit.InterruptAction();
            }
        }
        ListPool<ConvoyAction>.Release(actions);
    }

    #region IOmissionSource
    /// <summary>
    /// Exposes the component's name through an explicit implementation of the interface member.
    /// </summary>
    string IOmissionSource.name { get { return this.name; } }
    #endregion
}
