/*
 * Plays the game-over sound effects on request and stays silent when the saved "SFX" setting is 0;
 * a missing setting leaves sound on.
 */
using UnityEngine;

public class GameOverSounds : MonoBehaviour {

	[SerializeField]
	private AudioSource popSound;
	[SerializeField]
	private AudioSource shortDrag;
	[SerializeField]
	private AudioSource longDrag;

	private bool sfxOn = true;

	private void Awake() {
		if (PlayerPrefs.HasKey ("SFX") && PlayerPrefs.GetInt ("SFX") == 0) {
			sfxOn = false;
		}
	}

	public void PlayPopSound() {
		if (sfxOn) {
			popSound.Play ();
		}
	}
	public void PlayShortDrag() {
		if (sfxOn) {
			shortDrag.Play ();
		}
	}
	public void PlayLongDrag() {
		if (sfxOn) {
			longDrag.Play ();
		}
	}
}
