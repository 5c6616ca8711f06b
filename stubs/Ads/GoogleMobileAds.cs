// Stand-in for the ads plug-in (GoogleMobileAds.Api: BannerView, InterstitialAd, AdRequest, AdSize), going through
// the project's own client interfaces with one stand-in client that prints each call. InterstitialAd is the
// IAdListener that turns the client's calls into its events; a shown interstitial closes a second later.
using System;
using GoogleMobileAds.Common;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public class AdSize
	{
		public static readonly AdSize Banner = new AdSize(320, 50);
		public int Width, Height;
		public AdSize(int width, int height) { Width = width; Height = height; }
		public override string ToString() { return Width + "x" + Height; }
	}

	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class BannerView
	{
		readonly IGoogleMobileAdsBannerClient m_client = new StandInAdsClient(null);
		public BannerView(string adUnitId, AdSize adSize, AdPosition position) { m_client.CreateBannerView(adUnitId, adSize, position); }
		public void LoadAd(AdRequest request) { m_client.LoadAd(request); }
		public void Destroy() { m_client.DestroyBannerView(); }
	}

	public class InterstitialAd : IAdListener
	{
		readonly IGoogleMobileAdsInterstitialClient m_client;
		public event EventHandler<EventArgs> AdClosed;

		public InterstitialAd(string adUnitId)
		{
			m_client = new StandInAdsClient(this);
			m_client.CreateInterstitialAd(adUnitId);
		}

		public void LoadAd(AdRequest request) { m_client.LoadAd(request); }
		public bool IsLoaded() { return m_client.IsLoaded(); }
		public void Show() { m_client.ShowInterstitial(); }
		public void Destroy() { m_client.DestroyInterstitial(); }

		/// <summary>
		/// Only FireAdClosed reaches the app here, as the stub declares no AdLoaded, AdOpened or
		/// other events, unlike the plug-in's InterstitialAd, which raises each of them.
		/// </summary>
		void IAdListener.FireAdLoaded() { }
		void IAdListener.FireAdFailedToLoad(string message) { }
		void IAdListener.FireAdOpened() { }
		void IAdListener.FireAdClosing() { }
		void IAdListener.FireAdClosed() { if (AdClosed != null) AdClosed(this, EventArgs.Empty); }
		void IAdListener.FireAdLeftApplication() { }
	}
}

namespace GoogleMobileAds.Common
{
	using GoogleMobileAds.Api;

	internal class StandInAdsClient : IGoogleMobileAdsBannerClient, IGoogleMobileAdsInterstitialClient
	{
		readonly IAdListener m_listener;
		string m_adUnitId;
		bool m_loaded;

		public StandInAdsClient(IAdListener listener) { m_listener = listener; }

		public void CreateBannerView(string adUnitId, AdSize adSize, AdPosition position)
		{
			m_adUnitId = adUnitId;
			Console.WriteLine("[ads] banner " + adSize + " at " + position);
		}

		public void CreateInterstitialAd(string adUnitId) { m_adUnitId = adUnitId; }

		public void LoadAd(AdRequest request)
		{
			// A load succeeds at once and never fails, whereas the plug-in loads from the network
			// and can report a failure later.
			m_loaded = true;
			Console.WriteLine("[ads] " + (m_listener == null ? "banner" : "interstitial") + " requested for " + m_adUnitId);
			if (m_listener != null)
				m_listener.FireAdLoaded();
		}

		public void ShowBannerView() { Console.WriteLine("[ads] banner shown"); }
		public void HideBannerView() { Console.WriteLine("[ads] banner hidden"); }
		public void DestroyBannerView() { Console.WriteLine("[ads] banner removed"); }
		public bool IsLoaded() { return m_loaded; }

		public void ShowInterstitial()
		{
			Console.WriteLine("[ads] interstitial shown");
			m_listener.FireAdOpened();
			Engine.Post(1f, () => { Console.WriteLine("[ads] interstitial closed"); m_listener.FireAdClosed(); });
		}

		public void DestroyInterstitial()
		{
			m_loaded = false;
			Console.WriteLine("[ads] interstitial destroyed");
		}
	}
}
