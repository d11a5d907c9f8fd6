// Stand-in for the Google Mobile Ads SDK (namespace GoogleMobileAds.Api): an ad service with no
// network. Every ad loads at once (OnAdLoaded in the next frame, IsLoaded true from then on);
// showing an interstitial fires OnAdOpening and then OnAdClosed in later frames and uses it up;
// showing a rewarded video fires OnAdOpening, OnAdRewarded, then OnAdClosed, one frame apart.
// Nothing is drawn: each ad prints a line ("Ad: ...") when it shows and when it goes away.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public enum AdPosition { Bottom }

	public class AdSize
	{
		public AdSize(int width, int height) { }
		/// <summary>The full screen width, the height the screen's size calls for.</summary>
		public static AdSize SmartBanner { get { return new AdSize(-1, -2); } }
	}

	public class AdRequest
	{
		AdRequest() { }

		public class Builder
		{
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class InterstitialAd
	{
		readonly string adUnitId;
		bool loaded, destroyed;

		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdClosed;

		public InterstitialAd(string adUnitId) { this.adUnitId = adUnitId; }

		public void LoadAd(AdRequest request)
		{
			Engine.Later(() => { if (!destroyed) loaded = true; });
		}

		public bool IsLoaded() { return loaded && !destroyed; }

		/// <summary>An interstitial shows once: a new one is loaded for the next showing.</summary>
		public void Show()
		{
			if (!IsLoaded())
			{
				Debug.LogWarning("Interstitial " + adUnitId + " is not loaded");
				return;
			}
			loaded = false;
			Engine.Later(() =>
			{
				if (destroyed) return;
				Debug.Log("Ad: interstitial shown");
				OnAdOpening?.Invoke(this, EventArgs.Empty);
				Engine.Later(() => { if (!destroyed) { Debug.Log("Ad: interstitial closed"); OnAdClosed?.Invoke(this, EventArgs.Empty); } });
			});
		}

		public void Destroy() { destroyed = true; loaded = false; }
	}

	public class BannerView
	{
		bool loaded, hidden, shown;

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<EventArgs> OnAdFailedToLoad;

		public BannerView(string adUnitId, AdSize adSize, AdPosition position) { }

		/// <summary>A banner shows itself once loaded, unless it was hidden before.</summary>
		public void LoadAd(AdRequest request)
		{
			Engine.Later(() =>
			{
				loaded = true;
				Display(!hidden);
				OnAdLoaded?.Invoke(this, EventArgs.Empty);
			});
		}

		public void Show() { hidden = false; Display(loaded); }
		public void Hide() { hidden = true; Display(false); }

		void Display(bool show)
		{
			if (show != shown) Debug.Log(show ? "Ad: banner shown" : "Ad: banner hidden");
			shown = show;
		}
	}

	public class NativeExpressAdView
	{
		bool shown;

		public NativeExpressAdView(string adUnitId, AdSize adSize, int x, int y) { }

		/// <summary>Shows at once (loaded).</summary>
		public void LoadAd(AdRequest request) { Show(); }
		public void Show() { if (!shown) Debug.Log("Ad: native banner shown"); shown = true; }
		public void Hide() { if (shown) Debug.Log("Ad: native banner hidden"); shown = false; }
	}

	public class RewardBasedVideoAd
	{
		static RewardBasedVideoAd instance;
		string adUnitId;
		bool loaded;

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<EventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdRewarded;
		public event EventHandler<EventArgs> OnAdClosed;

		static RewardBasedVideoAd() { Engine.OnReset += () => instance = null; }
		RewardBasedVideoAd() { }

		/// <summary>The one shared rewarded-video player (a fresh one, without handlers, after Engine.Reset).</summary>
		public static RewardBasedVideoAd Instance
		{
			get
			{
				if (instance == null) instance = new RewardBasedVideoAd();
				return instance;
			}
		}

		public void LoadAd(AdRequest request, string adUnitId)
		{
			this.adUnitId = adUnitId;
			Engine.Later(() =>
			{
				loaded = true;
				OnAdLoaded?.Invoke(this, EventArgs.Empty);
			});
		}

		public bool IsLoaded() { return loaded; }

		/// <summary>The video plays to its end: the player earns the reward, then the video closes.</summary>
		public void Show()
		{
			if (!loaded)
			{
				Debug.LogWarning("Rewarded video " + adUnitId + " is not loaded");
				return;
			}
			loaded = false;
			Engine.Later(() =>
			{
				Debug.Log("Ad: rewarded video shown");
				OnAdOpening?.Invoke(this, EventArgs.Empty);
				Engine.Later(() =>
				{
					OnAdRewarded?.Invoke(this, EventArgs.Empty);
					Engine.Later(() => { Debug.Log("Ad: rewarded video closed"); OnAdClosed?.Invoke(this, EventArgs.Empty); });
				});
			});
		}
	}
}
