using UnityEngine;

/// <summary>Something with a portrait icon and a full icon.</summary>
public interface IIconable
{
    Sprite PortraitIcon { get; }
    Sprite FullIcon { get; }
}
