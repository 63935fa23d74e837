/*
 * Clicking opens the pause menu by adding it to the UI manager's queue.
 */
using UnityEngine;


public class OpenPauseMenuButton : ButtonBehaviour
{
    protected override void OnClicked()
    {
        UIManager.Instance.PauseMenu.AddToQueue();
    }
}
