/*
 * Marks a Player as the enemy side by fixing its PlayerType to Enemy.
 */
using UnityEngine;

public class EnemyPlayer : Player
{
    public override PlayerType PlayerType
    {
        get
        {
            return PlayerType.Enemy;
        }
    }
}
