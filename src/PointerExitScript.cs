/*
 * Passes a pointer leaving this UI object to PointerExitEvent's subscribers; with no subscribers
 * it does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PointerExitScript : MonoBehaviour, IPointerExitHandler {

	public event System.Action PointerExitEvent;

	public void OnPointerExit(PointerEventData eventData) {
		if (PointerExitEvent != null) {
			PointerExitEvent ();
		}
	}
}
