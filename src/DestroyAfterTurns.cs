/*
 * Records the completed-turn count when initialized and removes the unit at the end of the turn
 * once its lifespan is used up.
 */
using UnityEngine;

public class DestroyAfterTurns : UnitBehaviour, ITurnListener, IInitializable
{
	[Tooltip("The number of turns that the unit will be available.")]
	[MinValue(1)]
	[SerializeField]
	private int _lifespan;

	// Save
	[SaveValue]
	private int _spawnTurn;

	public int Lifespan { get { return _lifespan; } }

	public override void PreCellRegistration(CellObject cellObject)
	{
		base.PreCellRegistration(cellObject);

		// Deferred until after cell objects so the player's turn count is read once objects are in
		// place.
		Initializer.Register(this, InitializerOrder.AfterCellObjects);
	}

	public void Initialize()
	{
		_spawnTurn = A11HumanPlayer.Instance.CompletedTurns;
	}

	public void OnTurnStart()
	{
	}

	public void OnTurnEnd()
	{
		// With spawn turn 4 and lifespan 2, removal happens at the end of turn 6.
		if ((_spawnTurn + _lifespan) <= A11HumanPlayer.Instance.CurrentTurn)
		{
			Unit.Remove();
		}
	}
}
