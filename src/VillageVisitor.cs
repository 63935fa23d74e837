/*
 * Holds a unit's village-visit settings and rolls its chance to gain intel.
 */
using UnityEngine;
using UnityEngine.Events;

public class VillageVisitor : UnitBehaviour
{
    [Tooltip("Visiting a village will reveal its new allegiance.")]
    [SerializeField]
    private bool _revealAllegiance;

    [Tooltip("Visiting a village has a chance to reveal new intel.")]
    [SerializeField]
    private bool _revealIntel;

    [Tooltip("The additional chance to reveal new intel.")]
    [SerializeField]
    [Clamp(0,100)]
    private int _additionalChanceToRevealIntel;
    
    public bool RevealAllegiance
    {
        get { return _revealAllegiance; }
    }

    public bool RevealIntel
    {
        get { return _revealIntel; }
    }

    public bool RollForIntel(int heartsAndMinds)
    {
        // The chance adds hearts and minds, this unit's bonus and the neutral player's modifier as
        // a percent, then clamps it to 0..1; for example, 30 + 20 + 10 gives 0.6. No roll happens
        // when intel is off.
        return _revealIntel && RandomUtils.Chance(Mathf.Clamp01((heartsAndMinds + _additionalChanceToRevealIntel + A11NeutralPlayer.Instance.ModifiedVisitorAdditionalChanceToGainIntel) / 100f));
    }
}
