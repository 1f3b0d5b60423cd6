/*
 * A character for the dressing-room field that walks to a fixed waiting spot and reacts to being
 * dragged and dropped. CreateDressup clones the shared character prefab under the field, runs
 * Init, and only then stores the field that Update and OnCarryEnd use. While it is the field's
 * current character, Update keeps sending it back to the AnonymousEnter point. On arrival,
 * NextBehavior parks it there, and a drop decides whether it settles, enters the dressing room or
 * leaves it.
 */
using UnityEngine;
using System;

public class CharacterDressup : Character
{
	private FieldDressupDog field;
	
	public CharacterDressup()
	{
	}
	
	public static CharacterDressup CreateDressup( FieldDressupDog _field, Character.Type type, int worker_id )
	{
		GameObject go = Instantiate(PrefabData.GetCharacter(), _field.transform, false);
		
		CharacterDressup c = go.AddComponent<CharacterDressup>();

		c.data      = _field.m.data;
		c.name      = Converter.CharacterStr(type) +  "_" + worker_id;
		c.usage     = Entity.Usage.Character;

		// The field reference is assigned only after Init returns.
		c.Init( _field, type, worker_id, -1, -1, -1 );

		c.field = _field;

		return c;
	}
	
	public void SetFirstPos( Utils.Corner corner )
	{
		Vector2	pos = Vector2.zero;
		
		GetSafetyPointLimited( corner, 1, ref pos );
		
		Utils.SetPosition( transform, pos );
	}

	void Update()
	{
		// Any drift beyond 0.01 from the AnonymousEnter point restarts the walk there, except
		// while the character is being carried.
		if( this.field.IsCurrent( this )
		    && state != State.Carry
		    && Vector2.Distance( this.transform.localPosition , this.GetPurposePos( Target.Purpose.AnonymousEnter , Route.SpecificID.None ).GetPos() ) > 0.01f)
		{
			this.SetPurpose( Target.Purpose.AnonymousEnter , Route.SpecificID.None, false );
		}
		DoBehavior();
	}

	// 処理
	public void SetFixedPos()
	{
		SetPurposePos( Target.Purpose.AnonymousEnter , Route.SpecificID.None );
		SetState( State.Stay );
		SetDir( Dir.Down );
		SetPose( CharacterParts.Pose.Stay_1 );				
		SetGraphics();
		// An expiry of -1 keeps the parked pose until something else changes the state.
		SetExpireTime( -1 );		
	}

	public override void NextBehavior( Target.Purpose purpose, CharacterParts.Pose pose, Dir dir )
	{
		base.NextBehavior( purpose, pose, dir );

		// 着替えの着せ替え待機状態
		if( purpose == Target.Purpose.AnonymousEnter )
		{
			SetFixedPos();
		}		
	}
	
	// 渡し終わり
	protected override void OnCarryEnd( TouchEvent touch )
	{
		base.OnCarryEnd( touch );

		// 試着室なら
		if( this.territory == this.field.GetDefaultTerritory() )
		{
			if( this.field.IsCurrent( this ) )
			{
				// A drop within 0.1 of the spot walks the rest of the way, while a drop farther
				// off snaps straight to it.
				if( Vector2.Distance( this.transform.localPosition , this.GetPurposePos( Target.Purpose.AnonymousEnter , Route.SpecificID.None ).GetPos() ) < 0.1f )
				{
					this.SetPurpose( Target.Purpose.AnonymousEnter , Route.SpecificID.None, false );
				}
				else
				{
					this.SetFixedPos();
				}
			}
			else
			{
				this.field.EnterDressRoom( this );
			}
		}
		// それ以外なら
		else
		{
			// Any other territory means the character was dragged out of the fitting room.
			this.field.LeaveDressRoom( this );
		}
	}
}
