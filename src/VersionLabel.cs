/*
 * Sets the Text on this object once, at Start, to the prefix followed directly by
 * Application.version, so the prefix supplies any spacing.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionLabel : MonoBehaviour
{
	[SerializeField]
	private string prefix = "Version ";

	private void Start()
	{
		Text text = this.GetComponent<Text>();
		text.text = this.prefix + Application.version;
    }
}
