using UnityEngine;

/// <summary>
/// Drives a traffic vehicle ahead at VehicleManager.topSpeed and turns it at the road's direction
/// markers.
/// </summary>
public class AICar : MonoBehaviour {

	// The pool the vehicle was handed out from.
	public AreaType areaType;
	public bool isTruck;

	void Update () {
		transform.position = transform.position + transform.forward * VehicleManager.topSpeed * Time.deltaTime;
	}

	/// <summary>
	/// Takes the marker's heading, or the opposite one for a car driving against it.
	/// </summary>
	void ChangeDirection(Collider marker) {
		float heading = marker.transform.eulerAngles.y;
		if (Vector3.Dot (transform.forward, marker.transform.forward) < 0) {
			heading += 180;
		}
		transform.rotation = Quaternion.Euler (0, heading, 0);
	}
}
