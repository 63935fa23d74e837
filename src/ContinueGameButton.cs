/*
 * Resumes a saved game, with a serialized flag telling SaveController whether it is a skirmish.
 */
using UnityEngine;

public class ContinueGameButton : ButtonBehaviour
{
    [SerializeField]
    private bool _isSkirmish;

    protected override void OnClicked()
    {
        SaveController.ContinueGame(_isSkirmish);
    }
}
