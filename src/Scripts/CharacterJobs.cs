/*
 * Creates a character for a jobs field and keeps that field's records in step while the player
 * drags the character. CreateJobs instantiates the character prefab under the field, attaches this
 * component, names it from type and id, and initializes it. Starting a drag removes the character
 * from its territory, each carry step re-enters it in the field, and ending the drag adds it back
 * to its territory.
 */
using UnityEngine;

public class CharacterJobs : Character {
	
	FieldJobs field;
	
	public CharacterJobs() {
	}
	
	public static CharacterJobs CreateJobs( FieldJobs _field, Character.Type type, int id) {
		// Character継承のクラスをComponentに加える

		GameObject obj = GameObject.Instantiate<GameObject>( PrefabData.GetCharacter(), _field.transform, false);
		var  npc = obj.AddComponent<CharacterJobs>();
		npc.data = _field.m.data;

		npc.name = Converter.CharacterStr( type) + "_" + id;
		npc.usage = Entity.Usage.Character;

		npc.Init( _field, type, id, -1, -1, -1, false);
		npc.field = _field;

		return npc;
	}
	
	protected override void OnCarry( TouchEvent touch) {
		if( FieldMainChange.IsSetMainChangeFiled()) {
		}
		
		base.OnCarry( touch);
		
		field.Enter( this);
	}
	
	protected override void OnCarryStart( TouchEvent touch) {
		if( FieldMainChange.IsSetMainChangeFiled()) {
		}
		
		field.Leave( territory, this);
		prev_territory = territory;
		
		base.OnCarryStart( touch);

		// Setting the mask interaction to None leaves the dragged sprite unaffected by the
		// territory's sprite mask; OnCarryEnd restores VisibleInsideMask.
		CustomMask( SpriteMaskInteraction.None, MaterialData.Type.CharacterNoLighting, parts[ 0].GetBodyObject().layer);
	}
	
	protected override void OnCarryEnd( TouchEvent touch) {
		if( FieldMainChange.IsSetMainChangeFiled()) {
		}
		
		base.OnCarryEnd( touch);
		
		field.Add( territory, this);

		CustomMask( SpriteMaskInteraction.VisibleInsideMask, MaterialData.Type.CharacterNoLighting, parts[ 0].GetBodyObject().layer);
	}
}
