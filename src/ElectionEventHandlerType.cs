/// <summary>The game events an ElectionEventHandler adjusts the votes on.</summary>
public enum ElectionEventHandlerType
{
    OnStructureDestroyed,
    OnUnitKilled,
    OnUnitPerformedAmbush,
    OnUnitTakeHit,
    OnMineCleared,
    OnMineDetonated,
    ForEachVillageConnectedToHighway,
    ForEachWaterworksFunctional,
    OnAidDeleiveredToVillage
}
