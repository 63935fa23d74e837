/*
 * Restocks the goods of one human-owned unit chosen as the target. HighlightCells marks the cell
 * of every eligible unit, and GetTargetAtCell returns the first eligible unit on a cell; both use
 * IsValidTargetUnit. ExecutionRoutine pans the camera and spawns an air-support object. Unless
 * instant execution is on, it waits for that object's completion callback, then restocks the unit,
 * plays a sound and tweens the aircraft away.
 */
using System.Collections;
using UnityEngine;

public class SupplyDropPlayerAbility : PlayerAbility
{
    [SerializeField]
    [SoundPrototype]
    private string _completeSFX;

    [SerializeField]
    [EnumMask]
    private GoodsType _resupplyTypes = (GoodsType)EnumMask.Everything;
    
    public override void HighlightCells()
    {
        GoodsConsumer[] goodsConsumers = PlayerManager.Instance.HumanPlayer.GetUnitBehaviours<GoodsConsumer>();

        // Highlight the cells of valid targets.
        for (int i = 0; i < goodsConsumers.Length; i++)
            if (IsValidTargetUnit(goodsConsumers[i].Unit) && goodsConsumers[i].Unit.Cell != null)
                GameCamera.Instance.HighlightWorld.AddMarker(goodsConsumers[i].Unit.Cell, CellMarkerType.Target);
    }

    public override ITargetable GetTargetAtCell(Cell targetCell)
    {
        // Check for a target.
        var units = targetCell.GetAllUnits();
        for (int i = 0; i < units.Count; ++i)
            if (IsValidTargetUnit(units[i]))
                return units[i];

        return null;
    }

    private bool IsValidTargetUnit(Unit unit)
    {
        // A unit qualifies only if it is on a cell, human-owned, not already full, consumes a
        // goods type in the mask, and is in default occupancy.
        if (unit.Cell != null && unit.Player.IsHuman &&
            unit.HasGoodsConsumer && !unit.GoodsConsumer.IsGoodsFull && EnumMask.Contains(_resupplyTypes, unit.GoodsConsumer.GoodsType) && unit.CurrentOccupancyType == OccupancyType.Default)
            return true;

        return false;
    }

    protected override IEnumerator ExecutionRoutine(ITargetable target)
    {
        // Move camera toward target.
        yield return FollowCamera.Instance.View(target.GetCell().Position, 0.5f);

        bool wait = true;
        AirSupport heli = ObjectFactory.Prefetch("Hercules").Spawn().Position(target.GetCell().Position).GetComponent<AirSupport>();
        // The callback clears the flag that the loop below polls once per frame.
        heli.onEffectComplete = () => { wait = false; };
        if (!CommandManager.Instance.InstantExecution)
            while (wait)
                yield return null;

        (target as Unit).GoodsConsumer.FullyRestock();
        SoundFactory.Prefetch(_completeSFX).Play();

        // After a 0.5 second delay, this moves the aircraft 5 units down over 0.5 seconds; the
        // routine returns without waiting for the tween.
        Retro.RetroTweenMove.MoveTo(Retro.RetroTween.Single(this, "fade").Wait(0.5f), heli.gameObject, heli.transform.position + new Vector3(0, -5, 0), 0.5f).Then().Execute();
    }
}
