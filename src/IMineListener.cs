/// <summary>Told when its mine is defused or explodes.</summary>
public interface IMineListener
{
    void OnDefuse();
    void OnExplode();
}
