/*
 * Scatters copies of prototype meshes over the surface of the BBDecalBase's decal mesh and bakes
 * them into one combined mesh on a child MeshFilter. OnEnable hooks CalculateDecal onto the
 * decal's calculateDecalCallback, so the rebuild runs whenever the decal fires that callback. Each
 * rebuild casts rays along the transform's forward axis from seeded random points in the local
 * unit square. The rays hit a temporary MeshCollider that holds the decal mesh, and each hit
 * becomes one CombineInstance built from ObjectSettings; the instances are then merged into the
 * reused output mesh. Unity's global Random state is saved before the work and restored after it.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class DecalDetailObjects : MonoBehaviour
{
    /// <summary>
    /// Serialized inputs for one scatter pass; the same seed and values reproduce the same layout.
    /// </summary>
    [System.Serializable]
    public class ObjectSettings
    {
        public int instanceCount = 10;
        public int seed = 1234;

        public Mesh[] prototypeMesh;

        public float baseScale = 1.0f;
        public float minScale = 0.8f;
        public float maxScale = 1.2f;

        /// <summary>
        /// Positive values bend each hit normal toward world down and negative values bend it
        /// toward world up, by the absolute amount.
        /// </summary>
        [Range(-1, 1)]
        public float gravitation;

        public float baseAngle = 0.0f;
        public float minAngle = 0.0f;
        public float maxAngle;

        public Material material;

        [Range(0, 0.5f)]
        public float normalTurbulence = 0.2f;

        [Range(0.01f, 10)]
        public float falloffDistance = 5;

        public bool useDistanceSizeFalloff;
        public AnimationCurve distanceSizeFalloff;

        /// <summary>
        /// These flags pick which local axes count toward the distance used by distanceSizeFalloff;
        /// the defaults measure in the XY plane only.
        /// </summary>
        [SerializeField]
        private bool _xScaleMask = true;
        [SerializeField]
        private bool _yScaleMask = true;
        [SerializeField]
        private bool _zScaleMask = false;
        
        public Vector3 scaleMask
        {
            get { return new Vector3(_xScaleMask ? 1 : 0, _yScaleMask ? 1 : 0, _zScaleMask ? 1 : 0); }    
        }

        /// <summary>
        /// XOR-folds the hashes of every setting. Shifts bind tighter than ^, so each shift moves
        /// only the one field hash beside it, and &lt;&lt;0 leaves a hash unchanged.
        /// </summary>
        public int GetHashCode()
        {
            return baseScale.GetHashCode() ^ minScale.GetHashCode() ^maxScale.GetHashCode() << 1 ^ instanceCount.GetHashCode() << 2 ^ 
                baseAngle.GetHashCode()^minAngle.GetHashCode()^maxAngle.GetHashCode()<<4 ^ gravitation.GetHashCode() ^ seed.GetHashCode()<<8 ^ 
                normalTurbulence.GetHashCode()<<16 ^ falloffDistance.GetHashCode()<<0 ^ useDistanceSizeFalloff.GetHashCode() <<0 ^ 
                distanceSizeFalloff.GetHashCode()<<0 ^ (material != null ? material.GetHashCode() : 0)<<0 ^ prototypeMesh.GetHashCode()<<0 ^ _xScaleMask.GetHashCode()<<0 ^ 
                _yScaleMask.GetHashCode()<<0 ^ _zScaleMask.GetHashCode() << 0;
        }

        
    }

    public ObjectSettings settings;

    public MeshFilter targetMeshFilter;
    public BBDecalBase decal;
    public Mesh mesh;

    /// <summary>
    /// Holds settings.GetHashCode() from the last completed rebuild.
    /// </summary>
    private int hash;

    void OnEnable()
    {
        // Falls back to a BBDecalBase on the same GameObject before subscribing.
        if (decal == null)
            decal = GetComponent<BBDecalBase>();

        decal.calculateDecalCallback += this.CalculateDecal;
    }
    
    void CalculateDecal()
    {
        if (decal == null)
            decal = GetComponent<BBDecalBase>();

        // Skips the rebuild while the decal mesh has no complete triangle.
        if (decal != null && decal.DecalMesh.triangles.Length < 3)
            return;

        if (targetMeshFilter == null)
        {
            GameObject go = new GameObject("target", typeof(MeshRenderer));
            targetMeshFilter = go.AddComponent<MeshFilter>();
            go.transform.parent = transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            go.transform.localRotation = Quaternion.identity;
        }

        if (settings.prototypeMesh == null || settings.prototypeMesh.Length == 0)
        {
            Debug.LogError("prototypeMesh needs to be set in the inspector");
            return;
        }

        if (mesh == null)
        {
            mesh = new Mesh();
            mesh.name = "DetailObjects";
        }

        // The output mesh object is reused across rebuilds; CombineMeshes below overwrites its
        // contents.
        targetMeshFilter.sharedMesh = mesh;
        
        List<CombineInstance> parts = new List<CombineInstance>();
        // Saves the global generator so that reseeding here leaves other users of Random
        // unaffected once the state is restored at the end.
        Random.State originalState = Random.state;
        Random.InitState(settings.seed);
        
        GameObject tempObject = new GameObject("TempObject");
        MeshCollider collider = tempObject.AddComponent<MeshCollider>();
        tempObject.transform.parent = transform;
        tempObject.transform.localPosition = Vector3.zero;
        tempObject.transform.localScale = Vector3.one;
        tempObject.transform.localRotation = Quaternion.identity;
        
        // Setting the mesh to null first makes the collider take the decal mesh again even when
        // the reference is unchanged.
        collider.sharedMesh = null;
        collider.sharedMesh = decal.DecalMesh;
        
        Transform t = transform;
        Transform tt = targetMeshFilter.transform;
        // Only the origin changes per instance; every ray points along the transform's forward
        // axis.
        Ray ray = new Ray(Vector3.zero, t.forward);
        RaycastHit hit;

        Vector3 scale, worldPos;
        
        scale = t.localScale;
        // Inverting this transform's local scale on the child cancels that scale, so baked
        // instances are not stretched by it. For example, a local scale of (2,2,0.5) gives the
        // child (0.5,0.5,2).
        scale.x = 1/scale.x;
        scale.y = 1/scale.y;
        scale.z = 1/scale.z;
        tt.localScale = scale;

        for (int i = 0; i < settings.instanceCount; i++)
        {
            // Seeding with seed+i makes each instance depend only on the seed and its index, so
            // changing instanceCount keeps earlier instances where they were.
            Random.InitState(settings.seed+i);
            ray.origin = t.TransformPoint(new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f), 0));

            // The ray starts on the local z=0 face and is limited to the local z scale, roughly
            // the depth of the decal volume; misses produce no instance.
            if (!collider.Raycast(ray, out hit, t.localScale.z))
                continue;

            Random.InitState(settings.seed+i);
            // Positions are expressed in the child's space so that the combined vertices line up
            // under it.
            worldPos = tt.InverseTransformPoint(hit.point);
            scale = Vector3.one*Random.Range(settings.minScale, settings.maxScale)*settings.baseScale;
            
            CombineInstance newPart;
            newPart = new CombineInstance();
            
            if (settings.useDistanceSizeFalloff && settings.falloffDistance > 0)
            {
                // The masked distance is divided by falloffDistance before the curve is sampled.
                // For example, a position of (3,4,2) with the default mask (1,1,0) has length 5,
                // and with a falloff of 5 the curve is sampled at 1.
                scale *= settings.distanceSizeFalloff.Evaluate(Vector3.Scale(worldPos, settings.scaleMask).magnitude/settings.falloffDistance);
            }

            // A curve value of 0 removes the instance; negative values still pass this check.
            if (scale.sqrMagnitude > 0)
            {
                Vector3 normal =hit.normal;
                if (settings.gravitation > 0)
                {
                    // For example, a normal of (1,0,0) with gravitation 0.5 becomes (0.5,-0.5,0),
                    // or about (0.707,-0.707,0) after normalizing.
                    normal = Vector3.Lerp(normal, Vector3.down, settings.gravitation);
                }
                else if (settings.gravitation<0)
                {
                    normal = Vector3.Lerp(normal, Vector3.up, Mathf.Abs(settings.gravitation));
                }
                
                normal.Normalize();
                // Turbulence is added after normalizing, so larger values tilt the normal further.
                normal += Random.insideUnitSphere*settings.normalTurbulence;
                Debug.DrawRay(hit.point, normal, Color.red);
                normal = tt.InverseTransformDirection(normal);
                
                newPart.mesh = settings.prototypeMesh[Random.Range(0, settings.prototypeMesh.Length)];
                // The rotation is built from three parts. A fixed -90° turn about x is applied in
                // the prototype's own space. LookRotation then aligns the prototype with the
                // normal. Last, the random angle plus baseAngle spins the prototype around the
                // normal.
                newPart.transform = Matrix4x4.TRS(worldPos,
                       Quaternion.AngleAxis(Random.Range(settings.minAngle, settings.maxAngle)+settings.baseAngle, normal)*
                        Quaternion.LookRotation(normal.normalized, Vector3.forward)*Quaternion.Euler(-90, 0, 0),
                       scale);
				parts.Add(newPart);
            }
            
        }

        //Delete the TempObject, it is no longer needed.
        if (Application.isPlaying)
        {
            Destroy(tempObject);
        }
        else
        {
            DestroyImmediate(tempObject);
        }

        // Removes instances whose prototypeMesh slot was empty, before they reach CombineMeshes.
        parts.RemoveAll(c => c.mesh == null);
        
        // Each part's matrix is baked into the vertices, so the result is a single static mesh.
        mesh.CombineMeshes(parts.ToArray());
        targetMeshFilter.GetComponent<Renderer>().sharedMaterial = settings.material;
        hash = settings.GetHashCode();

        // Restores the caller's random sequence; the early returns above all run before the state
        // is changed.
        Random.state = originalState;
    }
}
