// "Landing Scene": the menu, the account panels, the leaderboard and the garage, with the
// first commit's scripts on them and every button wired to the method a menu would call.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Build;

static class LandingScene
{
    static readonly string[] Colors = { "red", "green", "yellow", "gray", "blue", "white", "black" };
    static readonly string[] Avatars = { "default", "male1", "male2", "female1", "female2" };

    public static void Create()
    {
        Obj("AdController", null).AddComponent<AdControllerScript>();
        GameObject managers = Obj("Managers", null);
        var landing = managers.AddComponent<LandingPanelScript>();
        var login = managers.AddComponent<LoginManager>();
        var iap = managers.AddComponent<IAPManager>();
        var board = managers.AddComponent<LeaderboardScript>();
        managers.AddComponent<BikePropertyManager>();
        Transform prefabs = Obj("Prefabs", null, false).transform;
        Transform canvas = Obj("Canvas", null).transform;

        // The coin bar stands over the menu and the garage: LoginManager and GarageManager share its label.
        Text coins = Txt("coinsText", Obj("coinsDisplay", canvas, false).transform);

        // Menu
        Transform menu = Obj("menuCanvas", canvas).transform;
        Transform page = Obj("landingPage", menu).transform;
        Btns(page, landing, "Play", "Garage", "OpenSettings", "OpenLeaderboard", "Share");
        Btns(page, iap, "PurchaseNoAds", "RestorePurchase");
        Btn("OpenTutorial", page, () => landing.tutorialPage.SetActive(true));

        Transform settings = Obj("settingsPage", menu, false).transform;
        ToggleGroup controls = Add<ToggleGroup>("Controls", settings), units = Add<ToggleGroup>("Units", settings);
        Tgl("musicToggle", settings, true);
        Tgl("sfxToggle", settings, true);
        Tgl("tiltToggle", controls.transform, true, controls);
        Tgl("steeringToggle", controls.transform, false, controls);
        Tgl("milesToggle", units.transform, true, units);
        Tgl("kmsToggle", units.transform, false, units);
        Btns(settings, landing, "SaveSettings", "CloseSettings");

        Btns(Obj("quitConfirm", menu, false).transform, landing, "Quit", "CancelQuit");
        Txt("loadingtext", Obj("gamePreloader", menu, false).transform);
        Transform tutorial = Obj("tutorialPage", menu, false).transform;
        GameObject[] pages = Enumerable.Range(1, 3).Select(i => Obj("TutorialPage" + i, tutorial, i == 1)).ToArray();
        for (int i = 0; i < 2; i++)
        {
            GameObject from = pages[i], to = pages[i + 1];
            Btn("Next", from.transform, () => { from.SetActive(false); to.SetActive(true); });
        }
        Btns(tutorial, landing, "CloseTutorail");
        landing.tutorialPageList = pages;
        Btns(Obj("firstTutorialPage", menu, false).transform, landing, "FirstTutorialClosed");

        Transform leaderboard = Obj("leaderboardPage", menu, false).transform;
        Obj("scoreBoard", leaderboard);
        Obj("driftBoard", leaderboard);
        Obj("playerEntryPosition_score", leaderboard);
        Obj("playerEntryPosition_drift", leaderboard);
        Btns(leaderboard, landing, "CloseLeaderboard");
        Btn("shareButton", leaderboard, landing.Share);
        Transform entry = Obj("entryPrefab", prefabs).transform;
        foreach (string column in new[] { "Rank", "Name", "Blank", "Score" }) Txt(column, entry);

        Transform required = Obj("loginRequiredPage", menu, false).transform;
        Txt("loginRequiredText", required);
        Btns(required, landing, "CloseLoginRequired");
        Transform frame = Obj("screenshotFrame", menu, false).transform;
        Add<Image>("screenshotTarget", frame);
        Txt("screenshotUsernameText", frame);

        // Accounts
        Transform loginPanel = Obj("loginPanel", canvas).transform;
        Inputs(loginPanel, "userNameField_Login", "passwordField_Login");
        Btns(loginPanel, login, "Login", "LoginAsGuest", "LoginWithFacebook", "OpenForgotPassword");
        Btn("googlePlusButton", loginPanel, login.LoginWithGoogle);
        Btn("gameCenterButton", loginPanel, login.LoginWithGameCenter, false);
        Btn("SignUp", loginPanel, () => { login.SignupButtonClicked(); landing.signupPanel.SetActive(true); });

        Transform signup = Obj("signupPanel", canvas, false).transform;
        Inputs(signup, "firstNameField", "lastNameField", "userNameField_SignUp", "emailField", "passwordField_SignUp");
        Btns(signup, login, "Signup", "CancelSignup");
        Transform username = Obj("enterUsernamePanel", canvas, false).transform;
        Inputs(username, "usernameField_enterUsername");
        Btns(username, login, "SubmitUsername", "CancelSubmitUsername");
        Transform forgot = Obj("forgotPasswordPanel", canvas, false).transform;
        Inputs(forgot, "emailField_forgotPassword");
        Btns(forgot, login, "RequestOtp", "CancelRequestOTP");
        Transform otp = Obj("otpPanel", canvas, false).transform;
        Inputs(otp, "otpField");
        Btns(otp, login, "ConfirmOTP", "CancelConfirmOTP");
        Transform reset = Obj("resetPasswordPanel", canvas, false).transform;
        Inputs(reset, "newPasswordField", "confirmPasswordField");
        Btns(reset, login, "ResetPassword", "CancelResetPassword");

        GameObject loader = Obj("loader", canvas, false);
        Obj("gameLogo", canvas);
        Txt("DebugText", canvas);
        Toast(canvas);

        GameObject garageCanvas = Garage(canvas, prefabs, landing, iap);
        garageCanvas.GetComponent<GarageManager>().coinsText = coins;

        landing.loginLoader = loader;
        landing.toast_comingSoon = landing.toast = Build.Find(canvas, "toast").GetComponent<ToastAnimator>();
        Set(landing, "leaderboardScript", board);
        Set(login, "leaderboardScript", board);
        Set(board, "entryPrefab", entry.gameObject);
        iap.noAdsButton = Build.Find(page, "PurchaseNoAds");
        iap.restorePurchaseButton = Build.Find(page, "RestorePurchase");
        iap.garagePanel = garageCanvas;
        Fill(landing, canvas);
        Fill(login, canvas);
        Fill(iap, canvas);
        Fill(board, leaderboard);
        Fill(garageCanvas.GetComponent<GarageManager>(), garageCanvas.transform);
    }

    static void Inputs(Transform parent, params string[] names)
    {
        foreach (string name in names) Add<InputField>(name, parent);
    }

    static void Toast(Transform parent)
    {
        GameObject toast = Obj("toast", parent, false);
        toast.AddComponent<ToastAnimator>();
        Txt("toastText", toast.transform);
    }

    // A garage toggle: its Background holds Purchased, ApplyButton, PurchaseButton and PriceImage/Price.
    static void Item(Transform parent, string name, ToggleGroup group, UnityAction<bool> changed, UnityAction apply, UnityAction purchase)
    {
        Tgl(name, parent, false, group, changed);
        Transform background = Obj("Background", parent.Find(name)).transform;
        Obj("Purchased", background, false);
        Btn("ApplyButton", background, apply, false);
        Btn("PurchaseButton", background, purchase, false);
        Txt("Price", Obj("PriceImage", background, false).transform);
    }

    static ToggleGroup Group(string name, Transform parent, string content, bool active = true)
    {
        ToggleGroup group = Add<ToggleGroup>(name, parent, active);
        Obj(content, group.transform);
        return group;
    }

    static List<Image> Levels(string name, Transform parent)
    {
        return new List<Image> { Add<Image>(name + "1", parent), Add<Image>(name + "2", parent) };
    }

    /// <summary>
    /// The garage canvas is active while the scene loads, so its GarageManager wakes and can be
    /// found; the host hides it once the scene is up (see Scenes).
    /// </summary>
    static GameObject Garage(Transform canvas, Transform prefabs, LandingPanelScript landing, IAPManager iap)
    {
        GameObject garageCanvas = Obj("garageCanvas", canvas);
        var garage = garageCanvas.AddComponent<GarageManager>();
        Transform g = garageCanvas.transform;
        Btns(g, garage, "OpenBikeSelect", "OpenPaintPanel", "OpenAvatarSelect", "OpenUpgradePanel", "OpenBuyCoinsPanel");
        Btns(g, landing, "CloseGarage");
        Set(garage, "bikeViews", Enumerable.Range(1, 3).Select(i =>
        {
            GameObject view = Obj("BikeView" + i, g, i == 1);
            BikeModel("Bike" + i, view.transform);
            return view;
        }).ToArray());
        Characters(garage, prefabs);

        Transform bikePanel = Obj("bikeSelectPanel", g, false).transform;
        ToggleGroup bikes = Add<ToggleGroup>("bikeToggles", bikePanel);
        for (int i = 0; i < 3; i++)
        {
            int index = i;
            Item(bikes.transform, "Bike" + (i + 1), bikes, on => { if (on) garage.ChangeBike(index); }, garage.ConfirmBikeChange, garage.PurchaseBike);
        }
        Btn("bikeSelectCloseButton", g, garage.CloseBikeChange, false);

        Transform paint = Obj("paintPanel", g, false).transform;
        for (int b = 1; b <= 3; b++)
        {
            ToggleGroup colors = Group("colorToggles_Bike" + b, paint, "Content", b == 1);
            foreach (string c in Colors)
                Item(colors.transform.Find("Content"), c, colors, on => { if (on) garage.ChangeBikeColor(c); }, garage.ConfirmBikeColor, garage.PurchaseColor);
            ToggleGroup decals = Group("decalToggles_Bike" + b, paint, "Content", b == 1);
            for (int d = 1; d <= 10; d++)
            {
                string decal = d.ToString();
                Item(decals.transform.Find("Content"), decal, decals, on => { if (on) garage.ChangeDecal(decal); }, garage.ConfirmDecal, garage.PurchaseDecal);
            }
        }
        Btn("paintCloseButton", g, garage.ClosePaintPanel, false);

        Transform characters = Obj("characterSelectPanel", g, false).transform;
        ToggleGroup avatars = Group("avatarToggles", characters, "Mask");
        Transform avatarList = Obj("Image", avatars.transform.Find("Mask")).transform;
        foreach (string a in Avatars)
            Item(avatarList, a, avatars, garage.SelectCharacter, garage.ConfirmAvatarChange, garage.PurchaseAvatar);
        Btn("characterSelectCloseButton", g, garage.CloseAvatarChange, false);

        Transform upgrade = Obj("upgradePanel", g, false).transform;
        Txt("turboUpgradeText", Btn("turboUpgradeButton", upgrade, garage.UpgradeTurbo).transform);
        Txt("axleUpgradeText", Btn("axleExtensionUpgradeButton", upgrade, garage.UpgradeAxleExtension).transform);
        Txt("magnetUpgradeText", Btn("coinMagnetUpgradeButton", upgrade, garage.UpgradeCoinMagnet).transform);
        Set(garage, "turboLevels", Levels("TurboLevel", upgrade));
        Set(garage, "axleExtensionLevels", Levels("AxleLevel", upgrade));
        Set(garage, "coinsMagnetLevels", Levels("MagnetLevel", upgrade));
        Tgl("turboToggle", upgrade, true, null, garage.ToggleTurbo);
        Tgl("axleExtensionToggle", upgrade, true, null, garage.ToggleAxleExtension);
        Obj("magnetLockedPanel", upgrade);
        Txt("shieldPack5Text", Btn("PurchaseShield_Pack5", upgrade, garage.PurchaseShield_Pack5).transform);
        Txt("shieldPack10Text", Btn("PurchaseShield_Pack10", upgrade, garage.PurchaseShield_Pack10).transform);
        Txt("shieldCountText", upgrade);
        Obj("shieldLockedPanel", upgrade);
        Btn("upgradeCloseButton", g, garage.CloseUpgradePanel, false);

        Transform buyCoins = Obj("buyCoinsPanel", g, false).transform;
        Btns(buyCoins, iap, "Purchase1KCoins", "Purchase5KCoins", "Purchase10KCoins", "Purchase50KCoins");
        Btns(buyCoins, garage, "CloseBuyCoinsPanel");
        Txt("coinsText2", buyCoins);

        Transform confirm = Obj("confirmPurchaseDialog", g, false).transform;
        Txt("confirmPurchaseText", confirm);
        Add<Button>("confirmPurchaseButton", confirm);
        Btn("cancelPurchaseButton", confirm, garage.CancelPurchase);
        Btn("notEnoughCoinsButton", confirm, garage.CancelPurchase);
        Obj("garageLoader", g, false);
        Toast(g);
        return garageCanvas;
    }
}
