/*
 * Drives the main menu of a simulated phone as a guest and checks what it stores in PlayerPrefs
 * and which pages it shows. The constructor logs in for every test. Each test then sends tap, wait
 * and back steps through Do, and reads the outcome through Shown, Get, Text, Toast and the saved
 * preferences.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test starts the phone and logs in as a
    /// guest afresh.
    /// </summary>
    public MenuTests()
    {
        Phone.Start();
        Do("tap LoginAsGuest");
    }

    [Fact]
    public void L1_SettingsAreStoredAndClosingPutsTogglesBack()
    {
        // Defaults before anything is saved: tilt controls, both sounds on and distances in miles.
        Assert.Equal("Tilt", PlayerPrefs.GetString("Controls"));
        Assert.Equal(1, PlayerPrefs.GetInt("SFX"));
        Assert.Equal(1, PlayerPrefs.GetInt("Music"));
        Assert.Equal("Miles", PlayerPrefs.GetString("DistanceDisplay"));

        // Only SaveSettings writes these keys. Music is left on, so its stored value stays 1.
        Do("tap OpenSettings", "tap steeringToggle", "tap sfxToggle", "tap kmsToggle", "tap SaveSettings");
        Assert.Equal("Steering", PlayerPrefs.GetString("Controls"));
        Assert.Equal(0, PlayerPrefs.GetInt("SFX"));
        Assert.Equal("Kms", PlayerPrefs.GetString("DistanceDisplay"));
        Assert.Equal("SETTINGS SAVED", Toast());

        // Music is toggled and tilt chosen, but the panel is closed without saving. On reopening,
        // the toggles must show the saved state again: music on and steering selected.
        Do("tap OpenSettings", "tap musicToggle", "tap tiltToggle", "tap CloseSettings", "tap OpenSettings");
        Assert.True(Get<Toggle>("musicToggle").isOn);
        Assert.True(Get<Toggle>("steeringToggle").isOn);
        Assert.False(Get<Toggle>("tiltToggle").isOn);
        Assert.Equal(1, PlayerPrefs.GetInt("Music"));
    }

    [Fact]
    public void L2_FirstPlayShowsTheTutorialThenLoadsTheGame()
    {
        // Play is tapped after 2.1 seconds of menu time. TutorialPlayed is still unset, so the
        // first tutorial page opens before loading.
        Do("wait 2.1", "tap Play");
        Assert.True(Shown("firstTutorialPage"));
        Do("tap FirstTutorialClosed");
        Assert.True(Shown("gamePreloader"));
        Assert.True(Player.RunUntil(() => Text("loadingtext") == "100 %", 2));
        Do("wait 1");
        Assert.Equal("Game Scene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(1, PlayerPrefs.GetInt("TutorialPlayed"));

        // After quitting back to the menu, TutorialPlayed is 1, so Play goes straight to the
        // preloader.
        Do("wait 4", "tap Pause", "tap Quit", "wait 0.5", "tap Play");
        Assert.False(Shown("firstTutorialPage"));
        Assert.True(Shown("gamePreloader"));
    }

    [Fact]
    public void L2_ClosingTheTutorialResetsItsPages()
    {
        Do("tap OpenTutorial", "tap Next", "tap Next");
        Assert.True(Shown("TutorialPage3"));
        // CloseTutorail is the button's name as it stands in the scene.
        Do("tap CloseTutorail", "tap OpenTutorial");
        Assert.True(Shown("TutorialPage1"));
        Assert.False(Shown("TutorialPage3"));
    }

    [Fact]
    public void L3_BackClosesTheTopPageThenAsksToQuit()
    {
        // The guest is shown loginRequiredPage for the leaderboard, and the tutorial opens on top
        // of it. Each back press closes the topmost page, and only with no page open does back
        // raise the quit prompt, which a further back dismisses.
        Do("wait 2.1", "tap OpenLeaderboard", "tap OpenTutorial");
        Do("back");
        Assert.False(Shown("tutorialPage"));
        Assert.True(Shown("loginRequiredPage"));
        Do("back");
        Assert.False(Shown("loginRequiredPage"));
        Do("back");
        Assert.True(Shown("quitConfirm"));
        Do("back");
        Assert.False(Shown("quitConfirm"));
        Do("back", "tap Quit");
        Assert.True(Player.QuitRequested);
    }
}
