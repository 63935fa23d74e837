using UnityEngine;

/// <summary>Receives the rendered intel map texture and its aspect ratio (see Insurgency.Contours).</summary>
public interface IIntelMapListener
{
    void SetIntelMapTexture(Texture2D texture, float aspect);
}
