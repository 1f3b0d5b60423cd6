using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
		Assert.Equal((false, false), (data.no_ads, Purchaser.IsPurchaserActive()));

		data.InterstitialCount(1);
		try {
			StandardPurchasingModule.MarkBoughtForTest(Purchaser.kProductIDNonConsumable[(int)Purchaser.eTYPE.ADS]);
			StandardPurchasingModule.MarkBoughtForTest(Purchaser.kProductIDNonConsumable[(int)Purchaser.eTYPE.PANDA]);
			pur.BuyNonConsumable(Purchaser.eTYPE.ADS);
			Assert.Equal((true, false), (data.no_ads, data.interstitial_on));
			Assert.Equal(-1, data.worker[10].level);
			// what the store already holds: the panda joins as a worker
			pur.SetRestore();
		} finally {
			StandardPurchasingModule.ClearBoughtForTest();
		}
		Data saved = FieldBuild.Restart();
		Assert.True(saved.no_ads);
		Assert.Equal((1, 1, 0), (saved.purchase[(int)Purchaser.eTYPE.PANDA], saved.worker[10].level, saved.purchase[(int)Purchaser.eTYPE.DONATION_1]));
	}

	[Fact]
	public void AFailedCoinVideoGivesNothingAndAnInterstitialComesEveryFifthGameUnlessAdsAreRemoved() {
		Manager m = Wagon();
		Data data = m.data;
		// the coin prompt's OK: the video fails on the ad stand-in, and the paused game goes on without the reward
		m.CoinVideoOK();
		Assert.Equal((0, true), (data.coin, Manager.IsRunning()));

		// SetResult and Finished count the minigames
		List<bool> shown = new List<bool>();
		for(int i = 0; i < 12; i++) {
			if(i == 6) data.SetPurchase((int)Purchaser.eTYPE.ADS);
			data.InterstitialCount(5);
			shown.Add(data.interstitial_on);
		}
		Assert.Equal(new[] { 4 }, Enumerable.Range(0, 12).Where(i => shown[i]));
	}

	[Fact]
	public void LinksOpenTheirPagesThePrivacyPolicyAndTheTweetInThePlayersLanguage() {
		Manager m = Wagon();
		m.data.lang = Data.eLang.French;
		// Manager.Init, after the prefabs
		LinkEvent.Init(m.data);

		TextWriter stdout = Console.Out;
		StringWriter opened = new StringWriter();
		Console.SetOut(opened);
		try {
			LinkEvent.GoToPrivacyPolicy();
			LinkEvent.PushedRecommend((int)UIRecommend.Type.PixelFarm_Cow);
			LinkEvent.DoTweet(null);
			m.data.lang = Data.eLang.Japanese;
			LinkEvent.DoTweet(null);
		} finally {
			Console.SetOut(stdout);
		}
		string[] urls = opened.ToString().Split('\n').Where(l => l.StartsWith("OpenURL: ")).Select(l => l.Substring(9).TrimEnd('\r')).ToArray();
		Assert.Equal(new[] {
			LinkEvent.PrivacyPolicyUrl + "?lang=fr",
			LinkEvent.RecommendUrl[1],
			LinkEvent.TweetUrl + Uri.EscapeDataString(LinkEvent.TweetTextEnglish),
			LinkEvent.TweetUrl + Uri.EscapeDataString(LinkEvent.TweetTextJapanese),
		}, urls);
	}
}
