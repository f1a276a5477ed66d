using UnityEngine;
using ScreenRecording;

/// <summary>
/// Records the run with the phone's screen recorder from the start of the game scene.
/// </summary>
public class RecordingHelper : MonoBehaviour {

	public static RecordingHelper Instance;

	public bool RecordingAvailable {
		get { return ScreenRecorder.HasRecording; }
	}

	void Awake () {
		Instance = this;
	}

	void Start () {
		ScreenRecorder.StartRecording ();
	}

	public void PauseRecording() {
		ScreenRecorder.PauseRecording ();
	}

	public void ResumeRecording() {
		ScreenRecorder.ResumeRecording ();
	}

	public void StopRecording() {
		ScreenRecorder.StopRecording ();
	}

	public void OpenSharingView() {
		ScreenRecorder.ShowSharing ();
	}
}
