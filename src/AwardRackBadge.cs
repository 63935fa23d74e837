/*
 * Holds one rack badge's award type and priority, caches its award order from the player profile,
 * and orders badges for the rack. A positive award order means the award is held, and
 * UpdateAwardOrder shows or hides the badge to match. UpdateAwardOrder must run before Compare for
 * the order to be current.
 */
using UnityEngine;

public class AwardRackBadge : MonoBehaviour
{
    [SerializeField]
    private AwardType _awardType;

    [SerializeField]
    private int _priority;

    private int _awardOrder;

    public AwardType AwardType
    {
        get { return this._awardType; }
    }

    public int Priority
    {
        get { return this._priority; }
    }

    public int AwardOrder
    {
        get { return this._awardOrder; }
    }

    public bool IsAwarded
    {
        get { return this._awardOrder > 0; }
    }

    /// <summary>
    /// Unawarded badges sort before awarded ones. Two awarded badges sort by descending priority,
    /// so priority 5 comes before 2. Equal priorities fall back to ascending award order.
    /// </summary>
    public static int Compare (AwardRackBadge lhs, AwardRackBadge rhs)
    {
        if(lhs._awardOrder > 0 && rhs._awardOrder > 0)
        {
            // If both awards are already in play, compare their priorities
            if (lhs._priority < rhs._priority)
            {
                return 1;
            }
            else if (lhs._priority > rhs._priority)
            {
                return -1;
	        }
        }

		if (lhs._awardOrder > rhs._awardOrder)
		{
			return 1;
		}
		else if (lhs._awardOrder < rhs._awardOrder)
		{
			return -1;
		}

		return 0;
	}

    public void UpdateAwardOrder()
    {
        this._awardOrder = SingletonBehaviour<PlayerProfile>.Instance.GetAwardOrder(this._awardType);
        this.gameObject.SetActive(this._awardOrder > 0);
    }
}
