/*
 * Counts militia, Taliban and mine contacts at one hex coordinate. A point is valid only once at
 * least one of its counts is above zero.
 */
using UnityEngine;

[System.Serializable]
public class ContactPoint : IHexGridValidator
{
	public int militiaContacts;
    public int talibanContacts;
    public int mineContacts;
    public HexCoordinate coordinate;

    public ContactPoint (HexCoordinate coordinate)
    {
        this.coordinate = coordinate;
    }

    public bool IsValid ()
    {
        return militiaContacts > 0 || talibanContacts > 0 || mineContacts > 0;
    }
}
