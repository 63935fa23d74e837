using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SquadAnimator : MonoBehaviour, IMoveAnimator, IAmbushAnimator, IDirectCombatAnimator, IIndirectCombatAnimator, IMineSweepAnimator, ITakeDamageAnimator, IDisbandAnimator, IInitializable, IUnitStoredListener
{
	[SerializeField]
	private GameObject _animatedSoldierPrefab;
	[SerializeField]
	private int _squadSize = 3;
	[SerializeField]
	private float _cellPositionVariation = 1f;
	[SerializeField]
	private InfantryAnimator.InfantryType _infantryType;

	private List<InfantryAnimator> _infantryAnimators = new List<InfantryAnimator>();
	private Unit _unit;
	private InfantryAnimator _injuredSoldier;
	private InfantryAnimator _carryingSoldier;
	private Vector3 _lastVisualOrigin;
	private OpacityAnimator _opacityAnimator;    
	private GroundUnitSoundBoard _soundboard;
	private bool _inAmbushStance = false;


	public Vector3 VisualOrigin { get { return _lastVisualOrigin; } }
	public InfantryAnimator.InfantryType InfantryType { get { return _infantryType; } }
	public Unit Unit { get { return _unit; } }
	private bool IsInjured { get { return this._unit.PlayerType == PlayerType.Human && this._unit.HasHealth && this._unit.Health.IsDamaged; } }

	private void Awake()
	{
		Initializer.Register(this, InitializerOrder.Detection);
		_soundboard = GetComponentInParent<GroundUnitSoundBoard>();
		_lastVisualOrigin = this.transform.position;
	}

	public void Initialize()
	{
		this._unit = this.GetComponentsInParent<Unit>(true)[0];
		this._opacityAnimator = GetComponent<OpacityAnimator>();
		this.InstantiateSoldiers();
	}

	private void InstantiateSoldiers()
	{
		if (_infantryAnimators.Count == _squadSize)
			return;
		_lastVisualOrigin = Vector3.zero;
		int visibleCount = 0;
		float orientation = Random.Range(-180f, 180f);
		transform.hierarchyCapacity = _squadSize;
		for (int i = 0; i < _squadSize; i++)
		{
			_infantryAnimators.Add(Instantiate(this._animatedSoldierPrefab, this.transform.position, Quaternion.identity).GetComponent<InfantryAnimator>());
			_infantryAnimators[i].transform.SetParent(this.transform);
			_infantryAnimators[i].GetComponent<InfantryVariation>().ApplyVariation(_infantryType);
			if (this._unit.Cell != null)
			{
				float angle = (orientation + i * Random.Range(110f, 130f)) * Mathf.Deg2Rad;
				_infantryAnimators[i].transform.position = this._unit.Cell.Position + new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle)) * 25f * 0.5196152f * Random.Range(0.3f, 0.4f);
				_infantryAnimators[i].transform.rotation = Quaternion.Euler(0f, -angle * Mathf.Rad2Deg + Random.Range(-10f, 10f), 0f);
			}
			_infantryAnimators[i].Initialize(this);
			if (_infantryAnimators[i].ActiveAndEnabled)
			{
				visibleCount++;
				_lastVisualOrigin += _infantryAnimators[i].transform.position;
			}
		}

		if (visibleCount > 0)
			_lastVisualOrigin /= visibleCount;
		else
			_lastVisualOrigin = this._unit.transform.position;

		if (this._inAmbushStance && this.gameObject.activeInHierarchy && this.enabled)
			StartCoroutine(this.PlayEnterAmbushStanceAnimation(true));

		this.SoldierInjured(-1);
	}

	private void FixedUpdate()
	{
		if (this._infantryAnimators.Count <= 0)
			return;
		if (this._infantryAnimators.TrueForAll(i => i != null))
		{
			this._lastVisualOrigin = Vector3.zero;
			int visibleCount = 0;
			for (int j = 0; j < this._infantryAnimators.Count; j++)
			{
				if (this._infantryAnimators[j].ActiveAndEnabled)
				{
					visibleCount++;
					this._lastVisualOrigin += _infantryAnimators[j].transform.position;
				}
			}
			if (visibleCount > 0)
				this._lastVisualOrigin /= visibleCount;
			else
				this._lastVisualOrigin = this._unit.transform.position;
		}
	}

	private void Update()
	{
		if (this._unit == null)
			return;
		this.ClearInjury();
	}

	public IEnumerator PlayMoveAnimation(List<Cell> path, Cell sourceCell, Cell destinationCell)
	{
		Vector3[] startingPositions = new Vector3[this._squadSize];
		Cell lastCell = path[path.Count - 1];
		bool firstMove = sourceCell == path[0];

		for (int i = 0; i < this._infantryAnimators.Count; i++)
			startingPositions[i] = this._infantryAnimators[i].transform.position;

		if (_soundboard != null && firstMove)
			_soundboard.OnStartMovement();

		this._unit.transform.position = destinationCell.Position;

		for (int i = 0; i < this._infantryAnimators.Count; i++)
		{
			if (this._infantryAnimators[i].enabled)
			{
				this._infantryAnimators[i].transform.position = startingPositions[i];
				this._infantryAnimators[i].Move(GetCellPosition(destinationCell, i), destinationCell == path[path.Count - 1]);
			}
		}

		if (destinationCell == path[path.Count - 1])
		{
			while (AnyAnimating())
				yield return null;

			if (this._soundboard != null)
				this._soundboard.OnEndMovement();
		}
		else
		{
			while (AllAnimating())
				yield return null;

			if (this._unit.PlayerType != PlayerType.Human && !destinationCell.IsDetectedBy(PlayerType.Human))
			{
				while (AnyAnimating())
					yield return null;

				for (int i = 0; i < this._infantryAnimators.Count; i++)
				{
					this._infantryAnimators[i].StopRunning();
				}
			}
		}
	}

	public void InteruptMoveAnimation()
	{
		for (int i = 0; i < this._infantryAnimators.Count; i++)
			this._infantryAnimators[i].InteruptMove();
		if (this._soundboard != null)
			this._soundboard.OnEndMovement();
	}

	public void SnapToTerrainHeight()
	{
		if (this._unit == null)
			return;
		for (int i = 0; i < this._infantryAnimators.Count; i++)
			this._infantryAnimators[i].SnapToTerrainHeight();
	}

	public Vector3 GetCellPosition(InfantryAnimator infantry)
	{
		return GetCellPosition(_unit.Cell, _infantryAnimators.FindIndex(i => i == infantry));
	}

	private Vector3 GetCellPosition(Cell cell, int infantryIndex)
	{
		float angle = 360f / _squadSize * Mathf.Deg2Rad;

		Vector3 cellPosition = cell.Position + new Vector3(3.5f * Mathf.Sin(angle * infantryIndex), 0f, 3.5f * Mathf.Cos(angle * infantryIndex)) + Random.insideUnitCircle.ToVector3XZ() * _cellPositionVariation;
		cellPosition.y = TerrainManager.Instance.GetHeightAtPoint(cellPosition);
		for (int i = 0; i < 10; i++)
		{
			if (Physics.OverlapSphere(cellPosition, 2f, LayerMasks.InfantryAvoidance).Length == 0)
				return cellPosition;
			cellPosition = cell.Position + new Vector3(3.5f * Mathf.Sin(angle * infantryIndex), 0f, 3.5f * Mathf.Cos(angle * infantryIndex)) + Random.insideUnitCircle.ToVector3XZ() * _cellPositionVariation;
			cellPosition.y = TerrainManager.Instance.GetHeightAtPoint(cellPosition);
		}
		return cellPosition;
	}

	private bool AllAnimating()
	{
		for (int i = 0; i < this._infantryAnimators.Count; i++)
		{
			if (this._infantryAnimators[i] == null)
				continue;
			if (!this._infantryAnimators[i].IsAnimating)
				return false;
		}
		return true;
	}

	private bool AnyAnimating()
	{
		for (int i = 0; i < this._infantryAnimators.Count; i++)
		{
			if (this._infantryAnimators[i].IsAnimating)
				return true;
		}
		return false;
	}

	public IEnumerator PlayMineSweepAnimation()
	{
		for (int i = 0; i < this._infantryAnimators.Count; i++)
			StartCoroutine(this._infantryAnimators[i].MineSweepRoutine());
		while (this.AnyAnimating())
			yield return null;
	}

	public IEnumerator PlayEnterAmbushStanceAnimation(bool immediate)
	{
		this._inAmbushStance = true;
		for (int i = 0; i < this._infantryAnimators.Count; i++)
			StartCoroutine(this._infantryAnimators[i].EnterAmbushStanceRoutine(immediate));
		while (!immediate && this.AnyAnimating())
			yield return null;
	}

	public IEnumerator PlayExitAmbushStanceAnimation(bool immediate)
	{
		this._inAmbushStance = false;
		for (int i = 0; i < this._infantryAnimators.Count; i++)
			this._infantryAnimators[i].TryExitAmbush(immediate);
		while (!immediate && this.AnyAnimating())
			yield return null;
	}

	public IEnumerator PlayDirectAttackAnimation(ITargetable target, bool victory)
	{
		AmbushAction ambushComponent = this._unit.GetComponent<AmbushAction>();
		int closestIndex = this.GetNearestSoldier(target.GetCell().Position);
		int farthestIndex = this.GetFarthestSoldier(target.GetCell().Position);

		if (target is Structure)
		{
			StructureType strutype = (target as Structure).StructureType;
			if (strutype != StructureType.OpiumCrop)
			{
				StartCoroutine(this._infantryAnimators[farthestIndex].RPGRoutine(target.GetCell().Position, victory));
			}
			else
			{
				StartCoroutine(this._infantryAnimators[closestIndex].GrenadeAttackRoutine(target.GetCell().Position));
			}
		}
		else
		{
			int victorDamageIndex = victory ? -1 : Random.Range(0, _infantryAnimators.Count);
			bool inAmbush = ambushComponent != null && ambushComponent.IsInAmbushStance;

			for (int i = 0; i < this._infantryAnimators.Count; i++)
			{
				StartCoroutine(this._infantryAnimators[i].GunAttackRoutine(target.GetCell().Position, inAmbush || i == closestIndex || RandomUtils.Chance(0.2f), i != victorDamageIndex));
			}
		}

		while (this.AnyAnimating())
			yield return null;
	}

	private int GetNearestSoldier(Vector3 position)
	{
		int result = -1;
		float sqrDistance = float.PositiveInfinity;
		for (int i = 0; i < this._infantryAnimators.Count; i++)
		{
			float sqrDis = (this._infantryAnimators[i].transform.position - position).sqrMagnitude;
			if (sqrDis < sqrDistance)
			{
				result = i;
				sqrDistance = sqrDis;
			}
		}
		return result;
	}

	private int GetFarthestSoldier(Vector3 position)
	{
		int result = -1;
		float sqrDistance = float.NegativeInfinity;
		for (int i = 0; i < this._infantryAnimators.Count; i++)
		{
			float sqrDis = (this._infantryAnimators[i].transform.position - position).sqrMagnitude;
			if (sqrDis > sqrDistance)
			{
				result = i;
				sqrDistance = sqrDis;
			}
		}
		return result;
	}

	public IEnumerator PlayTakeDamageAnimation()
	{
		if (_unit.Health.IsDead)
		{
			foreach (InfantryAnimator infantry in _infantryAnimators)
			{
				infantry.Die();
			}
			_infantryAnimators.Clear();
			_opacityAnimator.ClearBindings();
			yield return new WaitForSeconds(0.3f);
		}
		else
		{
			int injuredSoldier = -1;
			if (!this.AnyAnimating())
			{
				this._infantryAnimators.RemoveAll(i => i == null);
				injuredSoldier = Random.Range(0, this._infantryAnimators.Count);
				if (!this._infantryAnimators[injuredSoldier].gameObject.activeInHierarchy)
				{
					for (int i = 0; i < this._infantryAnimators.Count; i++)
					{
						if (this._infantryAnimators[i].gameObject.activeInHierarchy)
							injuredSoldier = i;
					}
				}
				if (this._infantryAnimators[injuredSoldier].gameObject.activeInHierarchy)
					StartCoroutine(_infantryAnimators[injuredSoldier].TakeHitRoutine());
			}

			yield return new WaitForSeconds(0.1f);

			while (this.AnyAnimating())
				yield return null;

			if (_infantryAnimators.Count == 0)
				yield break;

			SoldierInjured(injuredSoldier);
		}
	}

	private void SoldierInjured(int injuredSoldier)
	{
		if (IsInjured && _injuredSoldier == null && _infantryAnimators.FindAll(i => i != null).Count > 1)
		{
			if (injuredSoldier < 0)
			{
				this._infantryAnimators.RemoveAll(i => i == null);
				injuredSoldier = Random.Range(0, this._infantryAnimators.Count);
			}
			_injuredSoldier = _infantryAnimators[injuredSoldier];
			do
			{
				_carryingSoldier = RandomUtils.Choose(_infantryAnimators);
			}
			while (_carryingSoldier == _injuredSoldier || _carryingSoldier == null);
			_injuredSoldier.SetInjured(_carryingSoldier);
		}
		else
		{
			ClearInjury();
		}
	}

	private void ClearInjury()
	{
		if (!IsInjured && _injuredSoldier != null)
		{
			_injuredSoldier.SetInjured(null);
			_injuredSoldier = null;
			_carryingSoldier = null;
		}
	}

	public IEnumerator PlayDisbandAnimation()
	{
		for (int i = 0; i < this._infantryAnimators.Count; i++)
			StartCoroutine(this._infantryAnimators[i].DisbandRoutine());
		while (this.AnyAnimating())
			yield return null;
	}

	public IEnumerator PlayIndirectAttackAnimation(IndirectCombatAction action, ITargetable target, bool success)
	{
		if (target is Unit)
		{
			Unit defendingUnit = target as Unit;
			int targetSoldier = -1;
			Vector3 defendingPosition = target.GetCell().Position;
			if (defendingUnit != null)
			{
				IMoveAnimator movement = defendingUnit.GetComponentInChildren<IMoveAnimator>();
				if (defendingUnit != null && movement != null)
				{
					defendingPosition = movement.VisualOrigin;
				}
			}

			float distance = float.PositiveInfinity;
			float dist = float.PositiveInfinity;
			float farthest = 0.0f;
			int farthestSoldier = -1;
			int closestSoldier = -1;
			for (var i = 0; i < this._infantryAnimators.Count; ++i)
			{
				if (this._infantryAnimators[i].ActiveAndEnabled)
					this._infantryAnimators[i].FaceTarget(target.GetCell().Position);
				distance = (this._infantryAnimators[i].transform.position - defendingPosition).WithY(0f).sqrMagnitude;
				if (distance < dist)
				{
					dist = distance;
					closestSoldier = i;
				}
				if (distance > farthest)
				{
					farthest = distance;
					farthestSoldier = i;
				}
			}
			switch (action.IndirectCombatType)
			{
				case IndirectCombatType.RPG:
					targetSoldier = farthestSoldier;
					break;
				case IndirectCombatType.Snipe:
					targetSoldier = closestSoldier;
					break;
				case IndirectCombatType.Claymore:
					targetSoldier = closestSoldier;
					break;
				default:
					break;
			}

			if (targetSoldier < 0 || targetSoldier >= _infantryAnimators.Count)
				targetSoldier = Random.Range(0, _infantryAnimators.Count);

			switch (action.IndirectCombatType)
			{
				case IndirectCombatType.RPG:
					StartCoroutine(this._infantryAnimators[targetSoldier].RPGRoutine(defendingPosition, success));
					break;
				case IndirectCombatType.Snipe:
					StartCoroutine(this._infantryAnimators[targetSoldier].SnipeRoutine(defendingPosition));
					break;
				case IndirectCombatType.Claymore:
					StartCoroutine(this._infantryAnimators[targetSoldier].ClaymoreRoutine(this._unit.Cell.Position, target.GetCell().Position, success));
					break;
				default:
					break;
			}
		}
		while (this.AnyAnimating())
			yield return null;
	}

	public void OnStored(UnitStorage storage)
	{

	}

	public void OnUnstored(Cell newCell)
	{
		if (this._unit.Cell != null)
		{
			float orientation = Random.Range(-180f, 180f);
			for (int i = 0; i < this._infantryAnimators.Count; i++)
			{
				float angle = (orientation + i * Random.Range(110f, 130f)) * Mathf.Deg2Rad;
				this._infantryAnimators[i].transform.position = this._unit.Cell.Position + new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle)) * 25f * 0.5196152f * Random.Range(0.3f, 0.4f);
				this._infantryAnimators[i].transform.rotation = Quaternion.Euler(0f, -angle * Mathf.Rad2Deg + Random.Range(-10f, 10f), 0f);
				this._infantryAnimators[i].OnUnstored();
			}
			this.SoldierInjured(-1);
		}
	}
}
