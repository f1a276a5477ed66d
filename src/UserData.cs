using System.Collections.Generic;

/// <summary>
/// The session's player state, shared by both scenes.
/// </summary>
public static class UserData
{
    public static bool isLoggedIn;
    public static bool isGuest;
    public static bool isOnline;

    public static string username;
    public static string firstName;
    public static string lastName;
    public static string email;
    public static string headerToken;
    public static string pictureURL;
    public static int loginid;

    public static int coins;

    public static string currentCharacter = "default";
    public static string currentBike = "Bike1";
    public static string currentColor = "red";
    public static string currentDecal = "10";

    public static int shieldCount;
    public static bool shieldUnlocked;
    public static bool magnetUnlocked;
    public static bool magnetUpgraded;

    // Per owned bike: "bikeType", "colors" and "decals" (List<string>), "turbo" and "axle" levels.
    public static List<Dictionary<string, object>> bikeData = new List<Dictionary<string, object>>();
    public static List<string> characterData = new List<string>();
}
