/*
 * Calls ChangeDirection on this object and its parents when entering DirectionTrigger-tagged
 * colliders.
 */
using UnityEngine;

public class AIDirectionTrigger : MonoBehaviour
{

    private void OnTriggerEnter(Collider col)
    {
        if(col.tag == "DirectionTrigger")
        {
            SendMessageUpwards("ChangeDirection", col);
        }
    }
}
