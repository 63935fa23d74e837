/*
 * Marks an object as the camera's focus point. It waits each frame until the GameCamera singleton
 * exists, then registers itself so the camera moves there.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

public class FocusGameCamera : MonoBehaviour
{
    [SerializeField]
    private bool _instantFocus = true;

    public bool InstantFocus
    {
        get
        {
            return _instantFocus;
        }
    }

    private IEnumerator Start()
    {
        while (!GameCamera.HasInstance)
            yield return null;

        GameCamera.Instance.SetFocus(this);
    }
}
