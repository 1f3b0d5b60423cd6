using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class MinigameTests : GameTest
{
	// the puzzle scene (its start stops at the prefabs) with a board laid as SetPuzzle lays it
	static PuzzleManager Puzzle(params Panel.eType[] types) {
		Program.Load("puzzle");
		PuzzleManager pm = (PuzzleManager)Manager.GetSceneManager();
		SpriteCommon.Init();
		for(int id = 0; id < PuzzleManager.MAX_PANEL; id++) {
			Panel panel = FieldBuild.Child<SpriteRenderer>(pm.transform, "Stage/panel_" + id).gameObject.AddComponent<Panel>();
			FieldBuild.Child<TouchEvent>(panel.transform, "contents");
			panel.Init(pm, id);
			panel.number = id;
			pm.panel_list[id] = panel;
			if(types.Length > 0) {
				panel.type = types[id];
			}
		}
		return pm;
	}

	static readonly Panel.eType S = Panel.eType.ORANGE;
	// no three in a line; swapping panel 2 with panel 8 above it makes five oranges in the first row
	static readonly Panel.eType[] Board = Pattern();
	static Panel.eType[] Pattern() {
		Panel.eType[] types = new Panel.eType[PuzzleManager.MAX_PANEL];
		for(int id = 0; id < types.Length; id++) {
			types[id] = (Panel.eType)((id % 6 + 2 * (id / 6)) % 6);
		}
		types[0] = types[1] = types[3] = types[4] = types[8] = S;
		types[5] = Panel.eType.MUSHROOM;
		return types;
	}

	[Fact]
	public void PuzzleBoardStartsWithoutALineAndASwapMakingOneIsMatched() {
		PuzzleManager pm;
		for(int i = 0; i < 10; i++) {
			pm = Puzzle();
			pm.CheckThreeMacthHorizon();
			pm.CheckThreeMacthVertical();
			Assert.Equal((false, 0), (pm.matching, pm.IsRemoveList()));
		}

		pm = Puzzle(Board);
		// Panel.ChangePanel upwards, then EndPanelMove's checks
		Assert.True(pm.IsChangePanel(2, Panel.eDir.UP));
		pm.ChangePanelList(2, 8);
		pm.CheckThreeMacthHorizon();
		pm.CheckThreeMacthVertical();
		Assert.True(pm.matching);
		Assert.Equal(new[] { new List<int> { 0, 1, 2, 3, 4 } }, pm.remove_list_hor);
		Assert.Empty(pm.remove_list_ver);
		Assert.Equal((S, Panel.eType.GRAPE), (pm.GetPanel(2).type, pm.GetPanel(8).type));
	}

	[Theory]
	[InlineData(5, Panel.eDir.RIGHT, false)]
	[InlineData(6, Panel.eDir.LEFT, false)]
	[InlineData(32, Panel.eDir.UP, false)]
	[InlineData(3, Panel.eDir.DOWN, false)]
	[InlineData(14, Panel.eDir.DOWN, false)]
	[InlineData(14, Panel.eDir.UP, true)]
	[InlineData(14, Panel.eDir.LEFT, true)]
	public void PuzzlePanelsSwapOnlyInsideTheBoardWithAStillPanel(int number, Panel.eDir dir, bool swaps) {
		PuzzleManager pm = Puzzle(Board);
		pm.GetPanel(8).SetDrop(8);
		Assert.Equal(swaps, pm.IsChangePanel(number, dir));
	}

	[Theory]
	[InlineData(DigManager.State.Play, true)]
	[InlineData(DigManager.State.Stop, false)]
	public void LeavingADigWhilePlayingStartsTheWaitForTheNext(DigManager.State state, bool waits) {
		Program.Load("dig");
		DigManager dig = GameObject.Find("dig").GetComponent<DigManager>();
		dig.state = state;
		Engine.Quit();
		Assert.Equal(waits, Utils.ReminderTime(FieldBuild.Restart().dig_data.time, 600) > 590);
	}

	[Fact]
	public void DigPanelIsDugOnceWhileTapsRemain() {
		Program.Load("dig");
		DigManager dig = GameObject.Find("dig").GetComponent<DigManager>();
		FieldBuild.Data();
		DigPanel panel = FieldBuild.Child<TouchEvent>(dig.transform, "main/panel/panel_1").gameObject.AddComponent<DigPanel>();
		FieldBuild.Child<SpriteRenderer>(panel.transform, "sprite");
		panel.Init(dig, 0, DigPanel.eType.Gold);
		TouchEvent touch = panel.GetComponent<TouchEvent>();
		touch.ClickUp.Invoke();
		Assert.True(panel.IsEnabled());
		dig.remind_tap = 3;
		// the hole is a prefab
		FieldBuild.UntilPrefab(() => touch.ClickUp.Invoke());
		Assert.False(panel.IsEnabled());
	}

	[Fact]
	public void VillaSceneMovesTheGameThereAndItsHouseWearsThePaintedColours() {
		Program.Load("villa");
		Data data = FieldBuild.Restart();
		Assert.Equal(Data.ePlace.VILLA_AREA, data.main_place);

		// a makeover in the villa paints its three parts: the roof in the third colour
		Manager villa = FieldBuild.Manager(data);
		PaintController paint = FieldTests.Paint(villa);
		Assert.Equal(3, paint.parts_color.Count);
		paint.parts_color[(int)Data.VillaData.ColorParts.Roof].select = 2;
		paint.OnColorSet();
		Color roof_colour = new Color(0.6397824f, 0.7647059f, 0.5450981f);
		Assert.Equal((Color.white, roof_colour), (data.villa_data.color[0], data.villa_data.color[2]));

		TerritoryVillaHouse house = FieldBuild.Territory<TerritoryVillaHouse>(villa, Territory.Type.VillaHouseFront, 1);
		ColorObject wall = FieldBuild.Child<ColorObject>(house.transform, "wall");
		ColorObject roof = FieldBuild.Child<ColorObject>(house.transform, "roof/tiles");
		wall.type = ColorObject.Type.Variation_1;
		roof.type = ColorObject.Type.Variation_3;
		house.Init(villa);
		Assert.Equal((Color.white, roof_colour), (wall.sr.color, roof.sr.color));
		// Manager.ChangeColor while trying colours
		house.SetColor(Data.VillaData.ColorParts.Main, Color.red);
		Assert.Equal((Color.red, roof_colour), (wall.sr.color, roof.sr.color));
	}

	[Fact]
	public void PopularFoodsAreRefreshedAndSavedOnceADay() {
		Data data = FieldBuild.Data();
		UIPopular popular = new GameObject("popular").AddComponent<UIPopular>();
		for(int i = 0; i < 3; i++) {
			FieldBuild.Child<SpriteRenderer>(popular.transform, "contents_" + i + "/mark");
		}
		popular.Init(FieldBuild.Manager(data));
		Engine.Frame();
		Assert.True(File.Exists(Data.GetFilePath()));
		Assert.False(popular.transform.Find("contents_0").gameObject.activeSelf);
		File.Delete(Data.GetFilePath());
		Engine.Run(3);
		Assert.False(File.Exists(Data.GetFilePath()));
	}
}
