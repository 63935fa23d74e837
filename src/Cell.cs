/*
 * A hex map cell holds its grid and world position, its terrain flags and distance fields, and
 * whatever sits on it: at most one mine, one structure and one unit per occupancy type.
 * AddCellObject and RemoveCellObject keep the object list and the object's cell link in step,
 * while Occupy and Vacate claim and release the typed slots and notify the other initialized
 * occupants. Detectors register through RefreshDetector and leave through RemoveDetector. The cell
 * uses that list to refresh or drop the Detectables of objects that move in or out. A human-side
 * detector marks the cell revealed, and RefreshFog then eases the fog level toward that state
 * frame by frame.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Cell : ITargetable {
    int _column;
    int _row;
    HexCoordinate _coordinate;
    Vector3 _position;
    Structure _structure;
    TerrainType _terrainType;
    bool _isRevealed;

    /// <summary>
    /// Starts fully fogged; RefreshFog keeps the value clamped between 0 and 1.
    /// </summary>
    float _fogLevel = 1;

    bool _isMountainBase;

    List<CellObject> _cellObjects = new List<CellObject>();
    /// <summary>
    /// One slot per occupancy type, indexed by the enum value cast to int, so the cell holds at
    /// most one unit of each occupancy type.
    /// </summary>
    Unit[] _unitsByOccupancy = new Unit[EnumCount.OccupancyType];

    /// <summary>
    /// Detectors that currently cover this cell. RefreshDetector adds them without duplicates and
    /// RemoveDetector takes them out; AddDetectable, RemoveDetectable and IsDetectedBy read the
    /// list.
    /// </summary>
    List<Detector> _observingDetectors = new List<Detector>();
    Mine _mine;

    public Cell(HexCoordinate coordinate, int column, int row) {
        _column = column;
        _row = row;
        _coordinate = coordinate;
        _position = coordinate.GetCartesian();
        // The height is sampled from the terrain once, at construction, and _position is not
        // written anywhere else.
        _position.y = TerrainManager.Instance.GetHeightAtPoint(_position);
        // -1 marks the distance as unset, so the first SetMin call for each distance always
        // succeeds.
        ClearDistanceFromRoad();
        ClearDistanceFromVillage();
    }

    public int Column {
        get { return _column; }
    }

    public int Row {
        get { return _row; }
    }

    public HexCoordinate Coordinate {
        get { return _coordinate; }
    }

    public Vector3 Position {
        get { return _position; }
    }

    public Vector3 FlatPosition {
        get { return _position.WithY(0); }
    }

    public Structure Structure {
        get { return _structure; }
    }

    public bool HasStructure {
        get { return _structure != null; }
    }

    public TerrainType TerrainType {
        get { return _terrainType; }
    }

    public float FogLevel {
        get { return _fogLevel; }
    }

    public bool IsRevealed {
        get { return _isRevealed; }
    }

    public bool IsMountainBase {
        get { return _isMountainBase; }
    }

    public int DistanceFromVillage {
        get; private set;
    }

    public int DistanceFromRoad {
        get; private set;
    }

    public bool IsNearHighway {
        get; private set;
    }

    public Mine Mine {
        get { return _mine; }
    }

    public bool HasMine {
        get { return _mine != null; }
    }

    /// <summary>
    /// Moves fog one frame's step, scaled by Time.deltaTime. For example, at a disappear speed of 2
    /// and 60 frames per second, each call lowers fog by about 0.033, so it clears from 1 in half a
    /// second. Invalidate is only called while the level is still moving, so cells already at 0 or
    /// 1 cause no redraw.
    /// </summary>
    public void RefreshFog() {
        if (_isRevealed) {
            if (_fogLevel > 0) {
                _fogLevel = Mathf.Max(0, _fogLevel - Time.deltaTime * GameCamera.Instance.FogOfWar.FogDissapearSpeed);
                GameCamera.Instance.FogOfWar.Invalidate();
            }
        } else if (_fogLevel < 1) {
            _fogLevel = Mathf.Min(1, _fogLevel + Time.deltaTime * GameCamera.Instance.FogOfWar.FogAppearSpeed);
            GameCamera.Instance.FogOfWar.Invalidate();
        }
    }

    public Cell GetCell() {
        return this;
    }

    public void SetTerrainType(TerrainType newTerrainType) {
        _terrainType = newTerrainType;
    }

    public void SetIsMountainBase(bool mountainBase) {
        _isMountainBase = mountainBase;
    }

    public void ClearDistanceFromVillage() {
        DistanceFromVillage = -1;
    }

    /// <summary>
    /// Keeps the smallest distance seen and returns whether it changed. Stored 3: a call with 5 or
    /// 3 returns false, a call with 2 stores 2 and returns true. Stored -1: any value is accepted.
    /// </summary>
    public bool SetMinDistanceFromVillage(int distanceFromVillage) {
        if (distanceFromVillage < DistanceFromVillage || DistanceFromVillage < 0) {
            DistanceFromVillage = distanceFromVillage;
            return true;
        }

        return false;
    }

    public void ClearDistanceFromRoad() {
        DistanceFromRoad = -1;
    }

    /// <summary>
    /// The near-highway flag is replaced only together with a strictly shorter distance, so at an
    /// equal distance the earlier flag stays.
    /// </summary>
    public bool SetMinDistanceFromRoad(int distanceFromRoad, bool nearHighway) {
        if (distanceFromRoad < DistanceFromRoad || DistanceFromRoad < 0) {
            DistanceFromRoad = distanceFromRoad;
            IsNearHighway = nearHighway;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Moves the object out of its previous cell's list and slot, but does not occupy a slot here;
    /// Occupy is a separate call. If the object already belongs to this cell, it is removed and
    /// added again, so the list gets no duplicate. OnCellChanged runs last, after the list is
    /// updated.
    /// </summary>
    public void AddCellObject(CellObject cellObject) {
        if (cellObject.Cell != null) {
            cellObject.Cell._cellObjects.Remove(cellObject);
            cellObject.Cell.Vacate(cellObject);
        }
        _cellObjects.Add(cellObject);
        cellObject.OnCellChanged(this);
    }

    /// <summary>
    /// Clears the object's slot if it holds one, then sets the object's cell to null.
    /// </summary>
    public void RemoveCellObject(CellObject cellObject) {
        _cellObjects.Remove(cellObject);
        Vacate(cellObject);
        cellObject.OnCellChanged(null);
    }

    /// <summary>
    /// Units are matched against the slot for their current occupancy type, not their primary or
    /// alternate type. Objects that are not a unit, mine or structure always give false.
    /// </summary>
    public bool IsOccupiedBy(CellObject cellObject) {
        if (cellObject is Unit) {
            return _unitsByOccupancy[(int)((Unit)cellObject).CurrentOccupancyType] == cellObject;
        }
        if (cellObject is Mine) {
            return _mine == cellObject;
        }
        if (cellObject is Structure) {
            return _structure == cellObject;
        }

        return false;
    }

    /// <summary>
    /// Reports whether the slot this object would use is taken by anything, including the object
    /// itself. For units, that means the slot of their current occupancy type.
    /// </summary>
    public bool HasConflictingOccupation(CellObject cellObject) {
        if (cellObject is Unit) {
            return _unitsByOccupancy[(int)((Unit)cellObject).CurrentOccupancyType] != null;
        }
        if (cellObject is Mine) {
            return _mine != null;
        }
        if (cellObject is Structure) {
            return _structure != null;
        }

        return false;
    }

    /// <summary>
    /// A unit first tries its primary slot. If that is taken and the unit allows it, the unit tries
    /// its alternate slot, and it fails if that is also taken. For example, with the primary slot
    /// full and the alternate slot free, the unit is switched to its alternate type and stored
    /// there. Mines and structures take their single slot with no notifications.
    /// </summary>
    public bool Occupy(CellObject cellObject) {
        if (cellObject is Unit) {
            var unit = (Unit)cellObject;

            int occupancyType = (int)unit.PrimaryOccupancyType;
            if (_unitsByOccupancy[occupancyType] != null && unit.AllowAlternateOccupancy) {
                occupancyType = (int)unit.AlternateOccupancyType;
            }

            if (_unitsByOccupancy[occupancyType] == null) {
                // The occupancy change runs before the unit is stored, so CurrentOccupancyType
                // matches the slot. Vacate relies on this to find the unit again.
                if ((int)unit.CurrentOccupancyType != occupancyType) {
                    unit.OnChangeOccupancy((OccupancyType)occupancyType);
                }
                _unitsByOccupancy[occupancyType] = unit;
                // The unit is stored before this loop runs, so it also receives
                // OnUnitEnteredMyCell about itself once it is initialized.
                for (int i = 0, length = _unitsByOccupancy.Length; i < length; ++i) {
                    if (CellObject.IsNotNullAndInitialized(_unitsByOccupancy[i])) {
                        _unitsByOccupancy[i].OnUnitEnteredMyCell(unit);
                    }
                }
                if (CellObject.IsNotNullAndInitialized(_structure)) {
                    _structure.OnUnitEnteredMyCell(unit);
                }
                if (CellObject.IsNotNullAndInitialized(_mine)) {
                    _mine.OnUnitEnteredMyCell(unit);
                }
                return true;
            } else {
                return false;
            }
        }
        if (cellObject is Mine) {
            if (_mine == null) {
                _mine = (Mine)cellObject;
                return true;
            } else {
                return false;
            }
        }
        if (cellObject is Structure) {
            if (_structure == null) {
                _structure = (Structure)cellObject;
                return true;
            } else {
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// A unit is cleared only if the slot for its current occupancy type holds it. Notifications go
    /// out after the slot is cleared, so the leaving unit is not told about itself. Mines and
    /// structures are cleared only when they match exactly.
    /// </summary>
    public void Vacate(CellObject cellObject) {
        if (cellObject is Unit) {
            var unit = (Unit)cellObject;

            int occupancyType = (int)unit.CurrentOccupancyType;
            if (_unitsByOccupancy[occupancyType] == cellObject) {
                _unitsByOccupancy[occupancyType] = null;
                for (int i = 0, length = _unitsByOccupancy.Length; i < length; ++i) {
                    if (CellObject.IsNotNullAndInitialized(_unitsByOccupancy[i])) {
                        _unitsByOccupancy[i].OnUnitExitedMyCell(unit);
                    }
                }
                if (CellObject.IsNotNullAndInitialized(_structure)) {
                    _structure.OnUnitExitedMyCell(unit);
                }
                if (CellObject.IsNotNullAndInitialized(_mine)) {
                    _mine.OnUnitExitedMyCell(unit);
                }
            }
            return;
        }
        if (cellObject is Mine && _mine == cellObject) {
            _mine = null;
            return;
        }
        if (cellObject is Structure && _structure == cellObject) {
            _structure = null;
            return;
        }
    }

    /// <summary>
    /// Returns null for a unit that has health and is dead; a unit without health is always
    /// returned. HasUnit below counts dead units as present.
    /// </summary>
    public Unit GetUnit(OccupancyType occupancyType) {
        var unit = _unitsByOccupancy[(int)occupancyType];
        if (unit != null) {
            if (!unit.HasHealth || unit.Health.IsAlive) {
                return unit;
            }
        }
        return null;
    }

    public bool HasUnit(OccupancyType occupancyType) {
        return _unitsByOccupancy[(int)occupancyType] != null;
    }

    /// <summary>
    /// Units come back in occupancy-index order, with dead units that have health left out.
    /// </summary>
    public List<Unit> GetAllUnits() {
        List<Unit> units = new List<Unit>();
        for (int i = 0; i < EnumCount.OccupancyType; ++i) {
            if (_unitsByOccupancy[i] != null) {
                if (!_unitsByOccupancy[i].HasHealth || _unitsByOccupancy[i].Health.IsAlive) {
                    units.Add(_unitsByOccupancy[i]);
                }
            }
        }
        return units;
    }

    public List<Unit> GetAllUnits(Player player) {
        List<Unit> units = new List<Unit>();
        for (int i = 0; i < EnumCount.OccupancyType; ++i) {
            if (_unitsByOccupancy[i] != null && _unitsByOccupancy[i].Player == player) {
                if (!_unitsByOccupancy[i].HasHealth || _unitsByOccupancy[i].Health.IsAlive) {
                    units.Add(_unitsByOccupancy[i]);
                }
            }
        }
        return units;
    }

    /// <summary>
    /// Units take priority: a structure is only returned when no unit in the mask qualifies.
    /// </summary>
    public ITargetable GetAttackableTarget(Player player, OccupancyType occupancyMask) {
        var unit = GetAttackableUnit(player, occupancyMask);
        if (unit != null) {
            return unit;
        }

        var structure = GetAttackableStructure(player);
        if (structure != null) {
            return structure;
        }

        return null;
    }

    /// <summary>
    /// Returns the first unit in slot order that belongs to an opponent, has health and is alive,
    /// is detected by the attacker if it is detectable, and whose slot index is in the mask. Unlike
    /// GetUnit, a unit without health is never returned here.
    /// </summary>
    public Unit GetAttackableUnit(Player attackingPlayer, OccupancyType occupancyMask) {
        for (int i = 0, length = _unitsByOccupancy.Length; i < length; ++i) {
            if (_unitsByOccupancy[i] != null && _unitsByOccupancy[i].Player.IsOpponentOf(attackingPlayer) && _unitsByOccupancy[i].HasHealth && _unitsByOccupancy[i].Health.IsAlive) {
                if (!_unitsByOccupancy[i].HasDetectable || _unitsByOccupancy[i].Detectable.IsDetectedBy(attackingPlayer)) {
                    if (EnumMask.Contains(occupancyMask, i)) {
                        return _unitsByOccupancy[i];
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Structures need health but are not checked for being alive, and the occupancy mask does not
    /// apply to them.
    /// </summary>
    public Structure GetAttackableStructure(Player attackingPlayer) {
        if (_structure != null && _structure.HasHealth && _structure.Player.IsOpponentOf(attackingPlayer)) {
            if (!_structure.HasDetectable || _structure.Detectable.IsDetectedBy(attackingPlayer)) {
                return _structure;
            }
        }

        return null;
    }

    /// <summary>
    /// When a detectable arrives from oldCell, detectors that covered the old cell but not this one
    /// drop it. Every detector covering this cell then refreshes it, including those that covered
    /// both cells. A null oldCell means a fresh placement with nothing to drop.
    /// </summary>
    public void AddDetectable(Detectable detectable, Cell oldCell) {
        if (oldCell != null) {
            for (int i = 0; i < oldCell._observingDetectors.Count; ++i) {
                var detector = oldCell._observingDetectors[i];
                if (!_observingDetectors.Contains(detector)) {
                    detector.Undetect(detectable);
                }
            }
        }

        for (int i = 0; i < _observingDetectors.Count; ++i) {
            _observingDetectors[i].RefreshDetection(detectable);
        }
    }

    public void RemoveDetectable(Detectable detectable) {
        for (int i = 0; i < _observingDetectors.Count; ++i) {
            _observingDetectors[i].Undetect(detectable);
        }
    }

    /// <summary>
    /// Registers the detector and pushes every non-initializing occupant's Detectable to it.
    /// Revealing uses |=, so a non-human detector never hides a cell here.
    /// </summary>
    public void RefreshDetector(Detector detector) {
        if (!_observingDetectors.Contains(detector)) {
            _observingDetectors.Add(detector);
        }

        _isRevealed |= detector.DetectingPlayerType == PlayerType.Human;
        for (int i = 0, length = _unitsByOccupancy.Length; i < length; ++i) {
            if (_unitsByOccupancy[i] != null && _unitsByOccupancy[i].HasDetectable && !_unitsByOccupancy[i].IsInitializing) {
                detector.RefreshDetection(_unitsByOccupancy[i].Detectable);
            }
        }

        if (_mine != null && _mine.HasDetectable && !_mine.IsInitializing) {
            detector.RefreshDetection(_mine.Detectable);
        }

        if (_structure != null && _structure.HasDetectable && !_structure.IsInitializing) {
            detector.RefreshDetection(_structure.Detectable);
        }
    }

    /// <summary>
    /// Revealed is recomputed from the remaining detectors, so the cell stays revealed while
    /// another human-side detector still covers it. Undetect runs even for occupants that are still
    /// initializing.
    /// </summary>
    public void RemoveDetector(Detector detector) {
        _observingDetectors.Remove(detector);

        _isRevealed = IsDetectedBy(PlayerType.Human);
        for (int i = 0, length = _unitsByOccupancy.Length; i < length; ++i) {
            if (_unitsByOccupancy[i] != null && _unitsByOccupancy[i].HasDetectable) {
                detector.Undetect(_unitsByOccupancy[i].Detectable);
            }
        }

        if (_mine != null && _mine.HasDetectable) {
            detector.Undetect(_mine.Detectable);
        }

        if (_structure != null && _structure.HasDetectable) {
            detector.Undetect(_structure.Detectable);
        }
    }

    public bool IsDetectedBy(Player player) {
        return IsDetectedBy(player.PlayerType);
    }

    /// <summary>
    /// Compares the player type of each detector's owning object, so any player of that type
    /// counts.
    /// </summary>
    public bool IsDetectedBy(PlayerType playerType) {
        for (int i = 0, length = _observingDetectors.Count; i < length; ++i) {
            if (_observingDetectors[i].CellObject.Player.PlayerType == playerType) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Detectors or cell objects that are null are skipped rather than throwing.
    /// </summary>
    public bool IsDetectedBy<T>() where T : MonoBehaviour {
        for (int i = 0, length = _observingDetectors.Count; i < length; ++i) {
            if (_observingDetectors[i] != null && _observingDetectors[i].CellObject != null && _observingDetectors[i].CellObject.GetComponent<T>() != null) {
                return true;
            }
        }
        return false;
    }

    public override string ToString() {
        return "Cell " + _coordinate;
    }
}
