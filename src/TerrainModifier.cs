/*
 * Inspector-set values exposed through read-only properties: an effect radius (10 by default), an
 * absolute elevation and an elevation mode. The class has no behaviour of its own.
 */
using UnityEngine;

public class TerrainModifier : MonoBehaviour {
	[Header("Elevation")]
	[SerializeField]
	private float _effectRadius = 10f;
	[SerializeField]
	private float _absoluteElevation;
	[SerializeField]
	private TerrainModifierElevation _elevationType;

	public float EffectRadius { get { return _effectRadius; } }
	public float AbsoluteElevation { get { return _absoluteElevation; } }
	public TerrainModifierElevation ElevationType { get { return _elevationType; } }
}
