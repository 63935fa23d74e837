/*
 * Records per-turn campaign statistics in a singleton that saves and loads itself with
 * JsonUtility. It keeps hearts-and-minds and political point totals by turn, per-cause delta logs,
 * per-village values, casualty and engagement counters, and a contact grid. Log methods read the
 * current turn from PlayerManager, while Get methods take a turn and scan or index the lists.
 * Total lists keep turn N at index N-1. The ContactHistory grid is sized from the Scenario grid
 * and created whenever a Scenario exists and the grid is missing or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public class History : SingletonBehaviour<History>, ICustomSavable
{
	[SerializeField]
	private List<HeartsAndMindsDelta> _heartsAndMindsDelta = new List<HeartsAndMindsDelta>();

	[SerializeField]
	private List<HeartsAndMindsVillage> _heartsAndMindsVillage = new List<HeartsAndMindsVillage>();

	[SerializeField]
	private List<int> _heartsAndMindsTotal = new List<int>();

	[SerializeField]
	private List<PoliticalPointsHistory> _politicalPointsHistory = new List<PoliticalPointsHistory>();

	[SerializeField]
	private List<int> _politicalPointsTotal = new List<int>();

	[SerializeField]
	private ContactHistory _contactHistory;

	[SerializeField]
	private int _engagementsWon;

	[SerializeField]
	private int _militiaMissions;

	[SerializeField]
	private int _totalEngagements;

	/// <summary>
	/// Indexed by (int)ArmyType and sized by EnumCount.ArmyType.
	/// </summary>
	[SerializeField]
	private int[] _casualtiesByArmy = new int[EnumCount.ArmyType];

	/// <summary>
	/// A bit mask over UnitType; LogCasualty counts only the types whose bit is set, and the
	/// default is every type.
	/// </summary>
	[SerializeField, BitFieldAttribute(typeof(UnitType))]
	private int _casualtyMask = BitField.Everything;
//===========================access-only private vars
	private int _minHeartsAndMindsAverage = 100;
	/// <summary>
	/// RegisterContact adds one fresh ContactPoint per call, and OnTurnEnd clears the list.
	/// </summary>
	[SerializeField]
	private List<ContactPoint> _lastTurnContacts = new List<ContactPoint>();
	public ContactHistory ContactHistory {	 get { return _contactHistory;}	}
	public int EngagementsWon {	 get { return _engagementsWon;}	}
	public int MilitiaMissions { get { return _militiaMissions; } }
	public int TotalEngagements { get { return _totalEngagements; } }
	/// <summary>
	/// This starts at 100 and only ever decreases, so it records only averages below 100.
	/// </summary>
	public int MinHeartsAndMindsAverage {	 get {return _minHeartsAndMindsAverage;}	}
	public List<ContactPoint>	LastTurnContacts { get { return _lastTurnContacts;}	}
	//===================================================
	#region Save & Load Items
	public string SaveClassName	{ get { return GetType().Name; } }

	#endregion
	#region Public

	public override void Awake()
	{
		base.Awake();
		InitializeContactPoints();
	}

	/// <summary>
	/// Missing turns are filled by carrying the last value forward. With turn 4 and two stored
	/// entries, slots 3 and 4 receive the value of slot 2, then slot 4 is overwritten. If nothing
	/// is stored yet, the filler is 0.
	/// </summary>
	public void LogHeartsAndMindsAverage(int averageHeartsAndMinds)
	{
		int turn = SingletonBehaviour<PlayerManager>.Instance.CurrentPlayer.CurrentTurn;
		while (_heartsAndMindsTotal.Count < turn)
			_heartsAndMindsTotal.Add(GetHeartsAndMindsAverage(turn));
		_heartsAndMindsTotal[turn - 1] = averageHeartsAndMinds;

		if (averageHeartsAndMinds < _minHeartsAndMindsAverage)
			_minHeartsAndMindsAverage = averageHeartsAndMinds;
	}

	public void LogHeartsAndMindsDelta(int delta, HeartsAndMindsCause cause)
	{
		_heartsAndMindsDelta.Add(new HeartsAndMindsDelta(SingletonBehaviour<PlayerManager>.Instance.CurrentPlayer.CurrentTurn, delta, cause));
	}

	public void LogVillageHeartsAndMinds(int value, Village village, int turn)
	{
		// An existing entry is matched on both turn and village index, and updated in place rather
		// than duplicated.
		var index = _heartsAndMindsVillage.FindIndex(v => v.Turn == turn && v.VillageIndex == village.VillageIndex);
		if (index < 0)
		{
			_heartsAndMindsVillage.Add(new HeartsAndMindsVillage(turn, value, village.VillageIndex));
		}
		else
		{
			_heartsAndMindsVillage[index].Update(value);
		}
		// GetVillageHeartsAndMinds takes the last matching entry in this sorted order.
		_heartsAndMindsVillage.Sort();
	}

	public void LogVillageHeartsAndMinds(int value, Village village)
	{
		int turn = SingletonBehaviour<PlayerManager>.Instance.CurrentPlayer.CurrentTurn;
		LogVillageHeartsAndMinds(value, village, turn);
	}

	/// <summary>
	/// This uses the same carry-forward filling as LogHeartsAndMindsAverage.
	/// </summary>
	public void LogPoliticalPoints(int politicalPoints)
	{
		int turn = SingletonBehaviour<PlayerManager>.Instance.CurrentPlayer.CurrentTurn;
		while (_politicalPointsTotal.Count < turn)
			_politicalPointsTotal.Add(GetPoliticalPoints(turn));
		_politicalPointsTotal[turn - 1] = politicalPoints;
	}

	public void LogPoliticalPointsDelta(int delta, PoliticalPointsCause cause)
	{
		_politicalPointsHistory.Add(new PoliticalPointsHistory(SingletonBehaviour<PlayerManager>.Instance.CurrentPlayer.CurrentTurn, delta, cause));
	}

	public void LogCasualty(ArmyType army, UnitType unitType)
	{
		if (BitField.Contains(_casualtyMask, unitType))
			_casualtiesByArmy[(int)army] += 1;
	}

	public void LogMilitiaMission()
	{
		_militiaMissions += 1;
	}

	/// <summary>
	/// A fight counts only if a human army took part. For example, human over Taliban adds one to
	/// both counters, Taliban over human adds only to the total, and two non-human armies add
	/// nothing.
	/// </summary>
	public void LogEngagement(ArmyType victoriousArmy, ArmyType defeatedArmy)
	{
		if (victoriousArmy.IsHuman() || defeatedArmy.IsHuman())
		{
			_totalEngagements += 1;
		}
		if (victoriousArmy.IsHuman())
		{
			_engagementsWon += 1;
		}
	}

	public int GetCasualtyCount(ArmyType army)
	{
		return _casualtiesByArmy[(int)army];
	}

	/// <summary>
	/// Turns past the stored range return the last value. With [50,60,70], turn 5 gives 70 and turn
	/// 2 gives 60; an empty list gives 0.
	/// </summary>
	public int GetHeartsAndMindsAverage(int turn)
	{
		if (_heartsAndMindsTotal.Count < 1)
			return 0;
		if (turn >= _heartsAndMindsTotal.Count)
			return _heartsAndMindsTotal[_heartsAndMindsTotal.Count - 1];
		return _heartsAndMindsTotal[turn - 1];
	}

	public int GetHeartsAndMindsDelta(int turn)
	{
		int sum = 0;
		for (int i = 0; i < _heartsAndMindsDelta.Count; i++)
			if (_heartsAndMindsDelta[i].Turn == turn)
				sum += _heartsAndMindsDelta[i].Delta;
		return sum;
	}

	public int GetVillageHeartsAndMinds(int turn, Village village)
	{
		// All entries up to the requested turn are collected, and the last in sorted order is
		// taken. A village with no entry yet gives 0.
		var hmList = _heartsAndMindsVillage.FindAll(h => h.Turn <= turn && h.VillageIndex == village.VillageIndex);
		if (hmList.Count == 0)
			return 0;
		return hmList[hmList.Count - 1].HeartsAndMinds;
	}

	public int GetHeartsAndMindsDelta(int turn, HeartsAndMindsCause cause)
	{
		int sum = 0;
		for (int i = 0; i < _heartsAndMindsDelta.Count; i++)
			if (_heartsAndMindsDelta[i].Turn == turn)
				if (_heartsAndMindsDelta[i].Cause == cause)
					sum += _heartsAndMindsDelta[i].Delta;
		return sum;
	}

	public int GetPoliticalPoints(int turn)
	{
		if (_politicalPointsTotal.Count < 1)
			return 0;
		if (turn >= _politicalPointsTotal.Count)
			return _politicalPointsTotal[_politicalPointsTotal.Count - 1];
		return _politicalPointsTotal[turn - 1];
	}

	/// <summary>
	/// This fills turns 1 to turnCount using the carry-forward lookup. An empty history yields an
	/// empty list rather than zeros.
	/// </summary>
	public void GetPoliticalPoints(List<int> politicalPoints, int turnCount)
	{
		politicalPoints.Clear();
		if (_politicalPointsTotal.Count < 1)
			return;
		for (int i = 0; i < turnCount; i++)
			politicalPoints.Add(GetPoliticalPoints(i + 1));
	}

	public int GetPoliticalPointsDelta(int turn)
	{
		int sum = 0;
		for (int i = 0; i < _politicalPointsHistory.Count; i++)
			if (_politicalPointsHistory[i].Turn == turn)
				sum += _politicalPointsHistory[i].Delta;
		return sum;
	}

	public int GetPoliticalPointsDelta(int turn, PoliticalPointsCause cause)
	{
		int sum = 0;
		for (int i = 0; i < _politicalPointsHistory.Count; i++)
			if (_politicalPointsHistory[i].Turn == turn)
				if (_politicalPointsHistory[i].Cause == cause)
					sum += _politicalPointsHistory[i].Delta;
		return sum;
	}
	#endregion

	#region contact points
	public void InitializeContactPoints()
	{
		// A grid that already has contacts, for example one restored by Load, is kept.
		if (SingletonBehaviour<Scenario>.HasInstance)
			if (_contactHistory == null || _contactHistory.GetCount() == 0)
				_contactHistory = new ContactHistory(SingletonBehaviour<Scenario>.Instance.GridWidth, SingletonBehaviour<Scenario>.Instance.GridHeight, SingletonBehaviour<Scenario>.Instance.GridOffset);
	}

	public void RegisterContact(Cell cell, ArmyType army)
	{
		InitializeContactPoints();
		if (_contactHistory == null)
			return;

		var contact = _contactHistory.GetCell (cell.Coordinate);
		// if cell doesnt exist, create new contactpoint and add it to grid
		if (contact == null)
		{
			contact = new ContactPoint (cell.Coordinate);
			// The grid point accumulates counts over all turns, while the separate newContact
			// records only this single call for the current turn.
			_contactHistory.SetCell (cell.Coordinate, contact);
		}
		// The stored point's coordinate is rewritten to match the cell it was fetched for.
		if (contact.coordinate != cell.Coordinate)
			contact.coordinate = cell.Coordinate;
		var newContact = new ContactPoint(cell.Coordinate);
		_lastTurnContacts.Add(newContact);

		// Only Militia and Taliban are counted; any other army still adds a last-turn entry with
		// zero counts.
		if (army == ArmyType.Militia)
		{
			newContact.militiaContacts += 1;
			contact.militiaContacts += 1;
		}
		if (army == ArmyType.Taliban)
		{
			newContact.talibanContacts += 1;
			contact.talibanContacts += 1;
		}
	}

	public void RegisterMine(Cell cell)
	{
		InitializeContactPoints();
		var contact = _contactHistory.GetCell (cell.Coordinate);
		// if cell doesnt exist, create new contactpoint and add it to grid
		if (contact == null)
		{
			contact = new ContactPoint (cell.Coordinate);
			// Off-grid cells are not stored, so their mine count lands only on this local
			// ContactPoint.
			if (_contactHistory.IsOnGrid(cell.Coordinate)) {
				_contactHistory.SetCell(cell.Coordinate, contact);
			}
		}
		if (contact.coordinate != cell.Coordinate)
			contact.coordinate = cell.Coordinate;
		contact.mineContacts += 1;
	}
	#endregion
	//ICustomSavable==========================================
	#region Save & Load Items
	public string Save()
	{
		// JsonUtility writes only fields Unity serializes, so _minHeartsAndMindsAverage is not
		// saved.
		return JsonUtility.ToJson(this);
	}
	public void Load(SaveData saveData)
	{
		// The saved values are written onto this existing instance rather than creating a new one.
		JsonUtility.FromJsonOverwrite(saveData.customData, this);
	}
	#endregion
	public void OnTurnStart()
	{
	}

	public void OnTurnEnd()
	{
		_lastTurnContacts.Clear();
	}
}
