using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The rules that the in-place mends of first-commit files gave the jobs.
public class MendTests : GameTest
{
	[Fact]
	public void PurposeTableHasARowForEveryPurposeCharactersAreSentTo() {
		// no one is sent to BikeOn; the stands and the puzzle entrance are only places to set a character at
		var places = new HashSet<Target.Purpose> { Target.Purpose.BikeOn, Target.Purpose.PurchaseJobsStand_0, Target.Purpose.PurchaseJobsStand_1, Target.Purpose.PurchaseJobsStand_2, Target.Purpose.PuzzleMainEnter, Target.Purpose.Max };
		foreach(Target.Purpose p in Enum.GetValues(typeof(Target.Purpose))) {
			if(!places.Contains(p)) Character.PurposeToState(p);
		}
		Assert.Equal(Character.State.Stay, Character.PurposeToState(Target.Purpose.CrepeWait));
		Assert.Equal(Character.State.Stay, Character.PurposeToState(Target.Purpose.Sitting));
		Assert.Equal(Character.State.Stay, Character.PurposeToState(Target.Purpose.Makeover));
		Assert.Equal(Character.State.None, Character.PurposeToState(Target.Purpose.AnonymousExit));
	}

	[Fact]
	public void AnimationPlaysFromTheEndItRunsFrom() {
		Animation anim = new GameObject("frame").AddComponent<Animation>();
		Utils.Play(anim, "FieldOpen");
		Assert.Equal((0f, 1f, true), (anim["FieldOpen"].normalizedTime, anim["FieldOpen"].speed, anim.isPlaying));
		Utils.Play(anim, "FieldClose", -1.5f);
		Assert.Equal((1f, -1.5f, "FieldClose"), (anim["FieldClose"].normalizedTime, anim["FieldClose"].speed, anim.clip.name));
	}

	[Fact]
	public void EveryCustomerOfEveryAreaGetsACharacterId() {
		for(var area = Data.AreaData.eArea.COUNTRYSIDE; area < Data.AreaData.eArea.MAX; area++) {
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
		dog.usage = Entity.Usage.Character;
		Furniture table = new GameObject("table").AddComponent<Furniture>();
		table.usage = Entity.Usage.Furniture;
		Assert.False(node.IsOccupied(dog));
		node.Use(new GameObject("plant").AddComponent<Furniture>());
		Assert.True(node.IsOccupied(null));
		Assert.True(node.IsOccupied(dog));
		Assert.False(node.IsOccupied(table));
		node.character = dog;
		Assert.True(node.IsOccupied(table));
	}

	[Fact]
	public void SpeechTextFollowsItsPattern() {
		foreach(Speech.TextPattern p in Enum.GetValues(typeof(Speech.TextPattern))) Assert.NotEmpty(Converter.TextPatternStr(p));
		Assert.Equal("WELCOME", Converter.TextPatternStr(Speech.TextPattern.WELCOME));
		Assert.Equal("FINISHED", Converter.TextPatternStr(Speech.TextPattern.FINISHED));
		Assert.Equal("ONE MORE", Converter.TextPatternStr(Speech.TextPattern.ONE_MORE));
	}
}
