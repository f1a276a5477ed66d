// Stand-in for the Google Play Games plug-in (Google sign-in): signs in the account named by the
// environment setting PLAY_GAMES_ACCOUNT ("email,display name"); callbacks are called at once.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public enum CommonStatusCodes { Success = 0, SignInRequired = 4, Error = 13 }

    // Options only matter to the real service.
    public class PlayGamesClientConfiguration
    {
        PlayGamesClientConfiguration() { }

        public class Builder
        {
            public Builder RequireGooglePlus() { return this; }

            public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        class LocalUser : ILocalUser
        {
            internal string Email, DisplayName;  // null while signed out

            // Reads PLAY_GAMES_ACCOUNT now; succeeds iff it is set.
            public void Authenticate(Action<bool> callback)
            {
                string setting = Environment.GetEnvironmentVariable("PLAY_GAMES_ACCOUNT");
                bool ok = !string.IsNullOrWhiteSpace(setting);
                string[] parts = ok ? setting.Split(new[] { ',' }, 2) : new string[0];
                Email = ok ? parts[0].Trim() : null;
                DisplayName = ok ? (parts.Length > 1 ? parts[1].Trim() : "") : null;
                if (callback != null) callback(ok);
            }
        }

        static PlayGamesPlatform instance;

        readonly LocalUser user = new LocalUser();

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance
        {
            get { return instance ?? (instance = new PlayGamesPlatform()); }
        }

        public ILocalUser localUser { get { return user; } }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) { }

        // Makes the platform UnityEngine.Social.Active.
        public static PlayGamesPlatform Activate()
        {
            UnityEngine.Social.Active = Instance;
            return Instance;
        }

        public void GetUserEmail(Action<CommonStatusCodes, string> callback)
        {
            if (callback == null) return;
            if (user.Email != null) callback(CommonStatusCodes.Success, user.Email);
            else callback(CommonStatusCodes.SignInRequired, null);
        }

        public string GetUserDisplayName() { return user.DisplayName ?? ""; }

        public void SignOut() { user.Email = user.DisplayName = null; }
    }
}
