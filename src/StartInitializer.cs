/*
 * Runs Initializer.Initialize from Start, then destroys its GameObject unless _destroyOnStart is
 * cleared.
 */
using UnityEngine;

public class StartInitializer : MonoBehaviour
{
    [SerializeField] private bool _destroyOnStart = true;

    private void Start()
    {
        Initializer.Initialize();

        if (_destroyOnStart)
        {
            Destroy(gameObject);
        }
    }
}
