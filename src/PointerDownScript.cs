/*
 * Passes a UI pointer-down on this object to PointerDownEvent's subscribers; with no subscribers
 * it does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PointerDownScript : MonoBehaviour, IPointerDownHandler {

	public event System.Action PointerDownEvent;

	public void OnPointerDown(PointerEventData eventData) {
		if (PointerDownEvent != null) {
			PointerDownEvent ();
		}
	}
}
