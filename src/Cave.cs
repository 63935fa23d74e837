/*
 * Marks a cave as Taliban-held when the neutral village nearest to it has HeartsAndMinds at or
 * below the enemy's modified threshold.
 */
using UnityEngine;

public class Cave : StructureBehaviour, ITurnListener, IInitializable
{
    private bool _isTalibanCave;

    private Village _nearestVillage;

    public bool IsTalibanCave
    {
        get { return _isTalibanCave; }
    }

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);

        // Initialization is deferred until after cell objects, so the village lookup can find
        // placed villages.
        Initializer.Register(this, InitializerOrder.AfterCellObjects);
    }


    public void Initialize()
    {
        _nearestVillage = SingletonBehaviour<PlayerManager>.Instance.NeutralPlayer.GetNearestStructureBehaviour<Village>(_structure.Cell);
    }

    //Listeners
    public void OnTurnStart()
    {
        // The nearest village is looked up again each turn. If none is found, IsTalibanCave keeps
        // its previous value.
        _nearestVillage =
            SingletonBehaviour<PlayerManager>.Instance.NeutralPlayer.GetNearestStructureBehaviour<Village>(_structure.Cell);

        if (_nearestVillage != null)
        {
            _isTalibanCave = _nearestVillage.HeartsAndMinds <= A11EnemyPlayer.Instance.ModifiedTalibanCaveThreshold;
        }
    }

    public void OnTurnEnd()
    {
        //Do nothing
    }
}
