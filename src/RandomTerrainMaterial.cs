using UnityEngine;

public class RandomTerrainMaterial : MonoBehaviour {

    public Material[] RandomMaterials;

    private void Awake() {
    }
	
	private void Update () {
    }
}
