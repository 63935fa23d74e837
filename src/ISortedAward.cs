using UnityEngine;

/// <summary>An award on the uniform placed by priority and by the order it was earned in.</summary>
public interface ISortedAward
{
    Transform transform { get; }
    int Priority { get; }
    int GetAwardOrder();
}
