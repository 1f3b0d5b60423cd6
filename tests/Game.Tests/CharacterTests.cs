/*
 * Checks the characters' rules through the game's own tables and helpers. It reads the private
 * purpose table by reflection and draws customer kinds for every area. It fills a route node with
 * bare objects and compares a rect's nearest point and the speech texts with known values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The characters: their purposes and kinds, the routes they walk and what they say.
public class CharacterTests : GameTest
{
	[Fact]
	public void EveryPurposeRunsTheEventNamedForIt() {
		var table = (Dictionary<int, Character.PurposeUnit>)typeof(Character).GetField("PurposeToUnit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
		// Max is the one purpose with no unit, so the table holds one entry fewer than the enum
		// has values.
		Assert.Equal(Enum.GetValues(typeof(Target.Purpose)).Length - 1, table.Count);
		foreach(Target.Purpose p in Enum.GetValues(typeof(Target.Purpose))) {
			if(p != Target.Purpose.Max) Assert.True(table.ContainsKey((int)p), p.ToString());
		}
		var events = new Dictionary<Target.Purpose, string> {
			{ Target.Purpose.Wagon, "EventSetWagon" }, { Target.Purpose.CrepeWait, "EventSetProcession" },
			{ Target.Purpose.CateringBikeOff, "EventCateringBikeOff" }, { Target.Purpose.CateringBikeOn, "EventCateringBikeOn" },
			{ Target.Purpose.DeliveryBikeOff, "EventDeliveryBikeOff" }, { Target.Purpose.DeliveryBikeOn, "EventDeliveryBikeOn" },
			{ Target.Purpose.CateringDeliveryStart, "EventCateringFinished" }, { Target.Purpose.BikeOn, "EventBikeOn" },
			{ Target.Purpose.TutorialFinished, "EventTutorialFinished" },
		};
		// events is a delegate: its Method.Name ties each purpose to the handler it runs, so a
		// swapped or renamed handler fails here.
		foreach(var e in events) Assert.Equal(e.Value, table[(int)e.Key].events.Method.Name);
		// where the dogs stand still: the makeover's endless stay, the fields' entrances and exits
		Assert.Equal((-1, CharacterParts.Pose.None), (table[(int)Target.Purpose.Makeover].target_expire, table[(int)Target.Purpose.Makeover].pose));
		Assert.Equal(100, table[(int)Target.Purpose.AnonymousExit].run_probability);
		Assert.Null(table[(int)Target.Purpose.PuzzleMainEnter].events);
	}

	[Fact]
	public void EveryCustomerOfEveryAreaGetsACharacterId() {
		for(var area = Data.AreaData.eArea.COUNTRYSIDE; area < Data.AreaData.eArea.MAX; area++) {
			// 100 calls per area try the kinds an area can return, if it varies them; every id
			// must lie in 0 to 12, both ends included.
			for(int i = 0; i < 100; i++) {
				Character.Type type = CustomerManager.CreateCustomerType(area);
				Assert.InRange(CustomerManager.CreateCustomerTypeId(type), 0, 12);
			}
		}
	}

	[Fact]
	public void RouteNodeWithFurnitureIsTakenForCharactersOnly() {
		RouteNode node = new GameObject("spot").AddComponent<RouteNode>();
		// the usage that Character.Create and Furniture.Create give
		Character dog = new GameObject("dog").AddComponent<Character>();
		// Create is not called on these bare objects, so usage is set by hand; IsOccupied goes by
		// it.
		dog.usage = Entity.Usage.Character;
		Furniture table = new GameObject("table").AddComponent<Furniture>();
		table.usage = Entity.Usage.Furniture;
		Assert.False(node.IsOccupied(dog));
		// Furniture placed by Use blocks a null asker and a character, but not other furniture.
		node.Use(new GameObject("plant").AddComponent<Furniture>());
		Assert.True(node.IsOccupied(null));
		Assert.True(node.IsOccupied(dog));
		Assert.False(node.IsOccupied(table));
		// A character standing on the node blocks furniture as well.
		node.character = dog;
		Assert.True(node.IsOccupied(table));
	}

	// Route.GetPos: a target outside the route's rect moves to the nearest point of the rect's edges
	[Fact]
	public void ATargetBesideARouteGoesToTheNearestPointOfItsSide() {
		Utils.Corner rect = new Utils.Corner(Vector2.zero, new Vector2(2f, 1f));
		foreach(Vector2 side in new[] { new Vector2(1f, 0.2f), new Vector2(-1f, -0.3f) }) {
			// Doubling x puts the point past a side: (2, 0.2) must come back to (1, 0.2), so x is
			// clamped to -1..1 and y is kept; rounding to 3 places absorbs float error.
			Vector2 nearest = rect.Nearest(new Vector2(side.x * 2f, side.y));
			Assert.Equal((side.x, side.y), ((float)Math.Round(nearest.x, 3), (float)Math.Round(nearest.y, 3)));
		}
	}

	[Fact]
	public void SpeechTextFollowsItsPattern() {
		// Every pattern needs some text; ONE_MORE shows its underscore turned into a space.
		foreach(Speech.TextPattern p in Enum.GetValues(typeof(Speech.TextPattern))) Assert.NotEmpty(Converter.TextPatternStr(p));
		Assert.Equal("WELCOME", Converter.TextPatternStr(Speech.TextPattern.WELCOME));
		Assert.Equal("FINISHED", Converter.TextPatternStr(Speech.TextPattern.FINISHED));
		Assert.Equal("ONE MORE", Converter.TextPatternStr(Speech.TextPattern.ONE_MORE));
	}
}
