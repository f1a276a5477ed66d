/*
 * Passes a pointer entering this UI object to PointerEnterEvent's subscribers; with no subscribers
 * it does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PointerEnterScript : MonoBehaviour, IPointerEnterHandler {

	public event System.Action PointerEnterEvent;

	public void OnPointerEnter(PointerEventData eventData) {
		if (PointerEnterEvent != null) {
			PointerEnterEvent ();
		}
	}
}
