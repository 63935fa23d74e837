/*
 * Statically batches this object's batchable child decals on Start. Batch hands the GameObjects
 * from DecalObjects to Unity's static batching with this object as root, then disables each decal
 * component. Both properties rebuild the filtered list on every read.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("bbDecals/Decal Utilities/Decal Batch")]

public class BBDecalBatch : MonoBehaviour
{
    public BBDecalBase[] Decals
    {
        get
        {
            // The true argument includes inactive children, so decals on inactive objects are
            // gathered too.
            List<BBDecalBase> decals = new List<BBDecalBase>(GetComponentsInChildren<BBDecalBase>(true));

            decals.RemoveAll(delegate(BBDecalBase d)
			{ 
				return !d.Batchable; 
			});
			
            return decals.ToArray();
        }
    }
    public GameObject[] DecalObjects
    {
        get
        {
            BBDecalBase[] decals = Decals;
            GameObject[] objects = new GameObject[decals.Length];
            for (int idx = 0; idx < decals.Length; idx++)
            {
                objects[idx] = decals[idx].gameObject;
            }
            return objects;
        }
    }

    void Batch()
    {
        StaticBatchingUtility.Combine(DecalObjects, gameObject);
        foreach (BBDecalBase d in Decals)
        {
            // Only the decal component is disabled; its GameObject stays active.
            d.enabled = false;
        }
    }

    void Start()
    {
        Batch();
    }
}
