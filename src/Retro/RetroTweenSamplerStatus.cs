namespace Retro
{
    // Run state and life phase of a RetroTweenSampler.
    public enum RetroTweenSamplerStatus
    {
        None,
        Running,
        Paused,
        Stopped,
        Skipped
    }

    public enum RetroTweenSamplerPhase
    {
        Initialized,
        Running,
        Complete
    }
}
