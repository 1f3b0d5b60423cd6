using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The puzzle's and the dig's rules on their boards. The scene's start stops at PrefabData, and SetPuzzle's panels are a prefab
// (Panel.Init looks up its renderer and its "contents" child), so the rules get bare Panels with what SetPuzzle
// gives them and the rules read: their manager, type and number, and the still mode that Init leaves.
public class MinigameTests : GameTest
{
	static readonly Panel.eType S = Panel.eType.ORANGE;

	// no three in a line; swapping panel 3 with panel 9 above it makes five oranges up to the first row's end
	static Panel.eType[] Board() {
		Panel.eType[] types = new Panel.eType[PuzzleManager.MAX_PANEL];
		for(int id = 0; id < types.Length; id++) {
			types[id] = (Panel.eType)((id % 6 + 2 * (id / 6)) % 6);
		}
		types[1] = types[2] = types[4] = S;
		return types;
	}

	static PuzzleManager Puzzle(Panel.eType[] types) {
		Program.Load("puzzle");
		PuzzleManager pm = (PuzzleManager)Manager.GetSceneManager();
		for(int id = 0; id < types.Length; id++) {
			Panel panel = new GameObject("Panel").AddComponent<Panel>();
			FieldBuild.Set(panel, "pm", pm);
			panel.type = types[id];
			panel.number = id;
			pm.panel_list[id] = panel;
		}
		return pm;
	}

	[Fact]
	public void PuzzlePanelsSwapInsideTheBoardAndALineOfThreeOrMoreIsMatched() {
		PuzzleManager pm = Puzzle(Board());
		pm.CheckThreeMacthHorizon();
		pm.CheckThreeMacthVertical();
		Assert.Equal((false, 0), (pm.matching, pm.IsRemoveList()));

		// no swap across the row's ends, nor with a panel that is dropping
		Assert.False(pm.IsChangePanel(5, Panel.eDir.RIGHT));
		Assert.False(pm.IsChangePanel(6, Panel.eDir.LEFT));
		pm.GetPanel(8).SetDrop(8);
		Assert.False(pm.IsChangePanel(14, Panel.eDir.DOWN));
		Assert.True(pm.IsChangePanel(14, Panel.eDir.LEFT));

		// Panel.ChangePanel upwards, then EndPanelMove's checks
		Assert.True(pm.IsChangePanel(3, Panel.eDir.UP));
		pm.ChangePanelList(3, 9);
		pm.CheckThreeMacthHorizon();
		pm.CheckThreeMacthVertical();
		Assert.True(pm.matching);
		Assert.Equal(new[] { new List<int> { 1, 2, 3, 4, 5 } }, pm.remove_list_hor);
		Assert.Empty(pm.remove_list_ver);
		Assert.Equal((S, Panel.eType.FISH), (pm.GetPanel(3).type, pm.GetPanel(9).type));
	}

	[Fact]
	public void APanelAboveAGapDropsIntoItAndLandsThere() {
		PuzzleManager pm = Puzzle(Board());
		Panel above = pm.GetPanel(12);
		// EndMatchAnimation takes a matched panel off the board
		UnityEngine.Object.Destroy(pm.panel_list[6].gameObject);
		pm.panel_list[6] = null;

		pm.DropPanel();
		Assert.Equal((6, Panel.eMode.DROP), (above.number, above.mode));
		Assert.True(pm.IsDropId(6));
		Assert.Null(pm.panel_list[12]);

		// the end of its fall, as UpdateDropPanelAnim calls it: nothing is left to fill below, so it stays
		above.drop_callback();
		Assert.Equal((above, Panel.eMode.STAY, 0), (pm.panel_list[6], above.mode, pm.IsRemoveList()));
	}

	// SetPanel's board (its panels, stamps and bar are prefab content): each bone lies three panels long in a row or a
	// column of the 5x5 board, none over another
	[Fact]
	public void DigBonesLieThreeInALineWithoutCrossing() {
		Program.Load("dig");
		DigManager dig = GameObject.Find("dig").GetComponent<DigManager>();
		Func<string, object> field = name => typeof(DigManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dig);
		List<DigPanel.eType> types = (List<DigPanel.eType>)field("panel_type_list");
		List<int> preference = (List<int>)field("preference_points"), unused = (List<int>)field("unused_panel");
		MethodInfo set_bone = typeof(DigManager).GetMethod("SetPanelBone", BindingFlags.NonPublic | BindingFlags.Instance);
		for(int n = 0; n < 50; n++) {
			types.Clear();
			types.AddRange(Enumerable.Repeat(DigPanel.eType.None, 25));
			unused.Clear();
			unused.AddRange(Enumerable.Range(0, 25));
			preference.Clear();
			preference.AddRange(Enumerable.Range(0, 25).Except(new[] { 18, 19, 23, 24 }));
			DigPanel.eType[] bones = { DigPanel.eType.Normal, DigPanel.eType.Silver, DigPanel.eType.Gold };
			foreach(DigPanel.eType bone in bones) {
				set_bone.Invoke(dig, new object[] { bone });
			}
			foreach(DigPanel.eType bone in bones) {
				int[] at = Enumerable.Range(0, 25).Where(i => types[i] == bone).ToArray();
				Assert.Equal(3, at.Length);
				int step = at[1] - at[0];
				Assert.True((step == 1 && at[0] / 5 == at[2] / 5) || step == 5, string.Join(",", at));
				Assert.Equal(at[1] + step, at[2]);
				Assert.Empty(at.Intersect(unused));
			}
		}
	}
}
