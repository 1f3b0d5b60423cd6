using System;
using UnityEngine;

/// <summary>
/// A still figure that displays clothes: CreateMannequin builds the character by hand instead of
/// calling Init, dresses it with the given set, poses it facing down and pauses its animation.
/// GetClothesPrefab swaps in mannequin clothes prefabs for every part.
/// </summary>
public class CharacterMannequin : Character {
	public CharacterMannequin() {
	}
	
	public static CharacterMannequin CreateMannequin( Manager m, int id, Clothes.Set clothes ) {
		GameObject obj = Instantiate(PrefabData.GetCharacter(), m.transform, false);
		CharacterMannequin character = obj.AddComponent<CharacterMannequin>();
		character.data = m.data;
		character.name = Converter.CharacterStr(Character.Type.Mannequin);
		character.m = m;
		character.anim = character.GetComponent<Animation>();
		character.contents = character.transform.Find("Contents");
		Transform touch = character.contents.Find("touch");
		if( touch != null ) {
			character.touch = touch.GetComponent<TouchEvent>();
		}
		// The "region" child is removed outright; this line and the shadow lookup assume both
		// children exist, while "touch" is optional.
		Destroy(character.contents.transform.Find("region").gameObject);
		character.SetParts();
		character.shadow = character.contents.transform.Find("shadow").GetComponent<SpriteRenderer>();
		character.SetType(Character.Type.Mannequin, id);
		character.SetDir(Entity.Dir.Down, character.contents);
		character.AddClothesHead(clothes.head);
		character.AddClothesTops(clothes.tops);
		character.AddClothesBottoms(clothes.bottoms);
		character.SetStateStay(CharacterParts.Pose.Stay_1, Entity.Dir.Down);
		character.SetGraphics();
		character.SetClothesSample(CharacterParts.Pose.Stay_1, Entity.Dir.Down, 0.0f);
		Utils.Pause(character.anim, null);
		// The first part's sprite is cleared only after the graphics and clothes sample are built.
		character.parts[0].sr.sprite = null;
		return character;
	}

	protected override GameObject GetClothesPrefab( CharacterParts.Parts _parts ) {
		return PrefabData.GetMannequinClothes(_parts);
	}
}
