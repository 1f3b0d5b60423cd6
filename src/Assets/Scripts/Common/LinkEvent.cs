/*
 * Opens the game's outside pages through Application.OpenURL. Init must be called with the Data
 * first, because LangQuery and DoTweet read it. Only the privacy policy and apps pages get a
 * language query. The share text is chosen by language and escaped before it is appended.
 */
using UnityEngine;

// Opens the game's pages outside the app (store review, privacy policy, social account, other games, sharing).
public class LinkEvent {
	// Addresses of the game's pages (placeholders).
	public const string ReviewUrl = "https://example.com/shibainu/review";
	public const string PrivacyPolicyUrl = "https://example.com/shibainu/privacy_policy";
	public const string SnsUrl = "https://example.com/shibainu/sns";
	public const string AppsUrl = "https://example.com/apps";
	public const string TweetUrl = "https://example.com/share?text=";
	/// <summary>
	/// The index matches UIRecommend.Type, as marked on each entry.
	/// </summary>
	public static readonly string[] RecommendUrl = {
		"https://example.com/apps/pixelfarm?banner=boy",	// UIRecommend.Type.PixelFarm_Boy (and the Pixel Farm banner)
		"https://example.com/apps/pixelfarm?banner=cow",	// UIRecommend.Type.PixelFarm_Cow
	};
	public const string TweetTextJapanese = "しばいぬたちのクレープ屋さん #shibainu";
	public const string TweetTextEnglish = "The shiba inu crepe wagon #shibainu";

	/// <summary>
	/// Set only by Init; it stays null until Init is called.
	/// </summary>
	private static Data data;

	public static void Init (Data _data) {
		data = _data;
	}

	/// <summary>
	/// Builds a query such as "?lang=" followed by Converter.LangStr's code for the current
	/// language.
	/// </summary>
	private static string LangQuery () {
		return "?lang=" + Converter.LangStr (data.lang);
	}

	public static void GoReview () {
		Application.OpenURL (ReviewUrl);
	}

	public static void GoToPrivacyPolicy () {
		Application.OpenURL (PrivacyPolicyUrl + LangQuery ());
	}

	public static void GoToSns () {
		Application.OpenURL (SnsUrl);
	}

	public static void GoTodApps () {
		Application.OpenURL (AppsUrl + LangQuery ());
	}

	public static void DoTweet (UI ui) {
		// Japanese players get the Japanese text and every other language gets the English text;
		// EscapeDataString percent-encodes the spaces and "#" so they stay inside the text
		// parameter.
		Application.OpenURL (TweetUrl + System.Uri.EscapeDataString (data.Lang () == Data.eLang.Japanese ? TweetTextJapanese : TweetTextEnglish));
	}

	public static void PushedRecommend (int type) {
		// type must be 0 or 1; any other value throws IndexOutOfRangeException.
		Application.OpenURL (RecommendUrl [type]);
	}
}
