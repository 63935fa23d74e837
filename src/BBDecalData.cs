using UnityEngine;

/// <summary>
/// A decal image: a region of an atlas texture and the offset of the decal's center within it.
/// </summary>
public class BBDecalData : ScriptableObject
{
    public Texture2D atlas;
    [Tooltip("The decal's region of the atlas, in UV coordinates.")]
    public Rect region = new Rect(0f, 0f, 1f, 1f);
    [Tooltip("Where the decal's center lies, from -1 to 1 across the region.")]
    public Vector2 centerOffset;

    private MaterialPropertyBlock _materialProperty;

    /// <summary>Material properties that set the atlas as the decal's main texture.</summary>
    public MaterialPropertyBlock materialProperty
    {
        get
        {
            if (_materialProperty == null)
            {
                _materialProperty = new MaterialPropertyBlock();
                if (atlas != null)
                {
                    _materialProperty.SetTexture("_MainTex", atlas);
                }
            }

            return _materialProperty;
        }
    }

    /// <summary>Maps a UV of the decal (0 to 1) into its region of the atlas.</summary>
    public Vector2 TransformPoint(Vector2 uv)
    {
        return region.min + Vector2.Scale(uv, region.size);
    }
}
