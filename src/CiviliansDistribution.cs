/*
 * Scatters villager instances around each child of a village container at start. For every child
 * it makes three attempts at a random point within SpawnRangeSpread on X and Z and casts a ray
 * straight down. A villager spawns only where the ray hits ground tagged MountainGround, so
 * attempts that land on other surfaces produce nothing.
 */
using UnityEngine;

public class CiviliansDistribution : MonoBehaviour
{
	public GameObject VillagesParent;
	public GameObject VillagerPrefab;
	public float SpawnRangeSpread = 10;

	private void Start()
	{
		GetVillagePosition(VillagesParent);
	}

	#region VILLAGES
	public void GetVillagePosition(GameObject VillagesParent)
	{
		foreach(Transform referencePos in VillagesParent.transform)
		{
			// Integer Random.Range excludes its upper bound, so this is always 2 and the loop
			// below runs three times.
			int random = Random.Range(2, 3);
			for (int i = 0; i < random+1; i++)
			{
				float SpawnRangeX = referencePos.transform.position.x + Random.Range(-SpawnRangeSpread, SpawnRangeSpread);
				float SpawnRangeZ = referencePos.transform.position.z + Random.Range(-SpawnRangeSpread, SpawnRangeSpread);
				Vector3 SpawnVector = new Vector3(SpawnRangeX, 0, SpawnRangeZ);
				SpawnVector.y = 90;  //raycast from above

				RaycastHit hit;
				if (Physics.Raycast(SpawnVector, -Vector3.up, out hit, 100))
				{
					if (hit.collider.gameObject.tag == "MountainGround")
					{
						SpawnCivilians(hit.point);
					}
				}
			}
		}
	}

	public void SpawnCivilians(Vector3 SpawnPos)
	{
		GameObject NewVillager = GameObject.Instantiate(VillagerPrefab, SpawnPos, Quaternion.identity);
		// Expects a child named Civilians under this object to hold the spawned villagers.
		NewVillager.transform.parent = transform.FindChild("Civilians").gameObject.transform;
		Vector3 Rotation = transform.eulerAngles;
		Rotation.y = Random.Range(0f, 360f);
		NewVillager.transform.eulerAngles = Rotation;
	}
	#endregion
}
