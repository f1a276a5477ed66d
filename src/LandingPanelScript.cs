/*
 * Runs the landing-scene menu: it loads and saves settings in PlayerPrefs, gates the garage and
 * leaderboard behind login, handles the tutorial, quitting and screenshot sharing, and loads the
 * game scene behind a progress label. Start writes default preferences on first run and sets the
 * toggles from stored values; SaveSettings writes them back, and CloseSettings discards unsaved
 * toggle changes. Escape closes the topmost overlay in a fixed order, and CanShowBanner reports
 * whether any overlay covers the menu. Banner calls are wrapped in try/catch so that their
 * exceptions do not stop the menu action.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LandingPanelScript : MonoBehaviour {

    /// <summary>
    /// Assigned in Start rather than Awake, so it is still unset during other scripts' Awake calls.
    /// </summary>
    public static LandingPanelScript Instance;

    public GameObject menuCanvas, garageCanvas;

    public GameObject loginLoader, loginPanel, signupPanel;

    public GameObject landingPage, settingsPage, quitConfirm,gamePreloader, tutorialPage, firstTutorialPage, leaderboardPage;
    public GameObject gameLogo;

    public GameObject shareButton;
    public GameObject[] tutorialPageList;
    public GameObject loginRequiredPage;
    public Text loginRequiredText;

    public GameObject screenshotFrame;
    public Image screenshotTarget;
    public Text screenshotUsernameText;

    [SerializeField]
    LeaderboardScript leaderboardScript;

    public Text loadingtext;

    /// <summary>
    /// Static, so it survives scene loads: while true, the logo shows for two seconds, and
    /// GameUIManager.QuitToLogin sets it true again.
    /// </summary>
    public static bool firstLoad = true;

    //Toast messages
    public ToastAnimator toast_comingSoon;
    public ToastAnimator toast;
    public Text toastText;

    //Settings items
    public Toggle musicToggle, sfxToggle, tiltToggle, steeringToggle, kmsToggle, milesToggle;

    // Use this for initialization
    void Start()
    {
        Instance = this;

        Time.timeScale = 1;

        // Only the non-default state is applied: a stored value other than Tilt switches the
        // toggles to steering, and a missing key stores Tilt and keeps the scene's toggles. SFX,
        // Music and distance units follow the same pattern, with on, on and Miles as defaults.
        if (PlayerPrefs.HasKey("Controls"))
        {
            if (PlayerPrefs.GetString("Controls") != "Tilt")
            {
                tiltToggle.isOn = false;
                steeringToggle.isOn = true;
            }
        }
        else
        {
            PlayerPrefs.SetString("Controls", "Tilt");
        }

        if (PlayerPrefs.HasKey("SFX"))
        {
            if (PlayerPrefs.GetInt("SFX") == 0)
                sfxToggle.isOn = false;
        }
        else
        {
            PlayerPrefs.SetInt("SFX", 1);
        }

        if (PlayerPrefs.HasKey("Music"))
        {
            if (PlayerPrefs.GetInt("Music") == 0)
                musicToggle.isOn = false;
        }
        else
        {
            PlayerPrefs.SetInt("Music", 1);
        }

        if (PlayerPrefs.HasKey("DistanceDisplay"))
        {
            if (PlayerPrefs.GetString("DistanceDisplay") != "Miles")
            {
                milesToggle.isOn = false;
                kmsToggle.isOn = true;
            }
        }
        else
        {
            PlayerPrefs.SetString("DistanceDisplay", "Miles");
        }

        // On first load the logo shows for two seconds before DeactivateLogo clears the flag;
        // later loads hide it at once.
        if (firstLoad)
        {
            Invoke("DeactivateLogo", 2);
        }
        else
        {
            gameLogo.SetActive(false);
        }
    }

    void Update()
    {
        // Escape is ignored while the logo, login, signup, loader or garage is showing. Otherwise
        // it closes the first open overlay in this order and returns, and asks to quit only when
        // none is open.
        if (Input.GetKeyDown(KeyCode.Escape) && !gameLogo.activeSelf && !loginPanel.activeSelf && !signupPanel.activeSelf && !loginLoader.activeSelf && !garageCanvas.activeSelf)
        {
            if (firstTutorialPage.activeSelf)
            {
                firstTutorialPage.SetActive(false);
                return;
            }
            if (tutorialPage.activeSelf)
            {
                CloseTutorail();
                return;
            }
            if (settingsPage.activeSelf)
            {
                CloseSettings();
                return;
            }
            if (quitConfirm.activeSelf)
            {
                CancelQuit();
                return;
            }
            if (loginRequiredPage.activeSelf)
            {
                CloseLoginRequired();
                return;
            }
            if (leaderboardPage.activeSelf) 
            {
                CloseLeaderboard();
                return;
            }

            ShowQuitConfirm();
        }
    }

    /// <summary>
    /// True only when none of these eight overlays is active.
    /// </summary>
    public bool CanShowBanner() 
    {
        return (!settingsPage.activeSelf
            && !quitConfirm.activeSelf
            && !tutorialPage.activeSelf
            && !gamePreloader.activeSelf
            && !loginPanel.activeSelf
            && !signupPanel.activeSelf
            && !loginLoader.activeSelf
            && !leaderboardPage.activeSelf);
    }

    /// <summary>
    /// Resets the pager so the next opening starts at page one: the first page on, all others off.
    /// </summary>
    public void CloseTutorail() 
    {
        tutorialPageList[0].SetActive(true);

        for (int i = 1; i < tutorialPageList.Length; i++) 
        {
            tutorialPageList[i].SetActive(false);
        }

        TutorialComplete();
    }

    void DeactivateLogo()
    {
        gameLogo.SetActive(false);

        firstLoad = false;
    }
    public void TutorialComplete()
    {
        tutorialPage.SetActive(false);
    }
    /// <summary>
    /// Marks the tutorial as seen so later Play calls skip it, then loads the game.
    /// </summary>
    public void FirstTutorialClosed()
    {
        PlayerPrefs.SetInt("TutorialPlayed", 1);
        StartCoroutine("StartGame");
    }
    /// <summary>
    /// Failures in removing the banner are swallowed so Play still goes ahead; first-time players
    /// see the tutorial page, and FirstTutorialClosed continues from there.
    /// </summary>
    public void Play()
    {
        try
        {
            AdControllerScript.Instance.DestroyBanner();
        }
        catch (System.Exception)
        {
        }

        if (PlayerPrefs.HasKey("TutorialPlayed"))
        {
            StartCoroutine("StartGame");
        }
        else
        {
            firstTutorialPage.SetActive(true);
        }
    }
    /// <summary>
    /// Shows the preloader and waits a frame so it is drawn before loading starts. Progress below
    /// 0.9 is shown as reported; after that the label climbs 1% per frame from 90 toward 100, about
    /// ten frames.
    /// </summary>
    IEnumerator StartGame()
    {
        gamePreloader.SetActive(true);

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

            i = i + 0.01f;
        }
    }

    /// <summary>
    /// The garage needs a login; guests get the login-required page with a garage message instead.
    /// </summary>
    public void Garage()
    {
        if (UserData.isLoggedIn)
        {
            menuCanvas.SetActive(false);

            GarageManager.Instance.OpenGarage();
        }
        else 
        {
            loginRequiredText.text = "YOU NEED TO LOGIN TO ACCESS THE GARAGE";
            loginRequiredPage.SetActive(true);
        }
    }
    /// <summary>
    /// Shows an interstitial, then restores the menu and hides the garage canvas.
    /// </summary>
    public void CloseGarage()
    {
        AdControllerScript.Instance.ShowInterstitial();

        menuCanvas.SetActive(true);
        garageCanvas.SetActive(false);
    }

    public void ShowQuitConfirm()
    {
        try
        {
            AdControllerScript.Instance.HideBanner();
        }
        catch (System.Exception)
        {
        }

        quitConfirm.SetActive(true);
    }
    public void CancelQuit()
    {
        quitConfirm.SetActive(false);
    }

    /// <summary>
    /// The leaderboard is cleared and loaded only while leaderboardScript.loaded is false, so later
    /// openings reuse it; the username is copied into the screenshot label for sharing.
    /// </summary>
    public void OpenLeaderboard() 
    {
        try
        {
            AdControllerScript.Instance.HideBanner();
        }
        catch (System.Exception)
        {
        }

        if (UserData.isLoggedIn)
        {
            screenshotUsernameText.text = UserData.username;

            if (!leaderboardScript.loaded)
            {
                leaderboardScript.ClearLeaderboard();
                leaderboardScript.LoadLeaderboard();
            }

            leaderboardPage.SetActive(true);
        }
        else
        {
            loginRequiredText.text = "YOU NEED TO LOGIN TO VIEW THE LEADERBOARD";
            loginRequiredPage.SetActive(true);
        }
    }
    public void CloseLeaderboard() 
    {
        leaderboardPage.SetActive(false);
    }
    public void CloseLoginRequired() 
    {
        loginRequiredPage.SetActive(false);
    }

    public void Quit()
    {
        Application.Quit();
    }

    #region Settings

    /// <summary>
    /// Writes each toggle pair as one preference: tilt on gives Tilt, else Steering; miles on gives
    /// Miles, else Kms; SFX and Music are stored as 1 or 0.
    /// </summary>
    public void SaveSettings()
    {
        if (tiltToggle.isOn)
        {
            PlayerPrefs.SetString("Controls", "Tilt");
        }
        else
        {
            PlayerPrefs.SetString("Controls", "Steering");
        }

        if (milesToggle.isOn)
        {
            PlayerPrefs.SetString("DistanceDisplay", "Miles");
        }
        else
        {
            PlayerPrefs.SetString("DistanceDisplay", "Kms");
        }

        if (sfxToggle.isOn)
        {
            PlayerPrefs.SetInt("SFX", 1);
        }
        else
        {
            PlayerPrefs.SetInt("SFX", 0);
        }

        if (musicToggle.isOn)
        {
            PlayerPrefs.SetInt("Music", 1);
        }
        else
        {
            PlayerPrefs.SetInt("Music", 0);
        }

        settingsPage.SetActive(false);
        landingPage.SetActive(true);

        toastText.text = "SETTINGS SAVED";
        toast.ShowToastAnimation();

        // The leaderboard is cleared and reloaded after every save, even when no setting changed.
        leaderboardScript.ClearLeaderboard();
        leaderboardScript.LoadLeaderboard();
    }
    /// <summary>
    /// Leaving without saving restores every toggle from PlayerPrefs, which discards unsaved
    /// changes. Music counts as on unless its key holds 0; the other checks compare the read values
    /// directly and rely on the defaults Start has written.
    /// </summary>
    public void CloseSettings()
    {
        settingsPage.SetActive(false);
        landingPage.SetActive(true);

        if (PlayerPrefs.GetString("Controls") != "Tilt")
        {
            tiltToggle.isOn = false;
            steeringToggle.isOn = true;
        }
        else
        {
            tiltToggle.isOn = true;
            steeringToggle.isOn = false;
        }

        if (PlayerPrefs.GetInt("SFX") == 0)
        {
            sfxToggle.isOn = false;
        }
        else
        {
            sfxToggle.isOn = true;
        }

        if (PlayerPrefs.HasKey("Music") && PlayerPrefs.GetInt("Music") == 0)
        {
            musicToggle.isOn = false;
        }
        else 
        {
            musicToggle.isOn = true;
        }

        if (PlayerPrefs.GetString("DistanceDisplay") != "Miles")
        {
            milesToggle.isOn = false;
            kmsToggle.isOn = true;
        }
        else
        {
            milesToggle.isOn = true;
            kmsToggle.isOn = false;
        }
    }
    public void OpenSettings()
    {
        try
        {
            AdControllerScript.Instance.HideBanner();
        }
        catch (System.Exception)
        {
        }

        settingsPage.SetActive(true);
        landingPage.SetActive(false);
    }

    public void Share()
    {
        StartCoroutine("ShareCoroutine");
    }
    /// <summary>
    /// Same two-capture flow as the game screen: the first capture fills the framed preview, and
    /// the second, taken a frame later with the frame visible, is saved as the PNG and shared.
    /// DisableScreenshotFrame releases the preview one second later.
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

    #endregion
}
