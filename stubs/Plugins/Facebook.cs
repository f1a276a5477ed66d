// Stand-in for the Facebook plug-in (Facebook sign-in): signs in the account named by the
// environment setting FB_ACCOUNT ("email,first name,last name"); callbacks are called at once.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result);

    public enum HttpMethod { GET, POST, DELETE }

    public interface ILoginResult
    {
        string Error { get; }
        bool Cancelled { get; }
    }

    public interface IGraphResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface IAppLinkResult
    {
        string Url { get; }
    }

    public static class FB
    {
        class Result : ILoginResult, IGraphResult, IAppLinkResult
        {
            public string Error { get; set; }
            public bool Cancelled { get; set; }
            public IDictionary<string, object> ResultDictionary { get; set; }
            public string Url { get; set; }
        }

        static string[] account;  // email, first name, last name of the signed-in account

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get { return account != null; } }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            if (onInitComplete != null) onInitComplete();
        }

        public static void ActivateApp() { }

        // Reads FB_ACCOUNT now; when it is unset or empty the log-in is refused as cancelled.
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            string setting = Environment.GetEnvironmentVariable("FB_ACCOUNT");
            Result result = new Result();
            if (!IsInitialized)
                result.Error = "Not initialized";
            else if (string.IsNullOrWhiteSpace(setting))
                result.Cancelled = true;
            else
            {
                string[] parts = setting.Split(new[] { ',' }, 3);
                account = new string[3];
                for (int i = 0; i < 3; i++) account[i] = i < parts.Length ? parts[i].Trim() : "";
            }
            if (callback != null) callback(result);
        }

        // Answers any query with the signed-in account's email, first_name and last_name.
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            Result result = new Result();
            if (!IsLoggedIn)
                result.Error = "Not logged in";
            else
                result.ResultDictionary = new Dictionary<string, object>
                {
                    { "email", account[0] }, { "first_name", account[1] }, { "last_name", account[2] }
                };
            if (callback != null) callback(result);
        }

        public static class Mobile
        {
            // The link is the environment setting FB_APP_LINK ("" when unset).
            public static void FetchDeferredAppLinkData(FacebookDelegate<IAppLinkResult> callback)
            {
                Result result = new Result { Url = Environment.GetEnvironmentVariable("FB_APP_LINK") ?? "" };
                if (callback != null) callback(result);
            }
        }

        // Test hook: not initialized, not logged in.
        public static void ResetForTest()
        {
            IsInitialized = false;
            account = null;
        }
    }
}
