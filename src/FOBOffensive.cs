/*
 * Configures an insurgent offensive against the human player's forward operating bases.
 * TryLaunchOffensive checks the human player's average hearts and minds, then has the enemy player
 * send one wave of infantry and vehicles per target, up to MaxTargets. Bases are hit in random
 * order, each at most once, and waves left over become ambushes.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "Insurgency/Offensives/FOB Offensive")]
public class FOBOffensive : ScriptableObject, IOffensive
{
    /// <summary>
    /// The offensive launches only while the human player's average hearts and minds lies in this
    /// interval.
    /// </summary>
    [SerializeField] Interval _heartsAndMindsRange;

    [SerializeField, MinValue(1)]
    int _maxTargets;

    [SerializeField, MinValue(1)]
    int _maxInfantryPerTarget;

    [SerializeField, MinValue(1)]
    int _maxVehiclesPerTarget;

    #region IOffensive implementation

    public Interval HeartsAndMindsRange { get { return _heartsAndMindsRange; } }

    public int MaxTargets { get { return _maxTargets; } }

    public int MaxInfantryPerTarget { get { return _maxInfantryPerTarget; } }

    public int MaxVehiclesPerTarget { get { return _maxVehiclesPerTarget; } }

    public bool TryLaunchOffensive()
    {
        // Make sure humans are in the mood
        if (!HeartsAndMindsRange.Contains(PlayerManager.Instance.HumanPlayer.AverageHeartsAndMinds))
        {
            return false;
        }

        // Send troops
        int count = MaxTargets;
        int countInfantry = MaxInfantryPerTarget;
        int countVehicles = MaxVehiclesPerTarget;

        A11EnemyPlayer enemyPlayer = PlayerManager.Instance.EnemyPlayer as A11EnemyPlayer;

        // The bases are copied into a new list, so shuffling and removing entries leave the human
        // player's own collection unchanged.
        var targetBases = new List<ForwardOperatingBase>(PlayerManager.Instance.HumanPlayer.GetStructureBehaviours<ForwardOperatingBase>());
        targetBases.Shuffle();
        // Each pass attacks one base with MaxInfantryPerTarget infantry and MaxVehiclesPerTarget
        // vehicles and uses up one target. The loop stops when either the bases or the count run
        // out.
        while (targetBases.Count > 0 && count > 0)
        {
            var fobToAttack = targetBases[0];
            targetBases.Remove(fobToAttack);

            // Issue infantry spawn events
            for (int i = 0; i < countInfantry; ++i)
            {
                Unit unitSpawned = null;
                enemyPlayer.SendTalibanInfantryToAttackTarget(ref unitSpawned, fobToAttack.Structure);
            }

            // Issue vehicle spawn events
            for (int i = 0; i < countVehicles; ++i)
            {
                Unit unitSpawned = null;
                enemyPlayer.SendTalibanVehicleToAttackTarget(ref unitSpawned, fobToAttack.Structure);
            }

            --count;
        }

        // Any remaining count turns into ambush waves of the same size. For example, with
        // MaxTargets 3 and one base, one wave attacks the base and two waves ambush.
        for (; count > 0; --count)
        {
            // Issue infantry spawn events
            for (int i = 0; i < countInfantry; ++i)
            {
                Unit unitSpawned = null;
                enemyPlayer.SendTalibanInfantryToAmbush(ref unitSpawned);
            }

            // Issue vehicle spawn events
            for (int i = 0; i < countVehicles; ++i)
            {
                Unit unitSpawned = null;
                enemyPlayer.SendTalibanVehicleToAmbush(ref unitSpawned);
            }
        }
        // Returns true once the interval check passes, even when there are no bases and every wave
        // becomes an ambush.
        return true;
    }

    #endregion
}
