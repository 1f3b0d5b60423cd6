using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The touch dispatch and the small scene pieces built on it (FixUI, Speech, Gauge, CustomText, Effect, UICoin, AnimEvent).
public class TouchTests : GameTest
{
	readonly Camera cam;
	readonly TouchManager tm;
	readonly List<string> log = new List<string>();

	public TouchTests() {
		GameObject c = new GameObject("Main Camera");
		c.tag = "MainCamera";
		cam = c.AddComponent<Camera>();
		cam.orthographic = true;
		tm = new GameObject("scene").AddComponent<TouchManager>();
		tm.Init();
	}

	TouchEvent Touchable(string name, Vector3 pos, string layer = "Default", Transform parent = null) {
		GameObject obj = new GameObject(name);
		obj.transform.SetParent(parent, false);
		obj.transform.position = pos;
		obj.layer = LayerMask.NameToLayer(layer);
		obj.AddComponent<BoxCollider2D>().size = new Vector2(0.2f, 0.2f);
		TouchEvent touch = obj.AddComponent<TouchEvent>();
		Listen(touch);
		return touch;
	}

	void Listen(TouchEvent touch) {
		string name = touch.name;
		touch.ClickDown.AddListener(() => log.Add(name + ":Down"));
		touch.ClickUp.AddListener(() => log.Add(name + ":Up"));
		touch.ClickCancel.AddListener(() => log.Add(name + ":Cancel"));
		touch.DragStart.AddListener(() => log.Add(name + ":DragStart"));
		touch.Drag.AddListener(() => log.Add(name + ":Drag"));
		touch.DragEnd.AddListener(() => log.Add(name + ":DragEnd"));
	}

	void Mouse(Vector2 world, bool pressed) {
		Input.SetMouse(cam.WorldToScreenPoint(world), pressed);
		Engine.Frame();
	}

	void Tap(Vector2 world) {
		Mouse(world, true);
		Mouse(world, false);
	}

	static int Mode(string mode) {
		return mode == "Main" ? TouchManager.MainMode : mode == "Sub" ? TouchManager.SubMode : mode == "Occupied" ? TouchManager.OccupiedMode : TouchManager.Ignore;
	}

	[Theory]
	[InlineData("Main Contents", "Main", true)]
	[InlineData("Main Contents", "Sub", false)]
	[InlineData("Main Contents", "Occupied", false)]
	[InlineData("Sub Contents", "Sub", true)]
	[InlineData("Default", "Occupied", true)]
	[InlineData("Ignore", "Main", false)]
	[InlineData("Default", "Ignore", false)]
	public void TapReachesTheTouchEventOnlyInAModeOfItsLayer(string layer, string mode, bool reached) {
		Touchable("item", new Vector3(0.5f, 0.5f, 0f), layer);
		tm.SetMode(Mode(mode));
		Tap(new Vector2(0.55f, 0.45f));
		Assert.Equal(reached ? new[] { "item:Down", "item:Up" } : new string[0], log);
	}

	[Fact]
	public void EachManagerSendsTheTapToTheNearestOfItsOwnTouchEvents() {
		Touchable("near", new Vector3(0f, 0f, -1f), parent: tm.transform);
		Touchable("far", new Vector3(0f, 0f, 0f), parent: tm.transform);
		TouchManager loading = new GameObject("loading").AddComponent<TouchManager>();
		loading.Init();
		Touchable("loading_item", Vector3.zero, parent: loading.transform);
		Tap(Vector2.zero);
		Assert.Equal(new[] { "near:Down", "loading_item:Down", "near:Up", "loading_item:Up" }, log);
	}

	[Fact]
	public void DragSendsDragEventsInsteadOfClickUpAndLeavingCancelsAClick() {
		TouchEvent item = Touchable("item", Vector3.zero);
		item.SetUseDrag(true);
		Mouse(Vector2.zero, true);
		Mouse(new Vector2(0.1f, 0f), true);
		Mouse(new Vector2(0.3f, 0f), true);
		Mouse(new Vector2(0.3f, 0f), false);
		Assert.Equal(new[] { "item:Down", "item:Cancel", "item:DragStart", "item:Drag", "item:DragEnd" }, log);
		Assert.Equal(0.3f, item.param.pos.x, 3);

		log.Clear();
		Touchable("button", new Vector3(1f, 0f, 0f));
		Mouse(new Vector2(1f, 0f), true);
		Mouse(new Vector2(1.5f, 0f), true);
		Mouse(new Vector2(1.5f, 0f), false);
		Assert.Equal(new[] { "button:Down", "button:Cancel" }, log);
	}

	[Fact]
	public void PressOnNothingReachesTheLatestScreenTouchEvent() {
		TouchEvent scene = new GameObject("scene_filter").AddComponent<TouchEvent>();
		TouchEvent field = new GameObject("field_filter").AddComponent<TouchEvent>();
		Listen(scene);
		Listen(field);
		tm.RegistScreenTouchEvent(scene);
		Assert.False(tm.IsExecuteScreenTouchEvent());
		tm.RegistScreenTouchEvent(field);
		Tap(new Vector2(1f, 1f));
		Assert.Equal(new[] { "field_filter:Down", "field_filter:Up" }, log);

		log.Clear();
		Assert.True(tm.IsExecuteScreenTouchEvent());
		Assert.Equal(new[] { "field_filter:Down", "field_filter:Up" }, log);

		log.Clear();
		tm.RemoveScreenTouchEvent(field);
		Tap(new Vector2(1f, 1f));
		tm.SetMode(TouchManager.OccupiedMode);
		Tap(new Vector2(1f, 1f));
		Assert.Equal(new[] { "scene_filter:Down", "scene_filter:Up" }, log);
	}

	[Fact]
	public void FixUIKeepsPositionsAndScalesFittedToTheScreen() {
		GameObject side = new GameObject("side");
		side.transform.position = new Vector3(0f, 1f, 0f);
		GameObject panel = new GameObject("panel");
		panel.transform.localScale = new Vector3(2f, 2f, 1f);
		List<Vector2> sizes = new List<Vector2>();
		new GameObject("root").AddComponent<FixUI>().Init();
		FixUI.AddFixPos(new FixUI.FixPos(1f, -1f, side, cam));
		FixUI.AddFixScale(FixUI.BaseResultion, panel);
		FixUI.AddCallbacks(size => sizes.Add(size));
		float unit = cam.orthographicSize * 2f / Screen.height;
		Assert.Equal(375f * unit, side.transform.position.x, 4);
		Assert.Equal(2f, panel.transform.localScale.x, 4);
		try {
			Screen.width = 600;
			Engine.Frame();
			Assert.Equal(300f * unit, side.transform.position.x, 4);
			Assert.Equal(1f, side.transform.position.y, 4);
			Assert.Equal(1.6f, panel.transform.localScale.x, 4);
			Assert.Equal(new Vector2(600f, 1334f), sizes.Last());
			Screen.width = 1000;
			Engine.Frame();
			Assert.Equal(2f, panel.transform.localScale.x, 4);
		} finally {
			Screen.width = 750;
		}
	}

	[Fact]
	public void SpeechShowsItsTextLetterByLetterThenExpires() {
		FieldInfo prefab_data = typeof(PrefabData).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
		Program.Load("wagon_0");
		Manager m = Manager.GetSceneManager();
		SpriteCommon.Init();
		// prefab data whose speech prefab is missing, as on the stand-in
		prefab_data.SetValue(null, new GameObject("PrefabData").AddComponent<PrefabData>());
		try {
			Speech speech = Speech.Create(m, m.transform);
			int called = 0;
			speech.SetText(Speech.TextPattern.HELLO, 0.1f, 0.5f, s => called++);
			Transform text = speech.transform.Find("text");
			System.Func<int> letters = () => text.GetComponentsInChildren<SpriteRenderer>().Count(c => c.transform != text && c.enabled);
			Engine.Run(2);
			Assert.Equal(1, letters());
			Engine.Run(28);
			Assert.Equal(5, letters());
			Engine.Run(20);
			Assert.True(speech != null);
			Engine.Run(10);
			Assert.True(speech == null);
			Assert.Equal(1, called);

			Speech stay = Speech.Create(m, m.transform);
			stay.SetText(Speech.TextPattern.HI, 0f, -1f, null);
			Engine.Run(300);
			Assert.True(stay != null);
		} finally {
			prefab_data.SetValue(null, null);
		}
	}

	[Fact]
	public void GaugeBarMovesToTheClampedRate() {
		GameObject obj = new GameObject("gauge");
		new GameObject("bg").AddComponent<SpriteRenderer>().transform.SetParent(obj.transform, false);
		SpriteRenderer bar = new GameObject("bar").AddComponent<SpriteRenderer>();
		bar.transform.SetParent(obj.transform, false);
		Gauge gauge = obj.AddComponent<Gauge>();
		gauge.Init(0.18f);
		Assert.Equal(0f, bar.size.x);
		gauge.Set(0.5f);
		Engine.Run(15);
		Assert.Equal(0.045f, bar.size.x, 3);
		Engine.Run(60);
		Assert.Equal(0.09f, bar.size.x, 4);
		gauge.Set(1.5f, false);
		Assert.Equal(0.18f, bar.size.x, 4);
	}

	[Fact]
	public void CustomTextCentresItsCharactersAndHidesTheUnused() {
		CustomText text = new GameObject("text").AddComponent<CustomText>();
		text.Init();
		text.SetText("ab1");
		text.SetText("x9");
		text.SetColor(Color.red);
		SpriteRenderer[] chars = text.GetComponentsInChildren<SpriteRenderer>().Where(c => c.transform != text.transform).ToArray();
		Assert.Equal(new[] { "font_33", "font_9", "font_1" }, chars.Select(c => c.sprite.name));
		Assert.Equal(new[] { true, true, false }, chars.Select(c => c.enabled));
		Assert.Equal(-text.pitch / 2f, chars[0].transform.localPosition.x, 5);
		Assert.Equal(text.pitch / 2f, chars[1].transform.localPosition.x, 5);
		Assert.Equal(Color.red, chars[1].color);
	}

	[Fact]
	public void CoinEffectFliesTheCoinsToTheTargetThenCallsBack() {
		Program.Load("wagon_0");
		Transform target = new GameObject("coin_ui").transform;
		target.position = new Vector3(1f, 1f, 0f);
		Effect effect = Effect.Coin(30, 3, Vector2.zero, target, Color.white);
		int called = 0;
		effect.AddFinishCallback(() => called++);
		SpriteRenderer[] coins = effect.GetComponentsInChildren<SpriteRenderer>().Where(c => c.name.StartsWith("coin_")).ToArray();
		Engine.Run(40);
		Assert.False(coins[0].enabled);
		Assert.True(coins[2].enabled);
		Assert.InRange(coins[2].transform.position.x, 0.5f, 0.99f);
		Engine.Run(17);
		Assert.Equal(0, called);
		Engine.Run(4);
		Assert.Equal(1, called);
		Assert.True(effect == null);
	}

	[Fact]
	public void UICoinCountRunsToTheCoinsAndThePaymentIconGoes() {
		Program.Load("wagon_0");
		Manager m = Manager.GetSceneManager();
		SpriteCommon.Init();
		GameObject obj = new GameObject("ui_coin");
		foreach(string part in new[] { "text", "icon", "area" }) {
			new GameObject(part).transform.SetParent(obj.transform, false);
		}
		obj.transform.Find("text").gameObject.AddComponent<CustomText>();
		SpriteRenderer area = obj.transform.Find("area").gameObject.AddComponent<SpriteRenderer>();
		UICoin ui = obj.AddComponent<UICoin>();
		ui.Init(m);
		Transform text = obj.transform.Find("text");
		System.Func<string> shown = () => string.Concat(text.GetComponentsInChildren<SpriteRenderer>().Where(c => c.transform != text && c.enabled).Select(c => c.sprite.name.Substring(5)));
		Assert.Equal(m.data.coin.ToString(), shown());
		ui.SetPayment(Data.AreaData.eArea.TOWN, 800);
		Assert.True(area.enabled);
		Engine.Run(1);
		Assert.Equal((m.data.coin + 100).ToString(), shown());
		Engine.Run(120);
		Assert.Equal((m.data.coin + 800).ToString(), shown());
		Assert.False(area.enabled);
	}

	[Fact]
	public void AnimEventCallsBackWhenItsAnimationStops() {
		GameObject obj = new GameObject("start_anim");
		Animation anim = obj.AddComponent<Animation>();
		AnimEvent anim_event = obj.AddComponent<AnimEvent>();
		int called = 0;
		anim.Play("DigStart");
		anim_event.SetFinishCallback(() => called++);
		Engine.Run(30);
		Assert.Equal(0, called);
		Engine.Run(40);
		Assert.Equal(1, called);
		anim_event.Finish();
		Assert.Equal(2, called);
		anim_event.RemoveFinishCallback();
		anim.Play("DigStart");
		Engine.Run(70);
		Assert.Equal(2, called);
	}
}
