// Stand-in for the game's AdMgr over its ad network (banner, interstitial, rewarded video): there is no ad, so nothing shows and play goes on.
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class BoolUnityEvent : UnityEvent<bool> {}

public class AdMgr : MonoSingleton<AdMgr> {
	public UnityEvent onInterstitialClosed = new UnityEvent();
	public UnityEvent onInterstitialFailedToLoad = new UnityEvent();
	public UnityEvent onVideoAdOpened = new UnityEvent();
	public BoolUnityEvent onVideoAdClosed = new BoolUnityEvent();

	public float AdHeight { get { return 0f; } }

	void Awake() {
		DontDestroyOnLoad(gameObject);
	}

	public override bool Initial() {
		Debug.Log("[Ads] no ad network here");
		return true;
	}

	public void ShowBanner() {
		Debug.Log("[Ads] banner: none");
	}

	public void HideBanner() {
		Debug.Log("[Ads] banner hidden");
	}

	public bool RequestInterstitial() {
		return false;
	}

	public bool IsVideoAvailable() {
		return false;
	}

	// No video to play: closed at once, without reward.
	public void PlayVideo() {
		Debug.Log("[Ads] no video");
		onVideoAdClosed.Invoke(false);
	}
}
