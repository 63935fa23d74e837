// Plays an aircraft's authored flight clip, as its Animator would: the clip's "DoAction" event mid-flight, then the state machine's "FlightComplete" message.
using System.Collections;
using UnityEngine;

namespace Example
{
    public class FlightClip : MonoBehaviour
    {
        [SerializeField] float _actionTime = 1f;
        [SerializeField] float _flightTime = 2f;

        void OnEnable()
        {
            StartCoroutine(Fly());
        }

        IEnumerator Fly()
        {
            var router = GetComponent<AnimationEventRouter>();
            yield return new WaitForSeconds(_actionTime);
            router.AnimationEvent("DoAction");
            yield return new WaitForSeconds(_flightTime - _actionTime);
            router.OnMechanimEvent("FlightComplete");
        }
    }
}
