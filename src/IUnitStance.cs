using UnityEngine;

/// <summary>A lasting posture a unit can enter and leave (ambush, observation post, following).</summary>
public interface IUnitStance
{
    Coroutine EnterStance();
    Coroutine ExitStance();
}

/// <summary>Tests which action a stance is.</summary>
public static class UnitStanceExtensions
{
    public static bool IsTypeOf<T>(this IUnitStance stance)
    {
        return stance is T;
    }
}
