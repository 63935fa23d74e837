/*
 * When the object wakes, it spawns the flag prefab as its child and hands it to any
 * ChangeFlagStatus on itself or a parent.
 */
using UnityEngine;

public class PlaceFlag : MonoBehaviour {

	public GameObject flag_prefab;

	void Awake() 
	{
		GameObject flag = Instantiate(flag_prefab, transform.position, Quaternion.identity, this.transform);
		ChangeFlagStatus changeFlagStatus = GetComponentInParent<ChangeFlagStatus>();
		if( null != changeFlagStatus)
		{
			changeFlagStatus.SetFlag(flag);
		}
	}
}
