/*
 * Opens Android's share chooser for a PNG file at a given path, with a fixed caption.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Hands a saved screenshot to the phone's share sheet through Android's send intent.
/// </summary>
public static class GeneralSharing {

	/// <summary>
	/// Must be started as a coroutine. The Android calls run only after the current frame has
	/// finished rendering.
	/// </summary>
	public static IEnumerator ShareAndroidText(string path) {
		yield return new WaitForEndOfFrame ();

		AndroidJavaClass intentClass = new AndroidJavaClass ("android.content.Intent");
		AndroidJavaObject intentObject = new AndroidJavaObject ("android.content.Intent");
		intentObject.Call<AndroidJavaObject> ("setAction", intentClass.GetStatic<string> ("ACTION_SEND"));
		intentObject.Call<AndroidJavaObject> ("setType", "image/png");

		AndroidJavaClass uriClass = new AndroidJavaClass ("android.net.Uri");
		AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject> ("parse", "file://" + path);
		intentObject.Call<AndroidJavaObject> ("putExtra", intentClass.GetStatic<string> ("EXTRA_STREAM"), uriObject);
		intentObject.Call<AndroidJavaObject> ("putExtra", intentClass.GetStatic<string> ("EXTRA_TEXT"), "Can you beat my ride?");

		AndroidJavaClass unity = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject> ("currentActivity");
		// createChooser wraps the send intent so the user picks the target app from a sheet titled
		// "Share via".
		AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject> ("createChooser", intentObject, "Share via");
		currentActivity.Call ("startActivity", chooser);
	}
}
