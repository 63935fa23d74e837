/*
 * Reorders award objects and moves them into the slots they held at Awake. Slot i goes to the i-th
 * award after sorting, and the sort is redone whenever the uniform refreshes.
 */
using UnityEngine;
using System.Collections.Generic;

public class SortAwards : MonoBehaviour, IUniformListener
{
	[SerializeField]
	private bool _applyPositions = true;

	private List<Vector3> _positions = new List<Vector3>();
	private List<ISortedAward> _sortedAwards = new List<ISortedAward>();

	private void Awake()
	{
		GetComponentsInChildren<ISortedAward>(_sortedAwards);

		for (int i=0; i<_sortedAwards.Count; i++)
		{
			_positions.Add(_sortedAwards[i].transform.localPosition);
		}
	}

	public void RefreshUniform()
	{
		_sortedAwards.Sort(Compare);

		if (_applyPositions)
		{
			for (int i=0; i<_sortedAwards.Count; i++)
			{
				_sortedAwards[i].transform.localPosition = _positions[i];
			}
		}
	}

	/// <summary>
	/// Awarded entries (order above 0) come before unawarded ones. Among awarded entries, higher
	/// Priority wins, then lower order. For example, priority 5 precedes priority 2, and two
	/// priority-2 awards with orders 1 and 3 sort as 1 then 3. Unawarded entries compare equal.
	/// </summary>
	public static int Compare(ISortedAward lhs, ISortedAward rhs)
	{
		int lhsOrder = lhs.GetAwardOrder();
		int rhsOrder = rhs.GetAwardOrder();

		if (lhsOrder > 0 && rhsOrder > 0)
		{
			if (lhs.Priority < rhs.Priority)
			{
				return 1;
			}
			else if (lhs.Priority > rhs.Priority)
			{
				return -1;
			}
			else if (lhsOrder > rhsOrder)
			{
				return 1;
			}
			else if (lhsOrder < rhsOrder)
			{
				return -1;
			}
			else
			{
				return 0;
			}
		}
		else if (lhsOrder < 1 && rhsOrder < 1)
		{
			return 0;
		}
		else if (lhsOrder > 0)
		{
			return -1;
		}
		else
		{
		    return 1;
		}
	}
}
