/*
 * Randomises an infantry model's look by switching its child meshes on or off. ApplyVariation
 * first sorts the animated model's children in DetectGroups: weapon meshes go to InfantryAnimator,
 * meshes for other infantry types are destroyed, and the rest are bucketed into named variation
 * groups. ChooseVariation then activates one member, or sometimes none, of each group listed for
 * the type. ApplyVariation finally destroys every grouped mesh left inactive. The group dictionary
 * is rebuilt on each call and read by all the picking helpers, so they only work after
 * DetectGroups.
 */
using UnityEngine;
using System.Collections.Generic;

public class InfantryVariation : MonoBehaviour
{
    private InfantryAnimator _animator;
    /// <summary>
    /// Parent of the swappable parts, taken in Awake from the first Animator under this object, so
    /// Awake must run before ApplyVariation.
    /// </summary>
    private Transform _modelTransform;

    InfantryAnimator.InfantryType _infantryType;
    /// <summary>
    /// Maps a lowercase group name such as "helmet" to its candidate meshes in child order.
    /// </summary>
    Dictionary<string, List<GameObject>> _variationGroups = new Dictionary<string, List<GameObject>>();

    void Awake()
    {
        _animator = GetComponent<InfantryAnimator>();
        _modelTransform = GetComponentInChildren<Animator>().transform;
    }

    public void ApplyVariation(InfantryAnimator.InfantryType infantryType)
    {
        _infantryType = infantryType;

        DetectGroups();
        ChooseVariation();

        // Unchosen meshes are destroyed and dropped from their lists; weapon meshes were never
        // grouped and are untouched here.
        foreach (var group in _variationGroups)
        {
            for (int i = 0; i < group.Value.Count; i++)
            {
                if (!group.Value[i].gameObject.activeSelf)
                {
                    Destroy(group.Value[i].gameObject);
                    group.Value.RemoveAt(i);
                    // Steps back so the element that RemoveAt shifts into slot i is not skipped.
                    i--;
                }
            }
        }
    }

    void DetectGroups()
    {
        _variationGroups.Clear();

        // Unity defers Destroy to the end of the frame, so childCount and child indices stay
        // stable while this loop destroys children.
        for (int i = 0; i < _modelTransform.childCount; ++i)
        {
            GameObject child = _modelTransform.GetChild(i).gameObject;

            if (child.name.ToLower() == "gamearmature")
            {
                continue;
            }

            // Carbine meshes count as the rifle only for these types or the enum's default value;
            // for other types the child falls through to the name parsing below.
            if (child.name.ToLower().Contains("carbine") && (_infantryType == InfantryAnimator.InfantryType.US_Infantry || _infantryType == InfantryAnimator.InfantryType.USMC_Infantry || _infantryType == InfantryAnimator.InfantryType.UK_Infantry || _infantryType == InfantryAnimator.InfantryType.ANA_SF || _infantryType == InfantryAnimator.InfantryType.US_SF || _infantryType == default(InfantryAnimator.InfantryType)))
            {
                _animator.SetWeaponModel(InfantryAnimator.Weapon.Rifle, child.gameObject);
                continue;
            }

            if (child.name.ToLower().Contains("ak47") && (_infantryType == InfantryAnimator.InfantryType.MIL_Infantry || _infantryType == InfantryAnimator.InfantryType.TAL_Infantry))
            {
                _animator.SetWeaponModel(InfantryAnimator.Weapon.Rifle, child.gameObject);
                continue;
            }

            if (child.name.ToLower().Contains("sniper"))
            {
                _animator.SetWeaponModel(InfantryAnimator.Weapon.Sniper, child.gameObject);
                continue;
            }

            if (child.name.ToLower().Contains("rpg-7"))
            {
                _animator.SetWeaponModel(InfantryAnimator.Weapon.RPG, child.gameObject);
                continue;
            }

            if (child.name.ToLower().Contains("metaldetector"))
            {
                _animator.SetWeaponModel(InfantryAnimator.Weapon.MetalDetector, child.gameObject);
                continue;
            }

            if (child.name.ToLower().Contains("flamethrower"))
            {
                _animator.SetWeaponModel(InfantryAnimator.Weapon.Flamethrower, child.gameObject);
                continue;
            }

            // Other names are read as type, underscore, group and two digits, split at the last
            // underscore: "US_Infantry_helmet03" gives skin "US_Infantry" and group "helmet". A
            // name without an underscore, or with only a leading one, is destroyed.
            int i_ = child.name.LastIndexOf("_");

            if (i_ <= 0)
            {
                Destroy(child);
                continue;
            }

            string skinName = child.name.Substring(0, i_);

            // The skin prefix must match the enum name exactly, with case, while the group part is
            // lowercased.
            if (skinName != _infantryType.ToString())
            {
                Destroy(child);
                continue;
            }

            string variationGroup = child.name.ToLower().Substring(i_ + 1);
            int variation = 0;

            // A child whose last two characters are not a number joins no group, so it is neither
            // picked nor destroyed.
            if (!int.TryParse(variationGroup.Substring(variationGroup.Length - 2), out variation)) continue;

            variationGroup = variationGroup.Substring(0, variationGroup.Length - 2);

            List<GameObject> group;
            if (_variationGroups.TryGetValue(variationGroup, out group))
            {
                group.Add(child);
            }
            else
            {
                _variationGroups.Add(variationGroup, new List<GameObject> { child });
            }
        }
    }

    /// <summary>
    /// Every group named in a case must exist, or the dictionary indexer in PickOneOf,
    /// PickTheSameOf or DisableGroup throws KeyNotFoundException.
    /// </summary>
    void ChooseVariation()
    {
        switch (_infantryType)
        {
            case InfantryAnimator.InfantryType.ANA_SF:
                PickOneOfOrNothing("addons");
                PickOneOf("head");
                PickOneOfOrNothing("beard");
                PickOneOf("lowerbody");
                PickOneOf("upperbody");
                PickOneOfOrNothing("legpocket");
                break;
            case InfantryAnimator.InfantryType.ANA_Infantry:
                PickOneOfOrNothing("addons");
                PickOneOf("head");
                PickOneOfOrNothing("beard");
                PickOneOf("lowerbody");
                PickOneOf("upperbody");
                PickOneOfOrNothing("legpocket");
                break;
            case InfantryAnimator.InfantryType.MIL_Infantry:
                PickOneOfOrNothing("addons");
                // Beard and shemagh form one pool, so at most one of them appears.
                PickOneOfOrNothing("beard", "shemagh");
                PickOneOf("hands");
                PickOneOf("head");
                PickOneOf("pants");
                PickOneOf("shoes");
                PickOneOf("upperbody");
                break;
            case InfantryAnimator.InfantryType.TAL_Infantry:
                PickOneOfOrNothing("addons");
                PickOneOf("hands");
                PickOneOf("head");
                PickOneOf("pants");
                PickOneOf("shoes");
                PickOneOf("upperbody");
                break;
            case InfantryAnimator.InfantryType.US_Infantry:
                PickOneOfOrNothing("addons");
                PickOneOf("helmet");
                PickOneOf("lowerbody");
                // For a single group the return is the chosen mesh's 1-based number: the second
                // upperbody means a lone head and no arms; otherwise arms and head share an index.
                if( PickOneOf("upperbody") == 2 )
                {
                    PickOneOf("head");
                    DisableGroup("arms");
                }
                else
                {
                    PickTheSameOf("arms", "head");
                }
                PickOneOfOrNothing("nightvis");
                break;
		    case InfantryAnimator.InfantryType.US_SF:
			    PickOneOfOrNothing("mic", "shemagh", "beard");
			    PickTheSameOf("arms", "head");
			    PickOneOf("helmet");
			    PickOneOf("lowerbody");
			    PickOneOf("upperbody");
			    PickOneOfOrNothing("sunglasses");
			    break;
                
            case InfantryAnimator.InfantryType.UK_Infantry:
                PickOneOfOrNothing("addons");
                PickOneOf("helmet");
                PickOneOf("legs");
                if( PickOneOf("torso") == 2 )
                {
                    PickOneOf("head");
                    DisableGroup("arms");
                }
                else
                {
                    PickTheSameOf("arms", "head");
                }
                break;
            case InfantryAnimator.InfantryType.USMC_Infantry:
                PickOneOfOrNothing("addons");
                PickOneOf("helmet");
                PickOneOf("lowerbody");
                PickOneOf("upperbody");
                PickOneOf("head");
                break;
            default:
                break;
        }
    }

    private void DisableGroup(string group)
    {
        List<GameObject> chosenVariations = _variationGroups[group];

        for (int i = 0; i < chosenVariations.Count; i++)
        {
            chosenVariations[i].SetActive(false);
        }
    }

    private void PickOneOfOrNothing(params string[] groups)
    {
        // The odds passed to RandomUtils.Chance are 1 over this total: "addons" with 3 meshes
        // gives 4, so 1/4. When it returns true, every member of the named groups is hidden.
        int variations = 1; // Start with 1, to count the being naked scenario
        List<GameObject> group;
        List<string> existingGroups = new List<string>();
        for (int i = 0; i < groups.Length; i++)
        {
            if (_variationGroups.TryGetValue(groups[i], out group))
            {
                variations += group.Count;
                existingGroups.Add(groups[i]);
            }
            else
            {
                Debug.LogFormat("====== Group {0} doesn't exist", groups[i]);
            }
        }

        if (RandomUtils.Chance(1f / variations))
        {
            for (int i = 0; i < groups.Length; i++)
            {
                if (_variationGroups.TryGetValue(groups[i], out group))
                {
                    for (int k = 0; k < group.Count; k++)
                    {
                        group[k].SetActive(false);
                    }
                }
            }

            return;
        }

        // Only groups that exist are passed on, so a missing group is logged but never reaches the
        // throwing indexer.
        PickOneOf(existingGroups.ToArray());
    }

    /// <summary>
    /// Picks one group uniformly, whatever the group sizes, then draws an index in every group and
    /// activates only the drawn index in the chosen group. It returns one more than the index drawn
    /// for the last group processed.
    /// </summary>
    private int PickOneOf(params string[] groups)
    {
        int randomGroup = Random.Range(0, groups.Length);
        int randomVariation = 0;

        for (int i = 0; i < groups.Length; i++)
        {
            List<GameObject> chosenVariations = _variationGroups[groups[i]];
            randomVariation = Random.Range(0, chosenVariations.Count);

            for (int j = 0; j < chosenVariations.Count; j++)
            {
                chosenVariations[j].SetActive(i == randomGroup && j == randomVariation);
            }
        }
        return randomVariation + 1;
    }

    private void PickTheSameOf(params string[] groups)
    {
        // One index, drawn from the first group's size, is used for all groups so matching parts
        // line up. A later group with fewer members ends with none active.
        int variation = Random.Range(0, _variationGroups[groups[0]].Count);

        for (int i = 0; i < groups.Length; i++)
        {
            List<GameObject> chosenVariations = _variationGroups[groups[i]];
            for (int j = 0; j < chosenVariations.Count; j++)
            {
                chosenVariations[j].SetActive(j == variation);
            }
        }
    }
}
