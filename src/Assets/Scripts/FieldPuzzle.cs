// --------------------------------------------------
// フィールド（パズルゲーム）
// --------------------------------------------------
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class FieldPuzzle : Field
{
	/// <summary>
	/// CatchCrepeCustomer indexes exactly this many slots of customer_list.
	/// </summary>
	public const int CUSTOMER_MAX = 3;

	private PuzzleManager pm;
	/// <summary>
	/// Set by Init. The static CatchCrepeCustomer, RemoveCustomer and AddCustomer all reach the
	/// field through it, so they need Init to have run first and they act on the most recently
	/// initialised field.
	/// </summary>
	private static FieldPuzzle instance = null;
	private SpriteRenderer bed = null;


	public List<CharacterPuzzle> customer_list = new List<CharacterPuzzle>();

	public void Init( PuzzleManager puzzle )
	{
		instance = this;
		SpriteCharacter.Init();
		SpriteClothes.Init();
		SpriteCommon.Init();
		MaterialData.Init();
		Sound.SetBgmNormal();

		this.pm = puzzle;

		// パラメータ・データ
		this.data = this.pm.data;

		// テリトリー設定
		this.bed          = this.transform.Find("BackGround/bg/bed").GetComponent<SpriteRenderer>();
		this.SetTerritory();

		// オーナー・キャラクター設定
		this.SetMainDog();
	}

	void Update()
	{
		this.FieldUpdate();
	}


	private void SetMainDog()
	{
		CharacterPuzzle c = CharacterPuzzle.CreatePuzzleDog( this, Character.Type.Dog, this.data.main_id );

		this.main_dog = c;
		Territory t = this.GetDefaultTerritory();
		this.main_dog.SetTerritory( t );
		this.main_dog.SetSafetyTerritory( t );
	}

	public override Territory GetDefaultTerritory()
	{
		return this.GetTerritory( Territory.Type.Background );
	}

	/// <summary>
	/// WAIT leaves the dog asleep at the Sleep point with no expiry. READY stands it at the same
	/// point with expiry 0. SET gives it a cart and sends it to the wagon. Any other mode only
	/// refreshes the graphics and the mask.
	/// </summary>
	public void SetMainDogState( PuzzleManager.eMode mode )
	{
		if( mode == PuzzleManager.eMode.WAIT )
		{
			// 犬の位置を変更
			this.main_dog.SetPurposePos( Target.Purpose.Sleep, Route.SpecificID.None );
			this.main_dog.SetState( Character.State.Sleep );
			this.main_dog.SetDir( Entity.Dir.Left );
			this.main_dog.SetPose( CharacterParts.Pose.Sleep_1 );
			this.main_dog.wait_pose = CharacterParts.Pose.Sitting_1;
			this.main_dog.SetExpireTime( -1 );
		}
		if( mode == PuzzleManager.eMode.READY )
		{
			// 犬の位置を変更
			this.main_dog.SetPurposePos( Target.Purpose.Sleep, Route.SpecificID.None );
			this.main_dog.SetPose( CharacterParts.Pose.Stay_1 );
			this.main_dog.SetState( Character.State.Stay );
			this.main_dog.SetExpireTime( 0 );
		}
		if( mode == PuzzleManager.eMode.SET )
		{
			// 初期設定
			Item item = this.main_dog.AddItem( Item.Type.Cart );
			item.FieldCookingMask();

			this.main_dog.SetPurposePos( Target.Purpose.PuzzleMainEnter, Route.SpecificID.None );
			this.main_dog.SetState( Character.State.Stay );
			this.main_dog.SetPurpose( Target.Purpose.PuzzleWagon, Route.SpecificID.None, false );
		}
		
		this.main_dog.SetGraphics();
		this.main_dog.FieldCookingMask();
	}

	public void SetBedActive( PuzzleManager.eMode mode )
	{
		if( mode == PuzzleManager.eMode.WAIT )
		{
			this.bed.gameObject.SetActive( true );
		}
		else
		{
			this.bed.gameObject.SetActive( false );
		}
	}

	/// <summary>
	/// Smile and bitter-smile faces use FeelPos, and harvest balloons use the slightly more
	/// leftward FeelHarvestPos.
	/// </summary>
	private static readonly Vector2 FeelPos        = new Vector2(0.1f,0.25f);
	private static readonly Vector2 FeelHarvestPos = new Vector2(0.03f,0.25f);

	public CharacterPuzzle CreateCustomer( int order )
	{
		CharacterPuzzle c = CharacterPuzzle.CreatePuzzleCustomer( this );

		Territory t = this.GetTerritory( Territory.Type.Customer );
		c.SetTerritory( t );
		c.SetSafetyTerritory( t );
		c.SetPurposePos( Target.Purpose.PuzzleCustomerEnter, Route.SpecificID.None );
		c.SetState( Character.State.Stay );

		//注文を表示		
		Feels.Type t_food = GetFellsHarvest( c.request_food );
		// Order steps by two from 10000, so order 0 gets 10000 and order 2 gets 10004, and a later
		// customer's balloon sorts above an earlier one.
		MakeFeel( t_food, c, 10000 + ( order * 2 ) );

		c.SetGraphics();
		c.FieldCookingMask();

		return c;
	}
	public void SetPuzzleCustomer()
	{
		//一番上に表示する
		CharacterPuzzle c = CreateCustomer( customer_list.Count );

		customer_list.Add( c );

		c.SetPurpose( GetCustomerWaitPurpose() , Route.SpecificID.None, false );
	}

	/// <summary>
	/// Picks the first of two wait points whose node holds no character and that no listed customer
	/// already targets. If neither qualifies, the result is wait point 3, whatever its occupancy.
	/// </summary>
	private Target.Purpose GetCustomerWaitPurpose()
	{
		Territory customer_tertitory = this.transform.Find( "CustomerEnter" ).GetComponent<Territory>();
		RouteNode node               = customer_tertitory.transform.Find( "Route/CustomerWaitPoint_1" ).GetComponent<RouteNode>();
		if (node.character == null && this.IsTagetWaitPurpose( Target.Purpose.PuzzleCustomerWait_1 ) == false)
		{
			return Target.Purpose.PuzzleCustomerWait_1;
		}

		node = customer_tertitory.transform.Find( "Route/CustomerWaitPoint_2" ).GetComponent<RouteNode>();
		if( node.character == null && this.IsTagetWaitPurpose( Target.Purpose.PuzzleCustomerWait_2 ) == false )
		{
			return Target.Purpose.PuzzleCustomerWait_2;
		}

		return Target.Purpose.PuzzleCustomerWait_3;
	}

	private bool IsTagetWaitPurpose( Target.Purpose purpose )
	{
		for( int i = 0; i < this.customer_list.Count; i++ )
		{
			if( this.customer_list[ i ].GetPurpose() == purpose ) return true;
		}

		return false;
	}

	public void ClearAllCustomer()
	{
		for( int i = 0; i < this.customer_list.Count; i++ )
		{
			if( this.customer_list[ i ] != null )
			{
				this.customer_list[ i ].GetTerritory().RemoveCharacter( this.customer_list[ i ] );
				Destroy( this.customer_list[ i ].gameObject );
				// Entries are nulled after destruction and then the whole list is emptied.
				this.customer_list[ i ] = null;
			}
		}

		this.customer_list.Clear();
	}

	public static void CatchCrepeCustomer( CharacterPuzzle character, int point )
	{
		//対象検索
		for( int i = 0; i < FieldPuzzle.CUSTOMER_MAX; i++ )
		{
			// Customers are matched by reference, and the break means only the first match is
			// served.
			if( instance.customer_list[ i ] == character )
			{
				Sound.PlaySe( Sound.SeType.CatchFood );
				//「クレープ」をアイテムが持たせる
				Item item = instance.customer_list[ i ].AddItem( Item.Type.Crepe );
				item.SetCrepeTypePuzzle( instance.customer_list[ i ].request_food );
				item.FieldCookingMask();

				//「フィール」を消して、スマイルのフィールを表示
				Transform t_feels = instance.customer_list[ i ].transform.Find( "feels" );
				if( t_feels != null )
				{
					Destroy( t_feels.gameObject );
					t_feels = null;
					// The smile's sorting order is 3 - i, so slot 0 gets 3 and slot 2 gets 1. The
					// smile appears only if a feels child existed to replace.
					instance.MakeFeel( Feels.Type.Smile, instance.customer_list[ i ], 3 - i);
				}

				//客去る
				//目的設定
				RouteNode node = instance.customer_list[ i ].node;
				// The route node is released before the customer switches to OUT and heads back to
				// the entrance, so the wait point becomes free for the next arrival.
				if (node != null) node.Release( instance.customer_list[ i ] );
				instance.customer_list[ i ].mode = CharacterPuzzle.eMode.OUT;
				instance.customer_list[ i ].SetPurpose( Target.Purpose.PuzzleCustomerEnter , Route.SpecificID.None, false );
				instance.customer_list[ i ].SetGraphics();

				instance.SetScore( point );
				

				break;
			}
		}

	}

	private void SetScore( int point )
	{
		this.pm.UpdateScore( point );
	}

	// 客の開放
	public static void RemoveCustomer( Character customer )
	{
		//犬の開放
		for( int i = 0; i < instance.customer_list.Count; i++ )
		{
			// Matching is by customer_id, not by reference. A customer not in the list is left
			// untouched.
			if( customer.customer_id == instance.customer_list[ i ].customer_id )
			{
				customer.GetTerritory().RemoveCharacter( customer );
				instance.customer_list.RemoveAt( i );
				Destroy( customer.gameObject );
				customer = null;
				break;
			}
		}
		

	}

	public static void AddCustomer()
	{
		instance.SetPuzzleCustomer();
	}

	public void MakeFeel( Feels.Type type, CharacterPuzzle owner, int order_in_layer )
	{
		// 発生
		Feels f = Feels.Create( this.m, owner );
		f.FieldMask();
		f.SetOrderInLayer( order_in_layer );
		// Smile and BitterSmile show faces, and any other type, None included, is drawn as a
		// harvest icon in a simple balloon.
		if( type == Feels.Type.Smile )
		{
			f.SetSmile();
			f.SetPosition( FeelPos );
		}
		else if( type == Feels.Type.BitterSmile)
		{
			f.SetBitterSmile();
			f.SetPosition( FeelPos );
		}
		else
		{
			f.SetPuzzleHarvest( type );
			f.SetBalloon( Feels.BalloonType.Simple );
			f.SetPosition( FeelHarvestPos );
		}
		
	}

	public Feels.Type GetFellsHarvest(Panel.eType food_type )
	{
		// Food types not listed below return None.
		Feels.Type t = Feels.Type.None;

		if( food_type == Panel.eType.STRAWBERRY ) t = Feels.Type.Strawberry;
		if( food_type == Panel.eType.BANANA )     t = Feels.Type.Banana;
		if( food_type == Panel.eType.GRAPE ) t = Feels.Type.Grape;
		if( food_type == Panel.eType.FISH ) t = Feels.Type.Fish;
		if( food_type == Panel.eType.MUSHROOM ) t = Feels.Type.Mushroom;
		if( food_type == Panel.eType.ORANGE ) t = Feels.Type.Orange;

		return t;
	}
}
