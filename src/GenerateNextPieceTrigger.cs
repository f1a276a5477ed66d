/*
 * Asks the level generator for the next piece once, when a Player-tagged collider enters while
 * armed.
 */
using UnityEngine;

public class GenerateNextPieceTrigger : MonoBehaviour
{
    public bool canTrigger;

    void OnTriggerEnter(Collider col)
    {
        if (canTrigger == true && col.tag == "Player")
        {
            LevelGenerator.instance.GenerateNextLevelPiece();
            canTrigger = false;
        }
    }
}
