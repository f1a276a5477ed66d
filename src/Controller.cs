/*
 * Turns on-screen button, steering-wheel and tilt input into drive commands for the bike. It also
 * picks which of three cameras is active and where the rain effect sits. Start loads the saved
 * control and camera choices, wires pointer handlers that set the shared fields acceleration,
 * brakePressed and driftControlOn, then disables the component. Once the component is enabled
 * again, FixedUpdate reads those fields plus the wheel angle or device tilt on each physics step
 * and passes them to the bike. Camera switching and reset save the choice in PlayerPrefs and
 * retarget the rain, which FixedUpdate keeps above the active camera.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Controller : MonoBehaviour {

	// static instance
	public static Controller instance;

	// structure elements
	[SerializeField]
	private BikeController bike;

	// UI controls and sprite references
	[SerializeField]
	private Button testButton;
	[SerializeField]
	private GameObject rainObject;
	[SerializeField]
	private RectTransform driftImageTransform;
	[SerializeField]
	private EventTrigger steeringWheel;
	[SerializeField]
	private Transform steeringWheelTransform;
	[SerializeField]
	private Image driftAccel;
	[SerializeField]
	private Image driftImg;
	[SerializeField]
	private Image driftBrake;
	[SerializeField]
	private Image accelImg;
	[SerializeField]
	private Image brakeImg;
	[SerializeField]
	private Image accelSprite;
	[SerializeField]
	private Image brakeSprite;
	[SerializeField]
	private Image driftSprite;
	[SerializeField]
	private Image steerSprite;
	[SerializeField]
	private Color fullAlpha;
	[SerializeField]
	private Color halfAlpha;

	// UI Canvas variables
	public Text downText;
	public Text upText;

	// Camera Controllers
	public GameObject backCam;
	public GameObject perspectiveCam;
	public GameObject topCam;
	/// <summary>
	/// Checks cameras in the same order as ResetRainPosition: perspective, then top, then the back
	/// camera when neither is active.
	/// </summary>
	public GameObject ActiveCamera {
		get { 
			if(perspectiveCam != null && perspectiveCam.activeSelf)
				return perspectiveCam;
			else if(topCam.activeSelf)
				return topCam;
			else
				return backCam;
		}
	}

	// controlls
	public ControlsType controlsType;
	private bool brakePressed = false;
	private bool driftControlOn = false;
	private float driftSliderValue = 0;
	private float acceleration = 0;
	/// <summary>
	/// Count presses and releases on the accelerate button, shown in downText and upText.
	/// </summary>
	private int downcount = 0;
	private int upcount = 0;

	// other stuff
	private Transform rainTarget;
	private Vector3 rainOffset;

	// Use this for initialization
	void Awake () {
		instance = this;
		// The rain is kept two units straight above its target camera.
		rainOffset = Vector3.up * 2;
	}

	void Start() {
		// re-sync camera
		backCam = GameObject.Find ("Back Camera");
		topCam = GameObject.Find ("Top Camera");
		perspectiveCam = GameObject.Find ("PerspectiveCam");
		topCam.SetActive (false);
		perspectiveCam.SetActive (false);
		if (PlayerPrefs.HasKey ("Controls")) {
			// Any saved value other than "Steering" selects tilt.
			if (PlayerPrefs.GetString ("Controls") == "Steering")
				controlsType = ControlsType.Steering;
			else
				controlsType = ControlsType.Tilt;
		}
		// A missing key or "Back" keeps the back camera; "Top" picks the top camera and any other
		// saved value picks the perspective camera.
		if (PlayerPrefs.HasKey ("ActiveCam") && PlayerPrefs.GetString ("ActiveCam") != "Back") {
			backCam.SetActive(false);
			if (PlayerPrefs.GetString ("ActiveCam") == "Top")
				topCam.SetActive (true);
			else
				perspectiveCam.SetActive (true);
		}
		// Must run after the saved camera is activated, since the rain follows whichever camera is
		// active.
		ResetRainPosition ();
		SetupDrift ();
		SetupSteering ();
		SetupAcceleration ();
		// A disabled component gets no FixedUpdate calls, so no input reaches the bike until the
		// component is enabled again.
		this.enabled = false;
	}

	/// <summary>
	/// Each button reacts both to press/release and to enter/exit, so sliding a finger onto or off
	/// a button engages or releases it without lifting. Pressing or entering accelerate clears
	/// brake, and the brake handlers always zero acceleration, so the two never act together.
	/// </summary>
	private void SetupAcceleration() {
		// acceleration
		accelImg.GetComponent<PointerUpScript>().PointerUpEvent += delegate {
			driftControlOn = false;
			acceleration = 0;
			// Only a real release is counted; leaving the button through exit resets acceleration
			// without counting.
			upcount += 1;
			upText.text = upcount.ToString();
			accelSprite.color = halfAlpha;
		};
		accelImg.GetComponent<PointerExitScript>().PointerExitEvent += delegate {
			driftControlOn = false;
			acceleration = 0;
			accelSprite.color = halfAlpha;
		};
		accelImg.GetComponent<PointerDownScript>().PointerDownEvent += delegate {
			driftControlOn = false;
			acceleration = 1;
			brakePressed = false;
			downcount += 1;
			downText.text = downcount.ToString();
			accelSprite.color = fullAlpha;
		};
		accelImg.GetComponent<PointerEnterScript>().PointerEnterEvent += delegate {
			driftControlOn = false;
			acceleration = 1;
			brakePressed = false;
			accelSprite.color = fullAlpha;
		};

		// brake
		brakeImg.GetComponent<PointerUpScript>().PointerUpEvent += delegate {
			driftControlOn = false;
			acceleration = 0;
			brakePressed = false;
			brakeSprite.color = halfAlpha;
		};
		brakeImg.GetComponent<PointerExitScript>().PointerExitEvent += delegate {
			driftControlOn = false;
			acceleration = 0;
			brakePressed = false;
			brakeSprite.color = halfAlpha;
		};
		brakeImg.GetComponent<PointerDownScript>().PointerDownEvent += delegate {
			driftControlOn = false;
			acceleration = 0;
			brakePressed = true;
			brakeSprite.color = fullAlpha;
		};
		brakeImg.GetComponent<PointerEnterScript>().PointerEnterEvent += delegate {
			driftControlOn = false;
			acceleration = 0;
			brakePressed = true;
			brakeSprite.color = fullAlpha;
		};
	}

	/// <summary>
	/// Dragging turns the wheel 0.3 degrees per pixel of horizontal movement, opposite to the drag
	/// direction in z, clamped to ±25 degrees; releasing snaps it back to zero.
	/// </summary>
	private void SetupSteering() {
		EventTrigger.Entry entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.Drag;
		entry.callback.AddListener(
			(data) => {
				var pointerData = (PointerEventData) data;
				var deltaAngle = pointerData.delta.x*.3f;
				Quaternion r = steeringWheelTransform.localRotation;
				var newAngle = r.eulerAngles.z - deltaAngle;
				// eulerAngles.z is reported in 0–360, so angles past 180 are mapped to negative
				// before clamping. Example: a wheel at −20 degrees reads as 340; a drag of +20
				// pixels gives deltaAngle 6 and newAngle 334, which becomes −26 and is clamped to
				// −25.
				if (newAngle > 180) 
					newAngle -= 360;
				r.eulerAngles = new Vector3(0, 
					0, 
					Mathf.Clamp(newAngle, -25, 25));
				steeringWheelTransform.localRotation = r;
				steerSprite.color = fullAlpha;
			}
		);
		steeringWheel.triggers.Add(entry);

		entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerUp;
		entry.callback.AddListener(
			(data) => {
				Quaternion r = steeringWheelTransform.localRotation;
				r.eulerAngles = Vector3.zero;
				steeringWheelTransform.localRotation = r;
				steerSprite.color = halfAlpha;
			}
		);
		steeringWheel.triggers.Add(entry);
	}
	/// <summary>
	/// All three drift buttons set driftControlOn: the accelerate one also gives full acceleration,
	/// the middle one drifts while coasting, and the brake one drifts while braking. Releasing or
	/// leaving any of them clears drift and acceleration, but only the brake one also clears
	/// brakePressed. All three share driftSprite for feedback.
	/// </summary>
	private void SetupDrift() {
		// acceleration
		driftAccel.GetComponent<PointerUpScript>().PointerUpEvent += delegate {
			driftControlOn = false;
			acceleration = 0;
			driftSprite.color = halfAlpha;
		};
		driftAccel.GetComponent<PointerExitScript>().PointerExitEvent += delegate {
			driftControlOn = false;
			acceleration = 0;
			driftSprite.color = halfAlpha;
		};
		driftAccel.GetComponent<PointerDownScript>().PointerDownEvent += delegate {
			driftControlOn = true;
			acceleration = 1;
			brakePressed = false;
			driftSprite.color = fullAlpha;
		};
		driftAccel.GetComponent<PointerEnterScript>().PointerEnterEvent += delegate {
			driftControlOn = true;
			acceleration = 1;
			brakePressed = false;
			driftSprite.color = fullAlpha;
		};

		driftImg.GetComponent<PointerUpScript>().PointerUpEvent += delegate {
			driftControlOn = false;
			acceleration = 0;
			driftSprite.color = halfAlpha;
		};
		driftImg.GetComponent<PointerExitScript>().PointerExitEvent += delegate {
			driftControlOn = false;
			acceleration = 0;
			driftSprite.color = halfAlpha;
		};
		driftImg.GetComponent<PointerDownScript>().PointerDownEvent += delegate {
			driftControlOn = true;
			acceleration = 0;
			brakePressed = false;
			driftSprite.color = fullAlpha;
		};
		driftImg.GetComponent<PointerEnterScript>().PointerEnterEvent += delegate {
			driftControlOn = true;
			acceleration = 0;
			brakePressed = false;
			driftSprite.color = fullAlpha;
		};

		// brake
		driftBrake.GetComponent<PointerUpScript>().PointerUpEvent += delegate {
			driftControlOn = false;
			acceleration = 0;
			brakePressed = false;
			driftSprite.color = halfAlpha;
		};
		driftBrake.GetComponent<PointerExitScript>().PointerExitEvent += delegate {
			driftControlOn = false;
			acceleration = 0;
			brakePressed = false;
			driftSprite.color = halfAlpha;
		};
		driftBrake.GetComponent<PointerDownScript>().PointerDownEvent += delegate {
			driftControlOn = true;
			acceleration = 0;
			brakePressed = true;
			driftSprite.color = fullAlpha;
		};
		driftBrake.GetComponent<PointerEnterScript>().PointerEnterEvent += delegate {
			driftControlOn = true;
			acceleration = 0;
			brakePressed = true;
			driftSprite.color = fullAlpha;
		};
	}

	void FixedUpdate() {
		float acc = 0;
		float steer = 0;
		float driftValue = 0;
		if (controlsType == ControlsType.Tilt) {
			// Tilt is scaled by 8, so a lateral reading of 0.125 already gives full steer of ±1.
			steer = Mathf.Clamp (Input.acceleration.x * 8, -1, 1);
		} else {
			var zangle = steeringWheelTransform.localRotation.eulerAngles.z;
			if (zangle > 180)
				zangle -= 360;
			// −0.04 per degree maps the wheel's ±25 degree limit to exactly ∓1; for example, 25
			// degrees gives −1 and −10 degrees gives 0.4.
			steer = Mathf.Clamp (zangle * -0.04f, -1, 1);
		}

		// With no finger on the screen, all held-button state is dropped and the sprites are
		// dimmed, whatever the pointer handlers last reported; otherwise the value set by the
		// handlers is used.
		if (Input.touchCount == 0) {
			brakePressed = false;
			driftControlOn = false;
			acceleration = 0;
			driftSprite.color = halfAlpha;
			brakeSprite.color = halfAlpha;
			accelSprite.color = halfAlpha;
		} else {
			acc = acceleration;
		}

		// The fourth argument carries braking as 1 or 0.
		if(brakePressed) {
			bike.Move(acc, steer, driftControlOn, 1f);
		}
		else {
			bike.Move(acc, steer, driftControlOn, 0);
		}

		// rainTarget stays null until ResetRainPosition runs, so the rain is not moved before
		// then.
		if(rainTarget != null) {
			rainObject.transform.position = rainTarget.position + rainOffset;
		}
	}

	/// <summary>
	/// Switches off perspective and top, activates the saved choice as Start does, then retargets
	/// the rain.
	/// </summary>
	public void ResetCamera() {
		// Finds the perspective camera only when no reference is held; Find returns null once it is
		// inactive.
		if (perspectiveCam == null) {
			perspectiveCam = GameObject.Find ("PerspectiveCam");
		}
		perspectiveCam.SetActive (false);
		topCam.SetActive (false);
		if (PlayerPrefs.HasKey ("ActiveCam") && PlayerPrefs.GetString ("ActiveCam") != "Back") {
			backCam.SetActive(false);
			if (PlayerPrefs.GetString ("ActiveCam") == "Top")
				topCam.SetActive (true);
			else
				perspectiveCam.SetActive (true);
		}

		ResetRainPosition ();
	}
	/// <summary>
	/// Cycles back → perspective → top → back and saves each new choice under "ActiveCam", so Start
	/// and ResetCamera restore it later.
	/// </summary>
	public void SwitchCamera() {

		if (perspectiveCam == null) {
			perspectiveCam = GameObject.Find ("PerspectiveCam");
		}
		if(backCam.activeSelf) {
			PlayerPrefs.SetString ("ActiveCam", "Perspective");
			perspectiveCam.SetActive(true);
			backCam.SetActive(false);
		}
		else if (perspectiveCam.activeSelf) {
			PlayerPrefs.SetString ("ActiveCam", "Top");
			topCam.SetActive (true);
			perspectiveCam.SetActive (false);
		}
		else {
			PlayerPrefs.SetString ("ActiveCam", "Back");
			backCam.SetActive(true);
			topCam.SetActive (false);
		}

		ResetRainPosition ();
	}
	/// <summary>
	/// Points the rain at the active camera, checking perspective first, then back, and falling
	/// back to top.
	/// </summary>
	public void ResetRainPosition() {
		if (perspectiveCam != null && perspectiveCam.activeSelf)
			rainTarget = perspectiveCam.transform;
		else if(backCam.activeSelf)
			rainTarget = backCam.transform;
		else
			rainTarget = topCam.transform;
	}
}
