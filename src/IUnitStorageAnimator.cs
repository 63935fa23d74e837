using System.Collections;

/// <summary>Animates a unit being stored in, moved between and taken out of unit storages.</summary>
public interface IUnitStorageAnimator
{
    IEnumerator PlayPreLoadAnimation();
    IEnumerator PlayTransferAnimation(UnitStorage currentStorage, UnitStorage targetStorage);
    IEnumerator PlayStoreAnimation(UnitStorage storage);
    IEnumerator PlayUnstoreAnimation(UnitStorage storage, Cell targetCell);
    void InstantlyStore(UnitStorage storage);
}
