// Stands in for the ad service (rewarded videos and interstitials), which is not rebuilt: a rewarded video is always
// ready and counts as watched at once (nothing is shown); no interstitial ever loads or shows.
using UnityEngine;
using UnityEngine.Events;

public class AdManager : MonoBehaviour
{
	private static AdManager instance = null;

	// How the screen goes back after an interstitial closes (set by UI.CloseField).
	public bool immediate = false;

	public static AdManager Init(Manager m)
	{
		if (instance == null)
		{
			GameObject obj = new GameObject("AdManager");
			instance = obj.AddComponent<AdManager>();
			DontDestroyOnLoad(obj);
		}
		m.ad = instance;
		return instance;
	}

	public static void LoadVideo()
	{
		Debug.Log("AdManager: the ad service is not rebuilt, no video is fetched");
	}

	public static bool IsVideoLoadCompleted()
	{
		return true;
	}

	public static void PlayVideo(UnityAction played, UnityAction failed)
	{
		Debug.Log("AdManager: video counted as watched");
		played();
	}

	public static void LoadInterstitial()
	{
		Debug.Log("AdManager: the ad service is not rebuilt, no interstitial loads");
	}

	public static void IgnoreInterstitialTimer()
	{
		Debug.Log("AdManager: interstitial timer ignored, no interstitial to show");
	}

	// Returns whether an interstitial is shown (the callback then runs when it closes).
	public static bool ShowInterstitial(UnityAction closed)
	{
		Debug.Log("AdManager: no interstitial shown");
		return false;
	}

	// Closes an announcement on screen; none is ever shown.
	public static void ForceCloseAnnoucement()
	{
	}
}
