using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Scatters props on hex points that land on "MountainGround" and are clear of highways, villages
/// and the HQ. Position lists are only appended to, so each StartDistribution call adds to earlier
/// results.
/// </summary>
public class PropsDistribution : MonoBehaviour {

    //Environment Settings
    [Tooltip ("Half width(x) of area to cover")]
    public int BoundryLimitX;
    [Tooltip ("Half height(z) of area to cover")]
    public int BoundryLimitZ;
    [Tooltip ("Max hight the HIGH/MOUNTAIN env props can 'grow'. Mininum height is set by 'GroundTreesMaxHeight'. (must be more than 'MountainTreesMaxHeight')")]
    public float MountainTreesMaxHeight;
    [Tooltip ("Max hight the LOW/GROUND env props can 'grow'. (must be less than 'MountainTreesMaxHeight')")]
    public float GroundTreesMaxHeight;
    [Tooltip ("Percentage of non-thick env props to grow")]
    public float InstantiatePercentage;
    [Tooltip ("Percentage of thick env props to grow")]
    public float InstantiatePercentageThick;
    public GameObject[] TreeList = new GameObject[4];
    public float TreeRandomRotationAngle;

    [Header ("Highway")]
    public float AvoidHQDistance;
    public float AvoidVillageDistance;
    [Header ("Highway")]
    public float AvoidHighwayDistance;
    [Header ("Rocks")]
    public float RockScaleMin;
    public float RockScaleMax;
    [Header ("Props")]
    public float PropScaleMin;
    public float PropScaleMax;
    public float PropBunchRadiusMin;
    public float PropBunchRadiusMax;
    public int PropBunchDensityMin;
    public int PropBunchDensityMax;
    [Header ("Public Objects")]
    public GameObject HighwayParent;
    public GameObject VillagesParent;

    public GameObject HQ;
    public GameObject ParentDistribution;

    private float halfX = 6.49519f;
    private float halfZ = 7.5f;
    private List<Vector3> StartingRow = new List<Vector3> ();
    private List<Vector3> StartingRow2 = new List<Vector3> ();
    private List<Vector3> SecondRow = new List<Vector3> ();
    private List<Vector3> SecondRow2 = new List<Vector3> ();
    private List<Vector3> FinalList = new List<Vector3> ();
    private List<Vector3> HighwayPositions = new List<Vector3> ();
    private List<Vector3> VillagePositions = new List<Vector3> ();

    public void StartDistribution() {
        // First, find hex locations of the Hexiwar tiles
        FindHexPoints ();

        //Gets the highway positions
        GetAvoidDistance ();

        //For every hex location found
        foreach (Vector3 hpl in FinalList) {
            // Check if the hex location is far enough from highway, village, and HQ
            if (CheckAvoidDistance (hpl)) {
                // If it is, spawn env props on that location
                InstantiateProp (hpl);
            }
        }
    }

    // Add highway & village locations to an array
    public void GetAvoidDistance() {
        // Only direct children are read. Positions are captured once, so highways or villages
        // moved afterwards are not seen.
        foreach (Transform highway in HighwayParent.transform) {
            HighwayPositions.Add (highway.gameObject.transform.position);
        }
        foreach (Transform village in VillagesParent.transform) {
            VillagePositions.Add (village.gameObject.transform.position);
        }
    }

    /// <summary>
    /// A point is rejected when strictly closer than the avoid distance to any highway, the HQ or
    /// any village. With empty lists and no HQ, every point passes.
    /// </summary>
    public bool CheckAvoidDistance(Vector3 PropPosition) {
        bool isAvailable = true;

        // Check distance
        foreach (Vector3 H in HighwayPositions) {
            // If the distance from .. is less than the avoid distance
            // .. prop position is not available = false
            if ((PropPosition - H).magnitude < AvoidHighwayDistance) {
                isAvailable = false;
            }
        }
        // Check distance
        if (HQ != null) {
            // If the distance from .. is less than the avoid distance
            // .. prop position is not available = false
            if ((PropPosition - HQ.transform.position).magnitude < AvoidHQDistance) {
                isAvailable = false;
            }
        }
        // Check distance
        foreach (Vector3 V in VillagePositions) {
            if ((PropPosition - V).magnitude < AvoidVillageDistance) {
                isAvailable = false;
            }
        }
        return isAvailable;
    }

    public void FindHexPoints() {
        float Hexistancex = halfX * 2;
        float Hexistancez = halfZ * 3;

        Vector3 GridStartPosition = new Vector3 (-halfX, 0, -halfZ / 2);

        // With BoundryLimitX = 50: (50 - 6.49519) / 12.99038 = 3.35, truncated to 3 and doubled to
        // 6 columns. A limit below halfX gives 0.
        float GridX = Mathf.Abs ((int)((BoundryLimitX + GridStartPosition.x) / Hexistancex)) * 2;
        // With BoundryLimitZ = 50: (50 - 3.75) / 22.5 = 2.06, truncated to 2 and multiplied by 4
        // to give 8. The first loop then runs 4 times.
        float GridZ = Mathf.Abs ((int)((BoundryLimitZ + GridStartPosition.z) / Hexistancez)) * 2 * 2;
        //Find where to start instantiating
        float CenterizedGridX = -(GridX / 2) * Hexistancex;
        // For those values the start is x = -38.97 and z = -45, and the next line shifts z a
        // further 15 down.
        float CenterizedGridZ = -(GridZ / 4) * Hexistancez;
        //Place it away from highway
        Vector3 CurrentPosition = new Vector3 (CenterizedGridX, 0, CenterizedGridZ - halfZ * 2);

        // Generate the location of the props in hexagonal positions
        for (int r = 0; r < GridZ / 2; r++) {
            // Each pass adds two points 7.5 apart, then skips 15, so column starts repeat every
            // 22.5 (Hexistancez).
            StartingRow.Add (CurrentPosition);
            FinalList.Add (CurrentPosition);
            CurrentPosition += new Vector3 (0, 0, 7.5f);
            StartingRow.Add (CurrentPosition);
            FinalList.Add (CurrentPosition);
            CurrentPosition += new Vector3 (0, 0, 15f);
        }
        foreach (Vector3 FH in StartingRow) {
            CurrentPosition = FH;
            for (int r = 0; r < GridX; r++) {
                // 12.99 is close to Hexistancex. Each start grows GridX points to its right.
                CurrentPosition += new Vector3 (12.99f, 0, 0);
                StartingRow2.Add (CurrentPosition);
                FinalList.Add (CurrentPosition);
            }
        }
        // The second lattice is offset half a step in x and z, so its points fall between those of
        // the first lattice.
        CenterizedGridX += halfX;
        CenterizedGridZ -= halfZ / 2;
        CurrentPosition = new Vector3 (CenterizedGridX, 0, CenterizedGridZ);
        for (int r = 0; r < GridZ / 2; r++) {
            CurrentPosition += new Vector3 (0, 0, 7.5f);
            // Only the second point of each pair goes into FinalList directly. Both still seed
            // rows in the next loop.
            SecondRow.Add (CurrentPosition);
            CurrentPosition += new Vector3 (0, 0, 15f);
            SecondRow.Add (CurrentPosition);
            FinalList.Add (CurrentPosition);
        }
        foreach (Vector3 SH in SecondRow) {
            CurrentPosition = SH;
            for (int r = 0; r < GridX; r++) {
                CurrentPosition += new Vector3 (12.99f, 0, 0);
                SecondRow2.Add (CurrentPosition);
                FinalList.Add (CurrentPosition);
            }
        }
    }

    //check if terrain is mountain ground & returns a position
    public Vector3 CheckSpawnLocationY(Vector3 inputPosition) {
        RaycastHit hit;
        //Return empty if location is not on ground
        inputPosition.y = 90;

        // The ray starts at height 90 and reaches 100 down, so only ground between 90 and -10 is
        // found.
        if (Physics.Raycast (inputPosition, -Vector3.up, out hit, 100)) {
            if (hit.collider.tag == "MountainGround") {
                return hit.point;
            } else {
                // The zero vector means "no mountain ground" and callers compare against it. A
                // real hit exactly at the origin therefore counts as a miss.
                return new Vector3 (0, 0f, 0);
            }
        } else {
            return new Vector3 (0, 0f, 0);
        }
    }

    //InstantiateProp
    public void InstantiateProp(Vector3 hex_points_location) {
        //Check if the hex point is located on a mountain ground terrain
        Vector3 SpawnLocation = CheckSpawnLocationY (hex_points_location);
        //Check if its not empty and if it is within mountain max height vertical constraint
        if (SpawnLocation != new Vector3 (0, 0f, 0) && SpawnLocation.y < MountainTreesMaxHeight) {
            //Check if its located below minimum hight for env props to grow and randomized percentage
            if (SpawnLocation.y < GroundTreesMaxHeight) {
                // Random.value lies in [0, 1], so the percentages act as fractions: 0 never spawns
                // and 1 always does. Below GroundTreesMaxHeight the non-thick chance applies;
                // between the two heights the thick chance applies.
                if (Random.value < InstantiatePercentage) {
                    //Spawn props on that location
                    SpawnBunchedProps (SpawnLocation);
                }
                //If its located above minimum hight for thick env props to grow and randomized percentage
            } else if (Random.value < InstantiatePercentageThick) {
                //Spawn props on that location
                SpawnBunchedProps (SpawnLocation);
            }
        }
    }

    // Spawns the props
    public void SpawnBunchedProps(Vector3 SpawnLoc) {
        //Get random number of bunch count
        int NumberSpawned = Random.Range (PropBunchDensityMin, PropBunchDensityMax);

        // The int Random.Range excludes its max, so the count runs from PropBunchDensityMin to
        // PropBunchDensityMax - 1. The x and z offsets are drawn independently, so a bunch fills a
        // square band, not a circle.
        for (int r = 0; r < NumberSpawned; r++) {
            // Random position around the hex position
            Vector3 RandomLocation = new Vector3 (SpawnLoc.x + Random.Range (PropBunchRadiusMin, PropBunchRadiusMax), SpawnLoc.y, SpawnLoc.z + Random.Range (PropBunchRadiusMin, PropBunchRadiusMax));

            // recheck terrain at that randomized location. to avoid sampling terrains on the side of cliffs
            Vector3 NewRandomLocationCheck = CheckSpawnLocationY (RandomLocation);
            // Points that miss mountain ground, such as past a cliff edge, are dropped, so a bunch
            // can hold fewer props than drawn.
            if (NewRandomLocationCheck != new Vector3 (0, 0f, 0)) {

                //make rotation have a random variance
                Quaternion rot = Quaternion.Euler (Random.Range (-TreeRandomRotationAngle, TreeRandomRotationAngle), Random.Range (-1000f, 1000f), Random.Range (-TreeRandomRotationAngle, TreeRandomRotationAngle));

                //Instantiate the prop <random item on TreeList>
                GameObject CurrentProp = GameObject.Instantiate (TreeList[Random.Range (0, TreeList.Length)], NewRandomLocationCheck, rot);

                // Scale it up or down based on object type
                CurrentProp.transform.localScale = CurrentProp.transform.localScale * ScaleProp (CurrentProp);

                // The "Props" child is looked up for every prop and must exist under
                // ParentDistribution. Reparenting keeps the world pose set above.
                CurrentProp.transform.parent = ParentDistribution.transform.FindChild ("Props").gameObject.transform;
            }
        }

    }

    /// <summary>
    /// Matching is case-sensitive on the clone's name, which includes the prefab name. Cactus and
    /// unmatched props share the prop range; only names containing "rock" use the rock range.
    /// </summary>
    public float ScaleProp(GameObject PropObject) {
        // Generate the variance of the scale of the env prop
        if (PropObject.name.Contains ("cactus")) {
            return Random.Range (PropScaleMin, PropScaleMax);
        }
        if (PropObject.name.Contains ("rock")) {
            return Random.Range (RockScaleMin, RockScaleMax);
        } else {
            return Random.Range (PropScaleMin, PropScaleMax);
        }
    }
}
