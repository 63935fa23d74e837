/*
 * Empty MonoBehaviour with no members, so it carries no data or behaviour.
 */
using UnityEngine;

public class CellMarker : MonoBehaviour
{
}
