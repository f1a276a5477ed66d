/*
 * Randomizes this road segment's props and obstacles over several frames, shows or hides coin
 * groups in blocks, re-arms its two triggers and places the fuel box at a random road point.
 * Generate starts GenerateCoroutine, and the generating flag makes a second call that arrives
 * while one is still running do nothing. RandomizePosition holds the shared per-object rule: an
 * active object may be hidden, and a hidden one may be shown, possibly moved, and possibly
 * mirrored to the other side.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelPiece : MonoBehaviour
{
	[SerializeField]
	bool isTurn;
	public bool IsTurn {
		// A sharp turn counts as a turn even when isTurn itself is unset.
		get { return isTurn || isSharpTurn; }
	}

	[SerializeField]
	bool isSharpTurn;
	public bool IsSharpTurn {
		get { return isSharpTurn; }
	}

	[SerializeField]
	float angleChange;
	public float AngleChange {
		get { return angleChange; }
	}

	[SerializeField]
	int sharpTurnLevel;
	public int SharpTurnLevel {
		get { return sharpTurnLevel; }
	}

	public AreaType entryType;
	public AreaType exitType;
	public AreaType areaType;
	public Transform entryPosition;
	public Transform exitPosition;
	public Transform leftLane;
	public Transform rightLane;
	public Transform leftLane_Mid;
	public Transform rightLane_Mid;

	Vector3 exitOffset;
	public Vector3 ExitOffset {
		get { return exitOffset; }
	}

	[SerializeField]
	GameObject bounds;

	[SerializeField]
	GameObject fuelBox;

	[SerializeField]
	GameObject farmhouse;

	[SerializeField]
	List<GameObject> sideChangeableObjects;

	[SerializeField]
	List<GameObject> sideSpecificObjects;

	[SerializeField]
	List<GameObject> overheadOjects;

	[SerializeField]
    List<GameObject> immovableOjects;

	[SerializeField]
	List<GameObject> coinGroup;

	[SerializeField]
	List<GameObject> coins;
	public int coinGroupCount = 5;

	[SerializeField]
	List<Transform> directionTriggers;

    public MoveToNextPieceTrigger moveToNextPieceTrigger;
	public GenerateNextPieceTrigger generateNextPieceTrigger;

	int RandomNumber {
		// Integer Range excludes the upper bound, so this gives 0 or 1 and each comparison with 1
		// is a fresh coin flip.
		get { return UnityEngine.Random.Range (0, 2); }
	}

	bool generating;

	void Awake ()
	{

	}

	void Start ()
    {
		
	}

	public void InitializeStartingPiece()
	{
		// Only the generate trigger is armed here; the move trigger keeps its serialized state.
		generateNextPieceTrigger.canTrigger = true;
	}

	public void Generate()
	{
		StartCoroutine ("GenerateCoroutine");
	}

	IEnumerator GenerateCoroutine()
	{
		if (generating)
			yield break;

		generating = true;

		for (int i = 0; i < immovableOjects.Count; i++) {
			RandomizePosition (immovableOjects [i], false, false, 0f, 0f);
		}

		// Each category is handled in its own frame, which spreads the work across several frames.
		yield return new WaitForEndOfFrame ();

		for (int i = 0; i < sideChangeableObjects.Count; i++) {
			RandomizePosition (sideChangeableObjects [i], true, true, 1f, 268f);
		}

		yield return new WaitForEndOfFrame ();

		for (int i = 0; i < sideSpecificObjects.Count; i++) {
			RandomizePosition (sideSpecificObjects [i], false, true, 72f, 190f);
		}

		yield return new WaitForEndOfFrame ();

		for (int i = 0; i < overheadOjects.Count; i++) {
			RandomizePosition (overheadOjects [i], false, true, 10f, 250f);
		}

		yield return new WaitForEndOfFrame ();

		if (farmhouse != null) {
			RandomizePosition (farmhouse, true, true, 22f, 246f);

			if (farmhouse.activeSelf) {
				// Flips the scale whenever the position side and the scale sign agree. For
				// example, x = 5 and scale 1 are both positive, so the XOR is false and the scale
				// becomes -1; x = -5 and scale 1 already differ and are left alone.
				if ((farmhouse.transform.localPosition.x > 0f) ^ (farmhouse.transform.localScale.x > 0)) {}
				else {
					Vector3 newScale = farmhouse.transform.localScale;
					newScale.x *= -1;
					farmhouse.transform.localScale = newScale;
				}
			}
		}

        // Walks the list in blocks of coinGroupCount. With 10 coins and a count of 5, the blocks
        // start at 0 and 5.
        for(int i = 0; i < coinGroup.Count - 1; i += coinGroupCount)
        {
            // Range(0, 4) gives 0–3, so each block is shown with a 3-in-4 chance.
            if(Random.Range(0, 4) != 1)
            {
                for (int c = i; c < i + coinGroupCount; c++)
                {
                    coinGroup[c].SetActive(true);
                }
            }
            else
            {
                for (int c = i; c < i + coinGroupCount; c++)
                {
                    coinGroup[c].SetActive(false);
                }
            }
        }

		moveToNextPieceTrigger.canTrigger = true;
		generateNextPieceTrigger.canTrigger = true;

		if (fuelBox != null) {
			// directionTriggers needs at least one entry for this index to exist.
			int r = Random.Range (0, directionTriggers.Count);
			Vector3 fuelPos = directionTriggers [r].position;
			// The box keeps its own height and takes only the trigger's horizontal placement.
			fuelPos.y = fuelBox.transform.position.y;
			fuelBox.transform.position = fuelPos;
			fuelBox.transform.localRotation = directionTriggers [r].localRotation;
			fuelBox.SetActive (true);
		}

		generating = false;
	}

	public Transform GetRandomRoadPoint()
	{
		int r = Random.Range (0, directionTriggers.Count);
		return directionTriggers [r];
	}

	void RandomizePosition(GameObject obj, bool switchSides, bool canMove, float minRange, float maxRange)
	{
		if (obj == null)
			return;
		
		if (obj.activeSelf == true) {
			if (RandomNumber == 1) {
				obj.SetActive (!obj.activeSelf);
			}

		} else {
			if (RandomNumber == 1) {
                if(canMove == true)
                {
					// Only local y is randomized, within the given range, while x and z are kept.
					Vector3 newPos = new Vector3(obj.transform.localPosition.x, UnityEngine.Random.Range(minRange, maxRange), obj.transform.localPosition.z);
					// A second, independent flip, so a movable hidden object is mirrored in only a
					// quarter of the calls.
					if(switchSides == true && RandomNumber == 1)
                    {
						newPos.x = -newPos.x;
					}
					obj.transform.localPosition = newPos;
                }

				obj.SetActive (true);
			}
		}
	}
		
	public void Deactivate()
	{
		gameObject.SetActive (false);
	}

	public void DisableBounds()
	{
		bounds.SetActive (false);
	}
}
