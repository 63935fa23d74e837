/*
 * Passes a unit to every IUnitInfo beneath it. Awake gathers them including inactive ones, so
 * hidden sub-displays are updated too.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitDisplay : MonoBehaviour
{
	private List<IUnitInfo> _unitInfos = new List<IUnitInfo>();
	
	private void Awake()
	{
		base.GetComponentsInChildren<IUnitInfo>(true, this._unitInfos);
	}

	public void Setup(Unit unit)
	{
		for (int i = 0; i < this._unitInfos.Count; i++)
		{
			this._unitInfos[i].SetCellObject(unit);
		}
	}
}
