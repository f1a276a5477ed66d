/*
 * Builds the game server's endpoint URLs. Each endpoint name is appended to a base address taken
 * from the GAME_SERVER_URL environment variable, with a local default when the variable is absent.
 */
using System;

/// <summary>
/// Addresses of the game server's endpoints, off the base URL in the setting GAME_SERVER_URL.
/// </summary>
public static class ServiceURL
{
    public static string BaseURL
    {
        get
        {
            // Read on every access, so a change to the variable shows up in the next URL built.
            string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            if (string.IsNullOrEmpty(url))
            {
                // Used when the variable is unset or empty.
                url = "http://127.0.0.1:8089/";
            }
            // Adds a missing trailing slash so names join as a path segment; a base of "host:1"
            // gives "host:1/Login".
            return url.EndsWith("/") ? url : url + "/";
        }
    }

    /// <summary>
    /// Each property is rebuilt from BaseURL on every access. UpdateScore and AddShields are what
    /// the score and shield uploads post to.
    /// </summary>
    public static string SignUp { get { return BaseURL + "SignUp"; } }
    public static string Login { get { return BaseURL + "Login"; } }
    public static string CheckEmail { get { return BaseURL + "CheckEmail"; } }
    public static string ForgotPassword { get { return BaseURL + "ForgotPassword"; } }
    public static string ResetPassword { get { return BaseURL + "ResetPassword"; } }
    public static string GetProperty { get { return BaseURL + "GetProperty"; } }
    public static string UpdateScore { get { return BaseURL + "UpdateScore"; } }
    public static string GetLeaderboard { get { return BaseURL + "GetLeaderboard"; } }
    public static string ConsumeCoins { get { return BaseURL + "ConsumeCoins"; } }
    public static string CollectMagnet { get { return BaseURL + "CollectMagnet"; } }
    public static string AddShields { get { return BaseURL + "AddShields"; } }
    public static string ConsumeShields { get { return BaseURL + "ConsumeShields"; } }
    public static string BuyAvatar { get { return BaseURL + "BuyAvatar"; } }
    public static string ApplyAvatar { get { return BaseURL + "ApplyAvatar"; } }
    public static string BuyBike { get { return BaseURL + "BuyBike"; } }
    public static string ApplyBike { get { return BaseURL + "ApplyBike"; } }
}
