/*
 * Clicking removes the pause menu from the UI manager's dialog queue.
 */
using UnityEngine;


public class ClosePauseMenuButton : ButtonBehaviour
{
    protected override void OnClicked()
    {
        UIManager.Instance.PauseMenu.RemoveFromQueue();
    }
}
