/*
 * Configures an insurgent offensive aimed at the human player's waterworks, with the same flow as
 * the FOB offensive. Once the average hearts and minds falls within the configured interval,
 * targets are drawn in random order. Each target receives a fixed number of infantry and vehicles
 * from the enemy player. Targets beyond the number of waterworks are spent on ambush waves
 * instead.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "Insurgency/Offensives/Waterworks Offensive")]
public class WaterworksOffensive : ScriptableObject, IOffensive
{
    /// <summary>
    /// The offensive is allowed only when the human player's average hearts and minds falls within
    /// this interval.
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

        // The waterworks are copied so that the shuffle and the removals work on a private list.
        var targetWaterworks = new List<Waterworks>(PlayerManager.Instance.HumanPlayer.GetStructureBehaviours<Waterworks>());
        // Shuffling makes the choice of waterworks random whenever there are more of them than
        // MaxTargets.
        targetWaterworks.Shuffle();

        // Taking index 0 and removing it ensures no waterworks is attacked twice in one offensive.
        // Each attacked waterworks lowers count by one.
        while (targetWaterworks.Count > 0 && count > 0)
        {
            var waterworksToAttack = targetWaterworks[0];
            targetWaterworks.Remove(waterworksToAttack);

            // Issue infantry spawn events
            for (int i = 0; i < countInfantry; ++i)
            {
                Unit unitSpawned = null;
                enemyPlayer.SendTalibanInfantryToAttackTarget(ref unitSpawned, waterworksToAttack.Structure);
            }

            // Issue vehicle spawn events
            for (int i = 0; i < countVehicles; ++i)
            {
                Unit unitSpawned = null;
                enemyPlayer.SendTalibanVehicleToAttackTarget(ref unitSpawned, waterworksToAttack.Structure);
            }

            --count;
        }

        // Count is nonzero here only when there were fewer waterworks than MaxTargets. For
        // example, 4 targets and 1 waterworks give 3 ambush waves.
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
        // Reports success whenever the interval check passed, whether the waves attacked
        // waterworks or went to ambushes.
        return true;
    }

    #endregion
}
