using UnityEngine;
using System.Collections;

/// <summary>
/// Shows its toast and hides it again after a couple of seconds, on unscaled time so that it also
/// works while the game is paused.
/// </summary>
public class ToastAnimator : MonoBehaviour {

	public float showTime = 2f;

	public void ShowToastAnimation() {
		gameObject.SetActive (true);
		StopCoroutine ("HideCoroutine");
		StartCoroutine ("HideCoroutine");
	}

	IEnumerator HideCoroutine() {
		yield return new WaitForSecondsRealtime (showTime);
		gameObject.SetActive (false);
	}
}
