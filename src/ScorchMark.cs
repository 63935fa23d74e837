/*
 * Scorch decal decorator that fades its decal's alpha to zero over 2 s and then recycles itself.
 * The fade starts 0.2 s after spawn if its cell's world cell holds a structure, or when another
 * decorator is added to its cell.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Retro;

public class ScorchMark : Decorator
{
    private RetroTweenSequence _sequence = null;

    public override void OnSpawn()
    {
        base.OnSpawn();

        StartCoroutine(TestFadeCoroutine());
    }

    public override void UpdateDecorator()
    {

    }

    void OnDestroy()
    {
        // Stops a running fade so its callbacks no longer run on a destroyed object.
        if (_sequence != null)
            _sequence.Stop();
    }

    IEnumerator TestFadeCoroutine()
    {
        yield return new WaitForSeconds(0.2f);

        // Temporary Test Code
        if (Cell != null && Cell.HasWorldCell && Cell.WorldCell.HasStructure)
        {
            RemoveDecorator();
        }
    }

    void RemoveDecorator()
    {
        // With no decal in the children nothing happens and the scorch mark stays.
        BBDecalBase decal = GetComponentInChildren<BBDecalBase>();
        if (decal != null)
        {
            Color start = decal.Colour;
            Color end = decal.Colour;
            end.a = 0.0f;

            _sequence = RetroTween.New(this).Tween((t) =>
            {
                // Both checks use Unity's destroyed-object comparison, since the tween can outlive
                // the decal or this decorator.
                if (decal != null && this != null)
                    decal.Colour = RetroMath.Lerp(start, end, t);
            }, 2.0f).Then().Action((obj) =>
            {
                if(this != null)
                {
                    // Cleared before recycling so OnDestroy does not stop a finished sequence.
                    _sequence = null;
                    ObjectFactory.Recycle(gameObject);
                }
            })
            .Execute();
        }
    }

    public override void OnAddedToMyCell(Decorator decorator)
    {
        RemoveDecorator();
    }
}
