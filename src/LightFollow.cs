/*
 * Each frame, moves to the target's position and copies its rotation with the z roll set to zero.
 */
using UnityEngine;

public class LightFollow : MonoBehaviour {

    public Transform followTarget;

    void Update()
    {
        transform.position = followTarget.position;

        //so it doesnt freeze on screen
        Quaternion newRot = followTarget.rotation;
        newRot.eulerAngles = new Vector3(newRot.eulerAngles.x, newRot.eulerAngles.y, 0);

        transform.rotation = newRot;
    }

}
