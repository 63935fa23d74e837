using System;
using UnityEngine;

/// <summary>A screen resolution kept in a settings field, shown in the settings dropdown.</summary>
[Serializable]
public class ResolutionOption
{
    public int width;
    public int height;
    public int refreshRate;

    public ResolutionOption(Resolution resolution)
    {
        width = resolution.width;
        height = resolution.height;
        refreshRate = resolution.refreshRate;
    }

    public bool Equals(Resolution resolution)
    {
        return width == resolution.width && height == resolution.height && refreshRate == resolution.refreshRate;
    }

    public override string ToString()
    {
        return string.Format("{0} x {1} ({2}Hz)", width, height, refreshRate);
    }
}
