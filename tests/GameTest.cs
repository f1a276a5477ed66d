using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Facebook.Unity;
using GoogleMobileAds.Api;
using OnePF;
using ScreenRecording;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game afresh through the host's scenes: its own data folder, the session's
/// statics as at launch, and the server stand-in (one for all tests) or no connection at all.
/// </summary>
public abstract class GameTest : IDisposable
{
    static GameServer server;
    static string serverUrl;
    // The scripts' static fields as the program starts (lists start empty).
    static readonly Dictionary<FieldInfo, object> Launch = new Dictionary<FieldInfo, object>();

    static GameTest()
    {
        foreach (Type t in typeof(UserData).Assembly.GetTypes())
        {
            if (t.IsGenericTypeDefinition || t.Name.Contains('<')) continue;
            RuntimeHelpers.RunClassConstructor(t.TypeHandle);
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsLiteral && !f.IsInitOnly) Launch[f] = f.GetValue(null);
        }
    }

    protected readonly string data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", data);
        foreach (string setting in new[] { "FB_ACCOUNT", "FB_APP_LINK", "PLAY_GAMES_ACCOUNT", "GAME_SERVER_START_COINS" })
            Environment.SetEnvironmentVariable(setting, null);
        Online(true);
        OpenIAB.ResetForTest(); // the store keeps what was bought over restarts, not between tests
        Restart(false);
    }

    /// <summary>A new launch of the program: statics as at launch, then the landing scene.</summary>
    protected static void Restart(bool start = true)
    {
        Assert.Empty(Player.Errors);
        Player.Reset();
        foreach (KeyValuePair<FieldInfo, object> launch in Launch)
            launch.Key.SetValue(null, launch.Value is IList ? Activator.CreateInstance(launch.Value.GetType()) : launch.Value);
        FB.ResetForTest();
        InterstitialAd.Reset();
        RewardBasedVideoAd.Reset();
        ScreenRecorder.ResetForTest();
        if (start) Phone.Start();
    }

    /// <summary>Online: the server stand-in also answers the connection check. Offline: nothing answers.</summary>
    protected static void Online(bool online)
    {
        if (server == null)
        {
            serverUrl = FreeAddress();
            Nowhere = FreeAddress();
            server = GameServer.Start(serverUrl, Path.Combine(Path.GetTempPath(), "game-test-server-" + Guid.NewGuid().ToString("N") + ".json"));
        }
        string url = online ? serverUrl : Nowhere;
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
        Environment.SetEnvironmentVariable("WWW_HOSTS", "www.google.com=" + url);
    }

    /// <summary>An address on this machine where nothing listens.</summary>
    protected static string Nowhere;

    static string FreeAddress()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        return url;
    }

    protected static string Do(params string[] commands)
    {
        string output = "";
        foreach (string c in commands) output = Phone.Do(c);
        return output;
    }

    protected static GameObject Find(string name) { return Phone.Find(name); }
    protected static T Get<T>(string name) { return Find(name).GetComponent<T>(); }
    protected static string Text(string name) { return Get<Text>(name).text; }
    protected static bool Shown(string name) { return Find(name) != null; }
    protected static string Toast() { return Shown("toast") ? Text("toastText") : ""; }

    protected static string Unique(string prefix) { return prefix + Guid.NewGuid().ToString("N").Substring(0, 8); }

    /// <summary>Signs up through the sign-up panel (starting with that many coins) and logs in.</summary>
    protected static string SignUpAndLogIn(int coins = 0)
    {
        string user = Unique("rider");
        Environment.SetEnvironmentVariable("GAME_SERVER_START_COINS", coins.ToString());
        Do("tap SignUp", "type firstNameField Ann", "type lastNameField Lee", "type userNameField_SignUp " + user,
            "type emailField " + user + "@example.com", "type passwordField_SignUp secret1", "tap Signup", "wait 0.5", "tap Login", "wait 1");
        return user;
    }

    public void Dispose()
    {
        Assert.Empty(Player.Errors);
        Player.Reset();
        try { Directory.Delete(data, true); } catch (IOException) { }
    }
}
