/*
 * Runs a settings screen with two draggable volume sliders, buttons for ad removal, donations,
 * language and links, and pop-up detail panels made from prefabs. Init opens the frame and passes
 * this field to the purchaser. Post builds the sliders and buttons disabled, and CompletedOpen
 * enables them once the frame has opened. Opening a detail panel fills detail_buttons and prices
 * in a fixed order, and the public purchase methods look buttons up by that order. Close destroys
 * any open detail panel and disables the buttons again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;


public class FieldSettings : Field
{ 
	public enum DetailType
	{
		None = -1,
		RemoveAds = 0,
		Donate = 1,
		Language = 2,
		Max = 3,
	}

	/// <summary>
	/// Records which detail panel was opened last; PushedPurchase and the Check methods branch on
	/// it, and PushedClosed does not reset it.
	/// </summary>
	public DetailType detail_type = DetailType.None;
	/// <summary>
	/// Buttons of the open detail panel in lookup order: RemoveAds has purchase at 0 and close at
	/// 1; Donate has purchase_1..3 at 0..2 and close at 3; Language has languages 0..10 by eLang
	/// value and close at 11.
	/// </summary>
	List<ButtonObject>	detail_buttons = new List<ButtonObject>();

	SoundController bgm;
	SoundController se;

	ButtonObject remove_ads_button;
	ButtonObject donate_button;
	ButtonObject twitter_button;
	ButtonObject my_games_button;
	ButtonObject language_button;
	ButtonObject restore_button;
	ButtonObject gdpr_button;
	ButtonObject policy_button;

	CustomText version;

	SpriteRenderer remove_ads_text;
	SpriteRenderer donate_text;
	SpriteRenderer language_text;
	
	/// <summary>
	/// PosRemoveAds and PosDonate are indexed by the result of Data.ConvertLang, which must be 0 or
	/// 1 here. PosLanguage is indexed by the raw eLang value, so that value must stay within 0..10.
	/// </summary>
	static readonly Vector2[] PosRemoveAds = new Vector2[]{
		new Vector2( 0.13f	, 0.08f	), // jp  0
		new Vector2( 0.24f	, 0.07f	), // en  1
	};
	static readonly Vector2[] PosDonate = new Vector2[]{
		new Vector2( 0.24f	, 0.08f	), // jp  0
		new Vector2( 0.36f	, 0.07f	), // en  1
	};
	static readonly Vector2[] PosLanguage = new Vector2[]{
		new Vector2( 0.12f	, 0.08f	), // jp 0
		new Vector2( 0.16f	, 0.08f	), // en 1
		new Vector2( 0.13f	, 0.07f	), // cht 2
		new Vector2( 0.13f	, 0.07f	), // chs 3
		new Vector2( 0.20f	, 0.07f	), // kr 4
		new Vector2( 0.07f	, 0.08f	), // it	5
		new Vector2( 0.14f	, 0.06f	), // fr	6
		new Vector2( 0.12f	, 0.07f	), // de	7
		new Vector2( 0.13f	, 0.08f	), // es	8
		new Vector2( 0.18f	, 0.07f	), // EL	9
		new Vector2( 0.07f	,0.08f	), // Pt	10

	};

	public GameObject detail;
	Purchaser pur;
	/// <summary>
	/// Price labels of the open panel, matching the first detail_buttons entries. RemoveAds fills
	/// only slot 0, so slots 1 and 2 can still hold labels from an earlier Donate panel.
	/// </summary>
	CustomText[] prices = new CustomText[]{null,null,null};

	/// <summary>
	/// Pointer x of the last down or move event, so OnClickMove can shift the knob by the delta.
	/// </summary>
	float prev_x;

	/// <summary>
	/// One volume slider. The knob x runs from Min to Min + Value (0.25 to 0.85, equal to Max), and
	/// ban is shown while volume is zero.
	/// </summary>
	public class SoundController
	{
		public	Sound.Type	type;
		public	const	float	Min	=	0.25f;
		public	const	float	Max	=	0.85f;
		public	const	float	Value	=	0.6f;

		public	GameObject ban;
		public	GameObject knob;
		public	TouchEvent touch;
		public void SetKnobPos( float volume )
		{
			// Maps volume 0..1 onto knob x; for example, volume 0.5 gives 0.25 plus Ceil3rd of
			// 0.3.
			float	temp	=	Min	+	Utils.Ceil3rd( Value * volume );
			Utils.SetPosition( knob.transform, new Vector2( temp, knob.transform.localPosition.y ) );
			// Toggles ban only when its state must change, so repeated calls during a drag leave
			// it alone.
			if ( volume > 0f && ban.activeSelf ) {
				ban.SetActive( false );
			} else if ( volume == 0f && !ban.activeSelf ) {
				ban.SetActive( true );
			}
		}

		public SoundController( Sound.Type _type, Transform root ) 
		{
			type	=	_type;
			ban	=	root.Find( "ban" ).gameObject;
			ban.SetActive( false );
			knob	=	root.Find( "knob" ).gameObject;
			touch	=	root.Find( "touch" ).gameObject.GetComponent<TouchEvent>();
			// The touch parameter points back to this controller, so the shared click handlers
			// know which slider was touched.
			touch.param.value_obj2	=	this;
		}
	}

	/// <summary>
	/// Each lambda captures its own sound, so the shared handlers receive that slider's TouchEvent.
	/// </summary>
	SoundController	SetSound( Transform _parent, Sound.Type type, string name, float volume )
	{
		SoundController	sound	=	new SoundController( type, _parent.Find( name ) );
		sound.SetKnobPos( volume );
		sound.touch.ClickDown.AddListener( delegate{ OnClickDown( sound.touch ); } );
		sound.touch.ClickMove.AddListener( delegate{ OnClickMove( sound.touch ); }  );
		sound.touch.ClickUp.AddListener( delegate{ OnClickUp( sound.touch ); }  );
		return	sound;
	}

	/// <summary>
	/// Buttons start disabled; CompletedOpen enables them after the frame has opened.
	/// </summary>
	ButtonObject SetButton(Transform _parent, string name)
	{
		var button = _parent.Find( name ).GetComponent<ButtonObject>();
		button.Init();
		button.SetEnabled( false );

		return button;		
	}

	void SetRemoveAdsText()
	{
		remove_ads_text.sprite	=	SpriteCommon.GetRemoveAdsText(data.lang);
		Utils.SetPosition( remove_ads_text.transform, PosRemoveAds[ (int)Data.ConvertLang( data.lang ) ] );
	}

	void SetDonateText()
	{
		donate_text.sprite	=	SpriteCommon.GetDonateText(data.lang);
		Utils.SetPosition( donate_text.transform, PosDonate[ (int)Data.ConvertLang( data.lang ) ] );
	}

	void SetLanguageText(SpriteRenderer sr, Data.eLang lang)
	{
		sr.sprite	=	SpriteCommon.GetLanguageText(lang);
		Utils.SetPosition( sr.transform, PosLanguage[ (int)lang ] );
	}

	/// <summary>
	/// The purchaser receives this field so it can report results here. BGM is lowered while the
	/// screen is open and restored in Close.
	/// </summary>
	public override void Init(Manager m) 
	{
		SetProperty(m);
		OpenFrame();
		SetTerritory();
		SetCancelTouchEvent( delegate()
		{ 
			UI.CancelControllerButton( UIBottomContents.ControllerType.Settings );
		} );

		pur = m.purchaser;
		pur.Set(this);

		state =	State.Open;

		Sound.SetBgmSmall();
		Sound.PlayBgm( m.area );
		ShowNative( type );
	}

	/// <summary>
	/// Only one of gdpr_button and policy_button is disabled here, depending on IsEEA.
	/// CompletedOpen later enables the other one.
	/// </summary>
	protected override void Post()
	{
		Transform bg = GetTerritory(Territory.Type.Background).GetBg().transform;

		bgm		=	SetSound( bg, Sound.Type.BGM	, "bgm"		, this.data.bgm_volume );
		se		=	SetSound( bg, Sound.Type.SE		, "se"		, this.data.se_volume );
		remove_ads_button	=	SetButton( bg, "remove_ads_button");
		remove_ads_text		=	remove_ads_button.mark;
		SetRemoveAdsText();

		donate_button	=	SetButton( bg, "donate_button");
		donate_text		=	donate_button.mark;
		SetDonateText();

		language_button	=	SetButton( bg, "language_button");
		language_text	=	language_button.mark;
		SetLanguageText( language_text, data.lang );

		twitter_button		=	SetButton( bg, "twitter_button");
		my_games_button		=	SetButton( bg, "my_games_button");
		restore_button		=	SetButton( bg, "restore_button");
		Field.ButtonDisabled( restore_button );
		gdpr_button			=	SetButton( bg, "gdpr_button");
		policy_button		=	SetButton( bg, "policy_button");
		if ( ! WebMediator.IsEEA() ) {
			Field.ButtonDisabled( gdpr_button );
		} else {
			Field.ButtonDisabled( policy_button );
		}

		// The version text stays empty until CompletedOpen fills it.
		version	=	bg.Find( "version" ).Find( "text" ).GetComponent<CustomText>();
		version.Init();
		version.SetText(string.Empty);
	}

	protected override void CompletedOpen( bool first_time )
	{
		remove_ads_button.SetEnabled(true);
		donate_button.SetEnabled(true);
		language_button.SetEnabled(true);
		twitter_button.SetEnabled(true);
		my_games_button.SetEnabled(true);
		version.SetText(WebMediator.GetVersion());

		if ( ! WebMediator.IsEEA() ) {
			Field.ButtonEnabled( policy_button );
		} else {
			Field.ButtonEnabled( gdpr_button );
		}

		Field.ButtonEnabled( remove_ads_button );
		Field.ButtonEnabled( donate_button );
	}
	
	void Update () 
	{	
		FieldUpdate();
	} 

	void PurchaserButtonUpdate()
	{
		if ( pur.IsInitialized() ) {
			Field.ButtonEnabled( remove_ads_button );
			Field.ButtonEnabled( donate_button );

		} else {
			Field.ButtonDisabled( remove_ads_button, 0.3f );
			Field.ButtonDisabled( donate_button, 0.3f );
		}
	}

	void OnClickDown( TouchEvent touch )
	{	
		SoundController	controller	=	(SoundController)touch.param.value_obj2;
		// On press, the knob jumps to the touch x minus 0.03 and keeps its own y.
		Vector2	pos	=	new Vector2( touch.param.pos.x - 0.03f, controller.knob.transform.position.y );
		SetVolume( controller, pos );

		prev_x	=	touch.param.pos.x;
	}

	void OnClickMove( TouchEvent touch )
	{	
		SoundController	controller	=	(SoundController)touch.param.value_obj2;

		// A drag moves the knob by the touch's x change since the previous event, not to the touch
		// point, so the grab offset is kept.
		Vector2	pos	=	new Vector2( touch.param.pos.x - prev_x, 0f );
		pos			=	new Vector2( controller.knob.transform.position.x + pos.x , controller.knob.transform.position.y );

		SetVolume( controller, pos );

		prev_x	=	touch.param.pos.x;
	}

	/// <summary>
	/// Settings are saved only on release, not on every move.
	/// </summary>
	void OnClickUp( TouchEvent touch )
	{	
		data.Save();
	}

	void SetVolume( SoundController sound, Vector2 pos )
	{
		// The world point is converted into the knob parent's local space, where Min and Max
		// apply.
		float t	= GetVolume( sound.knob.transform.parent.InverseTransformPoint( pos ).x );
		sound.SetKnobPos( t );

		switch ( sound.type ) {
			case Sound.Type.BGM:
				Sound.SetBgmVolume( t );
				break;
			case Sound.Type.SE:
				Sound.SetSeVolume( t );
				break;
		}
	}

	/// <summary>
	/// Inverse of SetKnobPos. x below 0.25 gives 0 and x above 0.85 gives 1; otherwise the result
	/// is (x - 0.25) / 0.6, so x = 0.55 gives 0.5.
	/// </summary>
	float GetVolume( float x )
	{
		if ( x < SoundController.Min ) 
			return 0f;
		else if( x > SoundController.Max ) 
			return 1f;
		else
			return	((x - SoundController.Min) / SoundController.Value);
	}

	public void PushedRemoveAds()
	{
		SetDetailRemoveAds();
		detail_type	=	DetailType.RemoveAds;
	}

	public void PushedDonate()
	{
		SetDetailDonate();
		detail_type	=	DetailType.Donate;
	}

	/// <summary>
	/// A button id of None is the main language button and opens the list. Any other id selects
	/// that language, refreshes the three localized texts and saves. detail_type becomes Language
	/// in both cases.
	/// </summary>
	public void PushedLanguage(ButtonObject button)
	{	
		Data.eLang	lang	=	(Data.eLang)button.id;
		if ( lang == Data.eLang.None ) {
			button.Convex();
			SetDetailLanguage();
		} else {
			data.SetLang( lang );

			UIMission.SetViewLang(lang);
			SetRemoveAdsText();
			SetDonateText();
			SetLanguageText( language_text, lang );

			data.Save();
		}
		detail_type	=	DetailType.Language;

	}

	public void PushedClosed()
	{
		if ( detail != null ) {
			detail_buttons.Clear();
			GameObject.Destroy( detail );
		}
	}

	void SetDetailLanguage() 
	{
		var	p	=	PrefabData.GetSettingDetail( DetailType.Language );
		detail	=	Instantiate( p, this.transform);
		detail.name	=	p.name;

		detail_buttons.Clear();
		// Steps 0..10 find buttons named from Converter.LangStr plus "_button", and step 11 finds
		// close_button. The current language's button is pressed and set as current in its group.
		for (int i = 0 ; i < 12 ; ++ i )
		{

			string	name	= (i == 11) ? "close_button" : Converter.LangStr((Data.eLang)i) + "_button";
			
			var button			=	detail.transform.Find( name ).GetComponent<ButtonObject>();
			button.Init();
			button.SetEnabled(true);
			
			detail_buttons.Add( button );
			
			if ( i == (int)data.lang ) {
				button.Depression();
				UI.SetCurrentButton( button.group, button );
			}
			
		}
	}

	void SetDetailRemoveAds() 
	{	
		var	p	=	PrefabData.GetSettingDetail( DetailType.RemoveAds );
		detail	=	Instantiate( p, this.transform);
		detail.name	=	p.name;

		detail_buttons.Clear();

		// The purchase button is looked up before close, so it lands at index 0 of both lists.
		prices[0]	=	SetPriceText( SetButton("purchase_button") );

		SetButton("close_button");

		// Loads the sprite data once, before SetPurchaseText reads it.
		SpritePurchase.Init( base.transform );

		SetPurchaseText(DetailType.RemoveAds);
		
		SetbuttonState( DetailType.RemoveAds );

	}

	void SetDetailDonate() 
	{	
		var	p	=	PrefabData.GetSettingDetail( DetailType.Donate );
		detail	=	Instantiate( p, this.transform);
		detail.name	=	p.name;

		detail_buttons.Clear();
		prices[0]	=	SetPriceText( SetButton("purchase_1_button") );
		prices[1]	=	SetPriceText( SetButton("purchase_2_button") );
		prices[2]	=	SetPriceText( SetButton("purchase_3_button") );

		SetButton("close_button");

		SpritePurchase.Init( base.transform );

		SetPurchaseText(DetailType.Donate);
		
		SetbuttonState( DetailType.Donate );
	}

	/// <summary>
	/// Unlike the other overload, this one searches inside detail, enables the button at once and
	/// appends it to detail_buttons.
	/// </summary>
	ButtonObject SetButton( string name )
	{
		var	button	=	detail.transform.Find(name).GetComponent<ButtonObject>();
		
		button.Init();
		button.SetEnabled(true);
		
		detail_buttons.Add(button);		

		return	button;
	}

	/// <summary>
	/// purchase_button takes price[0] and purchase_1..3 take price[1..3]; any other name keeps
	/// "----".
	/// </summary>
	CustomText SetPriceText( ButtonObject button )
	{
		var text	=	(button.mark.transform.Find("text")).GetComponent<CustomText>();
		text.Init();
		string	str	=	"----";

		if ( button.name == "purchase_button" ) {
			str	=	Purchaser.price[0];
		} else if ( button.name == "purchase_1_button" ) {
			str	=	Purchaser.price[1];
		} else if ( button.name == "purchase_2_button" ) {
			str	=	Purchaser.price[2];
		} else if ( button.name == "purchase_3_button" ) {
			str	=	Purchaser.price[3];
		}

		text.SetText( str );

		return	text;
	}

	void SetPurchaseText(DetailType _detail_type)
	{	
		var	p	=	SpritePurchase.GetPurcharseText( data.lang );

		// title is indexed by DetailType, so RemoveAds uses 0 and Donate uses 1.
		SetPurchaseSprite( detail.transform, "title", p.title[(int)_detail_type] );
		if ( _detail_type == DetailType.RemoveAds ) {
			for (int i = 0; i < p.sub_titles.Length; ++ i) {
				SetPurchaseSprite( detail.transform, "sub_title_" + (i + 1), p.sub_titles[i] );
				SetPurchaseSprite( detail.transform, "text_" + (i + 1), p.texts[i] );
			}
		} 
		if ( _detail_type == DetailType.Donate ) {
			SetPurchaseSprite( detail.transform, "text_1", p.text_donate );
			SetPurchaseSprite( detail.transform, "caution_sub", p.cautions[1] );
		}

		SetPurchaseSprite( detail.transform, "caution", p.cautions[0] );
	}

	/// <summary>
	/// A missing child is skipped, so a prefab may leave out any of these sprites.
	/// </summary>
	void SetPurchaseSprite( Transform _parent, string name, Sprite sprite )
	{
		var child	=	_parent.Find( name ) ;
		if ( child != null ) {
			var renderer	=	child.GetComponent<SpriteRenderer>();
			renderer.sprite	=	sprite;
		}
	}

	/// <summary>
	/// Buys only when the slot is 0 (not owned) and no purchase is running. For Donate, button ids
	/// 0..2 map to purchase slots 1..3, and the same number is cast to eTYPE.
	/// </summary>
	public void PushedPurchase(ButtonObject button)
	{
		int	index;

		if ( detail_type == DetailType.RemoveAds ) {
			if ( data.purchase[(int)Purchaser.eTYPE.ADS] == 0 ) {
				if ( ! Purchaser.IsPurchaserActive() ) {
					button.Depression();

					pur.BuyNonConsumable( Purchaser.eTYPE.ADS );
				}
			}
		} else if ( detail_type == DetailType.Donate ) {
			index	=	button.id + 1;
			if ( data.purchase[(int)index] == 0 ) {
				if ( ! Purchaser.IsPurchaserActive() ) {
					button.Depression();
					
					pur.BuyNonConsumable( (Purchaser.eTYPE)index );
				}
			}	
		} 
	}

	public void PushedPurchaseRestore()
	{
		if ( ! Purchaser.IsPurchaserActive() ) {
				
			pur.RestorePurchases();
		}
	}

	/// <summary>
	/// Pops the pressed purchase button back up.
	/// </summary>
	public void FailurePurchase( PurchaseFailureReason failureReason, Purchaser.eTYPE _type )
	{
		ButtonUpdate( _type );
		
	}

	/// <summary>
	/// Refreshes the price and owned state only if the RemoveAds panel is the one open.
	/// </summary>
	public void SetAdRemoveCheck()
	{
		if ( detail != null && detail_type == DetailType.RemoveAds ) {
			prices[0].SetText( Purchaser.price[0] );
			SetbuttonState( DetailType.RemoveAds );
		}
	}

	public void SetDonationCheck()
	{
		if ( detail != null && detail_type == DetailType.Donate ) {
			for ( int i = 0; i < 3; ++ i ) {
				prices[i].SetText( Purchaser.price[i + 1] );
			}
			SetbuttonState( DetailType.Donate );
		}
	}

	public void DecideNoAds( )
	{
		if ( detail != null ) {
			SetbuttonState( DetailType.RemoveAds );
		}
	}

	public void DecideDonation( Purchaser.eTYPE _type )
	{
		if ( detail != null ) {
			SetbuttonState( DetailType.Donate );
		}
	}

	/// <summary>
	/// An owned item shows as a pressed, disabled button, a price at alpha 0.5 and LED sprite 1.
	/// </summary>
	void SetPurchased( int index )
	{
		detail_buttons[index].Depression();
		Field.ButtonDisabled(detail_buttons[index], 0.3f);

		Color	color = prices[index].GetColor();
		prices[index].SetColor( new Color( color.r, color.g, color.b, 0.5f) );

		var	led	=	detail_buttons[index].transform.Find("led").GetComponent<SpriteRenderer>();
		if ( led != null ) {
			led.sprite	=	SpriteCommon.GetPurchaseLED(1);	
		}
	}

	void SetUnPurchased( int index )
	{
		var	led	=	detail_buttons[index].transform.Find("led").GetComponent<SpriteRenderer>();
		if ( led != null ) {
			led.sprite	=	SpriteCommon.GetPurchaseLED(0);	
		}
	}

	/// <summary>
	/// A purchase value of 1 means owned. RemoveAds reads the ADS slot for button 0, and Donate
	/// reads slots 1..3 for buttons 0..2.
	/// </summary>
	void SetbuttonState( DetailType _detail_type )
	{
		if ( _detail_type == DetailType.RemoveAds ) {
			if ( data.purchase[(int)Purchaser.eTYPE.ADS] == 1 ) {
				SetPurchased(0);
			} else {
				SetUnPurchased(0);
			}

		} else if( _detail_type == DetailType.Donate ) {
			for ( int i = 0; i < 3; ++ i ) {
				if ( data.purchase[(int)(i+1)] == 1 ) {
					SetPurchased(i);

				} else {
					SetUnPurchased(i);

				}
			}
		}
	}

	/// <summary>
	/// ADS and DONATION_1 both map to button 0, because each is the first purchase button of its
	/// panel.
	/// </summary>
	void ButtonUpdate( Purchaser.eTYPE _type )
	{
		if ( _type == Purchaser.eTYPE.ADS || _type == Purchaser.eTYPE.DONATION_1 ) {
			detail_buttons[0].Convex();
		} else if ( _type == Purchaser.eTYPE.DONATION_2 ) {
			detail_buttons[1].Convex();
		} else if ( _type == Purchaser.eTYPE.DONATION_3 ) {
			detail_buttons[2].Convex();
		}
	}
	
	/// <summary>
	/// Destroys any detail panel first, disables the buttons, restores normal BGM, then runs the
	/// base close.
	/// </summary>
	public override void Close( bool immediate = false )
	{
		PushedClosed();
		remove_ads_button.SetEnabled(false);
		donate_button.SetEnabled(false);
		language_button.SetEnabled(false);
		twitter_button.SetEnabled(false);
		my_games_button.SetEnabled(false);
		restore_button.SetEnabled(false);
		version.SetText(string.Empty);

		Sound.SetBgmNormal();
		Sound.PlayBgm( m.area );
		base.Close( immediate );
	}
}
