/*
 * Runs the player's bike. Move turns throttle, brake, steer and drift input into speed, heading
 * and position, and burns fuel until the tank is empty. Nothing moves until StartGame or ResetBike
 * sets running; Stop clears it on a crash or an empty tank. Start applies the chosen bike from
 * UserData, reads its top speed and acceleration from BikePropertyManager, and raises the
 * acceleration by turbo level. A hit from AICar traffic uses up a shield or ends the run. Trigger
 * pickups refill fuel or add coins, shields or the magnet, and Update uses the magnet to pull
 * nearby coins in.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The player's bike: speed, steering and drift from Controller, fuel, contacts with traffic and
/// pickups, its sounds, and the applied bike's looks and figures.
/// </summary>
public class BikeController : MonoBehaviour {

	/// <summary>
	/// Set in Awake so other objects can reach the bike; LevelGenerator, for example, reads Speed
	/// and Drifting through it.
	/// </summary>
	public static BikeController instance;

	// Bike1, Bike2 and Bike3, each with its BikeModifier and BikeReferences
	[SerializeField]
	private GameObject[] bikeModels;
	/// <summary>
	/// Indexed like bikeModels: ApplyBike picks each bike's rider prefab by the index of the active
	/// model.
	/// </summary>
	[SerializeField]
	private GameObject[] characterDefault;
	[SerializeField]
	private GameObject[] characterMale;
	[SerializeField]
	private GameObject[] characterFemale;
	[SerializeField]
	private Light headlight;
	[SerializeField]
	private AudioSource engineSound;
	[SerializeField]
	private AudioSource music;
	[SerializeField]
	private AudioSource crashSound;
	[SerializeField]
	private AudioSource pickupSound;
	[SerializeField]
	private Text fuelText;

	/// <summary>
	/// Units per second lost at full brake, scaled by the brake input.
	/// </summary>
	[SerializeField]
	private float brakeDeceleration = 15f;
	/// <summary>
	/// Speed lost per second while the player neither brakes nor accelerates.
	/// </summary>
	[SerializeField]
	private float rollingDeceleration = 2f;
	// degrees per second at full steer
	[SerializeField]
	private float turnSpeed = 60f;
	/// <summary>
	/// Multiplies the turn while drifting, so 60 degrees per second becomes 96.
	/// </summary>
	[SerializeField]
	private float driftTurnFactor = 1.6f;
	[SerializeField]
	private float fuelCapacity = 100f;
	// per second at full throttle; a fifth of it at idle
	[SerializeField]
	private float fuelPerSecond = 1.5f;
	/// <summary>
	/// The magnet leaves alone any coin farther than this from the bike.
	/// </summary>
	[SerializeField]
	private float magnetRadius = 15f;
	[SerializeField]
	private float magnetPullSpeed = 20f;
	/// <summary>
	/// Seconds between the burnout's engine sound and the controls being enabled.
	/// </summary>
	[SerializeField]
	private float burnoutTime = 2f;

	/// <summary>
	/// Set by ApplyBike. maxAcceleration already includes the turbo boost.
	/// </summary>
	private float topSpeed;
	private float maxAcceleration;
	private float fuel;
	/// <summary>
	/// False until StartGame or ResetBike. While it is false, Move and collisions do nothing.
	/// </summary>
	private bool running;
	private bool magnetOn;
	/// <summary>
	/// Read in Awake: a stored 0 turns the sound off, and a missing key leaves it on.
	/// </summary>
	private bool sfxOn = true;
	private bool musicOn = true;

	public float Speed { get; private set; }
	public bool Drifting { get; private set; }

	void Awake () {
		instance = this;
		fuel = fuelCapacity;
		if (PlayerPrefs.HasKey ("SFX") && PlayerPrefs.GetInt ("SFX") == 0) {
			sfxOn = false;
		}
		if (PlayerPrefs.HasKey ("Music") && PlayerPrefs.GetInt ("Music") == 0) {
			musicOn = false;
		}
	}

	void Start () {
		ApplyBike ();
		// Lets the headlight follow later day/night toggles; the next line sets it for the current
		// state. The handler is removed in OnDestroy.
		EnvironmentManager.Instance.nightToggle += OnNightToggle;
		headlight.enabled = EnvironmentManager.nightTime;
		GameUIManager.instance.SetShieldCount (UserData.shieldCount);
		if (musicOn) {
			music.Play ();
		}
		ShowFuel ();
	}

	void OnDestroy () {
		if (EnvironmentManager.Instance != null) {
			EnvironmentManager.Instance.nightToggle -= OnNightToggle;
		}
	}

	/// <summary>
	/// Shows the applied bike, paint, rider and swingarm, and takes its figures, turbo included.
	/// </summary>
	void ApplyBike() {
		// Stays 0 when no model's name matches UserData.currentBike, and the last match wins if
		// several names match.
		int index = 0;
		for (int i = 0; i < bikeModels.Length; i++) {
			bikeModels [i].SetActive (bikeModels [i].name == UserData.currentBike);
			if (bikeModels [i].activeSelf) {
				index = i;
			}
		}
		GameObject model = bikeModels [index];
		// The index is cast to BikeType, so bikeModels must be ordered Bike1, Bike2, Bike3.
		model.GetComponent<BikeModifier> ().SetBike ((BikeType)index, UserData.currentColor, UserData.currentDecal);

		BikeReferences references = model.GetComponent<BikeReferences> ();
		string character = UserData.currentCharacter;
		if (character == "default") {
			references.SetCharacter (characterDefault [index], "default", null);
		} else if (character.Contains ("female")) {
			references.SetCharacter (characterFemale [index], "female", "body" + character.Remove (0, 6));
		} else {
			// Drops the four letters of "male", so "male2" selects "body2".
			references.SetCharacter (characterMale [index], "male", "body" + character.Remove (0, 4));
		}

		// Null when no entry's bikeType matches; Level then gives 0 for every upgrade.
		Dictionary<string, object> bikeData = UserData.bikeData.Find (x => System.Convert.ToString (x ["bikeType"]) == UserData.currentBike);
		int axle = Level (bikeData, "axle");
		int turbo = Level (bikeData, "turbo");

		// The garage's toggles; a missing key counts as on.
		if (PlayerPrefs.GetInt ("AxleOn", 1) != 0) {
			// Axle level 2 pulls the swingarm back 0.12 and level 1 pulls it back 0.06; any other
			// level leaves it where it is.
			if (axle == 2) {
				references.SetAxle_12 ();
			} else if (axle == 1) {
				references.SetAxle_6 ();
			}
		}

		topSpeed = System.Convert.ToSingle (BikePropertyManager.Instance.ReadBikeProperty (UserData.currentBike, "TopSpeed"));
		maxAcceleration = System.Convert.ToSingle (BikePropertyManager.Instance.ReadBikeProperty (UserData.currentBike, "MaxAcceleration"));
		if (PlayerPrefs.GetInt ("TurboOn", 1) != 0) {
			// A turbo level above 1 multiplies acceleration by 1.6, so 10 becomes 16; level 1
			// multiplies it by 1.3, so 10 becomes 13.
			if (turbo > 1) {
				maxAcceleration *= 1.6f;
			} else if (turbo == 1) {
				maxAcceleration *= 1.3f;
			}
		}
	}

	/// <summary>
	/// Returns 0 when there is no data or no such key; otherwise returns the stored value converted
	/// to an int.
	/// </summary>
	int Level(Dictionary<string, object> bikeData, string upgrade) {
		if (bikeData == null || !bikeData.ContainsKey (upgrade)) {
			return 0;
		}
		return System.Convert.ToInt32 (bikeData [upgrade]);
	}

	/// <summary>
	/// Brake takes priority over throttle. For example, brake 1 at deceleration 15 removes 0.25 of
	/// speed in a 1/60 s frame.
	/// </summary>
	public void Move(float acceleration, float steer, bool drift, float brake) {
		if (!running) {
			return;
		}
		float dt = Time.deltaTime;
		if (brake > 0) {
			Speed = Mathf.MoveTowards (Speed, 0, brakeDeceleration * brake * dt);
		} else if (acceleration > 0) {
			// MoveTowards never passes topSpeed. The throttle input scales how fast speed rises,
			// not where it ends.
			Speed = Mathf.MoveTowards (Speed, topSpeed, maxAcceleration * acceleration * dt);
		} else {
			Speed = Mathf.MoveTowards (Speed, 0, rollingDeceleration * dt);
		}

		// A drift request doesn't count below speed 1. Leaving a drift resets LevelGenerator's
		// current drift run.
		bool drifting = drift && Speed > 1;
		if (Drifting && !drifting) {
			LevelGenerator.instance.StopDrift ();
		}
		Drifting = drifting;

		// No turning at rest; a drift turns harder.
		float turn = steer * turnSpeed * Mathf.Clamp01 (Speed) * dt;
		if (Drifting) {
			turn *= driftTurnFactor;
		}
		// Turning about the world's up axis keeps the bike level; the position then moves along
		// the new forward.
		transform.Rotate (0, turn, 0, Space.World);
		transform.position = transform.position + transform.forward * Speed * dt;

		// Idling still burns 0.2 of the rate. Full throttle burns 1.5 × 1.2 = 1.8 per second,
		// which empties 100 in about 56 seconds.
		fuel = Mathf.Max (0, fuel - fuelPerSecond * (0.2f + acceleration) * dt);
		ShowFuel ();
		// Runs once per empty tank, because Move returns early after Stop clears running.
		if (fuel <= 0) {
			Stop ();
			GameUIManager.instance.FuelOver ();
		}
	}

	void ShowFuel() {
		// Shows a rounded percentage of capacity, so 37.6 of 100 shows "38 %".
		fuelText.text = Mathf.RoundToInt (fuel / fuelCapacity * 100) + " %";
	}

	/// <summary>
	/// Also ends any drift, so LevelGenerator's drift run starts again from zero.
	/// </summary>
	void Stop() {
		running = false;
		Speed = 0;
		if (Drifting) {
			Drifting = false;
			LevelGenerator.instance.StopDrift ();
		}
		engineSound.Stop ();
	}

	public void StartGame() {
		running = true;
		PlaySound (engineSound);
	}

	public void PerformBurnout() {
		// Running stays as it is; the controls come on burnoutTime seconds after the engine sound
		// starts.
		StartCoroutine ("BurnoutCoroutine");
	}

	IEnumerator BurnoutCoroutine() {
		PlaySound (engineSound);
		yield return new WaitForSeconds (burnoutTime);
		GameUIManager.instance.EnableControls ();
	}

	/// <summary>
	/// For a continue: back on the current piece's road, at rest, with a full tank.
	/// </summary>
	public void ResetBike() {
		// Keeps the bike's own height and takes only the road point's x, z and yaw.
		Transform point = LevelGenerator.instance.CurrentPiece.GetRandomRoadPoint ();
		transform.position = new Vector3 (point.position.x, transform.position.y, point.position.z);
		transform.rotation = Quaternion.Euler (0, point.eulerAngles.y, 0);
		Speed = 0;
		fuel = fuelCapacity;
		ShowFuel ();
		running = true;
		if (musicOn) {
			music.Play ();
		}
		EnableSounds ();
		PlaySound (engineSound);
	}

	void OnCollisionEnter(Collision collision) {
		// Counts only collisions with traffic cars, and only while running, so a crash can't end
		// the run twice.
		if (!running || collision.gameObject.GetComponent<AICar> () == null) {
			return;
		}
		// A shield takes the hit; the server learns of it at the next login.
		if (UserData.shieldCount > 0) {
			// The count in PlayerPrefs persists across runs until it is sent.
			UserData.shieldCount--;
			PlayerPrefs.SetInt ("ShieldsUsed", PlayerPrefs.GetInt ("ShieldsUsed") + 1);
			GameUIManager.instance.SetShieldCount (UserData.shieldCount);
			return;
		}
		Stop ();
		PlaySound (crashSound);
		GameUIManager.instance.Crashed ();
	}

	void OnTriggerEnter(Collider col) {
		// A collected pickup is hidden so it can fire only once. A coin instead has its collider
		// disabled and plays its Collect animation. The Tunnel case changes only the weather.
		switch (col.tag) {
		case "Coin":
			CollectCoin (col);
			break;
		case "Fuel":
			col.gameObject.SetActive (false);
			fuel = fuelCapacity;
			ShowFuel ();
			PlaySound (pickupSound);
			break;
		case "Magnet":
			col.gameObject.SetActive (false);
			PlaySound (pickupSound);
			GameUIManager.instance.StartMagnetTimer ();
			break;
		case "Shield":
			col.gameObject.SetActive (false);
			PlaySound (pickupSound);
			CollectShield ();
			break;
		case "Tunnel":
			EnvironmentManager.Instance.StopRainInTunnel ();
			break;
		}
	}

	void CollectCoin(Collider coin) {
		// With its collider off, the coin can't trigger a second time and the magnet skips it.
		coin.enabled = false;
		coin.GetComponent<Animator> ().SetTrigger ("Collect");
		ScoreManager.instance.AddCoin ();
		PlaySound (pickupSound);
	}

	/// <summary>
	/// An online player's shield goes to the server at once; otherwise shieldUnlocked is kept and
	/// LoginManager sends it at the next login.
	/// </summary>
	void CollectShield() {
		UserData.shieldCount++;
		UserData.shieldUnlocked = true;
		GameUIManager.instance.SetShieldCount (UserData.shieldCount);
		// Needs the player to be both logged in and online; if either is false, the flag is kept
		// in PlayerPrefs.
		if (UserData.isLoggedIn && UserData.isOnline) {
			StartCoroutine ("AddShieldCoroutine");
		} else {
			PlayerPrefs.SetInt ("shieldUnlocked", 1);
		}
	}

	IEnumerator AddShieldCoroutine() {
		WWWForm form = new WWWForm ();
		form.AddField ("user_id", UserData.loginid);
		form.AddField ("no_shield", 1);
		form.AddField ("coins", 0);

		Dictionary<string, string> headers = form.headers;
		byte[] rawData = form.data;
		headers ["token"] = UserData.headerToken;

		WWW shieldRequest = new WWW (ServiceURL.AddShields, rawData, headers);
		yield return shieldRequest;

		// A network error or a false result keeps the flag so the shield can be sent later.
		if (shieldRequest.error != null || !SimpleJSON.JSON.Parse (shieldRequest.text) ["result"].AsBool) {
			PlayerPrefs.SetInt ("shieldUnlocked", 1);
		}
	}

	public void EnableMagnet() {
		magnetOn = true;
	}

	public void DisableMagnet() {
		magnetOn = false;
	}

	void Update () {
		if (!magnetOn) {
			return;
		}
		// Searches the scene for every coin each frame while the magnet is on.
		foreach (GameObject coin in GameObject.FindGameObjectsWithTag ("Coin")) {
			Collider coinCollider = coin.GetComponent<Collider> ();
			float distance = Vector3.Distance (coin.transform.position, transform.position);
			if (!coinCollider.enabled || distance > magnetRadius) {
				continue;
			}
			// Within 1 unit the coin is collected directly, without the trigger. Farther coins
			// move magnetPullSpeed × deltaTime closer, about 0.33 per frame at 20 and 60 fps.
			if (distance < 1) {
				CollectCoin (coinCollider);
			} else {
				coin.transform.position = Vector3.MoveTowards (coin.transform.position, transform.position, magnetPullSpeed * Time.deltaTime);
			}
		}
	}

	/// <summary>
	/// All effects go through here so the SFX setting applies; music has its own flag.
	/// </summary>
	void PlaySound(AudioSource sound) {
		if (sfxOn) {
			sound.Play ();
		}
	}

	/// <summary>
	/// Mutes rather than stops, so engine and music carry on from where they were.
	/// </summary>
	public void DisableSounds() {
		engineSound.mute = true;
		music.mute = true;
	}

	public void EnableSounds() {
		engineSound.mute = false;
		music.mute = false;
	}

	public void StopMusic() {
		music.Stop ();
	}

	/// <summary>
	/// Subscribed to EnvironmentManager's nightToggle in Start.
	/// </summary>
	void OnNightToggle(bool night) {
		headlight.enabled = night;
	}
}
