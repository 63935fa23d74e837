using UnityEngine;

/// <summary>An action that shows a preview mesh at its target while it is planned.</summary>
public interface IPreviewAction
{
    Mesh GetMesh();
}
