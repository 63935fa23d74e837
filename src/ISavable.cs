/// <summary>A component whose fields are saved with its SaveTarget, under its SaveClassName.</summary>
public interface ISavable
{
    string SaveClassName { get; }
}
