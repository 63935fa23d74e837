/*
 * Passes two transforms' local-to-world matrices to the renderer's material every frame, in the
 * editor as well, as _StormMatrix1 and _StormMatrix2. It writes the shared material, so every
 * renderer using that material gets the same values.
 */
using UnityEngine;

[ExecuteInEditMode]
public class StormEffect : MonoBehaviour
{
    [SerializeField]
    private Transform _stormVector1;

    [SerializeField]
    private Transform _stormVector2;

    private void Update()
    {
        var renderer = GetComponent<Renderer>();

        if (renderer != null && _stormVector1 != null && _stormVector2 != null)
        {
            Material instanceMaterial = renderer.sharedMaterial;
            instanceMaterial.SetMatrix("_StormMatrix1", _stormVector1.localToWorldMatrix);
            instanceMaterial.SetMatrix("_StormMatrix2", _stormVector2.localToWorldMatrix);
        }
    }
}
