using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>A scene picked in the inspector, kept by name.</summary>
[Serializable]
public class SceneReference
{
    [SerializeField] private string _sceneName;

    public string Name
    {
        get { return _sceneName; }
    }

    public AsyncOperation LoadAsync(LoadSceneMode mode)
    {
        return SceneManager.LoadSceneAsync(_sceneName, mode);
    }

    public void SetAsActiveScene()
    {
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(_sceneName));
    }
}
