using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// In-app purchase, ads and links, from the wagon scene's start (it stops at PrefabData, after Purchaser.Init and AdManager.Init).
public class StoreTests : GameTest
{
	static Manager Wagon() {
		Program.Load("wagon_0");
		return Manager.GetSceneManager();
	}

	[Fact]
	public void APurchaseFailsUnpaidAndOncePaidRemovesAdsAndRestoresAWorker() {
		Manager m = Wagon();
		Data data = m.data;
		Purchaser pur = m.purchaser;
		// before the store is set up (FieldSettings.Init calls Set, which starts it) nothing can be bought
		pur.BuyNonConsumable(Purchaser.eTYPE.ADS);
		Assert.False(pur.IsInitialized());
		pur.InitializePurchasing();
		Assert.True(pur.IsInitialized());
		pur.BuyNonConsumable(Purchaser.eTYPE.ADS);
		// An initialized store with nothing bought changes no data.
		Assert.Equal((false, false), (data.no_ads, Purchaser.IsPurchaserActive()));

		data.InterstitialCount(1);
		try {
			// Bought marks stay until cleared, so finally clears them for the next test.
			StandardPurchasingModule.MarkBoughtForTest(Purchaser.kProductIDNonConsumable[(int)Purchaser.eTYPE.ADS]);
			StandardPurchasingModule.MarkBoughtForTest(Purchaser.kProductIDNonConsumable[(int)Purchaser.eTYPE.PANDA]);
			pur.BuyNonConsumable(Purchaser.eTYPE.ADS);
			Assert.Equal((true, false), (data.no_ads, data.interstitial_on));
			// Buying the ads removal alone leaves worker 10 at -1; only the restore brings the
			// panda.
			Assert.Equal(-1, data.worker[10].level);
			// what the store already holds: the panda joins as a worker
			pur.SetRestore();
		} finally {
			StandardPurchasingModule.ClearBoughtForTest();
		}
		Data saved = FieldBuild.Restart();
		Assert.True(saved.no_ads);
		// The restore saves only what was marked, so DONATION_1 stays 0.
		Assert.Equal((1, 1, 0), (saved.purchase[(int)Purchaser.eTYPE.PANDA], saved.worker[10].level, saved.purchase[(int)Purchaser.eTYPE.DONATION_1]));
	}

	// the main dog change's video button: the watched video's reward is saved, then the field shows it on its buttons (prefab content)
	[Fact]
	public void AWatchedVideoLetsTheMainDogChangeAndAnInterstitialComesEveryFifthGameUnlessAdsAreRemoved() {
		Manager m = Wagon();
		Assert.Equal(0, m.data.main_change);
		FieldMainChange change = FieldBuild.Field<FieldMainChange>(m, Field.Type.MainChange);
		// The reward is saved before the field stops at its buttons.
		Assert.Throws<NullReferenceException>(change.WatchChangerMovie);
		Data data = FieldBuild.Restart();
		Assert.Equal(1, data.main_change);

		// SetResult and Finished count the minigames
		List<bool> shown = new List<bool>();
		for(int i = 0; i < 12; i++) {
			// From i = 6 on, ads are removed.
			if(i == 6) data.SetPurchase((int)Purchaser.eTYPE.ADS);
			data.InterstitialCount(5);
			shown.Add(data.interstitial_on);
		}
		// Each call counts 5, and only the fifth call (i = 4) turns the interstitial on. The next
		// would be i = 9, but by then ads are removed.
		Assert.Equal(new[] { 4 }, Enumerable.Range(0, 12).Where(i => shown[i]));
	}

	// a field closed on an interstitial's turn (its own close is prefab content): with no interstitial shown, the UI's
	// mission button (disabled while a field is open) takes touches again
	[Fact]
	public void WhenNoInterstitialIsShownClosingAFieldGivesTheUITouchBack() {
		Manager m = Wagon();
		UI ui = FieldBuild.Install<UI>(); // what UI.Init does with its prefab's instance
		FieldBuild.Set(ui, "m", m);
		FieldBuild.Set(ui, "data", m.data);
		GameObject button = new GameObject("mission");
		BoxCollider2D collider = button.AddComponent<BoxCollider2D>();
		button.AddComponent<TouchEvent>();
		ButtonObject mission = button.AddComponent<ButtonObject>();
		mission.Init();
		FieldBuild.Set(ui, "mission_button", mission);
		// Five counts put the close on the interstitial's turn.
		for(int i = 0; i < 5; i++) m.data.InterstitialCount(5);
		UI.SetUITouchEnabled(false);
		UI.CloseField();
		Assert.True(collider.enabled);
	}

	// Review.Pushed needs Review.instance, made only by Review.Create from its prefab; the settings window's links
	// (SNS, other games, privacy policy) first press their button, part of the window's prefab.
	[Fact]
	public void TheRecommendationThePixelFarmBannerAndTheCameraButtonOpenTheirPages() {
		Manager m = Wagon();
		// Manager.Init's line after the prefabs
		LinkEvent.Init(m.data);
		m.data.lang = Data.eLang.French;
		// the UI's recommendation (a prefab's part) as ShowRecommend leaves it, before it loads the shown game's button
		UIRecommend recommend = new GameObject("UIRecommend").AddComponent<UIRecommend>();
		recommend.Init(m);
		recommend.type = UIRecommend.Type.PixelFarm_Cow;
		MethodInfo banner = typeof(Common).GetMethod("OnClickupPixelFarmBanner", BindingFlags.NonPublic | BindingFlags.Static);
		// The camera's handler sits in UI's static events array, at its button type.
		Delegate camera = ((Delegate[])typeof(UI).GetField("events", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[(int)ButtonObject.Type.ButtonCamera];

		string[] log = Logged(() => {
			// then it hides that button
			Assert.Contains("HideRecommend", Record.Exception(recommend.Pushed).StackTrace);
			banner.Invoke(null, new object[] { null });
			camera.DynamicInvoke(new object[] { null });
			m.data.lang = Data.eLang.Japanese;
			camera.DynamicInvoke(new object[] { null });
		});
		// The French camera link uses the English text; only Japanese gets its own.
		Assert.Equal(new[] {
			"OpenURL: https://example.com/apps/pixelfarm?banner=cow",
			"OpenURL: https://example.com/apps/pixelfarm?banner=boy",
			"OpenURL: " + LinkEvent.TweetUrl + Uri.EscapeDataString(LinkEvent.TweetTextEnglish),
			"OpenURL: " + LinkEvent.TweetUrl + Uri.EscapeDataString(LinkEvent.TweetTextJapanese),
		}, log);
	}

	// what the code prints (the stand-ins' Debug.Log and Application.OpenURL) while the action runs
	static string[] Logged(Action action) {
		TextWriter stdout = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try {
			action();
		} finally {
			Console.SetOut(stdout);
		}
		// Empty entries are dropped, so a \r\n ending gives one entry per line.
		return log.ToString().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
	}
}
