/*
 * Passes a UI pointer release on this object to PointerUpEvent's subscribers; with no subscribers
 * it does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PointerUpScript : MonoBehaviour, IPointerUpHandler {

	public event System.Action PointerUpEvent;

	public void OnPointerUp(PointerEventData eventData) {
		if (PointerUpEvent != null) {
			PointerUpEvent ();
		}
	}
}
