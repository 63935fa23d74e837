using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Flies a reconnaissance drone over a cell: enemy units, structures and mines near it are detected until the end of the turn.
/// </summary>
public class DroneReconPlayerAbility : PlayerAbility
{
    [SerializeField, Tooltip("Enemies within this many cells of the target cell are revealed."), NotNegative]
    private int _radius = 3;

    protected override IEnumerator ExecutionRoutine(ITargetable target)
    {
        Cell targetCell = target.GetCell();
        yield return FollowCamera.Instance.View(targetCell.Position, 0.5f);

        var detectables = new List<Detectable>(SingletonBehaviour<PlayerManager>.Instance.EnemyPlayer.Detectables);
        for (int i = 0; i < detectables.Count; i++)
        {
            Detectable detectable = detectables[i];
            if (detectable != null && detectable.Cell != null && !detectable.IsDetectedBy(Player)
                && detectable.Cell.Coordinate.DistanceTo(targetCell.Coordinate) <= _radius)
            {
                RevealUntilEndOfTurn.TryAdd(detectable, DetectionType.Intel, Player);
            }
        }
    }
}
