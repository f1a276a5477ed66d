/*
 * Runs the garage screen of a Unity game. It shows the bike, avatar, paint, upgrade and coin
 * panels, previews the player's choices on the visible bike model, and sends purchases and applied
 * choices to a server as WWW form posts. The bike, avatar and paint areas each keep a "current"
 * value, which is what the player has applied and is mirrored in UserData, and a "selected" value,
 * which is what is being previewed. Open methods reset selected to current, Change and Select
 * methods preview a choice and show its Apply or Purchase button, Confirm methods copy selected
 * into current and post it, and Close methods roll the preview back. Every purchase starts in
 * OpenPurchaseDialog, which checks coins and connectivity before its callback starts a request
 * coroutine. OpenGarage sets currentBikeView and the current values that the panel methods read.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Garage controller reached through Instance. Most methods act directly on the serialized UI
/// references below and dereference them without checks, so each one used by a method has to be
/// assigned in the inspector.
/// </summary>
public class GarageManager : MonoBehaviour
{
    /// <summary>
    /// Backing field for Instance. Awake also assigns it through the property.
    /// </summary>
    public static GarageManager _Instance;

    #region Public Members

    /// <summary>
    /// Loading overlay shown while a web request runs. Update ignores Escape while it is active, so
    /// the player cannot close a panel in the middle of a request.
    /// </summary>
    public GameObject garageLoader;

    /// <summary>
    /// Set to true by every successful purchase coroutine. The next panel close runs CheckShowAd,
    /// which reads the flag and then clears it.
    /// </summary>
    public bool purchaseMade;

    #endregion

    #region Private Members

        // This toast is shown when something happens, or fails to happen.
    [SerializeField] private ToastAnimator toast;
    /// <summary>
    /// ShowMessage writes here before it plays the toast animation.
    /// </summary>
    [SerializeField] private Text toastText;

    /// <summary>
    /// Its click listener is replaced each time the dialog opens with enough coins, so it always
    /// runs the most recent purchase callback.
    /// </summary>
    [SerializeField] private Button confirmPurchaseButton;
    [SerializeField] private Button turboUpgradeButton;
    [SerializeField] private Button axleExtensionUpgradeButton;
    [SerializeField] private Button coinMagnetUpgradeButton;
    [SerializeField] private GameObject confirmPurchaseDialog;
    [SerializeField] private GameObject cancelPurchaseButton;
    /// <summary>
    /// Shown instead of the cancel and confirm buttons when a purchase cannot go ahead, either for
    /// lack of coins or because the device is offline.
    /// </summary>
    [SerializeField] private GameObject notEnoughCoinsButton;

    [SerializeField] private GameObject garageCanvas;
    [SerializeField] private GameObject bikeSelectCloseButton;
    [SerializeField] private GameObject bikeSelectPanel;
    [SerializeField] private GameObject characterSelectCloseButton;
    [SerializeField] private GameObject characterSelectPanel;
    [SerializeField] private GameObject paintCloseButton;
    [SerializeField] private GameObject paintPanel;
    [SerializeField] private GameObject upgradeCloseButton;
    [SerializeField] private GameObject upgradePanel;
    [SerializeField] private GameObject buyCoinsPanel;
    [SerializeField] private GameObject magnetLockedPanel;
    [SerializeField] private GameObject shieldLockedPanel;
    [SerializeField] private List<GameObject> characterApplyButtons;
    [SerializeField] private List<GameObject> characterBuyButtons;

    /// <summary>
    /// Indexed 0, 1 and 2 for Bike1, Bike2 and Bike3. ChangeBike and GetCurrentBike rely on this
    /// order, and the three character arrays below use the same index, so the rider model matches
    /// the bike shown.
    /// </summary>
    [SerializeField] private GameObject[] bikeViews;
    [SerializeField] private GameObject[] characterDefault;
    [SerializeField] private GameObject[] characterMale;
    [SerializeField] private GameObject[] characterFemale;

    [SerializeField] private Image bikeSpeedFill;
    [SerializeField] private Image bikeAccelerationFill;
    /// <summary>
    /// Two images for each upgrade: index 0 lights at level 1 and index 1 lights at level 2. Their
    /// sprites are swapped between notUpgradedSprite and upgradedSprite.
    /// </summary>
    [SerializeField] private List<Image> turboLevels;
    [SerializeField] private List<Image> axleExtensionLevels;
    /// <summary>
    /// Index 0 lights when the magnet is unlocked and index 1 lights when it is upgraded (see
    /// OpenGarage and MagnetUnlockRequest).
    /// </summary>
    [SerializeField] private List<Image> coinsMagnetLevels;
    [SerializeField] private Sprite notUpgradedSprite;
    [SerializeField] private Sprite upgradedSprite;
    [SerializeField] private Text turboUpgradeText;
    [SerializeField] private Text shieldPack5Text;
    [SerializeField] private Text shieldPack10Text;
    [SerializeField] private Text magnetUpgradeText;
    [SerializeField] private Text axleUpgradeText;
    [SerializeField] private Text confirmPurchaseText;
    [SerializeField] private Text shieldCountText;
    /// <summary>
    /// The Coins setter writes the same value to this label and to coinsText2.
    /// </summary>
    public Text coinsText;
    public Text coinsText2;

    /// <summary>
    /// The states of these toggles are saved to PlayerPrefs as "TurboOn" and "AxleOn" and restored
    /// by OpenGarage.
    /// </summary>
    [SerializeField] private Toggle turboToggle;
    [SerializeField] private Toggle axleExtensionToggle;

    /// <summary>
    /// One color group and one decal group per bike, and only the group for the bike on screen is
    /// active. The toggles under each group's "Content" child are named by their color or decal
    /// string, and every path lookup depends on those names.
    /// </summary>
    [SerializeField] private ToggleGroup colorToggles_Bike1;
    [SerializeField] private ToggleGroup colorToggles_Bike2;
    [SerializeField] private ToggleGroup colorToggles_Bike3;
    [SerializeField] private ToggleGroup decalToggles_Bike1;
    [SerializeField] private ToggleGroup decalToggles_Bike2;
    [SerializeField] private ToggleGroup decalToggles_Bike3;
    /// <summary>
    /// Toggles under "Mask/Image" are named by the full character string, either "default" or the
    /// avatar kind followed by its type suffix.
    /// </summary>
    [SerializeField] private ToggleGroup avatarToggles;
    /// <summary>
    /// Child toggles are named after the BikeType values, so BikeType.ToString() is used directly
    /// as a path.
    /// </summary>
    [SerializeField] private ToggleGroup bikeToggles;

    /// <summary>
    /// The active entry of bikeViews. Its first child carries the BikeModifier and BikeReferences
    /// components that paint, axle and rider changes go through.
    /// </summary>
    private GameObject currentBikeView;
    /// <summary>
    /// currentBikeType is the bike the player has applied. selectedBikeType is the bike previewed
    /// in the bike select panel; the two differ only while another bike is being previewed.
    /// </summary>
    private BikeType currentBikeType;
    private BikeType selectedBikeType;

    /// <summary>
    /// These starting values match the Bike1 defaults in ChangeBike, and OpenGarage overwrites them
    /// from UserData.
    /// </summary>
    private string currentColor = "red";
    private string currentDecal = "10";
    /// <summary>
    /// Null until first assigned. The Deactivate*Buttons methods skip the lookup while these are
    /// null.
    /// </summary>
    private string selectedColor;
    private string selectedDecal;

    /// <summary>
    /// currentAvatar is "default", "male" or "female". The type holds the suffix that follows it in
    /// the character name, and it is null for default, so avatar plus type gives the full name
    /// stored in UserData.
    /// </summary>
    private string currentAvatar = "default";
    private string currentAvatarType;
    private string selectedAvatar;
    private string selectedAvatarType;

    /// <summary>
    /// Upgrade levels 0 to 2 of the previewed bike, loaded by GetSelectedBikeData and raised by the
    /// upgrade callbacks.
    /// </summary>
    private int axleUpgradeCount;
    private int turboUpgradeCount;

    /// <summary>
    /// Set by GetSelectedBikeData to the very List objects stored in the bike's UserData entry,
    /// since casting a reference type does not copy it. An Add made here is therefore also seen
    /// through UserData.bikeData.
    /// </summary>
    private List<string> unlockedColors;
    private List<string> unlockedDecals;

    #endregion

    #region Public Properties

    /// <summary>
    /// Lazy singleton accessor. Awake assigns it, and the getter searches the scene only if nothing
    /// has been assigned yet.
    /// </summary>
    public static GarageManager Instance
    {
        set { _Instance = value; }
        get
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // the search also runs again after the stored instance has been destroyed.
            if (_Instance == null)
            {
                _Instance = FindObjectOfType<GarageManager>();
            }

            return _Instance;
        }
    }

    /// <summary>
    /// Reads and writes UserData.coins. The setter refreshes both labels, so each purchase's "Coins
    /// = Coins - price" keeps the display in step with the stored balance.
    /// </summary>
    public int Coins
    {
        get { return UserData.coins; }
        set
        {
            UserData.coins = value;
            coinsText.text = value.ToString();
            coinsText2.text = value.ToString();
        }
    }

    #endregion

    #region MonoBehaviour Methods

    /// <summary>
    /// Registers this instance so that Instance does not need to search the scene.
    /// </summary>
    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// On Escape, exactly one layer closes, in a fixed priority: the purchase dialog first, then
    /// bike select, character select, paint, upgrade and buy-coins panels, and finally the garage
    /// itself through LandingPanelScript. Changing the order changes which layer closes when
    /// several are open at once.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !garageLoader.activeSelf)
        {
            if (confirmPurchaseDialog.activeSelf)
            {
                CancelPurchase();
            }
            else if (bikeSelectPanel.activeSelf)
            {
                CloseBikeChange();
            }
            else if (characterSelectPanel.activeSelf)
            {
                CloseAvatarChange();
            }
            else if (paintPanel.activeSelf)
            {
                ClosePaintPanel();
            }
            else if (upgradePanel.activeSelf)
            {
                CloseUpgradePanel();
            }
            else if (buyCoinsPanel.activeSelf)
            {
                CloseBuyCoinsPanel();
            }
            else
            {
                LandingPanelScript.Instance.CloseGarage();
            }
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Called by CloseAvatarChange, CloseBikeChange, ClosePaintPanel, CloseUpgradePanel and
    /// CloseBuyCoinsPanel. It shows at most one interstitial for any number of purchases made since
    /// the last close, and it clears the flag whether or not an ad was shown.
    /// </summary>
    private void CheckShowAd()
    {
        if (purchaseMade)
        {
            AdControllerScript.Instance.ShowInterstitial();
        }

        purchaseMade = false;
    }

    /// <summary>
    /// Opens a panel asking if the user is sure to make the purchase.
    /// </summary>
    /// <param name="reqCoins">The number of coins the purchase costs.</param>
    /// <param name="buyText">The text to show in the panel.</param>
    /// <param name="callback">Purchase code to run if the player agrees to buy. Should start in a coroutine.</param>
    public void OpenPurchaseDialog(int reqCoins, string buyText, Action<int> callback)
    {
        // When UserData says the device is offline, no dialog with prices is built; InternetCheck
        // probes the network instead.
        if (UserData.isOnline)
        {
            // When coins fall short, the dialog shows the gap. For example, reqCoins 500 with 320
            // coins gives "You need 180 more coins.".
            if (Coins >= reqCoins)
            {
                confirmPurchaseText.text = buyText;
                cancelPurchaseButton.SetActive(true);
                confirmPurchaseButton.gameObject.SetActive(true);
                notEnoughCoinsButton.SetActive(false);
                // Clearing the listeners first is what stops a callback left from an earlier
                // dialog from running alongside the new one.
                confirmPurchaseButton.onClick.RemoveAllListeners();
                // The click does not buy directly. It first runs a connectivity check, and only
                // that coroutine calls the callback, passing reqCoins as the price.
                confirmPurchaseButton.onClick.AddListener(() => StartCoroutine(InternetCheck_Purchase(reqCoins, callback)));
            }
            else
            {
                confirmPurchaseText.text = "You need " + (reqCoins - Coins) + " more coins.";
                cancelPurchaseButton.SetActive(false);
                confirmPurchaseButton.gameObject.SetActive(false);
                notEnoughCoinsButton.SetActive(true);
            }

            confirmPurchaseDialog.SetActive(true);
        }
        else
        {
            // Uses the string overload of StartCoroutine, so the string has to match the method
            // name InternetCheck exactly.
            StartCoroutine("InternetCheck");
        }
    }

    /// <summary>
    /// Fetches a public web page as a connectivity probe and treats an error or an empty body as
    /// offline. On success it leaves garageLoader on; each request coroutine started through the
    /// callback switches it off when its response arrives.
    /// </summary>
    private IEnumerator InternetCheck_Purchase(int reqCoins, Action<int> callback)
    {
        var www = new WWW("https://www.google.com");
        garageLoader.SetActive(true);
        yield return www;
        if (www.error != null || string.IsNullOrEmpty(www.text))
        {
            garageLoader.SetActive(false);
            confirmPurchaseDialog.SetActive(false);
            ShowMessage("You need to be online to make a purchase");
        }
        else
        {
            callback(reqCoins);
            // The dialog closes as soon as the callback returns, while the request it started
            // keeps running in its own coroutine.
            confirmPurchaseDialog.SetActive(false);
        }
    }

    /// <summary>
    /// Reached only when UserData.isOnline is false. If the probe fails, it shows an offline
    /// message. If the probe succeeds, it clears UserData.isLoggedIn and reloads the "Landing
    /// Scene" after two seconds.
    /// </summary>
    private IEnumerator InternetCheck()
    {
        var www = new WWW("https://www.google.com");
        garageLoader.SetActive(true);
        yield return www;
        garageLoader.SetActive(false);
        // Hides cancel and confirm, so the dialog shows either the single dismiss button (offline)
        // or no button (online, while the scene is about to change).
        cancelPurchaseButton.SetActive(false);
        confirmPurchaseButton.gameObject.SetActive(false);
        confirmPurchaseDialog.SetActive(true);
        if (www.error != null || string.IsNullOrEmpty(www.text))
        {
            confirmPurchaseText.text = "You must be online to make a purchase.";
            notEnoughCoinsButton.SetActive(true);
        }
        else
        {
            confirmPurchaseText.text = "Logging in to make purchase.";
            notEnoughCoinsButton.SetActive(false);
            // The two-second wait leaves the message on screen before the scene change replaces
            // this whole garage.
            yield return new WaitForSeconds(2);
            UserData.isLoggedIn = false;
            SceneManager.LoadScene("Landing Scene");
        }

    }

    /// <summary>
    /// Only hides the dialog. The confirm listener stays attached until the next OpenPurchaseDialog
    /// replaces it.
    /// </summary>
    public void CancelPurchase()
    {
        confirmPurchaseDialog.SetActive(false);
    }

    /// <summary>
    /// Marks the bikes, colors, decals and characters the user owns as purchased.
    /// </summary>
    public void MarkPurchasedItems()
    {
        // Guests get no Purchased markers, so the markers keep the state they have in the scene.
        if (UserData.isGuest)
        {
            return;
        }

        // Each entry is a dictionary with "bikeType", plus "colors" and "decals" as List<string>,
        // and optional "axle" and "turbo" ints. The casts throw if an entry stores these lists as
        // another type.
        foreach (var bikeData in UserData.bikeData)
        {
            var bikeType = Convert.ToString(bikeData["bikeType"]);
            SetBikePurchased(bikeType);

            var colors = (List<string>)bikeData["colors"];
            foreach (var c in colors)
            {
                SetColorPurchased(bikeType, c);
            }

            var decals = (List<String>)bikeData["decals"];
            foreach (var d in decals)
            {
                SetDecalPurchased(bikeType, d);
            }
        }

        // Each entry is a full character name, matching a toggle name under "Mask/Image".
        foreach (var character in UserData.characterData)
        {
            SetCharacterPurchased(character);
        }
    }

    /// <summary>
    /// Writes price labels only for items whose Purchased marker is off. MarkPurchasedItems
    /// therefore has to run first, or owned items would also show a price.
    /// </summary>
    public void SetPriceTexts()
    {
        // Add colors to price list
        Transform t = colorToggles_Bike1.transform.GetChild(0);
        // The first child of each group holds the item toggles, and each toggle's name is the key
        // passed to the pricing function.
        SetPrices(t, GaragePricing.GetPrice_Color);

        t = colorToggles_Bike2.transform.GetChild(0);
        SetPrices(t, GaragePricing.GetPrice_Color);

        t = colorToggles_Bike3.transform.GetChild(0);
        SetPrices(t, GaragePricing.GetPrice_Color);

        // Add decals to price list
        t = decalToggles_Bike1.transform.GetChild(0);
        SetPrices(t, GaragePricing.GetPrice_Decal);

        t = decalToggles_Bike2.transform.GetChild(0);
        SetPrices(t, GaragePricing.GetPrice_Decal);

        t = decalToggles_Bike3.transform.GetChild(0);
        SetPrices(t, GaragePricing.GetPrice_Decal);

        // Add price for avatars
        t = avatarToggles.transform.GetChild(0).GetChild(0);
        // Avatar toggles sit two levels down, matching the "Mask/Image" path used elsewhere.
        SetPrices(t, GaragePricing.GetPrice_Avatar);

        // Only Bike2 and Bike3 are priced here; Bike1 has no price label set.
        t = bikeToggles.transform.Find("Bike2/Background");
        if (!t.Find("Purchased").gameObject.activeSelf)
        {
            t.Find("PriceImage/Price").GetComponent<Text>().text = GaragePricing.GetPrice_Bike(BikeType.Bike2).ToString();
            t.Find("PriceImage").gameObject.SetActive(true);
        }

        t = bikeToggles.transform.Find("Bike3/Background");
        if (!t.Find("Purchased").gameObject.activeSelf)
        {
            t.Find("PriceImage/Price").GetComponent<Text>().text = GaragePricing.GetPrice_Bike(BikeType.Bike3).ToString();
            t.Find("PriceImage").gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// For each child not yet marked Purchased, it looks up the price by the child's name and shows
    /// it. For example, a color toggle named "white" gets GetPrice("white") as its label.
    /// </summary>
    private void SetPrices(Transform t, Func<string, int> GetPrice)
    {
        for (var i = 0; i < t.childCount; i++)
        {
            var child = t.GetChild(i);
            if (!child.Find("Background/Purchased").gameObject.activeSelf)
            {
                child.Find("Background/PriceImage/Price").GetComponent<Text>().text = GetPrice(child.name).ToString();
                child.Find("Background/PriceImage").gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Rebuilds all garage state from UserData: the avatar, the bike view, the paint toggles, the
    /// axle and turbo switches, the upgrade displays, and the magnet and shield panels.
    /// </summary>
    public void OpenGarage()
    {
        if (garageCanvas.activeSelf)
        {
            // Something screwed up there, bail before we mess things up even more
            return;
        }

        // activate garage GUI
        garageCanvas.SetActive(true);

        // Runs before selectedAvatar is overwritten, because it finds the buttons to hide through
        // the old selection.
        DeactivateAvatarButtons();
        if (UserData.currentCharacter == "default")
        {
            selectedAvatar = "default";
            currentAvatar = "default";
        }
        else if (UserData.currentCharacter.Contains("female"))
        {
            selectedAvatar = "female";
            selectedAvatarType = UserData.currentCharacter.Remove(0, 6);
            currentAvatar = "female";
            currentAvatarType = selectedAvatarType;
        }
        else
        {
            selectedAvatar = "male";
            // Any name that is neither "default" nor female is treated as male, and its first four
            // characters are dropped.
            selectedAvatarType = UserData.currentCharacter.Remove(0, 4);
            currentAvatar = "male";
            currentAvatarType = selectedAvatarType;
        }

        currentDecal = UserData.currentDecal;
        currentColor = UserData.currentColor;

        // If UserData.currentBike matches none of the three names, currentBikeType keeps its
        // previous value.
        if (UserData.currentBike == "Bike1")
        {
            currentBikeType = BikeType.Bike1;
        }
        else if (UserData.currentBike == "Bike2")
        {
            currentBikeType = BikeType.Bike2;
        }
        else if (UserData.currentBike == "Bike3")
        {
            currentBikeType = BikeType.Bike3;
        }

        // Setting selected equal to current first makes ChangeBike skip its button cleanup and
        // take its current-bike branch, which copies currentColor and currentDecal into the
        // selected fields and loads the bike's data.
        selectedBikeType = currentBikeType;
        switch (currentBikeType)
        {
            case BikeType.Bike1:
                ChangeBike(0);
                break;

            case BikeType.Bike2:
                ChangeBike(1);
                break;

            case BikeType.Bike3:
                ChangeBike(2);
                break;
        }

        // These toggles are set after ChangeBike, because ChangeBike turns every color and decal
        // toggle of the shown group off.
        bikeToggles.transform.Find(currentBikeType.ToString()).GetComponent<Toggle>().isOn = true;
        avatarToggles.transform.Find("Mask/Image/" + UserData.currentCharacter).GetComponent<Toggle>().isOn = true;

        // GetDecalToggleGroup and GetColorToggleGroup pick the group from currentBikeType, which
        // has just been set.
        var toggles = GetDecalToggleGroup();
        toggles.SetAllTogglesOff();
        toggles.transform.Find("Content/" + currentDecal).GetComponent<Toggle>().isOn = true;

        toggles = GetColorToggleGroup();
        toggles.SetAllTogglesOff();
        toggles.transform.Find("Content/" + currentColor).GetComponent<Toggle>().isOn = true;

        // A missing key leaves the toggle as it is; only a stored 0 switches it off.
        if (PlayerPrefs.HasKey("AxleOn") && PlayerPrefs.GetInt("AxleOn") == 0)
        {
            axleExtensionToggle.isOn = false;
        }

        if (PlayerPrefs.HasKey("TurboOn") && PlayerPrefs.GetInt("TurboOn") == 0)
        {
            turboToggle.isOn = false;
        }

        // Called again after the axle toggle may have changed, because the axle length it applies
        // depends on axleExtensionToggle.isOn.
        GetSelectedBikeData();

        if (UserData.magnetUnlocked)
        {
            magnetLockedPanel.SetActive(false);
            coinsMagnetLevels[0].sprite = upgradedSprite;
            if (UserData.magnetUpgraded)
            {
                coinsMagnetLevels[1].sprite = upgradedSprite;
                coinMagnetUpgradeButton.interactable = false;
                magnetUpgradeText.text = "Upgraded";
            }
            else
            {
                // The magnet has one paid level, so its price takes no level argument.
                magnetUpgradeText.text = "Upgrade (" + GaragePricing.GetPrice_Magnet() + ")";
            }
        }

        // The shield count and pack prices are filled in only once shields are unlocked; until
        // then the locked panel stays visible.
        if (UserData.shieldUnlocked)
        {
            shieldLockedPanel.SetActive(false);
            shieldCountText.text = UserData.shieldCount.ToString();

            shieldPack5Text.text = "5 PACK (" + GaragePricing.GetPrice_Shield(5) + ")";
            shieldPack10Text.text = "10 PACK (" + GaragePricing.GetPrice_Shield(10) + ")";
        }
    }

    //opens avatar selection pages
    public void OpenAvatarSelect()
    {
        // Resets the preview to the applied avatar and ticks its toggle, so the panel always opens
        // on the character in use.
        characterSelectPanel.SetActive(true);
        characterSelectCloseButton.SetActive(true);
        avatarToggles.SetAllTogglesOff();

        selectedAvatar = currentAvatar;
        selectedAvatarType = currentAvatarType;
        avatarToggles.transform.Find("Mask/Image/" + UserData.currentCharacter).GetComponent<Toggle>().isOn = true;
    }

    /// <summary>
    /// Toggle handler. The deselected toggle also fires with isOn false, and the early return
    /// ignores that event, so only the toggle that turned on is handled.
    /// </summary>
    public void SelectCharacter(bool isOn)
    {
        if (!isOn || !avatarToggles.AnyTogglesOn())
        {
            return;
        }

        // Hides the buttons of the previous preview while selectedAvatar still names it.
        DeactivateAvatarButtons();

        // A ToggleGroup keeps at most one toggle on, so the first active toggle is the one just
        // chosen.
        var avatar = new List<Toggle>(avatarToggles.ActiveToggles())[0];

        if (avatar.name == "default")
        {
            SelectDefaultAvatar();
        }
        else if (avatar.name.Contains("female"))
        {
            SelectFemaleAvatar(avatar.name.Remove(0, 6));
        }
        else
        {
            SelectMaleAvatar(avatar.name.Remove(0, 4));
        }
    }

    //sets avatar(s) for each bike
    public void SelectDefaultAvatar()
    {
        // Returns early if default is already previewed. Default is never checked against
        // characterData; it only gets an Apply button when the player is not already using it.
        if (selectedAvatar == "default")
        {
            return;
        }

        // The index of the visible bike picks the matching default rider model.
        var bikeIndex = GetCurrentBike();
        selectedAvatar = "default";
        selectedAvatarType = null;

        if (UserData.currentCharacter != selectedAvatar)
        {
            avatarToggles.transform.Find("Mask/Image/default/Background/ApplyButton").gameObject.SetActive(true);
        }

        currentBikeView.transform.GetChild(0).GetComponent<BikeReferences>().SetCharacter(characterDefault[bikeIndex], "default", null);
    }

    /// <summary>
    /// bodyType is the suffix of the character name. The model receives it as "body" plus the
    /// suffix, for example "1" becomes "body1".
    /// </summary>
    public void SelectMaleAvatar(string bodyType)
    {
        var bikeIndex = GetCurrentBike();
        selectedAvatar = "male";
        selectedAvatarType = bodyType;

        // Must follow the two assignments above, because ActivateAvatarButton builds the character
        // name from them.
        ActivateAvatarButton();

        currentBikeView.transform.GetChild(0).GetComponent<BikeReferences>().SetCharacter(characterMale[bikeIndex], "male", "body" + bodyType);
    }

    public void SelectFemaleAvatar(string bodyType)
    {
        var bikeIndex = GetCurrentBike();
        selectedAvatar = "female";
        selectedAvatarType = bodyType;
        ActivateAvatarButton();

        currentBikeView.transform.GetChild(0).GetComponent<BikeReferences>().SetCharacter(characterFemale[bikeIndex], "female", "body" + bodyType);
    }

    //when these toggles are switched on or off, apply axle and turbo to current bike
    public void ToggleAxleExtension(bool enabled)
    {
        // Level 2 gets the 12 extension and level 1 gets the 6 extension. At level 0 the model is
        // left unchanged, but the preference is still saved as on.
        if (enabled)
        {
            PlayerPrefs.SetInt("AxleOn", 1);
            if (axleUpgradeCount == 2)
            {
                currentBikeView.GetComponentInChildren<BikeReferences>().SetAxle_12();
            }
            else if (axleUpgradeCount == 1)
            {
                currentBikeView.GetComponentInChildren<BikeReferences>().SetAxle_6();
            }
        }
        else
        {
            PlayerPrefs.SetInt("AxleOn", 0);
            currentBikeView.transform.GetChild(0).GetComponent<BikeReferences>().ResetAxle();
        }
    }

    /// <summary>
    /// Only saves the preference; the garage preview does not change with turbo.
    /// </summary>
    public void ToggleTurbo(bool enabled)
    {
        if (enabled)
        {
            PlayerPrefs.SetInt("TurboOn", 1);
        }
        else
        {
            PlayerPrefs.SetInt("TurboOn", 0);
        }
    }

    //checks whether current selected character is bought or not
    private void ActivateAvatarButton()
    {
        // Shows Purchase when the character is not owned, Apply when it is owned but not in use,
        // and no button when it is the character in use.
        string avatarName;
        if (selectedAvatar != "default")
        {
            avatarName = selectedAvatar + selectedAvatarType;
        }
        else
        {
            avatarName = selectedAvatar;
        }

        if (!UserData.characterData.Contains(avatarName))
        {
            avatarToggles.transform.Find("Mask/Image/" + avatarName + "/Background/PurchaseButton").gameObject.SetActive(true);
        }
        else if (UserData.currentCharacter != avatarName)
        {
            avatarToggles.transform.Find("Mask/Image/" + avatarName + "/Background/ApplyButton").gameObject.SetActive(true);
        }
    }

    //disables character bying and applying buttons
    private void DeactivateAvatarButtons()
    {
        // Null only before any avatar has been selected. This must run while selectedAvatar still
        // names the button set to hide.
        if (selectedAvatar != null)
        {
            string avatarName = selectedAvatar;
            if (selectedAvatar != "default")
            {
                avatarName += selectedAvatarType;
            }

            avatarToggles.transform.Find("Mask/Image/" + avatarName + "/Background/ApplyButton").gameObject.SetActive(false);
            avatarToggles.transform.Find("Mask/Image/" + avatarName + "/Background/PurchaseButton").gameObject.SetActive(false);
        }
    }

    //send user data to the server to buy selected character

    public void PurchaseAvatar()
    {
        // The coroutine reads selectedAvatar and selectedAvatarType again when it runs; only the
        // price is fixed here.
        var price = GaragePricing.GetPrice_Avatar(selectedAvatar + selectedAvatarType);
        OpenPurchaseDialog(price, "Purchase avatar for " + price + " coins?", _PurchaseAvatar);
    }

    void _PurchaseAvatar(int price)
    {
        StartCoroutine(_PurchaseAvatarCoroutine(price));
    }

    /// <summary>
    /// Posts the user id, avatar name and price with the session token header. Only a successful
    /// response with a true "result" changes local state.
    /// </summary>
    IEnumerator _PurchaseAvatarCoroutine(int price)
    {
        WWWForm form = new WWWForm();
        form.AddField("user_id", UserData.loginid);
        form.AddField("avatar_name", selectedAvatar + selectedAvatarType);
        form.AddField("coins", price);

        // The form's content-type headers are reused, with the token added next to them.
        Dictionary<string, string> headers = form.headers;
        byte[] rawData = form.data;

        headers["token"] = UserData.headerToken;

        WWW purchaseRequest = new WWW(ServiceURL.BuyAvatar, rawData, headers);
        garageLoader.SetActive(true);
        yield return purchaseRequest;

        garageLoader.SetActive(false);
        // A network error and a reply whose "result" is not true both end in the failure toast.
        var purchaseResponse = purchaseRequest.error == null ? SimpleJSON.JSON.Parse(purchaseRequest.text) : null;
        var result = purchaseResponse != null && purchaseResponse["result"].AsBool;

        if (result)
        {
            // Caches the server's player_prop JSON in PlayerPrefs under "property"; every
            // successful request in this class does the same.
            PlayerPrefs.SetString("property", purchaseResponse["player_prop"].ToString());

            purchaseMade = true;
            // Recording ownership lets ActivateAvatarButton show Apply instead of Purchase the
            // next time this avatar is selected.
            UserData.characterData.Add(selectedAvatar + selectedAvatarType);
            avatarToggles.transform.Find("Mask/Image/" + selectedAvatar + selectedAvatarType + "/Background/Purchased").gameObject.SetActive(true);
            avatarToggles.transform.Find("Mask/Image/" + selectedAvatar + selectedAvatarType + "/Background/ApplyButton").gameObject.SetActive(true);
            avatarToggles.transform.Find("Mask/Image/" + selectedAvatar + selectedAvatarType + "/Background/PurchaseButton").gameObject.SetActive(false);
            avatarToggles.transform.Find("Mask/Image/" + selectedAvatar + selectedAvatarType + "/Background/PriceImage").gameObject.SetActive(false);
            Coins = Coins - price;
        }
        else
        {
            ShowMessage("Purchse failed");
        }
    }

    // sets new avatar values to local and saves it as user save data 
    public void ConfirmAvatarChange()
    {
        // The local state and UserData switch at once, before the server replies. The reply only
        // refreshes the cached "property" on success.
        DeactivateAvatarButtons();
        currentAvatar = selectedAvatar;
        currentAvatarType = selectedAvatarType;
        UserData.currentCharacter = selectedAvatar + selectedAvatarType;
        avatarToggles.transform.Find("Mask/Image/" + selectedAvatar + selectedAvatarType + "/Background/ApplyButton").gameObject.SetActive(false);

        // String overload of StartCoroutine, so the string must match the coroutine's method name
        // exactly.
        StartCoroutine("_ConfirmAvatarCoroutine");
    }

    private IEnumerator _ConfirmAvatarCoroutine()
    {
        var form = new WWWForm();
        form.AddField("user_id", UserData.loginid);
        form.AddField("avatar_name", selectedAvatar + selectedAvatarType);

        var headers = form.headers;
        var rawData = form.data;

        headers["token"] = UserData.headerToken;

        var applyRequest = new WWW(ServiceURL.ApplyAvatar, rawData, headers);
        yield return applyRequest;

        var applyResponse = applyRequest.error == null ? SimpleJSON.JSON.Parse(applyRequest.text) : null;
        var result = applyResponse != null && applyResponse["result"].AsBool;

        if (result)
        {
            PlayerPrefs.SetString("property", applyResponse["player_prop"].ToString());
        }
    }

    //closes character selection panel without applying new data
    public void CloseAvatarChange()
    {
        // Puts the applied rider back on the bike model, dropping any preview. For default,
        // currentAvatarType is null, matching what SelectDefaultAvatar passes.
        var bikeIndex = GetCurrentBike();

        DeactivateAvatarButtons();
        selectedAvatar = currentAvatar;
        selectedAvatarType = currentAvatarType;

        // Branches on selectedAvatar, which now equals currentAvatar.
        if (selectedAvatar == "default")
        {
            currentBikeView.transform.GetChild(0).GetComponent<BikeReferences>().SetCharacter(characterDefault[bikeIndex], currentAvatar, currentAvatarType);
        }
        else if (selectedAvatar == "male")
        {
            currentBikeView.transform.GetChild(0).GetComponent<BikeReferences>().SetCharacter(characterMale[bikeIndex], currentAvatar, "body" + currentAvatarType);
        }
        else
        {
            currentBikeView.transform.GetChild(0).GetComponent<BikeReferences>().SetCharacter(characterFemale[bikeIndex], currentAvatar, "body" + currentAvatarType);
        }

        characterSelectPanel.SetActive(false);
        characterSelectCloseButton.SetActive(false);
        CheckShowAd();
    }

    //finds current biketype from bike view
    private int GetCurrentBike()
    {
        // Falls back to index 0 when currentBikeView is not in bikeViews, for example while it is
        // still null before the first ChangeBike.
        var bikeIndex = 0;
        for (var i = 0; i < bikeViews.Length; i++)    //finds current bike index
        {
            if (currentBikeView == bikeViews[i])
            {
                bikeIndex = i;
                break;
            }
        }

        return bikeIndex;
    }

    //--------------  BIKE -----------------

    //open bike selection
    public void OpenBikeSelect()
    {
        // Opens with the applied bike ticked, whatever was previewed before.
        bikeSelectPanel.SetActive(true);
        bikeSelectCloseButton.SetActive(true);
        bikeToggles.SetAllTogglesOff();
        bikeToggles.transform.Find(currentBikeType.ToString()).GetComponent<Toggle>().isOn = true;
    }

    //change bike views
    public void ChangeBike(int i)
    {
        // Hides the Apply or Purchase button of the bike previewed before. When the applied bike
        // was the one previewed, its buttons were never shown and the step is skipped.
        if (selectedBikeType != currentBikeType)
        {
            bikeToggles.transform.Find(selectedBikeType + "/Background/ApplyButton").gameObject.SetActive(false);
            bikeToggles.transform.Find(selectedBikeType + "/Background/PurchaseButton").gameObject.SetActive(false);
        }

        // i must be 0, 1 or 2, matching bikeViews and the character arrays. Each case shows only
        // that bike's model and its paint groups, with their toggles off.
        switch (i)
        {
            case 0:
                selectedBikeType = BikeType.Bike1;
                colorToggles_Bike1.gameObject.SetActive(true);
                colorToggles_Bike2.gameObject.SetActive(false);
                colorToggles_Bike3.gameObject.SetActive(false);
                decalToggles_Bike1.gameObject.SetActive(true);
                decalToggles_Bike2.gameObject.SetActive(false);
                decalToggles_Bike3.gameObject.SetActive(false);
                colorToggles_Bike1.SetAllTogglesOff();
                decalToggles_Bike1.SetAllTogglesOff();
                bikeViews[0].SetActive(true);
                bikeViews[1].SetActive(false);
                bikeViews[2].SetActive(false);

                break;

            case 1:
                selectedBikeType = BikeType.Bike2;
                colorToggles_Bike1.gameObject.SetActive(false);
                colorToggles_Bike2.gameObject.SetActive(true);
                colorToggles_Bike3.gameObject.SetActive(false);
                decalToggles_Bike1.gameObject.SetActive(false);
                decalToggles_Bike2.gameObject.SetActive(true);
                decalToggles_Bike3.gameObject.SetActive(false);
                colorToggles_Bike2.SetAllTogglesOff();
                decalToggles_Bike2.SetAllTogglesOff();
                bikeViews[0].SetActive(false);
                bikeViews[1].SetActive(true);
                bikeViews[2].SetActive(false);

                break;

            case 2:
                selectedBikeType = BikeType.Bike3;
                colorToggles_Bike1.gameObject.SetActive(false);
                colorToggles_Bike2.gameObject.SetActive(false);
                colorToggles_Bike3.gameObject.SetActive(true);
                decalToggles_Bike1.gameObject.SetActive(false);
                decalToggles_Bike2.gameObject.SetActive(false);
                decalToggles_Bike3.gameObject.SetActive(true);
                colorToggles_Bike3.SetAllTogglesOff();
                decalToggles_Bike3.SetAllTogglesOff();
                bikeViews[0].SetActive(false);
                bikeViews[1].SetActive(false);
                bikeViews[2].SetActive(true);

                break;
        }

        currentBikeView = bikeViews[i];

        // Previewing the applied bike shows its applied color and decal.
        if (selectedBikeType == currentBikeType)
        {
            selectedColor = currentColor;
            selectedDecal = currentDecal;
            GetSelectedBikeData();
        }
        else
        {
            // Ownership means having an entry in UserData.bikeData. An owned bike gets an Apply
            // button and its data loaded; an unowned bike gets a Purchase button and skips
            // GetSelectedBikeData, which needs an entry to exist.
            var bikeData = UserData.bikeData.Find(x => Convert.ToString(x["bikeType"]) == selectedBikeType.ToString());
            if (bikeData != null)
            {
                bikeToggles.transform.Find(selectedBikeType + "/Background/ApplyButton").gameObject.SetActive(true);
                GetSelectedBikeData();
            }
            else
            {
                bikeToggles.transform.Find(selectedBikeType + "/Background/PurchaseButton").gameObject.SetActive(true);
            }

            // Any bike other than the applied one is previewed in fixed starting paint: Bike1
            // "red"/"10", Bike2 "white"/"1", Bike3 "white"/"9". _PurchaseBike records these same
            // values for a new bike.
            switch (i)
            {
                case 0:
                    selectedColor = "red";
                    selectedDecal = "10";
                    break;

                case 1:
                    selectedColor = "white";
                    selectedDecal = "1";
                    break;

                case 2:
                    selectedColor = "white";
                    selectedDecal = "9";
                    break;
            }
        }

        // Repaints the visible model with the values just chosen.
        currentBikeView.transform.GetChild(0).GetComponent<BikeModifier>().SetBike(selectedBikeType, selectedColor, selectedDecal);

        // Re-seats the applied rider using index i, so the character model belongs to the bike now
        // shown.
        switch (currentAvatar)
        {
            case "default":
                currentBikeView.transform.GetChild(0).GetComponent<BikeReferences>().SetCharacter(characterDefault[i], currentAvatar, null);
                break;
            case "male":
                currentBikeView.transform.GetChild(0).GetComponent<BikeReferences>().SetCharacter(characterMale[i], currentAvatar, "body" + currentAvatarType);
                break;
            case "female":
                currentBikeView.transform.GetChild(0).GetComponent<BikeReferences>().SetCharacter(characterFemale[i], currentAvatar, "body" + currentAvatarType);
                break;
        }
    }

    public void PurchaseBike()
    {
        var price = GaragePricing.GetPrice_Bike(selectedBikeType);
        OpenPurchaseDialog(price, "Purchase bike for " + price + " coins?", _PurchaseBike);
    }

    /// <summary>
    /// Builds the bike_property JSON by string concatenation: the bike price goes in "buy_coin",
    /// the starting color and decal are recorded at cost "0", and turbo and axle start at level
    /// "0".
    /// </summary>
    void _PurchaseBike(int price)
    {
        var bikeProperty = "{\"bike_name\":\""
            + selectedBikeType.ToString()
            + "\",\"buy_coin\":\""
            + price
            + "\",\"bike_property\":[{ \"prop_name\": \"color\", \"prop_value\": \""
            + selectedColor
            + "\", \"buy_coins\": \"0\" },{ \"prop_name\": \"decal\", \"prop_value\": \""
            + selectedDecal
            + "\", \"buy_coins\": \"0\" },{ \"prop_name\": \"turbo\", \"prop_value\": \"0\", \"buy_coins\": \"0\" },{ \"prop_name\": \"axle\", \"prop_value\": \"0\", \"buy_coins\": \"0\" }]}";

        // Runs only after a true server result. It adds a bikeData entry shaped the way
        // MarkPurchasedItems and GetSelectedBikeData read it, then updates the markers and coins.
        StartCoroutine(__PurchaseBikeCoroutine(bikeProperty, () =>
        {
            var dropDict = new Dictionary<string, object>();
            var t_colorList = new List<string> { selectedColor };
            var t_decalList = new List<string> { selectedDecal };
            dropDict.Add("bikeType", selectedBikeType.ToString());
            dropDict.Add("colors", t_colorList);
            dropDict.Add("decals", t_decalList);
            dropDict.Add("axle", 0);
            dropDict.Add("turbo", 0);
            UserData.bikeData.Add(dropDict);

            bikeToggles.transform.Find(selectedBikeType + "/Background/Purchased").gameObject.SetActive(true);
            bikeToggles.transform.Find(selectedBikeType + "/Background/ApplyButton").gameObject.SetActive(true);
            bikeToggles.transform.Find(selectedBikeType + "/Background/PurchaseButton").gameObject.SetActive(false);
            bikeToggles.transform.Find(selectedBikeType + "/Background/PriceImage").gameObject.SetActive(false);
            Coins = Coins - price;
        }));
    }

    /// <summary>
    /// Shared by the bike, decal, color, turbo and axle purchases, which all post a bike_property
    /// JSON to ServiceURL.BuyBike. The callback holds each caller's local bookkeeping and runs only
    /// when "result" is true.
    /// </summary>
    IEnumerator __PurchaseBikeCoroutine(string bike_property, Action callback)
    {
        var form = new WWWForm();
        form.AddField("user_id", UserData.loginid);
        form.AddField("bike_property", bike_property);

        var headers = form.headers;
        var rawData = form.data;

        headers["token"] = UserData.headerToken;

        var purchaseRequest = new WWW(ServiceURL.BuyBike, rawData, headers);
        garageLoader.SetActive(true);
        yield return purchaseRequest;

        garageLoader.SetActive(false);
        var purchaseResponse = purchaseRequest.error == null ? SimpleJSON.JSON.Parse(purchaseRequest.text) : null;
        var result = purchaseResponse != null && purchaseResponse["result"].AsBool;

        if (result)
        {
            PlayerPrefs.SetString("property", purchaseResponse["player_prop"].ToString());
            purchaseMade = true;
            callback();

        }
        else
        {
            ShowMessage("Purchse failed");
        }
    }

    //when confirm is pressed bike data is applied
    public void ConfirmBikeChange()
    {
        // Apply is only offered for owned bikes. The selection is committed locally and to
        // UserData before the request, and the callback passed along is empty.
        currentBikeType = selectedBikeType;
        currentColor = selectedColor;
        currentDecal = selectedDecal;
        UserData.currentBike = selectedBikeType.ToString();
        UserData.currentColor = currentColor;
        UserData.currentDecal = currentDecal;
        bikeToggles.transform.Find(currentBikeType + "/Background/ApplyButton").gameObject.SetActive(false);
        // The apply request always carries both the color and the decal of the bike being applied.
        var bikeProperty = "{\"bike_name\":\"" + currentBikeType + "\",\"apply_property\":[{ \"prop_name\": \"color\", \"prop_value\": \"" + currentColor + "\"},{ \"prop_name\": \"decal\", \"prop_value\": \"" + currentDecal + "\"}]}";

        StartCoroutine(_ConfirmBikeCoroutine(bikeProperty, () =>
        {
        }));

        // Reloads the upgrade display and hides paint buttons for the newly applied bike.
        GetSelectedBikeData();
    }

    IEnumerator _ConfirmBikeCoroutine(string bike_property, Action callback)
    {
        var form = new WWWForm();
        form.AddField("user_id", UserData.loginid);
        form.AddField("bike_property", bike_property);

        var headers = form.headers;
        var rawData = form.data;

        headers["token"] = UserData.headerToken;

        var applyRequest = new WWW(ServiceURL.ApplyBike, rawData, headers);
        yield return applyRequest;

        var applyResponse = applyRequest.error == null ? SimpleJSON.JSON.Parse(applyRequest.text) : null;
        var result = applyResponse != null && applyResponse["result"].AsBool;

        if (result)
        {
            PlayerPrefs.SetString("property", applyResponse["player_prop"].ToString());
        }
    }

    //current bike data is saved to local variables using current prefences before changes
    public void GetSelectedBikeData()
    {
        // Needs a bikeData entry for selectedBikeType; Find returns null otherwise and the indexer
        // below would throw. This is why ChangeBike skips this call for unowned bikes.
        var bikeData = UserData.bikeData.Find(x => Convert.ToString(x["bikeType"]) == selectedBikeType.ToString());
        unlockedColors = (List<string>)bikeData["colors"];
        unlockedDecals = (List<string>)bikeData["decals"];

        // A missing key counts as level 0. The unboxing cast requires the stored value to be an
        // int.
        if (bikeData.ContainsKey("axle"))
        {
            axleUpgradeCount = (int)bikeData["axle"];
        }
        else
        {
            axleUpgradeCount = 0;
        }

        if (bikeData.ContainsKey("turbo"))
        {
            turboUpgradeCount = (int)bikeData["turbo"];
        }
        else
        {
            turboUpgradeCount = 0;
        }

        var maxAccelration = Convert.ToSingle(BikePropertyManager.Instance.ReadBikeProperty(selectedBikeType.ToString(), "MaxAcceleration"));
        var topSpeed = Convert.ToSingle(BikePropertyManager.Instance.ReadBikeProperty(selectedBikeType.ToString(), "TopSpeed"));

        // Level 0 greys both images and prices level 1. Level 1 lights the first image, prices
        // level 2 and fits the 6 extension if the toggle is on. Level 2 or more lights both
        // images, disables the button and fits the 12 extension if the toggle is on.
        if (axleUpgradeCount > 0)
        {
            axleExtensionLevels[0].sprite = upgradedSprite;
            if (axleUpgradeCount > 1)
            {
                axleUpgradeText.text = "Upgraded";
                axleExtensionLevels[1].sprite = upgradedSprite;
                axleExtensionUpgradeButton.interactable = false;
                if (axleExtensionToggle.isOn)
                {
                    currentBikeView.GetComponentInChildren<BikeReferences>().SetAxle_12();
                }
                else
                {
                    currentBikeView.GetComponentInChildren<BikeReferences>().ResetAxle();
                }
            }
            else
            {
                axleUpgradeText.text = "Upgrade (" + GaragePricing.GetPrice_Axle(2) + ")";
                axleExtensionLevels[1].sprite = notUpgradedSprite;
                axleExtensionUpgradeButton.interactable = true;
                if (axleExtensionToggle.isOn)
                {
                    currentBikeView.GetComponentInChildren<BikeReferences>().SetAxle_6();
                }
                else
                {
                    currentBikeView.GetComponentInChildren<BikeReferences>().ResetAxle();
                }
            }
        }
        else
        {
            axleExtensionLevels[0].sprite = notUpgradedSprite;
            axleExtensionLevels[1].sprite = notUpgradedSprite;
            axleExtensionUpgradeButton.interactable = true;
            axleUpgradeText.text = "Upgrade (" + GaragePricing.GetPrice_Axle(1) + ")";
        }

        // The turbo display follows the same steps as the axle display, without changing the
        // model.
        if (turboUpgradeCount > 0)
        {
            turboLevels[0].sprite = upgradedSprite;
            if (turboUpgradeCount > 1)
            {
                turboUpgradeText.text = "Upgraded";

                maxAccelration *= 1.6f;

                turboLevels[1].sprite = upgradedSprite;
                turboUpgradeButton.interactable = false;
            }
            else
            {
                turboUpgradeText.text = "Upgrade (" + GaragePricing.GetPrice_Turbo(2) + ")";

                maxAccelration *= 1.3f;

                turboLevels[1].sprite = notUpgradedSprite;
                turboUpgradeButton.interactable = true;
            }
        }
        else
        {
            turboLevels[0].sprite = notUpgradedSprite;
            turboLevels[1].sprite = notUpgradedSprite;
            turboUpgradeButton.interactable = true;
            turboUpgradeText.text = "Upgrade (" + GaragePricing.GetPrice_Turbo(1) + ")";
        }

        // Hides paint buttons for whatever selectedColor and selectedDecal name, looked up in the
        // groups for currentBikeType.
        DeactivateColorButtons();
        DeactivateDecalButtons();
    }

    /// <summary>
    /// If another bike was being previewed, ChangeBike brings back the applied one, which also
    /// resets the selected paint to the applied paint.
    /// </summary>
    public void CloseBikeChange()
    {
        if (selectedBikeType != currentBikeType)
        {
            switch (currentBikeType)
            {
                case BikeType.Bike1:
                    ChangeBike(0);
                    break;

                case BikeType.Bike2:
                    ChangeBike(1);
                    break;

                case BikeType.Bike3:
                    ChangeBike(2);
                    break;
            }
        }

        bikeSelectPanel.SetActive(false);
        bikeSelectCloseButton.SetActive(false);

        GetSelectedBikeData();
        CheckShowAd();

    }

    //--------------  PAINT -----------------

    //changes decals and calls BikeModifier to apply the values
    public void ChangeDecal(string decal)
    {
        // Hides the buttons of the previous decal while selectedDecal still names it. The applied
        // decal gets no button, an owned one gets Apply, and any other gets Purchase.
        DeactivateDecalButtons();

        if (decal != currentDecal)
        {
            if (unlockedDecals.Contains(decal))
            {
                GetDecalToggleGroup().transform.Find("Content/" + decal + "/Background/ApplyButton").gameObject.SetActive(true);
            }
            else
            {
                GetDecalToggleGroup().transform.Find("Content/" + decal + "/Background/PurchaseButton").gameObject.SetActive(true);
            }
        }
        selectedDecal = decal;
        // Paint previews use currentBikeType, because the paint panel only edits the applied bike.
        currentBikeView.transform.GetChild(0).GetComponent<BikeModifier>().SetBike(currentBikeType, selectedColor, selectedDecal);
    }

    //changes colors and calls BikeModifier to apply the values
    public void ChangeBikeColor(string color)
    {
        // Follows the same button steps as ChangeDecal, for colors.
        DeactivateColorButtons();
        if (color != currentColor)
        {
            if (unlockedColors.Contains(color))
            {
                GetColorToggleGroup().transform.Find("Content/" + color + "/Background/ApplyButton").gameObject.SetActive(true);
            }
            else
            {
                GetColorToggleGroup().transform.Find("Content/" + color + "/Background/PurchaseButton").gameObject.SetActive(true);
            }
        }
        selectedColor = color;
        currentBikeView.transform.GetChild(0).GetComponent<BikeModifier>().SetBike(currentBikeType, selectedColor, selectedDecal);
    }

    private void DeactivateColorButtons()
    {
        if (selectedColor != null)
        {
            GetColorToggleGroup().transform.Find("Content/" + selectedColor + "/Background/ApplyButton").gameObject.SetActive(false);
            GetColorToggleGroup().transform.Find("Content/" + selectedColor + "/Background/PurchaseButton").gameObject.SetActive(false);
        }
    }

    private void DeactivateDecalButtons()
    {
        if (selectedDecal != null)
        {
            GetDecalToggleGroup().transform.Find("Content/" + selectedDecal + "/Background/ApplyButton").gameObject.SetActive(false);
            GetDecalToggleGroup().transform.Find("Content/" + selectedDecal + "/Background/PurchaseButton").gameObject.SetActive(false);
        }
    }

    //returns current colour toggle group
    private ToggleGroup GetColorToggleGroup()
    {
        // Falls back to the Bike1 group if currentBikeType is none of the three cases.
        switch (currentBikeType)
        {
            case BikeType.Bike1:
                return colorToggles_Bike1;

            case BikeType.Bike2:
                return colorToggles_Bike2;

            case BikeType.Bike3:
                return colorToggles_Bike3;
        }

        return colorToggles_Bike1;
    }

    //returns current decal toggle group
    private ToggleGroup GetDecalToggleGroup()
    {
        switch (currentBikeType)
        {
            case BikeType.Bike1:
                return decalToggles_Bike1;

            case BikeType.Bike2:
                return decalToggles_Bike2;

            case BikeType.Bike3:
                return decalToggles_Bike3;
        }

        return decalToggles_Bike1;
    }

    //send user data to the server to buy selected decal(s)
    public void PurchaseDecal()
    {
        // The price depends on the decal name alone, not on the bike.
        var price = GaragePricing.GetPrice_Decal(selectedDecal);
        OpenPurchaseDialog(price, "Purchase decal for " + price + " coins?", _PurchaseDecal);
    }

    void _PurchaseDecal(int price)
    {
        // The decal price travels on the decal entry and "buy_coin" is 0, while the color is sent
        // as the applied color at cost 0.
        var bikeProperty = "{\"bike_name\":\""
            + currentBikeType.ToString()
            + "\",\"buy_coin\":\"0\",\"bike_property\":[{ \"prop_name\": \"color\", \"prop_value\": \""
            + currentColor
            + "\", \"buy_coins\": \"0\" },{ \"prop_name\": \"decal\", \"prop_value\": \""
            + selectedDecal
            + "\", \"buy_coins\": \""
            + price
            + "\" }]}";

        StartCoroutine(__PurchaseBikeCoroutine(bikeProperty, () =>
        {
            // Stores the grown unlocked list on the applied bike's entry, so later ownership
            // checks and GetSelectedBikeData see the new decal.
            var bikeData = UserData.bikeData.Find(x => Convert.ToString(x["bikeType"]) == currentBikeType.ToString());
            unlockedDecals.Add(selectedDecal);
            bikeData["decals"] = unlockedDecals;

            var toggles = GetDecalToggleGroup().transform;
            toggles.Find("Content/" + selectedDecal + "/Background/Purchased").gameObject.SetActive(true);
            toggles.Find("Content/" + selectedDecal + "/Background/ApplyButton").gameObject.SetActive(true);
            toggles.Find("Content/" + selectedDecal + "/Background/PurchaseButton").gameObject.SetActive(false);
            toggles.Find("Content/" + selectedDecal + "/Background/PriceImage").gameObject.SetActive(false);

            Coins = Coins - price;
        }));
    }

    //send user data to the server to buy selected color(s)
    public void PurchaseColor()
    {
        var price = GaragePricing.GetPrice_Color(selectedColor);
        OpenPurchaseDialog(price, "Purchase color for " + price + " coins?", _PurchaseColor);
    }

    void _PurchaseColor(int price)
    {
        // Mirror of the decal purchase: the price travels on the color entry and the applied decal
        // is sent at cost 0.
        var bikeProperty = "{\"bike_name\":\""
            + currentBikeType.ToString()
            + "\",\"buy_coin\":\"0\",\"bike_property\":[{ \"prop_name\": \"color\", \"prop_value\": \""
            + selectedColor
            + "\", \"buy_coins\": \""
            + price
            + "\" },{ \"prop_name\": \"decal\", \"prop_value\": \""
            + currentDecal
            + "\", \"buy_coins\": \"0\" }]}";

        StartCoroutine(__PurchaseBikeCoroutine(bikeProperty, () =>
        {
            var bikeData = UserData.bikeData.Find(x => Convert.ToString(x["bikeType"]) == currentBikeType.ToString());
            unlockedColors.Add(selectedColor);
            bikeData["colors"] = unlockedColors;

            var toggles = GetColorToggleGroup().transform;
            toggles.Find("Content/" + selectedColor + "/Background/Purchased").gameObject.SetActive(true);
            toggles.Find("Content/" + selectedColor + "/Background/ApplyButton").gameObject.SetActive(true);
            toggles.Find("Content/" + selectedColor + "/Background/PurchaseButton").gameObject.SetActive(false);
            toggles.Find("Content/" + selectedColor + "/Background/PriceImage").gameObject.SetActive(false);

            Coins = Coins - price;
        }));
    }

    //sets new decal values to local and prepares for save (which will be send to player props)
    public void ConfirmDecal()
    {
        // Commits locally and to UserData before the request. The apply JSON sends the color
        // together with the decal, as ConfirmBikeChange does.
        currentDecal = selectedDecal;
        UserData.currentDecal = currentDecal;
        GetDecalToggleGroup().transform.Find("Content/" + selectedDecal + "/Background/ApplyButton").gameObject.SetActive(false);
        var bikeProperty = "{\"bike_name\":\"" + currentBikeType.ToString() + "\",\"apply_property\":[{ \"prop_name\": \"color\", \"prop_value\": \"" + currentColor + "\"},{ \"prop_name\": \"decal\", \"prop_value\": \"" + currentDecal + "\"}]}";
        StartCoroutine(_ConfirmBikeCoroutine(bikeProperty, () =>
        {
        }));
    }

    //sets new colors values to local and prepares for save (which will be send to player props)
    public void ConfirmBikeColor()
    {
        currentColor = selectedColor;
        UserData.currentColor = currentColor;
        GetColorToggleGroup().transform.Find("Content/" + currentColor + "/Background/ApplyButton").gameObject.SetActive(false);
        var bikeProperty = "{\"bike_name\":\"" + currentBikeType.ToString() + "\",\"apply_property\":[{ \"prop_name\": \"color\", \"prop_value\": \"" + currentColor + "\"},{ \"prop_name\": \"decal\", \"prop_value\": \"" + currentDecal + "\"}]}";
        StartCoroutine(_ConfirmBikeCoroutine(bikeProperty, () =>
        {
        }));
    }

    public void OpenPaintPanel()
    {
        // Hides buttons left from a previous visit while the selected fields still name them, and
        // only then resets the selection to the applied paint.
        DeactivateColorButtons();
        DeactivateDecalButtons();
        selectedColor = currentColor;
        selectedDecal = currentDecal;
        paintPanel.SetActive(true);
        paintCloseButton.SetActive(true);

        var toggles = GetDecalToggleGroup();
        toggles.SetAllTogglesOff();
        toggles.transform.Find("Content/" + currentDecal).GetComponent<Toggle>().isOn = true;

        toggles = GetColorToggleGroup();
        toggles.SetAllTogglesOff();
        toggles.transform.Find("Content/" + currentColor).GetComponent<Toggle>().isOn = true;
    }

    /// <summary>
    /// Only the toggles are put back to the applied paint here. selectedColor and selectedDecal are
    /// left as they are until the next OpenPaintPanel resets them.
    /// </summary>
    public void ClosePaintPanel()
    {
        if (currentColor != selectedColor)
        {
            var toggles = GetColorToggleGroup();
            toggles.SetAllTogglesOff();
            toggles.transform.Find("Content/" + currentColor).GetComponent<Toggle>().isOn = true;
        }

        if (currentDecal != selectedDecal)
        {
            var toggles = GetDecalToggleGroup();
            toggles.SetAllTogglesOff();
            toggles.transform.Find("Content/" + currentDecal).GetComponent<Toggle>().isOn = true;
        }

        paintPanel.SetActive(false);
        paintCloseButton.SetActive(false);
        CheckShowAd();
    }

    //--------------  UPGRADE -----------------

    //open upgrade panel
    public void OpenUpgradePanel()
    {
        upgradePanel.SetActive(true);
        upgradeCloseButton.SetActive(true);
    }

    //close upgrade panel
    public void CloseUpgradePanel()
    {
        upgradePanel.SetActive(false);
        upgradeCloseButton.SetActive(false);
        CheckShowAd();
    }

    //send data to the server to buy current upgrade level
    public void UpgradeTurbo()
    {
        // Buys the next level. For example, at turboUpgradeCount 1 it asks GetPrice_Turbo(2) and
        // the text says "level 2". GetSelectedBikeData disables the button at level 2.
        var price = GaragePricing.GetPrice_Turbo(turboUpgradeCount + 1);
        OpenPurchaseDialog(price, "Upgrade turbo to level " + (turboUpgradeCount + 1) + " for " + price + " coins?", _UpgradeTurbo);
    }

    void _UpgradeTurbo(int price)
    {
        // prop_value is the level being bought, not the number of levels added.
        var bikeProperty = "{\"bike_name\":\"" + currentBikeType.ToString() + "\",\"buy_coin\":\"0\",\"bike_property\":[{ \"prop_name\": \"turbo\", \"prop_value\": \"" + (turboUpgradeCount + 1) + "\", \"buy_coins\": \"" + price + "\" }]}";
        StartCoroutine(__PurchaseBikeCoroutine(bikeProperty, () =>
        {
            var bikeData = UserData.bikeData.Find(x => Convert.ToString(x["bikeType"]) == currentBikeType.ToString());
            // The level is raised only after the server accepts the purchase.
            turboUpgradeCount++;

            // Adds the key when the entry lacks it; GetSelectedBikeData reads a missing key as
            // level 0.
            if (bikeData.ContainsKey("turbo"))
            {
                bikeData["turbo"] = turboUpgradeCount;
            }
            else
            {
                bikeData.Add("turbo", turboUpgradeCount);
            }

            // Reaching level 1 lights the first image and prices level 2; any higher level lights
            // the second image and disables the button.
            if (turboUpgradeCount == 1)
            {
                turboLevels[0].sprite = upgradedSprite;
                turboUpgradeText.text = "Upgrade (" + GaragePricing.GetPrice_Turbo(2) + ")";
            }
            else
            {
                turboLevels[1].sprite = upgradedSprite;
                turboUpgradeText.text = "Upgraded";
                turboUpgradeButton.interactable = false;
            }

            Coins = Coins - price;
        }));
    }

    //send data to the server to buy current upgrade level
    public void UpgradeAxleExtension()
    {
        // Works like UpgradeTurbo, but for the axle level.
        var price = GaragePricing.GetPrice_Axle(axleUpgradeCount + 1);
        OpenPurchaseDialog(price, "Upgrade swingarm extension to level " + (axleUpgradeCount + 1) + " for " + price + " coins?", _UpgradeAxleExtension);
    }

    void _UpgradeAxleExtension(int price)
    {
        var bikeProperty = "{\"bike_name\":\"" + currentBikeType.ToString() + "\",\"buy_coin\":\"0\",\"bike_property\":[{ \"prop_name\": \"axle\", \"prop_value\": \"" + (axleUpgradeCount + 1) + "\", \"buy_coins\": \"" + price + "\" }]}";
        StartCoroutine(__PurchaseBikeCoroutine(bikeProperty, () =>
        {
            var bikeData = UserData.bikeData.Find(x => Convert.ToString(x["bikeType"]) == currentBikeType.ToString());
            axleUpgradeCount++;

            if (bikeData.ContainsKey("axle"))
            {
                bikeData["axle"] = axleUpgradeCount;
            }
            else
            {
                bikeData.Add("axle", axleUpgradeCount);
            }

            if (axleUpgradeCount == 1)
            {
                axleExtensionLevels[0].sprite = upgradedSprite;
                axleUpgradeText.text = "Upgrade (" + GaragePricing.GetPrice_Axle(2) + ")";
                // Fits the new length on the shown model directly, whatever the axle toggle shows.
                currentBikeView.GetComponentInChildren<BikeReferences>().SetAxle_6();
            }
            else
            {
                axleExtensionLevels[1].sprite = upgradedSprite;
                axleExtensionUpgradeButton.interactable = false;
                axleUpgradeText.text = "Upgraded";
                currentBikeView.GetComponentInChildren<BikeReferences>().SetAxle_12();
            }

            Coins = Coins - price;
        }));
    }

    //send data to the server to buy magnet upgrade
    public void UpgradeCoinMagnet()
    {
        var price = GaragePricing.GetPrice_Magnet();

        OpenPurchaseDialog(price, "Upgrade coin magnet timer by 20 seconds for " + price + " coins?", _UpgradeCoinMagnet);
    }

    void _UpgradeCoinMagnet(int price)
    {
        StartCoroutine(MagnetUnlockRequest(price));
    }

    /// <summary>
    /// Posts the price to ServiceURL.CollectMagnet. On a true result it sets
    /// UserData.magnetUpgraded, deducts the coins and locks the upgrade button.
    /// </summary>
    IEnumerator MagnetUnlockRequest(int price)
    {
        var form = new WWWForm();
        form.AddField("user_id", UserData.loginid);
        form.AddField("coins", price);

        var headers = form.headers;
        var rawData = form.data;
        headers["token"] = UserData.headerToken;

        var unlockRequest = new WWW(ServiceURL.CollectMagnet, rawData, headers);
        yield return unlockRequest;

        // Switches off the loader that InternetCheck_Purchase turned on.
        garageLoader.SetActive(false);

        var unlockResponse = unlockRequest.error == null ? SimpleJSON.JSON.Parse(unlockRequest.text) : null;
        var result = unlockResponse != null && unlockResponse["result"].AsBool;

        if (result)
        {
            PlayerPrefs.SetString("property", unlockResponse["player_prop"].ToString());
            purchaseMade = true;
            UserData.magnetUpgraded = true;
            Coins = Coins - price;
            coinsMagnetLevels[1].sprite = upgradedSprite;
            magnetUpgradeText.text = "Upgraded";
            coinMagnetUpgradeButton.interactable = false;
        }
    }

    //send data to the server to buy selected shield package
    public void PurchaseShield_Pack5()
    {
        var price = GaragePricing.GetPrice_Shield(5);
        OpenPurchaseDialog(price, "Buy 5 shields for " + price + " coins?", _PurchaseShield_Pack5);
    }

    void _PurchaseShield_Pack5(int price)
    {
        StartCoroutine(PurchaseShieldCoroutine(5, price));
    }

    //send data to the server to buy selected shield package
    public void PurchaseShield_Pack10()
    {
        var price = GaragePricing.GetPrice_Shield(10);
        OpenPurchaseDialog(price, "Buy 10 shields for " + price + " coins?", _PurchaseShield_Pack10);
    }

    void _PurchaseShield_Pack10(int price)
    {
        StartCoroutine(PurchaseShieldCoroutine(10, price));
    }

    /// <summary>
    /// Shared by both pack sizes. count goes to the server as "no_shield" and is added to the local
    /// shield total only when the server accepts.
    /// </summary>
    IEnumerator PurchaseShieldCoroutine(int count, int price)
    {
        var form = new WWWForm();
        form.AddField("user_id", UserData.loginid);
        form.AddField("no_shield", count);
        form.AddField("coins", price);

        var headers = form.headers;
        var rawData = form.data;
        headers["token"] = UserData.headerToken;

        var shieldRequest = new WWW(ServiceURL.AddShields, rawData, headers);
        garageLoader.SetActive(true);
        yield return shieldRequest;

        garageLoader.SetActive(false);

        var shieldResponse = shieldRequest.error == null ? SimpleJSON.JSON.Parse(shieldRequest.text) : null;
        var result = shieldResponse != null && shieldResponse["result"].AsBool;

        if (result)
        {
            PlayerPrefs.SetString("property", shieldResponse["player_prop"].ToString());
            purchaseMade = true;
            Coins = Coins - price;
            UserData.shieldCount += count;
            shieldCountText.text = UserData.shieldCount.ToString();
        }
        else
        {
            ShowMessage("Purchase failed");
        }
    }

    //--------------  BUY COINS -----------------

    //open buy coins panel
    public void OpenBuyCoinsPanel()
    {
        buyCoinsPanel.SetActive(true);
    }

    //close buy coins panel
    public void CloseBuyCoinsPanel()
    {
        buyCoinsPanel.SetActive(false);
        CheckShowAd();
    }

    /// <summary>
    /// Callable from outside, for example by InternetCheck_Purchase and the purchase coroutines
    /// above.
    /// </summary>
    public void ShowMessage(string message)
    {
        toastText.text = message;
        toast.ShowToastAnimation();
    }

    /// <summary>
    /// Transform.Find returns null for a decal name with no toggle, and the .gameObject access then
    /// throws. The catch logs this, so one unknown entry does not stop the MarkPurchasedItems loop.
    /// </summary>
    public void SetDecalPurchased(string bikeType, string decal)
    {
        try
        {
            switch (bikeType)
            {
                case "Bike1":
                    decalToggles_Bike1.transform.Find("Content/" + decal + "/Background/Purchased").gameObject.SetActive(true);
                    break;

                case "Bike2":
                    decalToggles_Bike2.transform.Find("Content/" + decal + "/Background/Purchased").gameObject.SetActive(true);
                    break;

                case "Bike3":
                    decalToggles_Bike3.transform.Find("Content/" + decal + "/Background/Purchased").gameObject.SetActive(true);
                    break;
            }
        }
        catch (Exception exc)
        {
            Debug.Log(exc.Message + "\t**\n" + exc.StackTrace);
        }
    }

    /// <summary>
    /// Same guard as SetDecalPurchased, for colors.
    /// </summary>
    public void SetColorPurchased(string bikeType, string color)
    {
        try
        {
            switch (bikeType)
            {
                case "Bike1":
                    colorToggles_Bike1.transform.Find("Content/" + color + "/Background/Purchased").gameObject.SetActive(true);
                    break;

                case "Bike2":
                    colorToggles_Bike2.transform.Find("Content/" + color + "/Background/Purchased").gameObject.SetActive(true);
                    break;

                case "Bike3":
                    colorToggles_Bike3.transform.Find("Content/" + color + "/Background/Purchased").gameObject.SetActive(true);
                    break;
            }
        }
        catch (Exception exc)
        {
            Debug.Log(exc.Message + "\t**\n" + exc.StackTrace);
        }
    }

    /// <summary>
    /// Has no guard, so a bike name with no toggle throws out of MarkPurchasedItems.
    /// </summary>
    public void SetBikePurchased(string bikeType)
    {
        bikeToggles.transform.Find(bikeType + "/Background/Purchased").gameObject.SetActive(true);
    }

    /// <summary>
    /// The character must match a toggle name under "Mask/Image"; an unknown name throws.
    /// </summary>
    public void SetCharacterPurchased(string character)
    {
        avatarToggles.transform.Find("Mask/Image/" + character + "/Background/Purchased").gameObject.SetActive(true);
    }

    #endregion
}
