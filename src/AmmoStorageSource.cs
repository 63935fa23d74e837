/// <summary>Where a unit's ammunition comes from: its own limited stock or the storage of the structure it is in.</summary>
public enum AmmoStorageSource
{
    Local,
    ParentAmmoStorage
}
