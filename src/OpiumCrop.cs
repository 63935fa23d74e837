using UnityEngine;

/// <summary>
/// An opium crop: each turn it funds one more enemy recruitment attempt for its faction.
/// </summary>
public class OpiumCrop : StructureBehaviour, ITurnListener
{
    [SerializeField, Tooltip("The faction whose spawn attempts this crop increases each turn.")]
    private OpiumSpawnType _spawnType;

    public void OnTurnStart()
    {
        if (A11EnemyPlayer.HasInstance)
        {
            A11EnemyPlayer.Instance.IncrementSpawnCount(_spawnType);
        }
    }

    public void OnTurnEnd()
    {
    }
}
