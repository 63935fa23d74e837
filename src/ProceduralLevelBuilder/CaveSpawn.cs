/*
 * Serializable settings that cap how many caves spawn and set a minimum spacing value.
 */
using UnityEngine;

namespace ProceduralLevelBuilder
{
    [System.Serializable]
	public class CaveSpawn
	{
        public int maxCaves;
        public float minDistance = .25f;
	}
}
