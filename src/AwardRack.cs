/*
 * Lays out the child award badges across layout rows whenever the uniform is refreshed. Awake
 * collects the badges once. On each refresh, every badge first re-reads its award order from the
 * player profile and hides itself if it is unawarded. The badges are then sorted with
 * AwardRackBadge.Compare and placed into rows, starting from the end of the sorted array.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AwardRack : MonoBehaviour, IUniformListener
{
    [SerializeField]
    private HorizontalLayoutGroup[] _rows;

    [SerializeField, MinValue(1)]
    private int badgesPerRow = 3;

    private AwardRackBadge[] _badges = new AwardRackBadge[0];

    public void RefreshUniform()
    {
        if(this._badges.Length < 1 || this._rows.Length < 1)
        {
            return;
        }

        this.UpdateBadgeOrder();

        for (int i = 0; i < this._rows.Length; i++)
        {
            // Rows fill up from the bottom left forwards
            for (int y = 0; y < this.badgesPerRow; y++)
            {
                // Get the current index
                int index = (this._badges.Length - (i * this.badgesPerRow)) - y - 1;

                // Safety check
                if(index < 0)
                {
                    continue;
                }

                this._badges[index].transform.SetParent(this._rows[i].transform);
                // Each placed badge moves to the front of its row, so row 0 ends up ordered 2, 3,
                // 4.
                this._badges[index].transform.SetAsFirstSibling();
            }
        }
    }

    private void UpdateBadgeOrder()
    {
        for (int i = 0; i < this._badges.Length; i++)
        {
            this._badges[i].UpdateAwardOrder();
        }

        Array.Sort(this._badges, AwardRackBadge.Compare);
    }

    private void Awake()
    {
        // Without includeInactive, badges on objects that are inactive at this point are not
        // collected.
        this._badges = this.GetComponentsInChildren<AwardRackBadge>();
    }
}
