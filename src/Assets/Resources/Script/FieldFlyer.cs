/*
 * Runs the flyer-handing field: passers spawn at one of two gates and walk to the other, while the
 * main dog and any part-time helper dogs chase them and hand out flyers. Post builds the main dog
 * at workers[0], spawns the helpers and the first passers, then sets init so Update starts driving
 * spawning, automatic helper targeting and keeping the main dog in its territory. A flyer that is
 * handed out reserves a customer id and moves the passer into receivers. When a receiver reaches a
 * gate, or the field closes, it is turned into a real crepe customer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//=======================================================================
//		チラシ配りフィールド
//-----------------------------------------------------------------------
public class FieldFlyer : Field
{
	/// <summary>
	/// Cap on the inherited customers count; SetPasser skips a spawn while the count is at or above
	/// this. CreatePasser also uses it only to pick a random number before taking % 2.
	/// </summary>
	private const int FLYER_CUSTOMER_MAX = 10;

    /// <summary>
    /// Seconds between passer spawns are drawn from the range APPEAR_MIN to APPEAR_MAX.
    /// </summary>
    private const float APPEAR_MIN      =   2.2f;
	private const float APPEAR_MAX      =   4.8f;
    /// <summary>
    /// Each helper dog's worktime must build up to this many seconds before it may pick a new
    /// target, so it gets about one chance per second.
    /// </summary>
    private const float WORK_TIME       =   1.0f;

	private bool	init;
	private bool	create;

    // 追加した人を保存
    public		List<WorkerInfo> workers	=	new List<WorkerInfo>();
	/// <summary>
	/// passers holds every passer still on the field; receivers is a subset of passers that already
	/// took a flyer and have a reserved customer id.
	/// </summary>
	public		List<PasserInfo> passers	=	new List<PasserInfo>();
	public		List<PasserInfo> receivers	=	new List<PasserInfo>();
	/// <summary>
	/// appear_timer adds up frame time until it reaches appear_timeout, which is drawn again after
	/// each spawn check.
	/// </summary>
	public		float appear_timeout;
	public		float appear_timer;
	public		float work_timer;

	public Transform target_cursor;
    
    private const int MAIN = 0;
	/// <summary>
	/// Counter handed to each newly spawned passer, incremented after every use in Post and
	/// SetPasser.
	/// </summary>
	private int	customer_id;


	[System.Serializable]
	public class WorkerInfo
	{
		/// <summary>
		/// NEWTRAL means free to pick a target, WORK means chasing one, and EXIT means sent back to
		/// the Flyers point to leave.
		/// </summary>
		public enum eState
		{
			NEWTRAL,
			WORK,
			EXIT,
		};

		public eState	state;
		public Character	dog;
        /// <summary>
        /// Customer id of the passer being chased, or -1 when the dog has no target.
        /// </summary>
        public int			target_id;
		/// <summary>
		/// Temporary route node parented to the chased passer, so the chase destination moves with
		/// them.
		/// </summary>
		public RouteNode	target_node;
		public float		worktime;

		public WorkerInfo( Character dog )
		{
			this.dog			=	dog;
			this.state			=	eState.NEWTRAL;
			this.target_id		=	-1;
		}
	};

	[System.Serializable]
	public class PasserInfo
	{
		public Character		character;
		/// <summary>
		/// Set to the id of the dog that handed the flyer over once delivery succeeds; it stays -1
		/// before that.
		/// </summary>
		public int				worker_id;			// 受け取り中
		public List<CustomerInfo>	customers		=	new List<CustomerInfo>();

		public PasserInfo( Character character, Character.Type type, int id, Clothes.Set clothes )
		{
			this.character			=	character;
			this.worker_id			=	-1;

			// Starts with one entry whose customer_id is -1; PostFlyer fills in customers[0] with
			// the reserved id on success.
			this.customers.Add( new CustomerInfo( -1, type, id, clothes ) );
		}
	};

	[System.Serializable]
	public class CustomerInfo
	{
		/// <summary>
		/// The reserved store customer id, or -1 while unreserved; CreateCustomer skips entries
		/// still at -1.
		/// </summary>
		public int					customer_id;
		public Character.Type		type;
		public int					id;
		public Clothes.Set			clothes;

		public CustomerInfo( int customer_id, Character.Type type, int id, Clothes.Set clothes )
		{
			this.customer_id	=	customer_id;
			this.type			=	type;
			this.id				=	id;
			this.clothes		=	clothes;
		}
	};


    //-----------------------------------------------------------------------
	//		初期化
	//-----------------------------------------------------------------------
    public override void Init( Manager m )
	{
		base.Init( m );

		// Touching to cancel leaves flyer work through the UI's cancel for the Flyer work type.
		SetCancelTouchEvent( () => {
			UI.CancelWorkButton( UIBottomContents.WorkType.Flyer );
		});

		Sound.PlayBgm(m.area, true);
		Sound.SetBgmSmall();
	}

	//-----------------------------------------------------------------------
	//		オブジェクト追加後に呼ばれるあれ
	//-----------------------------------------------------------------------
	protected override void Post()
	{
		// The main dog must be added to workers first so it sits at index MAIN (0);
		// SetWokersTarget and RegistTarget rely on that index.
		Utils.CheckAdd( dogs, main_dog );

        // ドッグの設定
		workers.Add( new WorkerInfo( main_dog ) );
		workers[MAIN].dog.FieldMask();
		workers[MAIN].dog.SetTerritory( GetDefaultTerritory() );
		Item item	=	workers[MAIN].dog.AddItem( Item.Type.Flyers );
		item.FieldMask();
		// The Flyers purpose position is stored before the purpose is switched to AnonymousEnter,
		// which walks the main dog into the field.
		workers[MAIN].dog.SetPurposePos( Target.Purpose.Flyers, Route.SpecificID.None );
		workers[MAIN].dog.SetPurpose( Target.Purpose.AnonymousEnter, Route.SpecificID.None );
		workers[MAIN].dog.SetGraphics();

		// 他のドッグの作成
		MakeWorker( Target.Purpose.FlyerPoint );

		appear_timeout	=	GetNextAppearTime();

		// 通行人
		int count = UnityEngine.Random.Range( 1, 4 );

		for ( int i = 0; i < count; ++i )
		{
			Character.Type type	=	CustomerManager.CreateCustomerType( m.area );
			// The trailing true makes these passers start at the AnonymousEnter position with
			// wider horizontal jitter, not at a gate.
			CreatePasser( customer_id ++, type, CustomerManager.CreateCustomerTypeId( type ), CustomerManager.CreateCustomerClothes( type ), true );
		}

		init = true;
	}

	//-----------------------------------------------------------------------
	//		フィールドに配置されるデフォルトのテリトリー取得
	//-----------------------------------------------------------------------
	public override Territory GetDefaultTerritory()
	{
		return GetTerritory( Territory.Type.FieldOutside );
	}

	//-----------------------------------------------------------------------
	//		通行人情報 取得
	//-----------------------------------------------------------------------
	private PasserInfo SearchPasser( int id )
	{
		return passers.Find( p => p.character.customer_id == id );
	}

	private PasserInfo SearchPasser( Character passer )
	{
		return passers.Find( p => p.character == passer );
	}

	//-----------------------------------------------------------------------
	//		ドッグ情報 取得
	//-----------------------------------------------------------------------
	private WorkerInfo SearchWorker( int id )
	{
        return workers.Find(w => w.dog.id == id);
	}

	private WorkerInfo SearchWorker( Character worker )
	{
		return workers.Find( w => w.dog == worker );
	}

	//-----------------------------------------------------------------------
	//		更新
	//-----------------------------------------------------------------------
	void Update()
	{
		FieldUpdate();

		// Spawning, targeting and territory checks wait for Post to finish setting up
		// workers[MAIN]; FieldUpdate runs every frame regardless.
		if ( init )
		{
			SetPasser();
			SetWokersTarget();
			MoveTerritory();
		}
	}

	//-----------------------------------------------------------------------
	//		テリトリー移動
	//-----------------------------------------------------------------------
	private void MoveTerritory()
	{
		// This is re-issued every frame until the main dog is back in the Flyer territory or is
		// already heading in.
		if ( workers[MAIN].dog.territory.type != Territory.Type.Flyer && workers[MAIN].dog.GetPurpose() != Target.Purpose.AnonymousEnter )
		{
			workers[MAIN].dog.SetPurpose( Target.Purpose.AnonymousEnter, Route.SpecificID.None );
		}
	}

    //-----------------------------------------------------------------------
    // CanPassFlyer　フライヤーをお客様に渡せる状態かどうか
    //-----------------------------------------------------------------------
	private bool CanPassFlyer()
	{
        // Handing out is allowed once the crepe sales tutorial step is achieved; before that, only
        // while the area has no waiting and no ordering customers.
        return Tutorial.IsAchieved(Data.MissionData.CategoryType.SalesCrepe, 0) ||
            (data.store_data[(int)m.area].wait_customer.Count == 0 && data.store_data[(int)m.area].order_customer.Count == 0);
    }

	//-----------------------------------------------------------------------
	//		通行人の設定
	//-----------------------------------------------------------------------
	private void SetPasser()
	{
		appear_timer	+=	Time.deltaTime;

		if ( appear_timer >= appear_timeout )
		{
			// The timer is redrawn even when the cap blocks a spawn, so the next try comes after a
			// fresh random delay.
			if ( customers.Count < FLYER_CUSTOMER_MAX )
			{
				Character.Type type	=	CustomerManager.CreateCustomerType( m.area );
				CreatePasser( customer_id ++, type, CustomerManager.CreateCustomerTypeId( type ), CustomerManager.CreateCustomerClothes( type ) );
			}
			appear_timeout	=	GetNextAppearTime();
		}
	}

	//-----------------------------------------------------------------------
	//		次に通行人が来るまでの時間
	//-----------------------------------------------------------------------
	private float GetNextAppearTime()
	{
		// Resets the timer as a side effect, so each call starts a new wait. For example, a draw
		// of 3.1 means a spawn check after 3.1 seconds of frames.
		appear_timer	=	0.0f;
		return	UnityEngine.Random.Range( APPEAR_MIN, APPEAR_MAX );
	}

	//-----------------------------------------------------------------------
	//		通行人作成
	//-----------------------------------------------------------------------
	private Character CreatePasser( int customer_id, Character.Type type, int id, Clothes.Set set, bool init = false )
	{
        Target.Purpose[] gate			=	new Target.Purpose[2]{ Target.Purpose.FlyerGate_1, Target.Purpose.FlyerGate_2 };

		// 道の場合は初期位置によって決める
		int rr						=	UnityEngine.Random.Range( 0, FLYER_CUSTOMER_MAX ) % 2;

		Character character			=	_addCharacter( customer_id, type, id, set, init ? Target.Purpose.AnonymousEnter : gate[rr] );
		character.FieldMask();

		// ランダムな位置に配置
		float fx					=	character.transform.localPosition.x + ( init ? UnityEngine.Random.Range( -0.6f, 0.6f ) : 0.0f );
		float fy					=	character.transform.localPosition.y + UnityEngine.Random.Range( -0.4f, 0.12f );
		Vector2 pos					=	new Vector2( fx, fy );
		Utils.SetPosition( character.transform, ( character.AvailablePos( pos ) ? pos : (Vector2)character.transform.localPosition ) );

		// 目的地指定
		character.SetPurpose( gate[ rr == 0 ? 1 : 0 ] );

		character.SetGraphics();
		
		passers.Add( new PasserInfo( character, type, id, set ) );

		return	character;
	}

	//-----------------------------------------------------------------------
	//		ドッグの目的地設定
	//-----------------------------------------------------------------------
	private void SetWokersTarget()
	{
		// Starts at 1 to skip the main dog, which is only given targets by touch.
		for ( int i = 1; i < workers.Count; i ++ )
		{
			// The && chain stops early, so worktime only builds up while a dog is NEWTRAL, and
			// IsContinueFlyer runs at most once per WORK_TIME for that dog.
			if ( workers[i].state == WorkerInfo.eState.NEWTRAL && IsWorkeTime( workers[i] ) && IsContinueFlyer( workers[i] ) )
			{
				if ( data.worker[workers[i].dog.id].state == ParttimeManager.eState.STAY_FLYER )
				{
					// Returning here ends the whole loop, so no worker after this one gets a
					// target this frame.
					return;
				}

				// 一番近いターゲットを探す
				float distance		=	-1.0f;
				Character target	=	null;
				for ( int j = 0; j < passers.Count; j ++ )
				{
					// Candidates share the helper's territory, have not already taken a flyer and
					// are not the main dog's target. Another helper's target is not excluded.
					if ( passers[j].character.territory == workers[i].dog.territory &&
						receivers.IndexOf( passers[j] ) == -1 &&
						workers[MAIN].target_id != passers[j].character.customer_id )
					{
						// 受取待ちでない、現在ターゲット中でない通行人
						float dis	=	Vector2.Distance( passers[j].character.transform.position, workers[i].dog.transform.position );
						// Strict > keeps the first passer found when two are equally near.
						if ( target == null || distance > dis )
						{
							distance		=	dis;
							target			=	passers[j].character;
						}
					}
				}

				// ターゲット決め
				if ( target != null )
				{
					RegistTarget( workers[i], target );
				}
			}
		}
	}

	private bool IsWorkeTime( WorkerInfo worker )
	{
		// 配布を受け取るターン
		worker.worktime	+=	Time.deltaTime;
		if ( worker.worktime >= WORK_TIME )
		{
			worker.worktime	=	0.0f;

			return	true;
		}

		return	false;
	}

	/// <summary>
	/// Returns whether this dog keeps working. If its roster status is empty, or its area flyer
	/// work has ended and other conditions fail, it is marked EXIT and sent to the Flyers point,
	/// where ArriveAtFlyers removes it.
	/// </summary>
	private bool IsContinueFlyer( WorkerInfo worker )
	{
		// 在籍状態が終了の場合は移動状態を解除する。
		// バグらないのがここだけなので・・・
		if ( ParttimeManager.IsStatusEmpty( worker.dog.id ) )
		{
			worker.state		=	WorkerInfo.eState.EXIT;

			worker.dog.SetPurpose( Target.Purpose.Flyers, Route.SpecificID.None );
			return false;
		}
		else
		{
			// エリア内で配布中かチェック
			if ( !ParttimeManager.IsContinuedFlyers( area, worker.dog.id ) )
			{
				// チラシ専属なら待機ポイント
				if ( ParttimeManager.IsOnlyFlyers( worker.dog.id ) )
				{
					data.SetState( worker.dog.id, ParttimeManager.eState.STAY_FLYER );
					worker.dog.SetPurpose( Target.Purpose.FlyerPoint, Route.SpecificID.None );

					return	true;
				}

				// ほかのエリアにとどまるチラシスタッフがいないかチェック
				for ( int i = 0; i < workers.Count; i ++ )
				{
					// Any worker already exiting makes this one stay; only the first to find no
					// EXIT worker leaves.
					if ( workers[i].state == WorkerInfo.eState.EXIT )
					{
						return	true;
					}
				}

				worker.state		=	WorkerInfo.eState.EXIT;

				worker.dog.SetPurpose( Target.Purpose.Flyers, Route.SpecificID.None );
				return false;
			}

			// Still handing out in this area, so the stored state is refreshed to FLYER.
			data.SetState( worker.dog.id, ParttimeManager.eState.FLYER );
		}

		return	true;
	}

	//-----------------------------------------------------------------------
	//		通行人がゲートに到着
	//-----------------------------------------------------------------------
	public void ArriveAtGate( int _customer_id )
	{
		PasserInfo passer	=	SearchPasser( _customer_id );
		if ( passer != null )
		{
			// 受け取り済みならお客様として作成
			if ( receivers.IndexOf( passer ) != -1 )
			{
				CreateCustomer( passer );
				receivers.Remove( passer );
			}

			passer.character.RemoveSpeech();
			passer.character.territory.RemoveCharacter( passer.character );
			// Targets are cleared while the passer is still in passers, so RemoveTarget can find
			// it and remove the main dog's cursor.
			RemoveTargetAll( _customer_id );
			passers.Remove( passer );
			UnityEngine.Object.Destroy( passer.character.gameObject );
		}
	}

	//-----------------------------------------------------------------------
	//		ドッグが通行人を配布対象に指定
	//-----------------------------------------------------------------------
	public void OnTouchCustomer( Character character )
	{
		Field field				=	UI.GetField();
		// Touch handling goes on only when the current field reports IsImpossibleWork() as true.
		if ( field.IsImpossibleWork() )
		{
			PasserInfo passer	=	SearchPasser( character );
			if ( passer != null )
			{
				// A passer who already has a flyer only gets a beep.
				if ( receivers.IndexOf( passer ) == -1 )
				{
					Sound.PlaySe( Sound.SeType.Character_Touch );

					SetTargetCursor( character );
					// The main dog never chases; touching makes it the target and delivers at
					// once.
					RegistTarget( character );

					// 配布をすぐに実行する
					PostFlyer( workers[MAIN] );

					// ついでにターゲット解除
					RemoveTarget( workers[MAIN] );
				}
				else
				{
					Sound.PlaySe( Sound.SeType.Beep );
				}
			}
		}
	}

	//-----------------------------------------------------------------------
	//		ターゲットカーソル設定
	//-----------------------------------------------------------------------
	private void SetTargetCursor( Character character )
	{
		target_cursor				=	Common.CreateTargetCursor( character.transform );
		// Lifts the cursor 0.34 above the character's origin so it sits above the head.
		Utils.SetPosition( target_cursor, new Vector2( target_cursor.localPosition.x, target_cursor.localPosition.y + 0.34f ) );
	}

	//-----------------------------------------------------------------------
	//		ターゲットカーソル解除
	//-----------------------------------------------------------------------
	private void RemoveTargetCursor()
	{
		if ( target_cursor != null )
		{
			MonoBehaviour.Destroy( target_cursor.gameObject );
			target_cursor		=	null;
		}
	}

	//-----------------------------------------------------------------------
	//		ターゲット参照
	//-----------------------------------------------------------------------
	public bool NoticeTarget( Character character, int _customer_id )
	{
		WorkerInfo worker		=	SearchWorker( character );
		// Only a dog that reports reaching its own current target triggers delivery; an id of -1
		// never matches.
		if ( worker != null && _customer_id != -1 && worker.target_id == _customer_id )
		{
			PostFlyer( worker );
			return	true;
		}
		return	false;
	}

	//-----------------------------------------------------------------------
	//		チラシ配布
	//-----------------------------------------------------------------------
	public void PostFlyer( WorkerInfo worker )
	{
		PasserInfo passer	=	SearchPasser( worker.target_id );
		if ( passer != null )
		{
			worker.dog.SetGreetingSpeech( true );

			// 対象の解除
			RemoveTargetAll( worker.target_id );

			bool can_pass	=	CanPassFlyer();
			if ( false == can_pass )
			{
				// 配布失敗::
				FailurePass( passer );
				return;
			}

			// A return of -1 means no customer could be reserved for this dog in this area;
			// delivery also requires the active UI field to be the Flyers type.
			int customer_id	=	ParttimeManager.ReservedCustomer( area, worker.dog.id );
			Field field		=	UI.GetField();
			if ( customer_id != -1 && field != null && field.type == Field.Type.Flyers )
			{
				// 予約に成功・・・配布成功
				passer.worker_id	=	worker.dog.id;
				receivers.Add( passer );

				Item item		=	passer.character.AddItem( Item.Type.Flyers );
				item.FieldMask();

				passer.character.SetGraphics();
				MakeFeel( Feels.Type.Happy, passer.character );

				passer.customers[0].customer_id	=	customer_id;

				// The reserved customer's look is written to data.main_area, while the reservation
				// above used this field's area.
				data.SetCustomerType( data.main_area, customer_id, passer.customers[0].type );
				data.SetCustomerId( data.main_area, customer_id, passer.customers[0].id );
				data.SetCustomerClothes( data.main_area, customer_id, passer.customers[0].clothes );

				// UIのキャラクターメッセージを設定
				Vector2 customer_pos = passer.character.dir == Entity.Dir.Right ?
					(Vector2)passer.character.transform.position :
					new Vector2(passer.character.transform.position.x - 0.1f, passer.character.transform.position.y);

				UICrepeCustomer uicustomer	=	UI.GetUICustomer();
				if ( uicustomer != null )
				{
					// Shows the new customer's status popup at a fixed offset and removes it after
					// 1 second; the customer count goes up only when the crepe customer UI exists.
					Common.CharacterArea popup		=	new Common.CharacterArea( Common.CharacterArea.Type.Popup, m, uicustomer.transform, customer_id, CharacterUI.UIType.Status );
					popup.SetPosition( new Vector2( 0.24f, 0.17f ) );
					popup.SetRemoveTimer( 1.0f, null );

                    UI.AddCustomerCount(m.area);
				}

				// ミッション：お客様がきた
				if (worker.dog.id == data.main_id && data.SetMissionAchievement( Data.MissionData.CategoryType.AttractCustomers, 0 ) )
				{
					data.Save();
				}

				CustomerManager.SetTotalCustomer( 1 );

                // 睡魔の変化処理
                if (worker.dog.id != data.main_id)
                {
                    // Each successful hand-out by a helper lowers that helper's stored sleepiness
                    // by 2.
                    Manager.instance.data.AddCharacterSleepiness(worker.dog.id, -2);
                }
			}
			else
			{
				// 配布失敗：これ以上働けない
				FailurePass( passer );
			}
		}
	}

	private void FailurePass( PasserInfo passer )
	{
		MakeFeel( Feels.Type.Bad, passer.character );
		UI.SetUICrepeCustomerOver();
		Sound.PlaySe( Sound.SeType.Beep );
	}

	//-----------------------------------------------------------------------
	//		射程物作成
	//-----------------------------------------------------------------------
	private void MakeFeel( Feels.Type type, Character owner )
	{
		// Happy shows a thanks speech bubble; any other type makes a Bad feel that lasts 3
		// seconds, offset above the owner.
		if ( type == Feels.Type.Happy )
		{
			owner.SetThanksSpeech();
		}
		else
		{
			Feels feel	=	Feels.Create( m, owner );
			feel.FieldMask();
			feel.SetBad();
			feel.SetExpires( 3.0f, null );
			feel.SetPosition( new Vector2( 0.1f, 0.25f ) );
		}
	}

	//-----------------------------------------------------------------------
	//		ターゲットの指定
	//-----------------------------------------------------------------------
	private void RegistTarget( WorkerInfo worker, Character customer )
	{
		// The worker's list index becomes its route SpecificID, so each dog's chase node is told
		// apart on the shared territory route. For example, the first helper uses index 1.
		int index					=	workers.IndexOf( worker );
		worker.target_id			=	customer.customer_id;		

		worker.target_node			=	RouteNode.Temporary( this, customer.transform.position );
		// Parenting the node to the passer makes the chase destination follow the passer as they
		// walk.
		worker.target_node.transform.parent	=	customer.transform;
		worker.target_node.AddPurpose( Target.Purpose.Chase, (Route.SpecificID)index, null, new RouteAction( m.transform, worker.target_node ) );

		GetDefaultTerritory().SetRoute( worker.target_node );

		worker.dog.SetPurpose( Target.Purpose.Chase, (Route.SpecificID)index );
		worker.state				=	WorkerInfo.eState.WORK;
	}

	//-----------------------------------------------------------------------
	//		ターゲットの指定
	//-----------------------------------------------------------------------
	private void RegistTarget( Character customer )
	{
		workers[MAIN].target_id		=	customer.customer_id;
		workers[MAIN].state			=	WorkerInfo.eState.WORK;
	}


	//-----------------------------------------------------------------------
	//		ターゲットの解除
	//-----------------------------------------------------------------------
	private void RemoveTarget( WorkerInfo worker )
	{
		if ( worker.target_id != -1 )
		{
			// Clears the dog's purpose, then destroys the chase node made by RegistTarget, if any,
			// and takes it off the route.
			worker.dog.SetPurpose( Target.Purpose.None, Route.SpecificID.None );

			// ターゲット用の移動場所を解除
			if ( worker.target_node != null )
			{
				GetDefaultTerritory().RemoveRoute( worker.target_node );
				Destroy( worker.target_node.gameObject );
				worker.target_node	=	null;
			}

			// ターゲットマーカーは解除
			if ( worker.dog.id == m.data.main_id )
			{
				PasserInfo passer	=	SearchPasser( worker.target_id );
				if ( passer != null )
				{
					RemoveTargetCursor();
				}
			}

			worker.target_id		=	-1;
			worker.state			=	WorkerInfo.eState.NEWTRAL;
		}
	}

	private void RemoveTargetAll( int _customer_id )
	{
		// FindAll returns a separate list, and RemoveTarget resets target_id, so each matching
		// worker is cleared exactly once.
		List<WorkerInfo> list = workers.FindAll(w => w.target_id == _customer_id);
		foreach ( WorkerInfo worker in list )
		{
			worker.dog.SetPurpose( Target.Purpose.None, Route.SpecificID.None );

            // ターゲットの解除
            RemoveTarget(worker);
        }
	}

    //-----------------------------------------------------------------------
    // MakeWorker
    //-----------------------------------------------------------------------
	private void MakeWorker( Target.Purpose purpose )
	{
		// This local list holds part-timer ids for the area and hides the workers field inside
		// this method.
		List<int> workers		=	m.data.store_data[(int)area].visit_parttimer;

        for ( int i = 0; i < workers.Count; i ++ )
		{
			int id				=	workers[i];
			Data.Worker worker	=	data.worker[id];

			// エリア内のチラシ配りを取得
			if ( Common.IsFlyer( worker.state ) )
			{
				// Skips dogs that already have a WorkerInfo, so calling this again does not
				// duplicate helpers.
				if ( SearchWorker( id ) == null )
				{
					// チラシ配りが配置中でない場合は作成
                    _addCharacter(Character.Type.Dog, id, purpose);
                    Character dog		=	m._getCharacter( Character.Type.Dog, id );

					// 行動ポイント配置
					Utils.SetPosition( dog.transform, dog.GetNodePos( Target.Purpose.Flyers ) );
					// The helper is placed at its Flyers node, has its item released and is
					// hidden.
					dog.ReleaseItem();

					// 表示しない
					dog.SetEnabled( false );
				}
			}
		}
	}

    //-----------------------------------------------------------------------
    // _addCharacter
    //-----------------------------------------------------------------------
	public override Character _addCharacter( Character.Type type, int id, Target.Purpose purpose )
	{
		Character character		=	base._addCharacter( type, id, purpose );

		// Every character created through this overload is added to dogs, but only one not yet in
		// workers is dressed from its stored clothes, given a flyer item and registered as a new
		// NEWTRAL worker.
		Utils.CheckAdd( dogs, character );

		if ( SearchWorker( character.id ) == null )
		{
			Data.Worker dog			=	data.worker[id];
			character.AddClothesHead( dog.clothes.head );
			character.AddClothesTops( dog.clothes.tops );
			character.AddClothesBottoms( dog.clothes.bottoms );

			character.FieldMask();
	
            Item item				=	character.AddItem( Item.Type.Flyers );
			item.FieldMask();

			character.SetGraphics();

			// Flyers purpose sends the dog on to FlyerPoint; any other purpose leaves it nearby
			// with jitter of ±0.2 horizontally and -0.4 to 0.2 vertically, kept only if
			// AvailablePos accepts it.
			if ( purpose == Target.Purpose.Flyers )
			{
				character.SetPurpose( Target.Purpose.FlyerPoint, Route.SpecificID.None );
			}
			else
			{
				float fx				=	character.transform.localPosition.x + UnityEngine.Random.Range( -0.2f, 0.2f );
				float fy				=	character.transform.localPosition.y + UnityEngine.Random.Range( -0.4f, 0.2f );
				Vector2 pos				=	new Vector2( fx, fy );
				Utils.SetPosition( character.transform, ( character.AvailablePos( pos ) ? pos : (Vector2)character.transform.localPosition ) );
			}

			workers.Add( new WorkerInfo( character ) );
		}

		return	character;
	}

	//-----------------------------------------------------------------------
	//		到着ポイントに行った時の挙動
	//-----------------------------------------------------------------------
	public void ArriveAtFlyers( Character character )
	{
		WorkerInfo worker		=	SearchWorker( character );
		// The manager's character for the same dog id is looked up before the field copy is
		// destroyed; the order matters because the lookup reads worker.dog.id.
		Character owner			=	m._getCharacter( Character.Type.Dog, worker.dog.id );

		workers.Remove( worker );

		worker.dog.RemoveSpeech();
		worker.dog.territory.RemoveCharacter( worker.dog );
		dogs.Remove( worker.dog );
		UnityEngine.Object.Destroy( worker.dog.gameObject );

		// ワゴンに戻らせて在庫を増やす
		owner.SetPurpose( Target.Purpose.Wagon, Route.SpecificID.None );
		m.data.SetState( worker.dog.id, ParttimeManager.eState.NONE );
		owner.AddItem( Item.Type.Flyers );
	}

	//-----------------------------------------------------------------------
	//		終了
	//-----------------------------------------------------------------------
	public override void Close( bool immediate = false )
	{
		// Every worker's dog gets a flyer item back on its manager-side character, when that
		// character exists.
		foreach ( WorkerInfo worker in workers )
		{
			worker.dog.RemoveSpeech();
            Character owner = m._getCharacter(Character.Type.Dog, worker.dog.id);

			if ( owner != null )
			{
                owner.AddItem( Item.Type.Flyers );
			}
		}

		foreach ( PasserInfo passer in passers )
		{
			passer.character.RemoveSpeech();
		}

		// 生成完了したが来てない人
		foreach ( PasserInfo passer in receivers )
		{
			CreateCustomer( passer );
		}
		receivers.Clear();

		Sound.PlayBgm( this.m.area, true );
		Sound.SetBgmNormal();

		base.Close( immediate );
    }

    //-----------------------------------------------------------------------
    // CreateCustomer
    //-----------------------------------------------------------------------
	private void CreateCustomer( PasserInfo passer )
	{
		int worker_id		=	passer.worker_id;
		for ( int i = 0; i < passer.customers.Count; i ++ )
		{
			// Only entries that received a reserved id in PostFlyer are turned into characters;
			// each enters as a customer and then waits for a crepe.
			if ( passer.customers[i].customer_id != -1 )
			{
                Character character	=	Manager.AddCharacter( passer.customers[i].customer_id, passer.customers[i].type, passer.customers[i].id, passer.customers[i].clothes, Target.Purpose.CustomerEnter );
                character.SetPurpose(Target.Purpose.CrepeWait);
			}
		}
	}
}
