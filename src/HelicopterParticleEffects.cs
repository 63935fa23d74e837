/*
 * Plays the landing or take-off particle systems together with the matching animator trigger.
 */
using UnityEngine;

public class HelicopterParticleEffects : MonoBehaviour
{
    public HelicopterEffectType _helicopterEffectType;
    public Animator _animator;
    public ParticleSystem[] _landing;
    public ParticleSystem[] _take_off;

    /// <summary>
    /// Enum values other than landing and take_off do nothing.
    /// </summary>
    public void PlayParticleEffect(HelicopterEffectType _hET)
    {
        switch(_hET)
        {
            case HelicopterEffectType.landing:
                foreach (ParticleSystem ps in _landing)
                {
                    ps.Play();
                }
                _animator.SetTrigger("landing");
                break;
            case HelicopterEffectType.take_off:
                foreach (ParticleSystem ps in _take_off)
                {
                    ps.Play();
                }
                _animator.SetTrigger("takeOff");
                break;
        }
    }
}
