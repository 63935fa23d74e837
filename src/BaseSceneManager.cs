/*
 * Boots a gameplay scene. If no LevelBuilder is present and a GameManager exists, it loads the
 * next level scene additively and polls each frame until a LevelBuilder appears. It then makes the
 * builder's scene active, seeds procedural levels and waits for the builder to report ready.
 * Cells, decorators, spawned objects and registered initializers follow in that order, and finally
 * the game manager is asked to start.
 */
using UnityEngine;
using System.Collections;
using Retro;
using UnityEngine.SceneManagement;
using Steamworks;
using ProceduralLevelBuilder;

public class BaseSceneManager : SingletonBehaviour<BaseSceneManager>
{
    IEnumerator Start()
    {
        ILevelBuilder builder = FindObjectOfType<LevelBuilder>();

        if (builder == null && GameManager.HasInstance)
        {
            // Making this scene active first means anything created before the level finishes
            // loading lands here rather than in another open scene.
            SceneManager.SetActiveScene(gameObject.scene);

            SceneReference reference = GameManager.Instance.GetNextLevelSceneReference();
            AsyncOperation loadingLevel = reference.LoadAsync(LoadSceneMode.Additive);

            yield return null;

            while (!loadingLevel.isDone)
                yield return null;

            while (builder == null)
            {
                builder = FindObjectOfType<LevelBuilder>();
                yield return null;
            }
        }

        SceneManager.SetActiveScene((builder as Behaviour).gameObject.scene);

        if (builder is ProceduralLevel)
        {
            ProceduralLevel level = builder as ProceduralLevel;

            // Existing skirmish data decides the seed; otherwise the level's own MapSeed is
            // written back into newly generated skirmish data.
            if (GameManager.Instance.HasSkirmishData)
                level.SetSeed(GameManager.Instance.SkirmishData.mapSeed, (int)GameManager.Instance.SkirmishData.terrainType);
            else
                GameManager.Instance.GenerateSeededSkirmishData(level.MapSeed);
        }

        builder.Initialize();

        while (!builder.IsReady)
            yield return null;

        // Both managers run only after the builder reports ready and before objects are spawned,
        // so spawning sees initialized cells and decorators.
        CellManager.Instance.Initialize();
        DecoratorManager.Instance.Initialize();

        builder.SpawnObjects();

        Initializer.Initialize();

        GameManager.Instance.TryStartGame();
    }
}
