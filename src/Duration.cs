using UnityEngine;

/// <summary>A span of time that starts when made; scaled game time unless told to use unscaled time.</summary>
public struct Duration
{
    private readonly float _seconds;
    private readonly float _startTime;
    private readonly bool _scaledTime;

    public Duration(float seconds, bool scaledTime = true)
    {
        _seconds = seconds;
        _scaledTime = scaledTime;
        _startTime = scaledTime ? Time.time : Time.realtimeSinceStartup;
    }

    private float Elapsed
    {
        get { return (_scaledTime ? Time.time : Time.realtimeSinceStartup) - _startTime; }
    }

    public bool HasElapsed
    {
        get { return Elapsed >= _seconds; }
    }

    public float ProportionElapsed
    {
        get { return _seconds > 0f ? Mathf.Clamp01(Elapsed / _seconds) : 1f; }
    }

    public float ProportionRemaining
    {
        get { return 1f - ProportionElapsed; }
    }
}
