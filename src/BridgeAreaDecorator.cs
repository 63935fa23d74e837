using UnityEngine;
using UnityEngine.Assertions;

public class BridgeAreaDecorator : MonoBehaviour
{
}
