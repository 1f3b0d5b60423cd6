/*
 * A dog in FieldJobsPlus's candidate room: CreateJobsPlus builds it, a tap forwards it to the
 * field's TouchDogs for selection, and it can be dragged. Every touch and carry handler returns at
 * once while FieldJobs.IsPurchaseField() is true, so this dog ignores input while that field is
 * open.
 */
using System;
using UnityEngine;

public class CharacterJobsPlus : Character {
	public Territory prev;
	FieldJobsPlus field;

	public CharacterJobsPlus() {
	}

	public static CharacterJobsPlus CreateJobsPlus(FieldJobsPlus _field, Character.Type type, int id) {
		GameObject obj = Instantiate(PrefabData.GetCharacter(), _field.transform, false);
		CharacterJobsPlus character = obj.AddComponent<CharacterJobsPlus>();
		character.data = _field.data;
		character.name = Converter.CharacterStr(type) + "_" + id;
		character.usage = Usage.Character;
		character.Init(_field, type, id, -1, -1, -1, false);
		character.field = _field;
		return character;
	}

	public void CorrectZPos() {
		Utils.SetPosition(transform, new Vector3(transform.localPosition.x, transform.localPosition.y, -30.0f));
	}

	protected override void OnCarryStart( TouchEvent touch ) {
		if( FieldJobs.IsPurchaseField() ) {
			return;
		}
		base.OnCarryStart(touch);
	}

	protected override void OnCarry( TouchEvent touch ) {
		if( FieldJobs.IsPurchaseField() ) {
			return;
		}
		base.OnCarry(touch);
		Utils.SetPosition(transform, new Vector3(transform.localPosition.x, transform.localPosition.y, -30.0f));
		// While the dog is dragged the sprite mask is turned off so it is drawn outside the masked
		// area; OnCarryEnd restores VisibleInsideMask.
		CustomMask(SpriteMaskInteraction.None, MaterialData.Type.CharacterNoLighting, parts[0].GetBodyObject().layer);
	}

	protected override void OnTouch( TouchEvent touch ) {
		if( FieldJobs.IsPurchaseField() ) {
			return;
		}
		field.TouchDogs(this);
	}

	protected override void OnCarryEnd( TouchEvent touch ) {
		if( FieldJobs.IsPurchaseField() ) {
			return;
		}
		base.OnCarryEnd(touch);
		CustomMask(SpriteMaskInteraction.VisibleInsideMask, MaterialData.Type.CharacterNoLighting, parts[0].GetBodyObject().layer);
	}

	public void SetFixedPos() {
		// Only ids 10, 11 and 12 get a stand position; any other id keeps its place but still gets
		// the stay state, the down direction and no expiry below.
		if( id == 10 ) {
			SetPurposePos(Target.Purpose.PurchaseJobsStand_0);
		}
		else if( id == 11 ) {
			SetPurposePos(Target.Purpose.PurchaseJobsStand_1);
		}
		else if( id == 12 ) {
			SetPurposePos(Target.Purpose.PurchaseJobsStand_2);
		}
		SetState(State.Stay);
		SetDir(Dir.Down);
		SetPose(CharacterParts.Pose.Stay_1);
		SetGraphics();
		SetExpireTime(-1);
	}
}
