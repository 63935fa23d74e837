/*
 * Reapplies the assigned style asset to this GameObject whenever Unity validates the component,
 * for example after an inspector edit.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UIStyle : MonoBehaviour {

	[SerializeField] UIStyleDefinition _style;

	public void OnValidate () {
		if (_style != null) {
			_style.Apply(gameObject);
		}
	}

}
