/*
 * Tests how TouchManager sends mouse input to TouchEvent components, and checks FixUI, CustomText
 * and the coin Effect. Each test starts from the constructor's orthographic main camera and a
 * TouchManager on an object named "scene". Touchable builds a 0.2 by 0.2 collider with a
 * TouchEvent whose events Listen records as "name:Event" strings in log. Mouse turns a world point
 * into screen input and runs exactly one frame, and Tap is one pressed frame followed by one
 * released frame. The tests compare log with the expected order of events.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The touch dispatch and the small scene pieces that the game's own code builds (FixUI, CustomText, Effect).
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
		// The box reaches 0.1 either side of the centre, so a point more than 0.1 away on either
		// axis misses it.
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
		// The point goes through the camera so tests can be written in world coordinates.
		Input.SetMouse(cam.WorldToScreenPoint(world), pressed);
		Engine.Frame();
	}

	void Tap(Vector2 world) {
		Mouse(world, true);
		Mouse(world, false);
	}

	[Fact]
	public void ATapReachesATouchEventOnlyInAModeOfItsLayer() {
		// Each case pairs an object's layer with the manager's mode and says whether a tap should
		// reach it.
		var cases = new (string layer, int mode, bool reached)[] {
			("Main Contents", TouchManager.MainMode, true),
			("Main Contents", TouchManager.SubMode, false),
			("Sub Contents", TouchManager.SubMode, true),
			("Sub Contents", TouchManager.OccupiedMode, false),
			("Default", TouchManager.OccupiedMode, true),
			("Ignore", TouchManager.MainMode, false),
			("Default", TouchManager.Ignore, false),
		};
		foreach(var c in cases) {
			TouchEvent item = Touchable("item", new Vector3(0.5f, 0.5f, 0f), c.layer);
			tm.SetMode(c.mode);
			// The point (0.55, 0.45) lies inside the box around (0.5, 0.5), which spans 0.4 to 0.6
			// on both axes, so a miss can only come from the layer and mode rule.
			Tap(new Vector2(0.55f, 0.45f));
			Assert.True((c.reached ? new[] { "item:Down", "item:Up" } : new string[0]).SequenceEqual(log), c.layer + " in mode " + c.mode + ": " + string.Join(",", log));
			// Destroying the object right away keeps it from catching the taps of the next case.
			Object.DestroyImmediate(item.gameObject);
			log.Clear();
		}
	}

	[Fact]
	public void EachManagerSendsTheTapToTheNearestOfItsOwnTouchEvents() {
		Touchable("far", new Vector3(0f, 0f, 0f), parent: tm.transform);
		// Both objects sit at the origin; only the one at z -1 nearer the camera receives the tap.
		Touchable("near", new Vector3(0f, 0f, -1f), parent: tm.transform);
		TouchManager loading = new GameObject("loading").AddComponent<TouchManager>();
		loading.Init();
		Touchable("loading_item", Vector3.zero, parent: loading.transform);
		Tap(Vector2.zero);
		// The log shows both managers handle the same press frame before either handles the
		// release, and the "scene" manager comes first in each frame.
		Assert.Equal(new[] { "near:Down", "loading_item:Down", "near:Up", "loading_item:Up" }, log);
	}

	[Fact]
	public void DragSendsDragEventsInsteadOfClickUpAndLeavingCancelsAClick() {
		TouchEvent item = Touchable("item", Vector3.zero);
		item.SetUseDrag(true);
		Mouse(Vector2.zero, true);
		// A move of 0.1 stays on the box edge, and the move to 0.3 turns the press into a drag,
		// which cancels the click and sends DragStart.
		Mouse(new Vector2(0.1f, 0f), true);
		Mouse(new Vector2(0.3f, 0f), true);
		Mouse(new Vector2(0.3f, 0f), false);
		Assert.Equal(new[] { "item:Down", "item:Cancel", "item:DragStart", "item:Drag", "item:DragEnd" }, log);
		// The release position is what the event's param holds.
		Assert.Equal(0.3f, item.param.pos.x, 3);

		log.Clear();
		Touchable("button", new Vector3(1f, 0f, 0f));
		Mouse(new Vector2(1f, 0f), true);
		Mouse(new Vector2(1.5f, 0f), true);
		Mouse(new Vector2(1.5f, 0f), false);
		// Without drag enabled, releasing 0.5 away, outside the box, sends Cancel instead of Up.
		Assert.Equal(new[] { "button:Down", "button:Cancel" }, log);
	}

	[Fact]
	public void AHeldPressSendsClickMoveEveryFrame() {
		TouchEvent arrow = Touchable("arrow", Vector3.zero);
		int moves = 0;
		arrow.ClickMove.AddListener(() => moves++);
		for (int i = 0; i < 4; i++) Mouse(Vector2.zero, true);
		Mouse(Vector2.zero, false);
		// Four pressed frames give three moves because the first frame sends Down instead of
		// ClickMove.
		Assert.Equal(3, moves);
		Assert.Equal(new[] { "arrow:Down", "arrow:Up" }, log);
	}

	[Fact]
	public void PressOnNothingReachesTheLatestScreenTouchEvent() {
		TouchEvent scene = new GameObject("scene_filter").AddComponent<TouchEvent>();
		TouchEvent field = new GameObject("field_filter").AddComponent<TouchEvent>();
		Listen(scene);
		Listen(field);
		tm.RegistScreenTouchEvent(scene);
		// The call returns false while only one screen event is registered, and it records
		// nothing.
		Assert.False(tm.IsExecuteScreenTouchEvent());
		tm.RegistScreenTouchEvent(field);
		// The point (1, 1) hits no collider, so the press goes to the screen event registered
		// last.
		Tap(new Vector2(1f, 1f));
		Assert.Equal(new[] { "field_filter:Down", "field_filter:Up" }, log);

		log.Clear();
		Assert.True(tm.IsExecuteScreenTouchEvent());
		// The call itself fired Down and Up on the latest screen event, since the log was cleared
		// just before it.
		Assert.Equal(new[] { "field_filter:Down", "field_filter:Up" }, log);

		log.Clear();
		tm.RemoveScreenTouchEvent(field);
		Tap(new Vector2(1f, 1f));
		tm.SetMode(TouchManager.OccupiedMode);
		Tap(new Vector2(1f, 1f));
		// The OccupiedMode tap added nothing, so only the tap made before it reached the scene
		// filter.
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
		// unit is the world size of one screen pixel, since an orthographic camera shows twice
		// orthographicSize over the screen height.
		float unit = cam.orthographicSize * 2f / Screen.height;
		// At the default width of 750, the side object sits 375 pixels' worth to the right.
		Assert.Equal(375f * unit, side.transform.position.x, 4);
		Assert.Equal(2f, panel.transform.localScale.x, 4);
		try {
			Screen.width = 600;
			Engine.Frame();
			Assert.Equal(300f * unit, side.transform.position.x, 4);
			Assert.Equal(1f, side.transform.position.y, 4);
			// Narrowing to 600 scales the panel from 2 to 2 × 600 / 750 = 1.6.
			Assert.Equal(1.6f, panel.transform.localScale.x, 4);
			Assert.Equal(new Vector2(600f, 1334f), sizes.Last());
			Screen.width = 1000;
			Engine.Frame();
			// At width 1000 the scale goes back to 2 instead of growing past it.
			Assert.Equal(2f, panel.transform.localScale.x, 4);
		} finally {
			// The width is restored so later tests see the default screen.
			Screen.width = 750;
		}
	}

	[Fact]
	public void CustomTextCentresItsCharactersAndHidesTheUnused() {
		CustomText text = new GameObject("text").AddComponent<CustomText>();
		text.Init();
		text.SetText("ab1");
		text.SetText("x9");
		text.SetColor(Color.red);
		SpriteRenderer[] chars = text.GetComponentsInChildren<SpriteRenderer>().Where(c => c.transform != text.transform).ToArray();
		// The first text created three characters, and the shorter second text hides the third.
		Assert.Equal(new[] { true, true, false }, chars.Select(c => c.enabled));
		// The two characters shown are centred half a pitch either side of the origin.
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
		// After 40 frames the first coin has arrived and is hidden, while the third is still
		// flying toward the target at x 1.
		Assert.False(coins[0].enabled);
		Assert.True(coins[2].enabled);
		Assert.InRange(coins[2].transform.position.x, 0.5f, 0.99f);
		Engine.Run(17);
		Assert.Equal(0, called);
		Engine.Run(4);
		Assert.Equal(1, called);
		// A destroyed Unity object compares equal to null, so this shows the effect removed itself
		// after calling back.
		Assert.True(effect == null);
	}
}
