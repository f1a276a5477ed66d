/*
 * The tests check the garage screens. Each one signs up with enough coins, taps through the bike,
 * paint, avatar, upgrade and coin panels, buys with Buy, and reads the coins display, the preview
 * bike's BikeReferences and BikeModifier, UserData and PlayerPrefs. A Restart followed by a 1.5
 * second wait logs in again with the saved credentials, so checks after it show what the server
 * kept. Store purchases fail unless OpenIAB.PayForTest has marked the product as paid, and
 * InterstitialAd.ShowCount and BannerView report what the ad calls did.
 */
using System;
using GoogleMobileAds.Api;
using OnePF;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GarageTests : GameTest
{
    public GarageTests()
    {
        // The base constructor leaves the game unstarted, so the landing scene is opened here for
        // each test.
        Phone.Start();
    }

    static string Coins() { return Text("coinsDisplay/coinsText"); }

    /// <summary>
    /// The wait after the confirmation lets the purchase request answer before the test reads
    /// prices or coins.
    /// </summary>
    static void Buy(string button) { Do("tap " + button, "tap confirmPurchaseButton", "wait 0.5"); }

    /// <summary>
    /// The preview model sits under BikeView followed by the bike number, as BikeView2/Bike2 for
    /// bike 2.
    /// </summary>
    static BikeReferences View(int bike) { return Find("BikeView" + bike + "/Bike" + bike).GetComponent<BikeReferences>(); }

    [Fact]
    public void L14_TheGarageShowsTheAppliedBikeAndBackClosesItsPanels()
    {
        SignUpAndLogIn(1000);
        Do("tap Garage");
        Assert.Equal("1000", Coins());
        Assert.True(Shown("BikeView1"));
        // The applied look of a new account: a red body and the default rider on the seat.
        Assert.Equal(Color.red, View(1).GetComponent<BikeModifier>().bodyMaterial.color);
        Assert.Equal("default", View(1).riderSeat.GetChild(0).name);
        Do("tap OpenUpgradePanel");
        // Level-one prices are 643 for turbo and 286 for the axle extension; the magnet stays
        // locked without magnetUnlocked.
        Assert.Equal("Upgrade (643)", Text("turboUpgradeText"));
        Assert.Equal("Upgrade (286)", Text("axleUpgradeText"));
        Assert.True(Shown("magnetLockedPanel"));
        // The first back closes only the upgrade panel; the second leaves the garage and shows one
        // interstitial.
        Do("back");
        Assert.False(Shown("upgradePanel"));
        Assert.True(Shown("garageCanvas"));
        int shown = InterstitialAd.ShowCount;
        Do("back");
        Assert.False(Shown("garageCanvas"));
        Assert.True(Shown("landingPage"));
        Assert.Equal(shown + 1, InterstitialAd.ShowCount);
    }

    [Fact]
    public void L15_BikesArePreviewedBoughtAndApplied()
    {
        SignUpAndLogIn(6000);
        Do("tap Garage", "tap OpenBikeSelect", "tap Bike2");
        Assert.True(Shown("BikeView2"));
        // 6000 − 5960 leaves the 40 coins checked after the purchase; the owned Bike1 has no price
        // tag.
        Assert.Equal("5960", Text("Bike2/Background/PriceImage/Price"));
        Assert.Null(Find("Bike1/Background/PriceImage"));
        Buy("Bike2/Background/PurchaseButton");
        Assert.Equal("40", Coins());
        Assert.Null(Find("Bike2/Background/PriceImage"));
        Do("tap Bike3", "tap Bike3/Background/PurchaseButton");
        // The message gives the shortfall against the 40 coins left, so Bike3 costs 5000, and no
        // confirm button is offered.
        Assert.Equal("You need 4960 more coins.", Text("confirmPurchaseText"));
        Assert.False(Shown("confirmPurchaseButton"));
        // Closing the select panel without applying returns the preview to the applied Bike1.
        Do("tap notEnoughCoinsButton", "tap bikeSelectCloseButton");
        Assert.True(Shown("BikeView1"));

        Do("tap OpenBikeSelect");
        Assert.False(Shown("Bike3/Background/PurchaseButton"));
        Do("tap Bike2", "tap Bike2/Background/ApplyButton", "wait 0.5", "tap bikeSelectCloseButton");
        Assert.Equal("Bike2", UserData.currentBike);
        Assert.True(Shown("BikeView2"));
        Do("back");
        Assert.Equal("40", Coins());
        Do("tap Garage");
        // Bike2 shows with a white body, and the restart below reads Bike2, white and 40 coins
        // back from the server.
        Assert.Equal(Color.white, View(2).GetComponent<BikeModifier>().bodyMaterial.color);
        Restart();
        Do("wait 1.5");
        Assert.Equal("Bike2", UserData.currentBike);
        Assert.Equal("white", UserData.currentColor);
        Assert.Equal(40, UserData.coins);

        // Offline, the cached login still opens the garage, but buying is refused.
        Online(false);
        Restart();
        Do("wait 1", "tap Garage", "tap OpenBikeSelect", "tap Bike3", "tap Bike3/Background/PurchaseButton", "wait 0.5");
        Assert.Equal("You must be online to make a purchase.", Text("confirmPurchaseText"));
    }

    [Fact]
    public void L16_PaintIsPreviewedBoughtAppliedAndRevertedOnClose()
    {
        SignUpAndLogIn(1000);
        Do("tap Garage", "tap OpenPaintPanel", "tap green");
        // Tapping a colour previews it on the bike before it is bought.
        Assert.Equal(Color.green, View(1).GetComponent<BikeModifier>().bodyMaterial.color);
        Assert.Equal("550", Text("green/Background/PriceImage/Price"));
        Assert.Null(Find("red/Background/PriceImage"));
        Buy("green/Background/PurchaseButton");
        Do("tap green/Background/ApplyButton", "wait 0.5");
        Assert.Equal("green", UserData.currentColor);
        // 1000 − 550 = 450.
        Assert.Equal("450", Coins());

        Do("tap 3");
        Assert.True(Find("Bike1/Decals/3").activeSelf);
        // Closing the panel turns the unbought decal preview back to the applied decal 10, while
        // the applied green stays.
        Do("tap paintCloseButton");
        Assert.True(Find("Bike1/Decals/10").activeSelf);
        Assert.Equal(Color.green, View(1).GetComponent<BikeModifier>().bodyMaterial.color);
        Do("tap OpenPaintPanel", "tap 3");
        Buy("3/Background/PurchaseButton");
        Do("tap 3/Background/ApplyButton", "wait 0.5");
        Assert.Equal("3", UserData.currentDecal);
        // Decal 3 costs 22: 450 − 428.
        Assert.Equal("428", Coins());

        Restart();
        Do("wait 1.5");
        // Colour and decal come back from the server after the new launch.
        Assert.Equal("green", UserData.currentColor);
        Assert.Equal("3", UserData.currentDecal);
    }

    [Fact]
    public void L17_AvatarsArePreviewedBoughtAppliedAndRevertedOnClose()
    {
        SignUpAndLogIn(600);
        Do("tap Garage", "tap OpenAvatarSelect", "tap male1");
        // The previewed rider is added as the seat's last child.
        Assert.Equal("male", View(1).riderSeat.GetChild(View(1).riderSeat.childCount - 1).name);
        Buy("male1/Background/PurchaseButton");
        Do("tap male1/Background/ApplyButton", "wait 0.5");
        Assert.Equal("male1", UserData.currentCharacter);
        // male1 costs 500: 600 − 500 = 100.
        Assert.Equal("100", Coins());
        // The female2 preview is dropped on close: the seat's first child is the applied male
        // rider, with body1 shown and body2 hidden.
        Do("tap female2", "tap characterSelectCloseButton", "wait 0.1");
        Transform rider = View(1).riderSeat.GetChild(0);
        Assert.Equal("male", rider.name);
        Assert.True(rider.Find("body1").gameObject.activeSelf);
        Assert.False(rider.Find("body2").gameObject.activeSelf);
        Restart();
        Do("wait 1.5");
        Assert.Equal("male1", UserData.currentCharacter);
    }

    [Fact]
    public void L18_UpgradesReachLevelTwoAndTheirTogglesAreStored()
    {
        // Set before sign-up so that the magnet upgrade is unlocked for this account.
        PlayerPrefs.SetInt("magnetUnlocked", 1);
        SignUpAndLogIn(3000);
        Do("tap Garage", "tap OpenUpgradePanel");
        Buy("turboUpgradeButton");
        // The first turbo level cost 643; the second costs 892, after which the button is
        // disabled.
        Assert.Equal("Upgrade (892)", Text("turboUpgradeText"));
        Buy("turboUpgradeButton");
        Assert.Equal("Upgraded", Text("turboUpgradeText"));
        Assert.False(Get<Button>("turboUpgradeButton").interactable);
        Buy("axleExtensionUpgradeButton");
        // Each axle level moves the swingarm back by 0.06: −0.06, then −0.12.
        Assert.Equal(-0.06f, View(1).swingarm.localPosition.z, 3);
        Buy("axleExtensionUpgradeButton");
        Assert.Equal(-0.12f, View(1).swingarm.localPosition.z, 3);
        Assert.Equal("Upgraded", Text("axleUpgradeText"));
        Buy("coinMagnetUpgradeButton");
        Assert.Equal("Upgraded", Text("magnetUpgradeText"));
        Assert.True(UserData.magnetUpgraded);
        // 3000 − (643 + 892 + 286 + 357 + 500) = 3000 − 2678 = 322.
        Assert.Equal((3000 - 643 - 892 - 286 - 357 - 500).ToString(), Coins());

        // Switching both upgrades off stores 0 under AxleOn and TurboOn and puts the swingarm back
        // at 0.
        Do("tap axleExtensionToggle", "tap turboToggle");
        Assert.Equal(0, PlayerPrefs.GetInt("AxleOn"));
        Assert.Equal(0, PlayerPrefs.GetInt("TurboOn"));
        Assert.Equal(0, View(1).swingarm.localPosition.z, 3);

        Restart();
        Do("wait 1.5");
        // After the restart, both upgrades read level 2 on the account's first bike.
        Assert.Equal(2, Convert.ToInt32(UserData.bikeData[0]["turbo"]));
        Assert.Equal(2, Convert.ToInt32(UserData.bikeData[0]["axle"]));
        Assert.True(UserData.magnetUpgraded);
    }

    [Fact]
    public void L19_ShieldPacksOfFiveAndTen()
    {
        // shieldUnlocked opens the shield packs, and the counts show one shield to start with: 1 +
        // 5 = 6, then 6 + 10 = 16.
        PlayerPrefs.SetInt("shieldUnlocked", 1);
        SignUpAndLogIn(12000);
        Do("tap Garage", "tap OpenUpgradePanel");
        Assert.False(Shown("shieldLockedPanel"));
        Assert.Equal("5 PACK (4000)", Text("shieldPack5Text"));
        Buy("PurchaseShield_Pack5");
        Assert.Equal("6", Text("shieldCountText"));
        Buy("PurchaseShield_Pack10");
        Assert.Equal("16", Text("shieldCountText"));
        // 12000 − 4000 − 7500 = 500, so the 10 pack costs 7500.
        Assert.Equal("500", Coins());
    }

    [Fact]
    public void L20_CoinPacksAndNoAdsFailUnpaidAndWorkWhenPaid()
    {
        SignUpAndLogIn(100);
        // Without PayForTest the store refuses the purchase, and the garage loader is hidden again
        // afterwards.
        Do("tap PurchaseNoAds", "wait 0.2");
        Assert.Equal("Purchase Failed", Toast());
        Do("tap Garage", "tap OpenBuyCoinsPanel", "tap Purchase1KCoins", "wait 0.2");
        Assert.Equal("Purchase Failed", Toast());
        Assert.False(Shown("garageLoader"));
        Do("tap CloseBuyCoinsPanel", "tap CloseGarage", "tap RestorePurchase", "wait 0.2");
        Assert.Equal("Purchases Restored", Toast()); // the failed pack is not bought again
        Do("tap Garage", "tap OpenBuyCoinsPanel");

        // Marks the 1k pack as paid, so the next purchase adds 1000 to the 100 coins in both coin
        // texts.
        OpenIAB.PayForTest("driftbike.coins.1k");
        Do("tap Purchase1KCoins", "wait 0.5");
        Assert.Equal("1100", Coins());
        Assert.Equal("1100", Text("coinsText2"));
        Do("tap CloseBuyCoinsPanel", "tap CloseGarage");

        OpenIAB.PayForTest("driftbike.noads");
        // Removing ads hides the button and stores ShowAds as 0.
        Do("tap PurchaseNoAds", "wait 0.2");
        Assert.Equal("Ads removed", Toast());
        Assert.False(Shown("PurchaseNoAds"));
        Assert.Equal(0, PlayerPrefs.GetInt("ShowAds", 1));

        Restart();
        Do("wait 1.5");
        Assert.Equal(1100, UserData.coins);
        int shown = InterstitialAd.ShowCount;
        // With ads off, leaving the garage no longer shows an interstitial.
        Do("tap Garage", "tap CloseGarage");
        Assert.Equal(shown, InterstitialAd.ShowCount);

        PlayerPrefs.DeleteKey("ShowAds");
        Restart();
        // Restoring purchases after ShowAds was deleted stores 0 again for the bought no-ads item.
        Do("wait 1.5", "tap RestorePurchase", "wait 0.2");
        Assert.False(Shown("PurchaseNoAds"));
        Assert.Equal(0, PlayerPrefs.GetInt("ShowAds", 1)); // a missing key shows ads
    }

    [Fact]
    public void L20_APaidCoinPackIsKeptWhenTheServerCannotTakeIt()
    {
        SignUpAndLogIn();
        Do("tap Garage", "tap OpenBuyCoinsPanel");
        // The payment succeeds but the server does not answer, so the 5000 coins are shown and
        // kept in SavedCoins, which the account tests show a later login sending.
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", Nowhere);
        OpenIAB.PayForTest("driftbike.coins.5k");
        Do("tap Purchase5KCoins", "wait 0.5");
        Assert.Equal("5000", Coins());
        Assert.Equal(5000, PlayerPrefs.GetInt("SavedCoins"));
    }

    [Fact]
    public void L21_TheBannerFollowsTheLoginPanelsAndAPurchaseBringsAnInterstitial()
    {
        Do("wait 0.1");
        // BannerView.Current is the banner made at launch; it stays hidden on the login panel.
        BannerView banner = BannerView.Current;
        Assert.False(banner.IsShown);
        // The forgot-password panel shows the banner, and cancelling hides it again.
        Do("tap OpenForgotPassword");
        Assert.True(banner.IsShown);
        Do("tap CancelRequestOTP");
        Assert.False(banner.IsShown);

        SignUpAndLogIn(1000);
        // After 15.5 seconds of waiting since the garage was closed, a paint purchase followed by
        // closing the paint panel brings one interstitial.
        Do("tap Garage", "tap CloseGarage", "wait 15.5", "tap Garage", "tap OpenPaintPanel", "tap green");
        Buy("green/Background/PurchaseButton");
        int shown = InterstitialAd.ShowCount;
        Do("tap paintCloseButton");
        Assert.Equal(shown + 1, InterstitialAd.ShowCount);
        Do("tap CloseGarage", "tap Play");
        // Starting play destroys the banner.
        Assert.True(banner.IsDestroyed);
    }
}
