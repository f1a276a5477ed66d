using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class AccountTests : GameTest
{
    public AccountTests()
    {
        // The base constructor ends with Restart(false), which leaves the game unstarted, so the
        // landing scene is opened here for each test.
        Phone.Start();
    }

    static string Otp()
    {
        // Reads the private instance field otp of the LoginManager singleton by reflection, so the
        // test can type the code the game expects; GetField gives null if the field is renamed,
        // and the call then throws NullReferenceException.
        return (string)typeof(LoginManager).GetField("otp", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(LoginManager.Instance);
    }

    [Fact]
    public void L4_LoginRefusesEmptyAndWrongThenLoadsTheAccount()
    {
        string user = SignUpAndLogIn();
        // Without LoggedIn, the next launch does not log in by itself, so the login panel waits
        // for input.
        PlayerPrefs.DeleteKey("LoggedIn");
        Restart();
        Do("tap Login");
        // Empty fields are reported one at a time, username first.
        Assert.Equal("Please enter username", Toast());
        Do("type userNameField_Login " + user, "type passwordField_Login ");
        Do("tap Login");
        Assert.Equal("Please enter password", Toast());
        // The wait lets the server's answer arrive before the toast is read.
        Do("type passwordField_Login wrong1", "tap Login", "wait 0.5");
        Assert.Equal("Invalid username or password", Toast());
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", Nowhere); // the server does not answer
        Do("tap Login", "wait 0.5");
        Assert.Equal("Connection error. Please try again.", Toast());
        // The loader is hidden again after the failed request.
        Assert.False(Shown("loader"));
        // Online(true) restores both the server address and the connection check before the
        // offline prefs are set.
        Online(true);

        // Kept while offline: sent before the account is read.
        PlayerPrefs.SetInt("SavedCoins", 30);
        PlayerPrefs.SetInt("shieldUnlocked", 1);
        PlayerPrefs.SetInt("magnetUnlocked", 1);
        Do("type passwordField_Login secret1", "tap Login", "wait 1");
        Assert.Equal("Login successful", Toast());
        Assert.False(Shown("loginPanel"));
        // The 30 saved coins are added to the 0 coins SignUpAndLogIn gave the account.
        Assert.Equal("30", Text("coinsDisplay/coinsText"));
        Assert.True(UserData.isLoggedIn && UserData.isOnline);
        Assert.Equal("Bike1", UserData.bikeData.Single()["bikeType"]);
        Assert.Equal(new[] { "default" }, UserData.characterData);
        Assert.Equal(1, UserData.shieldCount);
        Assert.True(UserData.magnetUnlocked);
        // Each offline key is deleted once sent, so a later login does not apply it again.
        Assert.False(PlayerPrefs.HasKey("SavedCoins") || PlayerPrefs.HasKey("shieldUnlocked") || PlayerPrefs.HasKey("magnetUnlocked"));
        // The leaderboard's own-score slot holds a single row for this player.
        Assert.Equal(1, LandingPanelScript.Instance.leaderboardPage.transform.Find("playerEntryPosition_score").childCount);

        // A shield used offline is taken off at the next login.
        PlayerPrefs.SetInt("ShieldsUsed", 1);
        Restart();
        // This Restart keeps LoggedIn, so the launch logs in by itself; 1.5 seconds lets the login
        // and the account read finish.
        Do("wait 1.5");
        // One shield before and one used offline: 1 − 1 = 0.
        Assert.Equal(0, UserData.shieldCount);
        Assert.False(PlayerPrefs.HasKey("ShieldsUsed"));
    }

    [Fact]
    public void L5_AStartLogsInBySavedCredentialsOrFromTheCacheOffline()
    {
        // The account starts with 120 coins through GAME_SERVER_START_COINS.
        string user = SignUpAndLogIn(120);
        Restart();
        // LoggedIn is still set, so the launch logs in with the saved credentials without any tap.
        Do("wait 1.5");
        Assert.Equal("Login successful", Toast());
        Assert.Equal(user, UserData.username);
        Assert.Equal("120", Text("coinsDisplay/coinsText"));

        // The server stops answering after the login, before the account is read: the login ends.
        PlayerPrefs.SetInt("ShieldsUsed", 1); // sent first, so the login waits a frame
        Restart();
        // Runs frames until the login panel closes, for at most 3 seconds, so the address below
        // changes between the login answer and the account read.
        Assert.True(Player.RunUntil(() => !Shown("loginPanel"), 3));
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", Nowhere);
        Do("wait 1");
        // Neither request hangs the launch: the loader is gone and the login still counts as
        // successful.
        Assert.False(Shown("loader"));
        Assert.Equal("Login successful", Toast());

        // With nothing answering, the launch falls back to the cached account: logged in but not
        // online, with the last known 120 coins and Bike1.
        Online(false);
        Restart();
        Do("wait 1");
        Assert.True(UserData.isLoggedIn);
        Assert.False(UserData.isOnline);
        Assert.False(Shown("loginPanel"));
        Assert.Equal("120", Text("coinsDisplay/coinsText"));
        Assert.Equal("Bike1", UserData.currentBike);
    }

    [Fact]
    public void L6_GuestsAreAskedToLogInForGarageAndLeaderboard()
    {
        // A guest gets the default Bike1 but no account, so the garage and the leaderboard show a
        // login-required message in place of their panels.
        Do("tap LoginAsGuest");
        Assert.False(Shown("loginPanel"));
        Assert.True(UserData.isGuest);
        Assert.Equal("Bike1", UserData.currentBike);
        Do("tap Garage");
        Assert.Equal("YOU NEED TO LOGIN TO ACCESS THE GARAGE", Text("loginRequiredText"));
        Assert.False(Shown("garageCanvas"));
        // The message must be closed before the leaderboard button is tapped.
        Do("tap CloseLoginRequired", "tap OpenLeaderboard");
        Assert.Equal("YOU NEED TO LOGIN TO VIEW THE LEADERBOARD", Text("loginRequiredText"));
    }

    [Fact]
    public void L7_SignUpChecksEachFieldInOrderThenCreatesTheAccount()
    {
        string user = Unique("new");
        Do("tap SignUp");
        // Each row holds an input and the toast that tapping Signup gives before that input is
        // typed, so with fields filled in order the toast names the next field still wrong. For
        // example, once the email row types not-an-email, the next tap reports "Please enter valid
        // email"; later the 5-letter password short is refused for its length and the 7-letter
        // secret1 is accepted.
        string[][] steps =
        {
            new[] { "firstNameField Ann", "Please enter first name" },
            new[] { "lastNameField Lee", "Please enter last name" },
            new[] { "userNameField_SignUp " + user, "Please enter username" },
            new[] { "emailField not-an-email", "Please enter email" },
            new[] { "emailField " + user + "@example.com", "Please enter valid email" },
            new[] { "passwordField_SignUp short", "Please enter password" },
            new[] { "passwordField_SignUp secret1", "Password length should be greater than 5" },
        };
        foreach (string[] step in steps)
        {
            Do("tap Signup");
            Assert.Equal(step[1], Toast());
            Do("type " + step[0]);
        }
        Do("tap Signup", "wait 0.5");
        Assert.Equal("SignupComplete", Toast());
        Assert.False(Shown("signupPanel"));
        // A completed sign-up closes its panel and fills the login fields with the new username
        // and password.
        Assert.Equal(user, Get<UnityEngine.UI.InputField>("userNameField_Login").text);
        Assert.Equal("secret1", Get<UnityEngine.UI.InputField>("passwordField_Login").text);

        // This second sign-up uses another username with the same email and is refused, so emails
        // are checked for duplicates apart from usernames.
        Do("tap SignUp", "type firstNameField A", "type lastNameField B", "type userNameField_SignUp " + user + "x",
            "type emailField " + user + "@example.com", "type passwordField_SignUp secret1", "tap Signup", "wait 0.5");
        Assert.Equal("Email already exists", Toast());
    }

    [Fact]
    public void L8_ForgotPasswordGetsAnOtpAndResetsThePassword()
    {
        string user = SignUpAndLogIn();
        PlayerPrefs.DeleteKey("LoggedIn");
        Restart();
        Do("tap OpenForgotPassword", "tap RequestOtp");
        Assert.Equal("Please enter email", Toast());
        Do("type emailField_forgotPassword nobody", "tap RequestOtp");
        Assert.Equal("Please enter valid email", Toast());
        Do("type emailField_forgotPassword nobody@example.com", "tap RequestOtp", "wait 0.5");
        Assert.Equal("Email not registered", Toast());
        Do("tap CancelRequestOTP");
        Assert.False(Shown("forgotPasswordPanel"));

        Do("tap OpenForgotPassword", "type emailField_forgotPassword " + user + "@example.com", "tap RequestOtp", "wait 0.5");
        Assert.True(Shown("otpPanel"));
        Do("tap ConfirmOTP");
        Assert.Equal("Please enter the OTP", Toast());
        Do("type otpField 0", "tap ConfirmOTP");
        Assert.Equal("Incorrect OTP", Toast());
        // Otp gives the code the game generated, so this confirmation passes.
        Do("type otpField " + Otp(), "tap ConfirmOTP");
        Assert.True(Shown("resetPasswordPanel"));
        // Each reset attempt breaks only one rule: first two different passwords of equal length,
        // then a matching pair of 5 letters.
        Do("type newPasswordField newpass1", "type confirmPasswordField other11", "tap ResetPassword");
        Assert.Equal("Password do not match", Toast());
        Do("type newPasswordField short", "type confirmPasswordField short", "tap ResetPassword");
        Assert.Equal("Password length should be greater than 5", Toast());
        Do("type newPasswordField newpass1", "type confirmPasswordField newpass1", "tap ResetPassword", "wait 0.5");
        Assert.Equal("Password successfully reset", Toast());
        Assert.False(Shown("resetPasswordPanel"));

        // The login panel is still open after the reset, and only the new password is tried.
        Do("type userNameField_Login " + user, "type passwordField_Login newpass1", "tap Login", "wait 1");
        Assert.Equal("Login successful", Toast());
    }

    [Fact]
    public void L9_FacebookSignsUpANewEmailThenLogsStraightIn()
    {
        string email = Unique("fb") + "@example.com";
        // FB_ACCOUNT sets the account the Facebook login receives, as email, first name and last
        // name separated by commas.
        Environment.SetEnvironmentVariable("FB_ACCOUNT", email + ",Fay,Bee");
        Do("tap LoginWithFacebook", "wait 0.5");
        // An email the server does not know needs a username before the account is made.
        Assert.True(Shown("enterUsernamePanel"));
        Do("tap SubmitUsername");
        Assert.Equal("Please enter username", Toast());
        string user = Unique("fay");
        // After the username is submitted, the Login tap completes the login, and the account
        // takes its first name from Facebook.
        Do("type usernameField_enterUsername " + user, "tap SubmitUsername", "wait 0.5", "tap Login", "wait 1");
        Assert.Equal("Login successful", Toast());
        Assert.Equal("Fay", UserData.firstName);

        PlayerPrefs.DeleteKey("LoggedIn");
        Restart();
        // The same Facebook email now logs straight in as the username chosen above, with no
        // username panel.
        Do("tap LoginWithFacebook", "wait 1");
        Assert.Equal("Login successful", Toast());
        Assert.Equal(user, UserData.username);

        PlayerPrefs.DeleteKey("LoggedIn");
        Restart();
        string normal = SignUpAndLogIn();
        PlayerPrefs.DeleteKey("LoggedIn");
        Restart();
        // An email already used by a normal sign-up is refused for Facebook.
        Environment.SetEnvironmentVariable("FB_ACCOUNT", normal + "@example.com,Ann,Lee");
        Do("tap LoginWithFacebook", "wait 0.5");
        Assert.Equal("Email already registered", Toast());

        // With no Facebook account set, the login fails.
        Environment.SetEnvironmentVariable("FB_ACCOUNT", null);
        Restart();
        Do("tap LoginWithFacebook", "wait 0.5");
        Assert.Equal("Facebook login failed", Toast());
    }

    [Fact]
    public void L10_GoogleSignsUpThroughPlayGames()
    {
        // The base constructor cleared PLAY_GAMES_ACCOUNT, so the first try fails.
        Do("tap googlePlusButton", "wait 0.5");
        Assert.Equal("Google Plus login failed", Toast());

        string email = Unique("pg") + "@example.com";
        // The value holds an email and a first name; a new email again asks for a username.
        Environment.SetEnvironmentVariable("PLAY_GAMES_ACCOUNT", email + ",Pat");
        Do("tap googlePlusButton", "wait 0.5");
        Assert.True(Shown("enterUsernamePanel"));
        string user = Unique("pat");
        Do("type usernameField_enterUsername " + user, "tap SubmitUsername", "wait 0.5", "tap Login", "wait 1");
        Assert.Equal("Login successful", Toast());
        Assert.Equal("Pat", UserData.firstName);
    }

    [Fact]
    public void L11_AGarageAppLinkOpensTheGarageAtLogin()
    {
        string user = SignUpAndLogIn();
        // A link ending in garage makes the automatic login at launch open the garage; the base
        // constructor clears FB_APP_LINK for later tests.
        Environment.SetEnvironmentVariable("FB_APP_LINK", "https://example.com/app/garage");
        Restart();
        Do("wait 1.5");
        Assert.Equal(user, UserData.username);
        Assert.True(Shown("garageCanvas"));
    }

    [Fact]
    public void L12_TheLeaderboardShowsOwnRowsAndDriftInMilesOrKm()
    {
        CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a comma as the decimal separator
        // These prefs are set before the account exists, and the leaderboard later shows them:
        // best score 99999 and longest drift 10.5.
        PlayerPrefs.SetFloat("LongestDrift", 10.5f);
        PlayerPrefs.SetFloat("BestScore", 99999);
        PlayerPrefs.SetInt("SavedCoins", 0);
        string user = SignUpAndLogIn();
        Do("tap OpenLeaderboard", "wait 0.5");
        // Children of the own row, as checked here: 0 holds the rank, 1 the username and 3 the
        // value.
        Transform own = Find("playerEntryPosition_score").transform.GetChild(0);
        Assert.Equal(user, own.GetChild(1).GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal("99999", own.GetChild(3).GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal("1", own.GetChild(0).GetComponent<UnityEngine.UI.Text>().text);
        Func<string> drift = () => Find("playerEntryPosition_drift").transform.GetChild(0).GetChild(3).GetComponent<UnityEngine.UI.Text>().text;
        // Drift shows in miles by default: 10.5 km is about 6.524 miles, shown as 6,52 under
        // de-DE.
        Assert.Equal("6,52", drift());

        // Saving the settings with kilometres on reloads the boards; the km value then shows as
        // 10.5, with a dot even under de-DE.
        Do("tap CloseLeaderboard", "tap OpenSettings", "tap kmsToggle", "tap SaveSettings", "wait 0.5", "tap OpenLeaderboard");
        Assert.Equal("10.5", drift());

        Func<string> top = () => Find("scoreBoard").transform.GetChild(0).GetChild(1).GetComponent<UnityEngine.UI.Text>().text;
        // Offline, the top row of the main board carries the connection message, and the share
        // button is hidden.
        Online(false);
        Do("tap CloseLeaderboard", "tap OpenSettings", "tap SaveSettings", "wait 0.5", "tap OpenLeaderboard");
        Assert.Equal("Please check your internet connection", top());
        Assert.False(Shown("shareButton"));
        Online(true);
        Do("tap CloseLeaderboard", "tap OpenSettings", "tap SaveSettings", "wait 0.5", "tap OpenLeaderboard");
        Assert.NotEqual("Please check your internet connection", top());

        // The server does not answer: both fetches end, so the next save clears and fills the boards.
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", Nowhere);
        Do("tap CloseLeaderboard", "tap OpenSettings", "tap SaveSettings", "wait 0.5");
        Online(true);
        // The first save ran while nothing answered; once online again, a second save fills the
        // boards, still in kilometres.
        Do("tap OpenSettings", "tap SaveSettings", "wait 0.5", "tap OpenLeaderboard");
        Assert.Equal("10.5", drift());
    }

    [Fact]
    public void L13_ShareWritesAScreenshotForThePhonesShareIntent()
    {
        Do("tap LoginAsGuest", "tap Share", "wait 0.2");
        // The screenshot is written into this test's data folder, which the base constructor
        // passed on through GAME_DATA_PATH.
        byte[] png = File.ReadAllBytes(Path.Combine(data, "DriftBikeScreenshot.png"));
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Take(4).ToArray());
        // Exactly one activity was started, and its text shows a PNG share of that file through a
        // file URI.
        string chooser = AndroidJavaObject.StartedActivities.Single().ToString();
        Assert.Contains("setType(image/png)", chooser);
        Assert.Contains("file://" + data + "/DriftBikeScreenshot.png", chooser);
        Assert.True(Shown("screenshotFrame"));
        // The screenshot frame is gone by about 1.3 seconds after the tap.
        Do("wait 1.1");
        Assert.False(Shown("screenshotFrame"));
    }
}
