/*
 * Checks that Sound applies the save data's music and effect volumes to the scene's music source
 * and to SoundUnit objects, and that the settings window's slider changes them and saves them.
 * Each test loads the wagon scene, or sets up Data and Sound by hand, makes units from clips under
 * Sound/Se and moves time with Engine.Run to let playback go on. Bgm reads the first AudioSource
 * on the object named Sound, the one the music plays on.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// Sound, its units and the settings' volumes.
public class SoundTests : GameTest
{
	Manager Wagon() {
		Program.Load("wagon_0");
		return Manager.GetSceneManager();
	}

	static AudioSource Bgm() {
		return GameObject.Find("Sound").GetComponents<AudioSource>()[0];
	}

	/// <summary>
	/// The clip is always loaded from Sound/Se by the unit's name, whatever its type, so the name
	/// must match a clip there.
	/// </summary>
	static SoundUnit Unit(string name, Sound.Type type) {
		return new GameObject(name).AddComponent<SoundUnit>().Init(type, Resources.Load<AudioClip>("Sound/Se/" + name));
	}

	// FieldSettings' slider: SetVolume gives the knob's x in the bar (GetVolume) to the slider's sound, and letting go saves
	[Fact]
	public void SettingsSliderVolumeReachesThePlayingSoundsAndIsSavedWhenLetGo() {
		Manager m = Wagon();
		FieldSettings settings = FieldBuild.Field<FieldSettings>(m, Field.Type.Setting);
		// of a slider (prefab content) SetVolume reads its sound's type, its knob in the bar and the mark of no sound
		Action<Sound.Type, float> slide = (type, x) => {
			// GetUninitializedObject makes the controller without running a constructor; only the
			// fields SetVolume reads are set.
			FieldSettings.SoundController slider = (FieldSettings.SoundController)RuntimeHelpers.GetUninitializedObject(typeof(FieldSettings.SoundController));
			slider.type = type;
			slider.knob = new GameObject();
			// The knob gets a parent so that it has a bar to sit in.
			slider.knob.transform.SetParent(new GameObject().transform);
			slider.ban = new GameObject();
			typeof(FieldSettings).GetMethod("SetVolume", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(settings, new object[] { slider, new Vector2(x, 0f) });
		};
		SoundUnit river = Unit("River", Sound.Type.BGM);
		SoundUnit fountain = Unit("Fountain", Sound.Type.SE);
		Sound.PlayBgm(m.area);
		slide(Sound.Type.SE, 0.1f);
		Assert.Equal(0f, fountain.GetComponent<AudioSource>().volume);
		slide(Sound.Type.SE, 0.9f);
		// A knob at x 0.1 gives volume 0 and one at 0.9 gives 1.
		Assert.Equal(1f, fountain.GetComponent<AudioSource>().volume);
		slide(Sound.Type.BGM, 0.55f);
		slide(Sound.Type.SE, 0.37f);
		// From x 0.55 the music volume becomes 0.5, on the scene's music source and on the River
		// unit made as BGM alike; x 0.37 gives effects 0.2.
		Assert.Equal((0.5f, 0.5f), (Bgm().volume, river.GetComponent<AudioSource>().volume));
		Assert.Equal(0.2f, fountain.GetComponent<AudioSource>().volume, 4);

		m.data.SetLang(Data.eLang.French);
		// Letting go saves the whole data, so the language set just before is stored as well.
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
		// Before Sound.Init the unit does not start; Sound.Init then starts it at the saved
		// se_volume.
		unit.Play();
		Assert.False(unit.IsPlay());
		Sound.Init(data);
		Assert.True(unit.IsPlay());
		Assert.Equal(0.3f, unit.GetComponent<AudioSource>().volume);
		Sound.SetSeVolume(0.7f);
		// SetSeVolume reaches units that already exist.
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
		// Playing the same area again without true leaves its position where it was.
		Assert.Equal(time, bgm.time);
		Engine.Run(90);
		Assert.True(Sound.IsPlayBgm());

		Sound.PlayBgm(Data.eVillaType.VILLA, true);
		Assert.Equal("VILLA", bgm.clip.name);
		// A different piece played with true starts at time 0.
		Assert.Equal(0f, bgm.time);
		Sound.PlayBgm(Sound.BgmType.Dig, true);
		Assert.Equal("Dig", bgm.clip.name);
		Sound.PlayBgm(Sound.BgmType.puzzle_play, true);
		Engine.Run(10);
		Sound.PauseBgm();
		time = bgm.time;
		Engine.Run(30);
		Assert.False(Sound.IsPlayBgm());
		// While paused the music reports not playing and its time does not move; UnPauseBgm goes
		// on from there.
		Assert.Equal(time, bgm.time);
		Sound.UnPauseBgm();
		Engine.Run(10);
		Assert.True(Sound.IsPlayBgm());
		Assert.True(bgm.time > time);

		Sound.PlayOneShotBgm(Sound.BgmType.Loading);
		Engine.Run(70);
		// The one-shot Loading music has stopped after 70 steps.
		Assert.False(Sound.IsPlayBgm());
	}
}
