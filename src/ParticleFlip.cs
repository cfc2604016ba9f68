/*
 * Yaw is 0 at parent x scale 1 and 180 at -1.
 */
using UnityEngine;
using ParticlePlayground;

public class ParticleFlip : MonoBehaviour {

    void Update () {
        transform.localRotation = Quaternion.Euler(0,90 - transform.parent.lossyScale.x * 90,transform.localRotation.eulerAngles.z);
    }
}
