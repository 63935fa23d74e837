/*
 * Each frame, places this object between its parent and the point where the parent's forward ray
 * meets a horizontal plane at _minHeight. A _bias of 0 keeps it at the parent; 1 puts it on the
 * plane.
 */
using UnityEngine;

public class ListenerPositioner : MonoBehaviour
{
    [SerializeField]
    private float _minHeight;
    [SerializeField] [Range(0f, 1f)]
    private float _bias = 0.5f;

    private void Update()
    {
        Plane groundPlane = new Plane(Vector3.up, (Vector3.up * _minHeight));
        Ray lookRay = new Ray(transform.parent.position, transform.parent.forward);

        float distance;
        // If the ray is parallel to the plane or points away from it, the position is left
        // unchanged.
        if (groundPlane.Raycast(lookRay, out distance))
        {
            transform.position = Vector3.Lerp(transform.parent.position, lookRay.GetPoint(distance), _bias);
            Debug.DrawLine(transform.parent.position, transform.position, Color.white);
            Debug.DrawRay(lookRay.GetPoint(distance), Vector3.up * 10, Color.green);
        }
    }
}
