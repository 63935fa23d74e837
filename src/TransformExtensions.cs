using System.Text;
using UnityEngine;

/// <summary>Transform helpers.</summary>
public static class TransformExtensions
{
    // The names from below root (or from the top of the hierarchy) down to the transform, joined by '/', as Transform.Find takes them.
    public static string GetPath(this Transform transform, Transform root = null)
    {
        StringBuilder path = new StringBuilder();
        for (Transform current = transform; current != null && current != root; current = current.parent)
        {
            path.Insert(0, path.Length > 0 ? current.name + "/" : current.name);
        }

        return path.ToString();
    }

    // Back to the parent's origin: no local offset, rotation or scale.
    public static void Reset(this Transform transform)
    {
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;
    }

    public static float GetLocalWidth(this RectTransform transform)
    {
        return transform.rect.width;
    }

    public static float GetLocalHeight(this RectTransform transform)
    {
        return transform.rect.height;
    }
}
