/// <summary>
/// Adds itself as an omission source on its unit after cell registration.
/// </summary>
public class NeverAvailable : UnitBehaviour, IOmissionSource
{
	public override void PostCellRegistration()
	{
		base.PostCellRegistration();
		_unit.AddOmissionSource(this);
	}

	string IOmissionSource.name => base.name;
}
