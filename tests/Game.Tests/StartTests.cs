/*
 * Tests start-up and saving by loading scenes the way the game does and then reading the save file
 * back in a fresh session. Load<T> runs one scene load to completion and returns the manager on
 * the scene's root object. Saved() resets the engine and loads the file, so it shows only what was
 * actually written to disk. Tests chain Quit, Reset and Load to check what carries over from one
 * start to the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests : GameTest
{
	static T Load<T>(string scene) where T : Manager {
		// Without a scene loader set, LoadSceneAsync would have nothing to build, and the single
		// Frame below would finish no load.
		Engine.scene_loader = Program.Load;
		SceneManager.LoadSceneAsync(scene);
		Engine.Frame();
		// The scene's root object carries the scene's name, so Find("wagon_0") returns that
		// scene's root.
		return GameObject.Find(scene).GetComponent<T>();
	}

	static Data Saved() {
		// Reset comes first so that Data.Init does not return the live shared instance; the
		// NotSame check after Reset in the first test depends on this.
		Engine.Reset();
		Data data = Data.Init();
		data.LoadData();
		return data;
	}

	[Fact]
	public void AFirstStartBeginsANewGameAndTheNextStartLoadsWhatQuitSaved() {
		Manager wagon = Load<Manager>("wagon_0");
		Assert.Same(Data.Init(), wagon.data);
		Assert.Equal((0, 0, Data.ePlace.WORK_AREA), (wagon.data.coin, wagon.data.main_id, wagon.data.main_place));
		Assert.True(File.Exists(Data.GetFilePath()));
		// The 300 coins can only reach the next start if Quit writes them to the file.
		wagon.data.SetCoinCount(wagon.data.coin + 300);
		Engine.Quit();

		Engine.Reset();
		Manager next = Load<Manager>("wagon_2");
		Assert.NotSame(wagon.data, next.data);
		Assert.Equal(300, next.data.coin);
		Assert.NotEqual(0, next.data.system_time);
		Assert.Equal(Data.AreaData.eArea.HARBOR, next.data.main_area);
	}

	[Fact]
	public void ASceneChangeKeepsTheLoadedDataAndTheVillaSavesItsPlace() {
		Manager wagon = Load<Manager>("wagon_0");
		wagon.data.SetCoinCount(55);
		VillaManager villa = Load<VillaManager>("villa");
		Assert.Same(wagon.data, villa.data);
		// A destroyed Unity object tests false, so this confirms that loading the villa replaced
		// the wagon scene.
		Assert.False(wagon);
		Data saved = Saved();
		Assert.Equal((55, Data.ePlace.VILLA_AREA), (saved.coin, saved.main_place));
	}

	[Fact]
	public void TheMinigamesLoadTheSaveAndQuitSavesOnlyDuringAGame() {
		Data data = Data.Init();
		data.SetCoinCount(40);
		data.Save();
		// After the reset, the puzzle scene has to read the 40 coins from the file rather than
		// from memory.
		Engine.Reset();

		PuzzleManager puzzle = Load<PuzzleManager>("puzzle");
		Assert.Equal(40, puzzle.data.coin);
		puzzle.data.SetPuzzleReady(1);
		puzzle.game_mode = PuzzleManager.eMode.WAIT;
		Engine.Quit();
		// Quitting in WAIT mode leaves puzzle_data.time at 0, while quitting in PLAY mode stores a
		// nonzero time and clears ready_flag.
		Assert.Equal(0, Saved().puzzle_data.time);
		puzzle = Load<PuzzleManager>("puzzle");
		puzzle.data.SetPuzzleReady(1);
		puzzle.game_mode = PuzzleManager.eMode.PLAY;
		Engine.Quit();
		Data saved = Saved();
		Assert.Equal(0, saved.puzzle_data.ready_flag);
		Assert.NotEqual(0, saved.puzzle_data.time);

		DigManager dig = Load<DigManager>("dig");
		dig.state = DigManager.State.Wait;
		Engine.Quit();
		Assert.Equal(0, Saved().dig_data.time);
		dig = Load<DigManager>("dig");
		dig.state = DigManager.State.Play;
		Engine.Quit();
		Assert.NotEqual(0, Saved().dig_data.time);
	}

	[Fact]
	public void AMissionIsAchievedOnceAndSaved() {
		Manager wagon = Load<Manager>("wagon_0");
		Assert.False(Tutorial.IsAchieved(Data.MissionData.CategoryType.MakeCrepe, 0));
		Assert.True(Tutorial.SetMissionAchieved(Data.MissionData.CategoryType.MakeCrepe, 0));
		// A second call on the same mission returns false, so each mission is achieved once.
		Assert.False(Tutorial.SetMissionAchieved(Data.MissionData.CategoryType.MakeCrepe, 0));
		Assert.False(wagon.data.SetMissionAchievement(Data.MissionData.CategoryType.MakeCrepe, 0));
		Assert.True(wagon.data.SetMissionAchievement(Data.MissionData.CategoryType.MakeCrepe, 1));

		// only a category's first mission opens the pickup; the others go on at once
		List<int> picked = new List<int>();
		Assert.Null(UIMission.Pickup(wagon, Data.MissionData.CategoryType.MakeCrepe, 1, (category, item) => picked.Add(item)));
		Assert.Equal(new List<int> { 1 }, picked);
		Assert.False(UIMission.IsOpen());
		// the list's texts are the view's, in the player's language
		SpriteCommon.Init();
		wagon.data.lang = Data.eLang.French;
		Assert.Same(SpriteCommon.GetMissionItemText(wagon.data.lang, Data.MissionData.CategoryType.MakeCrepe, 1), SpriteCommon.GetMissionItemText(wagon.data.Lang(), Data.MissionData.CategoryType.MakeCrepe, 1));

		Data saved = Saved();
		// Index 0, set through Tutorial, reads back as 1; index 1 reads back as 0.
		Assert.Equal((1, 0), (saved.MissionAchievement(Data.MissionData.CategoryType.MakeCrepe, 0), saved.MissionAchievement(Data.MissionData.CategoryType.MakeCrepe, 1)));
		Load<Manager>("wagon_0");
		Assert.True(Tutorial.IsAchieved(Data.MissionData.CategoryType.MakeCrepe, 0));
	}

	[Fact]
	public void TheDaytimeBringsTheLightBackOnce() {
		Manager wagon = Load<Manager>("wagon_0");
		// what DateManager.Init does with its prefab's instance
		DateManager date = new GameObject("DateManager").AddComponent<DateManager>();
		date.transform.SetParent(wagon.transform, false);
		DateManager.instance = date;
		// FieldBuild.Set writes the private field "m", and reflection then calls the private Init.
		FieldBuild.Set(date, "m", wagon);
		typeof(DateManager).GetMethod("Init", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(date, null);
		int daytime = 0;
		DateManager.Add(DateManager.TimeZone.Daytime, () => ++daytime);
		// A dim light is set here so the later white-light check shows that Daytime changed it.
		DateManager.SetAmbientLight(new Color(0.343f, 0.349f, 0.403f, 1f));

		// Ten frames before Resume leave no time zone set and the Daytime callback not yet called.
		Engine.Run(10);
		Assert.Equal((DateManager.TimeZone.None, 0), (DateManager.GetTimeZone(), daytime));
		Manager.Resume();
		Engine.Run(120);
		Assert.Equal((DateManager.TimeZone.Daytime, 1), (DateManager.GetTimeZone(), daytime));
		Assert.Equal(Color.white, RenderSettings.ambientLight);
	}
}
