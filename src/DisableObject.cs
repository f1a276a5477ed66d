/*
 * Re-enables the collider on each activation; Disable hides the object.
 */
using UnityEngine;

public class DisableObject : MonoBehaviour {

	private void OnEnable () {
		gameObject.GetComponent<Collider> ().enabled = true;
	}

	public void Disable() {
		gameObject.SetActive (false);
	}
}
