/*
 * Describes a box-shaped decal volume of the given size, reaching from z = 0 to size.z and placed
 * in X and Y by CenterOffset, and projects receiver meshes into it. CalculateLocalDecal bounds the
 * box with six planes, runs receiver triangles through a BBDecalVertexHelper with Colorize and
 * GenerateUVs as per-vertex callbacks, and fills decalMesh. AlignAndRecalculate turns the box
 * against the resulting mesh and rebuilds, up to 20 times.
 */
using UnityEngine;
using FastPlane = ReliefMap.FastPlane;

[AddComponentMenu("bbDecals/Decals/Orthogonal Decal")]
public class BBDecalOrthogonal : BBDecalBase
{
    [SerializeField]
    Vector3 _size = Vector3.one;

    public Vector3 size
    {
        get { return _size; }
        set
        {
            Vector3 last = _size;
            _size = value;
            // Dirty only on a real change and only when updates are not left to script.
            if (_size != last && DecalUpdateType != BBDecalUpdateInterval.ByScript)
            {
                SetDirty();
            }
        }
    }

    private void DoNothing()
    { }

    public override Bounds bounds
    {
        get
        {
            Bounds newBounds = new Bounds(transform.position, Vector3.zero);
            Vector3 offset = (Vector3)CenterOffset;
            // X is mirrored and halved: CenterOffset (1, 0) with size.x 2 gives corners from -2 to
            // 0 in X, matching the side planes built in CalculateLocalDecal.
            offset.x *= -0.5f;
            offset.y *= 0.5f;
            offset.z = 0f;

            newBounds.Encapsulate(transform.TransformPoint(Scale(offset + new Vector3(0.5f, 0.5f, 0f))));
            newBounds.Encapsulate(transform.TransformPoint(Scale(offset + new Vector3(-0.5f, 0.5f, 0f))));
            newBounds.Encapsulate(transform.TransformPoint(Scale(offset + new Vector3(-0.5f, -0.5f, 0f))));
            newBounds.Encapsulate(transform.TransformPoint(Scale(offset + new Vector3(0.5f, -0.5f, 0f))));
            newBounds.Encapsulate(transform.TransformPoint(Scale(offset + new Vector3(0.5f, 0.5f, 1f))));
            newBounds.Encapsulate(transform.TransformPoint(Scale(offset + new Vector3(-0.5f, 0.5f, 1f))));
            newBounds.Encapsulate(transform.TransformPoint(Scale(offset + new Vector3(-0.5f, -0.5f, 1f))));
            newBounds.Encapsulate(transform.TransformPoint(Scale(offset + new Vector3(0.5f, -0.5f, 1f))));
            return newBounds;
        }
    }

    private Vector3 Scale(Vector3 value)
    {
        return Vector3.Scale(size, value);
    }

    public override void CalculateLocalDecal()
    {
        float cosAngle = Mathf.Cos(maxAngle * Mathf.Deg2Rad);
        BBFaceFilter faceFilter = (normal, center) => { return Vector3.Dot(Vector3.forward, normal) < cosAngle; };
        BBDecalVertexHelper builder = new BBDecalVertexHelper(this);
        for (int i = 0; i < targetMeshes.Count; i++)
        {
            targetMeshes[i].GetMesh(this, ref builder);
        }

        if (builder != null)
        {
            // half is the share of the box on the negative side of the origin and topRightHalf the
            // rest: with CenterOffset (0, 0) both are 0.5 and size.x 2 puts the right plane at x =
            // 1 and the left at x = -1; CenterOffset.x 1 moves them to 0 and -2.
            Vector2 half = CenterOffset;
            half.x = half.x * 0.5f + 0.5f;
            half.y = half.y * 0.5f + 0.5f;
            Vector2 topRightHalf = new Vector2(1f - half.x, 1f - half.y);

            var planes = Retro.Collections.ListPool<FastPlane>.Get();

            // Every plane normal points out of the box; the pair in Z bounds depth from 0 to
            // size.z.
            planes.Add(new FastPlane(Vector3.forward, Vector3.forward * size.z));
            planes.Add(new FastPlane(Vector3.back, Vector3.zero));
            planes.Add(new FastPlane(Vector3.right, Vector3.right * topRightHalf.x * size.x));
            planes.Add(new FastPlane(Vector3.left, Vector3.left * half.x * size.x));
            planes.Add(new FastPlane(Vector3.down, Vector3.down * topRightHalf.y * size.y));
            planes.Add(new FastPlane(Vector3.up, Vector3.up * half.y * size.y));


            builder.CullTriangles(planes, faceFilter);
            builder.ClipTriangles(planes);
            builder.Optimize();
            builder.Colorize(this.Colorize,  colourOperation);
            builder.GenerateUVs(0, this.GenerateUVs, uvOperations[0]);
            builder.GenerateUVs(1, this.GenerateUVs, uvOperations[1]);
            builder.WeldAndOffset();

            Retro.Collections.ListPool<FastPlane>.Release(planes);

            VerifyComponents(true);
            builder.FillMesh(decalMesh);
            builder.Dispose();
        }

        meshFilter.sharedMesh = decalMesh;
    }

    private Color Colorize(Vector3 localVertexPosition, Vector3 localVertexNoemal)
    {
        Color colour = this.colour;

        if (fadeAtMaxAngle > 0f)
        {
            float maxAngleInRadians = maxAngle * Mathf.Deg2Rad / Mathf.PI;
            colour.a = 1f - Mathf.Pow(Mathf.Acos(Vector3.Dot(localVertexNoemal, -Vector3.forward)) / Mathf.PI / maxAngleInRadians, fadeAtMaxAngle);
        }

        return colour;
    }

    private Vector2 GenerateUVs(int channel, Vector3 localVertexPosition)
    {
        Vector2 result = Vector2.zero;

        if (uvOperations[channel] == BBDecalUVOperation.TransformUV)
        {
            // Dividing by size and adding 0.5 puts the box centre at 0.5 and a face at x =
            // size.x/2 at 1, before the channel transform and DecalData.
            result = GetUVTransform(channel).TransformUV(new Vector2(localVertexPosition.x / size.x + 0.5f, localVertexPosition.y / size.y + 0.5f));
            if (DecalData != null)
            {
                result = DecalData.TransformPoint(result);
            }
        }

        return result;
    }

    public void AlignAndRecalculate()
    {
        if (decalMesh == null)
        {
            CalculateLocalDecal();
        }

        // Each pass sums the mesh normals in world space, negates the average so forward points
        // into the surface, rotates with the current up as a hint and rebuilds.
        for (int j = 0; j < 20; j++)
        {
            if (decalMesh == null)
            {
                return;
            }

            Vector3[] normals = decalMesh.normals;
            // Returning here keeps an empty mesh from turning the average into a division by zero.
            if (normals.Length == 0)
            {
                return;
            }
            Vector3 average = new Vector3();
            for (int i = 0; i < normals.Length; i++)
            {
                average += transform.TransformDirection(normals[i]);
            }
            average /= -normals.Length;
            transform.rotation = Quaternion.LookRotation(average, transform.up);
            CalculateLocalDecal();
        }
    }
}
