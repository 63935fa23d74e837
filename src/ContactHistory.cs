/*
 * A hex grid of contact points, sized and offset at construction.
 */
using UnityEngine;

[System.Serializable]
public class ContactHistory : HexGrid<ContactPoint>
{
	public ContactHistory (int width, int height, Vector2 offset) : base (width, height, offset)
	{
	}
}
