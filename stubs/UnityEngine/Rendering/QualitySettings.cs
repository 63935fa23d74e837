// Stand-in for UnityEngine.QualitySettings: the quality level, kept.
namespace UnityEngine
{
    public static class QualitySettings
    {
        static int _level = 3;

        public static string[] names { get; } = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        public static int GetQualityLevel() => _level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => _level = Mathf.Clamp(index, 0, names.Length - 1);
    }
}
