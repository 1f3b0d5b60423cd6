using System;
using UnityEngine;

/// <summary>
/// A dog on the main-change screen whose stand logic is shared with FieldMainChange: the field
/// holds one current dog, and each drop decides whether this dog takes the stand (EnterStand),
/// keeps it, or gives it up (LeaveStand). Update walks the current dog back to the AnonymousEnter
/// point whenever it drifts off, and NextBehavior pins it there when it arrives.
/// </summary>
public class CharacterMainChange : Character {
	FieldMainChange field;

	public CharacterMainChange() {
	}

	public static CharacterMainChange CreateDog(FieldMainChange _field, Character.Type type, int worker_id) {
		GameObject obj = Instantiate(PrefabData.GetCharacter(), _field.transform, false);
		CharacterMainChange dog = obj.AddComponent<CharacterMainChange>();
		dog.data = _field.m.data;
		dog.name = Converter.CharacterStr(type) + "_" + worker_id;
		dog.usage = Usage.Character;
		dog.Init(_field, type, worker_id, -1, -1, -1, false);
		dog.field = _field;
		dog.CorrectZPos();
		dog.FieldCookingMask();
		return dog;
	}

	public void SetFirstPos(Utils.Corner corner) {
		Vector2 pos = Vector2.zero;
		GetSafetyPointLimited(corner, 1, ref pos);
		Utils.SetPosition(transform, pos);
	}

	void Update() {
		if( field.IsCurrent(this) ) {
			if( state != State.Carry ) {
				// The tolerance is 0.01 local units, and a carried dog is skipped so the drag
				// isn't fought; after a drop this re-targets the stand each frame until the dog
				// reaches it.
				if( Vector2.Distance(this.transform.localPosition, GetPurposePos(Target.Purpose.AnonymousEnter).GetPos(null, null)) > 0.01f ) {
					SetPurpose(Target.Purpose.AnonymousEnter);
				}
			}
		}
		DoBehavior();
	}

	public override void NextBehavior( Target.Purpose purpose, CharacterParts.Pose pose, Entity.Dir dir ) {
		base.NextBehavior(purpose, pose, dir);
		if( purpose == Target.Purpose.AnonymousEnter ) {
			SetFixedPos();
		}
	}

	public void SetFixedPos() {
		SetPurposePos(Target.Purpose.AnonymousEnter);
		SetState(State.Stay);
		SetDir(Dir.Down);
		SetPose(CharacterParts.Pose.Stay_1);
		SetGraphics();
		SetExpireTime(-1);
	}

	protected override void OnCarryEnd( TouchEvent touch ) {
		base.OnCarryEnd(touch);
		if( territory == field.GetDefaultTerritory() ) {
			if( field.IsCurrent(this) ) {
				// Near the stand (under 0.1) the dog walks the rest of the way; farther away it is
				// reset through SetFixedPos instead.
				if( Vector2.Distance(this.transform.localPosition, GetPurposePos(Target.Purpose.AnonymousEnter).GetPos(null, null)) < 0.1f ) {
					SetPurpose(Target.Purpose.AnonymousEnter);
				}
				else {
					SetFixedPos();
				}
			}
			else {
				// Dropping a non-current dog onto the stand makes it current, and EnterStand sends
				// the previous one out.
				field.EnterStand(this);
			}
		}
		else {
			field.LeaveStand(this);
			SetPurpose(Target.Purpose.None);
		}

		CustomMask(SpriteMaskInteraction.VisibleInsideMask, MaterialData.Type.CharacterNoLighting, parts[0].GetBodyObject().layer);
	}

	public void CorrectZPos() {
		Utils.SetPosition(transform, new Vector3(transform.localPosition.x, transform.localPosition.y, -30.0f));
	}

	protected override void OnCarry( TouchEvent touch ) {
		base.OnCarry(touch);
		Utils.SetPosition(transform, new Vector3(transform.localPosition.x, transform.localPosition.y, -30.0f));
		CustomMask(SpriteMaskInteraction.None, MaterialData.Type.CharacterNoLighting, parts[0].GetBodyObject().layer);
	}
}
