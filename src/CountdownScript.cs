/*
 * Starts the countdown animation one frame after load and relays its events: a tick sound, silent
 * when the saved "SFX" setting is 0, and the start of the game.
 */
using UnityEngine;
using System.Collections;

public class CountdownScript : MonoBehaviour {

	public AudioSource sound;
	private bool sfxOn = true;

	private void Awake() {
		if (PlayerPrefs.HasKey ("SFX") && PlayerPrefs.GetInt ("SFX") == 0) {
			sfxOn = false;
		}
	}

	// Use this for initialization
	void Start () {
		Time.timeScale = 1;
		// The string names the coroutine method below, not Unity's own StartCoroutine.
		StartCoroutine("StartCoroutine");
	}

	IEnumerator StartCoroutine() {
		yield return new WaitForEndOfFrame();
		GetComponent<Animator>().SetTrigger ("Start");
	}

	public void PlayTimerSound() {
		if (sfxOn) {
			sound.Play ();
		}
	}
	public void StartGame() {
		GameUIManager.instance.StartGame ();
	}
}
