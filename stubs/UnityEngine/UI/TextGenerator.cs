// Stand-in for UnityEngine.TextGenerator: the result of laying out a Text; no glyphs are laid out here.
namespace UnityEngine
{
    public sealed class TextGenerator
    {
        public int fontSizeUsedForBestFit { get; internal set; }
    }
}
