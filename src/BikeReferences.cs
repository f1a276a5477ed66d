using UnityEngine;

/// <summary>
/// The parts of one bike model that change: the rider on its seat and the swingarm's extension.
/// </summary>
public class BikeReferences : MonoBehaviour {

	public Transform riderSeat;
	public Transform swingarm;

	private GameObject rider;

	/// <summary>
	/// Puts a copy of the character on the seat; with a body type, only that body shows.
	/// </summary>
	public void SetCharacter(GameObject characterPrefab, string avatar, string bodyType) {
		if (rider != null) {
			Destroy (rider);
		}
		rider = Instantiate (characterPrefab);
		rider.name = avatar;
		rider.transform.SetParent (riderSeat, false);
		if (bodyType != null) {
			foreach (Transform body in rider.transform) {
				body.gameObject.SetActive (body.name == bodyType);
			}
		}
	}

	public void SetAxle_6() {
		SetAxle (0.06f);
	}

	public void SetAxle_12() {
		SetAxle (0.12f);
	}

	public void ResetAxle() {
		SetAxle (0);
	}

	void SetAxle(float extension) {
		swingarm.localPosition = new Vector3 (0, 0, -extension);
	}
}
