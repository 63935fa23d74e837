/*
 * A serialized record of one hearts-and-minds change: the turn it happened, the amount it changed
 * by, and its cause. Its private serialized fields let Unity store it, while its properties only
 * read them.
 */
using UnityEngine;

[System.Serializable]
public struct HeartsAndMindsDelta
{
    [SerializeField]
    private int _turn;
    [SerializeField]
    private int _delta;
    [SerializeField]
    private HeartsAndMindsCause _cause;

    public HeartsAndMindsDelta(int turn, int delta, HeartsAndMindsCause cause)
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

    public HeartsAndMindsCause Cause
    {
        get { return _cause; }
    }
}
