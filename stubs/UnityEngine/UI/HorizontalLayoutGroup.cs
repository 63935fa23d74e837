// Stand-in for UnityEngine.UI.HorizontalLayoutGroup: lays its children out in a row; no layout runs here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class HorizontalLayoutGroup : UIBehaviour
    {
    }
}
