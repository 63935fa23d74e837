/// <summary>Told when its detectable becomes detected or undetected.</summary>
public interface IDetectableListener
{
    void OnMyDetectableBecameDetected(IDetectionSource detectionSource, bool skipAnimation);
    void OnMyDetectableBecameUndetected(bool skipAnimation);
}
