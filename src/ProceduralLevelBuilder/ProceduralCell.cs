/*
 * A serializable hex cell of the procedural map that stores its terrain type, hex coordinate and
 * world position, plus per-build data that is not serialized: neighbours, a noise-based occupancy
 * cost, an edge cost and a pathfinding node. GetMovementCost and GetAdjacencyCost combine the cell
 * with a ProceduralCosts table that is indexed by the cell type's integer value. The type setter
 * drops writes while typeLocked is set, so a caller must clear the lock before it can retype a
 * locked cell.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProceduralLevelBuilder
{
	[System.Serializable]
	public class ProceduralCell
	{
		[SerializeField]
		private ProceduralCellType _type;
		public bool typeLocked; // Used for things like rivers and scenario actions that need to lock tiles

		[SerializeField, FormerlySerializedAs("coordinate")]
		private HexCoordinate _coordinate;

		[SerializeField]
		private Vector3 _position;

		/// <summary>
		/// Set by the ProceduralLevelPathing.Node constructor and reset to null at the start of
		/// every path search, so it only means something during a search.
		/// </summary>
		public ProceduralLevelPathing.Node node;
		[System.NonSerialized]
		public float edgeCost;
		[System.NonSerialized]
		private List<ProceduralCell> _neighbours = new List<ProceduralCell>();
		[System.NonSerialized]
		public float worldCost = 1f; // Cost for occupying tile, not just moving through it, calculated when sampling perlin noise
		[System.NonSerialized]
		public float height;
		[System.NonSerialized]
		public float green;

		/// <summary>
		/// The cell starts as Mountains. Its worldCost comes from Perlin noise through Update, and
		/// green is then reset to 0.
		/// </summary>
		public ProceduralCell(HexCoordinate coordinate, float seed, float scale)
		{
			type = ProceduralCellType.Mountains;
			_coordinate = coordinate;
			_position = coordinate.GetCartesian();
			Update(seed, scale);
			green = 0;
		}
		/// <summary>
		/// Uses the given cost as worldCost directly and skips the noise sampling.
		/// </summary>
		public ProceduralCell(HexCoordinate coordinate, float cost)
		{
			type = ProceduralCellType.Mountains;
			_coordinate = coordinate;
			_position = coordinate.GetCartesian();
			worldCost = cost;
			green = 0;
		}

		public void Update(float seed, float scale)
		{
            _position = _coordinate.GetCartesian();
			// Samples Perlin noise at the horizontal position divided by scale and shifted by
			// seed, then applies QuantizeRound(.15f). A scale of 0 divides by zero. The same seed
			// and scale give the same cost for a coordinate.
			worldCost = (Mathf.PerlinNoise(_position.x / scale + seed, _position.z / scale + seed)).QuantizeRound(.15f);
		}
		public void UpdateCost(float cost)
		{
			worldCost = cost;
		}
		public ProceduralCellType type 
		{ 
			get { return _type; }
			// A write while typeLocked is true is ignored with no error. The constructors can
			// still set Mountains because typeLocked starts false.
			set
			{
				if (!typeLocked)
				{
					_type = value;
				}
			}
		}

		public bool IsMountain
		{
			// Cliffs and Cave cells also count as mountains here.
			get { return _type == ProceduralCellType.Mountains || _type == ProceduralCellType.Cliffs || _type == ProceduralCellType.Cave; }
		}

		public HexCoordinate coordinate
		{
			get { return _coordinate; }
		}

		public Vector3 position
		{
			get { return _position; }
		}

		public ReadOnlyCollection<ProceduralCell> Neighbours
		{
			// Each call wraps a new read-only view around the live list, so later SetNeighbours
			// calls are not reflected in a view taken earlier.
			get { return new ReadOnlyCollection<ProceduralCell>(_neighbours); }
		}

		public int NeighbourCount
		{
			// Guards against null because SetNeighbours stores whatever list it is given.
			get { return _neighbours == null ? 0 : _neighbours.Count; }
		}

		public float GetMovementCost(ProceduralCosts costs)
		{
			// Both lists must hold an entry at the type's integer index, or indexing throws. For
			// example, a type cost of 2, a worldCost of 0.6 and an additionalCostFactor of 5 give
			// 2 + 3 = 5.
			return costs.costs[(int)type] + worldCost * costs.additionalCostFactor;
		}
        public float GetAdjacencyCost(ProceduralCosts costs)
        {
            return costs.adjacencyCosts[(int)type];
        }

        /// <summary>
        /// Stores the caller's list reference, so later changes to that list show up in this cell's
        /// neighbours.
        /// </summary>
        public void SetNeighbours(List<ProceduralCell> neighbours)
        {
            _neighbours = neighbours;
        }

		public bool HasNeighbourOfType(List<ProceduralCellType> types)
		{
			for (int i = 0; i < _neighbours.Count; i++)
			{
				// Reads _type directly, so lock state plays no part in the match.
				if (types.Contains(_neighbours[i]._type))
				{
					return true;
				}
			}
			return false;
		}
	}
}
