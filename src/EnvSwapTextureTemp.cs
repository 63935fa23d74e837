using UnityEngine;

public class EnvSwapTextureTemp : MonoBehaviour
{
	public Material TerrainMat;
	public int MaterialVersion;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{

		switch (MaterialVersion)
		{
				case 0:
				break;

				case 1:
				break;
				
		}
	
	}
}
