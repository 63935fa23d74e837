/*
 * Lowers a village's hearts and minds by an amount that comes from the performing unit's enemy AI.
 * Only structures that carry a Village component can be targeted. Execution resolves the structure
 * from the target's cell and pans the camera only when human players can detect the unit, then
 * applies the decrease.
 */
using UnityEngine;
using System.Collections;

public class IntimidateAction : TargetableUnitAction
{
    public override bool ShowButton { get { return false; } }

    public override string GetTooltipText()
    {
        return "Intimidate Village";
    }

    public override ITargetable GetTargetAtCell(Cell targetCell)
    {
        // Cells with no structure, or with a structure that is not a village, yield null and so
        // cannot be targeted.
        return !targetCell.HasStructure || !targetCell.Structure.HasComponent<Village>() ? null : targetCell.Structure;
    }

    protected override IEnumerator ExecutionRoutine(ITargetable target)
    {
        Structure targetStructure = target.GetCell().Structure;

        if (targetStructure == null)
        {
            Cell targetCell = target.GetCell();
            targetStructure = targetCell.Structure;
        }

        if (targetStructure)
        {
            if (targetStructure.HasComponent<Village>())
            {
                yield return CommandManager.Instance.StartCoroutine(IntimidateRoutine(targetStructure));
            }
        }
        else
        {
            // A target whose cell holds no structure is treated as an error, not as a silent
            // no-op.
            throw new UnityException("Target is not a structure: " + target);
        }
    }

    IEnumerator IntimidateRoutine(Structure targetStructure)
    {
        // Go to the performing unit if necessary
        if (_unit.HasDetectable && _unit.Detectable.IsDetectedBy(PlayerType.Human))
        {
            yield return FollowCamera.Instance.View(transform.position, 0.5f);
        }

        Village targetVillage = targetStructure.GetComponent<Village>();
        // The outcome amount is read from the unit's AI, which must be an EnemyUnitAI for this to
        // work.
        targetVillage.DecreaseHeartsAndMinds((_unit.AI as EnemyUnitAI).IntimidateHMOutcome, HeartsAndMindsCause.Intimidation);

        yield return null;
    }
}
