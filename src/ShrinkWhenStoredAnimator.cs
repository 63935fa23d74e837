/*
 * Slides the parent unit between its own position and the storage's position while scaling this
 * object between full size and zero, over a serialized duration. Awake must find the parent unit
 * before either animation coroutine runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShrinkWhenStoredAnimator : MonoBehaviour, IUnitStorageAnimator
{
    private Unit _unit;

    [SerializeField]
    private float _duration = 0.5f;

    private void Awake()
    {
        _unit = GetComponentInParent<Unit>();
    }

    public IEnumerator PlayStoreAnimation(UnitStorage storage)
    {
        Duration duration = new Duration(_duration);

        Vector3 startPosition = _unit.transform.position;

        while(!duration.HasElapsed)
        {
            _unit.transform.position = Vector3.Lerp(startPosition, storage.transform.position, duration.ProportionElapsed);

            // The same value drives all three axes, so the shape keeps its proportions; at
            // ProportionRemaining 0.25 each axis is 0.25.
            transform.localScale = new Vector3(duration.ProportionRemaining, duration.ProportionRemaining, duration.ProportionRemaining);

            yield return null;
        }

        // The final loop frame can stop short of the exact end, so position and scale are set to
        // their end values here.
        _unit.transform.position = storage.transform.position;

        transform.localScale = Vector3.zero;
    }

    public IEnumerator PlayUnstoreAnimation(UnitStorage storage, Cell targetCell)
    {
        Duration duration = new Duration(_duration);

        // The unit's current position is taken as the destination, so it must already sit at its
        // target before this coroutine starts.
        Vector3 destinationPosition = _unit.transform.position;

        while(!duration.HasElapsed)
        {
            _unit.transform.position = Vector3.Lerp(storage.transform.position, destinationPosition, duration.ProportionElapsed);

            transform.localScale = new Vector3(duration.ProportionElapsed, duration.ProportionElapsed, duration.ProportionElapsed);

            yield return null;
        }

        _unit.transform.position = destinationPosition;
        transform.localScale = Vector3.one;
    }

    public IEnumerator PlayPreLoadAnimation()
    {
        yield break;
    }

    public IEnumerator PlayTransferAnimation(UnitStorage currentStorage, UnitStorage targetStorage)
    {
        yield break;
    }

    public void InstantlyStore(UnitStorage storage)
    {
        // Only hides the unit; its position and this object's scale stay as they were.
        _unit.gameObject.SetActive(false);
    }
}
