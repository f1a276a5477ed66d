/*
 * Drives the day-night cycle and periodic rain. Update rotates the light object a full turn every
 * timeForDay, and AmbientCoroutine moves the ambient and fog colour along a gradient over the same
 * span. A chain of Invoke calls alternates star fade-in and fade-out and dims the sun's shadows at
 * night. Rain runs as a loop of coroutines, each starting the next, that ramp particle emission
 * and ambient brightness. The raining and rainTransition flags they set tell the ambient loop
 * which gradient to use and when to pause.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class EnvironmentManager : MonoBehaviour {

	public delegate void NightToggle(bool night);
	/// <summary>
	/// Called with true as the stars fade in and with false as they fade out.
	/// </summary>
	public NightToggle nightToggle;

	// instance
	public static EnvironmentManager Instance = null;
	/// <summary>
	/// Shows the night state without needing an instance; Awake resets it to false.
	/// </summary>
	public static bool nightTime;

	[SerializeField]
	private Gradient colorGradient;
	[SerializeField]
	private Gradient rainingColorGradient;
	[SerializeField]
	private Gradient rainTransitionColorGradient;
	[SerializeField]
	private Image rainScreen;
	[SerializeField]
	private Transform lightObject; // light
	[SerializeField]
	private Material starMaterial; // stars
	[SerializeField]
	private Light sun;
	[SerializeField]
	private Light moon;
	[SerializeField]
	private ParticleSystem rainParticles;
	[SerializeField]
	private float timeForDay;

	private bool raining = false;
	private bool rainTransition = false;

	// controls how long a day lasts in game
	private float timeFactor;

	// controls how much time the stars should fade in
	private float fadeTime;
	private float fadeFactor;
	private float fadeOffset;

	// sun and moon shadows
	private float maxShadowStrength;
	private float shadowChangeFactor;

	/// <summary>
	/// Starts from a day state: stars invisible, ambient and fog at the gradient's first colour,
	/// and the sun's starting shadow strength saved as the daytime maximum.
	/// </summary>
	void Awake () {
		Instance = this;
		var col = starMaterial.GetColor ("_TintColor");
		col.a = 0;
		starMaterial.SetColor ("_TintColor", col);
		nightTime = false;
		RenderSettings.ambientLight = colorGradient.Evaluate(0f);
		RenderSettings.ambientIntensity = 1f;
		RenderSettings.fogColor = RenderSettings.ambientLight;
		maxShadowStrength = sun.shadowStrength;
	}

	private void Start() {
		// sets how fast the sun/moon will move
		timeFactor = 360/timeForDay;

		// how long the stars should fade in
		fadeTime = timeForDay/60;
		fadeFactor = 1/fadeTime;
		// Fade-in, wait, fade-out and wait add up to 2·fadeTime + 2·fadeOffset = timeForDay, so
		// the star cycle keeps pace with the light rotation. Example: timeForDay 120 gives 3
		// degrees per second, fadeTime 2 s, fadeFactor 0.5 per second and fadeOffset 58 s, with
		// the first fade-in at 29 s.
		fadeOffset = timeForDay/2 - fadeTime;

		// used to change shadow strength for sun
		shadowChangeFactor = maxShadowStrength / fadeTime;

		// starts star fade in
		Invoke ("StarsFadeIn", fadeOffset/2);

		// starts ambient color changes
		StartCoroutine("AmbientCoroutine");

		// starts rain cycle
		StartCoroutine ("StartRain");
	}

	void Update() {
		// Rotates about local z by timeFactor degrees per second.
		lightObject.Rotate (0, 0, timeFactor * Time.deltaTime, Space.Self);
	}

	IEnumerator StartRain() {
		// Integer Random.Range excludes its upper bound, so the wait is 50 to 69 seconds.
		yield return new WaitForSeconds (Random.Range(50, 70));

		// rain does not spawn in Desert, skip rain and try again in a min or so
		if (LevelGenerator.instance.CurrentAreaType == AreaType.DESERT ||
			LevelGenerator.instance.CurrentAreaType == AreaType.TRANSITION) {
			// The retry is a fresh coroutine, which waits another 50–69 seconds.
			StartCoroutine ("StartRain");
			yield break;
		}

		rainTransition = true;
		float h,s,v;
		Color.RGBToHSV (RenderSettings.ambientLight, out h, out s, out v);
		var emissionModule = rainParticles.emission;
		ParticleSystem.MinMaxCurve rate = new ParticleSystem.MinMaxCurve (0);
		// Over about five seconds the emission rate climbs toward 350 particles per second while
		// the ambient HSV value drops 0.072 per second, about 0.36 in all. Equal min and max make
		// the rate constant at each step.
		for (float t = 0; t < 5f; t += Time.deltaTime) {
			rate.constantMax = t * 70;
			rate.constantMin = rate.constantMax;
			emissionModule.rate = rate;
			v -= Time.deltaTime * 0.072f;
			RenderSettings.ambientLight = Color.HSVToRGB(h, s, v);
			yield return new WaitForEndOfFrame();
		}
		raining = true;
		rainTransition = false;
		StartCoroutine ("StopRain_Normal");
	}

	IEnumerator StopRain_Normal() {
		// Rain lasts 30 to 39 seconds before fading.
		yield return new WaitForSeconds (Random.Range(30, 40));

		rainTransition = true;
		float h,s,v;
		Color.RGBToHSV (RenderSettings.ambientLight, out h, out s, out v);
		var emissionModule = rainParticles.emission;
		ParticleSystem.MinMaxCurve rate = new ParticleSystem.MinMaxCurve (0);
		// Mirrors the ramp-up: emission falls from 350 to zero while brightness rises by about
		// 0.36 over five seconds.
		for (float t = 5f; t >= 0; t -= Time.deltaTime) {
			rate.constantMax = t * 70;
			rate.constantMin = rate.constantMax;
			emissionModule.rate = rate;
			v += Time.deltaTime * 0.072f;
			RenderSettings.ambientLight = Color.HSVToRGB(h, s, v);
			yield return new WaitForEndOfFrame ();
		}
		rate.constantMax = 0;
		rate.constantMin = 0;
		emissionModule.rate = rate;
		// Ends at full HSV value, keeping the hue and saturation sampled at the start.
		RenderSettings.ambientLight = Color.HSVToRGB(h, s, 1);
		raining = false;
		rainTransition = false;
		StartCoroutine ("StartRain");
	}
	public void StopRainInTunnel() {
		// Acts only during steady rain; a request made during a ramp is ignored.
		if (raining && !rainTransition) {
			StartCoroutine ("StopRain_Tunnel");
		}
	}
	IEnumerator StopRain_Tunnel() {
		// Cancels the pending timed stop so it cannot run a second ramp after this one.
		StopCoroutine ("StopRain_Normal");
		rainTransition = true;
		float h,s,v;
		Color.RGBToHSV (RenderSettings.ambientLight, out h, out s, out v);
		var emissionModule = rainParticles.emission;
		ParticleSystem.MinMaxCurve rate = new ParticleSystem.MinMaxCurve (0);
		// Emission is cut at once, while the light still brightens over five seconds.
		emissionModule.rate = rate;
		for (float t = 5f; t >= 0; t -= Time.deltaTime) {
			v += Time.deltaTime * 0.072f;
			RenderSettings.ambientLight = Color.HSVToRGB(h, s, v);

			yield return new WaitForEndOfFrame ();
		}
		RenderSettings.ambientLight = Color.HSVToRGB(h, s, 1);
		raining = false;
		rainTransition = false;
		StartCoroutine ("StartRain");
	}

	// Change the ambient and fog color as time passes
	private IEnumerator AmbientCoroutine () {
		while (true) {
			// The gradient position is t / timeForDay, so one pass spans a full day; with
			// timeForDay 120, t of 30 samples the gradient at 0.25.
			for (float t=0; t<timeForDay; t += Time.deltaTime) {
				// The ambient cycle pauses while a rain transition is adjusting the light, so the
				// two do not fight over it. The day clock still advances during the pause.
				while (rainTransition) {
					yield return new WaitForEndOfFrame();
					t += Time.deltaTime;
				}
				Color col;
				// if raining, change color based on rainingColorGradient
				if (raining) {
					col = rainingColorGradient.Evaluate (t / timeForDay);
					// else change color as usual
				} else {
					col = colorGradient.Evaluate (t / timeForDay);
				}
				RenderSettings.ambientLight = col;
				RenderSettings.fogColor = RenderSettings.ambientLight;
				yield return new WaitForEndOfFrame ();
			}
		}
	}

	private void StarsFadeIn() {
		StartCoroutine ("StarsFadeInCoroutine");
	}

	private IEnumerator StarsFadeInCoroutine() {
		nightTime = true;
		nightToggle (true);
		float t = 0;
		Color col = starMaterial.GetColor ("_TintColor");
		col.a = 0;
		do {
			t += Time.deltaTime;
			// Alpha rises by fadeFactor per second and reaches about 1 after fadeTime, while
			// shadows fall from the maximum toward 0 and ambient intensity grows by about 0.5.
			col.a += fadeFactor * Time.deltaTime;
			sun.shadowStrength -= shadowChangeFactor * Time.deltaTime;
			RenderSettings.ambientIntensity += fadeFactor * 0.5f * Time.deltaTime;
			starMaterial.SetColor ("_TintColor", col);
			yield return new WaitForEndOfFrame();
		} while(t < fadeTime);
		// Per-frame steps rarely land exactly on zero, so the end value is set directly.
		sun.shadowStrength = 0;
		// Night lasts fadeOffset seconds before the fade-out begins.
		Invoke ("StarsFadeOut", fadeOffset);
	}

	private void StarsFadeOut() {
		StartCoroutine ("StarsFadeOutCoroutine");
	}

	private IEnumerator StarsFadeOutCoroutine() {
		nightTime = false;
		nightToggle (false);
		float t = 0;
		Color col = starMaterial.GetColor ("_TintColor");
		// Starts from fully visible stars whatever the current alpha is.
		col.a = 1;
		do {
			t += Time.deltaTime;
			col.a -= fadeFactor * Time.deltaTime;
			sun.shadowStrength += shadowChangeFactor * Time.deltaTime;
			RenderSettings.ambientIntensity -= fadeFactor * 0.5f * Time.deltaTime;
			starMaterial.SetColor ("_TintColor", col);
			yield return new WaitForEndOfFrame();
		} while(t < fadeTime);
		// Restores the saved daytime shadow strength exactly, then schedules the next night.
		sun.shadowStrength = maxShadowStrength;
		Invoke ("StarsFadeIn", fadeOffset);
	}
}
