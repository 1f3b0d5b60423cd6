/*
 * Runs the opening shop scene. Post regenerates and saves the shop data, builds the store floor
 * and a cat clerk, and displays the first product list. CompletedOpen makes the clerk speak the
 * opening text, and when the speech ends the stored callback runs. Close removes speech and sales
 * and returns touch handling to the main mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class FieldShopOpening : FieldShop
{
	public override void Init(Manager m) 
	{
		SetProperty(m);
		SetObject();
		OpenFrame();	
		state	=	Field.State.Open;

		SetTerritory();
	}

	protected override void Post()
	{	
		// The shop data is replaced and saved before products[0] is displayed.
		data.shop_data.Replace(false);
		data.Save();
		store	=	GetTerritory(Territory.Type.Background).GetBg().transform.Find("Store");

		SetCarpet( store );

		clerk.character	= Character.Create( this, Character.Type.Cat, 0) ;
		clerk.character.AddClothesTops( FieldShop.Clerk.Cloth.tops ) ;
		clerk.character.FieldCookingMask();
		// The clerk's touch is disabled so it cannot be tapped during the opening.
		clerk.character.touch.SetEnabled(false);
		
		SetClerkDefaultPos();

		SetDisplayFurniture( data.shop_data.products[0].list );
	}

	void SetClerkDefaultPos()
	{
		clerk.state	=	FieldShop.Clerk.State.Stay;
		
		clerk.character.SetDir( Entity.Dir.Down );
		clerk.character.SetState(Character.State.Stay);
		clerk.character.SetPose( CharacterParts.Pose.Stay_1);
		clerk.character.SetExpireTime( 100f );
		clerk.character.SetGraphics();
		clerk.character.SetTerritory( GetTerritory( Territory.Type.Anonymous ) );
		clerk.character.SetPurposePos( Target.Purpose.AnonymousEnter, Route.SpecificID.None );
	}

	protected override void CompletedOpen( bool first_time )
	{
		SetClerkSpeech();
	}	

	void SetClerkSpeech()
	{
		clerk.speech	=	Speech.Create( this, clerk.character.transform );
		clerk.speech.SetFieldMask();
		clerk.speech.SetMask( GetFrameCenter(), GetFrameSize() );
		List<Renderer> renderers	=	clerk.speech.GetRenderers();
		foreach ( Renderer r in renderers ) {
			GetTerritory(Territory.Type.UI).AddBg( r );
		}
		// FinishedShopOpening runs when the opening speech finishes.
		clerk.speech.SetText( Speech.TextPattern.SHOP_OPENING, 0.1f, 3f, FinishedShopOpening );
		Utils.SetPosition( clerk.speech.transform, Speech.CharacterPos );
	}

	/// <summary>
	/// Holds a single callback; AddOpeningCallback replaces any earlier one.
	/// </summary>
	UnityAction openning_callback;
	void FinishedShopOpening( Speech speech )
	{
		FinishedWelcome( speech );
		if (openning_callback != null) {
			openning_callback();
		}
	}

	public void AddOpeningCallback( UnityAction callback)
	{
		openning_callback = callback;
	}
	
	public override void Close( bool immediate = false )
	{
		RemoveClerkSpeech();
		RemoveSales();
		Sound.PlaySe( Sound.SeType.FieldClose );
		Sound.SetBgmNormal();

		// Uses _close instead of base.Close, then removes the fixed UI scale and restores the main
		// touch mode.
		_close( immediate );
		FixUI.RemoveFixScale( FixUI.BaseResultion, this.gameObject );
		m.tm.SetMode( TouchManager.MainMode );
	}
	
}
