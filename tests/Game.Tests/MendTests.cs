using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The rules that the in-place mends of first-commit files gave the jobs.
public class MendTests : GameTest
{
	// A scene manager without its Awake: only the pieces a test builds.
	static Manager NewManager() {
		GameObject go = new GameObject("Manager");
		go.SetActive(false);
		Manager m = go.AddComponent<Manager>();
		m.data = Data.Init();
		return m;
	}

	static T NewTerritory<T>(Territory.Type type, Vector2 size) where T : Territory {
		T t = new GameObject("territory").AddComponent<T>();
		t.type = type;
		GameObject outline = new GameObject("outline");
		outline.transform.SetParent(t.transform);
		outline.AddComponent<RectTransform>().sizeDelta = size;
		outline.AddComponent<TerritoryRect>().available = TerritoryRect.Available.Outline;
		return t;
	}

	// A customer as the character prefab holds it, reduced to a few parts. Body and head art is the
	// prefab's SpriteCharacter content: here plain Clothes draw them (nothing).
	static Character NewRabbit(Manager m, Territory territory) {
		GameObject go = new GameObject("rabbit");
		go.AddComponent<Animation>();
		Transform contents = new GameObject("Contents").transform;
		contents.SetParent(go.transform);
		foreach(string path in new[] { "shadow", "region", "Parts/Body/Head/Tongue" }) {
			Transform parent = contents;
			foreach(string name in path.Split('/')) {
				Transform child = parent.Find(name);
				if(child == null) {
					child = new GameObject(name).transform;
					child.SetParent(parent);
					if(name == "Body" || name == "Head") child.gameObject.AddComponent<Clothes>();
				}
				parent = child;
			}
			if(path == "region") {
				parent.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.2f, 0.2f);
				parent.gameObject.AddComponent<Region>();
			} else {
				parent.gameObject.AddComponent<SpriteRenderer>();
			}
		}
		Character c = go.AddComponent<Character>();
		c.usage = Entity.Usage.Character;
		c.Init(m, Character.Type.Rabbit, 0, -1, -1, -1, true);
		c.SetTerritory(territory);
		return c;
	}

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
	public void SetPurposeWithoutIdWalksToTheRouteAndIsNotForced() {
		Manager m = NewManager();
		Territory territory = NewTerritory<Territory>(Territory.Type.Outside, new Vector2(4f, 4f));
		territory.Init(m);
		Character c = NewRabbit(m, territory);
		RouteNode node = RouteNode.Temporary(m, new Vector2(0.5f, 0.5f));
		node.AddPurpose(Target.Purpose.Wagon, Route.SpecificID.None, null, new RouteAction(m.transform, node));
		territory.SetRoute(node);

		Assert.True(c.SetPurpose(Target.Purpose.Wagon));
		Assert.Equal(Target.Purpose.Wagon, c.target.purpose);
		Assert.Equal(Route.SpecificID.None, c.target.id);
		Assert.Equal(Character.State.Move, c.state);
		Assert.False(c.SetPurpose(Target.Purpose.Wagon));
		Assert.True(c.SetPurpose(Target.Purpose.Wagon, true));
		Assert.False(c.SetPurpose(Target.Purpose.Sleep));
	}

	[Fact]
	public void TheTongueIsItsOwnPart() {
		Manager m = NewManager();
		Territory territory = NewTerritory<Territory>(Territory.Type.Outside, new Vector2(4f, 4f));
		territory.Init(m);
		Character c = NewRabbit(m, territory);
		SpriteRenderer tongue = c.transform.Find("Contents/Parts/Body/Head/Tongue").GetComponent<SpriteRenderer>();
		tongue.sprite = Resources.Load<Sprite>("Sprite/tongue");
		c.SetSprite(0);
		Assert.Null(tongue.sprite);	// a rabbit shows no tongue
		Assert.Same(tongue.gameObject, c.GetParts(CharacterParts.Parts.Tongue));
	}

	[Fact]
	public void SafetyPointStaysInTheArea() {
		Manager m = NewManager();
		Territory territory = NewTerritory<Territory>(Territory.Type.Outside, new Vector2(2f, 2f));
		territory.Init(m);
		Character c = NewRabbit(m, territory);
		Utils.Corner area = new Utils.Corner(Vector2.zero, new Vector2(0.6f, 0.6f));
		for(int i = 0; i < 30; i++) {
			Vector2 pos = Vector2.zero;
			Assert.True(c.GetSafetyPointLimited(area, 1, ref pos));
			Assert.InRange(pos.x, -0.205f, 0.205f);	// the whole body (0.2 wide) inside
			Assert.InRange(pos.y, -0.205f, 0.205f);
			Assert.True(c.GetSafetyPoint(area, 20, ref pos));
			Assert.InRange(pos.x, -0.305f, 0.305f);
			Assert.InRange(pos.y, -0.305f, 0.305f);
		}
		// nowhere free: false and the point is left as it was (the caller then takes another way in)
		Vector2 kept = new Vector2(9f, 9f);
		Assert.False(c.GetSafetyPointLimited(new Utils.Corner(new Vector2(5f, 5f), new Vector2(1f, 1f)), 10, ref kept));
		Assert.False(c.GetSafetyPoint(new Utils.Corner(new Vector2(5f, 5f), new Vector2(1f, 1f)), 10, ref kept));
		Assert.Equal(new Vector2(9f, 9f), kept);
	}

	[Theory]
	[InlineData(1f, 0f)]
	[InlineData(-1.5f, 1f)]
	public void AnimationPlaysFromTheEndItRunsFrom(float speed, float start) {
		Animation anim = new GameObject("frame").AddComponent<Animation>();
		Utils.Play(anim, "FieldOpen", speed);
		Assert.Equal(start, anim["FieldOpen"].normalizedTime);
		Assert.Equal(speed, anim["FieldOpen"].speed);
		Assert.True(anim.isPlaying);
		Assert.Equal("FieldOpen", anim.clip.name);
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
	public void ScrollerContentsAreTheShownOnes() {
		GameObject go = new GameObject("scroller");
		go.AddComponent<TouchEvent>();
		Scroller scroller = go.AddComponent<Scroller>();
		scroller.root = new GameObject("root").transform;
		scroller.root.SetParent(go.transform);
		scroller.range = new GameObject("range").AddComponent<RectTransform>();
		for(int g = 1; g <= 2; g++) {
			Transform group = new GameObject("group_" + g).transform;
			group.SetParent(scroller.root);
			for(int i = 1; i <= 3; i++) new GameObject("contents_" + i).transform.SetParent(group);
		}
		scroller.Init(new[] { 3, 3 }, null, null);
		Data.ScrollData meta = new Data.ScrollData();
		meta.groups.Add(new Data.ScrollData.Group());
		meta.groups[0].contents.Add(new Data.ScrollData.Contents { id = 7 });
		meta.groups[0].contents.Add(new Data.ScrollData.Contents { id = 9 });
		scroller.SetContents(meta);

		List<Scroller.Contents> shown = scroller.GetContents();
		Assert.Equal(new[] { 7, 9 }, shown.ConvertAll(c => c.id));
		Assert.Equal(6, scroller.GetContents(true).Count);
	}

	[Fact]
	public void FurniturePartsListKeepsItsRelation() {
		FurnitureParts front = new GameObject("entrance_front").AddComponent<FurnitureParts>();
		front.gameObject.AddComponent<SpriteRenderer>().sortingOrder = 5;
		front.relation_id = 3;
		front.type = FurnitureParts.SortType.Parent;
		GameObject child = new GameObject("door");
		child.transform.SetParent(front.transform);
		child.AddComponent<SpriteRenderer>().sortingOrder = 2;
		FurnitureParts door = child.AddComponent<FurnitureParts>();

		front.SetList();
		Assert.Equal(3, front.relation_id);
		Assert.Equal(3, door.relation_id);
		Assert.Equal(FurnitureParts.SortType.Child, door.type);
		Assert.Equal(new[] { door, front }, front.list);
	}

	[Fact]
	public void RouteNodeWithFurnitureIsTakenForCharactersOnly() {
		RouteNode node = new GameObject("spot").AddComponent<RouteNode>();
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
	public void MakeoverColoursGoToTheirParts() {
		Manager m = NewManager();
		Color[] wagon_colors = { Tone(0.1f), Tone(0.2f), Tone(0.3f), Tone(0.4f), Tone(0.5f) };
		m.data.store_data[(int)m.area].color = wagon_colors;
		Color[] villa_colors = { Tone(0.6f), Tone(0.7f), Tone(0.8f) };
		m.data.villa_data.color = villa_colors;

		TerritoryWagon wagon = NewTerritory<TerritoryWagon>(Territory.Type.WagonUpper, new Vector2(1f, 1f));
		wagon.crepes = new Crepe[0];
		wagon.drinks = new Drink[0];
		ColorObject[] wagon_parts = ColorObjects(wagon.transform, 5);
		wagon.Init(m);
		TerritoryVillaHouse villa = NewTerritory<TerritoryVillaHouse>(Territory.Type.VillaPool, new Vector2(1f, 1f));
		ColorObject[] villa_parts = ColorObjects(villa.transform, 3);
		villa.Init(m);

		for(int i = 0; i < 5; i++) Assert.Equal(wagon_colors[i], wagon_parts[i].sr.color);
		for(int i = 0; i < 3; i++) Assert.Equal(villa_colors[i], villa_parts[i].sr.color);
		wagon.SetColor(Data.StoreData.WagonColorParts.Accent_4, Tone(0f));
		villa.SetColor(Data.VillaData.ColorParts.Roof, Tone(0f));
		Assert.Equal(Tone(0f), wagon_parts[4].sr.color);
		Assert.Equal(wagon_colors[3], wagon_parts[3].sr.color);
		Assert.Equal(Tone(0f), villa_parts[2].sr.color);
		Assert.Equal(villa_colors[1], villa_parts[1].sr.color);
	}

	static Color Tone(float v) { return new Color(v, v, v, 1f); }

	static ColorObject[] ColorObjects(Transform parent, int count) {
		ColorObject[] list = new ColorObject[count];
		for(int i = 0; i < count; i++) {
			GameObject go = new GameObject("color_" + i);
			go.transform.SetParent(parent);
			go.AddComponent<SpriteRenderer>();
			list[i] = go.AddComponent<ColorObject>();
			list[i].type = (ColorObject.Type)i;
		}
		return list;
	}

	[Fact]
	public void SpeechTextFollowsItsPattern() {
		foreach(Speech.TextPattern p in Enum.GetValues(typeof(Speech.TextPattern))) Assert.NotEmpty(Converter.TextPatternStr(p));
		Assert.Equal("WELCOME", Converter.TextPatternStr(Speech.TextPattern.WELCOME));
		Assert.Equal("FINISHED", Converter.TextPatternStr(Speech.TextPattern.FINISHED));
		Assert.Equal("ONE MORE", Converter.TextPatternStr(Speech.TextPattern.ONE_MORE));
	}
}
