using System;
using UnityEngine;
using Xunit;

// Sound, its units and settings; the crepe plates and the drinks of the wagon.
public class SoundTests : GameTest
{
	Manager Wagon() {
		Program.Load("wagon_0");
		return Manager.GetSceneManager();
	}

	static AudioSource Bgm() {
		return GameObject.Find("Sound").GetComponents<AudioSource>()[0];
	}

	static SoundUnit Unit(string name, Sound.Type type) {
		return new GameObject(name).AddComponent<SoundUnit>().Init(type, Resources.Load<AudioClip>("Sound/Se/" + name));
	}

	[Fact]
	public void SettingsVolumeReachesThePlayingSourcesTheUnitsAndTheSaveData() {
		Manager m = Wagon();
		SoundUnit river = Unit("River", Sound.Type.BGM);
		SoundUnit fountain = Unit("Fountain", Sound.Type.SE);
		Sound.PlayBgm(m.area, true);
		GameObject slider = new GameObject("bgm");
		foreach(string part in new[] { "ban", "knob", "touch" }) {
			new GameObject(part).transform.SetParent(slider.transform, false);
		}
		slider.transform.Find("touch").gameObject.AddComponent<TouchEvent>();
		FieldSettings.SoundController bgm = new FieldSettings.SoundController(Sound.Type.BGM, slider.transform);

		bgm.SetKnobPos(0f);
		Assert.True(bgm.ban.activeSelf);
		Sound.SetBgmVolume(0.5f);
		Sound.SetSeVolume(0.2f);
		bgm.SetKnobPos(0.5f);
		Assert.False(bgm.ban.activeSelf);
		Assert.Equal(0.55f, bgm.knob.transform.localPosition.x, 3);
		Assert.True(Bgm().isPlaying && river.IsPlay() && fountain.IsPlay());
		Assert.Equal(0.5f, Bgm().volume);
		Assert.Equal(0.5f, river.GetComponent<AudioSource>().volume);
		Assert.Equal(0.2f, fountain.GetComponent<AudioSource>().volume);
		Sound.SetBgmSmall();
		Assert.Equal(0.25f, Bgm().volume);
		Sound.SetBgmNormal();
		Assert.Equal(0.5f, Bgm().volume);

		m.data.SetLang(Data.eLang.French);
		m.data.Save();
		m.data.bgm_volume = 1f;
		m.data.lang = Data.eLang.English;
		m.data.LoadData();
		Assert.Equal(0.5f, m.data.bgm_volume);
		Assert.Equal(0.2f, m.data.se_volume);
		Assert.Equal(Data.eLang.French, m.data.lang);
	}

	[Fact]
	public void SoundUnitMadeBeforeSoundStartsWhenSoundIsInitialized() {
		Data data = Data.Init();
		data.se_volume = 0.3f;
		SoundUnit unit = Unit("Fountain", Sound.Type.SE);
		unit.Play();
		Assert.False(unit.IsPlay());
		Sound.Init(data);
		Assert.True(unit.IsPlay());
		Assert.Equal(0.3f, unit.GetComponent<AudioSource>().volume);
		Sound.SetSeVolume(0.7f);
		Assert.Equal(0.7f, unit.GetComponent<AudioSource>().volume);
	}

	[Fact]
	public void BgmFollowsTheSceneGoesOnWhenReplayedAndPausesInPlace() {
		Wagon();
		AudioSource bgm = Bgm();
		Sound.PlayBgm(Data.AreaData.eArea.TOWN, true);
		Assert.Equal("TOWN", bgm.clip.name);
		Engine.Run(30);
		float time = bgm.time;
		// the settings window plays the area's music again
		Sound.PlayBgm(Data.AreaData.eArea.TOWN);
		Assert.Equal(time, bgm.time);
		Engine.Run(90);
		Assert.True(Sound.IsPlayBgm());

		Sound.PlayBgm(Data.eVillaType.VILLA, true);
		Assert.Equal("VILLA", bgm.clip.name);
		Assert.Equal(0f, bgm.time);
		Sound.PlayBgm(Sound.BgmType.Dig, true);
		Assert.Equal("Dig", bgm.clip.name);
		Sound.PlayBgm(Sound.BgmType.puzzle_play, true);
		Engine.Run(10);
		Sound.PauseBgm();
		time = bgm.time;
		Engine.Run(30);
		Assert.False(Sound.IsPlayBgm());
		Assert.Equal(time, bgm.time);
		Sound.UnPauseBgm();
		Engine.Run(10);
		Assert.True(Sound.IsPlayBgm());
		Assert.True(bgm.time > time);

		Sound.PlayOneShotBgm(Sound.BgmType.Loading);
		Engine.Run(70);
		Assert.False(Sound.IsPlayBgm());
	}

	[Fact]
	public void CrepeBakesOnTapThenBurnsOrTakesItsToppingOverTheRestartClock() {
		Manager m = Wagon();
		SpriteCommon.Init();
		Data.StoreData store = m.data.store_data[(int)m.area];
		CrepeManager.Init(m.data, store);
		Camera cam = new GameObject("Main Camera").AddComponent<Camera>();
		cam.tag = "MainCamera";
		GameObject obj = new GameObject("crepe_0");
		obj.AddComponent<BoxCollider2D>();
		Crepe crepe = obj.AddComponent<Crepe>();
		crepe.Init(m, 0);
		Input.SetMouse(cam.WorldToScreenPoint(Vector3.zero), true);
		Engine.Frame();
		Input.SetMouse(cam.WorldToScreenPoint(Vector3.zero), false);
		Engine.Frame();
		Data.StoreData.Crepe cooking = store.plates[0].cook_crepe;
		Data.StoreData.Crepe burning = store.plates[1].cook_crepe;
		Assert.Equal(Data.StoreData.Crepe.eState.BAKING, cooking.state);
		CrepeManager.Baking(burning, 5);

		// while the time away is replayed, each look counts as a second
		Manager.restart = true;
		try {
			for(int i = 0; i < 4; i++) CrepeManager.Monitoring(store);
			Assert.Equal(Data.StoreData.Crepe.eState.BAKING, cooking.state);
			CrepeManager.Monitoring(store);
			Assert.Equal(Data.StoreData.Crepe.eState.BAKED, cooking.state);
			Assert.Equal(Data.StoreData.Crepe.eState.BAKED, burning.state);
			Engine.Frame();
			Assert.True(crepe.IsToppingReady());
			crepe.SetTopping(Data.eFoodType.STRAWBERRY);
			Assert.Equal(Data.StoreData.Crepe.eState.COMPLETE, cooking.state);
			Assert.Equal("STRAWBERRY", obj.GetComponent<SpriteRenderer>().sprite.name);

			for(int i = 0; i < 29; i++) CrepeManager.Monitoring(store);
			Assert.Equal(Data.StoreData.Crepe.eState.BAKED, burning.state);
			CrepeManager.Monitoring(store);
			Assert.Equal(Data.StoreData.Crepe.eState.BURNT, burning.state);
			Assert.Equal(0, store.plates[1].restart_count);
			Assert.Equal(Data.StoreData.Crepe.eState.COMPLETE, cooking.state);
		} finally {
			Manager.restart = false;
		}
	}

	[Fact]
	public void PausePushesTheBakingLimitsBack() {
		Manager m = Wagon();
		Data.StoreData store = m.data.store_data[(int)m.area];
		CrepeManager.Init(m.data, store);
		Data.StoreData.Crepe baking = store.plates[0].cook_crepe;
		Data.StoreData.Crepe done = store.plates[1].cook_crepe;
		CrepeManager.Baking(baking, 5);
		done.SetState(Data.StoreData.Crepe.eState.COMPLETE);
		long limit = baking.limit, done_limit = done.limit;
		// as ParttimeManager.ResumeNotify does when the app comes back
		CrepeManager.UpdataBakingTime(60);
		Assert.Equal(limit + 60 * TimeSpan.TicksPerSecond, baking.limit);
		Assert.Equal(done_limit, done.limit);
		Manager.restart = true;
		try {
			for(int i = 0; i < 5; i++) CrepeManager.Monitoring(store);
		} finally {
			Manager.restart = false;
		}
		Assert.Equal(Data.StoreData.Crepe.eState.BAKING, baking.state);
	}

	[Fact]
	public void DrinkPoursOnTapAndIsCompleteAfterItsTime() {
		Manager m = Wagon();
		Data.StoreData store = m.data.store_data[(int)m.area];
		Camera cam = new GameObject("Main Camera").AddComponent<Camera>();
		cam.tag = "MainCamera";
		GameObject obj = new GameObject("drink_0");
		obj.AddComponent<BoxCollider2D>();
		new GameObject("parts_1").AddComponent<SpriteRenderer>().transform.SetParent(obj.transform, false);
		SpriteRenderer contents = new GameObject("parts_2").AddComponent<SpriteRenderer>();
		contents.transform.SetParent(obj.transform, false);
		Drink drink = obj.AddComponent<Drink>();
		SpriteCommon.Init();
		drink.Init(m, 0);
		Assert.False(contents.enabled);
		Input.SetMouse(cam.WorldToScreenPoint(Vector3.zero), true);
		Engine.Frame();
		Input.SetMouse(cam.WorldToScreenPoint(Vector3.zero), false);
		Engine.Frame();
		Data.StoreData.Drink pouring = store.drink[0];
		Assert.Equal(Data.StoreData.Drink.eState.POURING, pouring.state);
		Assert.True(contents.enabled);
		Assert.Equal(0.5f, contents.color.a);

		Manager.restart = true;
		try {
			DrinkManager.Monitoring(store);
			DrinkManager.Monitoring(store);
			Assert.Equal(Data.StoreData.Drink.eState.POURING, pouring.state);
			DrinkManager.Monitoring(store);
		} finally {
			Manager.restart = false;
		}
		Assert.Equal(Data.StoreData.Drink.eState.COMPLETE, pouring.state);
		Engine.Frame();
		Assert.Equal(1f, contents.color.a);
	}
}
