/*
 * An empty component that can only mark a GameObject.
 */
using UnityEngine;

public class BridgeAreaDecorator : MonoBehaviour
{
}
