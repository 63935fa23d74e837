/*
 * The hearts-and-minds value of one village at one turn. After construction only that value can
 * change, through Update. Instances sort by turn, then by village index, so sorting a list puts
 * entries in turn order.
 */
using UnityEngine;

[System.Serializable]
public class HeartsAndMindsVillage : System.IComparable
{
    [SerializeField]
    private int _turn;
    [SerializeField]
    private int _heartsAndMinds;
    [SerializeField]
    private int _villageIndex;

    public HeartsAndMindsVillage(int turn, int hmValue, int villageIndex)
    {
        _turn = turn;
        _heartsAndMinds = hmValue;
        _villageIndex = villageIndex;
    }

    public int Turn
    {
        get { return _turn; }
    }

    public int HeartsAndMinds
    {
        get { return _heartsAndMinds; }
    }

    public int VillageIndex
    {
        get { return _villageIndex; }
    }

    public void Update(int value)
    {
        _heartsAndMinds = value;
    }

    public int CompareTo(object obj)
    {
        if (!(obj is HeartsAndMindsVillage))
        {
            throw new UnityException(string.Format("Can't compare HeartsAndMindsVillage to {0}", obj.GetType().Name));
        }

        var another = (HeartsAndMindsVillage)obj;

        // Subtracting gives the order: turns 3 and 5 give -2, so the first sorts earlier. Equal
        // turns fall back to the village index. A null argument also fails, at the GetType call
        // above.
        var diff = _turn - another.Turn;
        if (diff != 0)
        {
            return diff;
        }

        return _villageIndex - another.VillageIndex;
    }
}
