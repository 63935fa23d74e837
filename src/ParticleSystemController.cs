/*
 * Turns emission on or off for every assigned particle system, from code or from the inspector
 * context menu. Turning emission off stops new particles but lets existing ones finish their
 * lifetime.
 */
using UnityEngine;

public class ParticleSystemController : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem[] _particleSystems;

    [ContextMenu("EnableEmitters")]
    public void EnableEmitters()
    {
        for (int i = 0; i < _particleSystems.Length; i++)
        {
            // The emission module is a struct handle; setting enabled on this local copy still
            // writes through to the particle system.
            var emission = _particleSystems[i].emission;
            emission.enabled = true;
        }
    }

    [ContextMenu("DisableEmitters")]
    public void DisableEmitters()
    {
        for (int i = 0; i < _particleSystems.Length; i++)
        {
            var emission = _particleSystems[i].emission;
            emission.enabled = false;
        }
    }
}
