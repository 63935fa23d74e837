/// <summary>A cell object with a title and subtitle the player sees and can rename.</summary>
public interface INamable
{
    string Title { get; }
    string Subtitle { get; }

    void SetTitle(string title);
}
