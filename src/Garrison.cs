/*
 * Spawns the configured starting units once, at the garrison's position, during the
 * CellObjectBehaviours initialization pass.
 */
using UnityEngine;

public class Garrison : UnitStorage, ISavablePost, IInitializable
{
    [Tooltip("A list of unit prefabs (and counts) that will start stored inside this garrison.")]
    [SerializeField]
    private GameObjectAmount[] _startingUnits;

    /// <summary>
    /// Marked [SaveValue]. When it is restored as true, the starting units are not spawned again.
    /// </summary>
    [SaveValue]
    private bool _unitsSpawned;

    private void Awake()
    {
        // Reset before registering, so a fresh object spawns its units unless a save sets the
        // flag.
        _unitsSpawned = false;

        Initializer.Register(this, InitializerOrder.CellObjectBehaviours);        
    }

    public void Initialize()
    {
        SpawnStartingUnits();
    }

    private void SpawnStartingUnits()
    {
        if (!_unitsSpawned)
        {
            for (int i = 0; i < _startingUnits.Length; i++)
            {
                for (int j = 0; j < _startingUnits[i].Amount; j++)
                {
                    Unit newUnit = Instantiate(_startingUnits[i].GameObject, transform.position, Quaternion.identity).GetComponent<Unit>();
                    // Uses the prefab's name, replacing the "(Clone)" suffix that Instantiate
                    // adds.
                    newUnit.name = _startingUnits[i].GameObject.name;
                }
            }            
            
            _unitsSpawned = true;
        }    
    }

    public void OnWasLoaded()
    {
        //do nothing
    }
}
