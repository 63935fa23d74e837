using UnityEngine;

public class ChangeFlagStatus : MonoBehaviour, IArmyListener {
    private GameObject _flag;

    public void SetFlag(GameObject flag) {
        _flag = flag;
    }

    public void OnSetArmy(ArmyType army) {
        FlagRenderer flag = _flag.GetComponent<FlagRenderer>();
        flag.OnSetArmy(army);
    }
}
