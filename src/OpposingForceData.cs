/*
 * An army type and title for an opposing force, set in the inspector and exposed read-only.
 */
using UnityEngine;

[System.Serializable]
public class OpposingForceData
{
	[SerializeField] private ArmyType _armyType;
	[SerializeField] private string _title;

	public ArmyType ArmyType => _armyType;
	public string Title => _title;
}
