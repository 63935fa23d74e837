using UnityEngine;

/// <summary>
/// Snaps an object to the closest hex position
/// </summary>
[ExecuteInEditMode]
public class SnapToHex : MonoBehaviour
{
}
