// Stand-in for the GoogleMobileAds plug-in (ad service): blank test ads that draw nothing, only
// keep their state. Events are raised synchronously inside the calls.
using System;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        AdRequest() { }

        public class Builder
        {
            // Test devices only matter to the real service.
            public Builder AddTestDevice(string deviceId) { return this; }

            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();

        AdSize() { }
    }

    public enum AdPosition { Bottom }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class BannerView
    {
        // The last banner created, so tests can see whether it is shown.
        public static BannerView Current { get; private set; }

        public event EventHandler<EventArgs> OnAdLoaded;

        public bool IsShown { get; private set; }
        public bool IsDestroyed { get; private set; }

        public BannerView(string adUnitId, AdSize size, AdPosition position) { Current = this; }

        // A loaded banner appears, as on the phone, then OnAdLoaded is raised.
        public void LoadAd(AdRequest request)
        {
            if (IsDestroyed) return;
            IsShown = true;
            if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty);
        }

        public void Show() { if (!IsDestroyed) IsShown = true; }

        public void Hide() { IsShown = false; }

        public void Destroy()
        {
            IsShown = false;
            IsDestroyed = true;
        }
    }

    public class InterstitialAd
    {
        // How many interstitials were shown since the last Reset.
        public static int ShowCount { get; private set; }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<EventArgs> OnAdClosed;
#pragma warning disable 67 // a blank test ad never fails to load
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
#pragma warning restore 67

        bool loaded, destroyed;

        public InterstitialAd(string adUnitId) { }

        public void LoadAd(AdRequest request)
        {
            if (destroyed) return;
            loaded = true;
            if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty);
        }

        public bool IsLoaded() { return loaded; }

        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            ShowCount++;
            if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
        }

        public void Destroy()
        {
            loaded = false;
            destroyed = true;
        }

        // For tests.
        public static void Reset() { ShowCount = 0; }
    }

    public class RewardBasedVideoAd
    {
        public static RewardBasedVideoAd Instance { get; private set; } = new RewardBasedVideoAd();

        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;
#pragma warning disable 67 // a blank test ad never fails to load
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
#pragma warning restore 67

        bool loaded;

        RewardBasedVideoAd() { }

        public void LoadAd(AdRequest request, string adUnitId) { loaded = true; }

        public bool IsLoaded() { return loaded; }

        // The video is watched to the end: the reward comes, then the close.
        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            if (OnAdRewarded != null) OnAdRewarded(this, new Reward { Type = "reward", Amount = 1 });
            if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
        }

        // For tests: a fresh singleton without handlers.
        public static void Reset() { Instance = new RewardBasedVideoAd(); }
    }
}
