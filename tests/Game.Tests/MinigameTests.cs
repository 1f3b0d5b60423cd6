using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// The puzzle and the dig as the wagon enters them (save data, sound and sprites started): each scene's start stops at the UI
// camera (PrefabData), before its buttons, gauges, stamps and boards, which are scene content. The code runs on from there
// as far as it goes without them; where a step needs them, the next rule's own method is called.
public class MinigameTests : GameTest
{
	/// <summary>
	/// Shorthand for the orange panel type used all through the boards.
	/// </summary>
	static readonly Panel.eType S = Panel.eType.ORANGE;

	// no three in a line; swapping panel 3 with panel 9 above it makes five oranges up to the first row's end;
	// 2 and 8 are oranges in a column
	static Panel.eType[] Board() {
		Panel.eType[] types = new Panel.eType[PuzzleManager.MAX_PANEL];
		for(int id = 0; id < types.Length; id++) {
			// Each row of six shifts the pattern by two: id 7 (row 1, column 1) gets (1 + 2) % 6 =
			// 3.
			types[id] = (Panel.eType)((id % 6 + 2 * (id / 6)) % 6);
		}
		types[1] = types[2] = types[4] = types[8] = S;
		return types;
	}

	// SetPuzzle's panel (the Panel prefab): Init gives it its manager, a type by the no-three-in-a-line rule and the still
	// mode, and stops at its SpriteRenderer; SetPuzzle then numbers it and puts it on the board
	static Panel Lay(PuzzleManager pm, int id) {
		Panel panel = new GameObject("Panel").AddComponent<Panel>();
		// Init draws a type before it stops at the SpriteRenderer, so the NullReferenceException
		// is expected; number and slot are then set as SetPuzzle sets them.
		Assert.IsType<NullReferenceException>(Record.Exception(() => panel.Init(pm, id)));
		panel.number = id;
		pm.panel_list[id] = panel;
		return panel;
	}

	// SetPuzzle's board, laid in its order, with the test's types
	static PuzzleManager Puzzle(Panel.eType[] types) {
		FieldBuild.Data();
		Program.Load("puzzle");
		PuzzleManager pm = (PuzzleManager)Manager.GetSceneManager();
		for(int id = 0; id < types.Length; id++) {
			// The type Init drew is replaced with the board's own.
			Lay(pm, id).type = types[id];
		}
		return pm;
	}

	[Fact]
	public void PuzzlePanelsSwapInsideTheBoardAndALineOfThreeOrMoreIsMatched() {
		PuzzleManager pm = Puzzle(Board());
		pm.CheckThreeMacthHorizon();
		pm.CheckThreeMacthVertical();
		// A fresh board must match nothing.
		Assert.Equal((false, 0), (pm.matching, pm.IsRemoveList()));

		// no swap across the row's ends, nor with a panel that is dropping
		Assert.False(pm.IsChangePanel(5, Panel.eDir.RIGHT));
		Assert.False(pm.IsChangePanel(6, Panel.eDir.LEFT));
		// Panel 8 is the one below 14 (rows are six wide), so its drop blocks only 14's downward
		// swap.
		pm.GetPanel(8).SetDrop(8);
		Assert.False(pm.IsChangePanel(14, Panel.eDir.DOWN));
		Assert.True(pm.IsChangePanel(14, Panel.eDir.LEFT));

		// Panel.ChangePanel upwards, then EndPanelMove's checks
		Assert.True(pm.IsChangePanel(3, Panel.eDir.UP));
		// This swaps the board entries the way a finished move does, without the move's animation.
		pm.ChangePanelList(3, 9);
		pm.CheckThreeMacthHorizon();
		pm.CheckThreeMacthVertical();
		Assert.True(pm.matching);
		Assert.Equal(new[] { new List<int> { 1, 2, 3, 4, 5 } }, pm.remove_list_hor);
		Assert.Empty(pm.remove_list_ver);
		Assert.Equal((S, Panel.eType.FISH), (pm.GetPanel(3).type, pm.GetPanel(9).type));
	}

	// 1 and 2 are oranges left of 3, 2 and 8 below 14: Init draws again rather than make a line
	[Fact]
	public void ALaidPanelTakesNoTypeThatLinesUpWithTheTwoLeftOfItOrBelowIt() {
		PuzzleManager pm = Puzzle(Board());
		// The drawn type is random, so the draw is repeated to make an orange likely if it were
		// allowed.
		for(int n = 0; n < 100; n++) {
			Assert.NotEqual(S, Lay(pm, 3).type);
			Assert.NotEqual(S, Lay(pm, 14).type);
		}
	}

	[Fact]
	public void APanelLandingAboveAGapFallsOnAndStaysOnAFullPlace() {
		PuzzleManager pm = Puzzle(Board());
		Panel above = pm.GetPanel(18);
		// EndMatchAnimation takes two matched panels of a column off the board; its new panel above the board (CreatePanel)
		// needs the Panel prefab
		foreach(int id in new[] { 6, 12 }) {
			// Each panel leaves the board before CreatePanel stops at the Panel prefab.
			Assert.IsType<NullReferenceException>(Record.Exception(pm.GetPanel(id).EndMatchAnimation));
		}

		pm.DropPanel();
		// The fall is one row of six: 18 becomes 12.
		Assert.Equal((12, Panel.eMode.DROP), (above.number, above.mode));
		// the end of its fall, as UpdateDropPanelAnim calls it: 6 below is empty, so it falls on
		above.drop_callback();
		Assert.Equal((above, Panel.eMode.DROP), (pm.panel_list[12], above.mode));
		// Panel's own CanDrop, which EndPanelDrop leaves to the manager's
		Assert.True((bool)typeof(Panel).GetMethod("CanDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(above, new object[] { 12 }));

		pm.DropPanel();
		above.drop_callback();
		// 6 has a panel below it, so the panel stops there and 12 is left empty.
		Assert.Equal((6, above, Panel.eMode.STAY), (above.number, pm.panel_list[6], above.mode));
		Assert.Null(pm.panel_list[12]);
	}

	// a play under way as SetGame starts it, with the board's score text and time gauge (prefab content)
	[Fact]
	public void ThePlayTimeRunsDownWhileTheScoreCountsUp() {
		PuzzleManager pm = Puzzle(Board());
		CustomText score_text = new GameObject("text").AddComponent<CustomText>();
		score_text.Init();
		FieldBuild.Set(pm, "score_text", score_text);
		FieldBuild.Set(pm, "gauge_sp", new GameObject("sprite").AddComponent<SpriteRenderer>());
		FieldBuild.Set(pm, "remaining_time", 30f);
		pm.game_mode = PuzzleManager.eMode.PLAY;
		pm.UpdateScore(1000);
		Engine.Run(60);
		float remaining = (float)typeof(PuzzleManager).GetField("remaining_time", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pm);
		// Sixty frames take about one second off the 30.
		Assert.InRange(remaining, 28.9f, 29.1f);
		int score = (int)typeof(PuzzleManager).GetField("score", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pm);
		// The score counts up towards 1000 over frames, so after 60 it lies strictly between.
		Assert.InRange(score, 1, 999);
	}

	// The Play button's StartDig stops at once in SetPanel, at the stamina bar; DigPanel.Init at its "sprite" child and
	// Digging at its TouchEvent; GetContents, which counts the tap, first shows what was dug (the BoneContents prefab).
	// The count itself is DigManager's.
	[Fact]
	public void ADigSpendsATapPerHoleAndARecoverGivesOneBackUpToTen() {
		FieldBuild.Data();
		Program.Load("dig");
		DigManager dig = (DigManager)Manager.GetSceneManager();
		// the count as SetPanel leaves it: ten taps, the game on; the stamp of each tap is scene content
		dig.state = DigManager.State.Play;
		dig.remind_tap = 10;
		dig.AddCount();
		// Ten taps is the cap, so adding at ten changes nothing.
		Assert.Equal(10, dig.remind_tap);
		// DelCount takes the tap off before it throws at the missing stamps.
		Assert.IsType<ArgumentOutOfRangeException>(Record.Exception(dig.DelCount));
		Assert.Equal(9, dig.remind_tap);
		// Its exception, if any, does not matter here; only the count is checked.
		Record.Exception(dig.AddCount);
		Assert.Equal(10, dig.remind_tap);
	}
}
