using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Animates a unit moving along its path, one cell step at a time.</summary>
public interface IMoveAnimator
{
    Vector3 VisualOrigin { get; }
    IEnumerator PlayMoveAnimation(List<Cell> path, Cell sourceCell, Cell destinationCell);
    void InteruptMoveAnimation();
    void SnapToTerrainHeight();
}
