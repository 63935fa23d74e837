/// <summary>The game difficulty; its name is also the ObjectFactory prototype spawned for it.</summary>
public enum Difficulty
{
    Easy,
    Normal,
    Hard
}
