/*
 * Rides the game scene through the same simulated phone and checks what the player sees, hears and
 * keeps. Every test enters through Ride from the base class, which logs in and taps Play past the
 * tutorial. The tests then hold or tap on-screen controls and place contacts through
 * Player.Contact or Crash. They read state from singletons such as BikeController, Controller and
 * LevelGenerator, and read private fields through the reflection helper Field. Timings follow the
 * 3.5-second countdown and the roughly 4.2 seconds between a crash and the continue panel.
 */
using System;
using System.IO;
using System.Linq;
using ScreenRecording;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RideTests : RideTest
{
    [Fact]
    public void G1_TheCountdownTicksThenStartsTheRide()
    {
        // With wait false, Ride returns while the countdown is still running, so the controller
        // can be seen disabled.
        Ride(wait: false);
        Assert.Equal("Game Scene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        AudioSource tick = Find("Countdown").GetComponent<CountdownScript>().sound;
        Assert.False(Controller.instance.enabled);
        Do("wait 3.5");
        // One tick per countdown step, three in all, before control is handed over.
        Assert.Equal(3, tick.playCount);
        Assert.True(Controller.instance.enabled);
        Assert.True(Shown("gamePanel"));
        Assert.False(Shown("landingPanel"));
        Do("hold accelImg", "wait 1");
        Assert.True(Bike.Speed > 0);
        Assert.True(LevelGenerator.instance.Distance > 0);
    }

    [Fact]
    public void G1_ABurnoutComesBeforeTheControls()
    {
        Ride(wait: false);
        // A burnout started during the countdown keeps the landing panel up and controls off. The
        // extra 1.1 seconds shows that control arrives after it ends.
        Do("wait 2", "tap InitiateBurnout", "wait 1");
        Assert.True(Shown("landingPanel"));
        Assert.False(Controller.instance.enabled);
        Do("wait 1.1");
        Assert.True(Controller.instance.enabled);
        Assert.True(Shown("gamePanel"));
    }

    [Fact]
    public void G2_PedalsDriftAndSteeringMoveTheBike()
    {
        Ride();
        Do("hold accelImg", "wait 2");
        float speed = Bike.Speed;
        Assert.True(speed > 5);
        // Braking for half a second must take more than 5 off the speed reached with the pedal.
        Do("release accelImg", "hold brakeImg", "wait 0.5");
        Assert.True(Bike.Speed < speed - 5);
        // Drift plus a 0.2 tilt must swing the bike's heading past 30 degrees within one second.
        // Releasing the drift pedal ends the drift at once.
        Do("release brakeImg", "hold driftAccel", "tilt 0.2", "wait 1");
        Assert.True(Bike.Drifting);
        Assert.True(Bike.transform.eulerAngles.y > 30);
        Do("release driftAccel", "tilt 0");
        Assert.False(Bike.Drifting);

        // Changing controls from the pause menu is stored in the same Controls key that the
        // settings page uses.
        Do("tap Pause", "tap SteeringControls", "tap Resume");
        Assert.Equal("Steering", PlayerPrefs.GetString("Controls"));
        Assert.Equal(ControlsType.Steering, Controller.instance.controlsType);
        Transform wheel = Find("steeringWheel").transform;
        Do("drag steeringWheel 10");
        // localEulerAngles reports angles from 0 to 360, so 357 is the wheel turned 3 degrees
        // below zero and 335 is 25 degrees. The third argument rounds both sides to one decimal
        // place.
        Assert.Equal(357, wheel.localEulerAngles.z, 1);
        Do("drag steeringWheel 100");
        Assert.Equal(335, wheel.localEulerAngles.z, 1);
        float heading = Bike.transform.eulerAngles.y;
        Do("hold accelImg", "wait 1");
        // A precision of 0 compares whole degrees, so the turned wheel must change the heading by
        // at least a rounded degree.
        Assert.NotEqual(heading, Bike.transform.eulerAngles.y, 0);
        Do("release steeringWheel");
        // Letting go of the wheel returns it to zero.
        Assert.Equal(0, wheel.localEulerAngles.z, 1);
        Do("tap Pause", "tap TiltControls");
        Assert.Equal("Tilt", PlayerPrefs.GetString("Controls"));
    }

    [Fact]
    public void G2_NoFingerOnTheScreenClearsEveryControl()
    {
        Ride();
        Do("hold accelImg", "wait 1");
        float speed = Bike.Speed;
        // Setting the touch count to zero stands for every finger lifting. The pedal must stop
        // acting, and the accelerator image drops to half alpha.
        Player.TouchCount = 0;
        Do("wait 1");
        Assert.True(Bike.Speed < speed);
        Assert.Equal(0.5f, Field<Image>(Controller.instance, "accelSprite").color.a);
    }

    [Fact]
    public void G3_SwitchCameraCyclesAndIsRestoredWithTheRainOnTop()
    {
        Ride();
        // The camera cycles Perspective, then Top, then Back. Each choice is stored under
        // ActiveCam.
        Do("tap SwitchCamera");
        Assert.True(Shown("PerspectiveCam"));
        Assert.Equal("Perspective", PlayerPrefs.GetString("ActiveCam"));
        Do("tap SwitchCamera");
        Assert.True(Shown("Top Camera"));
        Assert.False(Shown("PerspectiveCam"));
        // With the top camera active, the rain emitter sits 2 units above it.
        Assert.Equal(Find("Top Camera").transform.position + Vector3.up * 2, Find("Rain").transform.position);

        // Restart keeps the stored camera, so Top is still active, and the next tap moves on to
        // Back.
        Do("tap Pause", "tap Restart", "wait 4");
        Assert.True(Shown("Top Camera"));
        Assert.False(Shown("Back Camera"));
        Do("tap SwitchCamera");
        Assert.True(Shown("Back Camera"));
        Assert.Equal("Back", PlayerPrefs.GetString("ActiveCam"));
    }

    [Fact]
    public void G4_DayNightAndRainCycle()
    {
        Ride();
        // The ambient light at the start is kept so the test can show that it changes as time
        // passes.
        Color dawn = RenderSettings.ambientLight;
        Light headlight = Field<Light>(Bike, "headlight");
        Assert.False(headlight.enabled);
        ParticleSystem rain = Find("Rain").GetComponent<ParticleSystem>();
        // Rain must build past a rate of 340 within the given limit. Entering the tunnel on the
        // starting piece cuts it to zero.
        Assert.True(Player.RunUntil(() => rain.emission.rate.constantMax > 340, 80));
        Assert.NotEqual(dawn, RenderSettings.ambientLight);
        Do("wait 0.5", "hit StartingPiece/Tunnel");
        Assert.Equal(0, rain.emission.rate.constantMax);

        // The headlight follows EnvironmentManager.nightTime: on at night and off again when day
        // returns.
        Assert.True(Player.RunUntil(() => EnvironmentManager.nightTime, 40));
        Assert.True(headlight.enabled);
        Assert.True(Player.RunUntil(() => !EnvironmentManager.nightTime, 160));
        Assert.False(headlight.enabled);
    }

    [Fact]
    public void G7_CoinsFuelMagnetAndShieldPickups()
    {
        // Passing false signs up a new player rather than a guest, so the pickups count toward a
        // stored account.
        Ride(false);
        Do("hold accelImg", "wait 3");
        // Three seconds on the pedal must burn some fuel, so the later refill is visible.
        Assert.NotEqual("100 %", Text("fuelText"));
        GameObject coin = Find("StartingPiece/Coin1");
        Do("hit StartingPiece/Coin1");
        Assert.Equal("1", Text("gamePanel/coinsText"));
        // The collider is turned off on pickup, and the coin itself is hidden a little later,
        // within 0.4 seconds.
        Assert.False(coin.GetComponent<Collider>().enabled);
        Do("wait 0.4");
        Assert.False(coin.activeSelf);

        // The generate trigger adds a piece that carries a FuelBox, and hitting it refills the
        // tank to 100 %.
        Do("hit StartingPiece/GenerateTrigger", "wait 0.2", "hit FuelBox");
        Assert.Equal("100 %", Text("fuelText"));

        // The magnet pickup is found among all scene objects, active or not, and switched on so it
        // can be hit.
        GameObject magnet = Player.Objects.First(go => go.name == "magnetPickup");
        magnet.SetActive(true);
        Do("hit magnetPickup");
        Assert.True(Shown("magnetIndicator"));
        // A plain magnet counts down from 20.
        Assert.Equal("20", Text("magnetTimerText"));
        Do("wait 0.5");
        Assert.True(UserData.magnetUnlocked);
        Do("wait 10");
        magnet.SetActive(true);
        Do("hit magnetPickup", "wait 12"); // a second magnet starts the countdown again
        Assert.True(Shown("magnetIndicator"));
        // The second magnet is hit 10.5 seconds after the first, so the first alone would have run
        // out during the 12-second wait. Showing 8 means the count restarted at 20, and 20 - 12 =
        // 8. The 8.5 seconds after that takes it past zero.
        Assert.Equal("8", Text("magnetTimerText"));
        Do("wait 8.5");
        Assert.False(Shown("magnetIndicator"));

        GameObject shield = Player.Objects.First(go => go.name == "shieldPickup");
        shield.SetActive(true);
        Do("hit shieldPickup", "wait 0.5");
        Assert.Equal("1", Text("shieldCountText"));
        // One stored shield absorbs the crash: no crash panel, the indicator is gone, and
        // ShieldsUsed counts one.
        Crash();
        Do("wait 2.5");
        Assert.False(Shown("crashPanel"));
        Assert.False(Shown("shieldIndicator"));
        Assert.Equal(1, PlayerPrefs.GetInt("ShieldsUsed"));

        Restart();
        Do("wait 1.5");
        // After a restart the magnet stays unlocked, while the used shield is not given back.
        Assert.True(UserData.magnetUnlocked);
        Assert.Equal(0, UserData.shieldCount);
    }

    [Fact]
    public void G7_TheMagnetPullsCoinsAndLastsFortyUpgraded()
    {
        Ride();
        // With magnetUpgraded set, StartMagnetTimer counts from 40 rather than 20. The coins
        // gained in the next 2 seconds come from the magnet's pull.
        UserData.magnetUpgraded = true;
        GameUIManager.instance.StartMagnetTimer();
        Do("wait 0.1");
        Assert.Equal("40", Text("magnetTimerText"));
        Do("wait 2");
        Assert.True(ScoreManager.instance.Coins > 0);
        // 0.1 + 2 + 38 seconds passes the 40-second timer, so the indicator is off.
        Do("wait 38");
        Assert.False(Shown("magnetIndicator"));
    }

    [Fact]
    public void G8_PauseAndResumeByButtonOrBackKey()
    {
        Ride();
        // The back key pauses: time stops, the screen recording pauses and the bike's music is
        // muted.
        Do("back");
        Assert.True(Shown("pausePanel"));
        Assert.Equal(0, Time.timeScale);
        Assert.True(ScreenRecorder.IsPaused);
        Assert.True(Field<AudioSource>(Bike, "music").mute);
        // A second back press does not resume. Only the Resume button does.
        Do("back");
        Assert.True(Shown("pausePanel"));
        Do("tap Resume");
        Assert.Equal(1, Time.timeScale);
        Assert.False(ScreenRecorder.IsPaused);
        Do("tap Pause");
        Assert.True(Shown("pausePanel"));
    }

    [Fact]
    public void G9_ACrashScoresTheRunThenOffersAContinue()
    {
        Ride();
        Do("hold accelImg", "wait 3", "hit StartingPiece/Coin2");
        Crash();
        Do("wait 2.1");
        Assert.True(Shown("crashPanel"));
        Assert.True(Shown("crashedImage"));
        // After one coin, the expected score is the distance times 100 plus 10, truncated. For
        // example, a distance of 1.5 gives 160. The same value must become the best score.
        int score = (int)(LevelGenerator.instance.Distance * 100 + 10);
        Assert.Equal(score.ToString(), Text("crashScoreText"));
        Assert.Equal(score, PlayerPrefs.GetFloat("BestScore"));
        Do("wait 2.1");
        Assert.True(Shown("continuePanel"));
        // A short ride needs the minimum of 5 coins to continue. ContinueUsingCoins is hidden
        // because a guest has no coins to spend.
        Assert.Equal("5", Text("requiredCoinsText"));
        Assert.False(Shown("ContinueUsingCoins"));
    }

    [Fact]
    public void G9_RunningOutOfFuelEndsTheRide()
    {
        Ride();
        Do("hold accelImg");
        // Holding the pedal with no fuel pickup empties the tank within the limit, and the run
        // ends with the out-of-fuel image.
        Assert.True(Player.RunUntil(() => Shown("crashPanel"), 70));
        Assert.True(Shown("outOfFuelImage"));
        Assert.Equal("0 %", Text("fuelText"));
        float distance = LevelGenerator.instance.Distance;
        Do("wait 4.2");
        // The price is the distance times 0.621371 (km to miles) times 20, truncated, with 5 as
        // the floor. For example, a distance of 2 gives 24.85, so 24 coins, while 0.3 gives 3 and
        // is raised to 5.
        Assert.Equal(Math.Max(5, (int)(distance * 0.621371f * 20)).ToString(), Text("requiredCoinsText"));
    }

    [Fact]
    public void G10_AContinueWithCoinsCostsMoreEachTime()
    {
        // The new player starts with 60 coins. The first continue costs 5, leaving 55.
        Ride(false, 60);
        Crash();
        Do("wait 4.2", "tap ContinueUsingCoins", "wait 0.5");
        Assert.False(Shown("continuePanel"));
        Assert.Equal(55, UserData.coins);
        Assert.Equal(1, Time.timeScale);
        Do("hold accelImg", "wait 1");
        Assert.True(Bike.Speed > 0);
        Crash();
        Do("wait 4.2");
        // The second continue costs 50, leaving 5. The third costs 100, hence "95 more coins".
        Assert.Equal("50", Text("requiredCoinsText"));
        Do("tap ContinueUsingCoins", "wait 0.5");
        Assert.False(Shown("continuePanel"));
        Crash();
        Do("wait 4.2", "tap ContinueUsingCoins");
        Assert.Equal("You need 95 more coins.", Toast());

        // With enough coins, the purchase goes to GAME_SERVER_URL. Pointing it at an unreachable
        // address gives the connection error, and going offline is refused before any request.
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", Nowhere);
        UserData.coins = 500;
        Do("tap ContinueUsingCoins", "wait 0.5");
        Assert.Equal("Failed to connect to server", Toast());
        Online(false);
        Do("tap ContinueUsingCoins", "wait 0.5");
        Assert.Equal("You need to be online to use this feature", Toast());
    }

    [Fact]
    public void G10_AVideoAdContinuesAndCancelKeepsTheScores()
    {
        Ride(false, 0);
        Do("hold accelImg", "wait 3", "hit StartingPiece/Coin3");
        Crash();
        // The first video ad continues the run. The second finds no ad, and cancelling then ends
        // the run with the one coin collected.
        Do("wait 4.2", "tap ViewVideoAd");
        Assert.False(Shown("continuePanel"));
        Crash();
        Do("wait 4.2", "tap ViewVideoAd");
        Assert.Equal("Sorry, ad unavailable", Toast());
        Do("tap CancelContinue", "wait 1");
        Assert.True(Shown("gameOverPanel"));
        Assert.Equal("1", Text("gameOverCoinsText"));
        // This is the account's first run, so its score is also the best score.
        Assert.Equal(Text("gameOverScoreText"), Text("bestScoreText"));
        Assert.Equal(1, UserData.coins);

        string score = Text("gameOverScoreText");
        Do("tap Quit", "wait 0.5", "tap OpenLeaderboard", "wait 0.5");
        // The player's own leaderboard row shows the same score. Child 3 of the first child holds
        // the score text.
        Assert.Equal(score, Find("playerEntryPosition_score").transform.GetChild(0).GetChild(3).GetComponent<Text>().text);
    }

    [Fact]
    public void G10_AGuestsCoinsAreKeptForTheNextLogin()
    {
        Ride();
        Do("hold accelImg", "wait 3", "hit StartingPiece/Coin2", "hit StartingPiece/Coin3");
        Crash();
        Do("wait 4.2", "tap CancelContinue", "wait 0.5");
        // A guest's coins are stored under SavedCoins, and the best score is saved as a float.
        Assert.Equal(2, PlayerPrefs.GetInt("SavedCoins"));
        Assert.True(PlayerPrefs.GetFloat("BestScore") > 0);
    }

    [Fact]
    public void G11_RestartQuitAndQuitToLogin()
    {
        Ride();
        Crash();
        // Restart returns to the landing panel and its countdown. Controls are back 3.5 seconds
        // later.
        Do("wait 4.2", "tap CancelContinue", "tap Restart", "wait 0.5");
        Assert.True(Shown("landingPanel"));
        Assert.False(Shown("gameOverPanel"));
        Do("wait 3.5");
        Assert.True(Controller.instance.enabled);
        Do("tap Pause", "tap Quit", "wait 0.5");
        // Quit leaves the session logged in, so the menu shows the landing page, not the login
        // panel. QuitToLogin shows the login panel and logo.
        Assert.True(Shown("landingPage"));
        Assert.False(Shown("loginPanel"));
        Do("tap Play", "wait 4");
        Crash();
        Do("wait 4.2", "tap CancelContinue", "tap QuitToLogin", "wait 0.5");
        Assert.True(Shown("loginPanel"));
        Assert.True(Shown("gameLogo"));
    }

    [Fact]
    public void G12_ShareSendsTheClipWhenRecordedElseAScreenshot()
    {
        Ride();
        // During a ride with nothing recorded yet, Share writes a screenshot to the data folder
        // and starts one Android activity.
        Do("tap Pause", "tap Share", "wait 0.2");
        Assert.True(File.Exists(Path.Combine(data, "DriftBikeScreenshot.png")));
        Assert.Single(AndroidJavaObject.StartedActivities);
        Do("tap Resume");
        Crash();
        Do("wait 4.2", "tap CancelContinue", "tap Share", "wait 0.2");
        // After the run, Share opens the recorder's own sharing once. The activity count stays at
        // one, so no second screenshot intent is sent.
        Assert.Equal(1, ScreenRecorder.SharingShown);
        Assert.Single(AndroidJavaObject.StartedActivities);
    }

    [Fact]
    public void G13_SoundSettingsSilenceTheCountdownRideAndGameOver()
    {
        // Both sounds are turned off before the ride begins, so the countdown, ride and game-over
        // sources must play nothing.
        PlayerPrefs.SetInt("SFX", 0);
        PlayerPrefs.SetInt("Music", 0);
        Ride(wait: false);
        AudioSource tick = Find("Countdown").GetComponent<CountdownScript>().sound;
        Do("wait 3.5");
        Crash();
        Do("wait 4.2", "tap CancelContinue", "wait 1");
        Assert.Equal(0, tick.playCount + Sounds());

        // The preferences are switched back on between runs, and Restart picks them up. The
        // countdown source is fetched again because the restart provides a new one.
        PlayerPrefs.SetInt("SFX", 1);
        PlayerPrefs.SetInt("Music", 1);
        Do("tap Restart", "wait 0.5");
        tick = Find("Countdown").GetComponent<CountdownScript>().sound;
        Do("wait 3.5");
        Assert.Equal(3, tick.playCount);
        Crash();
        Do("wait 4.2", "tap CancelContinue", "wait 1");
        // Five covers at least the engine, music, crash and game-over sounds together.
        Assert.True(Sounds() >= 5);
    }

    // Ride, crash and game-over sounds played so far.
    static int Sounds()
    {
        // Adds the play counts of three bike audio sources and three game-over panel sources, read
        // from their private fields by name through Field.
        GameOverSounds over = Find("gameOverPanel").GetComponent<GameOverSounds>();
        return new[] { "engineSound", "music", "crashSound" }.Sum(s => Field<AudioSource>(Bike, s).playCount)
            + new[] { "popSound", "shortDrag", "longDrag" }.Sum(s => Field<AudioSource>(over, s).playCount);
    }
}
