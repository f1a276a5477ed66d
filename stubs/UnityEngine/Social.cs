// Stand-in for the engine's social API (UnityEngine.Social, UnityEngine.SocialPlatforms): only
// the local user's sign-in. Without an active platform, sign-in fails.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        class NoPlatform : ISocialPlatform, ILocalUser
        {
            public ILocalUser localUser { get { return this; } }
            public void Authenticate(Action<bool> callback) { callback(false); }
        }

        internal static readonly ISocialPlatform None = new NoPlatform();
        public static ISocialPlatform Active = None;

        public static ILocalUser localUser { get { return Active.localUser; } }
    }
}
