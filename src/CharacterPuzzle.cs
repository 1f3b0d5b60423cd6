/*
 * Characters for the puzzle field: CreatePuzzleDog places a staff dog from worker data, and
 * CreatePuzzleCustomer rolls a random customer whose species depends on the main area, whose id
 * depends on the species, and who takes a free slot and a random wanted food. Both creators
 * disable touch and OnTouch is empty, so these characters only act through the field's own code.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CharacterPuzzle : Character {
	public enum eMode : int {
		IGNORE = -1,
		IN = 0,		// 入店時の立ち止まりと、口パク
		OUT,		// 退避時の立ち止まり
		RESERVE,	// 順番待ちの立ち止まりと、口パク
		MAX,
	}
	public Territory prev;
	FieldPuzzle field;
	public eMode mode;
	public Panel.eType request_food;

	public CharacterPuzzle() {
	}

	public static CharacterPuzzle CreatePuzzleDog(FieldPuzzle _field, Character.Type type, int id) {
		GameObject obj = Instantiate(PrefabData.GetCharacter(), _field.transform, false);
		CharacterPuzzle character = obj.AddComponent<CharacterPuzzle>();
		character.data = _field.data;
		character.name = Converter.CharacterStr(type) + "_" + id;
		character.usage = Usage.Character;
		Data.Worker wd = character.data.worker[id];
		character.Init(_field, type, id, wd.clothes.head, wd.clothes.tops, wd.clothes.bottoms, false);
		character.field = _field;
		// Staff dogs wear the clothes stored for that worker id and start at local position (0,
		// 0.6).
		Utils.SetPosition(character.transform, new Vector2(0.0f, 0.6f));
		character.touch.SetEnabled(false);
		character.CorrectZPos();
		return character;
	}

	public void CorrectZPos() {
		Utils.SetPosition(transform, new Vector3(transform.localPosition.x, transform.localPosition.y, -30.0f));
	}

	protected override void OnCarry( TouchEvent touch ) {
		base.OnCarry(touch);
		Utils.SetPosition(transform, new Vector3(transform.localPosition.x, transform.localPosition.y, -30.0f));
	}

	protected override void OnTouch( TouchEvent touch ) {
	}

	/// <summary>
	/// Exclusive upper bound for a customer's id, keyed by the integer value of its Character.Type;
	/// a type missing here makes CreateCustomerTypeId throw.
	/// </summary>
	static readonly Dictionary<int, int> CharacterIdMax = new Dictionary<int, int>
	{
		{0, 13},
		{1, 3},
		{3, 3},
		{2, 3},
		{6, 3},
		{7, 3},
		{8, 3},
	};
	/// <summary>
	/// One species list per main area, indexed by the area's integer value; areas 1 and 2 add Cow
	/// and Giraffe to the four species the other areas share.
	/// </summary>
	static readonly List<Character.Type>[] customer_type_list = new List<Character.Type>[]
	{
		new List<Character.Type> { Character.Type.Rabbit, Character.Type.Frog, Character.Type.Pig, Character.Type.Sheep},
		new List<Character.Type> { Character.Type.Rabbit, Character.Type.Frog, Character.Type.Pig, Character.Type.Sheep, Character.Type.Cow, Character.Type.Giraffe},
		new List<Character.Type> { Character.Type.Rabbit, Character.Type.Frog, Character.Type.Pig, Character.Type.Sheep, Character.Type.Cow, Character.Type.Giraffe},
		new List<Character.Type> { Character.Type.Rabbit, Character.Type.Frog, Character.Type.Pig, Character.Type.Sheep},
		new List<Character.Type> { Character.Type.Rabbit, Character.Type.Frog, Character.Type.Pig, Character.Type.Sheep},
	};
	
	public static CharacterPuzzle CreatePuzzleCustomer(FieldPuzzle _field) {
		GameObject obj = Instantiate(PrefabData.GetCharacter(), _field.transform, false);
		CharacterPuzzle character = obj.AddComponent<CharacterPuzzle>();
		character.data = _field.data;
		character.type = CreateCustomerType(character.data.main_area);
		character.id = CreateCustomerTypeId(character.type);
		// This is -1 when all three slots are taken; the customer is still created.
		character.customer_id = GetCustomerID(_field);
		character.mode = eMode.IN;
		character.request_food = GetLikeFood();
		Clothes.Set clothes = CreateCustomerClothes(character.type);
		character.name = Converter.CharacterStr(character.type) + "_" + character.id;
		character.usage = Usage.Character;
		character.Init(_field, character.type, character.id, clothes.head, clothes.tops, clothes.bottoms, false);
		character.field = _field;
		character.touch.SetEnabled(false);
		character.CorrectZPos();
		character.FieldCookingMask();
		character.SetGraphics();
		return character;
	}

	static int GetCustomerID(FieldPuzzle _field) {
		List<int> list = new List<int>();
		for( int i=0; i<_field.customer_list.Count; i++ ) {
			list.Add(_field.customer_list[i].customer_id);
		}

		int val = -1;
		// Picks the lowest slot 0 to 2 that no customer already in the field uses; with ids 0 and
		// 2 present the result is 1.
		for( int i=0; i<3; i++ ) {
			if( list.Contains(i) == false ) {
				val = i;
				break;
			}
		}
		return val;
	}

	static Panel.eType GetLikeFood() {
		// The integer overload excludes the upper bound, so this yields values 0 to 5.
		Panel.eType like_food = (Panel.eType)(UnityEngine.Random.Range(0, 6));
		return like_food;
	}

	static Clothes.Set CreateCustomerClothes(Character.Type type) {
		int head = ClothesHead.Create(type);
		int tops = ClothesTops.Create();
		// Customers get a species-dependent head item, a random top and -1 for bottoms.
		return new Clothes.Set(head, tops, -1);
	}

	static Type CreateCustomerType(Data.AreaData.eArea area) {
		int index = UnityEngine.Random.Range(0, customer_type_list[(int)area].Count);

		return customer_type_list[(int)area][index];
	}

	static int CreateCustomerTypeId(Type type) {
		// For example, if CharacterIdMax maps the type's value to 3, the id is 0, 1 or 2.
		return UnityEngine.Random.Range(0, CharacterIdMax[(int)type]);
	}
}
