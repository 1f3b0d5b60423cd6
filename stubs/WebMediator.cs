// Stands in for the web-view/consent plug-in (banner, consent form, device and screen details), which is not rebuilt.
using UnityEngine;

public class WebMediator
{
	public class ScreenInfo
	{
		public float Height;
		// Share of the height kept free at the bottom of the screen (none here).
		public float Yper;
	}

	public static void Install(bool no_ads)
	{
		Debug.Log("WebMediator: the plug-in is not rebuilt, no banner is shown" + (no_ads ? " (ads removed)" : ""));
	}

	// No region look-up: the player counts as outside the EEA, so no consent form is needed.
	public static bool IsEEA()
	{
		return false;
	}

	public static void SetConsentForm()
	{
		Debug.Log("WebMediator: no consent form to show");
	}

	public static string GetVersion()
	{
		return typeof(WebMediator).Assembly.GetName().Version.ToString(3);
	}

	public static ScreenInfo GetScreenInfo()
	{
		ScreenInfo info = new ScreenInfo();
		info.Height = Screen.height;
		info.Yper = 0f;
		return info;
	}
}
