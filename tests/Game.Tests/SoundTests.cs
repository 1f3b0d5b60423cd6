using System;
using System.Reflection;
using UnityEngine;
using Xunit;

// Sound, its units and the settings' volumes; the baking and pouring times of the wagon's crepes and drinks.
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

	// FieldSettings' slider: its x in the window gives the volume (GetVolume), SetVolume hands it to Sound, and letting go saves
	[Fact]
	public void SettingsSliderVolumeReachesThePlayingSoundsAndIsSavedWhenLetGo() {
		Manager m = Wagon();
		// the settings window is a prefab: opening it stops there
		FieldBuild.UntilPrefab(() => Field.Open(Field.Type.Setting, m, m.transform));
		FieldSettings settings = FieldBuild.Field<FieldSettings>(m, Field.Type.Setting);
		Func<float, float> volume = x => (float)typeof(FieldSettings).GetMethod("GetVolume", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(settings, new object[] { x });
		Assert.Equal((0f, 0f, 0.5f, 1f, 1f), (volume(0.1f), volume(FieldSettings.SoundController.Min), volume(0.55f), volume(FieldSettings.SoundController.Max), volume(0.9f)));

		SoundUnit river = Unit("River", Sound.Type.BGM);
		SoundUnit fountain = Unit("Fountain", Sound.Type.SE);
		// FieldSettings.Init
		Sound.SetBgmSmall();
		Sound.PlayBgm(m.area);
		// FieldSettings.SetVolume (its knob is prefab content)
		Sound.SetBgmVolume(volume(0.55f));
		Sound.SetSeVolume(volume(0.37f));
		Assert.True(Bgm().isPlaying && river.IsPlay() && fountain.IsPlay());
		Assert.Equal((0.25f, 0.5f), (Bgm().volume, river.GetComponent<AudioSource>().volume));
		Assert.Equal(0.2f, fountain.GetComponent<AudioSource>().volume, 4);
		// FieldSettings.Close
		Sound.SetBgmNormal();
		Assert.Equal(0.5f, Bgm().volume);

		m.data.SetLang(Data.eLang.French);
		typeof(FieldSettings).GetMethod("OnClickUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(settings, new object[] { null });
		Data loaded = FieldBuild.Restart();
		Assert.Equal((0.5f, Data.eLang.French), (loaded.bgm_volume, loaded.lang));
		Assert.Equal(0.2f, loaded.se_volume, 4);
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

	// while the time away is replayed (Manager.restart), each look counts as a second
	static void LookWhileAway(int times, Action look) {
		Manager.restart = true;
		try {
			for(int i = 0; i < times; i++) look();
		} finally {
			Manager.restart = false;
		}
	}

	[Fact]
	public void CrepeBakesThenBurnsOverTheRestartClockAndAPauseBakesNothing() {
		Manager m = Wagon();
		Data.StoreData store = m.data.store_data[(int)m.area];
		CrepeManager.Init(m.data, store);
		Data.StoreData.Crepe served = store.plates[0].cook_crepe;
		Data.StoreData.Crepe left = store.plates[1].cook_crepe;
		Data.StoreData.Crepe done = store.plates[2].cook_crepe;
		CrepeManager.Baking(served, 5);
		CrepeManager.Baking(left, 5);
		done.SetState(Data.StoreData.Crepe.eState.COMPLETE);
		long done_limit = done.limit;
		// as ParttimeManager.ResumeNotify does when the app comes back: the minute paused bakes nothing
		CrepeManager.UpdataBakingTime(60);
		Assert.Equal(done_limit, done.limit);

		LookWhileAway(64, () => CrepeManager.Monitoring(store));
		Assert.Equal(Data.StoreData.Crepe.eState.BAKING, served.state);
		LookWhileAway(1, () => CrepeManager.Monitoring(store));
		Assert.Equal((Data.StoreData.Crepe.eState.BAKED, Data.StoreData.Crepe.eState.BAKED), (served.state, left.state));
		// the topping (Crepe.SetTopping) completes one; the other burns thirty seconds after it baked
		served.SetState(Data.StoreData.Crepe.eState.COMPLETE);
		LookWhileAway(29, () => CrepeManager.Monitoring(store));
		Assert.Equal(Data.StoreData.Crepe.eState.BAKED, left.state);
		LookWhileAway(1, () => CrepeManager.Monitoring(store));
		Assert.Equal((Data.StoreData.Crepe.eState.BURNT, Data.StoreData.Crepe.eState.COMPLETE), (left.state, served.state));
		Assert.Equal(0, store.plates[1].restart_count);
	}

	[Fact]
	public void DrinkIsCompleteAfterItsPouringTime() {
		Manager m = Wagon();
		Data.StoreData store = m.data.store_data[(int)m.area];
		Data.StoreData.Drink pouring = store.drink[0];
		DrinkManager.Pouring(pouring, 3);
		LookWhileAway(2, () => DrinkManager.Monitoring(store));
		Assert.Equal(Data.StoreData.Drink.eState.POURING, pouring.state);
		LookWhileAway(1, () => DrinkManager.Monitoring(store));
		Assert.Equal(Data.StoreData.Drink.eState.COMPLETE, pouring.state);
	}
}
