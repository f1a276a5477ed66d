/*
 * Drives the in-game HUD and the run's lifecycle: starting, pausing, crashing or running out of
 * fuel, paying to continue, restarting and sharing. Its public methods are button and gameplay
 * callbacks that toggle panels, set Time.timeScale and call into the BikeController,
 * LevelGenerator, ScoreManager and RecordingHelper singletons. A crash reaches CrashCoroutine
 * through ShowCrashedPanel, which freezes time, prices a continue from distance and continuesUsed,
 * and after two real seconds shows the continue panel. ContinueGame or CancelContinue then leaves
 * that state. Server calls post a form with the user id and a token header, and the SimpleJSON
 * reply's result field decides success.
 */
using GoogleMobileAds.Api;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#pragma warning disable 0219
/// <summary>
/// Awake stores each new copy in the static instance, so other scripts reach the HUD through the
/// most recently awakened one.
/// </summary>
public class GameUIManager : MonoBehaviour
{
    public static GameUIManager instance;

    public Controller controller;

    public Button continueAdsButton, continueCoinsButton;
    public Text requiredCoinsText;

    public GameObject loginRequiredButton;

    //Panels
    public GameObject landingPanel, crashPanel, gameOverPanel, continuePanel, pausePanel, gamePanel;

    public GameObject steeringButton;

    public GameObject loader;

    public GameObject crashedImage, outOfFuelImage;

    public GameObject magnetIndicator, shieldIndicator;
    public Text magnetTimerText, shieldCountText;

    public GameObject screenshotFrame;
    public Image screenshotTarget;

    public Text loadingtext;
    public Text usernameText;

    //Toast messages
    public Text toastText;
    public ToastAnimator toast;

    /// <summary>
    /// Set by InitiateBurnout; once true, StartGameCoroutine no longer enables the controls itself.
    /// </summary>
    private bool burnoutInitiated = false;
    /// <summary>
    /// Continues bought this run, reset by StartGame; each one adds 50 coins to the next continue
    /// price.
    /// </summary>
    private int continuesUsed = 0;

    /// <summary>
    /// Continue price set in CrashCoroutine and read by the coin path; it is a float, so the
    /// shortfall message formats it with F0.
    /// </summary>
    private float requiredCoins;

    /// <summary>
    /// True from CrashCoroutine until ContinueGame; it blocks Escape-pausing and makes a repeated
    /// crash call exit early.
    /// </summary>
    public bool GameOver { get; private set; }

    void Awake()
    {
        instance = this;

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Time.timeScale survives scene loads, so a restart from a paused or crashed state would
        // otherwise stay frozen.
        Time.timeScale = 1;
        GameOver = false;

        // The steering button is hidden only when a stored preference exists and is not Steering;
        // a missing key leaves it as set in the scene.
        if (PlayerPrefs.HasKey("Controls") && PlayerPrefs.GetString("Controls") != "Steering")
        {
            steeringButton.SetActive(false);
        }

        // Guests see the login prompt instead of the coin continue button, because coin continues
        // are posted against a user id.
        if (!UserData.isLoggedIn)
        {
            loginRequiredButton.SetActive(true);

            continueCoinsButton.gameObject.SetActive(false);
        }
        else
        {
            usernameText.text = UserData.username;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Escape pauses only during live play, meaning the game panel is shown and no game over is
        // pending.
        if (Input.GetKeyDown(KeyCode.Escape) && gamePanel.activeSelf && !GameOver)
        {
            Pause();
        }
    }


    /// <summary>
    /// The flag is set before the bike starts the burnout, so a StartGameCoroutine still waiting
    /// out its frame skips EnableControls.
    /// </summary>
    public void InitiateBurnout() 
    {
        burnoutInitiated = true;

        BikeController.instance.PerformBurnout();
    }
    /// <summary>
    /// A count of 0 hides the shield indicator; any other count updates the label and shows the
    /// indicator if it is hidden.
    /// </summary>
    public void SetShieldCount(int count) 
    {
        if (count == 0) 
        {
            shieldIndicator.SetActive(false);
        } 
        else 
        {
            shieldCountText.text = count.ToString();

            if (!shieldIndicator.activeSelf) 
            {
                shieldIndicator.SetActive(true);
            }
        }
    }

    public void StartGame()
    {
        continuesUsed = 0;

        StartCoroutine("StartGameCoroutine");
    }

    /// <summary>
    /// Waits one frame so that an InitiateBurnout call in the same frame is seen before the
    /// controls are enabled.
    /// </summary>
    IEnumerator StartGameCoroutine() 
    {
        yield return null;

        if (!burnoutInitiated) 
        {
            EnableControls();
        }
    }

    public void EnableControls() 
    {
        landingPanel.SetActive(false);
        gamePanel.SetActive(true);

        controller.enabled = true;

        LevelGenerator.instance.StartDistanceCalculator();

        BikeController.instance.StartGame();
    }

    /// <summary>
    /// Toggle callback that acts only when its toggle turns on (state true) and the mode differs,
    /// so the off event from the other toggle changes nothing; the choice is saved to PlayerPrefs.
    /// </summary>
    public void SwitchToTilt(bool state)
    {
        if (controller.controlsType == ControlsType.Steering && state)
        {
            PlayerPrefs.SetString("Controls", "Tilt");

            controller.controlsType = ControlsType.Tilt;

            steeringButton.SetActive(false);
        }
    }
    /// <summary>
    /// Mirror of SwitchToTilt that also shows the steering button again.
    /// </summary>
    public void SwitchToSteering(bool state)
    {
        if (controller.controlsType == ControlsType.Tilt && state)
        {
            PlayerPrefs.SetString("Controls", "Steering");

            controller.controlsType = ControlsType.Steering;

            steeringButton.SetActive(true);
        }
    }

    /// <summary>
    /// Stopping by name first restarts the countdown, so a magnet picked up while one is active
    /// resets it to full length instead of running two timers; StopCoroutine by string only finds
    /// coroutines started by string.
    /// </summary>
    public void StartMagnetTimer() 
    {
        StopCoroutine("MagnetTimerCoroutine");
        StartCoroutine("MagnetTimerCoroutine");

        if (!UserData.magnetUnlocked) 
        {
            StartCoroutine("MagnetUnlockRequest");
        }
    }
    /// <summary>
    /// Counts down in whole seconds from 20, or from 40 when upgraded, and updates the label each
    /// tick; WaitForSeconds uses scaled time, so the countdown halts while timeScale is 0.
    /// </summary>
    IEnumerator MagnetTimerCoroutine() 
    {
        int time = 20;

        if (UserData.magnetUpgraded) 
        {
            time += 20;
        }

        magnetIndicator.SetActive(true);
        magnetTimerText.text = time.ToString();

        BikeController.instance.EnableMagnet();

        while (time > 0) 
        {
            yield return new WaitForSeconds(1);

            time--;
            magnetTimerText.text = time.ToString();
        }

        magnetIndicator.SetActive(false);
        BikeController.instance.DisableMagnet();
    }
    /// <summary>
    /// Reports the magnet unlock to the server for non-guests; whatever the reply,
    /// UserData.magnetUnlocked ends true, so StartMagnetTimer stops sending it.
    /// </summary>
    IEnumerator MagnetUnlockRequest() 
    {
        if (UserData.isGuest) 
        {
            yield break;
        }

        WWWForm form = new WWWForm();
        form.AddField("user_id", UserData.loginid);
        form.AddField("coins", 0);

        Dictionary<string, string> headers = form.headers;
        byte[] rawData = form.data;

        headers["token"] = UserData.headerToken;

        WWW unlockRequest = new WWW(ServiceURL.CollectMagnet, rawData, headers);

        yield return unlockRequest;

        if (unlockRequest.error == null && !string.IsNullOrEmpty(unlockRequest.text))
        {
            SimpleJSON.JSONNode unlockResponse = SimpleJSON.JSON.Parse(unlockRequest.text);

            bool result = unlockResponse["result"].AsBool;

            // A true result stores the returned player properties; a false result or a failed
            // request instead records the unlock locally under magnetUnlocked.
            if (result)
            {
                PlayerPrefs.SetString("property", unlockResponse["player_prop"].ToString());
            }
            else 
            {
                PlayerPrefs.SetInt("magnetUnlocked", 1);
            }
        }
        else 
        {
            PlayerPrefs.SetInt("magnetUnlocked", 1);
        }

        UserData.magnetUnlocked = true;
    }

    /// <summary>
    /// Freezes the game by pausing sounds and recording and setting timeScale 0; Resume undoes
    /// these steps.
    /// </summary>
    public void Pause()
    {
        System.GC.Collect();

        BikeController.instance.DisableSounds();
        RecordingHelper.Instance.PauseRecording();

        Time.timeScale = 0;

        gamePanel.SetActive(false);
        pausePanel.SetActive(true);
    }
    public void Leaderboard() 
    {
        toast.ShowToastAnimation();
    }
    public void Resume()
    {
        gamePanel.SetActive(true);
        pausePanel.SetActive(false);

        Time.timeScale = 1;

        BikeController.instance.EnableSounds();
        RecordingHelper.Instance.ResumeRecording();
    }

    /// <summary>
    /// Unlike Crashed, this shows the panel at once; ShowCrashedPanel runs CrashCoroutine up to its
    /// first yield, which has already set GameOver and timeScale 0.
    /// </summary>
    public void FuelOver() 
    {
        BikeController.instance.StopMusic();

        LevelGenerator.instance.StopDrift();

        outOfFuelImage.SetActive(true);
        crashedImage.SetActive(false);

        ShowCrashedPanel();

        Time.timeScale = 0;
    }

    /// <summary>
    /// Hides an active magnet and shows the panel two seconds later; CancelInvoke first stops
    /// repeated crashes from scheduling it twice.
    /// </summary>
    public void Crashed()
    {
        if (magnetIndicator.activeSelf)
        {
            magnetIndicator.SetActive(false);
            BikeController.instance.DisableMagnet();
        }

        BikeController.instance.StopMusic();

        crashedImage.SetActive(true);
        outOfFuelImage.SetActive(false);

        CancelInvoke("ShowCrashedPanel");

        Invoke("ShowCrashedPanel", 2);
    }

    private void ShowCrashedPanel() 
    {
        StartCoroutine("CrashCoroutine");
    }

    /// <summary>
    /// Exits when GameOver is already set, so a crash after a fuel-out, or a second scheduled call,
    /// does nothing.
    /// </summary>
    IEnumerator CrashCoroutine() 
    {
        if (GameOver)
        {
            yield break;
        }

        System.GC.Collect();

        GameOver = true;

        ScoreManager.instance.CalculateScores();

        // Stops the countdown so it cannot later call DisableMagnet on its own.
        StopCoroutine("MagnetTimerCoroutine");

        if (magnetIndicator.activeSelf)
        {
            magnetIndicator.SetActive(false);
            BikeController.instance.DisableMagnet();
        }

        crashPanel.SetActive(true);

        BikeController.instance.DisableSounds();

        Time.timeScale = 0;

        // The price is 50 per continue already used, plus Distance times the km-to-mile factor
        // 0.621371 times 20, truncated. For example, Distance 3 with one continue used gives
        // 3*0.621371*20 = 37.28, truncated to 37, plus 50 = 87.
        requiredCoins = (continuesUsed * 50 + ((int)(LevelGenerator.instance.Distance * 0.621371f * 20)));

        // A floor of 5 covers crashes at or near the start: Distance 0 with no continues gives 0,
        // which becomes 5.
        if (requiredCoins < 5)
        {
            requiredCoins = 5;
        }

        requiredCoinsText.text = requiredCoins.ToString();

        // timeScale is 0 here, so the two-second wait adds up unscaled frame time; WaitForSeconds
        // would never finish.
        float t = 0;
        while (t < 2)
        {
            t = t + Time.unscaledDeltaTime;

            yield return new WaitForEndOfFrame();
        }

        RecordingHelper.Instance.PauseRecording();

        crashPanel.SetActive(false);
        continuePanel.SetActive(true);
    }

    /// <summary>
    /// Shows a rewarded video only when one is loaded; otherwise it shows a toast.
    /// </summary>
    public void ViewVideoAd()
    {
        if (RewardBasedVideoAd.Instance.IsLoaded())
        {
            AdControllerScript.Instance.ShowVideoAd();
        }
        else
        {
            ShowMessage("Sorry, ad unavailable");
        }
    }
    public void ContinueUsingCoins()
    {
        int userCoins = UserData.coins;

        // Checks the local balance first, and the server still decides in
        // ContinueUsingCoinsCoroutine. For example, 87 needed with 60 held reads "You need 27 more
        // coins."
        if (userCoins >= requiredCoins)
        {
            StartCoroutine("ContinueUsingCoinsCoroutine");
        }
        else
        {
            ShowMessage("You need " + (requiredCoins - userCoins).ToString("F0") + " more coins.");
        }
    }
    IEnumerator ContinueUsingCoinsCoroutine()
    {
        WWWForm form = new WWWForm();
        form.AddField("user_id", UserData.loginid);
        form.AddField("coins", (int)requiredCoins);

        Dictionary<string, string> headers = form.headers;
        byte[] rawData = form.data;

        headers["token"] = UserData.headerToken;

        WWW coinConsumeRequest = new WWW(ServiceURL.ConsumeCoins, rawData, headers);

        // The loader animates on unscaled time because the game is frozen at timeScale 0 while the
        // continue panel is up.
        loader.GetComponentInChildren<Animator>().updateMode = AnimatorUpdateMode.UnscaledTime;
        loader.SetActive(true);
        yield return coinConsumeRequest;
        loader.SetActive(false);
        // On a request error, a second request to google.com tells being offline apart from a
        // server problem before the matching message is shown.
        if (!string.IsNullOrEmpty(coinConsumeRequest.error))
        {
            WWW www = new WWW("https://www.google.com");

            yield return www;

            if (www.error != null)
            {
                ShowMessage("You need to be online to use this feature");
            }
            else
            {
                ShowMessage("Failed to connect to server");
            }
            yield break;
        }

        SimpleJSON.JSONNode coinsConsumeResponse = SimpleJSON.JSON.Parse(coinConsumeRequest.text);

        bool result = coinsConsumeResponse["result"].AsBool;

        // Only after the server confirms is the price deducted locally, and the run resumes one
        // frame later.
        if (result)
        {
            yield return null;

            ScoreManager.instance.UseCoins((int)requiredCoins);

            ContinueGame();
        }
        else
        {
            ShowMessage("Failed to connect to server");
        }
    }

    /// <summary>
    /// Each continue raises the next price by 50 and clears GameOver so that a later crash reaches
    /// CrashCoroutine again.
    /// </summary>
    public void ContinueGame()
    {
        continuesUsed = continuesUsed + 1;

        GameOver = false;

        LevelGenerator.instance.ResetAllVehicles();

        Time.timeScale = 1;

        BikeController.instance.ResetBike();

        continuePanel.SetActive(false);
    }
    /// <summary>
    /// Declines the continue: it restores time, ends the recording and hands over to the game-over
    /// panel.
    /// </summary>
    public void CancelContinue()
    {
        Time.timeScale = 1;

        RecordingHelper.Instance.StopRecording();

        LevelGenerator.instance.GameOver();

        continuePanel.SetActive(false);
        gameOverPanel.SetActive(true);
    }

    public void VideoShare()
    {
        RecordingHelper.Instance.OpenSharingView();
    }
    public void Share()
    {
        StartCoroutine("Share_InternetCheck");
    }
    /// <summary>
    /// Probes google.com for reachability, where an error or an empty body counts as offline; with
    /// a recording available the video is shared, otherwise a screenshot.
    /// </summary>
    IEnumerator Share_InternetCheck() 
    {
        WWW www = new WWW("https://www.google.com");
        loader.SetActive(true);
        yield return www;
        loader.SetActive(false);
        if (www.error != null)
        {
            ShowMessage("You need to be online to share");
        }
        else if (string.IsNullOrEmpty(www.text))
        {
            ShowMessage("You need to be online to share");
        }
        else
        {
            if (RecordingHelper.Instance.RecordingAvailable)
            {
                RecordingHelper.Instance.OpenSharingView();
            }
            else
            {
                StartCoroutine("ShareCoroutine");
            }
        }
    }
    /// <summary>
    /// Captures the rendered screen into a sprite shown in screenshotFrame, then waits a frame so
    /// the frame is drawn and captures again, saving that second image as the PNG to share. The
    /// first texture stays alive as the sprite's texture until DisableScreenshotFrame destroys it
    /// one second later.
    /// </summary>
    IEnumerator ShareCoroutine()
    {
        yield return new WaitForEndOfFrame();

        Texture2D img = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);

        img.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        img.Apply();

        screenshotTarget.sprite = Sprite.Create(img, new Rect(Vector2.zero, new Vector2(Screen.width, Screen.height)), Vector2.zero);
        screenshotFrame.SetActive(true);

        yield return new WaitForEndOfFrame();

        img = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);

        img.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        img.Apply();

        byte[] bytes = img.EncodeToPNG();
        Destroy(img);
        string path = System.IO.Path.Combine(Application.persistentDataPath, "DriftBikeScreenshot.png");

        System.IO.File.WriteAllBytes(path, bytes);

        StartCoroutine(GeneralSharing.ShareAndroidText(Application.persistentDataPath + "/" + "DriftBikeScreenshot.png"));

        Invoke("DisableScreenshotFrame", 1);
    }

    void DisableScreenshotFrame()
    {
        screenshotFrame.SetActive(false);
        // The shown screenshot's sprite and texture are released; a second call finds them gone.
        if (screenshotTarget.sprite != null)
        {
            Destroy(screenshotTarget.sprite.texture);
            Destroy(screenshotTarget.sprite);
        }
    }

    public void Restart()
    {
        StartCoroutine("RestartCoroutine");

        System.GC.Collect();
    }

    /// <summary>
    /// Shows real load progress while it is below 0.9, then steps the label 3% per frame: 90, 93,
    /// 96, 99, and exits at 1.02 before setting 100.
    /// </summary>
    IEnumerator RestartCoroutine()
    {
        yield return new WaitForEndOfFrame();

        AsyncOperation op = SceneManager.LoadSceneAsync("Game Scene");

        while (op.progress < 0.9f)
        {
            loadingtext.text = (op.progress * 100).ToString("F0") + " %";
            yield return null;
        }


        float i = 0.9f;

        loadingtext.text = (i * 100).ToString("F0") + " %";

        while (i <= 1)
        {
            loadingtext.text = (i * 100).ToString("F0") + " %";

            yield return new WaitForEndOfFrame();

            i = i + 0.03f;
        }

        loadingtext.text = "100 %";
    }

    /// <summary>
    /// Resets firstLoad so the landing scene shows its logo again; Quit leaves the flag unchanged.
    /// </summary>
    public void QuitToLogin()
    {
        Resources.UnloadUnusedAssets();

        System.GC.Collect();

        LandingPanelScript.firstLoad = true;

        SceneManager.LoadScene("Landing Scene");
    }

    public void Quit()
    {
        Resources.UnloadUnusedAssets();

        System.GC.Collect();

        SceneManager.LoadScene("Landing Scene");
    }

    /// <summary>
    /// Every toast message passes through here; Leaderboard plays the toast without changing its
    /// text.
    /// </summary>
    public void ShowMessage(string text)
    {
        toastText.text = text;
        toast.ShowToastAnimation();
    }
}
