using UnityEngine;
using System.Collections;
using InControl;
using System;


/// <summary>
/// Represents an ability to construct a cell object (i.e., structure, mine, roadblock, etc.).
/// </summary>
[RequireComponent(typeof(MoveAction))] // We use the MoveAction to determine if action can be performed on cells.    
public class BuildCellObjectAction : PathedUnitAction, IPreviewAction
{
    #region Properties
    /// <summary>
    /// Returns a string to identify the type of the action when saving.
    /// </summary>
    public override string SaveClassName { get { return string.Format("{0}_{1}", GetType().Name, _prefab.name); } }

    /// <summary>
    /// Links a structure prefab to support older editor data.
    /// </summary>
    [HideInInspector][SerializeField] protected GameObject _structurePrefab; 

    /// <summary>
    /// The cell object that we will build - Can be a mine, structure, roadblock, etc.
    /// </summary>
    [Tooltip("The cell object prefab that will constructed on the target cell.")][SerializeField] protected CellObject _prefab;

    /// <summary>
    /// Gets the CellObject prefab.
    /// </summary>
    public CellObject Prefab { get { return _prefab; } }

    /// <summary>
    /// Designates where on the map this structure can be constructed.
    /// </summary>
    [Tooltip("The terrain types that we can construct this structure on.")][SerializeField][EnumMask] TerrainType _buildableTerrainMask = EnumMask.GetMask<TerrainType>(default(TerrainType));

    /// <summary>
    /// Gets the terrain types that the structure can be constructed on.
    /// </summary>
    public TerrainType BuildableTerrainMask { get { return _buildableTerrainMask; } }
	
	/// <summary>
	/// If true, this action will show a preview.
	/// </summary>
	[SerializeField] protected bool _showActionPreview = false;

    /// <summary>
    /// Remove doodads from map
    /// </summary>
    [Tooltip("Remove doodads from map")][SerializeField] private bool _clearDoodads = false;

    /// <summary>
    /// If enabled, then action can be performed if player has insufficient PP.
    /// </summary>
    [Tooltip("Specifies that this action can be used if the player has insufficient political points.")]
    [SerializeField] private bool _politicalPointsAllowDeficitSpend = false;

    /// <summary>
    /// Returns true if this action can be performed with a political points deficit.
    /// </summary>
    public override bool PoliticalPointsAllowDeficitSpend { get { return _politicalPointsAllowDeficitSpend; } }

    /// <summary>
    /// Gets the political points cause associated with this action.
    /// </summary>
    public override PoliticalPointsCause PoliticalPointsCause { get { return global::PoliticalPointsCause.Infrastructure; } }

    /// <summary>
    /// The number of political points it cost to build this structure.
    /// </summary>
    [Tooltip("The number of political points it costs the player to build this structure.")]
    [SerializeField][MinValue(0)] int _politicalPointsCost;
    /// <summary>
    /// Negative values are clamped, so a setter call of -5 stores 0, matching the MinValue(0) rule
    /// on the serialized field.
    /// </summary>
    public int PoliticalPointsCost 
    {
        get { return _politicalPointsCost; }
        set { _politicalPointsCost = Mathf.Max(0, value); }
    }

    /// <summary>
    /// Back compat: The way in which the items will be construscted
    /// </summary>
    public enum ConstructionAnimation
    {
        Rise,
        Scale,
        Pop
    }

    /// <summary>
    /// The way in which the items will be construscted. 
    /// </summary>
    [SerializeField] ConstructionAnimation _constructionAnimation;

    /// <summary>
    /// The amount of time it takes to construct this structure after starting the action.
    /// </summary>
    [SerializeField] float _constructionTime = 3f;
    
    /// <summary>
    /// The particle effect that will be instantiated when construction begins.
    /// </summary>
    [SerializeField] GameObject _constructionParticleEffect;
    #endregion

    #region Methods
    /// <summary>
    /// Given a mouse over position, returns the target that should be highlighted.
    /// </summary>
    public override ITargetable GetTargetAtCell(Cell cell)
    {
        // Returns the cell itself or null. ExecutionRoutine compares this result to the queued
        // target by reference, so any other non-null return fails that check.
        return CanBuildOnCell(cell) ? cell : null;
    }
    
    [Tooltip("Tooltip pattern for action, {0} is prefab title, {1} is prefab subtitle")]
    [SerializeField]
    protected string _tooltipPattern = "Construct {1}";

    /// <summary>
    /// Returns a tooltip to show for this action.
    /// </summary>
    public override string GetTooltipText()
    {
        // Non-INamable prefabs supply only {0}, so the pattern must not reference {1} for them or
        // string.Format throws.
        if  (_prefab is INamable)
            return string.Format(_tooltipPattern, (_prefab as INamable).Title, (_prefab as INamable).Subtitle);
        return string.Format(_tooltipPattern, _prefab.name);
    }

    /// <summary>
    /// Returns true if the cell is an appropriate target for construction.
    /// </summary>
    protected virtual bool CanBuildOnCell(Cell cell)
    {
        // A cell holds at most one object of each kind checked here: structure, mine, and unit per
        // occupancy type.
        if (_prefab is Structure && cell.HasStructure)
            return false;

        if (_prefab is Mine && cell.HasMine)
            return false;

        if (_prefab is Unit && cell.HasUnit((_prefab as Unit).CurrentOccupancyType))
            return false;

        // Prevent constructing on the same cell that we are already on.
        if (cell == _unit.Cell && !CanPerformFromSameCell(cell))
            return false;

        // Check that the terrain of the cell matches the buildable terrain requirements.
        return EnumMask.Contains(_buildableTerrainMask, cell.TerrainType);
    }

    /// <summary>
    /// Called after the cell object has been created and placed, but before it is revealed to the player.
    /// Use this to do any last minute customization before the player sees the cell object.
    /// </summary>
    protected virtual void PostProcessSpawnedObject(CellObject cellObject, Cell cell) { }

    /// <summary>
    /// Called when an action was queued and the unit is ready to start the action, but before a CellObject is spawned.
    /// </summary>
    protected virtual bool PreProcessTargetCell(Cell cell) { return true; }
    
    /// <summary>
    /// Builds a structure on the cell.
    /// </summary>
    protected override IEnumerator ExecutionRoutine(ITargetable target)
    {
        Cell targetCell = target.GetCell();
        Vector3 targetPosition = target.GetCell().Position;
        
        // If the unit is visible to the human player, make the camera look at the unit before constructing.
        if (_unit.PlayerType == PlayerType.Human || (_unit.HasDetectable && _unit.Detectable.IsDetectedBy(PlayerType.Human)))
        {
            // Waits for the camera move to finish before any construction step runs.
            yield return SingletonBehaviour<FollowCamera>.Instance.View(this.transform.position, 0.5f);
        }

        // If there is a mine there, remove the mine. We are stomping on it.
        if (targetCell.HasMine)
        {
            // Human units wait for the disarm to complete; other units remove the mine immediately
            // without waiting.
            Mine mine = targetCell.Mine;
            if (_unit.PlayerType == PlayerType.Human)
            {
                yield return mine.Disarm();
            }
            else
            {
                mine.Remove();
            }
        }
        
        // If we are building a structure and there is one or more enemy units on that square, move away.
        if (_unit.PlayerType == PlayerType.Human && _prefab is Structure && target.GetCell().HasUnit(OccupancyType.Ground))
        {
            // An enemy AI on the target cell may attack at once, which abandons the build.
            // Otherwise it is asked to dodge, and the validity check below decides whether
            // building proceeds.
            Unit unit = target.GetCell().GetUnit(OccupancyType.Ground);
            if (unit.PlayerType == PlayerType.Enemy && unit.HasAI)
            {
                EnemyUnitAI enemyAI = unit.AI as EnemyUnitAI;
                if (enemyAI != null)
                {
                    if (enemyAI.TryAttackRightNow(_unit))
                    {
                        yield break;
                    } 

                    enemyAI.TryDodgeMovingUnit(_unit);
                }
            }
        }

        // The command might be issued from fog (out of line of sight), but the validity of the target will be checked.
        // The command will be ignored if the target position is no longer valid.
        if (GetTargetAtCell(target.GetCell()) != target || !CanBuildOnCell(target.GetCell()))
        {
            // Only human players get feedback about a rejected build; other players drop it
            // silently.
            if (_unit.PlayerType == PlayerType.Human)
            {
                SingletonBehaviour<UIManager>.Instance.EventLog.AddMessage("Build location no longer valid", targetPosition);
                 Debug.LogFormat("=== Build location no longer valid : {0} - {1} - {2} - {3}", 
                    _unit.name,
                    target.GetCell().GetUnit(OccupancyType.Ground), 
                    target.GetCell().Structure, 
                    target.GetCell().Mine);
            }
            yield break;
        }

        // Another check against the validity of the target, a check that may never see use (like the previous)
        if (!PreProcessTargetCell(target.GetCell()))
        {
            if (_unit.PlayerType == PlayerType.Human)
            {
                SingletonBehaviour<UIManager>.Instance.EventLog.AddMessage("Build location no longer valid", targetPosition);
                Debug.LogFormat("=== Build location no longer valid : {0}", _unit.name);
            }

            yield break;
        }

        // Spawning happens no earlier than the frame after the validity checks pass.
        yield return null;

        // Spawn the structure or other entity onto the map.
        CellObject cellObject = GameObject.Instantiate<CellObject>(_prefab, targetPosition, Quaternion.identity);
        // Keeps the spawned object's name equal to the prefab name, without the "(Clone)" suffix
        // Instantiate adds.
        cellObject.name = _prefab.name;

        // Spawn any particle effects.
        if (_constructionParticleEffect != null)
        {
            GameObject.Instantiate(_constructionParticleEffect, targetPosition, Quaternion.identity);
        }
        
        // Remove any doodads
        if(_clearDoodads) {
            SingletonBehaviour<TerrainDesigner.VegetationBuilder>.Instance.ClearCoordinate(target.GetCell().Coordinate);
        }                       

        // If we are instantly executing, we can skip the building process changes below.
        if (!SingletonBehaviour<CommandManager>.Instance.InstantExecution)
        {
            // With the default 3 seconds, the animation below runs for 3 seconds of frames.
            Duration duration = new Duration(_constructionTime);

            // Animate the rising of the construction.
            while (!duration.HasElapsed)
            {
                // Pop has no branch here, so it gets no animation during the wait.
                if (_constructionAnimation == ConstructionAnimation.Rise)
                {
                    // At zero elapsed time the object sits 10 units below the target position and
                    // rises to it.
                    cellObject.transform.position = Vector3.Lerp(targetPosition + new Vector3(0f, -10f, 0f), targetPosition, Easing.Ease(duration.ProportionElapsed, EasingType.CubicOut));
                }

                if (_constructionAnimation == ConstructionAnimation.Scale)
                {
                    cellObject.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, Easing.Ease(duration.ProportionElapsed, EasingType.CubicOut));
                }

                yield return null;
            }

            // Snaps to final values in case the last frame ended short of full progress. Scale is
            // forced to one for every animation type.
            cellObject.transform.localScale = Vector3.one;
            cellObject.transform.position = targetPosition;
        }
        
        // OnBuilt runs before PostProcessSpawnedObject, on both the instant and the animated path.
        cellObject.OnBuilt();

        PostProcessSpawnedObject(cellObject, target.GetCell());
    }

    /// <summary>
    /// Gets the cost of the command.
    /// </summary>
    public override int GetPoliticalPointsCost(ITargetable target)
    {
        // The cost is the same for every target.
        return _politicalPointsCost;
    }

    public Mesh GetMesh()
    {
        // A preview mesh is only given when previews are enabled and a prefab is assigned;
        // otherwise null.
        if (_showActionPreview && (_prefab != null))
        {
            // Give the preview the mesh.
            return SingletonBehaviour<UIManager>.Instance.GetPreviewMesh( _prefab.gameObject );      
        }
        return null;
    }

    #endregion
}
