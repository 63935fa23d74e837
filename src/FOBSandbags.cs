/*
 * Shows or hides one sandbag wall object per hex direction, using the direction's enum value as
 * the array index. Empty slots are skipped, but the array needs an entry for every direction
 * passed in.
 */
using UnityEngine;

public class FOBSandbags : MonoBehaviour
{
    [SerializeField, EnumIndexed(typeof(HexCoordinate.Direction))]
    GameObject[] _walls;

    public void HideWall(HexCoordinate.Direction direction)
    {
        if (_walls[(int)direction] != null)
        {
            _walls[(int)direction].gameObject.SetActive(false);
        }
    }

    public void ShowWall(HexCoordinate.Direction direction)
    {
        if (_walls[(int)direction] != null)
        {
            _walls[(int)direction].gameObject.SetActive(true);
        }
    }
}
