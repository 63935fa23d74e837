using UnityEngine;

/// <summary>Helpers for Unity objects.</summary>
public static class ObjectExtensions
{
    // Destroy in play mode, DestroyImmediate in the editor.
    public static void SmartDestroy(this Object obj)
    {
        if (Application.isPlaying)
        {
            Object.Destroy(obj);
        }
        else
        {
            Object.DestroyImmediate(obj);
        }
    }

    // The first T on a descendant of the game object, not on the object itself.
    public static T GetComponentInChildrenOnly<T>(this GameObject gameObject) where T : Component
    {
        foreach (T component in gameObject.GetComponentsInChildren<T>(true))
        {
            if (component.gameObject != gameObject)
            {
                return component;
            }
        }

        return null;
    }
}
