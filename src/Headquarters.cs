/// <summary>
/// The human player's headquarters: the main base, where units are trained and garrisoned and the camera starts.
/// </summary>
public class Headquarters : Base
{
}
