/*
 * Draws a wire box of width _size.x, depth _size.y and height _flatness, which Update resets to 1
 * every frame, even in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class HeightTester : MonoBehaviour
{
    #region Fields
    [SerializeField] private float _flatness;
    [SerializeField] private Vector3 _size = Vector3.one;
    #endregion

    #region Methods
    private void Update()
    {
        _flatness = 1f;
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawWireCube(transform.position, new Vector3(_size.x, _flatness, _size.y));
    }
    #endregion
}
