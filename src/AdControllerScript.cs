/*
 * Manages banner, interstitial and rewarded video ads through one instance that persists across
 * scene loads. Awake keeps the first instance, reads the stored ad preference and subscribes the
 * rewarded-video events once through a static flag; Start then loads the banner and interstitial
 * only when ads are enabled, and the video in every case. The reward event sets a flag that the
 * close event checks, so the game continues only if a reward arrived first. After a close or a
 * load failure, the next video or interstitial is requested 15 seconds later. Every public method
 * swallows its exceptions.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using GoogleMobileAds.Api;

public class AdControllerScript : MonoBehaviour
{
	private BannerView banner;
	/// <summary>
	/// Singleton reference; any later copy destroys its own GameObject in Awake.
	/// </summary>
	public static AdControllerScript Instance=null;
	private InterstitialAd interstitial;
	/// <summary>
	/// Static because the handlers attach to the shared RewardBasedVideoAd.Instance; it stays false
	/// if subscribing throws, so a later Awake tries again.
	/// </summary>
	private static bool handlersSet = false;

	/// <summary>
	/// Carries a reward from OnAdRewarded to OnAdClosed, where it is cleared.
	/// </summary>
	bool rewarded;

	private string bannerID, insterstitialID, videoID;

	bool showAds = true;

	void Awake()
	{
		if(Instance!=null && Instance != this)
		{
			Destroy(gameObject);
			return;
		}
		DontDestroyOnLoad(gameObject);
		Instance=this;
		// Runs before Start, so showAds is settled before any ad is requested.
		CheckAds();
		bannerID = "ca-app-pub-0000000000000000/0000000000";
		insterstitialID = "ca-app-pub-0000000000000000/0000000001";
		videoID = "ca-app-pub-0000000000000000/0000000002";

		if(!handlersSet){
			try{
				RewardBasedVideoAd.Instance.OnAdRewarded+=HandleRewardBasedVideoRewarded;
				RewardBasedVideoAd.Instance.OnAdClosed += RewardBasedVideoAd_Instance_OnAdClosed;
				RewardBasedVideoAd.Instance.OnAdFailedToLoad += RewardBasedVideoAd_Instance_OnAdFailedToLoad;
				handlersSet=true;
			}catch(Exception)
			{
			}
		}
	}

	void RewardBasedVideoAd_Instance_OnAdFailedToLoad (object sender, AdFailedToLoadEventArgs e)
	{
		try
		{
			_RequestVideoAd();
		}catch (Exception) {}
	}

	// Use this for initialization
	void Start()
	{


		try
		{
			if(showAds)
			{
				RequestBanner();
				RequestNewInterstitial();
			}
			// The video loads even with ads disabled, because showAds gates only the banner and
			// the interstitial.
			RequestVideoAd();

		}catch (Exception) {}

	}

	private void CheckAds()
	{
		// A missing key means ads stay on; only a stored 0, as RemoveAds writes, turns them off.
		if (PlayerPrefs.HasKey("ShowAds") && PlayerPrefs.GetInt ("ShowAds") == 0)
		{
			showAds = false;
		}
	}


	void RequestVideoAd ()
	{
		try
		{
			AdRequest request = new AdRequest.Builder().Build();
			RewardBasedVideoAd.Instance.LoadAd(request, videoID);
			System.GC.Collect ();
		}catch (Exception) {}
	}

	void _RequestVideoAd ()
	{
		try
		{
			// Invoke finds the method by its name string, so renaming RequestVideoAd silently
			// stops the retry.
			Invoke ("RequestVideoAd", 15f);
		}catch (Exception) {}
	}

	void HandleRewardBasedVideoRewarded (object sender, Reward args)
	{
		rewarded = true;
	}

	void RewardBasedVideoAd_Instance_OnAdClosed (object sender, EventArgs e)
	{
		try
		{
			// Closing before the reward fires skips ContinueGame.
			if(rewarded)
			{
				GameUIManager.instance.ContinueGame();
			}
			rewarded = false;
			_RequestVideoAd ();

		}catch (Exception) {}
	}

	public void ShowVideoAd()
	{
		try
		{
			// Does nothing while no video has loaded.
			if (RewardBasedVideoAd.Instance.IsLoaded())
			{
				RewardBasedVideoAd.Instance.Show();
			}
		}catch (Exception) {}
	}


	private void RequestBanner()
	{
		try
		{
			if(!showAds)
			{
				return;
			}
			banner = new BannerView(bannerID, AdSize.Banner, AdPosition.Bottom);


			AdRequest request = new AdRequest.Builder()
				.AddTestDevice("TEST_DEVICE_ID")  // My test device.
					.Build();

			// The handler hides the loaded banner, so it stays hidden until ShowBanner calls Show.
			banner.OnAdLoaded+=Banner_OnAdLoaded;

			banner.LoadAd(request);
		}
		catch (Exception) {}
	}

	void Banner_OnAdLoaded(object sender, EventArgs e)
	{
		try
		{
			if(banner!=null || !showAds)
			{
				banner.Hide();
			}
		}
		catch (Exception) {}
	}

	public void ShowInterstitial()
	{
		try
		{
			if(!showAds)
			{
				return;
			}
			// A null interstitial starts a load instead of showing one, and an unloaded one is
			// skipped.
			if (interstitial==null)
			{
				RequestNewInterstitial();
			}
			else if(interstitial.IsLoaded())
			{
				interstitial.Show();
			}
		}
		catch (Exception) {}
	}

	public void DestroyBanner()
	{
		try
		{
			if (banner != null)
			{
				banner.Hide();
				banner.Destroy();
				// Clearing the reference lets ShowBanner build a fresh banner later.
				banner = null;
			}
		}
		catch (Exception) {}
	}

	public void ShowBanner()
	{
		try
		{
			if(!showAds)
			{
				return;
			}
			if (banner == null)
			{
				RequestBanner();
			}
			else
			{
				banner.Show();
			}
		}
		catch (Exception) {}
	}

	public void HideBanner()
	{
		try
		{
			if (banner == null)
			{
				RequestBanner();
			}
			else
			{
				banner.Hide();
			}
		}
		catch (Exception) {}
	}

	void RequestNewInterstitial ()
	{
		try
		{
			// The previous ad is destroyed, so only the newest interstitial object is kept.
			if (interstitial != null)
			{
				interstitial.Destroy();
			}
			interstitial = new InterstitialAd(insterstitialID);
			interstitial.OnAdClosed+=Interstitial_OnAdClosed;
			interstitial.OnAdLoaded+=Interstitial_OnAdLoaded;
			interstitial.OnAdFailedToLoad+=Interstitial_OnAdFailedToLoad;

			AdRequest request = new AdRequest.Builder()
				.AddTestDevice("TEST_DEVICE_ID")  // My test device.
					.Build();

			interstitial.LoadAd(request);
			System.GC.Collect ();
		}
		catch (Exception) {}
	}

	void _RequestNewInterstitial()
	{
		try
		{
			Invoke ("RequestNewInterstitial", 15f);
		}
		catch (Exception) {}
	}

	void Interstitial_OnAdClosed (object sender, EventArgs e)
	{
		try
		{
			_RequestNewInterstitial();
		}
		catch (Exception) {}
	}

	void Interstitial_OnAdFailedToLoad (object sender, AdFailedToLoadEventArgs e)
	{
		try
		{
			_RequestNewInterstitial();
		}
		catch (Exception) {}
	}

	void Interstitial_OnAdLoaded (object sender, EventArgs e)
	{
	}


	public void RemoveAds()
	{
		try
		{
			// CheckAds reads this on later launches, so ads stay off across restarts.
			PlayerPrefs.SetInt("ShowAds", 0);
			showAds = false;
			HideBanner();
		}
		catch (Exception) { }
	}

}
