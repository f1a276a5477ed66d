using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Lays the endless road piece by piece, with its traffic and pickups, and measures the ride.
/// </summary>
public class LevelGenerator : MonoBehaviour {

	public static LevelGenerator instance;

	[SerializeField]
	private LevelPiece startingPiece;
	[SerializeField]
	private List<LevelPiece> levelPiecePrefabs;
	[SerializeField]
	private GameObject magnetPickup;
	[SerializeField]
	private GameObject shieldPickup;
	[SerializeField]
	private Text distanceText;

	// The road, oldest piece first. The piece behind the current one stays until the next move.
	private List<LevelPiece> pieces = new List<LevelPiece> ();
	private List<LevelPiece> piecePool = new List<LevelPiece> ();
	private Dictionary<LevelPiece, List<GameObject>> traffic = new Dictionary<LevelPiece, List<GameObject>> ();
	private int currentIndex;
	private float heading;

	private bool calculatingDistance;
	private float currentDrift;

	// Kilometres
	public float Distance { get; private set; }
	public float LongestDrift { get; private set; }

	public LevelPiece CurrentPiece {
		get { return pieces [currentIndex]; }
	}

	public AreaType CurrentAreaType {
		get { return CurrentPiece.areaType; }
	}

	void Awake () {
		instance = this;
	}

	void Start () {
		pieces.Add (startingPiece);
		traffic [startingPiece] = new List<GameObject> ();
		heading = startingPiece.transform.eulerAngles.y + startingPiece.AngleChange;
		startingPiece.InitializeStartingPiece ();
	}

	void Update () {
		if (!calculatingDistance) {
			return;
		}
		float travelled = BikeController.instance.Speed * Time.deltaTime / 1000f;
		Distance += travelled;
		if (BikeController.instance.Drifting) {
			currentDrift += travelled;
			LongestDrift = Mathf.Max (LongestDrift, currentDrift);
		}
		distanceText.text = DistanceText (Distance);
	}

	/// <summary>
	/// Adds a piece whose entry fits the last piece's exit, at that exit, with traffic on its lanes.
	/// Pieces retired earlier are used again before new copies are made.
	/// </summary>
	public void GenerateNextLevelPiece() {
		LevelPiece last = pieces [pieces.Count - 1];
		List<LevelPiece> fitting = levelPiecePrefabs.FindAll (p => p.entryType == last.exitType);
		LevelPiece prefab = fitting [Random.Range (0, fitting.Count)];

		LevelPiece piece = piecePool.Find (p => p.name == prefab.name);
		if (piece != null) {
			piecePool.Remove (piece);
		} else {
			piece = Instantiate (prefab);
		}

		piece.transform.rotation = Quaternion.Euler (0, heading, 0);
		piece.transform.position = last.exitPosition.position - piece.transform.rotation * piece.entryPosition.localPosition;
		heading += piece.AngleChange;
		piece.gameObject.SetActive (true);
		piece.Generate ();

		pieces.Add (piece);
		traffic [piece] = AddTraffic (piece);
		PlacePickup (magnetPickup, piece, 4);
		PlacePickup (shieldPickup, piece, 6);
	}

	List<GameObject> AddTraffic(LevelPiece piece) {
		List<GameObject> vehicles = new List<GameObject> ();
		foreach (Transform lane in new Transform[] { piece.leftLane, piece.rightLane, piece.leftLane_Mid, piece.rightLane_Mid }) {
			if (lane == null) {
				continue;
			}
			GameObject vehicle = VehicleManager.instance.GetVechicle (piece.areaType, piece.IsSharpTurn);
			if (vehicle == null) {
				continue;
			}
			vehicle.GetComponent<AICar> ().areaType = piece.areaType;
			vehicle.transform.position = lane.position;
			vehicle.transform.rotation = lane.rotation;
			vehicle.SetActive (true);
			vehicles.Add (vehicle);
		}
		return vehicles;
	}

	// A pickup not on the road shows on the new piece one time in 'chance'; it goes with that piece.
	void PlacePickup(GameObject pickup, LevelPiece piece, int chance) {
		if (pickup.activeInHierarchy || Random.Range (0, chance) != 0) {
			return;
		}
		pickup.transform.SetParent (piece.GetRandomRoadPoint (), false);
		pickup.transform.localPosition = Vector3.up;
		pickup.SetActive (true);
	}

	/// <summary>
	/// Makes the next piece current and retires the piece before the previous one.
	/// </summary>
	public void MoveToNextPiece() {
		if (currentIndex + 1 >= pieces.Count) {
			return;
		}
		currentIndex++;
		while (currentIndex > 1) {
			LevelPiece oldest = pieces [0];
			pieces.RemoveAt (0);
			currentIndex--;
			ReturnTraffic (oldest);
			traffic.Remove (oldest);
			oldest.Deactivate ();
			if (oldest != startingPiece) {
				piecePool.Add (oldest);
			}
		}
	}

	void ReturnTraffic(LevelPiece piece) {
		foreach (GameObject vehicle in traffic [piece]) {
			AICar car = vehicle.GetComponent<AICar> ();
			VehicleManager.instance.ResetVehicle (car.areaType, vehicle, car.isTruck);
		}
		traffic [piece].Clear ();
	}

	public void ResetAllVehicles() {
		foreach (LevelPiece piece in pieces) {
			ReturnTraffic (piece);
		}
	}

	public void StartDistanceCalculator() {
		calculatingDistance = true;
	}

	public void StopDrift() {
		currentDrift = 0;
	}

	public void GameOver() {
		calculatingDistance = false;
		StopDrift ();
		ScoreManager.instance.SubmitScores ();
	}

	public string DistanceText(float km) {
		if (PlayerPrefs.GetString ("DistanceDisplay") == "Kms") {
			return km.ToString ("F2") + " KM";
		}
		return (km * 0.621371f).ToString ("F2") + " MI";
	}
}
