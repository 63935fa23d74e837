// Stand-ins for UnityEngine's immediate-mode GUI (GUI, GUILayout, GUIUtility): nothing is drawn and no control is ever clicked.
namespace UnityEngine
{
    public static class GUI
    {
        static GUISkin _skin;

        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static GUISkin skin
        {
            get => _skin ??= ScriptableObject.CreateInstance<GUISkin>();
            set => _skin = value;
        }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();

        public static bool Button(string text, params GUILayoutOption[] options) => false;
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Space(float pixels) { }
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => value;
        public static void BeginHorizontal(string style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(string style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
    }

    public sealed class GUILayoutOption { }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
