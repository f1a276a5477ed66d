/*
 * On player contact, advances the level generator once and then stays off until something re-arms
 * canTrigger.
 */
using UnityEngine;

public class MoveToNextPieceTrigger : MonoBehaviour {

    public bool canTrigger;

	void OnTriggerEnter(Collider col)
    {
        if(canTrigger == true && col.tag == "Player")
        {
			LevelGenerator.instance.MoveToNextPiece ();
            canTrigger = false;
        }
    }

}
