/*
 * Places decal prefabs on the terrain: one at each child of a villages object and one at the
 * headquarters, all at a fixed height, then a set number of random decals at sampled spots.
 * SpawnDecal does the instantiating, scaling and parenting, and it adds each position to
 * AvoidPoints. GetRandomSpawnLocation reads AvoidPoints, so village and HQ decals are only avoided
 * if they are spawned before SpawnRandomDecals. When the random loop ends,
 * PropsDistribution.StartDistribution is called on the same object, which also supplies the map
 * bounds.
 */
using UnityEngine;
using System.Collections.Generic;

public class DecalsDistribution : MonoBehaviour
{
	public int DecalsAmount;
	public GameObject[] DecalList = new GameObject[1];
	public float MinScale;
	public float MaxScale;
	public float MaxHeightDecalsSpawn;
	public int MinDistanceFromOther;

	public GameObject ParentDistribution;

	//Do not spawn around these pois
	public GameObject VillagesParent;   
	public GameObject Headquarter_Gameobject;

	public GameObject VillagerDecalPrefab;
	public GameObject HQDecalPrefab;
	public GameObject EnvDust01;                    //Skirt of dust appearing around decal for the crater effect

	//List of the points to avoid
	public List<Vector3> AvoidPoints = new List<Vector3>();

	private void Start()
	{
	}

	#region VILLAGES
	public void GetVillagePosition(GameObject VillagesParent)
	{
		foreach(Transform referencePos in VillagesParent.transform)
		{
			Vector3 _VillagePos = referencePos.transform.position;
			// The height is forced to 30. Zero scale and zero rotation tell SpawnDecal to keep the
			// prefab's x/y scale and its random yaw.
			_VillagePos.y = 30;
			SpawnDecal(_VillagePos, VillagerDecalPrefab, new Vector3(0, 0, 0), new Vector3(0, 0, 0)); 
		}
	}
	#endregion

	#region Headquarter
	public void GetHQPosition(GameObject HQ)
	{
		Vector3 _HQPos = HQ.transform.position;
		_HQPos.y = 30;
		Vector3 _RotRef = HQ.transform.eulerAngles;
		// Setting x to 90 lays the decal flat, and the yaw is offset 30 degrees from the HQ's own.
		_RotRef.x = 90;
		_RotRef.y += 30;
		SpawnDecal(_HQPos, HQDecalPrefab, new Vector3(HQDecalPrefab.transform.localScale.x, HQDecalPrefab.transform.localScale.y, HQDecalPrefab.transform.localScale.z), _RotRef);
	}
	#endregion

	#region DECALS OBJECT    
	public void SpawnDecal(Vector3 SpawnPos, GameObject Decal, Vector3 DecalScale, Vector3 DecalRot)
	{
		// The yaw is random in -1000..1000 degrees and is kept unless DecalRot is non-zero.
		GameObject decalObj = Instantiate(Decal, SpawnPos, Quaternion.Euler(90, Random.Range(-1000f, 1000f), 0));
		Vector3 sc_ref = decalObj.transform.localScale;
		// Scale z is always 10. x and y are replaced only when DecalScale.x is non-zero.
		sc_ref.z = 10;
		if (DecalScale.x != 0)
		{
			sc_ref.y = DecalScale.y;
			sc_ref.x = DecalScale.x;
		}
		decalObj.transform.localScale = sc_ref;
		if (DecalRot != new Vector3(0, 0, 0))
		{
			decalObj.transform.eulerAngles = DecalRot;
		}

		BBDecalBase bbdecal = decalObj.GetComponent<BBDecalBase>();
		bbdecal.FindTargetMeshes();
		// Needs a child named "Decals" under ParentDistribution.
		decalObj.transform.parent = ParentDistribution.transform.FindChild("Decals").gameObject.transform;
		AvoidPoints.Add(decalObj.transform.position);
	}

	public void SpawnRandomDecals()
	{
		for(int i = 0; i < DecalsAmount; i++)
		{
			GameObject DecalObj = DecalList[Random.Range(0, DecalList.Length)];
			float scale = Random.Range(MinScale, MaxScale);
			Vector3 tmp = GetRandomSpawnLocation();
			// The decal spawns at height 80, while the sampled point keeps y 0.
			Vector3 v3 = new Vector3(tmp.x, 80, tmp.z);
			SpawnDecal(v3, DecalObj, new Vector3(scale, scale, scale), new Vector3(0,0,0));
			// Gets the chosen prefab, not the instance, so the name check in SpawnDust sees the
			// prefab name.
			SpawnDust(DecalObj, tmp, scale);
		}
		GetComponent<PropsDistribution>().StartDistribution();
	}

	public void SpawnDust(GameObject decalObj, Vector3 decalPos, float decalScale)
	{
		if(decalObj.name == "Soil03 Decal")
		{
			GameObject dust = Instantiate(EnvDust01, decalPos, Quaternion.Euler(90, 0, 0));
			dust.transform.parent = ParentDistribution.transform.FindChild("EnvDust").gameObject.transform;
			Vector3 v3 = dust.transform.localScale;
			// A scale of 10 gives a factor of 10/5 = 2, doubling the dust size.
			v3 *= (decalScale/5);
			dust.transform.localScale = v3;
		}
	}
	#endregion

	#region Spawn Prop
	public Vector3 GetRandomSpawnLocation()
	{
		float DMapLimitX = GetComponent<PropsDistribution>().BoundryLimitX;
		float DMapLimitZ = GetComponent<PropsDistribution>().BoundryLimitZ;
		Vector3 v3 = new Vector3(0f, 0f, 0f);
		bool test = true;
		// If all 1000 tries fail, the last sample is returned anyway.
		for (int tries = 0; test && tries < 1000; tries++)
		{
			v3 = new Vector3(Random.Range(-DMapLimitX, DMapLimitX), 0f, Random.Range(-DMapLimitZ, DMapLimitZ));
			test = false;
			for (int i = 0; i < AvoidPoints.Count; i++)
			{
				Vector3 tmp = AvoidPoints[i];
				tmp.y = 0;
				// Both y values are zero, so this is a distance on the XZ plane.
				if ((tmp - v3).magnitude < MinDistanceFromOther)
				{
					test = true;
				}
			}
			RaycastHit hit;
			Vector3 hitPos = v3;
			hitPos.y = 80;
			// The ray starts at 80 and goes down 100 units, to y -20. With no hit, the height
			// check passes.
			if (Physics.Raycast(hitPos, -Vector3.up, out hit, 100))
			{
				if (hit.point.y > MaxHeightDecalsSpawn)
				{
					test = true;
				}
			}
		}
		return v3;
	}
	#endregion
}
