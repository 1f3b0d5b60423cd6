using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// In-app purchase, ads and links, reached through the UI's button handlers as the game's buttons call them.
public class StoreTests : GameTest
{
	static void Set(object target, string name, object value) {
		FieldInfo f = null;
		for(Type t = target.GetType(); f == null; t = t.BaseType) f = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
		f.SetValue(target, value);
	}

	// the scene's UI (a prefab) as UI._init keeps it
	static UI Ui(Manager m) {
		UI ui = new GameObject("ui_camera").AddComponent<UI>();
		Set(ui, "m", m);
		Set(ui, "data", m.data);
		UI.SetInstance(ui);
		return ui;
	}

	// a button as the prefabs have it: it sinks and rises through its animation
	static ButtonObject NewButton(Transform parent, string path) {
		ButtonObject button = FieldBuild.Button(parent, path);
		button.gameObject.AddComponent<Animation>();
		return button;
	}

	static ButtonObject Button(Transform parent, string path, ButtonObject.Type type) {
		ButtonObject button = NewButton(parent, path);
		button.Init();
		button.type = type;
		return button;
	}

	static void Push(Transform parent, string path, ButtonObject.Type type) {
		UI.PushedButton(Button(parent, path, type));
	}

	static bool Enabled(ButtonObject button) {
		return button.GetComponent<BoxCollider2D>().enabled;
	}

	[Fact]
	public void RemoveAdsPurchaseFailsUnpaidRestoresNothingAndSetsNoAdsOncePaid() {
		Program.Load("wagon_0");
		Manager m = Manager.GetSceneManager();
		Data data = m.data;
		FieldSettings settings = new GameObject("settings").AddComponent<FieldSettings>();
		settings.data = data;
		settings.type = Field.Type.Setting;
		settings.detail_type = FieldSettings.DetailType.RemoveAds;
		Set(settings, "pur", m.purchaser);
		ButtonObject buy = Button(settings.transform, "detail/button_0", ButtonObject.Type.Purchase);
		Set(settings, "detail_buttons", new List<ButtonObject> { buy });
		// FieldSettings.Init
		m.purchaser.Set(settings);
		Set(Ui(m), "field", settings);

		UI.PushedButton(buy);
		Assert.Equal((false, ButtonObject.State.Convex, false), (data.no_ads, buy.state, Purchaser.IsPurchaserActive()));
		Push(settings.transform, "restore", ButtonObject.Type.PurchaseRestore);
		Assert.All(data.purchase, p => Assert.Equal(0, p));

		data.InterstitialCount(1);
		try {
			StandardPurchasingModule.MarkBoughtForTest(Purchaser.kProductIDNonConsumable[(int)Purchaser.eTYPE.ADS]);
			UI.PushedButton(buy);
		} finally {
			StandardPurchasingModule.ClearBoughtForTest();
		}
		Assert.Equal((true, false, 0), (data.no_ads, data.interstitial_on, data.purchase.Skip(1).Sum()));
		Assert.True(FieldBuild.Restart().no_ads);
	}

	[Fact]
	public void PuzzleDoubleCoinVideoFailsWithoutRewardAndTheFinishGoesBackWithoutAnInterstitial() {
		Program.Load("puzzle");
		PuzzleManager pm = (PuzzleManager)Manager.GetSceneManager();
		// PuzzleManager.Init, after the prefabs
		Sound.Init(pm.data);
		Ui(pm);
		// the result board (a prefab) as PuzzleManager.SetResult names it
		PuzzleResult result = FieldBuild.Child<PuzzleResult>(pm.transform, "Result");
		FieldBuild.Node(result.transform, "Text");
		ButtonObject bag = NewButton(result.transform, "CoinBag");
		ButtonObject movie = NewButton(result.transform, "MovieButton");
		movie.type = ButtonObject.Type.PuzzleCoinDouble;
		FieldBuild.Child<CustomText>(movie.transform, "mark/score/text");
		FieldBuild.Child<CustomText>(result.transform, "Score/text");
		FieldBuild.Child<SpriteRenderer>(result.transform, "Bg");
		result.Init(30, pm);
		result.SetButton();

		UI.PushedButton(movie);
		Assert.Equal((true, true, false), (movie.gameObject.activeSelf, Enabled(bag), PuzzleManager.IsPlayVideo()));

		// SetResult counts the games: the fifth asks for an interstitial
		for(int i = 0; i < 5; i++) pm.data.InterstitialCount(5);
		Assert.True(pm.data.interstitial_on);
		pm.game_mode = PuzzleManager.eMode.END;
		Loading.state = Loading.State.None;
		try {
			Push(pm.transform, "finish", ButtonObject.Type.PuzzleFinish);
			Assert.Equal((PuzzleManager.eMode.END, Loading.State.Show), (pm.game_mode, Loading.state));
		} finally {
			Loading.state = Loading.State.None;
		}
	}

	[Fact]
	public void LinkButtonsOpenTheirPagesThePrivacyPolicyInThePlayersLanguage() {
		Program.Load("wagon_0");
		Manager m = Manager.GetSceneManager();
		m.data.lang = Data.eLang.French;
		// Manager.Init, after the prefabs
		LinkEvent.Init(m.data);
		UI ui = Ui(m);
		UIRecommend recommend = new GameObject("recommend").AddComponent<UIRecommend>();
		recommend.Init(m);
		recommend.type = UIRecommend.Type.PixelFarm_Cow;
		recommend.state = UIRecommend.State.Running;
		Set(recommend, "contents", Button(recommend.transform, "recommend_game_2", ButtonObject.Type.Recommend));
		Set(ui, "ui_recommend", recommend);

		TextWriter stdout = Console.Out;
		StringWriter opened = new StringWriter();
		Console.SetOut(opened);
		try {
			Push(ui.transform, "policy", ButtonObject.Type.PrivacyPolicy);
			Push(ui.transform, "recommend", ButtonObject.Type.Recommend);
			ButtonObject camera = Button(ui.transform, "camera", ButtonObject.Type.ButtonCamera);
			UI.PushedButton(camera);
			m.data.lang = Data.eLang.Japanese;
			UI.PushedButton(camera);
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
		Assert.Equal(UIRecommend.State.Hide, recommend.state);
	}
}
