// Stand-in for UnityEngine.WWW: there is no network here, so a download never completes.
namespace UnityEngine
{
    public sealed class WWW : System.IDisposable
    {
        public WWW(string url) { this.url = url; }

        public string url { get; }
        public bool isDone => false;
        public string error => "no network";
        public Texture2D texture => null;
        public Texture2D textureNonReadable => null;
        public void Dispose() { }
    }
}
