/*
 * Moves the game camera to the human player's headquarters, doing nothing if that player has none.
 */
using UnityEngine;

public class JumpToHeadquatersButton : ButtonBehaviour
{
    protected override void OnClicked()
    {
        Headquarters hq = PlayerManager.Instance.HumanPlayer.GetStructureBehaviour<Headquarters>();

        if (hq != null)
        {
            GameCamera.Instance.GoTo(hq.transform.position, false);
        }
    }
}
