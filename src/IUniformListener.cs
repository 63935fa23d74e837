/// <summary>A part of the uniform screen that redraws itself from the player's profile.</summary>
public interface IUniformListener
{
    void RefreshUniform();
}
