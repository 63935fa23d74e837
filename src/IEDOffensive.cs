/*
 * Offensive asset that lays IEDs when the human player's average hearts-and-minds falls within a
 * configured range. It asks the enemy player for up to half the maximum on roads, then for all the
 * rest on highways, and logs a warning for any it could not place.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Insurgency/Offensives/IED Offensive")]
public class IEDOffensive : ScriptableObject, IOffensive
{
    [SerializeField] Interval _heartsAndMindsRange;

    [SerializeField, MinValue(1)]
    int _maxCount;

    #region IOffensive implementation

    public Interval HeartsAndMindsRange { get { return _heartsAndMindsRange; } }

    public int MaxCount { get { return _maxCount; } }

    public bool TryLaunchOffensive()
    {
        // Make sure humans are in the mood
        if (!HeartsAndMindsRange.Contains(PlayerManager.Instance.HumanPlayer.AverageHeartsAndMinds))
        {
            return false;
        }

        // Lay IEDs
        A11EnemyPlayer enemyPlayer = PlayerManager.Instance.EnemyPlayer as A11EnemyPlayer;
        int countToSpawn = MaxCount;
        // The value returned is subtracted as the number placed. Example: MaxCount 5 asks for 5/2
        // = 2 on roads; if 2 are placed, 3 are then requested on highways. With MaxCount 1 the
        // road request is 0.
        countToSpawn -= enemyPlayer.SpawnMines(TargetLocation.Road, 0, MineType.IED, countToSpawn / 2);
        countToSpawn -= enemyPlayer.SpawnMines(TargetLocation.Highway, 0, MineType.IED, countToSpawn);

        if (countToSpawn > 0)
        {
            Debug.LogWarningFormat("{0} mine(s) not spawned", countToSpawn);
        }

        // Returns true once the range check passes, even if some or all of the mines were not
        // spawned.
        return true;
    }

    #endregion
}
