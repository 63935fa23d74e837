using UnityEngine;
using UnityEngine.UI;

/// <summary>One option of a skirmish setting: a Toggle with its label.</summary>
[RequireComponent(typeof(Toggle))]
public class SkirmishToggleButton : MonoBehaviour
{
    [SerializeField]
    private Text _text;

    private Toggle _toggle;

    public Toggle Toggle
    {
        get
        {
            if (_toggle == null)
            {
                _toggle = GetComponent<Toggle>();
            }
            return _toggle;
        }
    }

    public Text Text
    {
        get { return _text; }
    }
}
