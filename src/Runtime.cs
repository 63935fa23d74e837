using UnityEngine;

/// <summary>What kind of build the game runs in.</summary>
public static class Runtime
{
    public static bool IsDebug
    {
        get { return Debug.isDebugBuild; }
    }

    public static bool IsEditor
    {
        get { return Application.isEditor; }
    }
}
