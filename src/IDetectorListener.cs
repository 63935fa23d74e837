/// <summary>Told when its detector detects a cell object.</summary>
public interface IDetectorListener
{
    void OnMyDetectorIsDetectingCellObject(CellObject cellObject, bool wasPreviouslyDetectedByPlayer, bool wasPreviouslyDetectedByMyDetector);
}
