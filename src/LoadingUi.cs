using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>The loading screen: loads a scene, waits for its level to be built, then applies the save being loaded, if any.</summary>
public class LoadingUi : MonoBehaviour
{
    [SerializeField]
    private Image _progressBar;
    [SerializeField]
    private Text _progressText;

    public IEnumerator LoadSceneRoutine(SceneReference newScene)
    {
        gameObject.SetActive(true);
        SetProgress(0f);

        AsyncOperation loading = newScene.LoadAsync(LoadSceneMode.Single);
        while (!loading.isDone)
        {
            SetProgress(loading.progress * 0.5f);
            yield return null;
        }

        // The base scene builds the level, then runs the Initializer.
        SetProgress(0.5f);
        while (BaseSceneManager.HasInstance && !Initializer.IsStarted)
        {
            yield return null;
        }

        if (SaveController.HasSave && SaveController.HasInstance)
        {
            SetProgress(0.9f);
            SaveController.Instance.Load();
            Initializer.Initialize();
        }
        SaveController.loadingGame = string.Empty;

        SetProgress(1f);
    }

    private void SetProgress(float progress)
    {
        if (_progressBar != null)
        {
            _progressBar.fillAmount = progress;
        }
        if (_progressText != null)
        {
            _progressText.text = string.Format("LOADING {0}%", Mathf.RoundToInt(progress * 100f));
        }
    }
}
