using System.IO;
using UnityEngine;

/// <summary>Runs the uniform scene: brings its parts up to date with the profile and renders the uniform into a texture, saved for next time.</summary>
public class UniformSceneManager : SingletonBehaviour<UniformSceneManager>
{
    [SerializeField] private Camera _camera;
    [SerializeField] private int _width = 512;
    [SerializeField] private int _height = 1024;

    public static string UniformPath
    {
        get { return Path.Combine(Application.persistentDataPath, "uniform.png"); }
    }

    public Texture RefreshUniform()
    {
        foreach (MonoBehaviour behaviour in FindObjectsOfType<MonoBehaviour>())
        {
            IUniformListener listener = behaviour as IUniformListener;
            if (listener != null && behaviour.gameObject.scene == gameObject.scene)
            {
                listener.RefreshUniform();
            }
        }

        RenderTexture target = RenderTexture.GetTemporary(_width, _height, 24);
        RenderTexture previous = RenderTexture.active;
        _camera.targetTexture = target;
        _camera.Render();
        RenderTexture.active = target;

        Texture2D texture = new Texture2D(_width, _height, TextureFormat.RGBA32, false);
        texture.ReadPixels(new Rect(0, 0, _width, _height), 0, 0);
        texture.Apply();

        RenderTexture.active = previous;
        _camera.targetTexture = null;
        RenderTexture.ReleaseTemporary(target);

        File.WriteAllBytes(UniformPath, texture.EncodeToPNG());
        return texture;
    }
}
