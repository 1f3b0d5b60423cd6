/*
 * Runs the part-time worker simulation for five store areas as one shared instance. Workers move
 * through an eState machine kept in Data.worker, and stock, orders and each worker's enabled
 * skills decide whether they cook, hand out flyers or harvest. Update advances every registered
 * store roughly once per second, and plates and drinks are monitored every frame. For a worker
 * currently shown in the main area, a state becomes a Target.Purpose route for its Character.
 * Elsewhere, turn_count countdowns move states on directly. Crepe and drink sales go straight to
 * coins in the main area and collect as stock_sales elsewhere, paid out every STOCK_TIME seconds.
 * Init must run first, because every static member reads the shared instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;



public class ParttimeManager : MonoBehaviour {
  /// <summary>
  /// Turn counts loaded into a worker's turn_count by ResetCharacterActionCount. The matching
  /// CharaState* handler calls DecreaseCharacterActionCount once per worker tick and moves the
  /// state on when turn_count reaches zero. For example, ACTION_GO_FLYER = 10 gives ten ticks of
  /// walking before FLYER.
  /// </summary>
  private const int ACTION_GO_BED   = 3;
  private const int ACTION_GO_SHOWER= 3;
  private const int ACTION_CATERING = 8;
  private const int ACTION_GO_FARM  = 10;
  private const int ACTION_FARMING  = 3;
  private const int ACTION_RETRUN_FARM = 10;
  private const int ACTION_GO_COOKING = 5;
  private const int ACTION_GO_FLYER = 10;
  private const int ACTION_FLYER = 10;

  /// <summary>
  /// Seconds of accumulated running time between payouts of other areas' stock_sales by
  /// CheckStockSales.
  /// </summary>
  private const float STOCK_TIME = 300.0f;
  /// <summary>
  /// A usable fridge total below 5 counts as low stock. In that case harvest-enabled workers are
  /// sent to the farm.
  /// </summary>
  private const int LIMIT_FOOD_STOCK = 5;
  /// <summary>
  /// More than 3 customers pulls workers into the kitchen. Fewer than 3, with two or more claimed
  /// plates, lets flyer- or harvest-capable cooks leave.
  /// </summary>
  private const int LIMIT_WAIT_CUSTOMER = 3;
  private const int EAT_OK = 2;
  /// <summary>
  /// Passed to CrepeManager.Baking when a crepe starts baking on an empty plate.
  /// </summary>
  private const int BAKING_TIME = 5;
  /// <summary>
  /// Turn counts used while a single-skill worker idles in STAY_FLYER or STAY_FARM_* before its
  /// situation is checked again.
  /// </summary>
  private const int STAY_FLYER = 5;
  private const int STAY_HARVEST = 5;

  /// <summary>
  /// Manager handed in by the most recent Init call. Character lookups through instance.m use
  /// whichever scene's Manager was passed last.
  /// </summary>
  private Manager m;
  private CustomerManager cm;
  private Data data;
  /// <summary>
  /// The single shared instance. Every static method dereferences it, so none of them may run
  /// before Init.
  /// </summary>
  private static ParttimeManager instance;
  /// <summary>
  /// Seconds since the last worker tick. Reset to zero, not reduced, so the part beyond one second
  /// is dropped.
  /// </summary>
  private float update_count = 0;
  private float stock_count = 0;
  /// <summary>
  /// The same list reference as data.worker, taken at Init. worker[i] and data.worker[i] are the
  /// same record.
  /// </summary>
  private List<Data.Worker> worker;

  /// <summary>
  /// Upper exclusive bounds for Random.Range in IsEatOK, indexed by worker level minus one, so
  /// levels must be 1 to 5. Level 2 draws from 1..8, giving a 1-in-8 chance of 7. Level 5 draws
  /// from 1..206, giving 1 in 206.
  /// </summary>
  private static int[] EatRandomMax = new int[] { 3, 9, 27, 97, 207 };

  public enum eParameter
  {
    MOTIVATION = 0,
    CLEANESS,
    HUNGRY,
    SLEEPINESS,

    MAX
  }

  /// <summary>
  /// Member order matters. CheckStatus tests SLEEPING..FILTHY, and other code tests the GO_FARM_*,
  /// FARM_* and STAY_FARM_* blocks as numeric ranges. changePurpose also relies on NONE being 0.
  /// Inserting or reordering members changes what those checks match.
  /// </summary>
  public enum eState
  {
    INACTIVITY = -1,
    NONE = 0,
    SLEEPING,   // 寝ている
    EATING,    // 食べている
    SHOWER,    // シャワーを浴びている
    SLEEPY,    // 眠たい
    HUNGRY,    // 腹が減った
    WAIT_CATERING,  // ケータリング中
    FILTHY,    // 汚い
    GO_COOKING, // 料理中
    COOKING,    // クレープ調理中
    GO_FLYER,   // チラシを配りに行く
    FLYER,      // チラシを配っている
    GO_FARM_STRAWBERRY, // 収穫に向かっている
    GO_FARM_BANANA,     // 収穫に向かっている
    GO_FARM_GRAPE,      // 収穫に向かっている
    GO_FARM_FISH,       // 収穫に向かっている
    GO_FARM_MUSHROOM,   // 収穫に向かっている
    FARM_STRAWBERRY,    // 収穫している
    FARM_BANANA,        // 収穫している
    FARM_GRAPE,         // 収穫している
    FARM_FISH,          // 収穫している
    FARM_MUSHROOM,      // 収穫している
    TRASH,              // 焦げたクレープを捨てる
    GO_VILLA,           // 別荘で採掘
    VILLA,              // 別荘で採掘している
    CREPE_EATING,       // クレープを食べる
    GIFT_CREPE,         // クレープを客にプレゼント
    STAY_FARM_STRAWBERRY,  // やることが無くなったので詰所で仕事を待つ
    STAY_FARM_BANANA,      // やることが無くなったので詰所で仕事を待つ
    STAY_FARM_GRAPE,       // やることが無くなったので詰所で仕事を待つ
    STAY_FARM_FISH,        // やることが無くなったので詰所で仕事を待つ
    STAY_FARM_MUSHROOM,    // やることが無くなったので詰所で仕事を待つ
    STAY_FLYER,            // やることが無くなったので詰所で仕事を待つ
    GIFT_DRINK,            // ドリンクを客にプレゼント

    MAX
  }

  public enum eWork {
    COOK = 0,   // 調理
    FARM,       // 農場
    FLYER,      // チラシ

    MAX
  }

  /// <summary>
  /// Builds the instance from the prefab only on the first call. It also finds the CustomerManager
  /// and Data objects by name, subscribes ResumeNotify and keeps the object across scene loads.
  /// Later calls only swap in the new Manager.
  /// </summary>
  public static ParttimeManager Init(Manager m) {
    if ( instance == null ) {
      var prefab = (GameObject)Resources.Load("Prefab/Data/ParttimeManager");
      instance = Instantiate<GameObject>( prefab ).GetComponent<ParttimeManager>();
      instance.name = prefab.name;
      instance.cm = GameObject.Find( "CustomerManager" ).GetComponent<CustomerManager>();
      instance.data = GameObject.Find( "Data" ).GetComponent<Data>();
      instance.worker = instance.data.worker;
      // Subscribing inside the null check registers ResumeNotify once, however many times Init
      // runs.
      Manager.AddResumeCallback(instance.ResumeNotify);
      DontDestroyOnLoad( instance.gameObject );
    }
    instance.m = m;

    // Runs on every Init, including repeats. It clears plate claims held by workers who are no
    // longer in their area's visit list before any worker decision reads use_chara.
    ComparisonVisitAndKitchen();
    return instance;
  }

  /// <summary>
  /// Nothing advances while the manager is paused or while puzzle or dig mode is active.
  /// </summary>
  void Update() {
    if ( Manager.IsRunning() && !PuzzleManager.IsPuzzleMode() && !DigManager.IsDigMode() ) {
      // ファームの新しく雇った人が外にでてしまうのを防ぐ
      if ( !Manager.IsWagonAppearance() && Loading.state == Loading.State.None ) {
        // Plate and drink monitoring runs every frame. Worker decisions run only on ticks, and
        // both stop while the wagon appears or loading is in progress.
        CrepeMonitoring();
        update_count += Time.deltaTime;
        if ( CheckUpdateCount( update_count ) ) {
          // A tick fires on the first frame after more than 1.0 s has built up. Exactly 1.0 does
          // not fire, because the test is strict.
          update_count = 0.0f;
          CheckParttimerReg();
        }
      }
      // Stock payouts still count time during wagon appearance and loading, which pause worker
      // ticks.
      stock_count += Time.deltaTime;
      if ( CheckStockCount( stock_count ) ) {
        stock_count = 0.0f;
        CheckStockSales();
      }
    }
  }

  bool CheckUpdateCount( float count ) {
    if ( count > 1.0f ) {
      return true;
    }
    return false;
  }
  bool CheckStockCount( float count ) {
    if( count > STOCK_TIME ) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Writes state directly on each visitor's record. Unlike SetState, this does not skip main_id.
  /// </summary>
  public void SetAllWorkerStateNone( Data.AreaData.eArea area_id ) {
    for( int i = 0; i < data.store_data[(int)area_id].visit_parttimer.Count; i++) {
      int worker_id = data.store_data[(int)area_id].visit_parttimer[i];
      data.worker[worker_id].state = eState.NONE;
    }
  }

  /// <summary>
  /// Releases all three plate slots of the area by writing -1 as the user of each.
  /// </summary>
  public void RemoveKitchenAllWorker( Data.AreaData.eArea area_id ) {
    for(int i=0; i<3; i++) {
      data.SetUseKitchen( (int)area_id, i, -1 );
    }
  }

  /// <summary>
  /// Rebuilds the on-screen placement of main-area workers from their saved states. All plate
  /// claims are dropped first so that AddWorker can hand out slots again in visit-list order.
  /// </summary>
  public void RestoreWorkerFromState() {
    // 開いているエリアコンテンツのid;
    Data.StoreData store = data.store_data[(int)data.main_area];

    // キッチンの使用者を全員外す
    RemoveKitchenAllWorker( data.main_area );

    for(int i=0; i<store.visit_parttimer.Count; i++) {
      int worker_id = store.visit_parttimer[i];
      AddWorker( data.main_area, worker_id );
    }
  }

  /// <summary>
  /// Places one worker's Character to match its saved state, then refreshes its graphics. Sleep
  /// routes to bed. Flyer states collapse to FLYER and harvest states route by changePurpose, both
  /// with the item in hand. Cooking claims a plate and poses there. Any other state is reset to
  /// NONE.
  /// </summary>
  void AddWorker( Data.AreaData.eArea area_id, int id ) {
    Data.Worker w = data.worker[id];
    Character c = Manager.GetCharacter( Character.Type.Dog, id );
    // 寝ている.眠い状態なら寝る...
    if( w.state == eState.SLEEPING || w.state == eState.SLEEPY ) {
      // SetPurpose returning false means no bed route was set. The dog is then put to sleep in
      // place with the SLEEPING state.
      bool ret = c.SetPurpose(Target.Purpose.Sleep, Route.SpecificID.None, false);
      if( !ret ) {
        data.SetState( id, eState.SLEEPING );
        c.NextBehavior( Target.Purpose.Sleep, CharacterParts.Pose.Sleep_1, c.dir );
      }
    }
    // チラシ配りモード
    else if( Common.IsFlyer( w.state ) ) {
      // 向かってる先がチラシならチラシに向かう
      data.SetState( id, eState.FLYER );
      // Any flyer state (GO_FLYER, FLYER or a stay) is stored as FLYER before the dog is sent to
      // the flyer spot.
      c.SetPurposePos(Target.Purpose.Flyers, Route.SpecificID.None);
      // チラシ入れを持たせる
      c.AddItem( Item.Type.Flyers );
      c.SetEnabled( false );
    }
    // その他収穫状態(複数を同時におこなえないので、0-4の中から選び、それに対応した場所に向かわせる)
    else if( Common.IsHarvest( w.state ) ) {
      if ((int)w.state >= (int)eState.GO_FARM_STRAWBERRY && (int)w.state <= (int)eState.GO_FARM_MUSHROOM) {
        SetFarming(w.state);
      }
      // changePurpose maps GO_FARM_X, FARM_X and STAY_FARM_X alike to the same Harvest* target for
      // that food.
      c.SetPurposePos( changePurpose(area_id, w.state, id), Route.SpecificID.None );
      // バスケットを持つ
      c.AddItem( Item.Type.Basket );
      c.SetEnabled( false );
    }
    // 調理
    else if( Common.IsCooking( w.state ) ) {
      // 調理場に行く
      data.SetState( id, eState.COOKING );
      // Keeps a plate this worker already holds. Otherwise it claims the lowest-numbered plate
      // whose use_chara is -1.
      int kitchen_id = GetUseKitchenID( area_id, id );
      if( kitchen_id == -1 ) {
        kitchen_id = GetFreeKitchenID( area_id );
        data.SetUseKitchen( (int)area_id, kitchen_id, id );
      }
      c.SetPurposePos(Target.Purpose.Wagon, Route.SpecificID.None);
      // GetPurposeFromKitchenId maps plates 0, 1 and 2 to Plate_1, Plate_2 and Plate_3.
      c.SetPurposePos( GetPurposeFromKitchenId( kitchen_id ), Route.SpecificID.None );
      // Facing depends on the area: Down in HARBOR, Left everywhere else.
      if( data.main_area == Data.AreaData.eArea.HARBOR ) {
        c.SetDir( Entity.Dir.Down );
      } else {
        c.SetDir( Entity.Dir.Left );
      }
      c.SetPose( CharacterParts.Pose.Stay_1 );
      c.SetState( Character.State.Cooking );
      // 調理器具を持たせる
      c.AddItem( Item.Type.CookingBeater );
    } else {
      // States that need no placement, such as eating, shower or gifting, are written as NONE
      // straight onto the record.
      w.state = eState.NONE;
    }

    // キャラクターを見た目を更新
    c.SetGraphics();
  }

  /// <summary>
  /// Once per tick, each store with reg == 1 gets a behaviour pass for every visiting worker not
  /// flagged preparing. The five areas are indexed 0..4.
  /// </summary>
  public void CheckParttimerReg() {
    for( int i=0; i<5; i++) {
      // 汚した時にバイトが退職しないようにする
      if( data.store_data[i].reg == 1 ) {
        // Skips a store only when a furniture makeover is active and that store's wagon is the
        // current one.
        if( !FurnitureController.IsMakeover() || !Manager.IsCurrentWagon( (Data.AreaData.eArea)i ) ) {
          for( int j=0; j<data.store_data[i].visit_parttimer.Count; j++) {
            int index = data.store_data[i].visit_parttimer[j];
            if( !data.worker[index].preparing )
              SetParttimerBehavior ( (Data.AreaData.eArea)i, index );
          }
        }
      }
    }
  }

  /// <summary>
  /// 心音
  /// </summary>
  public void CrepeMonitoring() {
    // Same store filter as CheckParttimerReg, but called every frame so CrepeManager and
    // DrinkManager can advance plate and drink timers.
    for( int i=0; i<5; i++) {
      if( data.store_data[i].reg == 1 ) {
        if( !FurnitureController.IsMakeover() || !Manager.IsCurrentWagon( (Data.AreaData.eArea)i ) ) {
          CrepeManager.Monitoring( data.store_data[i] );
          DrinkManager.Monitoring( data.store_data[i] );
        }
      }
    }
  }

  /// <summary>
  /// パートタイマーがやることを決定する
  /// </summary>
  void SetParttimerBehavior( Data.AreaData.eArea area_id, int worker_id ) {
    // Chooses how much of the simulation to run. Outside the main area, or during a restart, only
    // the state machine runs. For a dog on screen, only a missing purpose is filled in. For other
    // main-area workers, the state machine and purpose both run, unless a non-Jobs field holds
    // them.
    Character dog = null;
    // For the dog that is present, its route finishes on its own. A new target is picked only once
    // GetPurpose reports None.
    if( area_id == data.main_area && !Manager.IsRestart() ) {
      if( Manager.IsCurrent(area_id, worker_id) ) {
        dog = instance.m._getCharacter( Character.Type.Dog, worker_id );
        // true==やることが何もない||初期状態
        if( dog != null && dog.GetPurpose() == Target.Purpose.None ) {
          SetParttimerPurpose( area_id, dog );
        }
      } else {
        // 別荘の更新報酬（マスコットが出ているときのみ　※明示的に取得したい場合は別途、窓口作る
        if (data.worker[worker_id].place == Data.ePlace.VILLA_AREA) {
          UpdataParameterVilla(worker_id);
        }

        // Null when the open field is not a cooking field. This limits the field-held update below
        // to the cooking mini-game.
        var crepe = UI.GetField() as FieldCooking;
        // ファーム置いてる中はstateを更新しない ※調理中のみ行う
        if( !IsStayField( worker_id ) ) {
          // The state is advanced first so the purpose below is derived from the updated state.
          SetParttimerAction( area_id, worker_id );
          SetWorkerPurpose( area_id, worker_id );
        } else {
          // 調理中なら仕事内容を更新する
          var c = Manager.GetCharacter(Character.Type.Dog, worker_id);
          // A cooking worker inside the cooking field still gets decisions, except while the
          // character is carrying something.
          if (crepe != null && data.worker[worker_id].state == ParttimeManager.eState.COOKING && c.state != Character.State.Carry) {
            SetParttimerAction(area_id, worker_id);
            SetWorkerPurpose(area_id, worker_id);
          }
        }
      }
    } else {
      SetParttimerAction( area_id, worker_id );
    }
  }

  /// <summary>
  /// Turns the worker's state into a route through changePurpose. It skips re-routing when the
  /// character already shows that purpose's state, unless that state is None or Move. This keeps an
  /// action already underway from restarting every tick.
  /// </summary>
  void SetParttimerPurpose( Data.AreaData.eArea area_id, Character character ) {
    Target.Purpose purpose = changePurpose( area_id, worker[character.id].state, character.id );
    Character.State state = Character.PurposeToState( purpose );
    if( state == Character.State.None || state == Character.State.Move || state != character.state ) {
      bool set_ret = character.SetPurpose( purpose, Route.SpecificID.None, false );
      // false==はやることがなくひたすら歩いていた時
      if( !set_ret && purpose == Target.Purpose.Sleep ) {
        // A sleep route that cannot be set falls back to the wagon, so a sleepy dog does not keep
        // wandering.
        character.SetPurpose( Target.Purpose.Wagon, Route.SpecificID.None, false );
      } else if (set_ret && (int)character.GetManager().scene_type == (int)Manager.SceneType.Store) {
        //明示的に外に散歩にいくのを会話で示す
        if (purpose == Target.Purpose.Flyers || Target.IsHarvest(purpose)) {
          character.SetGoOutSpeech();
        }
      }
    }
  }

  /// <summary>
  /// ステータスのチェック(寝ておくべきか.満足している状態なのか)
  /// </summary>
  public static void SetParttimerAction( Data.AreaData.eArea area_id, int chara_id ) {

    // main_id is never simulated. For others, the stats check runs first and may force FILTHY,
    // SLEEPY or HUNGRY. The current state's handler runs next. Only when no handler claimed the
    // state, and the worker is in FOREST_AREA, is new work chosen.
    if( chara_id == instance.data.main_id ) {
      return;
    }

    CheckParttimerParameter( area_id, chara_id );

    bool state_ret = GetParttimerState( area_id, chara_id );
    if( !state_ret && instance.worker[chara_id].place == Data.ePlace.FOREST_AREA ) {
      SetParttimerStateFlow( area_id, chara_id );
    }
  }

  /// <summary>
  /// Routes the on-screen character only when no non-Jobs field holds the worker and the worker's
  /// place matches the scene type.
  /// </summary>
  public static void SetWorkerPurpose( Data.AreaData.eArea area_id, int chara_id ) {
    // ファーム.または現エリア以外滞在中は処理なし
    if( !IsStayField( chara_id ) && IsStayScene( chara_id ) ) {
      Character c = null;
      // With the Jobs field open, the character is looked up through the Manager from the last
      // Init instead of the static lookup.
      if( UI.IsOpenJobsField() ){
        c = instance.m._getCharacter( Character.Type.Dog, chara_id );
      } else {
        c = Manager.GetCharacter( Character.Type.Dog, chara_id );
      }
      if( c != null ) {
        instance.SetParttimerPurpose( area_id, c );
      }
    }
  }

  /// <summary>
  /// True when an open field other than Jobs lists this dog. Callers then leave that worker's plate
  /// and route handling to the field.
  /// </summary>
  public static bool IsStayField( int chara_id ) {
    Field field = UI.GetField();
    if( field != null && field.type != Field.Type.Jobs ) {
      for( int i = 0; i < field.dogs.Count; i++) {
        if( field.dogs[i].id == chara_id ) {
          return true;
        }
      }
    }
    return false;
  }

  /// <summary>
  /// Store scenes host FOREST_AREA workers and Villa scenes host VILLA_AREA workers. Any other
  /// pairing gives false.
  /// </summary>
  static bool IsStayScene( int chara_id ) {
    if( instance.m.scene_type == Manager.SceneType.Store && instance.worker[chara_id].place == Data.ePlace.FOREST_AREA ) {
      return true;
    } else if( instance.m.scene_type == Manager.SceneType.Villa && instance.worker[chara_id].place == Data.ePlace.VILLA_AREA ) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Picks new work for an idle forest worker. Single-skill or no-skill workers are settled by
  /// IsOnlyOneWorking. With orders pending and cooking enabled, the kitchen or CheckFlyerWork
  /// decides. Otherwise flyers and harvesting are balanced. Example: stock 3 (below 5), another
  /// worker on flyers, and harvest enabled sends this worker to the farm.
  /// </summary>
  static void SetParttimerStateFlow( Data.AreaData.eArea area_id, int chara_id ) {

    // 片方の作業はできない
    if( IsOnlyOneWorking( area_id, chara_id ) ) {
      return;
    }

    // 注文はあるが、クレープ(不足時フルーツ)調理に入っていない
    if( CustomerManager.IsOrderCustomer( area_id ) && IsSetWorking( chara_id, Data.CharacterData.eSkillType.COOKING ) ) {
      // 誰も調理中のものがいない
      if( IsKitchenParttimer( area_id ) ) {
        // Someone already holds a kitchen state, so whether a second cook, a flyer or a harvester
        // is needed is weighed in CheckFlyerWork.
        CheckFlyerWork( area_id, chara_id );
      } else {
        if( IsGoKitchenWork( area_id ) ) {
          // 調理に向かう
          SetKitchenWork( area_id, chara_id );
        } else {
          CheckFlyerWork( area_id, chara_id );
        }
      }


    // 注文がなければ...
    } else {
      if( IsFlyerParttimer( area_id ) ) {
        // Stock is low while someone else hands out flyers, so harvesting comes first, then flyers
        // if the waiting queue is not full.
        if( IsFoodStockLimit( area_id ) ) {
          if( IsSetWorking( chara_id, Data.CharacterData.eSkillType.HARVEST ) ) {
            SetGoingFarm( area_id, chara_id );
          } else if( IsSetWorking( chara_id, Data.CharacterData.eSkillType.FLYERS )  && !CustomerManager.CheckWaitCustomerMax( area_id ) ) { // NONE用
            SetFlyerWork( area_id, chara_id );
          } else {
            SetState( chara_id, eState.NONE );
          }
        } else {
          if( IsSetWorking( chara_id, Data.CharacterData.eSkillType.FLYERS )  && !CustomerManager.CheckWaitCustomerMax( area_id ) ) {
            SetFlyerWork( area_id, chara_id );

          // チラシ配りに行っているバイトがいる時は、足りない食材を見て調理を兼用で
          } else {
            // IsFridgeEmpty is true while any fridge slot holds fewer than 9, so harvesting is
            // chosen only when there is room to store produce.
            if( IsFridgeEmpty( area_id ) && IsSetWorking( chara_id, Data.CharacterData.eSkillType.HARVEST ) ) {
              SetGoingFarm( area_id, chara_id );
            } else {
              SetState( chara_id, eState.NONE );
            }
          }
        }

      } else {
        // Nobody is on flyers, so a flyer-capable worker goes unless the waiting queue is already
        // at its maximum.
        if( IsSetWorking( chara_id, Data.CharacterData.eSkillType.FLYERS )  && !CustomerManager.CheckWaitCustomerMax( area_id ) ) {
          SetFlyerWork( area_id, chara_id );
        // 誰もチラシ配りにいっていない→足りない食材を調理
        } else {
          if( IsFridgeEmpty( area_id ) && IsSetWorking( chara_id, Data.CharacterData.eSkillType.HARVEST ) ) {
            SetGoingFarm( area_id, chara_id );
          } else {
            SetState( chara_id, eState.NONE );
          }
        }
      }
    }
  }

  /// <summary>
  /// 注文状態でチラシを配るかどうか検討する
  /// </summary>
  static void CheckFlyerWork( Data.AreaData.eArea area_id, int chara_id ) {
    // チラシ配り中
    if( IsFlyerParttimer( area_id ) ) {
      // 客が満たされ過ぎてるなら調理に向かう
      if( CustomerManager.CountCustomer( area_id ) > LIMIT_WAIT_CUSTOMER && IsGoKitchenWork( area_id ) ) {
        // When another worker is on flyers and more than 3 customers are present, this worker
        // joins the kitchen if a plate can be worked. After that, the order of preference is
        // low-stock harvest, flyers, kitchen, fridge-room harvest and finally NONE.
        SetKitchenWork( area_id, chara_id );

      // デフォ食材が一定以下なら収穫へ向かう
      }  else if( IsFoodStockLimit( area_id ) && IsSetWorking( chara_id, Data.CharacterData.eSkillType.HARVEST ) ) {
        // Low stock only sends harvest-enabled workers. Others fall through to flyers or the
        // kitchen.
        SetGoingFarm( area_id, chara_id );
      } else if( !CustomerManager.CheckWaitCustomerMax( area_id ) && IsSetWorking( chara_id, Data.CharacterData.eSkillType.FLYERS ) ) { // NONE用
        SetFlyerWork( area_id, chara_id );

      // チラシ配りに行っているバイトがいる時は、足りない食材を見て調理を兼用で
      } else {
        // With flyers and harvesting ruled out, the kitchen is tried before ending up idle.
        if( IsGoKitchenWork( area_id ) ) {
          // 調理に向かう
          SetKitchenWork( area_id, chara_id );
        } else {
          if( IsFridgeEmpty( area_id ) && IsSetWorking( chara_id, Data.CharacterData.eSkillType.HARVEST ) ) {
            SetGoingFarm( area_id, chara_id );
          } else {
            SetState( chara_id, eState.NONE );
          }
        }
      }

    // 誰もチラシ配りに行っていない
    } else {
      // 誰もチラシを配ってないので、顧客が一定以上溜まっていれば、チラシを配りにいく。
      if( CustomerManager.CheckWaitCustomerMax( area_id ) && IsGoKitchenWork( area_id ) ) { // チラシ配り不足用...
        // With nobody on flyers, a full waiting queue or more than 3 customers puts this worker in
        // the kitchen first, if IsGoKitchenWork allows it.
        SetKitchenWork( area_id, chara_id );
      } else if( CustomerManager.CountCustomer( area_id ) > LIMIT_WAIT_CUSTOMER && IsGoKitchenWork( area_id ) ) {
        SetKitchenWork( area_id, chara_id );
      } else if( IsSetWorking( chara_id, Data.CharacterData.eSkillType.FLYERS ) ) { // NONE用
        // A flyer-capable worker goes out only while the queue is not full. With the queue full,
        // it harvests if the fridge has room.
        if( !CustomerManager.CheckWaitCustomerMax( area_id ) ) {
          SetFlyerWork( area_id, chara_id );
        // チラシ配りに行っているバイトがいる時は、足りない食材を見て調理を兼用で
        } else {
          if( IsFridgeEmpty( area_id ) && IsSetWorking( chara_id, Data.CharacterData.eSkillType.HARVEST ) ) {
            SetGoingFarm( area_id, chara_id );
          } else {
            SetState( chara_id, eState.NONE );
          }
        }
      } else if( IsSetWorking( chara_id, Data.CharacterData.eSkillType.HARVEST ) ) {
        // 調理に向かう
        if( IsGoKitchenWork( area_id ) ) {
          // A harvest-capable worker without the flyer skill prefers the kitchen, then the farm
          // when the fridge has room, else NONE.
          SetKitchenWork( area_id, chara_id );
        } else {
          if( IsFridgeEmpty( area_id ) ) {
            SetGoingFarm( area_id, chara_id );
          } else {
            SetState( chara_id, eState.NONE );
          }

        }
      }
    }
  }

  /// <summary>
  /// 調理に行けるかどうか
  /// </summary>
  static bool IsGoKitchenWork( Data.AreaData.eArea area_id ) {

    // ３人まで
    int cooking_count = 0;
    // Counts visitors in any cooking state. Three or more means every plate is covered and returns
    // false.
    for( int i=0; i<instance.data.store_data[(int)area_id].visit_parttimer.Count; i++ ) {
      int worker_id = instance.data.store_data[(int)area_id].visit_parttimer[i];
      if( Common.IsCooking( instance.data.worker[worker_id].state ) ) {
        cooking_count++;
      }
    }
    if( cooking_count >= 3 ) {
      return false;
    }

    // A free plate is still refused unless there is usable food or every pending order is
    // drink-only. Example: 2 cooking, stock 0, a drink-only order gives true.
    if( CountFoodStock( area_id ) > 0 || CustomerManager.IsOrderDrinkOnly( area_id ) ) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Returns true when it has fully decided this worker's next state. Cook-only workers cook or
  /// idle. Flyer-only workers keep their stay or restart flyers. Harvest-only workers recheck their
  /// stay or go farming. Workers with no skill go to NONE. Workers with two or three skills return
  /// false so the general flow can decide.
  /// </summary>
  static bool IsOnlyOneWorking( Data.AreaData.eArea area_id, int chara_id ) {
    Data.Worker w = instance.data.worker[chara_id];

    int cook = (int)Data.CharacterData.eSkillType.COOKING;
    int flyer = (int)Data.CharacterData.eSkillType.FLYERS;
    int harvest = (int)Data.CharacterData.eSkillType.HARVEST;

    // 調理のみ
    if( IsOnlyCooking( chara_id ) ) {
      // 注文が入っていて調理に空きがある場合調理に
      if( CustomerManager.IsOrderCustomer( area_id ) && IsGoKitchenWork( area_id ) ) {
        SetKitchenWork( area_id, chara_id );
      } else {
        SetState( chara_id, eState.NONE );
      }
      return true;

    // フライヤーのみ
    } else if( IsOnlyFlyers( chara_id ) ) {
      if( Common.IsStayFlyer( w.state ) ) {
        // なにもしない
      } else {
        SetFlyerWork( area_id, chara_id );
      }
      return true;

    // 収穫のみ
    } else if( IsOnlyHarvest( chara_id ) ) {
      if( Common.IsStayHarvest( w.state ) ) {
        // A harvest-only worker already waiting re-runs the fridge check. It keeps waiting while
        // the fridge is full, or otherwise delivers or resets.
        MaxHarvest( area_id, chara_id );
      } else {
        SetGoingFarm( area_id, chara_id );
      }
      return true;
    }

    // ３つすべて選択されていない場合           : 途中で条件が編集された場合
    if( w.working[cook] != 1 && w.working[flyer] != 1 && w.working[harvest] != 1 ) {
      // All three working flags are off, which can happen when the worker's settings changed
      // mid-shift, so the worker goes idle.
      SetState( chara_id, eState.NONE );
      return true;
    }

    return false;
  }

  /// <summary>
  /// A skill counts as enabled only when its working entry equals 1. Any other value counts as off.
  /// </summary>
  static bool IsOnlyCooking( int chara_id ) {
    Data.Worker w = instance.data.worker[chara_id];
    if( w.working[(int)Data.CharacterData.eSkillType.COOKING] == 1 &&
        w.working[(int)Data.CharacterData.eSkillType.FLYERS] != 1 &&
        w.working[(int)Data.CharacterData.eSkillType.HARVEST] != 1 ) {
      return true;
    }
    return false;
  }

  public static bool IsOnlyFlyers( int chara_id ) {
    Data.Worker w = instance.data.worker[chara_id];
    if( w.working[(int)Data.CharacterData.eSkillType.COOKING] != 1 &&
        w.working[(int)Data.CharacterData.eSkillType.FLYERS] == 1 &&
        w.working[(int)Data.CharacterData.eSkillType.HARVEST] != 1 ) {
      return true;
    }
    return false;
  }

  public static bool IsOnlyHarvest( int chara_id ) {
    Data.Worker w = instance.data.worker[chara_id];
    if( w.working[(int)Data.CharacterData.eSkillType.COOKING] != 1 &&
        w.working[(int)Data.CharacterData.eSkillType.FLYERS] != 1 &&
        w.working[(int)Data.CharacterData.eSkillType.HARVEST] == 1 ) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Reads the working flag through the instance's worker list. The value 1 means enabled.
  /// </summary>
  static bool IsSetWorking( int chara_id, Data.CharacterData.eSkillType skill ) {
    if( instance.worker[chara_id].working[(int)skill] == 1 ) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// True when a cooking-capable worker has orders to serve but no usable food. In that case
  /// IsGoKitchenWork refuses and the stock count is exactly zero.
  /// </summary>
  public static bool IsFreeBecauseFoodEmpty( Data.AreaData.eArea area_id, int chara_id ) {
    return CustomerManager.IsOrderCustomer( area_id ) && IsSetWorking( chara_id, Data.CharacterData.eSkillType.COOKING ) && !IsGoKitchenWork( area_id ) && CountFoodStock( area_id ) == 0;
  }

  /// <summary>
  /// Below 5 usable items sends the worker farming. Otherwise the worker goes idle.
  /// </summary>
  static void CheckFoodStock( Data.AreaData.eArea area_id, int chara_id ) {
    if( CountFoodStock( area_id ) < LIMIT_FOOD_STOCK ) {
      SetGoingFarm( area_id, chara_id );
    } else {
      SetState( chara_id, eState.NONE );
    }
  }

  static bool IsFoodStockLimit( Data.AreaData.eArea area_id ) {
    return ( CountFoodStock( area_id ) < LIMIT_FOOD_STOCK );
  }

  /// <summary>
  /// Reuses the worker's plate or claims the first free one, and sets GO_COOKING with 5 turns. The
  /// call to CharaStateGoingCooking consumes the first turn in the same call.
  /// </summary>
  static void SetKitchenWork( Data.AreaData.eArea area_id, int chara_id ) {
    int kitchen_id = GetUseKitchenID( area_id, chara_id );
    if( kitchen_id == -1 ) {
      kitchen_id = GetFreeKitchenID( area_id );
    }
    instance.data.SetUseKitchen( (int)area_id, kitchen_id, chara_id );
    SetState( chara_id , eState.GO_COOKING );
    instance.data.ResetCharacterActionCount( chara_id, ACTION_GO_COOKING );
    CharaStateGoingCooking( area_id, chara_id );
  }

  /// <summary>
  /// Sets GO_FLYER with 10 turns and consumes the first turn immediately, in the same way as
  /// SetKitchenWork.
  /// </summary>
  static void SetFlyerWork( Data.AreaData.eArea area_id, int chara_id ) {
    SetState( chara_id , eState.GO_FLYER );
    instance.data.ResetCharacterActionCount( chara_id, ACTION_GO_FLYER );
    CharaStateGoingFlyer( area_id, chara_id );
  }

  /// <summary>
  /// 調理スタイル
  /// </summary>
  public static bool CharaStateCooking( Data.AreaData.eArea area_id, int chara_id ) {

    // Handles one cooking tick in priority order. A burnt crepe is thrown out. A complete one is
    // handed over, gifted or eaten. A baked one gets a topping. Drinks come next, then baking
    // without stock, then an empty plate. Each branch that acts returns true. False means no plate
    // or drink needed this worker.
    int plate_id = -1;
    int order_count = instance.data.store_data[(int)area_id].order_customer.Count;
    int order_crepe_count = CustomerManager.GetOrderCrepeCount( area_id );
    int worker_max = instance.data.store_data[(int)area_id].visit_parttimer.Count;

    // Every cooking tick costs hunger, even when nothing below acts.
    UpdataParameterWork( area_id, chara_id, instance.data.worker[chara_id].state );

    FieldCooking field = UI.GetField() as FieldCooking;

    // 焦げたクレープを捨てる
    if( CheckCrepeState( Data.StoreData.Crepe.eState.BURNT, area_id, chara_id, out plate_id ) ) {
      TrashCrepe( area_id, plate_id, chara_id );
      return true;
    }

    // 完成しているクレープを提供する
    if( CheckCrepeState( Data.StoreData.Crepe.eState.COMPLETE, area_id, chara_id, out plate_id ) ) {
      // クレープ調理中の最大値は顧客数により変動
      if( field != null && IsStayField(chara_id) ) {
        if( CustomerManager.GetOrderCrepeCount( area_id ) > 0 ) {
          field.TakeCompleteCrepe( chara_id, plate_id );
          return true;
        }

      } else {
        // order_count was read at the start of this tick. With no orders left, the worker either
        // eats the crepe (IsEatOK chance) or leaves the kitchen with the crepe left on the plate.
        if( order_count == 0 ) { //注文振り分け中に客がアイドル行動に入った場合はクレープをプレゼントではなく捨てるに変更
          if( IsEatOK( area_id, chara_id ) ) {
            EatCrepe( area_id, plate_id, chara_id );
          } else {
            SetState( chara_id, eState.NONE );
            RemoveKitchenParttimer( area_id, chara_id );
          }
        } else {
          GiftCrepe( area_id, plate_id, chara_id );
        }
        return true;
      }
    }

    // 焼いている間に最短距離の注文者を追加して表示
    if( CheckCrepeState( Data.StoreData.Crepe.eState.BAKED, area_id, chara_id, out plate_id ) ) {
      // A baked crepe gets a topping only while crepe orders exist. With no stock and no one
      // farming, a harvest-capable cook leaves to farm.
      if( CustomerManager.GetOrderCrepeCount(area_id) > 0 ) {
        if( CountFoodStock( area_id ) > 0 ) {
          SetTopping( area_id, chara_id, plate_id );
          return true;

        } else if( !IsFarmParttimer( area_id ) && IsSetWorking( chara_id, Data.CharacterData.eSkillType.HARVEST ) ) {
          SetGoingFarm( area_id, chara_id );
          RemoveKitchenParttimer( area_id, chara_id );
          return true;
        }
      }
    }
    // Drinks are checked before baking and empty plates, so a ready drink is served ahead of
    // starting a new crepe.
    if( CheckDrink(area_id, chara_id) ) {
      return true;
    }
    // 食材を焼いている
    if( CheckCrepeState( Data.StoreData.Crepe.eState.BAKING, area_id, chara_id, out plate_id ) ) {
      // 食材ストックがない場合...調理→収穫へ移動
      // 収穫に行っているものがいなければ
      if( CountFoodStock( area_id ) == 0 && !IsFarmParttimer( area_id ) && IsSetWorking( chara_id, Data.CharacterData.eSkillType.HARVEST ) ) {
        SetGoingFarm( area_id, chara_id );
        RemoveKitchenParttimer( area_id, chara_id );
        return true;
      }
    }
    // 食材を冷蔵庫から持ってくる
    if( CheckCrepeState( Data.StoreData.Crepe.eState.NONE, area_id, chara_id, out plate_id ) ) {
      // 注文が無くなれば
      if( order_count == 0 ) {
        SetState( chara_id, eState.NONE );
        RemoveKitchenParttimer( area_id, chara_id );

      // クレープが足りているなら...
      } else if( CompareOrderCrepe( area_id ) ) {
        // NONE用...だけど、まじめに収穫にいこう...
        // 食材が溜まってないので、食材を集めに行く
        if( CountFoodStock( area_id ) == 0 ) {
          if( !IsFarmParttimer( area_id ) && IsSetWorking( chara_id, Data.CharacterData.eSkillType.HARVEST ) ) {
            SetGoingFarm( area_id, chara_id );
            RemoveKitchenParttimer( area_id, chara_id );
          }
        // 顧客が減っていてキッチンにバイトが溜まっていれば置物になるので...
        } else if( CustomerManager.CountCustomer( area_id ) < LIMIT_WAIT_CUSTOMER && CountKitchenParttimer( area_id ) >= 2 ) {
          if( IsSetWorking( chara_id, Data.CharacterData.eSkillType.FLYERS ) || IsSetWorking( chara_id, Data.CharacterData.eSkillType.HARVEST ) ) {
            SetState( chara_id, eState.NONE );
            RemoveKitchenParttimer( area_id, chara_id );
          }
        }
      // 食材が注文量より多ければ
      } else if( CompareFoodStock( area_id ) ) {
        // CompareFoodStock is true when stock covers every waiting and ordering customer. The next
        // branch still bakes when any usable item exists.
        StartCooking( area_id, chara_id, plate_id );
      // 不足はしていても食材が一つでもあれば調理
      } else if( CountFoodStock( area_id ) > 0 ) {
        StartCooking( area_id, chara_id, plate_id );
      // 食材が足りなければ収穫に向かう
      } else if( IsSetWorking( chara_id, Data.CharacterData.eSkillType.HARVEST ) ) {
        SetGoingFarm( area_id, chara_id );
        RemoveKitchenParttimer( area_id, chara_id );
      } else {
        SetState( chara_id, eState.NONE );
        RemoveKitchenParttimer( area_id, chara_id );
      }
      return true;
    }

    return false;
  }

  /// <summary>
  /// Returns the first plate (0..2) in the given crepe state that is not being dragged. With the
  /// cooking field open, the field must also confirm that plate for this worker. plate_id is -1
  /// when nothing matches.
  /// </summary>
  public static bool CheckCrepeState( Data.StoreData.Crepe.eState crepe_state, Data.AreaData.eArea area_id, int worker_id, out int plate_id ) {
    for(int i=0; i<3; i++ ){
      if( instance.data.store_data[(int)area_id].plates[i].cook_crepe.state == crepe_state && !Crepe.IsProtectDragCrepe(i) ) {
        FieldCooking cook = UI.GetField() as FieldCooking;
        if( cook != null ) {
          if( cook.CrepeStateInField( crepe_state, worker_id, i ) ) {
            plate_id = i;
            return true;
          }
        } else {
          plate_id = i;
          return true;
        }
      }
    }
    plate_id = -1;
    return false;
  }

  /// <summary>
  /// Same scan as CheckCrepeState without the field confirmation. Returns -1 when nothing matches.
  /// </summary>
  public static int GetPlateId( Data.StoreData.Crepe.eState crepe_state, Data.AreaData.eArea area_id ) {
    for( int i=0; i<3; i++ ) {
      if( instance.data.store_data[(int)area_id].plates[i].cook_crepe.state == crepe_state && !Crepe.IsProtectDragCrepe(i) ) {
        return i;
      }
    }
    return -1;
  }

  // 焼き中ならtrue
  static bool IsBakingCrepe( Data.AreaData.eArea area_id ) {
    // True for any plate whose state value lies from BAKING through COMPLETE inclusive, skipping a
    // plate being dragged.
    for(int i=0; i<3; i++ ){
      Data.StoreData.Plate plate = instance.data.store_data[(int)area_id].plates[i];
      if( plate.cook_crepe.state >= Data.StoreData.Crepe.eState.BAKING && plate.cook_crepe.state <= Data.StoreData.Crepe.eState.COMPLETE && !Crepe.IsProtectDragCrepe(i) ) {
        return true;
      }
    }
    return false;
  }

  public static int GetDrinkIDFromState( Data.StoreData.Drink.eState drink_state, Data.AreaData.eArea area_id, int chara_id ) {
    int drink_id = -1;
    // The loop does not stop at a match, so the last matching slot wins. If both drinks are in the
    // state, 1 is returned.
    for( int i=0; i<2; i++ ) {
      if (instance.data.store_data [ (int)area_id ].drink[i].state == drink_state ) {
        drink_id = i;      
      }
    }
    return drink_id;
  }


  // ドリンク
  public static bool CheckDrink( Data.AreaData.eArea area_id, int chara_id ) {

    // ドリンクの注文がない
    if( !CustomerManager.IsOrderDrink(area_id) ) {
      // Nothing is done unless some customer has a drink order.
      return false;
    }

    FieldCooking field = UI.GetField() as FieldCooking;

    // For each of the two drink slots, a finished drink is given to a customer who likes that
    // type. An idle slot starts pouring when such a customer exists. In the cooking field, the
    // worker must be COOKING, and the drink must not be dragged or already being taken.
    for( int i = 0; i < 2; i++ ) {
      // ドリンク完成後
      if (instance.data.store_data [ (int)area_id ].drink[i].state == Data.StoreData.Drink.eState.COMPLETE ) {
        int customer_id = CustomerManager.GetDrinkLikeCustomerId( area_id, instance.data.store_data [ (int)area_id ].drink[i].type );
        if ( customer_id != -1 ) {
          // プレゼントモーション
          if( field != null && IsStayField( chara_id ) ) {
            if( instance.data.worker[chara_id].state == ParttimeManager.eState.COOKING && !Drink.IsProtectDragDrink(i) ) {
              field.GetCompleteDrink( chara_id, i );
              return true;
            }
          } else {
            GiftDrink( area_id, chara_id, customer_id, instance.data.store_data [ (int)area_id ].drink[i].type, i );
            return true;
          }
        }
      }

      // 提供客が現れる
      if (instance.data.store_data [ (int)area_id ].drink[i].state == Data.StoreData.Drink.eState.NONE) {
        int customer_id = CustomerManager.GetDrinkLikeCustomerId( area_id, instance.data.store_data [ (int)area_id ].drink[i].type );
        if (customer_id != -1) {
          if( field != null && IsStayField( chara_id ) ) {
            // コーヒーを取る
            if( !field.IsTakingDrink( instance.data.store_data [ (int)area_id ].drink[i].type ) && instance.data.worker[chara_id].state == ParttimeManager.eState.COOKING) {
              CreateDrink( area_id, chara_id, i );
              return true;
            }
          } else {
            CreateDrink( area_id, chara_id, i );
            return true;
          }
        }
      }      
    }
    return false;
  }

  /// <summary>
  /// Credits the price returned by FixDrinkConfirmCustomer through SetCrepeSales and saves. With
  /// the cooking field open, the worker only gets service speech and the drink is not reset here.
  /// Without it, DrinkManager.Clean resets the drink.
  /// </summary>
  public static void GiftDrink( Data.AreaData.eArea area_id, int worker_id, int customer_id, Data.DrinkType _drink, int drink_index ) {
    int money = 0;
    money = instance.cm.FixDrinkConfirmCustomer( area_id, _drink, customer_id );
    SetCrepeSales( area_id, customer_id, money );
    instance.data.Save();

    // 滞在モードなら
    FieldCooking field = UI.GetField() as FieldCooking;
    if ( field != null ) {
      Character w = field._getCharacter(Character.Type.Dog, worker_id);
      if( w != null ) { 
        w.SetCustomerServiceSpeech();
      }

    // 収穫アプリ使用時はここで完了
    } else {
      Data.StoreData.Drink drink = instance.data.store_data [ (int)area_id ].drink[drink_index];
      DrinkManager.Clean( drink );
    }
  }

  // ドリンクを注ぐ
  static void CreateDrink( Data.AreaData.eArea area_id, int chara_id, int drink_index ) {
    // Starts pouring the given slot through DrinkManager.Pouring. Readiness is later seen as
    // COMPLETE by CheckDrink.
    Data.StoreData.Drink drink = instance.data.store_data [ (int)area_id ].drink[drink_index];
    DrinkManager.Pouring( drink, 3 );
  }

  // クレープを焼くキッチンを見つける
  static int CountKitchenParttimer( Data.AreaData.eArea area_id ) {
    // Counts claimed plates, those with use_chara other than -1. The result is 0 to 3.
    int ret = 0;
    for( int i=0; i<3; i++ ) {
      if( instance.data.store_data[(int)area_id].plates[i].use_chara != -1 ) {
        ret++;
      }
    }
    return ret;
  }

  // 調理する注文済みクレープのカウント数に対し、食材センター管理の冷蔵庫から食材を取ってこれるアイテム数か
  static bool CompareFoodStock( Data.AreaData.eArea area_id ) {
    // True when usable stock is positive and at least the number of waiting plus ordering
    // customers. Example: stock 4 with 2 waiting and 1 ordering gives true. Stock 2 gives false.
    Data.StoreData store = instance.data.store_data[(int)area_id];
    // 注文カスタマー数
    int customer_count = store.wait_customer.Count + store.order_customer.Count;

    // 取得可能な食材を取っていない
    int food_stock_count = CountFoodStock( area_id );
    return ( food_stock_count > 0 && !(food_stock_count < customer_count) );
  }

  /// <summary>
  /// 調理中(ワゴンで受け取ってない)の注文済みクレープと完成クレープの数(完成にいったっきり時間がかかっている)
  /// </summary>
  static bool CompareOrderCrepe( Data.AreaData.eArea area_id ) {
    // True when crepes in progress (BAKING, BAKED or COMPLETE, not dragged) plus crepes held in
    // the cooking field cover every crepe order. Example: 3 orders, 2 plates busy and 1 held gives
    // 3 <= 3, which is true.
    Data.StoreData store = instance.data.store_data[(int)area_id];
    // 注文カスタマー数
    int count = CustomerManager.GetOrderCrepeCount( area_id );
    int order = 0;
    for( int i=0; i<3; i++ ) {
      if(  store.plates[i].cook_crepe.state == Data.StoreData.Crepe.eState.COMPLETE ||
           store.plates[i].cook_crepe.state == Data.StoreData.Crepe.eState.BAKED    ||
           store.plates[i].cook_crepe.state == Data.StoreData.Crepe.eState.BAKING    ) {
        if( !Crepe.IsProtectDragCrepe(i) ) {
          order++;
        }
      }
    }

    // 手掴みは調理場に無い。
    FieldCooking field = UI.GetField() as FieldCooking;
    if( field != null ) {
      int n = field.GetTakingCrepe();
      order += n;
    }

    return ( count <= order );
  }

  /// <summary>
  /// 冷蔵庫の注文済み食材数
  /// </summary>
  static int CountFoodStock( Data.AreaData.eArea area_id ) {
    // Sums every fridge slot's count, less one for each slot whose item is being dragged. Example:
    // counts 3, 0, 2 with slot 0 dragged gives 4.
    int ret = 0;

    // 現フルーツ
    for( int i=0; i<instance.data.store_data[(int)area_id].fridge.dishes.Count; i++ ) {
        ret += instance.data.store_data[(int)area_id].fridge.dishes[i].count;
        if( Food.IsProtectDragFood(i) ) {
          ret--;
        }
    }

    return ret;
  }

  /// <summary>
  /// 焼けているクレープを捨てる
  /// </summary>
  static void TrashCrepe( Data.AreaData.eArea area_id, int plate_id, int chara_id ) {
    // Inside the cooking field, the worker switches to TRASH and the field carries out the
    // disposal. Otherwise the plate is reset to NONE at once.
    FieldCooking cooking = UI.GetField() as FieldCooking;
    if( cooking != null && IsStayField( chara_id ) ) {
      instance.data.worker[chara_id].state = eState.TRASH;
      cooking.TrashCrepe( chara_id, plate_id );
    } else {
      instance.data.SetCrepeState( (int)area_id, plate_id, Data.StoreData.Crepe.eState.NONE );
    }
  }

  static void EatCrepe( Data.AreaData.eArea area_id, int plate_id, int chara_id ) {
    // The topping is read before the plate is cleared, so the eating animation shows what was on
    // the crepe.
    Data.eFoodType topping = instance.data.store_data[(int)area_id].plates[plate_id].cook_crepe.food_type;

    Character c = Manager.GetCharacter(Character.Type.Dog, chara_id);
    c.SetState( Character.State.CrepeEating );

    // 現在いるものを食べる
    if( Manager.IsCurrent( area_id, chara_id ) ) {
      c.SetEatingCrepe( topping );
      instance.data.SetCrepeState( (int)area_id, plate_id, Data.StoreData.Crepe.eState.NONE );
      instance.data.SetState( chara_id, eState.CREPE_EATING );
      RemoveKitchenParttimer( area_id, chara_id );
      c.EatCrepeWorker();

    // 滞在中のキャラなら滞在中の場所から食べに行く
    } else {
      FieldCooking cooking = UI.GetField() as FieldCooking;
      if( cooking != null && IsStayField( chara_id ) ) {
        instance.data.SetState( chara_id, eState.CREPE_EATING );
        RemoveKitchenParttimer( area_id, chara_id );
        cooking.MoveWorkerForCrepe( c, plate_id );
      }
    }
  }

  /// <summary>
  /// 客にクレープをプレゼント
  /// </summary>
  public static void GiftCrepe( Data.AreaData.eArea area_id, int plate_id, int chara_id, Data.eFoodType topping = Data.eFoodType.NONE ) {
    // 片付け処理で呼ばれたとき
    if( topping == Data.eFoodType.NONE ) {
      // A NONE topping argument means the topping is taken from the plate. Callers that have
      // already lifted the crepe pass the topping themselves.
      topping = instance.data.store_data[(int)area_id].plates[plate_id].cook_crepe.food_type;
    }

    int gift_money = 0, customer_id = -1;
    // Lets CustomerManager pick the customer (index -1). A price of -1 means nobody took the
    // crepe, and then the plate, coins and save are all left untouched.
    gift_money = instance.cm.FixCrepe( area_id, topping, out customer_id, -1 );
    if( gift_money != -1 ) {
      SetCrepeSales( area_id, customer_id, gift_money );
      instance.data.SetCrepeState( (int)area_id, plate_id, Data.StoreData.Crepe.eState.NONE );
      instance.data.SetCrepeTopping( (int)area_id, plate_id, Data.eFoodType.NONE );
      instance.data.Save();

      // 滞在モードなら
      Field field = UI.GetField();
      if ( field != null && (int)field.type == (int)Field.Type.Cooking ) {
        Character w = field._getCharacter(Character.Type.Dog, chara_id);
        if( w != null ) {
          w.SetCustomerServiceSpeech();
        }
      }
    }
  }

  /// <summary>
  /// The customer is already known, so the price is credited without a -1 check. Only the plate's
  /// topping is cleared here, not its crepe state.
  /// </summary>
  public static void GiftCrepeConfirmCustomer( Data.AreaData.eArea area_id, int plate_id, int worker_id, int customer_id, Data.eFoodType topping ) {
    int gift_money = 0;
    gift_money = instance.cm.FixCrepeConfirmCustomer( area_id, topping, customer_id );
    SetCrepeSales( area_id, customer_id, gift_money );

    instance.data.SetCrepeTopping( (int)area_id, plate_id, Data.eFoodType.NONE );
    instance.data.Save();

    // 滞在モードなら
    Field field = UI.GetField();
    if ( field != null && (int)field.type == (int)Field.Type.Cooking ) {
      Character w = field._getCharacter(Character.Type.Dog, worker_id);
      if( w != null ) {
        w.SetCustomerServiceSpeech();
      }
    }
  }

  /// <summary>
  /// A crepe served by the player. Coins are added directly for any area rather than through
  /// SetCrepeSales, so no stock_sales entry or coin effect is produced.
  /// </summary>
  public static void GiftCrepeMain( Data.AreaData.eArea area_id, int plate_id, int customer_index ) {
    Data.eFoodType topping = instance.data.store_data[(int)area_id].plates[plate_id].cook_crepe.food_type;

    int gift_money = 0, customer_id = -1;
    gift_money = instance.cm.FixCrepe( area_id, topping, out customer_id, customer_index );
    if( gift_money != -1 ) {
      instance.data.SetCoinCount( instance.data.coin + gift_money );
      SetTotalCoin( gift_money );

      instance.data.SetCrepeState( (int)area_id, plate_id, Data.StoreData.Crepe.eState.NONE );
      instance.data.SetCrepeTopping( (int)area_id, plate_id, Data.eFoodType.NONE );
      instance.data.Save();
    }
  }

  // ドリンクを客にプレゼント
  public static void GiftDrinkMain( Data.StoreData.Drink drink, int customer_id, int customer_pos ) {
    // customer_id first indexes the area's customer list to read the requested drink. FixDrink
    // then overwrites it through its out parameter. The drink slot is reset only when a price
    // other than -1 comes back.
    Data.DrinkType drinktype = instance.data.store_data [ (int)drink.area ].customers[ customer_id ].request_drink;
    int money = 0;
    money = instance.cm.FixDrink( drink.area, drinktype, out customer_id, customer_pos );
     if( money != -1 ) {
      instance.data.SetCoinCount( instance.data.coin + money );
      SetTotalCoin( money );

      instance.data.store_data [ (int)drink.area ].drink[drink.id].SetState( Data.StoreData.Drink.eState.NONE );
      instance.data.Save();

    }
  }

  /// <summary>
  /// 店売上
  /// </summary>
  static void SetCrepeSales( Data.AreaData.eArea area_id, int customer_id, int money ) {
    // Main-area sales outside a restart are paid at once and reset that area's stock_sales to 0.
    // Sales in other areas accumulate, for example 120 + 30 = 150, until GetStockSales pays them.
    if( area_id == instance.data.main_area && !Manager.IsRestart() ) {
      instance.data.SetCoinCount( instance.data.coin + money );
      SetTotalCoin( money );
      instance.data.SetStockSales( area_id, 0 );

      FieldCooking field = UI.GetField() as FieldCooking;
      if( field == null ) {
        // Outside the cooking field, a coin effect flies from the customer's on-screen position to
        // the UI coin counter. It is drawn at the Manager's last sorting order.
        Character c = instance.m._getCharacter( customer_id );
        Effect e = Effect.Coin( money, 1, instance.m.transform.InverseTransformPoint( c.transform.position ), UI.GetUICoin(), Color.white);
        e.SetLayer( LayerMask.NameToLayer( "Default" ) );
        e.SetOrderInLayer( instance.m.last_order_in_layer );
        e.AddFinishCallback(() => {
          UICoin.FinishedEffectCoin( money );
        });
      }
    } else {
      int sales = instance.data.store_data[ (int)area_id ].stock_sales;
      sales += money;
      instance.data.SetStockSales( area_id, sales );
    }
    instance.data.Save();
  }

  /// <summary>
  /// Pays an area's accumulated sales, clears them, saves and shows a payment notice. A total of
  /// zero or less does nothing.
  /// </summary>
  public static void GetStockSales( Data.AreaData.eArea area_id ) {
    int sales = instance.data.store_data[ (int)area_id ].stock_sales;
    if( sales > 0 ) {
      instance.data.SetCoinCount( instance.data.coin + sales );
      SetTotalCoin( sales );
      instance.data.SetStockSales( area_id, 0 );

      instance.data.Save();
      UI.SetPayment( area_id, sales );
    }
  }

  /// <summary>
  /// Every STOCK_TIME, each area except the main one is paid out. The main area is already paid per
  /// sale.
  /// </summary>
  void CheckStockSales() {
    for( int i=0; i<5; i++ ) {
      if( i != (int)data.main_area ) {
        GetStockSales( (Data.AreaData.eArea)i );
      }
    }
  }

  /// <summary>
  /// クレープのトッピングを決める
  /// </summary>
  static void SetTopping( Data.AreaData.eArea area_id, int chara_id, int plate_id ) {
    // Takes one item from the fridge as the topping and marks the baked crepe COMPLETE in the same
    // call.
    Data.eFoodType food_type = PickTopping( area_id, chara_id );
    instance.data.SetCrepeTopping( (int)area_id, plate_id, food_type );
    instance.data.SetCrepeState( (int)area_id, plate_id, Data.StoreData.Crepe.eState.COMPLETE );
  }

  /// <summary>
  /// Chooses and removes one fridge item. It first prefers a food some ordering customer wants that
  /// no complete crepe already covers, matching one for one. Failing that, it takes the food with
  /// the smallest positive stock. Example: orders [STRAWBERRY, STRAWBERRY, GRAPE] with one complete
  /// STRAWBERRY leave [STRAWBERRY, GRAPE]. It returns NONE if nothing is in stock.
  /// </summary>
  static Data.eFoodType PickTopping( Data.AreaData.eArea area_id, int chara_id ) {
    Data.eFoodType ret = Data.eFoodType.NONE;

    Data.StoreData store = instance.data.store_data[(int)area_id];

    //保留フルーツリスト作成
    int count = store.order_customer.Count;
    // One entry per fridge slot. The loops below assume exactly five slots.
    int[] stock_food = new int[5];
    List<Data.eFoodType> request_food = new List<Data.eFoodType>();

    //現在注文済みのフルーツリスト作成
    for( int i=0; i<count; i++ ) {
      int customer_order_no = store.order_customer[i];
      Data.eFoodType koko = CustomerManager.GetCustomer( area_id, customer_order_no ).request_food;
      request_food.Add( koko );
    }

    //焼いているフルーツリスト作成
    //プレート上クレープと、調理中クレープで完成しているもの
    List<Data.eFoodType> baking_food = new List<Data.eFoodType>( instance.CompleteCrepeList( area_id ) );

    //注文済みフルーツリストと、焼いているフルーツリストを比較

    //焼いているクレープリストと、注文済み
    //クレープリストを比較
    //焼いてるクレープと、注文がマッチするには
    //注文の方が１つ多いはず
    List<Data.eFoodType> unOrderFood = new List<Data.eFoodType>();

    //共通部分を削除
    for( int i=0; i<request_food.Count; i++ ) {
      // Each complete crepe cancels only one matching order, because Remove deletes a single
      // entry.
      if( baking_food.Contains( request_food[i] ) ) {
        baking_food.Remove( request_food[i] );
      } else {
        unOrderFood.Add( request_food[i] );
      }
    }

    // A dragged slot counts one fewer, so the item in the player's hand is not picked.
    for( int i=0; i<5; i++ ) {
      if( Food.IsProtectDragFood(i) ) {
        stock_food[i] = store.fridge.dishes[i].count - 1;
      } else {
        stock_food[i] = store.fridge.dishes[i].count;
      }
    }

    //注文分だけ探す
    for( int u=0; u<unOrderFood.Count; u++ ) {
      for( int i=0; i<5; i++ ) {
        if( store.fridge.dishes[i].type == unOrderFood[u] && stock_food[i] > 0 ) {
          // Removes one item from the slot. In the main area, Fridge.UpdateFlow also shows the
          // take.
          store.fridge.Del( area_id, i );
          if( area_id == instance.data.main_area ) {
            List<Data.eFoodType> foodtypes = new List<Data.eFoodType>();
            foodtypes.Add( unOrderFood[u] );
            List<int> emptys = new List<int>();
            emptys.Add( i );
            Fridge.UpdateFlow( chara_id, emptys, foodtypes );
          }
          return unOrderFood[u];
        }
      }
    }

    // Starting ceiling for the minimum search. Using >= keeps ties at the lowest value, and the
    // next loop picks the first slot holding that value.
    int max_stock_food = 9;

    //在庫が残っている食材の中で、最も少ない数を探す
    for( int i=0; i<5; i++) {
      if( stock_food[i] > 0 && max_stock_food >= stock_food[i] ) {
        max_stock_food = stock_food[i] ;
      }
    }
    //その数の食材を選ぶ
    for(int i=0; i<5; i++) {
      if( max_stock_food == stock_food[i] ) {
        ret = store.fridge.dishes[i].type;
        store.fridge.Del( area_id, i );
        if( area_id == instance.data.main_area ) {
          List<Data.eFoodType> foodtypes = new List<Data.eFoodType>();
          foodtypes.Add( ret );
          List<int> emptys = new List<int>();
          emptys.Add( i );
          Fridge.UpdateFlow( chara_id, emptys, foodtypes );
        }
        break;
      }
    }

    return ret;
  }

  /// <summary>
  /// 完成しているクレープのリスト作成
  /// </summary>
  List<Data.eFoodType> CompleteCrepeList( Data.AreaData.eArea area_id ) {
    // Collects the toppings of crepes already complete, both on plates and held by cooking-field
    // workers. PickTopping uses this list to avoid duplicating them.
    Data.StoreData store = instance.data.store_data[(int)area_id];
    // 焼いているフルーツリスト作成
    // プレート上クレープと、調理中クレープで完成しているもの
    List<Data.eFoodType> baking_food = new List<Data.eFoodType>();

    for( int i=0; i<3; i++ ) {
      if( store.plates[i].cook_crepe.state == Data.StoreData.Crepe.eState.COMPLETE ) {
        baking_food.Add( store.plates[i].cook_crepe.food_type );
      }
    }
    FieldCooking field = UI.GetField() as FieldCooking;
    if( field != null ) {
      for( int j=0; j<field.workers.Count; j++ ) {
        if( field.workers[j].crepe_food != Data.eFoodType.NONE ) {
          baking_food.Add( field.workers[j].crepe_food );
        }
      }
    }
    return baking_food;
  }

  /// <summary>
  /// 注文要らないクレープを、調理場を見て作っていないか確認
  /// </summary>
  static bool IsUnOrderTopping( Data.AreaData.eArea area_id, Data.eFoodType food ) {
    //トッピング済みプレートを見る
    for( int i=0; i<3; i++ ) {
      // False when any plate's topping is this food, or when the cooking field holds a crepe with
      // it. True when nothing in progress uses the food.
      Data.StoreData store = instance.data.store_data[(int)area_id];
      if( store.plates[i].cook_crepe.food_type == food ) {
        //必要
        return false;
      }
    }
    //ミニゲーム中
    FieldCooking field = UI.GetField() as FieldCooking;
    if( field != null && field.IsCrepeHolding( food ) ) {
      return false;
    }
    //不要
    return true;
  }

  /// <summary>
  /// クレープ焼き始める
  /// </summary>
  static void StartCooking( Data.AreaData.eArea area_id, int chara_id, int plate_id ) {
    // Starts baking for BAKING_TIME on the given plate. The baking is registered even when the
    // field is limiting monitoring, so it counts from now.
    Data.StoreData.Crepe crepe = instance.data.store_data[(int)area_id].plates[plate_id].cook_crepe;
    if ( plate_id != -1 ) {
      // 滞在モードによるmonitoringの制限をかけるので、初回登録は他キャラでも行う
      CrepeManager.Baking( crepe, BAKING_TIME );

    // 何らかの理由でキッチンが足りない場合はNONE状態にする
    } else {
      SetState( chara_id, eState.NONE );
      RemoveKitchenParttimer( area_id, chara_id );
    }
  }

  /// <summary>
  /// 空いているプレートのidを取ってくる
  /// </summary>
  static int GetEmptyPlate( Data.AreaData.eArea area_id ) {
    // Returns the first plate whose crepe state is NONE, or -1.
    for( int i=0; i<3; i++ ) {
      Data.StoreData store = instance.data.store_data[(int)area_id];
      if( store.plates[i].cook_crepe.state == Data.StoreData.Crepe.eState.NONE ) {
        return i;
      }
    }
    return -1;
  }

  /// <summary>
  /// True when any visitor is on its way to the kitchen, cooking, trashing, gifting or eating a
  /// crepe. Any of these counts as the kitchen being covered.
  /// </summary>
  static bool IsKitchenParttimer( Data.AreaData.eArea area_id ) {

    for( int i=0; i<instance.data.store_data[(int)area_id].visit_parttimer.Count; i++ ) {
      int worker_id = instance.data.store_data[(int)area_id].visit_parttimer[i];
      if( instance.worker[worker_id].state == eState.GO_COOKING ||
          instance.worker[worker_id].state == eState.COOKING    ||
          instance.worker[worker_id].state == eState.TRASH      ||
          instance.worker[worker_id].state == eState.GIFT_CREPE ||
          instance.worker[worker_id].state == eState.CREPE_EATING ) {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// True when any visitor is going to, doing or waiting at flyer work.
  /// </summary>
  static bool IsFlyerParttimer( Data.AreaData.eArea area_id ) {
    for( int i=0; i<instance.data.store_data[(int)area_id].visit_parttimer.Count; i++ ) {
      int worker_id = instance.data.store_data[(int)area_id].visit_parttimer[i];
      if( instance.worker[worker_id].state == eState.GO_FLYER ||
          instance.worker[worker_id].state == eState.FLYER    ||
          instance.worker[worker_id].state == eState.STAY_FLYER	) {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// A visitor counts as farming while in any harvest state or while carrying produce not yet
  /// delivered. This keeps others from being sent out meanwhile.
  /// </summary>
  static bool IsFarmParttimer( Data.AreaData.eArea area_id ) {
    for( int i=0; i<instance.data.store_data[(int)area_id].visit_parttimer.Count; i++ ) {
      int worker_id = instance.data.store_data[(int)area_id].visit_parttimer[i];
      if( Common.IsHarvest( instance.worker[worker_id].state ) ) {
        return true;
      } else if( IsFoodStockWorker( worker_id ) ) {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// True when any basket entry is not NONE.
  /// </summary>
  static bool IsFoodStockWorker( int chara_id ) {
    for( int j=0; j<instance.data.worker[chara_id].harvest.Count; j++ ) {
      if( instance.data.worker[chara_id].harvest[j] != Data.eFoodType.NONE ) {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Same test as IsFarmParttimer, but counts the matching visitors instead of stopping at the
  /// first.
  /// </summary>
  static int CountFarmParttimer( Data.AreaData.eArea area_id ) {
    int cnt = 0;
    for( int i=0; i<instance.data.store_data[(int)area_id].visit_parttimer.Count; i++ ) {
      int worker_id = instance.data.store_data[(int)area_id].visit_parttimer[i];
      if( Common.IsHarvest( instance.worker[worker_id].state ) ) {
        cnt++;
      } else if( IsFoodStockWorker( worker_id ) ) {
        cnt++;
      }
    }
    return cnt;
  }

  /// <summary>
  /// Turns INACTIVITY into NONE. Unless the worker is already in a state from SLEEPING through
  /// FILTHY, the first empty stat forces a need, checked in the order status[2], status[1],
  /// status[0]. Example: status [0, 0, 50] gives SLEEPY. Any change also releases the worker's
  /// plate.
  /// </summary>
  static void CheckParttimerParameter( Data.AreaData.eArea area_id, int chara_id ) {
    eState before = instance.worker[chara_id].state;
    eState state = before;

    if( state == eState.INACTIVITY ) {
      state = eState.NONE;
    }

    // ステータスが足りてるなら何もしない
    if( !CheckStatus( state ) ) {
      if( instance.worker[chara_id].status[2] == 0 ) {
        state = eState.FILTHY;
        instance.data.ResetCharacterActionCount( chara_id, ACTION_GO_SHOWER );
      } else if( instance.worker[chara_id].status[1] == 0 ) {
        state = eState.SLEEPY;
        instance.data.ResetCharacterActionCount( chara_id, ACTION_GO_BED );

      // 現状、食べ物はなくても自給自足できる様に調整
      } else if( instance.worker[chara_id].status[0] == 0 ) {
        state = eState.HUNGRY;
        instance.data.ResetCharacterActionCount( chara_id, ACTION_CATERING );
      }
    }

    // 眠気が来てたら行動変更している時は調理場から抜けさせる
    if( state != before ) {
      // Also fires for the INACTIVITY to NONE change, which releases any plate held.
      RemoveKitchenParttimer( area_id, chara_id );
    }

    SetState( chara_id, state );
  }

  // 眠い、満足、空腹
  static bool CheckStatus( eState chara_state ) {
    // Covers SLEEPING through FILTHY, including WAIT_CATERING, so a worker already tending a need
    // is not re-flagged.
    if( chara_state >= eState.SLEEPING && chara_state <= eState.FILTHY ) {
      return true;
    }
    return false;
  }

  // パートタイマー調理中
  static bool GetParttimerState( Data.AreaData.eArea area_id, int chara_id ) {
    // 何もしていない状態
    if( instance.worker[chara_id].state == eState.INACTIVITY ) {
      // Runs the handler for the current state and returns true when the state is one that keeps
      // the worker busy. NONE, WAIT_CATERING, GO_VILLA, VILLA, GIFT_CREPE and GIFT_DRINK return
      // false, so a forest worker gets new work.
      return true;

    // 寝ている
    } else if( instance.worker[chara_id].state == eState.SLEEPING ) {
      CharaStateSleeping( chara_id );
      return true;

    // 食べている
    } else if( instance.worker[chara_id].state == eState.EATING ) {
      CharaStateEating( chara_id );
      return true;

    // シャワーを浴びている
    } else if( instance.worker[chara_id].state == eState.SHOWER ) {
      CharaStateShower( chara_id );
      return true;

    // 眠い
    } else if( instance.worker[chara_id].state == eState.SLEEPY ) {
      CharaStateSleepy( chara_id );
      return true;

    // 腹が減った
    } else if( instance.worker[chara_id].state == eState.HUNGRY ) {
      CharaStateHungry( chara_id );
      return true;

    // 汚い
    } else if( instance.worker[chara_id].state == eState.FILTHY ) {
      CharaStateFilthy( chara_id );
      return true;

    // 料理中
    } else if( instance.worker[chara_id].state == eState.GO_COOKING ) {
      CharaStateGoingCooking( area_id, chara_id );
      return true;

    // 料理中
    } else if( instance.worker[chara_id].state == eState.COOKING ) {
      CharaStateCooking( area_id, chara_id );
      return true;

    // 各食材収穫へ向かっている
    } else if( instance.worker[chara_id].state >= eState.GO_FARM_STRAWBERRY && instance.worker[chara_id].state <= eState.GO_FARM_MUSHROOM ) {
      CharaStateGoingFarm( area_id, chara_id );
      return true;

    // 各食材を収穫している
    } else if( instance.worker[chara_id].state >= eState.FARM_STRAWBERRY && instance.worker[chara_id].state <= eState.FARM_MUSHROOM ) {
      CharaStateFarming( area_id, chara_id );
      return true;

    // チラシ配りへ向かっている
    } else if( instance.worker[chara_id].state == eState.GO_FLYER ) {
      CharaStateGoingFlyer( area_id, chara_id );
      return true;

    // チラシ配り
    } else if( instance.worker[chara_id].state == eState.FLYER ) {
      CharaStateFlyer( area_id, chara_id );
      return true;

    } else if( instance.worker[chara_id].state == eState.TRASH ) {
      CharaStateTrash( chara_id );
      return true;

    } else if( instance.worker[chara_id].state == eState.CREPE_EATING ) {
      // CREPE_EATING is claimed without a handler. Leaving that state happens elsewhere.
      return true;

    } else if( instance.worker[chara_id].state == eState.STAY_FLYER ) {
      CharaStateStayFlyer( area_id, chara_id );
      return true;

    } else if( instance.worker[chara_id].state >= eState.STAY_FARM_STRAWBERRY && instance.worker[chara_id].state <= eState.STAY_FARM_MUSHROOM ) {
      CharaStateStayHarvest( area_id, chara_id );
      return true;
    }
    return false;
  }

  /// <summary>
  /// Frees the worker's kitchen claim according to where the worker is. A dog on screen has its
  /// plate cleared and its purpose reset. A worker held in the cooking field is released by the
  /// field. With no cooking field open, the plate claims are cleared. The beater is released
  /// whenever a Character exists.
  /// </summary>
  public static void RemoveKitchenParttimer( Data.AreaData.eArea area_id, int chara_id ) {
    FieldCooking cook = UI.GetField() as FieldCooking;
    Character c = Manager.GetCharacter( Character.Type.Dog, chara_id );
    // ファーム滞在が終わったらパーティシャントを探して削除する
    if( Manager.IsCurrent( area_id, chara_id ) ) {
      for( int i=0; i<3; i++ ) {
        if( instance.data.store_data[(int)area_id].plates[i].use_chara == chara_id ) {
          instance.data.SetUseKitchen( (int)area_id, i, -1 );
        }
      }
      // Clearing the purpose makes SetParttimerBehavior pick a fresh route on the next tick.
      c.SetPurpose( Target.Purpose.None, Route.SpecificID.None, false );

    // ファームが置いてあり、教会へ直帰しているバイトは
    } else if( cook != null && IsStayField( chara_id ) ) {
      cook.RemoveKitchen( c );
    } else if( cook == null ) {
      // ちらしやさんで置物になっているのを外す
      for( int i=0; i<3; i++ ) {
        if( instance.data.store_data[(int)area_id].plates[i].use_chara == chara_id ) {
          instance.data.SetUseKitchen( (int)area_id, i, -1 );
        }
      }
    }

    // 調理器具を返す
    if( c != null ) {
      c.ReleaseItem( Item.Type.CookingBeater );
    }
  }

  // 寝ている
  static void CharaStateSleeping( int chara_id ) {
    // Each tick passes 20 to AddCharacterSleepiness. Once status[1] reaches 100 it is pinned at
    // 100 and the worker wakes to NONE.
    instance.data.AddCharacterSleepiness( chara_id, 20 );
    if( instance.worker[chara_id].status[1] >= 100 ) {
      instance.worker[chara_id].status[1] = 100;
      instance.data.AddCharacterSleepiness( chara_id, instance.worker[chara_id].status[1] );
      SetState( chara_id, eState.NONE );
    }
  }

  // 食べている
  static void CharaStateEating( int chara_id ) {
    // Same pattern as sleeping for hunger (status[0]). Once it reaches 100 the worker returns to
    // NONE.
    instance.data.AddCharacterHunger( chara_id, 20 );
    if( instance.worker[chara_id].status[0] >= 100 ) {
      instance.worker[chara_id].status[0] = 100;
      instance.data.AddCharacterHunger( chara_id, instance.worker[chara_id].status[0] );
      SetState( chara_id, eState.NONE );
    }
  }

  // シャワー
  static void CharaStateShower( int chara_id ) {
    // Same pattern for cleanliness (status[2]). Once it reaches 100 the shower ends.
    instance.data.AddCharacterCleanliness( chara_id, 20 );
    if( instance.worker[chara_id].status[2] >= 100 ) {
      instance.worker[chara_id].status[2] = 100;
      instance.data.AddCharacterCleanliness( chara_id, instance.worker[chara_id].status[2] );
      SetState( chara_id, eState.NONE );
    }
  }

  // 眠い
  static void CharaStateSleepy( int chara_id ) {
    // Counts down the ACTION_GO_BED turns. On reaching zero it switches to SLEEPING and applies
    // the first sleep tick in the same call.
    instance.data.DecreaseCharacterActionCount( chara_id );
    if( instance.worker[chara_id].turn_count <= 0 ) {
      SetState( chara_id, eState.SLEEPING );
      CharaStateSleeping( chara_id );
    }
  }

  // 腹が減った
  static void CharaStateHungry( int chara_id ) {
    // Counts down the ACTION_CATERING turns, then starts EATING and applies the first meal tick at
    // once.
    instance.data.DecreaseCharacterActionCount( chara_id );
    if( instance.worker[chara_id].turn_count <= 0 ) {
      SetState( chara_id, eState.EATING );
      CharaStateEating( chara_id );
    }
  }

  // 汚い
  static void CharaStateFilthy( int chara_id ) {
    // Counts down the ACTION_GO_SHOWER turns, then starts SHOWER and applies the first wash tick
    // at once.
    instance.data.DecreaseCharacterActionCount( chara_id );
    if( instance.worker[chara_id].turn_count <= 0 ) {
      SetState( chara_id, eState.SHOWER );
      CharaStateShower( chara_id );
    }
  }

  // ゴミ箱まで焦げたクレープ運搬中
  static void CharaStateTrash( int chara_id ) {
    // Only re-asserts TRASH. This tick never leaves the state.
    SetState( chara_id, eState.TRASH );
  }

  // 料理場へ行っている
  static void CharaStateGoingCooking( Data.AreaData.eArea area_id, int chara_id ) {
    // After the GO_COOKING turns run out, the worker becomes COOKING and CharaStateCooking handles
    // it from the next tick on.
    instance.data.DecreaseCharacterActionCount( chara_id );
    if( instance.worker[chara_id].turn_count <= 0 ) {
      SetState( chara_id, eState.COOKING );
    }
  }

  /// <summary>
  /// 使われてるキッチンのidを見つける
  /// </summary>
  public static int GetUseKitchenID( Data.AreaData.eArea area_id, int chara_id ) {
    // Returns the first plate claimed by this worker, or -1 when it holds none.
    Data.StoreData store = instance.data.store_data[(int)area_id];
    for( var i = 0; i < 3; i++) {
      if( store.plates[i].use_chara == chara_id ) {
        return i;
      };
    }
    return -1;
  }

  /// <summary>
  /// キッチンが使用中かどうか
  /// </summary>
  public static bool IsUsedKitchen( Data.AreaData.eArea area_id, int kitchen_id ) {
    // kitchen_id must be 0..2. A plate counts as used when use_chara is not -1.
    return instance.data.store_data[(int)area_id].plates[kitchen_id].use_chara != -1;
  }

  // 各食材収穫へ向かっている
  static void SetGoingFarm( Data.AreaData.eArea area_id, int chara_id ) {

    // Remembered so that a cook leaving the kitchen shows the empty-fridge balloon instead of the
    // going-out speech.
    eState current_state = instance.data.worker[chara_id].state;
    // FarmDecision returns NONE when CustomerManager reports no food to harvest, in which case the
    // worker simply goes idle.
    SetState( chara_id , FarmDecision( area_id ) );

    // 現在所属しているキャラならお散歩する
    if( Manager.IsCurrent( area_id, chara_id ) ) {
      // A dog counted in this area that has no Character is added to an open harvest field, routed
      // to the target for the new state.
      Character c = Manager.GetCharacter( Character.Type.Dog, chara_id );
      if( c == null ) {
        SetFarming( instance.data.worker[chara_id].state );
        FieldHarvest field = UI.GetField() as FieldHarvest;
        if( field != null ) {
          // 夜中収穫班がキッチン係より先にアイテムを除去するのでキャラはいる
          field._addCharacter( Character.Type.Dog, chara_id, changePurpose( area_id, instance.data.worker[chara_id].state, chara_id ) );
        }
      } else if( c.SetPurpose( changePurpose( area_id, instance.data.worker[chara_id].state, chara_id ), Route.SpecificID.None, false ) ) {// チラシ配りモードの受け皿.スルーパターンあり
        if( current_state == eState.COOKING ) {
          var balance = Common.FridgeBalloon.CreateEmpty( c.transform, new Vector2( 0.02f, 0.25f ) );
          balance.SetOrderInLayer( instance.m.last_order_in_layer + 1 );
        } else {
          c.SetGoOutSpeech();
        }
        // バスケットを持たせる
        c.AddItem( Item.Type.Basket );
      }
    } else if( IsStayField( chara_id ) == false ) {
      // アプリ起動したらActionState10@@初期化する収穫へ向かおう@@カウントは同じなので同値を入れる必要なしgo_farmだけど初回わからない
      instance.data.ResetCharacterActionCount( chara_id, ACTION_GO_FARM );
      // Off-screen workers start the 10-turn walk and spend the first turn now.
      CharaStateGoingFarm( area_id, chara_id );
    }
  }

  /// <summary>
  /// Maps the food CustomerManager asks to harvest to the matching GO_FARM_* state. Any other food
  /// gives NONE.
  /// </summary>
  static eState FarmDecision( Data.AreaData.eArea area_id ) {
    Data.eFoodType food_type = CustomerManager.GetHarvestFood( area_id );
    eState ret = eState.NONE;

    if( food_type == Data.eFoodType.STRAWBERRY ) {
      ret = eState.GO_FARM_STRAWBERRY;
    } else if( food_type == Data.eFoodType.BANANA ) {
      ret = eState.GO_FARM_BANANA;
    } else if( food_type == Data.eFoodType.GRAPE ) {
      ret = eState.GO_FARM_GRAPE;
    } else if( food_type == Data.eFoodType.FISH ) {
      ret = eState.GO_FARM_FISH;
    } else if( food_type == Data.eFoodType.MUSHROOM ) {
      ret = eState.GO_FARM_MUSHROOM;
    }
    return ret;
  }

  // どこかのキッチンでクレープを調理中
  public static int GetFreeKitchenID( Data.AreaData.eArea area_id ) {
    // うまくいかなった場合 -1が帰ってくる
    int ret = -1;
    // Returns the lowest plate with no user, or -1 when all three are claimed.
    for( int i=0; i<3; i++ ) {
      if( instance.data.store_data[(int)area_id].plates[i].use_chara == -1 ) {
        ret = i;
        break;
      }
    }

    return ret;
  }

  /// <summary>
  /// Plates 0, 1 and 2 map to Plate_1, Plate_2 and Plate_3. Anything else, including -1, gives
  /// None.
  /// </summary>
  public static Target.Purpose GetPurposeFromKitchenId(int kitchen_id) {
    Target.Purpose target_purpose = Target.Purpose.None;
    if (kitchen_id == 0) {
      target_purpose = Target.Purpose.Plate_1;
    } else if( kitchen_id == 1 ) {
      target_purpose = Target.Purpose.Plate_2;
    } else if( kitchen_id == 2 ) {
      target_purpose = Target.Purpose.Plate_3;
    }
    return target_purpose;
  }

  // 各食材収穫へ向かっている
  static void CharaStateGoingFarm( Data.AreaData.eArea area_id, int chara_id ) {
    // 現在収穫しているエリアならスルーする... 始点と終点が同じエリアの時、店側で始点は解釈する
    if( !Manager.IsCurrent( area_id, chara_id ) ) {
      // Only workers not shown in this area count down. On arrival GO_FARM_X becomes FARM_X with
      // ACTION_FARMING turns.
      instance.data.DecreaseCharacterActionCount( chara_id );
      if( instance.worker[chara_id].turn_count <= 0 ) {
        eState state = instance.worker[chara_id].state;
        instance.worker[chara_id].state = SetFarming( state );
        instance.data.ResetCharacterActionCount( chara_id, ACTION_FARMING );
        SetState( chara_id, instance.worker[chara_id].state );
      }
    }
  }

  /// <summary>
  /// Converts GO_FARM_X into FARM_X. Any other input gives NONE.
  /// </summary>
  static eState SetFarming( eState go_state ) {
    eState ret = eState.NONE;
    if( go_state == eState.GO_FARM_STRAWBERRY ) {
      ret = eState.FARM_STRAWBERRY;
    } else if( go_state == eState.GO_FARM_BANANA ) {
      ret = eState.FARM_BANANA;
    } else if( go_state == eState.GO_FARM_GRAPE ) {
      ret = eState.FARM_GRAPE;
    } else if( go_state == eState.GO_FARM_FISH ) {
      ret = eState.FARM_FISH;
    } else if( go_state == eState.GO_FARM_MUSHROOM ) {
      ret = eState.FARM_MUSHROOM;
    }
    return ret;
  }

  // 収穫している
  static void CharaStateFarming( Data.AreaData.eArea area_id, int chara_id ) {
    // Off-screen and not held by a field: each ACTION_FARMING countdown yields one item, and every
    // tick costs cleanliness.
    if( !Manager.IsCurrent( area_id, chara_id ) && !IsStayField(chara_id) ) {
      instance.data.DecreaseCharacterActionCount( chara_id );
      if( instance.worker[chara_id].turn_count <= 0 ) {
        // 食材取得
        GetHarvest( area_id, chara_id );
      }
      UpdataParameterWork( area_id, chara_id, instance.data.worker[chara_id].state );
    }
  }

  // 食材取得
  static void GetHarvest( Data.AreaData.eArea area_id, int chara_id ) {
    // Adds one item of the food matching the FARM state to the basket and refreshes its display.
    Data.eFoodType food_type = Common.StateToFoodType( instance.worker[chara_id].state );
    instance.data.AddBasket( chara_id, food_type );
    instance.ChangeBasket( chara_id );

    // 果物5つ以下だったら
    bool ret = CheckHarvestList( chara_id );
    // Under five items, the worker heads out again for whatever food is now needed. The state goes
    // back to GO_FARM_* with ACTION_FARMING turns. Example: 4 items plus this one makes 5, so the
    // basket is handled by MaxHarvest instead.
    if( ret == true ) {
      instance.data.ResetCharacterActionCount( chara_id, ACTION_FARMING );
      SetState( chara_id, FarmDecision( area_id ) );

      // フルーツの数の最大を５までの制御
    } else {
      MaxHarvest( area_id, chara_id );
    }
  }

  /// <summary>
  /// A harvest-only worker waits in a STAY state while every fridge slot holds at least 9.
  /// Otherwise, outside the main area, the basket goes into the fridge, and the worker returns to
  /// NONE.
  /// </summary>
  static void MaxHarvest( Data.AreaData.eArea area_id, int chara_id ) {
    // 片方の仕事
    if( IsOnlyHarvest( chara_id ) && !IsFridgeEmpty( area_id ) ) {
      SetStayHarvest( chara_id );
    } else {
      // エリア冷蔵庫へ
      if( area_id != instance.data.main_area ) {
        HarvestPassRefrigerator( area_id, chara_id );
      }
      SetState( chara_id, eState.NONE );
    }
  }

  /// <summary>
  /// Starts the STAY_HARVEST countdown. FARM_X becomes STAY_FARM_X, and a worker already staying
  /// keeps its state while only the countdown restarts.
  /// </summary>
  static void SetStayHarvest( int chara_id ) {
    instance.data.ResetCharacterActionCount( chara_id, STAY_HARVEST );

    // 5を選び、それに合ったステートへ変更
    if( !Common.IsStayHarvest( instance.data.worker[chara_id].state ) ) {
      eState state = GetStayHarvest( instance.worker[chara_id].state );
      SetState( chara_id, state );
    }
  }

  /// <summary>
  /// True while any of the five slots holds fewer than 9, meaning there is room for produce.
  /// </summary>
  static bool IsFridgeEmpty( Data.AreaData.eArea area ) {
    for( int i=0; i<5; i++ ) {
      if( instance.data.store_data[(int)area].fridge.dishes[i].count < 9 )
        return true;
    }
    return false;
  }

  // 食材を取得する（果物リスト???非NONEが0以上なら???）(return==true:取れたまだ取る)
  public static bool CheckHarvestList( int chara_id ) {
    // True while the basket holds fewer than 5 non-NONE items, meaning more can be picked.
    bool ret = true;

    int a = 0;
    for( int i=0; i<instance.worker[chara_id].harvest.Count; i++ ) {
      if( instance.worker[chara_id].harvest[i] != Data.eFoodType.NONE ) {
        a++;
      }
    }
    if( a >= 5 ) {
      ret = false;
    }

    return ret;
  }

  // ステートに合った収穫物を決定する
  static Data.eFoodType SetHarvestType( eState state ) {
    // Maps FARM_X to its food. Any other state gives NONE.
    if( state == eState.FARM_STRAWBERRY ) {
      return Data.eFoodType.STRAWBERRY;
    } else if( state == eState.FARM_BANANA ) {
      return Data.eFoodType.BANANA;
    } else if( state == eState.FARM_GRAPE ) {
      return Data.eFoodType.GRAPE;
    } else if( state == eState.FARM_FISH ) {
      return Data.eFoodType.FISH;
    } else if( state == eState.FARM_MUSHROOM ) {
      return Data.eFoodType.MUSHROOM;
    }
    return Data.eFoodType.NONE;
  }

  /// <summary>
  /// Maps FARM_X to STAY_FARM_X. Any other state, including GO_FARM_X, gives NONE.
  /// </summary>
  static eState GetStayHarvest( eState _state ) {
    eState ret = eState.NONE;
    if( _state == eState.FARM_STRAWBERRY ) {
      ret = eState.STAY_FARM_STRAWBERRY;
    } else if( _state == eState.FARM_BANANA ) {
      ret = eState.STAY_FARM_BANANA;
    } else if( _state == eState.FARM_GRAPE ) {
      ret = eState.STAY_FARM_GRAPE;
    } else if( _state == eState.FARM_FISH ) {
      ret = eState.STAY_FARM_FISH;
    } else if( _state == eState.FARM_MUSHROOM ) {
      ret = eState.STAY_FARM_MUSHROOM;
    }
    return ret;
  }

  // 食材を食材センター管理の冷蔵庫に送る
  public static void HarvestPassRefrigerator( Data.AreaData.eArea area_id, int chara_id ) {
    // Puts each basket item into a reserved fridge slot. Items whose reservation returns -1 are
    // not stored, and the basket is cleared anyway. Example: [STRAWBERRY, NONE, GRAPE] with no
    // slot for GRAPE stores only STRAWBERRY.
    List<int> empty_list = new List<int>();
    List<Data.eFoodType> food_type_list = new List<Data.eFoodType>();
    for( int i=0; i<instance.worker[chara_id].harvest.Count; i++ ) {
      Data.eFoodType food_type = instance.worker[chara_id].harvest[i];
      if( food_type == Data.eFoodType.NONE )
        continue;
      int reserved_empty = AddFridge( food_type, area_id, chara_id );
      if ( reserved_empty != -1 ) {
        // 現在進行形状態(冷蔵庫利用))
        empty_list.Add( reserved_empty );
        food_type_list.Add( food_type );
      }
    }
    // 実体が無い
    if( area_id == instance.data.main_area && food_type_list.Count > 0 ) {
      // In the main area, the fridge display is updated with only the items that were stored.
      Fridge.UpdateStock( chara_id, empty_list, food_type_list );
    }
    instance.data.ClearBasket( chara_id );
    instance.ChangeBasket( chara_id );
  }

  /// <summary>
  /// Rebuilds the basket view in the bottom window, when that window exists, for any worker except
  /// main_id.
  /// </summary>
  void ChangeBasket( int chara_id ) {
    UIBottomContents window = UI.GetUIBottomContents();
    if( window != null && chara_id != data.main_id ) {
      window.CreateWorkerBasket( chara_id );
    }
  }

  static int AddFridge( Data.eFoodType food_type, Data.AreaData.eArea area_id, int chara_id ) {
    Data.StoreData store = instance.data.store_data[(int)area_id];

    // Reserved returns a slot index or -1. The item is added only into a reserved slot.
    int reserved_empty = store.fridge.Reserved( food_type );

    if( reserved_empty != -1 ) {
      store.fridge.Add( area_id, food_type, reserved_empty );
    }
    return reserved_empty;
  }

  // 収穫している※一定ランクからは朝まで
  static void CharaStateStayHarvest( Data.AreaData.eArea area_id, int chara_id ) {
    // 現在収穫しているエリアならスルーする... 始点と終点が同じエリアの時、店側で始点は解釈する
    if( !Manager.IsCurrent( area_id, chara_id ) && !IsStayField(chara_id) ) {
      // After STAY_HARVEST ticks the fridge is checked again, either restarting the wait or
      // delivering the basket.
      instance.data.DecreaseCharacterActionCount( chara_id );

      // 収穫できてないのに、帰っちゃった
      if( instance.worker[chara_id].turn_count <= 0 ) {
        MaxHarvest( area_id, chara_id );
      }
    }
  }

  // チラシ配りに行っている
  static void CharaStateGoingFlyer( Data.AreaData.eArea area_id, int chara_id ) {
    // After the walking turns, the worker starts FLYER with a fresh ACTION_FLYER count.
    instance.data.DecreaseCharacterActionCount( chara_id );
    if( instance.worker[chara_id].turn_count <= 0 ) {
      instance.data.ResetCharacterActionCount( chara_id, ACTION_FLYER );
      SetState( chara_id, eState.FLYER );
    }
  }

  // チラシ配り中
  static void CharaStateFlyer( Data.AreaData.eArea area_id, int chara_id ) {
    // チラシ配りのフィールドに滞在している間は、そちらで処理する
    Field field = UI.GetField();
    // Skipped only while a Flyers field is open and the worker is not shown in the area. In that
    // case the field runs the work. Each flyer round adds a customer, and every tick costs
    // sleepiness.
    if( Manager.IsCurrent( area_id, chara_id ) || field == null || field.type != Field.Type.Flyers) {
      instance.data.DecreaseCharacterActionCount( chara_id );
      if( instance.worker[chara_id].turn_count <= 0 ) {
        CheckFlyer( area_id, chara_id );
      }
      UpdataParameterWork( area_id, chara_id, instance.data.worker[chara_id].state );
    }
  }

  static void CharaStateStayFlyer( Data.AreaData.eArea area_id, int chara_id ) {
    Field field = UI.GetField();
    // Same skip rule as FLYER. When the wait ends, the worker decides whether to resume flyers.
    if( Manager.IsCurrent( area_id, chara_id ) || field == null || field.type != Field.Type.Flyers) {
      instance.data.DecreaseCharacterActionCount( chara_id );
      if( instance.worker[chara_id].turn_count <= 0 ) {
        // ステートの編集
        SetNextFlyerAction( area_id, chara_id );
      }
    }
  }

  /// <summary>
  /// チラシ配っていて客を増やす
  /// </summary>
  public static void CheckFlyer( Data.AreaData.eArea area_id, int chara_id ) {
    // 客が溜まって行くのを防ぐため要領を超えたら客を増やさない
    if( CustomerManager.CountWaitCustomer( area_id ) < 20 ) {

      // 客を一人増やす
      int customer_id = CustomerManager.CreateCustomerId( area_id );
      // Fewer than 20 waiting customers means one new customer is created and added. The next
      // flyer action is chosen either way.
      CustomerManager.CreateCustomer( area_id, customer_id );
      instance.cm.AddCustomer( area_id, customer_id );
    }

    // チラシ配るのが終わったので次の行動
    SetNextFlyerAction( area_id, chara_id );
  }

  /// <summary>
  /// ステートの編集
  /// </summary>
  static void SetNextFlyerAction( Data.AreaData.eArea area_id, int chara_id ) {
    // 満杯ではない ※流れ
    if( IsContinuedFlyers( area_id, chara_id ) ) {
      // Keeps handing out flyers with a fresh ACTION_FLYER count. A flyer-only worker waits in
      // STAY_FLYER, and others go idle for reassignment.
      instance.data.SetState( chara_id, eState.FLYER );
      instance.data.ResetCharacterActionCount( chara_id, ACTION_FLYER );

    // 満杯は置物状態
    } else {
      if( IsOnlyFlyers( chara_id ) ) {
        SetStayFlyers( chara_id );
      // 作業変更
      } else {
        instance.data.SetState( chara_id, eState.NONE );
      }
    }
  }

  /// <summary>
  /// Writes through data.SetState, so unlike the static SetState it does not filter main_id.
  /// </summary>
  static void SetStayFlyers( int chara_id ) {
    instance.data.SetState( chara_id , eState.STAY_FLYER );
    instance.data.ResetCharacterActionCount( chara_id, STAY_FLYER );
  }

  // やった仕事で更新値を増減（色々引数変更の影響を受けて、デフォルト引数はエラー
  public static void UpdataParameterWork( Data.AreaData.eArea area_id, int chara_id, eState state ) {
    // Cost per work tick. Cooking takes hunger: -1 when exactly 3 visitors, else -2 in the main
    // area, -4 elsewhere. Flyers take sleepiness: -2 main, -4 elsewhere. Farming takes
    // cleanliness: -4 main, -2 elsewhere.
    if( state == eState.COOKING ) {
      int v = 0;
      if ( instance.data.store_data[(int)area_id].visit_parttimer.Count == 3 ) {
        v = -1;
      } else {
        v = -2;
      }
      instance.data.AddCharacterHunger( chara_id, area_id == instance.data.main_area ? v : -4 );
    } else if( state == eState.FLYER ) {
      instance.data.AddCharacterSleepiness( chara_id, area_id == instance.data.main_area ? -2 : -4 );

    // 収穫班
    } else if (state >= eState.FARM_STRAWBERRY && state <= eState.FARM_MUSHROOM ) {
      instance.data.AddCharacterCleanliness( chara_id, area_id == instance.data.main_area ? -4 : -2 );
    }
  }

  /// <summary>
  /// Each villa tick passes 20 to AddCharacterMotivation. Once motivation reaches 100 it is pinned
  /// at 100.
  /// </summary>
  public static void UpdataParameterVilla( int chara_id ) {
    instance.data.AddCharacterMotivation( chara_id, 20 );
    if ( instance.worker[chara_id].motivation >= 100 ) {
      instance.worker[chara_id].motivation = 100;
      instance.data.AddCharacterMotivation( chara_id, instance.worker[chara_id].motivation );
    }
  }

  // ポジション取り扱い注意
  public static void SetState( int chara_id, eState state ) {
    // 店滞在中のキャラ中心に考える場合、100レベルでは表示されないことがあるので除去
    if( chara_id != instance.data.main_id ) {
      // Writes for main_id are dropped, so the player's own dog never picks up a worker state
      // through this path.
      instance.data.SetState( chara_id, state );
    }
  }

  // enumの型を変更_冗長な処理は省きたいが、プレイヤーが操作しなくなる状態の隔離や
  // character、targetの型構造があまりよく理解してないので、implicit (round()) だ。
  // 操作していないとは店にいること。状態に合わせて移動先を変更する
  public static Target.Purpose changePurpose( Data.AreaData.eArea area_id, eState state, int chara_id ) {
    // どこでも
    if( (int)state == 0 && instance.data.worker[chara_id].place == Data.ePlace.FOREST_AREA ) {
      // NONE maps to the wagon only for FOREST_AREA workers. For others it falls through to None.
      return Target.Purpose.Wagon;

    // チラシ配りへ向かっている
    } else if (state == eState.GO_FLYER || state == eState.FLYER) {
      return Target.Purpose.Flyers;

    // シャワ室
    } else if( state == eState.SHOWER || state == eState.FILTHY ) {
      return Target.Purpose.Shower;

    // 腹が減った
    } else if( state == eState.HUNGRY ) {
      return Target.Purpose.Wagon;

    // 客がいないとわかったら... ケータリング中
    } else if( state == eState.WAIT_CATERING && !Manager.IsCurrent( area_id, chara_id ) ) {
      // Mapping WAIT_CATERING off screen also changes the state to EATING as a side effect.
      SetState( chara_id, eState.EATING );
      return Target.Purpose.Lunch;

    // 食事
    } else if( state == eState.EATING ) {
      return Target.Purpose.Lunch;

    // 寝室
    } else if( state == eState.SLEEPING || state == eState.SLEEPY ) {
      return Target.Purpose.Sleep;

    // 苺園
    } else if( state == eState.GO_FARM_STRAWBERRY || state == eState.FARM_STRAWBERRY || state == eState.STAY_FARM_STRAWBERRY ) {
      return Target.Purpose.HarvestStrawberry;

    // バナナ園
    } else if( state == eState.GO_FARM_BANANA || state == eState.FARM_BANANA || state == eState.STAY_FARM_BANANA ) {
      return Target.Purpose.HarvestBanana;

    // ぶどう園
    } else if( state == eState.GO_FARM_GRAPE || state == eState.FARM_GRAPE || state == eState.STAY_FARM_GRAPE ) {
      return Target.Purpose.HarvestGrape;

    // 魚園
    } else if( state == eState.GO_FARM_FISH || state == eState.FARM_FISH || state == eState.STAY_FARM_FISH ) {
      return Target.Purpose.HarvestFish;

    // マシュルーム園
    } else if( state == eState.GO_FARM_MUSHROOM || state == eState.FARM_MUSHROOM || state == eState.STAY_FARM_MUSHROOM ) {
      return Target.Purpose.HarvestMushroom;

    // 料理場へ向かっている
    } else if( state == eState.GO_COOKING ) {
      // Cooking states route to the plate the worker holds. They give None when it holds no plate.
      return GetPurposePlateFromWorkerID( area_id, chara_id );

    // 料理中
    } else if( state == eState.COOKING ) {
      return GetPurposePlateFromWorkerID( area_id, chara_id );

    // ゴミ箱まで焦げたクレープ運搬中
    } else if( state == eState.TRASH ) {
      return Target.Purpose.Trash;

    } else if( state == eState.GO_VILLA ) {
      return Target.Purpose.Villa;

    // クレープ食べてる゙だけなのでlunchへ
    } else if( state == eState.CREPE_EATING ) {
      return Target.Purpose.Lunch;
    }
    return Target.Purpose.None;
  }

  /// <summary>
  /// Combines GetUseKitchenID and GetPurposeFromKitchenId. The result is None when the worker holds
  /// no plate.
  /// </summary>
  public static Target.Purpose GetPurposePlateFromWorkerID(Data.AreaData.eArea area_id, int chara_id) {
    int kitchen_id = GetUseKitchenID( area_id, chara_id );
    return GetPurposeFromKitchenId( kitchen_id );
  }

  /// <summary>
  /// バイトの所属エリアを返す、見つからなければNONEを返す
  /// </summary>
  public static Data.AreaData.eArea GetWorkerArea( int chara_id ) {
    // Returns the first area (0..4) whose visit list contains the worker, or NONE.
    for( int i=0; i<5; i++ ) {
      for( int j=0; j<instance.data.store_data[i].visit_parttimer.Count; j++ ) {
        int worker_id = instance.data.store_data[i].visit_parttimer[j];
        if( worker_id == chara_id ) {
          return (Data.AreaData.eArea)i;
        }
      }
    }
    return Data.AreaData.eArea.NONE;
  }

  // 空でないならfalse
  public static bool IsWorkeStatusEmpty( int worker_id ) {
    // True when motivation or any of the three status values is exactly zero.
    Data.Worker worker = instance.data.worker[worker_id];
    if( worker.motivation == 0 || worker.status[0] == 0 || worker.status[1] == 0 || worker.status[2] == 0 ) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Releases the plate, sets NONE directly on the record (main_id included) and immediately
  /// re-routes the Character if one is found.
  /// </summary>
  public static void EndWork( Data.AreaData.eArea area, int worker_id ) {
    RemoveKitchenParttimer( area, worker_id );
    instance.data.SetState( worker_id, eState.NONE );
    Character c = null;
    if( UI.IsOpenJobsField() ){
      c = instance.m._getCharacter( Character.Type.Dog, worker_id );
    } else {
      c = Manager.GetCharacter( Character.Type.Dog, worker_id );
    }
    if( c != null ) {
      instance.SetParttimerPurpose( area, c );
    }
  }

  /// <summary>
  /// 顧客の予約
  /// </summary>
  public static int ReservedCustomer( Data.AreaData.eArea area_id, int worker_id ) {
    // 客を一人増やす
    if( CustomerManager.CountWaitCustomer( area_id ) < 20 ) {
        // Under 20 waiting customers, reserves a new customer id and returns it. Otherwise it
        // returns -1 and reserves nothing.
        int customer_id = CustomerManager.CreateCustomerId( area_id );
        instance.cm.ReservedCustomer( area_id, customer_id );
        return customer_id;
    }
    return -1;
  }

  // 次のチラシ配りがあるか
  public static bool IsContinuedFlyers( Data.AreaData.eArea area_id, int chara_id ) {
    // 一定以上ならしない
    if( CustomerManager.CountWaitCustomer( area_id ) >= 20 ) {
      // At 20 or more waiting customers flyers stop, even for flyer-only workers.
      return false;
    }

    // チラシ専の場合はそのまま返す
    if( IsOnlyFlyers( chara_id ) ) {
      return true;
    }

    // 注文客がいる & 調理を行う人がいない & 収穫も行っていない & フリー状態でもない
    if( CustomerManager.CountOrderCustomer( area_id ) > 0 && !IsKitchenParttimer( area_id ) && !IsFarmParttimer( area_id ) && !IsVisitFreeWorker( area_id ) ) {
      // A worker with other skills stops handing out flyers when orders exist but nobody is
      // cooking, farming or idle in the forest.
      return false;
    }
    return true;
  }

  /// <summary>
  /// True when any visitor is in NONE while placed in FOREST_AREA. The loop keeps scanning after a
  /// match, but the result is the same.
  /// </summary>
  public static bool IsVisitFreeWorker( Data.AreaData.eArea area_id ) {
    bool a = false;
    for( int j=0, n = instance.data.store_data[(int)area_id].visit_parttimer.Count; j < n; j++ ) {
      int worker_id = instance.data.store_data[(int)area_id].visit_parttimer[j];
      if( instance.worker[worker_id].state == eState.NONE && instance.worker[worker_id].place == Data.ePlace.FOREST_AREA ) {
        a = true;
      }
    }
    return a;
  }

  /// <summary>
  /// Skips the walking stage and sets FARM_X directly. If no food is needed, the state becomes NONE
  /// and a forest worker is routed to the wagon.
  /// </summary>
  public static Target.Purpose GetNextFarmPurpose( Data.AreaData.eArea area_id, int chara_id ) {
    eState state = FarmDecision( area_id );
    eState farming_state = SetFarming( state );
    instance.data.SetState( chara_id, farming_state );
    return changePurpose( area_id, farming_state, chara_id );
  }

  // 一時停止時間から、焼き時間を更新する...
  public void ResumeNotify( int pause_time ) {
    // Passes the pause length to CrepeManager so baking timers take the paused time into account.
    CrepeManager.UpdataBakingTime( pause_time );
  }

  // 金額を誰が、手に入れたのか
  static void SetTotalCoin( int coin ) {
    // Adds to the lifetime total, saves, then checks earnings missions at 100, 300 and 1000000. It
    // stops at the first SetMissionAchieved call that returns true, so a later threshold is
    // checked again on the next sale.
    instance.data.SetTotalCoin( coin );
    instance.data.Save();
    if( instance.data.total_coin >= 100 ) {
      if( Tutorial.SetMissionAchieved( Data.MissionData.CategoryType.Earnings, 0 ) ) {
        return;
      }
    }
    if( instance.data.total_coin >= 300 ) {
      if( Tutorial.SetMissionAchieved( Data.MissionData.CategoryType.Earnings, 1 ) ) {
        return;
      }
    }
    if( instance.data.total_coin >= 1000000 ) {
      if( Tutorial.SetMissionAchieved( Data.MissionData.CategoryType.Earnings, 2 ) ) {
        return;
      }
    }
  }

  // plateとstandのuse＿charaが現実と乖離しているのを直す暫定処理
  public static void ComparisonVisitAndKitchen() {
    // For every area and plate, a claim held by a worker missing from that area's visit list is
    // cleared to -1.
    for( int i=0; i<5; i++ ) {
      for( int j=0; j<3; j++ ) {
        // 一人の設定がなし以外ならば、現在いる人物と比較する
        if( instance.data.store_data[i].plates[j].use_chara != -1 ) {
          int kitchen_using_id = instance.data.store_data[i].plates[j].use_chara;
          // バイトリストにいないのにキッチンに居たら削除する。
          if( !instance.data.store_data[i].visit_parttimer.Contains( kitchen_using_id ) ) {
            instance.data.SetUseKitchen( i, j, -1 );
          }
        }
      }
    }
  }

  /// <summary>
  /// バイト人数
  /// </summary>
  public static int GetWorkerCount() {
    // Sums visit-list lengths over all five areas. A worker listed in two areas counts twice.
    int ret = 0;
    for( int i=0; i<5; i++ ) {
      ret += instance.data.store_data[i].visit_parttimer.Count;
    }
    return ret;
  }

  /// <summary>
  /// 名前付きバイト人数
  /// </summary>
  public static int GetAllWorkerCount() {
    // Counts workers with level above zero, excluding main_id.
    int ret = 0;
    for( int i=0; i<instance.data.worker.Count; i++ ) {
      if( instance.data.worker[i].level > 0 && i != instance.data.main_id ) {
        ret++;
      }
    }
    return ret;
  }

  /// <summary>
  /// 途中の抜け出し、どこかのエリアに食べに行ける。
  /// </summary>
  public static bool IsEatOK( Data.AreaData.eArea area, int dog_id ) {
    // Always false for area NONE. Otherwise it succeeds when the roll equals 7, with odds set by
    // EatRandomMax for the worker's level.
    if( area != Data.AreaData.eArea.NONE ) {
      return UnityEngine.Random.Range( 1, EatRandomMax[instance.data.worker[dog_id].level - 1] ) == 7;
    }
    return false;
  }

  /// <summary>
  /// Sets a need state for the first empty stat in the order hunger, cleanliness, sleepiness, and
  /// returns true. This order differs from CheckParttimerParameter, which checks cleanliness first.
  /// Values at or below zero count as empty.
  /// </summary>
  public static bool IsStatusEmpty( int chara_id ) {
    Data.Worker worker = instance.data.worker[chara_id];
    if( worker.status[0] <= 0 ) {
      instance.data.SetState( chara_id, ParttimeManager.eState.HUNGRY );
      return true;
    }
    if( worker.status[2] <= 0 ) {
      instance.data.SetState( chara_id, ParttimeManager.eState.FILTHY );
      return true;
    }
    if( worker.status[1] <= 0 ) {
      instance.data.SetState( chara_id, ParttimeManager.eState.SLEEPY );
      return true;
    }
    return false;
  }

  /// <summary>
  /// Latte, Grape and Vanilla use drink slot 0, and every other type uses slot 1.
  /// </summary>
  public static int GetDrinkIdFromType( Data.DrinkType drink_type ) {
    if( drink_type == Data.DrinkType.Latte || drink_type == Data.DrinkType.Grape || drink_type == Data.DrinkType.Vanilla ) {
      return 0;
    } else {
      return 1;
    }
  }
}
