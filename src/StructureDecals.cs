using UnityEngine;
using System;

/// <summary>
/// Adds a ground decal at Awake for villages and HQs. With both flags set, both decals are spawned.
/// </summary>
public class StructureDecals : MonoBehaviour {

    // Decal prefabs and structure type
    public GameObject VillagerDecalPrefab;
    public GameObject HQDecalPrefab;
    public bool isVillage;
    public bool isHQ;

    // Awake is called when the script instance is being loaded
    void Awake() {
        if (isVillage) { GetVillagePosition (); }
        if (isHQ) { GetHQPosition (); }
    }

    // Village Decal
        public void GetVillagePosition() {
        // Get position info for village
        Transform VillageParent = gameObject.transform;
        Vector3 spawnPos = VillageParent.transform.position;
        // The decal sits at a fixed height of 30, whatever the structure's own height.
        spawnPos.y = 30;

        // spawn as a child of current parent
        SpawnDecal(VillageParent.transform, spawnPos, VillagerDecalPrefab, new Vector3(0,0,0), new Vector3(0,0,0));
    }

    public void GetHQPosition() {
        // Get position info for headquarter
        Vector3 spawnPos = gameObject.transform.position;
        spawnPos.y = 30;

        Vector3 DecalRot = gameObject.transform.eulerAngles;
        // The HQ decal lies flat and is turned 30 degrees past the structure's yaw. This replaces
        // the random yaw from SpawnDecal.
        DecalRot.x = 90;
        DecalRot.y += 30;

        // spawn as a child of current parent
        SpawnDecal(gameObject.transform, spawnPos, HQDecalPrefab, new Vector3(HQDecalPrefab.transform.localScale.x, HQDecalPrefab.transform.localScale.y, HQDecalPrefab.transform.localScale.z), DecalRot);
    }

    /// <summary>
    /// A zero DecalScale.x keeps the prefab's x and y scale, and a zero DecalRot keeps the random
    /// spin; the village call passes zeros for both. The z scale is always forced to 10.
    /// </summary>
    public void SpawnDecal(Transform VillageParentTrasform, Vector3 SpawnPos, GameObject Decal, Vector3 DecalScale,  Vector3 DecalRot) {
        GameObject CurrentProp = GameObject.Instantiate(Decal, SpawnPos, Quaternion.Euler(90, UnityEngine.Random.Range(-1000f, 1000f), 0));
        Vector3 NewScale = CurrentProp.transform.localScale;
        NewScale.z = 10;

        if (DecalScale.x != 0) {
            NewScale.y = DecalScale.y;
            NewScale.x = DecalScale.x;
        }

       
        CurrentProp.transform.localScale = NewScale;

        if (DecalRot != new Vector3(0,0,0)) {
            CurrentProp.transform.eulerAngles = DecalRot;
        }
        // Parenting after placement keeps the world position and rotation.
        CurrentProp.transform.parent = VillageParentTrasform;
    }
}
