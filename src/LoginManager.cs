/*
 * Drives the account flows of the start menu: username and password login and sign-up, Facebook
 * and Google Play Games sign-in, guest play, and a forgot-password sequence of email, one-time
 * code and new password. Each public button handler checks the input fields and starts a coroutine
 * by name. The coroutines first send a probe request to test connectivity, then post WWWForm
 * requests to ServiceURL endpoints and parse the replies with SimpleJSON. Social sign-ins copy the
 * provider profile into the sign-up fields and ask the server whether the email is known, which
 * leads to either sign-up or Login. After a successful login, data saved offline in PlayerPrefs is
 * uploaded by coroutines counted in loadCount, then the account's property data is fetched, cached
 * and applied to UserData and GarageManager.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Facebook.Unity;

/// <summary>
/// Instance is assigned in Awake without checking for an existing one, so the last LoginManager to
/// wake is the one other scripts reach.
/// </summary>
public class LoginManager : MonoBehaviour {

	public static LoginManager Instance;

	[SerializeField]
	private GameObject googlePlusButton;
	[SerializeField]
	private GameObject gameCenterButton;

	[SerializeField]
	private GameObject coinsDisplay;
	[SerializeField]
	private Text coinsText;
	[SerializeField]
	private LeaderboardScript leaderboardScript;

	[Header("Enter Username Panel")]
	[SerializeField]
	private GameObject enterUsernamePanel;
	[SerializeField]
	private InputField usernameField_enterUsername;

	[Header("Reset Password Panel")]
	[SerializeField]
	private GameObject resetPasswordPanel;
	[SerializeField]
	private InputField newPasswordField;
	[SerializeField]
	private InputField confirmPasswordField;

	[Header("Enter OTP Panel")]
	[SerializeField]
	private GameObject otpPanel;
	[SerializeField]
	private InputField otpField;

	[Header("Forgot Password Panel")]
	[SerializeField]
	private GameObject forgotPasswordPanel;
	[SerializeField]
	private InputField emailField_forgotPassword;

	[Header("Login Panel")]
	[SerializeField]
	private GameObject loginPanel;
	[SerializeField]
	private InputField userNameField_Login;
	[SerializeField]
	private InputField passwordField_Login;

	[Header("Sign Up Panel")]
	[SerializeField]
	private GameObject signUpPanel;
	[SerializeField]
	private InputField firstNameField;
	[SerializeField]
	private InputField lastNameField;
	[SerializeField]
	private InputField userNameField_SignUp;
	[SerializeField]
	private InputField emailField;
	[SerializeField]
	private InputField passwordField_SignUp;

	[Header("Toast")]
	[SerializeField]
	private ToastAnimator toast;
	[SerializeField]
	private Text toastText;

	public Text DebugText;
	public bool openGarageOnLogin;
	public GameObject loader;

	/// <summary>
	/// Set once a Facebook flow passes its connectivity probe and cleared on each Facebook failure
	/// or by SignupButtonClicked. With googleLogin and gameCenterLogin it selects register_from in
	/// SignupCoroutine, lets SubmitUsername proceed and decides whether failures wipe the login
	/// fields.
	/// </summary>
	private bool facebookLogin;
	private bool googleLogin;
	private bool gameCenterLogin;
	/// <summary>
	/// Number of post-login upload coroutines still running; LoginCoroutine adds one for each
	/// coroutine it starts and waits until they have all counted it back down.
	/// </summary>
	private int loadCount;
	private bool submittingScores;
	private bool consumingShield;

	/// <summary>
	/// Code taken from the forgot-password reply; ConfirmOTP compares the typed code with it, and
	/// it is cleared when a new request starts, on a match and on cancel.
	/// </summary>
	private string otp = string.Empty;

	/// <summary>
	/// Registers the singleton and initialises the Facebook SDK if it is not yet ready; once init
	/// completes, deferred app-link data is fetched and handed to OnAppLinkFetch.
	/// </summary>
	private void Awake()
	{
		Instance = this;

		googlePlusButton.SetActive(true);
	    if(!FB.IsInitialized)
	    {
	        FB.Init(() =>
	        {       
	            FB.Mobile.FetchDeferredAppLinkData(OnAppLinkFetch);
	        },null,null);
	    }
    }

	/// <summary>
	/// Repeats the initialisation from Awake when the app returns to the foreground while the SDK
	/// is still uninitialised.
	/// </summary>
	private void OnApplicationPause(bool paused)
	{
	    // Check the pauseStatus to see if we are in the foreground
	    // or background
	    if (!paused && !FB.IsInitialized)
	    {
	        FB.Init(() =>
	        {       
	            FB.Mobile.FetchDeferredAppLinkData(OnAppLinkFetch);
	        },null,null);
	    }
	}

	/// <summary>
	/// A link whose URL contains "garage" opens the garage at once for a logged-in user; otherwise
	/// openGarageOnLogin defers it until Start or LoginCoroutine reads the flag.
	/// </summary>
	void OnAppLinkFetch(IAppLinkResult res)
	{
		if(!string.IsNullOrEmpty(res.Url) && res.Url.Contains("garage"))
	    {
            if(UserData.isLoggedIn)
            {
                GarageManager.Instance.OpenGarage();
            }
            else
            {
                openGarageOnLogin = true;
            }
	    }
	}

	private void Start()
	{
		// Skips the login screen when a session already exists, or for a guest once the first load
		// is over; a guest on the first load goes through StartingInternetCheck instead.
		if (UserData.isLoggedIn || (!LandingPanelScript.firstLoad && UserData.isGuest))
		{
			// Guests have no server data, so only a registered user gets coins, leaderboard and
			// purchase marks restored from UserData.
			if(!UserData.isGuest)
			{
				GarageManager.Instance.Coins = UserData.coins;
	            coinsText.text = GarageManager.Instance.Coins.ToString();
	            coinsDisplay.SetActive(true);
				leaderboardScript.LoadLeaderboard();
				GarageManager.Instance.MarkPurchasedItems();

				GarageManager.Instance.SetPriceTexts();

				if(openGarageOnLogin)
				{
					openGarageOnLogin = false;
					GarageManager.Instance.OpenGarage();
				}
			}
			
			loginPanel.SetActive(false);

			// Delayed half a second through Invoke; LoadAd catches any exception from the ad
			// controller and only logs it.
			Invoke("LoadAd",0.5f);
		}
		else
		{
			StartCoroutine("StartingInternetCheck");
		}
	}

	void LoadAd()
    {
        try
        {
            AdControllerScript.Instance.ShowInterstitial();
        }
        catch(System.Exception e)
        {
            Debug.Log(e.Message);
        }
    }

    /// <summary>
    /// Chooses at launch between an offline restore and an automatic online login, based on the
    /// saved LoggedIn flag (set to 1 after a successful login) and the result of the probe request.
    /// </summary>
    IEnumerator StartingInternetCheck()
    {
    	if(PlayerPrefs.GetInt("LoggedIn") == 1)
        {
            loader.SetActive(true);
        }

		WWW www = new WWW("https://www.google.com");
		yield return www;
		// Only the probe's error decides whether the device is treated as offline.
		if (www.error != null)
		{
            loader.SetActive(false);

            // Offline with a cached property string: rebuilds the last session from PlayerPrefs
            // without contacting the server and marks it offline. With no cache the login panel
            // stays up.
            if(PlayerPrefs.GetInt("LoggedIn") == 1 && PlayerPrefs.HasKey("property"))
	        {
	            SetPropertyData(PlayerPrefs.GetString("property"));
	            UserData.isLoggedIn = true;
	            UserData.username = PlayerPrefs.GetString("username");
	            UserData.isOnline = false;

	            userNameField_Login.text = PlayerPrefs.GetString("username");
				passwordField_Login.text = PlayerPrefs.GetString("password");

				loginPanel.SetActive(false);

				// The garage cannot be opened offline, so a pending app-link request only produces
				// a toast and the flag stays set.
				if(openGarageOnLogin)
				{
					ShowToast("Please check your internet connection");
				}
	        }
        }
        else
        {
			// Online with saved credentials: fills the login fields and reuses Login. On the first
			// load the call waits 0.8 s behind the loader, otherwise it runs at once.
			if (PlayerPrefs.GetInt("LoggedIn") == 1 && !UserData.isLoggedIn)
	        {
				userNameField_Login.text = PlayerPrefs.GetString("username");
				passwordField_Login.text = PlayerPrefs.GetString("password");

				if(LandingPanelScript.firstLoad)
				{
					loader.SetActive(true);
					Invoke("Login", 0.8f);
				}
				else
				{
					Login();
				}
	        }
	        else
	        {
	        	loader.SetActive(false);
	        }
        }
    }

	public void LoginWithFacebook()
	{
		StartCoroutine("FacebookCoroutine");
	}

	/// <summary>
	/// After the probe it takes the shortest path: an existing Facebook session goes straight to
	/// the Graph request, an initialised SDK without a session goes to the login dialog through
	/// OnInit, and an uninitialised SDK is initialised first with OnInit as its callback.
	/// </summary>
	IEnumerator FacebookCoroutine()
	{
		WWW www = new WWW("https://www.google.com");
		yield return www;
		if (www.error != null)
		{
			ShowToast("Please check your internet connection");
			loader.SetActive(false);
			yield break;
		}

		// Set before any callback runs, because CheckEmailExists, SubmitUsername and
		// SignupCoroutine read it to know which provider is in use.
		facebookLogin = true;

		loader.SetActive(true);

		if(FB.IsInitialized)
		{
			if(FB.IsLoggedIn)
			{
				SendFacebookApiRequest ();
			}
			else
			{
				OnInit();
			}
		}
		else
		{
			FB.Init(OnInit);
		}
	}

	void OnInit()
    {
        if(FB.IsInitialized)
        {
            FB.ActivateApp();

            // The email permission is requested because the email fills both the username and
            // email sign-up fields later.
            var perms = new List<string>(){"public_profile", "email"};
            FB.LogInWithReadPermissions(perms, OnLogin);
        }
        else
        {
			facebookLogin = false;
			loader.SetActive(false);
			ShowToast ("Facebook login failed");
		}
    }

	void OnLogin(ILoginResult loginResult)
	{
		// The result object is not inspected; FB.IsLoggedIn alone decides success, so a cancelled
		// dialog ends in the failure toast.
		if(FB.IsLoggedIn)
		{
			SendFacebookApiRequest ();
		}
		else
		{
			facebookLogin = false;
			loader.SetActive(false);
			ShowToast ("Facebook login failed");
		}
	}

	/// <summary>
	/// Fetches name and email from the Graph API and copies them into the sign-up form, which then
	/// serves as the data source for CheckEmailExists and SignupCoroutine.
	/// </summary>
	private void SendFacebookApiRequest ()
	{
		FB.API ("/me?fields=email,first_name,last_name", HttpMethod.GET, (IGraphResult graphResult)=>
        {
        	if(!string.IsNullOrEmpty(graphResult.Error))
        	{
				facebookLogin = false;
				loader.SetActive(false);
				ShowToast ("Facebook login failed");
        	}
        	else
        	{
				firstNameField.text = graphResult.ResultDictionary["first_name"] as string;
				lastNameField.text = graphResult.ResultDictionary["last_name"] as string;
				// The email doubles as a provisional username; SubmitUsername replaces it when the
				// user has to choose one.
				userNameField_SignUp.text = graphResult.ResultDictionary["email"] as string;
				emailField.text = graphResult.ResultDictionary["email"] as string;
				passwordField_SignUp.text = "123456";

				StartCoroutine ("CheckEmailExists");
        	}
        });
	}

	public void LoginWithGameCenter()
	{
	}

	public void LoginWithGoogle()
	{
		StartCoroutine("GoogleCoroutine");
	}

	IEnumerator GoogleCoroutine()
	{
		WWW www = new WWW("https://www.google.com");
		yield return www;
		if (www.error != null)
		{
			ShowToast("Please check your internet connection");
			loader.SetActive(false);
			yield break;
		}

		googleLogin = true;

		loader.SetActive(true);

		GooglePlayGames.BasicApi.PlayGamesClientConfiguration config =
			new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder()
			.RequireGooglePlus()
			.Build();
		// Play Games is initialised and activated on every call, so the Social.localUser
		// authentication below goes through it.
		GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);

		GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
		GooglePlayGames.PlayGamesPlatform.Activate();

		GoogleAuthenticationCall();
	}

	private void GoogleAuthenticationCall()
	{
		Social.localUser.Authenticate((bool success) =>
        {
            if(success)
            {
                GoogleApiCall();
            }
            else
            {
            	googleLogin = false;
            	loader.SetActive(false);
				ShowToast ("Google Plus login failed");
            }
        });
	}

	private void GoogleApiCall()
	{
		// The display name fills both name fields, so both pass the non-empty checks in Signup.
		GooglePlayGames.PlayGamesPlatform.Instance.GetUserEmail((status, email) =>
        {
        	// Status and player name are appended to DebugText for on-screen tracing.
        	DebugText.text += "\nGetUserEmailResult : " + status.ToString();
			DebugText.text += "\nCurrentPlayer : " + GooglePlayGames.PlayGamesPlatform.Instance.GetUserDisplayName();

            if(status == GooglePlayGames.BasicApi.CommonStatusCodes.Success)
            {
                firstNameField.text = GooglePlayGames.PlayGamesPlatform.Instance.GetUserDisplayName();
                lastNameField.text = GooglePlayGames.PlayGamesPlatform.Instance.GetUserDisplayName();
				userNameField_SignUp.text = email;
				emailField.text = email;
				passwordField_SignUp.text = "123456";

				StartCoroutine ("CheckEmailExists");
            }
            else
            {
            	googleLogin = false;
            	loader.SetActive(false);
            	// On failure the Play Games session is signed out so the next attempt
            	// authenticates from the start.
            	GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
				ShowToast ("Google Plus login failed");
            }


        });
	}

	/// <summary>
	/// Asks the server whether the provider email is free. A free email leads to account creation,
	/// directly for Game Center or through the username panel otherwise; a taken email registered
	/// through a provider leads to Login; an email registered the normal way is refused.
	/// </summary>
	IEnumerator CheckEmailExists()
	{
		WWWForm form = new WWWForm();
		form.AddField("email_id", emailField.text);

		WWW checkEmailRequest = new WWW(ServiceURL.CheckEmail, form);

		loader.SetActive(true);

		yield return checkEmailRequest;

		loader.SetActive(false);
		
		if(checkEmailRequest.error != null)
		{
			Debug.Log("Check Email Request ERROR : " + checkEmailRequest.error);
		}
		if(string.IsNullOrEmpty(checkEmailRequest.text))
		{
			Debug.Log("Check Email Request NULL OR EMPTY");
		}

		// Either failure clears the login fields so no credentials from the provider flow stay in
		// the login form.
		if(checkEmailRequest.error != null || string.IsNullOrEmpty(checkEmailRequest.text))
		{
			ShowToast("Connection error. Please try again.");
			userNameField_Login.text = string.Empty;
			passwordField_Login.text = string.Empty;
			yield break;
		}

		JSONNode checkEmailResponse = JSON.Parse(checkEmailRequest.text);
		string message = checkEmailResponse["message"].Value;

		// Exact match on the server message; any other text, an error message included, is treated
		// as an existing account.
		if(message == "You can signup")
		{
			if(gameCenterLogin)
			{
				StartCoroutine("SignupCoroutine");
			}
			else
			{
				enterUsernamePanel.SetActive(true);
			}
		}
		else
		{
			//Check for registered with
			string registeredWith = checkEmailResponse["register_from"].Value;

			// For accounts created through a provider, login uses the username from the reply and
			// the same fixed password the provider sign-up paths set.
			if(registeredWith != "normal")
			{
				userNameField_Login.text = checkEmailResponse["username"].Value;
				passwordField_Login.text = "123456";

				//Login
				Login();
			}
			else
			{
				ShowToast("Email already registered");
			}
		}
	}

	/// <summary>
	/// Only the Facebook and Google flows continue from here; with neither flag set, a click does
	/// nothing beyond the empty check.
	/// </summary>
	public void SubmitUsername()
	{
		if(usernameField_enterUsername.text == string.Empty)
		{
			ShowToast("Please enter username");
		}
		else
		{
			if(facebookLogin || googleLogin)
			{
				userNameField_SignUp.text = usernameField_enterUsername.text;
				Signup();
			}
		}
	}

	/// <summary>
	/// Returns to the login panel and clears the profile copied from the provider; the provider
	/// flag stays set until SignupButtonClicked or a later failure clears it.
	/// </summary>
	public void CancelSubmitUsername()
	{
		ClearSignupFields();
		enterUsernamePanel.SetActive(false);
		loginPanel.SetActive(true);
	}

	public void ClearSignupFields()
	{
		firstNameField.text = string.Empty;
		lastNameField.text = string.Empty;
		userNameField_SignUp.text = string.Empty;
		emailField.text = string.Empty;
		passwordField_SignUp.text = string.Empty;
	}

	/// <summary>
	/// Gives a guest the default loadout with shields unlocked but zero shields, and leaves
	/// isLoggedIn false so Start treats later loads as a guest session.
	/// </summary>
	public void LoginAsGuest()
	{
		UserData.currentCharacter = "default";
		UserData.currentBike = "Bike1";
		UserData.currentColor = "red";
		UserData.currentDecal = "10";
		UserData.shieldCount = 0;
		UserData.shieldUnlocked = true;
		UserData.isGuest = true;
		UserData.isLoggedIn = false;

		loginPanel.SetActive(false);
	}

	/// <summary>
	/// Shared entry point for manual, automatic and provider logins; it only checks that both login
	/// fields are non-empty before starting LoginCoroutine.
	/// </summary>
	public void Login()
	{
		if(userNameField_Login.text == string.Empty)
		{
			ShowToast("Please enter username");
		}
		else if(passwordField_Login.text == string.Empty)
		{
			ShowToast("Please enter password");
		}
		else
		{
			StartCoroutine("LoginCoroutine");
		}
	}

	/// <summary>
	/// Runs the whole login: probe, credential post, filling UserData, uploading offline data,
	/// saving credentials, then fetching and applying property data. The loader stays visible until
	/// the end or an early exit.
	/// </summary>
	IEnumerator LoginCoroutine()
	{
	    WWW www = new WWW("https://www.google.com");
	    loader.SetActive(true);
		yield return www;
	    if (www.error != null || string.IsNullOrEmpty(www.text))
	    {
			// For provider logins the fields hold values set by that flow, so they are wiped
			// rather than left in the visible form.
			if(facebookLogin || gameCenterLogin || googleLogin)
			{
				userNameField_Login.text = string.Empty;
				passwordField_Login.text = string.Empty;
			}
			
			ShowToast("Please check your internet connection");
	    	loader.SetActive(false);
	        yield break;
	    }

		Debug.Log("Sending login request");
		Debug.Log("username " + userNameField_Login.text);
		WWWForm loginForm = new WWWForm();
		loginForm.AddField("username", userNameField_Login.text);
		loginForm.AddField("password", passwordField_Login.text);

		WWW loginRequest = new WWW(ServiceURL.Login, loginForm);

		yield return loginRequest;

		if(loginRequest.error != null || string.IsNullOrEmpty(loginRequest.text))
		{
			ShowToast("Connection error. Please try again.");
			loader.SetActive(false);
			yield break;
		}

		JSONNode loginResponse = JSON.Parse(loginRequest.text);
		// A missing or non-boolean result reads as false, and the server's message, which may be
		// empty, is shown.
		bool result = loginResponse["result"].AsBool;
		if (!result)
		{
			string msg = loginResponse["message"].Value;
			ShowToast(msg);
			loader.SetActive(false);
		}
		else
		{
			loginPanel.SetActive(false);

			JSONNode data = loginResponse["data"];
			UserData.username = userNameField_Login.text;
			UserData.firstName = data["first_name"].Value;
			UserData.lastName = data["last_name"].Value;
			UserData.email = data["email"].Value;
			UserData.headerToken = data["header_token"].Value;
			UserData.pictureURL = data["avatar_image"].Value;
			UserData.loginid = data["user_loginid"].AsInt;

			// Each offline item found in PlayerPrefs starts its own upload coroutine and raises
			// loadCount. For example, with SavedCoins and ShieldsUsed present loadCount rises by
			// 2, and the loop below waits until both requests have returned.
			if(PlayerPrefs.HasKey("SavedCoins"))
			{
				loadCount ++;
				StartCoroutine("SubmitPreviousScores");
			}

			if(PlayerPrefs.HasKey("ShieldsUsed"))
			{
				loadCount ++;
				StartCoroutine("ConsumeOfflineShields");
			}

			if(PlayerPrefs.HasKey("shieldUnlocked"))
			{
				loadCount++;
				StartCoroutine("CollectShield");
			}

			if(PlayerPrefs.HasKey("magnetUnlocked"))
			{
				loadCount ++;
				StartCoroutine("MagnetUnlockRequest");	
			}

			// Polls once per frame; each upload coroutine lowers loadCount once its request
			// returns, whether or not the request succeeded, so the wait ends on failures too.
			while(loadCount > 0)
			{
				yield return null;
			}

			// Coins shown here come from the local Coins pref; SetPropertyData below overwrites
			// them with the server's current_coins when the property request succeeds.
			coinsText.text = PlayerPrefs.GetInt("Coins").ToString();
			GarageManager.Instance.coinsText.text = coinsText.text;
			coinsDisplay.SetActive(true);
			UserData.isLoggedIn = true;
			UserData.isGuest = false;
			UserData.isOnline = true;
			// Saved so StartingInternetCheck can log in automatically or restore offline on the
			// next launch.
			PlayerPrefs.SetInt("LoggedIn", 1);
			PlayerPrefs.SetString("username", UserData.username);
			PlayerPrefs.SetString("password", passwordField_Login.text);

			leaderboardScript.LoadLeaderboard();

			WWWForm propertyForm = new WWWForm();
			propertyForm.AddField("user_id", UserData.loginid);

			// The token is added to the form's own header dictionary, so the form's content-type
			// header is sent with it.
			Dictionary<string, string> header = propertyForm.headers;
			header["token"] = UserData.headerToken;
			byte[] propertyData = propertyForm.data;

			WWW propertyRequest = new WWW(ServiceURL.GetProperty, propertyData, header);

			yield return propertyRequest;

			// A failed property request does not stop the login; it completes without refreshed
			// purchases, and any earlier cached property string stays in PlayerPrefs.
			JSONNode propertyResponse = propertyRequest.error == null ? JSON.Parse(propertyRequest.text) : null;

			bool propertyResult = propertyResponse != null && propertyResponse["result"].AsBool;

			if(propertyResult)
			{
				// Caching the raw data node lets StartingInternetCheck rebuild the same state
				// offline through SetPropertyData.
				PlayerPrefs.SetString("property", propertyResponse["data"].ToString());
				SetPropertyData(propertyResponse["data"].ToString());
			}

			if(openGarageOnLogin)
			{
				GarageManager.Instance.OpenGarage();
				openGarageOnLogin = false;
			}

			loader.SetActive(false);
			loginPanel.SetActive(false);

			ShowToast("Login successful");
		}
	}

	/// <summary>
	/// Rebuilds purchase and loadout state from a property JSON object, whether a fresh server
	/// reply or the cached copy: coins, shields, magnet, each bike with its colours, decals and
	/// best turbo and axle levels, and characters. It marks items in GarageManager, sets current
	/// selections in UserData and refreshes price texts at the end.
	/// </summary>
	void SetPropertyData(string propertyText)
	{
		UserData.bikeData = new List<Dictionary<string,object>>();

		JSONNode propertyJSON = JSON.Parse(propertyText);
		JSONArray bikes = propertyJSON ["bike"].AsArray;

		GarageManager.Instance.Coins = propertyJSON ["current_coins"].AsInt;

	 	coinsDisplay.SetActive(true);
		coinsText.text = GarageManager.Instance.Coins.ToString();
		
	    // Shields used offline but not yet reported are subtracted from the server count, and the
	    // result is clamped at zero. For example, 3 server shields with ShieldsUsed at 5 gives -2,
	    // stored as 0.
	    if(propertyJSON["current_shields"] != null)
	    {
		    UserData.shieldCount = propertyJSON["current_shields"].AsInt;
		    if(PlayerPrefs.HasKey("ShieldsUsed"))
		    {
		    	UserData.shieldCount -= PlayerPrefs.GetInt("ShieldsUsed");
		    }

		    if(UserData.shieldCount < 0)
		    {
		    	UserData.shieldCount = 0;
		    }
	    }

	    if(propertyJSON["shield"] != null)
	    {
		    JSONArray shields = propertyJSON ["shield"].AsArray;
		    foreach (JSONNode shield in shields.Childs)
		    {
		    	// A shield entry of type D or U unlocks shields; this method only ever sets the
		    	// flag to true and never clears it.
		    	if(shield["shield_type"].Value == "D" || shield["shield_type"].Value == "U")
		    	{
		    		UserData.shieldUnlocked = true;
		    		break;
		    	}
		    }
	    }
	    // A pending offline unlock in PlayerPrefs also counts, for the case where CollectShield
	    // has not yet succeeded.
	    if(!UserData.shieldUnlocked && PlayerPrefs.HasKey("shieldUnlocked"))
	    {
	    	UserData.shieldUnlocked = true;
	    }

	    if(propertyJSON["magnet"] != null)
	    {
		    JSONArray magnets = propertyJSON ["magnet"].AsArray;
		    foreach (JSONNode magnet in magnets.Childs)
		    {
		    	// Type D unlocks the magnet and type U also marks it upgraded; once upgraded is
		    	// set, a later D entry does not clear it.
		    	if(magnet["magnet_type"].Value == "D")
		    	{
		    		UserData.magnetUnlocked = true;
		    	}
		    	else if(magnet["magnet_type"].Value == "U")
		    	{
		    		UserData.magnetUnlocked = true;
		    		UserData.magnetUpgraded = true;
		    	}
		    }
	    }
	    if(!UserData.magnetUnlocked && PlayerPrefs.HasKey("magnetUnlocked"))
	    {
	    	UserData.magnetUnlocked = true;
	    }

		foreach (JSONNode bike in bikes.Childs)
		{
			Dictionary<string,object> bikeDict = new Dictionary<string, object>();
			List<string> purchasedColors = new List<string>();
			List<string> purchasedDecals = new List<string>();
			
			string bikeType = bike["name"].Value;
			bikeDict.Add("bikeType", bikeType);

			GarageManager.Instance.SetBikePurchased(bikeType);

			// When several bikes have curr_active set to 1, the last in the array wins; the same
			// holds for colours, decals and characters below.
			if(bike["curr_active"].AsInt == 1)
			{
				UserData.currentBike = bikeType;
			}

            JSONArray bikeProperties = bike ["bike_property"].AsArray;

            foreach (JSONNode property in bikeProperties.Childs)
			{
				string propertyName = property ["property_name"].Value;

				if(propertyName == "color")
				{
					GarageManager.Instance.SetColorPurchased(bikeType, property ["property_value"].Value);

					purchasedColors.Add(property["property_value"].Value);

					if(property["curr_active"].AsInt == 1)
					{
						UserData.currentColor = property["property_value"].Value;
					}
				}
                else if(propertyName == "decal")
				{
					GarageManager.Instance.SetDecalPurchased(bikeType, property["property_value"].Value);

					purchasedDecals.Add(property["property_value"].Value);

					if(property["curr_active"].AsInt == 1)
					{
						UserData.currentDecal = property["property_value"].Value;
					}
				}
                else if(propertyName == "turbo")
				{
					// Several turbo entries on one bike reduce to the highest value; for example,
					// entries 1, 3 and 2 leave turbo at 3.
					if(bikeDict.ContainsKey("turbo"))
					{
						if(System.Convert.ToInt32(bikeDict["turbo"]) < property["property_value"].AsInt)
						{
							bikeDict["turbo"] = property["property_value"].AsInt;
						}
					}
					else
					{
						bikeDict.Add(propertyName, property["property_value"].AsInt);
					}
				}
				else
				{
					// Any property name other than color, decal or turbo is stored as axle, again
					// keeping the highest value.
					if(bikeDict.ContainsKey("axle"))
					{
						if(System.Convert.ToInt32(bikeDict["axle"]) < property["property_value"].AsInt)
						{
							bikeDict["axle"] = property["property_value"].AsInt;
						}
					}
					else
					{
						bikeDict.Add("axle", property["property_value"].AsInt);
					}
				}
			}

			// Bikes without upgrades get 0 for both keys, so readers of bikeData can use axle and
			// turbo without a key check.
			if(!bikeDict.ContainsKey("axle"))
			{
				bikeDict.Add("axle", 0);
			}

			if(!bikeDict.ContainsKey("turbo"))
			{
				bikeDict.Add("turbo", 0);
			}

			bikeDict.Add("colors", purchasedColors);
			bikeDict.Add("decals", purchasedDecals);
			UserData.bikeData.Add(bikeDict);
		}

		JSONArray characters = propertyJSON ["avatar"].AsArray;

		// The character list is rebuilt from scratch on each call, like bikeData.
		UserData.characterData = new List<string>();

		foreach (JSONNode character in characters.Childs)
		{
			GarageManager.Instance.SetCharacterPurchased(character["name"].Value);

			UserData.characterData.Add(character["name"].Value);

			if(character["curr_active"].AsInt == 1)
			{
				UserData.currentCharacter = character["name"].Value;
			}
		}

		// Runs after all purchase marks are set, so the garage price labels reflect this data.
		GarageManager.Instance.SetPriceTexts();
	}

	/// <summary>
	/// Reports shields spent while offline. The local count is deleted when the request has no
	/// transport error; after a failed upload it is sent again at the next login.
	/// </summary>
	IEnumerator ConsumeOfflineShields()
	{
		WWWForm addForm = new WWWForm();
		addForm.AddField("user_id", UserData.loginid);
		addForm.AddField("no_shield", PlayerPrefs.GetInt("ShieldsUsed"));

		Dictionary<string, string> header = addForm.headers;
		header["token"] = UserData.headerToken;
		byte[] data = addForm.data;

		WWW shieldRequest = new WWW(ServiceURL.ConsumeShields, data, header);

		yield return shieldRequest;

		if(shieldRequest.error == null)
		{
			PlayerPrefs.DeleteKey("ShieldsUsed");
		}

		loadCount--;
	}

	/// <summary>
	/// Reports a magnet unlock earned offline at zero coin cost; the pending key is deleted only on
	/// a true result, so SetPropertyData still sees the unlock until then.
	/// </summary>
	IEnumerator MagnetUnlockRequest()
	{
		WWWForm addForm = new WWWForm();
		addForm.AddField("user_id", UserData.loginid);
		addForm.AddField("coins", 0);

		Dictionary<string, string> header = addForm.headers;
		header["token"] = UserData.headerToken;
		byte[] data = addForm.data;

		WWW unlockRequest = new WWW(ServiceURL.CollectMagnet, data, header);

		yield return unlockRequest;

		if(unlockRequest.error == null && !string.IsNullOrEmpty(unlockRequest.text))
		{
			JSONNode unlockResponse = JSON.Parse(unlockRequest.text);
			
			bool result = unlockResponse["result"].AsBool;
			
			if(result)
			{
				PlayerPrefs.DeleteKey("magnetUnlocked");
			}
		}

		loadCount--;
	}

	/// <summary>
	/// Reports one shield unlock earned offline at zero coin cost; the pending key is removed only
	/// on a true result, otherwise the upload is retried at the next login.
	/// </summary>
	IEnumerator CollectShield()
	{
		WWWForm addForm = new WWWForm();
		addForm.AddField("user_id", UserData.loginid);
		addForm.AddField("no_shield", 1);
		addForm.AddField("coins", 0);

		Dictionary<string, string> header = addForm.headers;
		header["token"] = UserData.headerToken;
		byte[] data = addForm.data;

		WWW shieldRequest = new WWW(ServiceURL.AddShields, data, header);

		yield return shieldRequest;

		if(shieldRequest.error == null && !string.IsNullOrEmpty(shieldRequest.text))
		{
			JSONNode shieldResponse = JSON.Parse(shieldRequest.text);
			
			bool result = shieldResponse["result"].AsBool;
			
			if(result)
			{
				PlayerPrefs.DeleteKey("shieldUnlocked");
			}
		}

		loadCount--;
	}

	/// <summary>
	/// Opening manual sign-up resets all provider flags, so SignupCoroutine registers the account
	/// as normal.
	/// </summary>
	public void SignupButtonClicked()
	{
		facebookLogin = false;
		googleLogin = false;
		gameCenterLogin = false;

		ClearSignupFields();
	}

	/// <summary>
	/// Validation stops at the first failing field, so only one toast shows. The length check
	/// accepts 6 or more characters, which matches the message.
	/// </summary>
	public void Signup()
	{
		if(firstNameField.text == string.Empty)
		{
			ShowToast("Please enter first name");
		}
		else if(lastNameField.text == string.Empty)
		{
			ShowToast("Please enter last name");
		}
		else if(userNameField_SignUp.text == string.Empty)
		{
			ShowToast("Please enter username");
		}
		else if(emailField.text == string.Empty)
		{
			ShowToast("Please enter email");
		}
		else if(!CustomUtility.IsValidEmail(emailField.text))
		{
			ShowToast("Please enter valid email");
		}
		else if(passwordField_SignUp.text == string.Empty)
		{
			ShowToast("Please enter password");
		}
		else if(passwordField_SignUp.text.Length < 6)
		{
			ShowToast("Password length should be greater than 5");
		}
		else
		{
			StartCoroutine("SignupCoroutine");
		}
	}

    /// <summary>
    /// Posts the sign-up form with register_from chosen by the provider flags, Facebook first, then
    /// Google, then Game Center. A successful sign-up does not log in; it copies the credentials
    /// into the login form and shows the login panel.
    /// </summary>
    private IEnumerator SignupCoroutine()
	{
		loader.SetActive(true);

		WWW www = new WWW("https://www.google.com");
		yield return www;
		if (www.error != null)
		{
			ShowToast("Please check your internet connection");
			loader.SetActive(false);
			yield break;
		}

		WWWForm signupForm = new WWWForm();
		signupForm.AddField("first_name", firstNameField.text);
		signupForm.AddField("last_name", lastNameField.text);
		signupForm.AddField("username", userNameField_SignUp.text);
		signupForm.AddField("email_id", emailField.text);
		signupForm.AddField("password", passwordField_SignUp.text);

		if(facebookLogin)
			signupForm.AddField("register_from", "facebook");
		else if(googleLogin)
			signupForm.AddField("register_from", "google");
		else if(gameCenterLogin)
			signupForm.AddField("register_from", "gamecenter");
		else
			signupForm.AddField("register_from", "normal");

		WWW signupRequest = new WWW(ServiceURL.SignUp, signupForm);

		yield return signupRequest;
		loader.SetActive(false);

		Debug.Log(signupRequest.text);

		if(signupRequest.error != null || string.IsNullOrEmpty(signupRequest.text))
		{
			ShowToast("Connection error. Please try again.");
			yield break;
		}

		JSONNode signupResponse = JSON.Parse(signupRequest.text);
		bool result = signupResponse["result"].AsBool;
		if(result)
		{
			UserData.loginid = signupResponse["user_loginid"].AsInt;
			UserData.firstName = signupResponse["first_name"].Value;
			UserData.lastName = signupResponse["last_name"].Value;
			UserData.email = signupResponse["email"].Value;
			UserData.username = userNameField_SignUp.text;

			userNameField_Login.text = userNameField_SignUp.text;
			passwordField_Login.text = passwordField_SignUp.text;

			enterUsernamePanel.SetActive(false);
			signUpPanel.SetActive(false);
			ClearSignupFields();

			ShowToast("SignupComplete");
			loginPanel.SetActive(true);
		}
		else
		{
			string msg = signupResponse["message"].Value;

			// For a provider sign-up whose email already exists, the flow goes on to Login with
			// the sign-up credentials instead of showing the error.
			if(msg == "Email already exists")
			{
				if(facebookLogin || googleLogin || gameCenterLogin)
				{
					userNameField_Login.text = userNameField_SignUp.text;
					passwordField_Login.text = passwordField_SignUp.text;
					enterUsernamePanel.SetActive(false);
					signUpPanel.SetActive(false);
					ClearSignupFields();
					Login();
					yield break;
				}
			}

			ShowToast(msg);

		}
	}

	public void CancelSignup()
	{
		ClearSignupFields();
		signUpPanel.SetActive(false);
	}

	/// <summary>
	/// Clears the login fields on the way into password recovery and shows a banner ad, which each
	/// cancel path and a successful reset hide again.
	/// </summary>
	public void OpenForgotPassword()
	{
		AdControllerScript.Instance.ShowBanner();
		userNameField_Login.text = string.Empty;
		passwordField_Login.text = string.Empty;
		emailField_forgotPassword.text = string.Empty;
		forgotPasswordPanel.SetActive(true);
	}

	public void RequestOtp()
	{
		if(emailField_forgotPassword.text == string.Empty)
		{
			ShowToast("Please enter email");
		}
		else if(!CustomUtility.IsValidEmail(emailField_forgotPassword.text))
		{
			ShowToast("Please enter valid email");
		}
		else
		{
			StartCoroutine("RequestOtpCoroutine");
		}
	}

	/// <summary>
	/// Clears any earlier code first, so a failed or refused request leaves no old code that
	/// ConfirmOTP would accept.
	/// </summary>
	private IEnumerator RequestOtpCoroutine()
	{
		otp = string.Empty;

		WWWForm addForm = new WWWForm();
		addForm.AddField("email_id", emailField_forgotPassword.text);

		WWW forgotPasswordRequest = new WWW(ServiceURL.ForgotPassword, addForm);

		loader.SetActive(true);

		yield return forgotPasswordRequest;

		loader.SetActive(false);

		if(forgotPasswordRequest.error != null)
		{
			ShowToast("Please check your internet connection");
			yield break;
		}

		// A reply that arrives after the login panel has been deactivated is ignored, and the
		// panels stay as they are.
		if(!loginPanel.activeSelf)
		{
			yield break;
		}

		JSONNode forgotPasswordResponse = JSON.Parse(forgotPasswordRequest.text);
		// This endpoint reports success as status 1, unlike the boolean result used by the other
		// endpoints.
		int status = forgotPasswordResponse["status"].AsInt;
		if(status == 1)
		{
			otp = forgotPasswordResponse["otp_key"].Value;
			otpField.text = string.Empty;

			//Proceed
			forgotPasswordPanel.SetActive(false);
			otpPanel.SetActive(true);
		}
		else
		{
			ShowToast(forgotPasswordResponse["message"].Value);
		}
	}

	/// <summary>
	/// Compares the typed code with the stored one as exact strings; on a match both are cleared,
	/// so a code can be used only once.
	/// </summary>
	public void ConfirmOTP()
	{
		if(otpField.text == string.Empty)
		{
			ShowToast("Please enter the OTP");
		}
		else if(otpField.text != otp)
		{
			ShowToast("Incorrect OTP");
		}
		else
		{
			resetPasswordPanel.SetActive(true);
			otpPanel.SetActive(false);
			otpField.text = string.Empty;
			otp = string.Empty;
		}
	}

	/// <summary>
	/// Checks run in order: empty, mismatch, then length, so a short but matching pair gets the
	/// length message.
	/// </summary>
	public void ResetPassword()
	{
		if(newPasswordField.text == string.Empty)
		{
			ShowToast("Please enter new password");
		}
		else if(newPasswordField.text != confirmPasswordField.text)
		{
			ShowToast("Password do not match");
		}
		else if(newPasswordField.text.Length < 6)
		{
			ShowToast("Password length should be greater than 5");
		}
		else
		{
			StartCoroutine("ResetPasswordCoroutine");
		}
	}

	/// <summary>
	/// Sends the email still held in the forgot-password field with the new password; only the
	/// cancel paths and a successful reset clear that field, so it still holds the address the code
	/// was requested for.
	/// </summary>
	private IEnumerator ResetPasswordCoroutine()
	{
		WWWForm addForm = new WWWForm();
		addForm.AddField("email_id", emailField_forgotPassword.text);
		addForm.AddField("password", newPasswordField.text);

		WWW resetPasswordRequest = new WWW(ServiceURL.ResetPassword, addForm);

		loader.SetActive(true);

		yield return resetPasswordRequest;

		loader.SetActive(false);

		if(resetPasswordRequest.error != null)
		{
			ShowToast("Please check your internet connection");
			yield break;
		}

		// As in RequestOtpCoroutine, the reply is ignored if the login panel has been deactivated
		// meanwhile.
		if(!loginPanel.activeSelf)
		{
			yield break;
		}

		JSONNode resetPasswordResponse = JSON.Parse(resetPasswordRequest.text);
		bool result = resetPasswordResponse["result"].AsBool;
		if(result)
		{
			//Proceed
			resetPasswordPanel.SetActive(false);
			loginPanel.SetActive(true);
			emailField_forgotPassword.text = string.Empty;
			newPasswordField.text = string.Empty;
			confirmPasswordField.text = string.Empty;
			ShowToast("Password successfully reset");
			AdControllerScript.Instance.HideBanner();
		}
		else
		{
			ShowToast(resetPasswordResponse["message"].Value);
		}
	}

	/// <summary>
	/// Each cancel path hides the banner shown by OpenForgotPassword, clears the email and the
	/// fields of its own step, and returns to the login panel.
	/// </summary>
	public void CancelRequestOTP()
	{
		AdControllerScript.Instance.HideBanner();
		emailField_forgotPassword.text = string.Empty;
		forgotPasswordPanel.SetActive(false);
		loginPanel.SetActive(true);
	}

	public void CancelConfirmOTP()
	{
		AdControllerScript.Instance.HideBanner();
		otp = string.Empty;
		otpField.text = string.Empty;
		emailField_forgotPassword.text = string.Empty;
		otpPanel.SetActive(false);
		loginPanel.SetActive(true);
	}

	public void CancelResetPassword()
	{
		AdControllerScript.Instance.HideBanner();
		emailField_forgotPassword.text = string.Empty;
		newPasswordField.text = string.Empty;
		confirmPasswordField.text = string.Empty;
		resetPasswordPanel.SetActive(false);
		loginPanel.SetActive(true);
	}

	/// <summary>
	/// Uploads the best score, longest drift and coins saved while offline. loadCount is lowered
	/// before the error check, so LoginCoroutine stops waiting even if the upload fails; SavedCoins
	/// is removed only on a true result, so the upload repeats at the next login.
	/// </summary>
	IEnumerator SubmitPreviousScores()
	{
		WWWForm form = new WWWForm();
		form.AddField("login_id", UserData.loginid);
		form.AddField("current_score", (int)PlayerPrefs.GetFloat("BestScore"));
		// The invariant culture keeps the decimal separator a dot whatever the device locale.
		form.AddField("drift_distance", PlayerPrefs.GetFloat("LongestDrift").ToString(System.Globalization.CultureInfo.InvariantCulture));
		form.AddField("coins", PlayerPrefs.GetInt("SavedCoins"));

		Dictionary<string, string> header = form.headers;
		byte[] data = form.data;
		header["token"] = UserData.headerToken;

		WWW scoreRequest = new WWW(ServiceURL.UpdateScore, data, header);

		yield return scoreRequest;

		loadCount--;
		if(scoreRequest.error != null)
		{
			yield break;
		}

		JSONNode scoreResponse = JSON.Parse(scoreRequest.text);

		bool result = scoreResponse["result"].AsBool;

		if(result)
		{
			PlayerPrefs.DeleteKey("SavedCoins");
		}
	}

	/// <summary>
	/// There is one toast label, so a new message replaces the current text at once.
	/// </summary>
	public void ShowToast(string msg)
	{
		toastText.text = msg;
		toast.ShowToastAnimation();
	}
}
