/*
 * A serialized record of one political points change: the turn it happened, the amount it changed
 * by, and its cause. It matches the hearts-and-minds change record in layout.
 */
using UnityEngine;

[System.Serializable]
public struct PoliticalPointsHistory
{
    [SerializeField]
    private int _turn;
    [SerializeField]
    private int _delta;
    [SerializeField]
    private PoliticalPointsCause _cause;

    public PoliticalPointsHistory(int turn, int delta, PoliticalPointsCause cause)
    {
        _turn = turn;
        _delta = delta;
        _cause = cause;
    }

    public int Turn
    {
        get { return _turn; }
    }

    public int Delta
    {
        get { return _delta; }
    }

    public PoliticalPointsCause Cause
    {
        get { return _cause; }
    }
}
