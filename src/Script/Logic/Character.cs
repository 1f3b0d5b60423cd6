/*
 * Runs one on-screen character, a dog or a customer, as a per-frame state machine. Update calls
 * DoBehavior, which runs the handler for the current State and then the shared upkeep for status
 * icons, feel position, safe position, the present timer and wagon lighting. A Target.Purpose
 * becomes a route through SetPurpose and _setPurpose and is walked as waypoints in Move. On
 * arrival, NextBehavior looks up PurposeToUnit to fire the purpose's event and to pick the next
 * state, pose and stay time. Shared state sits in Data and in static managers such as
 * ParttimeManager, CustomerManager and Services. Order matters: furniture spots and nodes are
 * released before a new purpose starts, and SetGraphics must follow every pose, facing, item or
 * clothes change.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class Character : Entity {

	/// <summary>
	/// Per-type maximum counts, exposed as public constants for other classes.
	/// </summary>
	public const int DOG_MAX		= 13;
	public const int RABBIT_MAX		= 3;
	public const int PIG_MAX		= 3;
	public const int FROG_MAX		= 3;
	public const int SHEEP_MAX		= 3;
	public const int COW_MAX		= 3;
	public const int GIRAFFE_MAX	= 3;
	public const int MANNEQUIN_MAX	= 2;
	public const int CAT_MAX		= 1;

	/// <summary>
	/// Shared timing constants for eating, sleeping, catering and crepe waiting, available to other
	/// classes.
	/// </summary>
	public const int EATING_TIME	= 20;
	public const int SLEEPING_TIME	= 20;
	public const int CATERING_TIME  = 3;
	public const int CREPE_WAIT_TIME = 20;
	/// <summary>
	/// Shared game data, taken from the manager in Init unless sampling. It holds worker status,
	/// customer records and mission progress that many handlers here read and write.
	/// </summary>
	protected Data data;
	/// <summary>
	/// This character's worker record, cached as data.worker[id] in Init. OnLunch, OnCooking,
	/// CheckStatusMax and several events read or write through it, so it must refer to the same
	/// entry as data.worker[id].
	/// </summary>
	private Data.Worker worker;

	/// <summary>
	/// Character species. The numeric values index EnabeldTongue, so a member added before Max
	/// needs a matching entry there.
	/// </summary>
	public enum Type {
		None	= -1, Dog = 0, Rabbit, Pig, Frog, Mannequin, Cat, Sheep, Cow, Giraffe, Max
	}

	/// <summary>
	/// Behaviour state that DoBehavior dispatches on every frame. None also means disabled (see
	/// IsEnabled and SetEnabled), and Carry blocks purpose changes and collision reactions.
	/// </summary>
	public enum State {
		None = -1,
		Stay = 0,	// stationary
		Move,		// moving
		Catering,	// wait catering
		Lunch,		// crepe eating
		Sleep,		// sleeping on the bed
		Carry,
		CateringArrive,
		Shower,
		Cooking,
		CrepeBuy,
		DeliveryArrive,
		CrepeEating,
		Max
	}

	public Type type		= Type.None;	// the type of character
	public State state		= State.None;	// the state of character to make it move
	/// <summary>
	/// Indexes data.worker and the sprite lookups. Comparing it with data.main_id singles out the
	/// main dog throughout the class.
	/// </summary>
	public int id			= -1;			// the ID to make the type necessary for character up to be.
	/// <summary>
	/// Stays -1 for non-customers. ChkStatus applies status items only while it is -1, and the
	/// customer events use it to key CustomerManager and Data records.
	/// </summary>
	public int customer_id	= -1;
	/// <summary>
	/// Current body pose. SetPose swaps clothes when entering or leaving Sleep_1, so change it only
	/// through SetPose.
	/// </summary>
	public CharacterParts.Pose pose = CharacterParts.Pose.None;
	/// <summary>
	/// Current purpose, destination and waypoint list, consumed by OnMove.
	/// </summary>
	public Target target	= new Target();
	/// <summary>
	/// One-shot sidestep point set by a character collision during Move. OnMove handles it before
	/// the normal route.
	/// </summary>
	public Avoid avoid		= new Avoid();

	/// <summary>
	/// One slot per CharacterParts.Parts value, indexed by the enum. SetParts binds the body
	/// sprites and AddClothes binds the clothes slots.
	/// </summary>
	protected List<CharacterParts>	parts				= new List<CharacterParts>();
	private ParttimeManager pm;
	private CustomerManager cm;
	/// <summary>
	/// For each body part, extra sort objects (head clothes or clothes-specific pieces) to be
	/// layered right after that part. SetSpecificClothesOrder rebuilds it on every SetGraphics, and
	/// SetOrderInLayer consumes it.
	/// </summary>
	private List<SortObject>[]  variable_order = new List<SortObject>[(int)CharacterParts.Parts.Max];
	/// <summary>
	/// Held items, at most one per Item.Type, because AddItem returns an item already held.
	/// </summary>
	public  List<Item>					items			= new List<Item>();

	/// <summary>
	/// Id groups for regular and special part-timers. The special ids are the same ones that
	/// ignore_tongue_dog lists.
	/// </summary>
	public static int[]	ParttimerIdList			= new int[]{ 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
	public static int[]	SpecialParttimerIdList	= new int[]{ 10, 11, 12 };

	/// <summary>
	/// Pose used by SetWaitPose when a furniture event cannot end yet. NextBehavior sets it from
	/// the purpose table.
	/// </summary>
	public CharacterParts.Pose wait_pose;

	/// <summary>
	/// Starting sorting order last passed to SetOrderInLayer; SetOrder reuses it.
	/// </summary>
	[HideInInspector] public int base_order_in_layer;
	/// <summary>
	/// Sprite frame passed to SetSprite by SetGraphics. At frame 0, head parts are also refreshed.
	/// </summary>
	private int frame	= 0;
	/// <summary>
	/// Row of CharacterParts.OrderSet that SetOrderInLayer uses to pick the sequence in which parts
	/// are drawn.
	/// </summary>
	private int order	= 0;
	/// <summary>
	/// Route element currently being walked toward (node, relay or gateway). OnMove switches on its
	/// type on arrival.
	/// </summary>
	public Route route;
	/// <summary>
	/// Last gateway passed through. OnMove uses it to avoid crossing the same door twice, and
	/// SearchNearGateway uses it as a fallback exit.
	/// </summary>
	public RouteGateway gateway;
	/// <summary>
	/// Node the character occupies after arriving. ReleaseNode frees it before any new purpose
	/// starts.
	/// </summary>
	public RouteNode node;
	/// <summary>
	/// While this is set, purpose changes and furniture collisions are refused unless the character
	/// stands in its safety territory.
	/// </summary>
	Furniture.Spot furniture_spot;			// a spot furniture that is currently using
	/// <summary>
	/// Last position known to be inside a valid territory and clear of furniture. ReleaseFurniture
	/// moves the character here when it leaves a spot.
	/// </summary>
	public Vector2 safety_pos		= Vector2.zero;
	[HideInInspector] public Animation anim;
	[HideInInspector] public Transform contents;
	/// <summary>
	/// Timer pair read by IsTimePassed. A negative expire_time disables the timer, so the current
	/// state never times out.
	/// </summary>
	private float elapsed_time	= 0.0f;
	private float expire_time	= 0.0f;
	/// <summary>
	/// WaitTrigger sets it on catering or delivery arrival and Fire clears it. The arrive handlers
	/// start the return trip once it is false.
	/// </summary>
	private bool trigger;
	[HideInInspector] public SpriteRenderer	shadow;
	/// <summary>
	/// Territory that goes with safety_pos. A furniture event may end only while the current
	/// territory equals it.
	/// </summary>
	private Territory safety_territory;
	public	SoundUnit			sound;
	/// <summary>
	/// Remembers what a customer was served and which order came last. OnCrepeEating swaps the held
	/// crepe or drink halfway through based on these.
	/// </summary>
	[HideInInspector] public Data.eFoodType eating_crepe = Data.eFoodType.NONE;
	[HideInInspector] public Data.DrinkType drinking = Data.DrinkType.None;
	[HideInInspector] public CustomerManager.eOrder last_order = CustomerManager.eOrder.NONE;

	[HideInInspector] public TouchEvent touch;
	/// <summary>
	/// Optional callbacks registered by other components. They run for the Chase purpose (prepare
	/// and event) and at the end of every carry drag.
	/// </summary>
	[HideInInspector] public UnityEngine.Events.UnityAction event_chase;
	[HideInInspector] public UnityEngine.Events.UnityAction prepare_chase;
	[HideInInspector] public UnityEngine.Events.UnityAction carry_end;
	/// <summary>
	/// Mood icon above the character, at most one at a time. It is replaced through RemoveFeel and
	/// SetFeel.
	/// </summary>
	private Feels feel;
	/// <summary>
	/// Destination marker kept by DoPinAction while a purpose is active.
	/// </summary>
	private Common.Pin pin;
	/// <summary>
	/// Marks the second, shake-off phase of OnShower. While it is set, UpdateHarbor leaves
	/// materials alone.
	/// </summary>
	private bool water_fall;
	/// <summary>
	/// Accumulator for RecoveryStatus, which applies one recovery step per full second.
	/// </summary>
	private float status_time;
	/// <summary>
	/// Accumulator for UpdateMainStatus, which checks for status decay every StatusUpdateLimit (5)
	/// seconds.
	/// </summary>
	private float status_elapsed_time;
	private const int StatusUpdateLimit = 5;
	/// <summary>
	/// Seconds counted by ChkPresentBox. Once it passes PresentTimeLimit, SetVisibility(true) gives
	/// the main dog a present and picks a new limit of 300 to 599 seconds.
	/// </summary>
	public float present_time;
	private int PresentTimeLimit	= 180;
	/// <summary>
	/// Position and territory saved when a carry starts. RevertPos restores them when the drop is
	/// rejected.
	/// </summary>
	public Vector2 revert_pos;
	public Territory revert_territory;
	/// <summary>
	/// Buffer reused by GetDeltaAngleList. The list it returns is overwritten by the next call.
	/// </summary>
	private List<Vector2> delta_list	= new List<Vector2>();
	/// <summary>
	/// Last heading in degrees chosen by SetTargetList, or -1 when there is none. It keeps the
	/// planner from turning straight back.
	/// </summary>
	private int prev_angle		= -1;
	/// <summary>
	/// Reused to build animation clip names without allocating a new string builder each call.
	/// </summary>
	private StringBuilder str_builder	= new StringBuilder();
	/// <summary>
	/// When true, SetFeel clears any feel and creates none, so no mood icons show.
	/// </summary>
	public bool ignore_feel;

	/// <summary>
	/// One row of the purpose table: the state to enter on arrival, the stay-time range (null where
	/// NextBehavior does not read it), the expire value passed to Target.SetPurpose, the run weight
	/// out of 10, the arrival pose, a callback run before setting off (prepares), a callback run on
	/// arrival (events), and the pose used by SetWaitPose.
	/// </summary>
	[System.Serializable]
	public class PurposeUnit {
		public Character.State state			= Character.State.None;
		public Utils.MinMax expire_time;
		public int  target_expire				= -1;
		public int  run_probability;
		public CharacterParts.Pose pose;
		public UnityEngine.Events.UnityAction<Character> prepares;
		public UnityEngine.Events.UnityAction<Character> events;
		public	CharacterParts.Pose	wait_pose;
		public PurposeUnit(Character.State state, Utils.MinMax expire_time, int target_expire, int run_probability, CharacterParts.Pose pose, UnityEngine.Events.UnityAction<Character> prepares, UnityEngine.Events.UnityAction<Character> events, CharacterParts.Pose wait_pose) {
			this.state			= state;
			this.expire_time	= expire_time;
			this.target_expire	= target_expire;
			this.run_probability= run_probability;
			this.pose			= pose;
			this.prepares		= prepares;
			this.events			= events;
			this.wait_pose		= wait_pose;
		}
	}

	/// <summary>
	/// Keyed by (int)Target.Purpose. Every PurposeTo* lookup indexes it directly, so a purpose
	/// missing here throws KeyNotFoundException. Each row with a null expire_time maps to a state
	/// for which NextBehavior uses a fixed time or none (None, Catering, Lunch, Sleep, CrepeEating,
	/// CateringArrive, DeliveryArrive), so PurposeToExpire is never reached for it.
	/// </summary>
	private static readonly Dictionary<int, PurposeUnit>	PurposeToUnit		= new Dictionary<int, PurposeUnit>() {
		// purpose,						state,							expire_time, target_expire, run_probability,	pose,					prepare,	event,									enterd_pose
		{ (int)Target.Purpose.None,				new PurposeUnit(State.None,			new Utils.MinMax( 2,  5 ), -1,  5,	CharacterParts.Pose.Stay_1,		null,	null,									CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.Catering,			new PurposeUnit(State.Catering,		null,							-1,  5,	CharacterParts.Pose.Stay_1,		null,	null,									CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.Cooking,			new PurposeUnit(State.Cooking,		new Utils.MinMax( 5, -1 ), -1, 10,	CharacterParts.Pose.Stay_1,		PrepareSetKitchen, EventSetKitchen,						CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.Flyers,			new PurposeUnit(State.None,			new Utils.MinMax( 2,  5 ), -1, 10,	CharacterParts.Pose.Stay_1,		PrepareSetFlyers, EventSetFlyers,						CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.Lunch,			new PurposeUnit(State.Lunch,		null,							 1, 10,	CharacterParts.Pose.Lunch_1,	PrepareLunch,	null,									CharacterParts.Pose.Sitting_1	)},
		{ (int)Target.Purpose.Makeover,			new PurposeUnit(State.Stay,			new Utils.MinMax(-1, -1 ), -1, 10,	CharacterParts.Pose.None,		null,	null,									CharacterParts.Pose.None		)},
		{ (int)Target.Purpose.Sitting,			new PurposeUnit(State.Stay,			new Utils.MinMax( 5, 10 ), 10,  5,	CharacterParts.Pose.Sitting_1,	null,	null,									CharacterParts.Pose.Sitting_1	)},
		{ (int)Target.Purpose.Sleep,			new PurposeUnit(State.Sleep,		null,							25, 5,	CharacterParts.Pose.Sleep_1,	null,	EventSetBed,							CharacterParts.Pose.Sitting_1	)},
		{ (int)Target.Purpose.Wagon,			new PurposeUnit(State.Stay,			new Utils.MinMax( 0,  2 ), -1,  5,	CharacterParts.Pose.Stay_1,		null,	EventSetWagon,							CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.Shower,			new PurposeUnit(State.Shower,		new Utils.MinMax(12, -1 ), -1,  5,	CharacterParts.Pose.Stay_1,		null,	EventSetShower,							CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.CrepeWait,		new PurposeUnit(State.Stay,			new Utils.MinMax( 2,  5 ), -1,  5,	CharacterParts.Pose.Stay_1,		null,	EventSetProcession,						CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.CrepeBuy_1,		new PurposeUnit(State.CrepeBuy,		new Utils.MinMax(-1, -1 ), -1,  5,	CharacterParts.Pose.Stay_1,		PrepareSetOrder, EventSetOrder,							CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.CrepeEating,		new PurposeUnit(State.CrepeEating,	null,							30, 10,	CharacterParts.Pose.Lunch_1,	PrepareCrepeEating,	null,								CharacterParts.Pose.Sitting_1	)},
		{ (int)Target.Purpose.CateringBikeOff,	new PurposeUnit(State.None,			null,							20, 10,	CharacterParts.Pose.Stay_1,		null,	EventCateringBikeOff,					CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.CateringBikeOn,	new PurposeUnit(State.None,			null,							-1, -1,	CharacterParts.Pose.Stay_1,		null,	EventCateringBikeOn,					CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.CateringArrive,	new PurposeUnit(State.CateringArrive,null,							-1, 10,	CharacterParts.Pose.Stay_1,		null,	null,									CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.DeliveryBikeOff,	new PurposeUnit(State.None,			null,	 						20, 10,	CharacterParts.Pose.Stay_1,		null,	EventDeliveryBikeOff,					CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.DeliveryBikeOn,	new PurposeUnit(State.None,			null,							-1, -1,	CharacterParts.Pose.Stay_1,		null,	EventDeliveryBikeOn,					CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.DeliveryArrive,	new PurposeUnit(State.DeliveryArrive,null,							-1, 10,	CharacterParts.Pose.Stay_1,		null,	null,									CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.CateringDeliveryStart,	new PurposeUnit(State.None,			null,							-1, 10,	CharacterParts.Pose.Stay_1,		null,	EventCateringFinished,					CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.BikeOn,new PurposeUnit(State.Stay,		new Utils.MinMax( 2,  5 ), 10, 10,	CharacterParts.Pose.Stay_1,		null,	EventBikeOn,							CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.HarvestStrawberry,new PurposeUnit(State.None,			null,							-1, 10,	CharacterParts.Pose.Stay_1,		PrepareSetHarvest,	EventSetHarvestStrawberry,				CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.HarvestBanana,	new PurposeUnit(State.None,			null,							-1, 10,	CharacterParts.Pose.Stay_1,		PrepareSetHarvest,	EventSetHarvestBanana,					CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.HarvestGrape,		new PurposeUnit(State.None,			null,							-1, 10,	CharacterParts.Pose.Stay_1,		PrepareSetHarvest,	EventSetHarvestGrape,					CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.HarvestFish,		new PurposeUnit(State.None,			null,							-1, 10,	CharacterParts.Pose.Stay_1,		PrepareSetHarvest,	EventSetHarvestFish,					CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.HarvestMushroom,	new PurposeUnit(State.None,			null,							-1, 10,	CharacterParts.Pose.Stay_1,		PrepareSetHarvest,	EventSetHarvestMushroom,				CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.ExitHarvest,		new PurposeUnit(State.None,			null,							-1, 10,	CharacterParts.Pose.Stay_1,		null,				EventSetExitHarvest,					CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.CustomerEnter,	new PurposeUnit(State.None,			null,							-1,  5,	CharacterParts.Pose.Stay_1,		null,	EventSetCustomerEnter,					CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.CrepeBuy_2,		new PurposeUnit(State.CrepeBuy,		new Utils.MinMax(-1, -1), -1,  5,	CharacterParts.Pose.Stay_1,		PrepareSetOrder, EventSetOrder,							CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.FlyerPoint,		new PurposeUnit(State.None,			null,							-1, 10,	CharacterParts.Pose.Stay_1,		null,	EventSetFlyerPoint,						CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.FlyerGate_1,		new PurposeUnit(State.None,			null,							-1,  5,	CharacterParts.Pose.Stay_1,		null,	EventFlyerGate,							CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.FlyerGate_2,		new PurposeUnit(State.None,			null,							-1,  5,	CharacterParts.Pose.Stay_1,		null,	EventFlyerGate,							CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.Chase,			new PurposeUnit(State.None,			null,							-1, 10,	CharacterParts.Pose.Stay_1,		PrepareChase,	EventChase,								CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.AnonymousEnter,		new PurposeUnit(State.None,			null,							-1,100,	CharacterParts.Pose.Stay_1,		null,	null,									CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.AnonymousConnectEnter,		new PurposeUnit(State.None,			null,							-1,100,	CharacterParts.Pose.Stay_1,		null,	null,									CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.AnonymousExit,		new PurposeUnit(State.None,			null,							-1,100,	CharacterParts.Pose.Stay_1,		null,	null,									CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.AnonymousConnectExit,			new PurposeUnit(State.None,			null,							-1,100,	CharacterParts.Pose.Stay_1,		null,	null,									CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.CrepeBuy_3,		new PurposeUnit(State.CrepeBuy,		new Utils.MinMax(-1, -1), -1,  5,	CharacterParts.Pose.Stay_1,		PrepareSetOrder, EventSetOrder,							CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.Plate_1,			new PurposeUnit(State.Cooking,		new Utils.MinMax( 5, -1 ), -1, 10,	CharacterParts.Pose.Stay_1,		PrepareSetKitchen, EventSetPlate,						CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.Plate_2,			new PurposeUnit(State.Cooking,		new Utils.MinMax( 5, -1 ), -1, 10,	CharacterParts.Pose.Stay_1,		PrepareSetKitchen, EventSetPlate,						CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.Plate_3,			new PurposeUnit(State.Cooking,		new Utils.MinMax( 5, -1 ), -1, 10,	CharacterParts.Pose.Stay_1,		PrepareSetKitchen, EventSetPlate,						CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.Trash,			new PurposeUnit(State.Stay,			new Utils.MinMax( 1, -1 ), -1, 10,	CharacterParts.Pose.Stay_1,		null,	EventSetTrash,							CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.Villa,			new PurposeUnit(State.None,			new Utils.MinMax( 0,  2 ), -1, 10,	CharacterParts.Pose.Stay_1,		PrepareSetVilla,	EventSetVilla,							CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.Storage,			new PurposeUnit(State.None,			new Utils.MinMax( 1, -1 ), -1, 10,	CharacterParts.Pose.Stay_1,		null,	EventStoracte,							CharacterParts.Pose.Stay_1		)},
		// tutorial
		{ (int)Target.Purpose.TutorialFinished,	new PurposeUnit(State.None,			new Utils.MinMax( 1000, -1), -1, 10,CharacterParts.Pose.Stay_1,		null,	EventTutorialFinished,					CharacterParts.Pose.Stay_1		)},
		// making character
		{ (int)Target.Purpose.PuzzleMainEnter,	new PurposeUnit(State.None,			null,							-1, 10,	CharacterParts.Pose.Stay_1,		null,	null,									CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.PuzzleCustomerEnter,	new PurposeUnit(State.None,			null,							-1, 10,	CharacterParts.Pose.Stay_1,		null,	EventSetPuzzleCustomerEnter,			CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.PuzzleWagon,	new PurposeUnit(State.None,			new Utils.MinMax(5, -1), -1, 10,	CharacterParts.Pose.Stay_1,		null,	EventSetPuzzleWagon,					CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.PuzzleCustomerWait_1,new PurposeUnit(State.None,		new Utils.MinMax(-1, -1), -1,  5,	CharacterParts.Pose.Stay_1,		null,	EventSetPuzzleCustomerWait,				CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.PuzzleCustomerWait_2,new PurposeUnit(State.None,		new Utils.MinMax(-1, -1), -1,  5,	CharacterParts.Pose.Stay_1,		null,	EventSetPuzzleCustomerWait,				CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.PuzzleCustomerWait_3,new PurposeUnit(State.None,		new Utils.MinMax(-1, -1), -1,  5,	CharacterParts.Pose.Stay_1,		null,	EventSetPuzzleCustomerWait,				CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.PurchaseJobsStand_0,new PurposeUnit(State.None,	new Utils.MinMax(-1, -1), -1,  0,	CharacterParts.Pose.Stay_1,		null,	null,									CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.PurchaseJobsStand_1,		new PurposeUnit(State.None,		new Utils.MinMax(-1, -1), -1,  0,	CharacterParts.Pose.Stay_1,		null,	null,									CharacterParts.Pose.Stay_1		)},
		{ (int)Target.Purpose.PurchaseJobsStand_2,		new PurposeUnit(State.None,		new Utils.MinMax(-1, -1), -1,  0,	CharacterParts.Pose.Stay_1,		null,	null,									CharacterParts.Pose.Stay_1		)},
	};

	public static void Init() {
	}

	/// <summary>
	/// Instantiates the character prefab under t, keeping its local transform, and attaches a new
	/// Character component. Init must still run before the first Update, which reads data.
	/// </summary>
	public static Character Create(Transform t) {
		GameObject go		= Instantiate(PrefabData.GetCharacter(), t, false);
		Character character	= go.AddComponent< Character >();

		return character;
	}

	/// <summary>
	/// Names the object '&lt;type&gt;_&lt;id&gt;', marks it as a character entity and runs the full
	/// Init with no clothes (-1 for head, tops and bottoms). m must be non-null, because Init reads
	/// m.data when not sampling.
	/// </summary>
	public static Character Create(Manager m, Type type, int id = 0) {
		Character character	= Create((m != null) ? m.transform : null);
		character.name 		= Converter.CharacterStr(type) + "_" + id;
		character.usage		= Usage.Character;
		character.Init(m, type, id, -1, -1, -1, false);
		return character;
	}

	public void SetCustomerId(int customer_id) {
		this.customer_id = customer_id;
	}

	/// <summary>
	/// Wires up a newly created character. It binds the manager and data (skipped when sampling),
	/// hooks the drag and tap listeners of the 'touch' child, builds the part slots, then applies
	/// type, a random facing, clothes and an idle stay. Clothes are added after SetParts because
	/// AddClothes parents them under the body part objects.
	/// </summary>
	public void Init(Manager m, Type type, int id,  int clothes_head_id, int clothes_tops_id, int clothes_bottoms_id, bool sampling = false) {
		SetManager(m);
		if(!sampling) {
			data			= m.data;
			worker			= data.worker[id];
			// The part-timer and customer managers are looked up by name only outside dog
			// selection, puzzle and dig modes. In those modes pm and cm stay null.
			if((!SelectDog.IsSelecting() && (!PuzzleManager.IsPuzzleMode()) && !DigManager.IsDigMode())) {
				pm	= GameObject.Find("ParttimeManager").GetComponent<ParttimeManager>();
				cm = GameObject.Find("CustomerManager").GetComponent<CustomerManager>();
			}
		}

		anim		= GetComponent<Animation>();
		contents	= transform.Find("Contents");
		// Must run before the first SetGraphics, which indexes every variable_order list.
		ClearSpecificOrderList();

		// Flick
		Transform child_touch	= contents.Find("touch");
		// A character with no 'touch' child gets no drag or tap handling, and touch stays null.
		if(child_touch != null) {
			touch					= child_touch.GetComponent<TouchEvent>();
			touch.DragStart.AddListener(()=>{OnCarryStart(touch);});
			touch.Drag.AddListener(()=>{OnCarry(touch);});
			touch.DragEnd.AddListener(()=>{OnCarryEnd(touch);});
			touch.ClickUp.AddListener(()=>{OnTouch(touch);});
			touch.SetUseDrag(true);
		}

		// sound
		if(type == Type.Dog) {
			// Only dogs get a SoundUnit. The other uses of sound in this class check the dog type
			// or check for null first.
			sound = gameObject.AddComponent<SoundUnit>().Init(Sound.Type.SE);
		}

		SetParts();
		shadow	= contents.Find("shadow").GetComponent<SpriteRenderer>();
		SetRegion(contents.Find("region"));
		target.Clear();
		avoid.Clear();

		// Type and id are set after SetParts and before SetStateStay, which calls SetGraphics,
		// because the sprite lookups use both.
		SetType(type, id);
		SetDir((Dir)UnityEngine.Random.Range(0, (int)Dir.Max), contents);
		AddClothesHead(clothes_head_id);
		AddClothesTops(clothes_tops_id);
		AddClothesBottoms(clothes_bottoms_id);
		// Idles for one second, so OnStay's first expiry after about a second sends the character
		// wandering.
		SetStateStay(CharacterParts.Pose.Stay_1, dir, 1.0f);
		SetGraphics();

		// Only the main dog in the store rerolls its first present delay, to 180 to 299 seconds
		// (Random.Range with an int maximum excludes 300).
		if(type == Type.Dog && id == data.main_id && (m.scene_type == Manager.SceneType.Store)) {
			PresentTimeLimit	= UnityEngine.Random.Range(180, 300);
		}
	}

	/// <summary>
	/// Rebuilds the part slots. Every slot starts empty (a null transform); then the head sub-parts
	/// from Tongue through Bangs are bound under Parts/Body/Head, and the limb, body and tail
	/// sprites under their fixed paths. The loop relies on Tongue..Bangs being contiguous in
	/// CharacterParts.Parts.
	/// </summary>
	protected void SetParts() {
		parts.Clear();
		parts	= new List<CharacterParts>((int)CharacterParts.Parts.Max);
		for(int p = 0; p < (int)CharacterParts.Parts.Max; ++p) {
			parts.Add(new CharacterParts(null));
		}
		for(int head_parts = (int)CharacterParts.Parts.Tongue; head_parts <= (int)CharacterParts.Parts.Bangs; ++head_parts) {
			parts[head_parts].Enable(this.contents.Find("Parts/Body/Head/" + Converter.PartsStr((CharacterParts.Parts)head_parts)));
		}
		parts[(int)CharacterParts.Parts.Head].Enable(contents.Find("Parts/Body/"	+ Converter.PartsStr(CharacterParts.Parts.Head)));
		parts[(int)CharacterParts.Parts.Arm_L].Enable(contents.Find("Parts/Body/"	+ Converter.PartsStr(CharacterParts.Parts.Arm_L)));
		parts[(int)CharacterParts.Parts.Arm_R].Enable(contents.Find("Parts/Body/"	+ Converter.PartsStr(CharacterParts.Parts.Arm_R)));
		parts[(int)CharacterParts.Parts.Body].Enable(contents.Find("Parts/"			+ Converter.PartsStr(CharacterParts.Parts.Body)));
		parts[(int)CharacterParts.Parts.Foot_L].Enable(contents.Find("Parts/"		+ Converter.PartsStr(CharacterParts.Parts.Foot_L)));
		parts[(int)CharacterParts.Parts.Foot_R].Enable(contents.Find("Parts/"		+ Converter.PartsStr(CharacterParts.Parts.Foot_R)));
		parts[(int)CharacterParts.Parts.Tail].Enable(contents.Find("Parts/Body/"	+ Converter.PartsStr(CharacterParts.Parts.Tail)));
		shadow	= contents.Find("shadow").GetComponent<SpriteRenderer>();
	}

	/// <summary>
	/// Returns the GameObject behind a part slot, as held by CharacterParts.
	/// </summary>
	public GameObject GetParts(CharacterParts.Parts index) {
		return parts[(int)index].GetBodyObject();
	}

	/// <summary>
	/// Moves this character between territories. Items are told the new and old territory first,
	/// then the character leaves the old territory's list and joins the new one's, and
	/// prev_territory keeps the old value. _territory must be non-null, since AddCharacter is
	/// called on it unconditionally.
	/// </summary>
	public override void SetTerritory(Territory _territory) {
		foreach(Item item in items) {
			item.TerritoryChanged(_territory, territory);
		}
		if(territory != null) {
			territory.RemoveCharacter(this);
		}
		prev_territory	= territory;
		territory		= _territory;
		territory.AddCharacter(this);
	}

	public void SetSafetyTerritory(Territory _territory) {
		safety_territory = _territory;
	}

	/// <summary>
	/// Acts only for the main dog and ignores the carry territory. Leaving a flyer territory resets
	/// the camera to the default placing; entering one switches to the flyer placing; any other
	/// move uses the default.
	/// </summary>
	private void SetCameraPlacing(Territory next, Territory prev) {
		if(id == m.data.main_id) {
			if(next.type != Territory.Type.Carry){
				if(prev != null && prev.type == Territory.Type.Flyer) {
					CameraObject.Move(CameraObject.Placing.Default);
				} else {
					if(next.type == Territory.Type.Flyer) {
						CameraObject.Move(CameraObject.Placing.Flyer);
					} else {
						CameraObject.Move(CameraObject.Placing.Default);
					}
				}
			}
		}
	}

	/// <summary>
	/// Behaviour runs only while the game is running or in dog selection, puzzle or dig mode.
	/// Within those it runs when loading is idle or when at most one customer exists in total.
	/// </summary>
	void Update(){
		if(Manager.IsRunning() || SelectDog.IsSelecting() || PuzzleManager.IsPuzzleMode() || DigManager.IsDigMode() ) {
			if((data.total_cusutomer <= 1) || Loading.state == Loading.State.None) {
				DoBehavior();
				DoPinAction();
			}
		}
	}

	/// <summary>
	/// Keeps the destination pin in step with the purpose: with a purpose, SetPin shows, moves or
	/// hides it at the destination; with none, any pin is destroyed.
	/// </summary>
	private void DoPinAction() {
		if(target.purpose != Target.Purpose.None) {
			SetPin(target.distination);
		} else if(pin != null) {
			pin.Destroy();
			pin = null;
		}
	}

	/// <summary>
	/// One frame of behaviour. At most one state handler runs, and Carry and None have none, so a
	/// carried or disabled character gets only the upkeep. The upkeep then runs in this order on
	/// every call: main-dog status decay, status items, feel position, safe position, the present
	/// timer and wagon lighting.
	/// </summary>
	protected void DoBehavior() {
		if(state == State.Stay) {
			OnStay();
		} else if(state == State.Move) {
			OnMove();
		} else if(state == State.Catering) {
			OnCatering();
		} else if(state == State.Lunch) {
			OnLunch();
		} else if(state == State.Sleep) {
			OnSleep();
		} else if(state == State.CateringArrive) {
			OnCateringArrive();
		} else if(state == State.DeliveryArrive) {
			OnDeliveryArrive();
		} else if(state == State.Shower) {
			OnShower();
		} else if(state == State.Cooking) {
			OnCooking();
		} else if(state == State.CrepeBuy) {
			OnCrepeBuy();
		} else if(state == State.CrepeEating) {
			OnCrepeEating();
		}

		UpdateMainStatus();
		ChkStatus();
		AdjustFeelPos();
		SetSafetyPos();
		ChkPresentBox();

		UpdateHarbor();
	}

	/// <summary>
	/// When the stay timer expires, the character wanders off to a random free point if it can
	/// leave its furniture. If it cannot, it takes the wait pose and tries again after the next
	/// expiry, since the timer restarts from 0.
	/// </summary>
	private void OnStay() {
		if(IsTimePassed()) {
			if(FinishFurnitureEvent()) {
				ReleaseNode();
				SetStateMove();
			} else {
				SetWaitPose();
			}
		}
		// During furniture makeover mode, outside field scenes and with no speech showing, there
		// is a 1-in-600 chance per frame of a makeover remark.
		if(FurnitureController.IsMakeover() && (this.m.scene_type != Manager.SceneType.Field) && (speech == null) && (UnityEngine.Random.Range(0, 600) == 111)) {
			SetMakeoverSpeech();
		}
	}

	/// <summary>
	/// Walks the waypoint list one small step per timer tick. When the list is empty, it decides
	/// the next step from the purpose and from the kind of route element reached.
	/// </summary>
	private void OnMove() {
		// A pending sidestep goes first: it is walked at 0.01 per tick and the frame ends there.
		// If its tick is not due, the route branch below calls IsTimePassed again in the same
		// frame, and a route step clears the pending sidestep.
		if(avoid.enabled && IsTimePassed()) {
			if(MoveTowards(avoid.pos, 0.01f)) {
				avoid.Clear();
				SetMoveNext();
			}
			return;
		} else if(target.RouteCount() > 0 && IsTimePassed()) {
			avoid.Clear();
			if(MoveTowards(target.Route(0), 0.01f)) {
				target.Remove(0);
				SetMoveNext();
			}
		}

		// Everything below handles an empty waypoint list. While waypoints remain, nothing more
		// happens this frame.
		if(target.RouteCount() > 0){

		} else if(target.purpose == Target.Purpose.None){
			prev_angle	= -1;
			SetStateStay(CharacterParts.Pose.Stay_1, dir, PurposeToExpire(Target.Purpose.None) );
		} else if(!target.IsThereLastPos(this.transform.localPosition)) {
			// An expire value of 0 ends the trip where the character stands and runs the arrival
			// anyway. Otherwise the path is replanned toward the same destination; Chase instead
			// re-requests its purpose with force.
			if(target.expire == 0) {
				Target.Purpose purpose	= target.purpose;
				target.Clear();
				node	= null;
				gateway	= null;
				NextBehavior(purpose, PurposeToPose(purpose, node), dir);
			} else {
				if(target.purpose == Target.Purpose.Chase) {
					SetPurpose(target.purpose, target.id, true);
				} else {
					SetStateMove(target.distination);
				}
			}
		} else {
			// The character is at its final position, and what follows depends on the type of the
			// route element reached.
			prev_angle	= -1;
			if(route.type == Route.Type.Node) {		// update purposed node.
				RouteNode _node = (RouteNode)route;
				// A node can forward this purpose to another node (NextHop). In that case the trip
				// continues toward that node.
				RouteNode hop_node = _node.NextHop(target.purpose, target.id);
				if(hop_node != null) {
					route = hop_node;
					target.SetPurpose(target.purpose, target.id, hop_node.GetPos(transform.localPosition, territory, region.GetSize()), PurposeToTargetExpire(target.purpose) );
					SetStateMove(target.distination);
				} else if(!_node.IsOccupied(this)) {
					if(target.expire != -1 || _node == null || _node.GetPos(transform.localPosition, territory, region.GetSize()) == (Vector2)transform.localPosition) {
						node = _node;
						node.Use(this);
						Target.Purpose purpose	= target.purpose;
						// Eating purposes on furniture take the spot's sort offset so the
						// character is drawn in the right order against the furniture.
						if(purpose == Target.Purpose.CrepeEating || purpose == Target.Purpose.Lunch) {
							SetSortOffset(node, purpose);
						}
						target.Clear();
						gateway = null;
						NextBehavior(purpose, PurposeToPose(purpose, node), node.CharacterDir(purpose, this));
					} else {
						SetPurpose(target.purpose, target.id, true);
					}
				} else if(!SetPurpose(target.purpose, target.id, true)) {
					if(CanUseTemporary(target.purpose)) {
						SetTemporaryNode(target.purpose);
					}
				}
			} else if( route.type == Route.Type.Relay ){
				RouteRelay relay	= (RouteRelay)route;
				RouteGateway g		= relay.GetGateway(this.gateway);
				SetTerritory(g.territory);
				route	= g;
				target.SetPurpose(target.purpose, target.id, route.GetPos(transform.localPosition, territory, region.GetSize()), PurposeToTargetExpire(target.purpose) );
				target.Add(route.GetPos(transform.localPosition, territory, region.GetSize()));
				SetMoveNext();
			} else if( route.type == Route.Type.Gateway ){
				RouteGateway g		= (RouteGateway)route;
				route	= g.ConnectGateway();
				// RouteNode -> RouteNodeの でopenを二回通らないための対策
				if(route != gateway) {
					// On the first crossing the door opens and any bike is dropped if the next
					// territory denies vehicles. The character then heads for the gateway's relay
					// node, or moves straight into the connected territory when the gateway has no
					// relay node.
					g.OpenDoor();
					Territory next_territory	= ((RouteGateway)route).territory;
					if(next_territory.deny_vehicle) {
						Item.Type item_type	= HasVehicleItem();
						if(item_type == Item.Type.DeliveryBike) {
							DeliveryBikeOff();			// remove bicycle
						} else if(item_type == Item.Type.CateringBike) {
							CateringBikeOff();			// remove bicycle
						}
					}
					route	= g.relay_node;
					if(route == null) {
						route = g.ConnectGateway();
						SetTerritory(g.ConnectGateway().territory);
					}
					target.SetPurpose(target.purpose, target.id, route.GetPos(transform.localPosition, territory, region.GetSize()), PurposeToTargetExpire(target.purpose) );
					target.Add(route.GetPos(transform.localPosition, territory, region.GetSize()));
					SetMoveNext();
				} else {
					// Coming back through the same gateway closes its door and searches for a
					// route inside the current territory. If there is none, eating and sleeping
					// fall back to a temporary node, and any other purpose is dropped for an idle
					// stay.
					g.CloseDoor();
					gateway						= g;
					route						= territory.GetRoute(target.purpose, target.id, transform.localPosition);
					if(route != null) {
						target.SetPurpose(target.purpose, target.id, route.GetPos(transform.localPosition, territory, region.GetSize()), PurposeToTargetExpire(target.purpose) );
						SetStateMove(target.distination);
						if(route.type == Route.Type.Gateway) {
							gateway						= (RouteGateway)route;
						}
					} else if(CanUseTemporary(target.purpose)) {
						SetTemporaryNode(target.purpose);
					} else {
						target.Clear();
						SetStateStay(CharacterParts.Pose.Stay_1, dir, PurposeToExpire(Target.Purpose.None) );
						gateway					= null;
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs in two timed phases. The first phase lasts until the stay timer expires; the second is
	/// a one-second shake-off with a blur material and splashes. Items are then cleared and the
	/// character leaves if its furniture allows. Cleanliness recovers one step per second in both
	/// phases.
	/// </summary>
	private void OnShower() {
		RecoveryStatus(Data.CharacterData.eStatus.CLEANLINESS);

		if(water_fall == false) {
			if(IsTimePassed()) {
				if((type == Type.Dog) && (sound != null)) {
					sound.Stop();
					sound.PlaySe(Sound.SeType.Shake);
				}
				SetPose(CharacterParts.Pose.ShakeOff_1);
				SetGraphics();
				elapsed_time = 0.0f;
				SetExpireTime(1.0f);

				// Inside the wagon, when no-lighting is needed, the blur uses the no-lighting
				// variant instead.
				if(IsNeedToNoLighting() && (territory.type == Territory.Type.Wagon)) {
					SetMaterial(MaterialData.Type.BlurNoLighting);
				} else {
					SetMaterial(MaterialData.Type.Blur);
				}
				AddItem(Item.Type.Splashes);
				water_fall = true;
			}
		} else {
			if(IsTimePassed()) {
				SetMaterial(MaterialData.Type.Character);
				ReleaseItem(Item.Type.Splashes);
				ReleaseItem(Item.Type.Dust);

				if(FinishFurnitureEvent()) {
					ReleaseNode();
					SetStateMove();
					ResetParttimerAction(id);
				} else {
					SetWaitPose();
				}
				water_fall	= false;

				// Lifework missions are chained: step 1 is recorded here only once step 0 (set in
				// OnLunch) is achieved. Data is saved only when SetMissionAchievement reports a
				// change.
				if((data.MissionAchievement(Data.MissionData.CategoryType.Lifework, 0) == 1)) {
					if(data.SetMissionAchievement(Data.MissionData.CategoryType.Lifework, 1)) {
						data.Save();
					}
				}
			}
		}
	}

	/// <summary>
	/// After the catering wait (3 seconds, set in NextBehavior), the character says thanks, the
	/// receipt is recorded, the node and items are dropped, and the part-timer state becomes
	/// EATING. It then heads for a lunch spot, or a temporary lunch node if none is free.
	/// </summary>
	private void OnCatering() {
		if(IsTimePassed()) {
			SetThanksSpeech();
			Services.CateringReceipt();
			ReleaseNode();
			ReleaseItem();
			ParttimeManager.SetState(id, ParttimeManager.eState.EATING);
			if(!SetPurpose(Target.Purpose.Lunch, Route.SpecificID.None)) {
				SetTemporaryNode(Target.Purpose.Lunch);
			}
		}
	}

	/// <summary>
	/// Polled every frame while the catering driver waits at the wagon. Once Fire clears trigger,
	/// the driver says goodbye and returns to the bike. While still waiting, the driver checks the
	/// catering customer. No customer, or one heading for another purpose, ends the wait. A
	/// customer who has stopped gets the arrival notice again. A customer still coming means the
	/// driver walks back if pushed more than 0.2 from the arrival spot.
	/// </summary>
	private void OnCateringArrive() {
		if(trigger == false) {
			m.GetTerritory(Territory.Type.Wagon).OpenDoor(false);
			SetGoodbyeSpeech();
			SetPurpose(Target.Purpose.CateringBikeOn, Route.SpecificID.None);
		} else {
			Character customer	= Services.CateringCustomer();
			if(customer == null) {
				Utils.Log("[OnCateringArrive] Non catering customers");
				SetPurpose(Target.Purpose.CateringBikeOn, Route.SpecificID.None);
			} else {
				Target.Purpose purpose = customer.GetPurpose();
				if(purpose == Target.Purpose.None) {   // upon a stop
					Services.CateringArrival();
				} else if(purpose != Target.Purpose.Catering) {   // go towards someone else
					Debug.LogWarning("[OnCateringArrive] Other purposes set. " + purpose + " " + gameObject.name);
					Services.ClearCateringCustomer();
					SetPurpose(Target.Purpose.CateringBikeOn, Route.SpecificID.None);
				} else if(Vector2.Distance(GetPurposePos(Target.Purpose.CateringArrive).GetPos(null, null), transform.localPosition) > 0.2f) {  // go towards the wagon but not near it
					SetPurpose(Target.Purpose.CateringArrive, Route.SpecificID.None);
				}
			}
		}
	}

	/// <summary>
	/// Same waiting pattern as catering: leave for the bike once Fire clears trigger, otherwise
	/// walk back to the arrival spot if pushed more than 0.2 away.
	/// </summary>
	private void OnDeliveryArrive() {
		if(trigger == false) {
			SetPurpose(Target.Purpose.DeliveryBikeOn, Route.SpecificID.None);
		} else if(Vector2.Distance(GetPurposePos(Target.Purpose.DeliveryArrive).GetPos(null, null), transform.localPosition) > 0.2f) {
			SetPurpose(Target.Purpose.DeliveryArrive, Route.SpecificID.None);
		}
	}

	/// <summary>
	/// Two kinds of lunch share this state. A part-timer on a crepe break counts 10 seconds in
	/// worker.current_count. Any other character recovers hunger one step per second until full,
	/// with a 1-in-60 chance per frame of a tasty remark while no speech shows.
	/// </summary>
	private void OnLunch() {
		if(data.worker[id].state == ParttimeManager.eState.CREPE_EATING) {
			worker.current_count += UnityEngine.Time.deltaTime;
			if(worker.current_count >= 10) {
				worker.current_count = 0;
				ReleaseItem();
				if(FinishFurnitureEvent()) {
					ReleaseNode();
					SetStateMove();
					// In the store the part-timer gets a new job. In a field scene, FieldCooking
					// is told the crepe break has ended.
					if(m.scene_type == Manager.SceneType.Store) {
						ResetParttimerAction(id);
					} else if(m.scene_type == Manager.SceneType.Field) {
						FieldCooking field	= UI.GetField() as FieldCooking;
						field.EndCrepeEating(this);
					}
				} else {
					SetWaitPose();
				}
			}
		} else {
			RecoveryStatus(Data.CharacterData.eStatus.HUNGER);
			if((speech == null) && UnityEngine.Random.Range(0, 60) == 7) {
				SetTastySpeech();
			}
			if(CheckStatusMax(Data.CharacterData.eStatus.HUNGER)) {
				if((type == Type.Dog) && (sound != null)) {
					sound.Stop();
				}
				ReleaseItem(Item.Type.Catering);
				if(FinishFurnitureEvent()) {
					ReleaseNode();
					SetStateMove();
					ResetParttimerAction(id);
				} else {
					SetWaitPose();
				}

				// The first completed meal sets lifework step 0, which OnShower and OnSleep then
				// chain into steps 1 and 2.
				if((data.SetMissionAchievement(Data.MissionData.CategoryType.Lifework, 0))) {
					data.Save();
				}
			}
		}
	}

	/// <summary>
	/// In puzzle mode sleep is only for show: occasional ZZZ bubbles, no recovery and no waking.
	/// Otherwise sleepiness recovers one step per second until full, and then the character wakes.
	/// Both wake paths change the pose through SetPose, which puts the worker's own clothes back
	/// on.
	/// </summary>
	private void OnSleep() {
		if(PuzzleManager.IsPuzzleMode()) {
			if(UnityEngine.Random.Range(0, 200) == 7) {
				SetZZZSpeech();
			}
		} else {
			RecoveryStatus(Data.CharacterData.eStatus.SLEEPLINESS);
		
			if(CheckStatusMax(Data.CharacterData.eStatus.SLEEPLINESS)) {
				if((type == Type.Dog) && (sound != null)) {
					sound.Stop();
				}
				if(FinishFurnitureEvent()) {
					ReleaseNode();
					SetStateMove();
					ResetParttimerAction(id);
				} else {
					SetWaitPose();
				}

				if((data.MissionAchievement(Data.MissionData.CategoryType.Lifework, 1) == 1)) {
					if(data.SetMissionAchievement(Data.MissionData.CategoryType.Lifework, 2)) {
						data.Save();
					}
				}
			} else {
				if(UnityEngine.Random.Range(0, 200) == 7) {
					SetZZZSpeech();
				}
			}
		}
	}

	/// <summary>
	/// Sets the part-timer state to NONE, then lets ParttimeManager choose a new action and purpose
	/// for chara_id in the main area. The state reset uses this.id while the other two calls use
	/// chara_id; every caller shown here passes its own id.
	/// </summary>
	public void ResetParttimerAction(int chara_id) {
		ParttimeManager.SetState(id, ParttimeManager.eState.NONE);
		ParttimeManager.SetParttimerAction(data.main_area, chara_id);
		ParttimeManager.SetWorkerPurpose(data.main_area, chara_id);
	}

	/// <summary>
	/// Adds one fifth of the level's maximum status once per accumulated second, using integer
	/// division. For example, a tMAX_STATUS[level] of 103 adds 20 per step. Time past the full
	/// second is dropped when status_time resets to 0.
	/// </summary>
	protected void RecoveryStatus(Data.CharacterData.eStatus status) {
		status_time += UnityEngine.Time.deltaTime;
		if(status_time >= 1.0f) {
			int level = data.worker[id].level;
			int add	= Data.tMAX_STATUS[level] / 5;
			status_time = 0;
			if(status == Data.CharacterData.eStatus.HUNGER){
				data.AddCharacterHunger(id, add);
			} else if(status == Data.CharacterData.eStatus.SLEEPLINESS){
				data.AddCharacterSleepiness(id, add);
			} else if(status == Data.CharacterData.eStatus.CLEANLINESS){
				data.AddCharacterCleanliness(id, add);
			}
		}
	}

	/// <summary>
	/// Compares the cached worker record against Data.GetStatusMax for this id.
	/// </summary>
	private bool CheckStatusMax(Data.CharacterData.eStatus status) {
		if(worker.status[(int)status] >= Data.GetStatusMax(id)) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Once per accumulated second, ParttimeManager advances this worker's cooking. When its work
	/// status runs out, the worker leaves the kitchen: the field removes it if it stays in the
	/// field, otherwise it gets a new store action. While work remains, a cook pushed more than
	/// 0.05 from its node is sent back.
	/// </summary>
	private void OnCooking() {
		worker.current_count += UnityEngine.Time.deltaTime;
		if(worker.current_count >= 1f) {
			ParttimeManager.CharaStateCooking(data.main_area, id);
			worker.current_count = 0;
			if(ParttimeManager.IsWorkeStatusEmpty(id)) {
				FieldCooking field	= UI.GetField() as FieldCooking;
				if((field != null) && ParttimeManager.IsStayField(id)) {
					field.RemoveKitchen(this);
				} else {
					ResetParttimerAction(id);
				}
			} else {
				if(node != null) {
					if(state == State.Cooking) {
						if(Vector2.Distance(node.GetPos( null ), transform.localPosition) > 0.05f){
							// The route passed in is the current node, so the cook returns to the
							// same plate node it was using.
							Target.Purpose purpose = ParttimeManager.GetPurposePlateFromWorkerID(m.area, id);
							_setPurpose(purpose, Route.SpecificID.None, node);
						}
					}
				}

			}
		}
	}

	/// <summary>
	/// A customer waiting to buy reacts only when displaced: more than 0.05 from its node, it walks
	/// back to the node for its waiting kitchen slot. This handler has no timeout.
	/// </summary>
	private void OnCrepeBuy() {
		if(node != null ) {
			if(Vector2.Distance(node.GetPos( null), transform.localPosition) > 0.05f)
			{
				int plate_num					= CustomerManager.GetCustomerWaitKitchenId(data.main_area, this.customer_id);
				Target.Purpose purpose			= CustomerManager.GetPurposeFromPlateID(plate_num);
				_setPurpose(purpose, Route.SpecificID.None, node);
			}
		}
	}


    /// <summary>
    /// Called when a character receives its order. In the store it heads for a crepe-eating spot,
    /// or a temporary node. In a field, FieldCooking is told which customer got a crepe or a drink;
    /// other order values are not passed on here.
    /// </summary>
    public void CatchCrepe(CustomerManager.eOrder order, bool like_food = false)
    {
		if (m.scene_type == Manager.SceneType.Store)
		{
			if (!SetPurpose(Target.Purpose.CrepeEating, Route.SpecificID.None))
			{
				SetTemporaryNode(Target.Purpose.CrepeEating);
			}
		}
		else if (m.scene_type == Manager.SceneType.Field)
		{
			FieldCooking field = UI.GetField() as FieldCooking;
			if (field != null)
			{
				if (order == CustomerManager.eOrder.CREPE)
				{
					field.CatchCrepe(customer_id, like_food);
				}
				else if (order == CustomerManager.eOrder.DRINK)
				{
					field.CatchDrink(customer_id, like_food);
				}

			}
		}
	}

	/// <summary>
	/// Converts the UI camera's screen corners into the manager's local space and checks that the
	/// character's whole region fits inside that rectangle.
	/// </summary>
	private bool CanSetBone() {
		Vector2 screenBL = m.transform.InverseTransformPoint(UI.GetUICamera().ScreenToWorldPoint(new Vector2(0.0f, 0.0f)));
		Vector2 screenTR = m.transform.InverseTransformPoint(UI.GetUICamera().ScreenToWorldPoint(new Vector2(Screen.width, Screen.height)));
		Vector2 screenSize = new Vector2(screenTR.x - screenBL.x, screenTR.y - screenBL.y);
		Utils.Corner screen = new Utils.Corner(screenBL, Vector2.zero, screenSize);
		return screen.FitIn(region.Corner(transform.localPosition));

	}

	/// <summary>
	/// A timed eat of 20 seconds (set in NextBehavior). At expiry a temporary route object is
	/// destroyed, the node is released, the customer record becomes GO_HOME and the customer walks
	/// to the exit purpose. If the character is on screen and fewer than 10 bones exist, a bone is
	/// left where it sat.
	/// </summary>
	private void OnCrepeEating() {
		if(IsTimePassed()) {
			ReleaseItem();
			if(FinishFurnitureEvent()) {
				Route route	= this.route;
				if(route != null) {
					// A temporary node has its own GameObject, so it is destroyed once eating
					// ends.
					if(route.IsTemporary()) {
						Destroy(route.gameObject);
					}
				}
				ReleaseNode();
				SetStateMove();
				data.SetState(data.main_area, customer_id, Data.StoreData.Customer.eState.GO_HOME);
				SetPurpose(Target.Purpose.CustomerEnter, Route.SpecificID.None);
			} else {
				SetWaitPose();
			}

			if(CanSetBone() && Common.Bone.bones.Count < 10) {
				Common.Bone.SetBone(m, transform.localPosition);
			}
		} else {
			// From half the eating time on (10 s of 20), a customer holding the item of its last
			// order swaps it for the other pending item, so a set order shows both in turn.
			float half	= expire_time / 2.0f;
			if(elapsed_time >= half ) {
				if(last_order == CustomerManager.eOrder.CREPE) {
					if((drinking != Data.DrinkType.None) && HasItem(Item.Type.Crepe)) {
						ReleaseItem(Item.Type.Crepe);
						AddItem(Item.Type.Drink).SetDrinkType(drinking);
						drinking	= Data.DrinkType.None;
					}
				} else if(last_order == CustomerManager.eOrder.DRINK) {
					if((eating_crepe != Data.eFoodType.NONE) && HasItem(Item.Type.Drink)) {
						ReleaseItem(Item.Type.Drink);
						AddItem(Item.Type.Crepe).SetCrepeType(eating_crepe);
						eating_crepe	= Data.eFoodType.NONE;
					}
				}
			}
			if((speech == null) && UnityEngine.Random.Range(0, 60) == 7) {
				SetTastySpeech();
			}
		}
	}

	/// <summary>
	/// Puts a part-timer on a crepe break. Both the worker state and State.Lunch are set first, so
	/// OnLunch takes its crepe branch. If no lunch spot is free, it eats on a temporary node offset
	/// slightly from its position: 0.02 right in the store, 0.01 down in a field.
	/// </summary>
	public void EatCrepeWorker() {
		data.worker[id].state	= ParttimeManager.eState.CREPE_EATING;
		state					= State.Lunch;
		Vector2 tmp				= new Vector2();
		if(m.scene_type == Manager.SceneType.Store) {
			ParttimeManager.RemoveKitchenParttimer(data.main_area, id);
			if(!SetPurpose(Target.Purpose.Lunch, Route.SpecificID.None)) {
				tmp = new Vector2(transform.position.x + 0.02f, transform.position.y);
				SetTemporaryNode(Target.Purpose.Lunch, tmp);
			}
		} else if(m.scene_type == Manager.SceneType.Field) {
			if(!SetPurpose(Target.Purpose.Lunch, Route.SpecificID.None)) {
				tmp = new Vector2(transform.position.x, transform.position.y - 0.01f);
				SetTemporaryNode(Target.Purpose.Lunch, tmp);
			}
		}
	}

	/// <summary>
	/// While dragged, the character follows the touch point. The y position is offset by the head
	/// sprite's local y and raised by 0.1.
	/// </summary>
	virtual protected void OnCarry(TouchEvent touch) {
		if(state == State.Carry) {
			Vector2 new_pos	= new Vector2(touch.param.pos.x, touch.param.pos.y - parts[(int)CharacterParts.Parts.Head].sr.transform.localPosition.y + 0.1f);
			
			Utils.SetPosition(transform, m.transform.InverseTransformPoint(new_pos));
		}
	}

	/// <summary>
	/// A drag can start only from Stay or Move and outside makeover mode; otherwise a ban icon and
	/// a refusal speech show. Starting a carry drops the main dog's present and frees furniture if
	/// allowed. It also saves the revert point and clears the waypoints while keeping the purpose,
	/// so the purpose can be reissued on drop. Finally the character moves into the carry
	/// territory.
	/// </summary>
	virtual protected void OnCarryStart(TouchEvent touch) {
		if(FurnitureController.IsMakeover() == false) {
			if(state == State.Stay || state == State.Move ) {
				if(this.id == data.main_id && furniture_spot == null) {
					DropPresentBox();
				}
				if(FinishFurnitureEvent()) {
					ReleaseNode();
				}
				SavePos();
				target.RouteClear();
				SetPose(CharacterParts.Pose.Carry_1);
				SetState(State.Carry);
				Sound.PlayLoopSe(Sound.SeType.Carry);
				SetTerritory(m.GetTerritory(Territory.Type.Carry));
				SetGraphics();
			} else {
				SetBan();
				SetDenySpeech();
			}
		} else {
			SetBan();
			SetDenySpeech();
		}
	}

	/// <summary>
	/// Resolves the drop, using the shadow position as the base point. A free spot in a territory
	/// places the character and reissues its purpose. Landing on furniture seats the character for
	/// its current purpose. With no purpose it uses the furniture's default purpose, or, for the
	/// main dog only, a shower when cleanliness is 0 or a bed when sleepiness is 0. Any rejected
	/// drop returns to the saved position.
	/// </summary>
	virtual protected void OnCarryEnd(TouchEvent touch) {
		if(state == State.Carry) {
			SetState(State.None);
			Sound.StopLoopSe(Sound.Type.SE);
			Vector2 region_base_pos	= m.transform.InverseTransformPoint(shadow.transform.position);
			Utils.Corner next_corner	= region.Corner();
			bool set	= false;
			// Passing true selects the carry-specific availability check in each territory.
			Territory next_territory= SearchTerritory(true);
			if(null != next_territory) {
				Furniture furniture	= next_territory.OverlapFurniture(next_corner);
				if(null == furniture) {
					SetTerritoryAndPos(next_territory, region_base_pos);
					if(!SetPurpose(target.purpose, target.id, true)) {
						SetStateStay(CharacterParts.Pose.Stay_1, dir, 1.0f);
					}
					set							= true;
				} else if(furniture != null && furniture_spot == null) {
					Target.Purpose purpose			= target.purpose;
					Route.SpecificID	id			= target.id;
					if(purpose == Target.Purpose.None) {
						if((furniture.default_purpose != Target.Purpose.None) && furniture.IsFreeSpot()) {
							DropOnFurniture(furniture, furniture.default_purpose, next_territory, region_base_pos);
							set						= true;
						} else if(this.id == data.main_id) {
							if(data.worker[this.id].status[(int)Data.CharacterData.eStatus.CLEANLINESS] == 0) {
								if(furniture.SpotExist(Target.Purpose.Shower, Route.SpecificID.None)) {
									if(furniture.IsFreeSpot()) {
										target.Clear();
										DropOnFurniture(furniture, Target.Purpose.Shower, next_territory, region_base_pos);
										set			= true;
									}
								}
							}
							if(!set) {
								if(data.worker[this.id].status[(int)Data.CharacterData.eStatus.SLEEPLINESS] == 0) {
									if(furniture.SpotExist(Target.Purpose.Sleep, Route.SpecificID.None)) {
										if(furniture.IsFreeSpot()) {
											target.Clear();
											DropOnFurniture(furniture, Target.Purpose.Sleep, next_territory, region_base_pos);
											set		= true;
										}
									}
								}
							}
						}
					} else {
						if(furniture.SpotExist(purpose, id)) {
							if(furniture.IsFreeSpot()) {
								target.Clear();
								DropOnFurniture(furniture, purpose, next_territory, region_base_pos);
								set					= true;
							}
						}
					}
				}
			}
			if(!set) {
				RevertPos();
				if(!SetPurpose(target.purpose, target.id, true)) {
					SetStateStay(CharacterParts.Pose.Stay_1, dir, 1.0f);
				}
			}

			// carry_end fires after every finished drag, accepted or reverted.
			if(carry_end != null){
				carry_end();
			}
		}
	}

	public void RegistCarryEnd(UnityEngine.Events.UnityAction action) {
		carry_end	= action;
	}

	public void RemoveCarryEnd() {
		carry_end	= null;
	}

	/// <summary>
	/// Returns the first territory in the manager's list that accepts the region's current corner,
	/// or null. The order of that list decides when several would fit.
	/// </summary>
	private Territory SearchTerritory(bool carrying = false) {
		Utils.Corner		next_corner	= region.Corner();
		List<Territory>		territories	= m.GetTerritoryList();
		Territory	        territory	= null;

		for(int t = 0; (t < territories.Count) && (null == territory); ++t) {
			if(((carrying == false) && territories[t].IsAvailable(this, next_corner)) || (carrying && territories[t].IsAvailableForCarry(this, next_corner))) {
				territory		= territories[t];
			}
		}
		return territory;
	}

	/// <summary>
	/// Only eating and sleeping have temporary-node actions, with the same poses as their table
	/// rows. Every other purpose gets null.
	/// </summary>
	private RouteAction GetTemporaryNodeAction(Target.Purpose purpose, RouteNode _node) {
		if(purpose == Target.Purpose.Lunch) {
			return new RouteAction(m.transform, _node, Dir.None, CharacterParts.Pose.Lunch_1, 0, Vector2.zero);
		} else if(purpose == Target.Purpose.CrepeEating) {
			return new RouteAction(m.transform, _node, Dir.None, CharacterParts.Pose.Lunch_1, 0, Vector2.zero);
		} else if(purpose == Target.Purpose.Sleep) {
			return new RouteAction(m.transform, _node, Dir.None, CharacterParts.Pose.Sleep_1, 0, Vector2.zero);
		}
		return null;
	}

	/// <summary>
	/// The character is placed first, so FurnitureEvent starts from the drop point; after that a
	/// safe exit position next to the furniture is derived.
	/// </summary>
	private void DropOnFurniture(Furniture furniture, Target.Purpose purpose, Territory _territory, Vector2 drop_pos) {
		SetTerritoryAndPos(_territory, drop_pos);
		FurnitureEvent(furniture, purpose);
		CreateSafePos(furniture);
	}

	/// <summary>
	/// Looks for a free exit point beside the furniture and stores it as safety_pos. It does
	/// nothing when the safety territory already equals the current one. Four scans start just
	/// outside the left and right edges at the top and just above and below at the right edge. The
	/// side scans step down 0.01 at a time past the bottom, about 21 points for furniture 0.2 high.
	/// The other two step left 0.01 at a time to the left edge. The first free point wins; if none
	/// is found, safety_pos keeps its old value.
	/// </summary>
	private void CreateSafePos(Furniture furniture) {
		if(safety_territory == territory) {
			return;
		}
		Vector2 furniture_base_pos	= m.transform.InverseTransformPoint(furniture.region.transform.position);
		float furniture_width		= furniture.region.Width();
		float furniture_height		= furniture.region.Height();
		float region_width			= region.Width();
		float region_height			= region.Height();
		List<Vector2> check_dirs	= new List<Vector2>{
			new Vector2(furniture_base_pos.x-(furniture_width/2.0f+region_width/2.0f+0.01f),furniture_base_pos.y+furniture_height/2.0f),
			new Vector2(furniture_base_pos.x+(furniture_width/2.0f+region_width/2.0f+0.01f),furniture_base_pos.y+furniture_height/2.0f),
			new Vector2(furniture_base_pos.x+furniture_width/2.0f,furniture_base_pos.y+(furniture_height/2.0f+region_height/2.0f)),
			new Vector2(furniture_base_pos.x+furniture_width/2.0f,furniture_base_pos.y-(furniture_height/2.0f+region_height/2.0f)),
		};
		List<float>	limits			= new List<float>{
			furniture_base_pos.y-(furniture_height/2.0f+0.01f),
			furniture_base_pos.y-(furniture_height/2.0f+0.01f),
			furniture_base_pos.x-(furniture_width/2.0f),
			furniture_base_pos.x-(furniture_width/2.0f),
		};

		for(int d = 0; d < check_dirs.Count; ++d) {
			Vector2 check			= check_dirs[d];
			float limit				= limits[d];
			while((d < 2) ? (check.y > limit) : (check.x > limit)) {
				if(AvailablePos(check)) {
					SetSafetyTerritory(territory);
					safety_pos = check;
					return;
				}
				check				-= new Vector2(d < 2 ? 0.0f : 0.01f, d < 2 ? 0.01f : 0.0f);
			}
		}
	}

	/// <summary>
	/// Changes only enabled parts that have a renderer. Clothes and shadow are left as they are;
	/// CustomMask covers those.
	/// </summary>
	public void SetMaterial(MaterialData.Type material_type) {
		foreach(CharacterParts par in parts) {
			if(par.enabled && (par.sr != null)) {
				MaterialData.SetMaterial(material_type, par.sr);
			}
		}
	}

	/// <summary>
	/// Places the character behind the field's sprite mask with the no-lighting material, and moves
	/// the touch and region objects to the field layers. FieldMask below does the same with the
	/// normal material.
	/// </summary>
	public void FieldCookingMask() {
		int TargetLayer = LayerMask.NameToLayer("Field");
		CustomMask(SpriteMaskInteraction.VisibleInsideMask, MaterialData.Type.CharacterNoLighting, TargetLayer);
		touch.gameObject.layer = LayerMask.NameToLayer("Sub Contents"); // needed for updating to clickable
		region.gameObject.layer = LayerMask.NameToLayer("Field Character");
	}

	public void FieldMask() {
		int TargetLayer = LayerMask.NameToLayer("Field");
		CustomMask(SpriteMaskInteraction.VisibleInsideMask, MaterialData.Type.Character, TargetLayer);
		touch.gameObject.layer = LayerMask.NameToLayer("Sub Contents"); // needed for updating to clickable
		region.gameObject.layer = LayerMask.NameToLayer("Field Character");
	}

	/// <summary>
	/// Shows or hides the character by layer ('Default' or 'Ignore') for parts, items and feel.
	/// Becoming visible is also when the main dog in the store receives a present, once
	/// present_time exceeds the limit and an ad video has loaded.
	/// </summary>
	public void SetVisibility(bool visibility) {
		int TargetLayer = LayerMask.NameToLayer(visibility ? "Default" : "Ignore");
		CustomMask(SpriteMaskInteraction.None, MaterialData.Type.Character, TargetLayer);
		foreach(Item item in items) {
			item.FieldMask(SpriteMaskInteraction.None, MaterialData.Type.Character, TargetLayer);
		}
		if(feel != null) {
			feel.SetMask(SpriteMaskInteraction.None, MaterialData.Type.Character, TargetLayer);
		}
		if(visibility && (m.scene_type == Manager.SceneType.Store) && (id == data.main_id) && (present_time > PresentTimeLimit) && AdManager.IsVideoLoadCompleted()) {
			present_time	= 0;
			PresentTimeLimit = UnityEngine.Random.Range(300, 600);
			if(HasItem(Item.Type.Present) == false) {
				AddItem(Item.Type.Present);
				SetGraphics();
			}
		}
	}

	/// <summary>
	/// Applies the mask, material and layer to each enabled body part, the shadow, and every
	/// clothes slot from ClothesHead to Max.
	/// </summary>
	public void CustomMask(SpriteMaskInteraction mask, MaterialData.Type material_type, int layer){
		foreach(CharacterParts par in parts) {
			if(par.enabled && (par.sr != null)) {
				par.sr.maskInteraction		= mask;
				par.sr.gameObject.layer		= layer;
				MaterialData.SetMaterial(material_type, par.sr);
			}
		}
		shadow.maskInteraction				= mask;
		shadow.gameObject.layer				= layer;
		for(int parts_head = (int)CharacterParts.Parts.ClothesHead; parts_head < (int)CharacterParts.Parts.Max; ++parts_head) {
			if(parts[parts_head].enabled) {
				if(parts[parts_head].clothes != null) {
					parts[parts_head].clothes.CustomMask(mask, material_type, layer);
				}
			}
		}
	}

	public void CustomSortingLayer(int layer){
		foreach(CharacterParts par in parts) {
			if(par.enabled && (par.sr != null)) {
				par.sr.sortingLayerID	= layer;
			}
		}
		shadow.sortingLayerID			= layer;
		for(int parts_head = (int)CharacterParts.Parts.ClothesHead; parts_head < (int)CharacterParts.Parts.Max; ++parts_head) {
			if(parts[parts_head].enabled) {
				if(parts[parts_head].clothes != null) {
					parts[parts_head].clothes.CustomSortingLayer(layer);
				}
			}
		}
	}

	/// <summary>
	/// Moves the character straight to a purpose's node without walking. For Cooking, the main dog
	/// goes to the fixed point (0, -0.3) and others to a kitchen node. Buy and plate purposes, and
	/// waiting customers heading for the exit in a field, also claim their node; the field versions
	/// switch to the field territories first.
	/// </summary>
	public void SetPurposePos(Target.Purpose purpose, Route.SpecificID _id = Route.SpecificID.None) {
		if(purpose == Target.Purpose.Cooking) {
			if(id == data.main_id) {
				Utils.SetPosition(transform, new Vector2(0, -0.3f));
			} else {
				SetTerritory(m.GetTerritory(Territory.Type.WagonCooking));
				RouteNode next_node = GetPurposePos(purpose, _id);
				Utils.SetPosition(transform, next_node.GetPos(null));
				next_node.Use(this);
			}
		} else if(purpose == Target.Purpose.CrepeBuy_1 || purpose == Target.Purpose.CrepeBuy_2 || purpose == Target.Purpose.CrepeBuy_3) {
			FieldCooking field	= m.GetComponent<FieldCooking>();
			if(field != null) {
				SetTerritory(m.GetTerritory(Territory.Type.FieldOutside));
				RouteNode next_node = GetPurposePos(purpose, _id);
				Utils.SetPosition(transform, next_node.GetPos(null));
				next_node.Use(this);
				this.node = next_node;
			} else {
				SetTerritory(m.GetTerritory(Territory.Type.Outside));
				RouteNode next_node	= GetPurposePos(purpose, _id);
				Utils.SetPosition(transform, next_node.GetPos(null));
				SetDir(next_node.CharacterDir(purpose, this));
				SetGraphics();
				next_node.Use(this);
				this.node = next_node;
			}
		} else if((purpose == Target.Purpose.CustomerEnter) && (CustomerManager.GetCustomer(data.main_area, customer_id).state >= Data.StoreData.Customer.eState.WAIT_PURCHASE_1) && (CustomerManager.GetCustomer(data.main_area, customer_id).state <= Data.StoreData.Customer.eState.WAIT_PURCHASE_3)) {
			FieldCooking field	= m.GetComponent<FieldCooking>();
			if(field != null) {
				SetTerritory(m.GetTerritory(Territory.Type.FieldOutside));
				RouteNode next_node = GetPurposePos(purpose, _id);
				Utils.SetPosition(transform, next_node.GetPos(null));
				next_node.Use(this);
			}
		} else {
			// A cooking worker going to a plate in a field switches to that plate's territory and
			// claims the node. Any other purpose just takes the node's position.
			if(data.worker[id].state == ParttimeManager.eState.COOKING) {
				if(purpose == Target.Purpose.Plate_1 || purpose == Target.Purpose.Plate_2 || purpose == Target.Purpose.Plate_3) {
					FieldCooking field	= m.GetComponent<FieldCooking>();
					if(field != null) {
						if(purpose == Target.Purpose.Plate_1) {
							SetTerritory(m.GetTerritory(Territory.Type.Plate_1));
						} else if(purpose == Target.Purpose.Plate_2) {
							SetTerritory(m.GetTerritory(Territory.Type.Plate_2));
						} else if(purpose == Target.Purpose.Plate_3) {
							SetTerritory(m.GetTerritory(Territory.Type.Plate_3));
						}
					}
					RouteNode next_node = GetPurposePos(purpose, _id);
					Utils.SetPosition(transform, next_node.GetPos(null));
					next_node.Use(this);
					this.node = next_node;
				} else {
					Utils.SetPosition(transform, GetPurposePos(purpose, _id).GetPos(null));
				}
			}else {
				Utils.SetPosition(transform, GetPurposePos(purpose, _id).GetPos(null));
			}
		}
	}

	public Vector2 GetNodePos(Target.Purpose purpose, Route.SpecificID id = Route.SpecificID.None) {
		RouteNode next_node	= GetPurposePos(purpose, id);
		return next_node.GetPos(null);
	}

	/// <summary>
	/// Resolves a purpose to its node by following the route chain across territories, up to 100
	/// hops. A gateway moves on into the connected territory; a relay moves on to the gateway it
	/// pairs with the previous one. Each hop calls SetTerritory, so the character's territory
	/// membership changes even though its position does not.
	/// </summary>
	public RouteNode GetPurposePos(Target.Purpose purpose, Route.SpecificID _id = Route.SpecificID.None) {
		RouteGateway gateway	= null;
		for(int limit = 0; limit < 100; ++limit) {
			Route route	= territory.GetRoute(purpose, _id, transform.localPosition);
			if(route == null) {
				Utils.Log("route null" + id + "//////" + purpose);
			}
			if(route.type == Route.Type.Node) {
				return (RouteNode)route;
			}
			if(route.type == Route.Type.Gateway) {
				gateway		= (RouteGateway)route;
				SetTerritory(gateway.ConnectGateway().territory);
			} else if(route.type == Route.Type.Relay) {
				RouteRelay relay			= (RouteRelay)route;
				gateway		= relay.GetGateway(gateway);
				SetTerritory(gateway.territory);
			}
		}
		Utils.Error("SetPurposePose no route: " + purpose);
		return null;
	}

	/// <summary>
	/// In the store only, a held present becomes a box placed at the character's position.
	/// </summary>
	private void DropPresentBox() {
		if((m.scene_type == Manager.SceneType.Store) && HasItem(Item.Type.Present)) {
			ReleaseItem(Item.Type.Present);
			SetGraphics();
			m.SetPresentBox(transform.localPosition, territory);
		}
	}

	/// <summary>
	/// What a tap does depends on the open field. In the jobs field or with no field, tapping a dog
	/// toggles its status panel: MainStatus for the main dog, Status for any other id. The main dog
	/// also drops its present. In the flyers field, other characters are reported to the field. In
	/// furniture or clothes fields, tapping a delivering cat accepts the box. The head clothes
	/// check after these runs in every mode.
	/// </summary>
	virtual protected void OnTouch(TouchEvent touch) {
		if((FurnitureController.IsMakeover() == false) && !DigManager.IsDigMode()){
			Field field	= UI.GetField();
			if(field == null || field.type == Field.Type.Jobs) {
				if(type == Type.Dog) {
					Sound.PlaySe(Sound.SeType.Character_Touch);
					if(id == m.data.main_id) {
						if(UI.CurrentUIBottomContents() == UIBottomContents.Type.MainStatus) {
							UI.ChgUIBottomContents(UIBottomContents.Type.Controller);
						} else {
							UI.ChgUIBottomContents(UIBottomContents.Type.MainStatus, id);
						}
						DropPresentBox();
					} else {
						if(UI.CurrentUIBottomContents() == UIBottomContents.Type.Status && UI.CurrentUIBottomContentsDogID() == id) {
							UI.ChgUIBottomContents(UIBottomContents.Type.Controller);
						} else {
							UI.ChgUIBottomContents(UIBottomContents.Type.Status, id);
						}
					}
				}
			} else if(field.type == Field.Type.Flyers) {
				if(((type != Type.Dog) || (id != m.data.main_id))) {		// 自身を除く
					(field as FieldFlyer).OnTouchCustomer(this);
				}
			} else if(field.type == Field.Type.Furniture || field.type == Field.Type.Clothes) {
				if(type == Type.Cat) {
					if(state == State.DeliveryArrive) {
						(field as FieldFurniture).AcceptDeliveryBox();
					}
				}
			}
		}
		// add flip knight area 
		if(data.worker[id].clothes.head == 25) {
			if(dir != Dir.Up) {
				ClothesHead cloth_head = (ClothesHead)parts[(int)CharacterParts.Parts.ClothesHead].clothes;
				if(cloth_head != null) {
					cloth_head.ChgKnightMask(dir);
				}
			}
		}
	}

	/// <summary>
	/// Returns the item of this type if already held. Otherwise it creates one in the current pose
	/// and facing, tells it the current territory, and starts the engine sound for bikes. Callers
	/// can chain SetCrepeType and similar calls without checking for duplicates.
	/// </summary>
	public Item AddItem(Item.Type type) {
		Item item			= items.Find(new System.Predicate<Item>(a => a.type == type));
		if(item == null) {
			item			= Item.Create(m, type, this);
			item.Set(pose, dir);
			item.TerritoryChanged(territory, null);
			items.Add(item);
			StartItemSound(item, type);
		}
		return item;
	}

	/// <summary>
	/// In a field scene the item also gets the field's mask, the cooking variant in the cooking
	/// field.
	/// </summary>
	public Item AddItemWithMask(Item.Type type) {
		Item item	= AddItem(type);
		if(m.scene_type == Manager.SceneType.Field) {
			if((m as Field).type == Field.Type.Cooking) {
				(item as Item).FieldCookingMask();
			} else {
				(item as Item).FieldMask();
			}
		}
		return item;
	}

	/// <summary>
	/// Removes at most one item of the type, stopping its sound before releasing it. Does nothing
	/// if no such item is held.
	/// </summary>
	public void ReleaseItem(Item.Type item_type) {
		if(items.Count > 0) {
			Item item			= items.Find(new System.Predicate<Item>(a => a.type == item_type));
			if(item != null) {
				StopItemSound(item, item_type);
				items.Remove(item);
				item.Release();
			}
		}
	}

	/// <summary>
	/// Releases every item, iterating backwards so RemoveAt keeps the remaining indices valid.
	/// </summary>
	public void ReleaseItem() {
		for(int i = items.Count-1; i >= 0; --i) {
			StopItemSound(items[i], items[i].type);
	        items[i].Release();
			items.RemoveAt(i);
	    }
	}

	public bool HasItem(Item.Type item_type) {
		return (items.Count > 0) && (items.Find(new System.Predicate<Item>(a => a.type == item_type)) != null);
	}

	/// <summary>
	/// Returns the first bike type held, or None.
	/// </summary>
	public Item.Type HasVehicleItem() {
		if(items.Count == 0) {
			return Item.Type.None;
		}
		Item item	= items.Find(new System.Predicate<Item>(a => ((a.type == Item.Type.DeliveryBike) || (a.type == Item.Type.CateringBike))));
		return item != null ? item.type : Item.Type.None;
	}

	/// <summary>
	/// Bikes play a looping engine sound on a SoundUnit that is added to the item the first time it
	/// is needed.
	/// </summary>
	private void StartItemSound(Item item, Item.Type type) {
		if((type == Item.Type.DeliveryBike) || type == Item.Type.CateringBike) {
			CreateItemSound(item, Sound.Type.SE);
			item.sound.Play(Sound.SeType.Bike, true);
		}
	}

	private void StopItemSound(Item item, Item.Type type) {
		if((type == Item.Type.DeliveryBike) || type == Item.Type.CateringBike) {
			if(item.sound != null) {
				item.sound.Stop();
			}
		}
	}

	private void CreateItemSound(Item item, Sound.Type type) {
		if(item.sound == null) {
			item.sound				= item.gameObject.AddComponent<SoundUnit>();
			item.sound.audio_type	= type;
		}
	}

	/// <summary>
	/// Moves at most speed units toward pos and reports arrival within 0.01. With speed 0.01, a
	/// step can land exactly on pos.
	/// </summary>
	private bool MoveTowards(Vector2 pos, float speed) {
		Utils.SetPosition(transform, Vector2.MoveTowards(transform.localPosition, pos, speed) );
		return (Vector2.Distance(transform.localPosition, pos) <= 0.01f );
	}

	/// <summary>
	/// The character is redrawn only when the facing actually changes, so the animation does not
	/// restart at every waypoint.
	/// </summary>
	private void SetMoveNext(){
		//次の目的地点に向けて方向転換
		if(target.RouteCount() > 0) {
			Dir next_dir	= Entity.GetDir(transform.localPosition, target.Route(0));
			if( dir != next_dir ) {
				SetDir(next_dir, contents);
				SetGraphics();
			}
		}
	}

	public Target.Purpose GetPurpose() {
		return target.purpose;
	}
	
	/// <summary>
	/// WaitTrigger and Fire bracket the arrival wait that OnCateringArrive and OnDeliveryArrive
	/// read.
	/// </summary>
	public void WaitTrigger() {
		trigger	= true;
	}

	public void Fire() {
		trigger	= false;
	}

	public void SetExpireTime(float value) {
		expire_time = value;
	}

	/// <summary>
	/// Adds frame time and returns true once it reaches expire_time, then restarts from 0, dropping
	/// any overshoot. A negative expire_time never fires, which is how the puzzle waits hold still.
	/// Calling it twice in one frame advances the timer twice.
	/// </summary>
	private bool IsTimePassed() {
		if(expire_time >= 0.0f) {
			elapsed_time	+= UnityEngine.Time.deltaTime;
			if(elapsed_time >= expire_time)
			{
				elapsed_time	= 0.0f;
				return true;
			}
		}
		return false;
	}

	public void SetType(Type type, int id) {
		this.type	= type;
		this.id		= id;
	}

	/// <summary>
	/// Before a customer in the cooking field heads to the counter, it shows a customer greeting
	/// kept for 10 seconds. This is skipped when a speech or feel is already up.
	/// </summary>
	static private void PrepareSetOrder(Character character) {
		if(character.m.scene_type == Manager.SceneType.Field) {
			Field field	= UI.GetField();
			if((field != null) && (field.type == Field.Type.Cooking)) {
				if((character.speech == null) && character.feel == null) {
					character.SetGreetingSpeech(true);
					character.speech.SetExpireTime(10.0f);
				}
			}
		}
	}

	/// <summary>
	/// On arrival at a purchase slot, the customer record moves from GO_PURCHASE_n to
	/// WAIT_PURCHASE_n and the area's order type is drawn. The popular crepe and/or drink are
	/// stored as the request: CREPE stores only food, DRINK only a drink, SET both, and the other
	/// is NONE or None. In the cooking field the field shows the order feel and any speech is
	/// removed; elsewhere a greeting shows.
	/// </summary>
	static private void EventSetOrder(Character character) {
		if(CustomerManager.GetCustomer(character.data.main_area, character.customer_id).state == Data.StoreData.Customer.eState.GO_PURCHASE_1) {
			character.data.SetState(character.data.main_area, character.customer_id, Data.StoreData.Customer.eState.WAIT_PURCHASE_1);
		} else if(CustomerManager.GetCustomer(character.data.main_area, character.customer_id).state == Data.StoreData.Customer.eState.GO_PURCHASE_2) {
			character.data.SetState(character.data.main_area, character.customer_id, Data.StoreData.Customer.eState.WAIT_PURCHASE_2);
		} else if(CustomerManager.GetCustomer(character.data.main_area, character.customer_id).state == Data.StoreData.Customer.eState.GO_PURCHASE_3) {
			character.data.SetState(character.data.main_area, character.customer_id, Data.StoreData.Customer.eState.WAIT_PURCHASE_3);
		}
		CustomerManager.eOrder order			= CustomerManager.GetOrder(character.data.main_area);
		Data.eFoodType setCrepeType = Data.eFoodType.NONE;
		Data.DrinkType setDrinkType = Data.DrinkType.None;
		if(order == CustomerManager.eOrder.SET || order == CustomerManager.eOrder.CREPE) {
			setCrepeType		= CustomerManager.GetPopularFood(character.data.main_area);
		}
		if(order == CustomerManager.eOrder.SET || order == CustomerManager.eOrder.DRINK) {
			setDrinkType		= CustomerManager.GetPupularDrink(character.data.main_area);
		}
		character.data.SetRequestFood(character.data.main_area, character.customer_id, setCrepeType);
		character.data.SetRequestDrink(character.data.main_area, character.customer_id, setDrinkType);

		FieldCooking field		= UI.GetField() as FieldCooking;
		if(field != null) {
			field.SetFeel(character);
			if((character.m.scene_type == Manager.SceneType.Field) && (character.speech != null)) {
				character.RemoveSpeech();
			}
		} else {
			character.SetGreetingSpeech(true);
		}
	}

	/// <summary>
	/// In the store the worker is marked COOKING and sent idling with purpose None. If the cooking
	/// field is open, the store copy is hidden and a field copy is added through
	/// Manager.AddCharacter. In a field scene the character drops its items and the cooking field
	/// handles the arrival.
	/// </summary>
	static private void EventSetKitchen(Character character) {
		Manager.SceneType type	= character.m.scene_type;
		if(type == Manager.SceneType.Store) {
			ParttimeManager.SetState(character.id, ParttimeManager.eState.COOKING);
			character.SetPurpose(Target.Purpose.None, Route.SpecificID.None);

			Field field	= UI.GetField() as Field;
			if(field != null) {
				if(field.type == Field.Type.Cooking)
				{
					character.SetEnabled(false);

					Manager.AddCharacter(Character.Type.Dog, character.id, Target.Purpose.Cooking);
				}
				return;
			}
		} else if(type == Manager.SceneType.Field) {
			character.ReleaseItem();
			Field field	= UI.GetField() as Field;
			if(field != null && field.type == Field.Type.Cooking) {
				(field as FieldCooking).ArriveAtCooking(character);
			} else if(field != null) {
				Utils.Log("not Cooking Field: " + field.type + " " + character.name);
			}
		}
	}

	/// <summary>
	/// The store side works like the kitchen: the worker idles, then a field copy is added if the
	/// cooking field is open, otherwise it is marked COOKING. In a field scene, workers carrying a
	/// gift crepe or drink report at the plate, workers on a crepe break are left alone, and all
	/// others become COOKING.
	/// </summary>
	static private void EventSetPlate(Character character) {
		Manager.SceneType type	= character.m.scene_type;
		if(type == Manager.SceneType.Store) {
			character.SetPurpose(Target.Purpose.None, Route.SpecificID.None);

			FieldCooking field	= UI.GetField() as FieldCooking;
			if(field != null) {
				field._addCharacter(Character.Type.Dog, character.id, Target.Purpose.Cooking);
			} else {
				ParttimeManager.SetState(character.id, ParttimeManager.eState.COOKING);
			}
		} else if(type == Manager.SceneType.Field) {
			FieldCooking field	= UI.GetField() as FieldCooking;
			if(character.data.worker[character.id].state == ParttimeManager.eState.GIFT_CREPE || character.data.worker[character.id].state == ParttimeManager.eState.GIFT_DRINK)
			{
				field.ArriveAtPlate(character);
			}
			else if(character.data.worker[character.id].state == ParttimeManager.eState.CREPE_EATING)
			{
				return;
			}
			else
				ParttimeManager.SetState(character.id, ParttimeManager.eState.COOKING);
		}
	}

	/// <summary>
	/// Arrival callbacks that only record the part-timer state for the shower, and for the bed
	/// below.
	/// </summary>
	static private void EventSetShower(Character character) {
		ParttimeManager.SetState(character.id, ParttimeManager.eState.SHOWER);
	}

	static private void EventSetBed(Character character) {
		ParttimeManager.SetState(character.id, ParttimeManager.eState.SLEEPING);
	}

	/// <summary>
	/// Marks the customer's record as waiting in the queue.
	/// </summary>
	static private void EventSetProcession(Character character) {
		character.data.SetState(character.data.main_area, character.customer_id, Data.StoreData.Customer.eState.WAIT_PROCESSION);
	}

	static private void EventSetCrepeEating(Character character) {
		character.SetPurpose(Target.Purpose.None, Route.SpecificID.None);
	}

	/// <summary>
	/// At the exit in the store, the customer's eating entry and record are deleted and the manager
	/// removes the customer. In a field scene the cooking field handles the exit.
	/// </summary>
	static private void EventSetCustomerEnter(Character character) {
		if(character.m.scene_type == Manager.SceneType.Store) {
			character.data.DeleteEatingCustomer((int)character.data.main_area, character.customer_id);
			character.data.ClearCustomerData(character.data.main_area, character.customer_id);
			character.m.RemoveCustomer(character.customer_id);
		} else if(character.m.scene_type == Manager.SceneType.Field) {
			FieldCooking field	= UI.GetField() as FieldCooking;
			if(field!= null) {
				field.ArriveAtcustomerExit(character);
			}
		}
	}

	/// <summary>
	/// Return to the wagon in the store: a remark if coming back with a basket or flyers, then
	/// items are dropped. Part-timers show a fridge balloon when any harvest slot holds food and
	/// hand the harvest to the fridge. Then, by worker state, idle workers get a new job, hungry
	/// ones phone for catering and sleepy ones go to bed. In the villa the character leaves its
	/// territory and the manager's dog list and is destroyed.
	/// </summary>
	static private void EventSetWagon(Character character) {
		if(character.m.scene_type == Manager.SceneType.Store) {
			// ChangeTalk
			if(character.items.FindIndex(new System.Predicate<Item>((Item a) => { return ((a.type == Item.Type.Basket) || (a.type == Item.Type.Flyers)); })) != -1) {
				character.SetCameBackSpeech();
			}

			character.ReleaseItem();
			if(character.id != character.data.main_id) {	// is Parttimer ?
				Data data	= character.m.data;
				// Only one balloon is made, for the first harvest slot that holds food, and it is
				// given the whole harvest list.
				for(int h = 0; h < data.worker[character.id].harvest.Count; ++h) {
					if(data.worker[character.id].harvest[h] != Data.eFoodType.NONE) {
							Common.FridgeBalloon balloon	= Common.FridgeBalloon.Create(character.transform, new Vector2(0.02f, 0.25f), data.worker[character.id].harvest);
							Sound.PlaySe(Sound.SeType.Swing);
							balloon.SetOrderInLayer(character.m.last_order_in_layer + 1);
						break;
					}
				}
				ParttimeManager.HarvestPassRefrigerator(character.data.main_area, character.id);
			}
			if(character.worker.state == ParttimeManager.eState.NONE) {
				if(!character.data.worker[character.id].preparing) {
					character.ResetParttimerAction(character.id);
					// worker.state is read again after ResetParttimerAction to see whether a job
					// was actually assigned. If none was and food is empty, the empty-fridge
					// balloon shows.
					if((character.worker.state == ParttimeManager.eState.NONE) && ParttimeManager.IsFreeBecauseFoodEmpty(character.data.main_area, character.id)) {
						Common.FridgeBalloon.CreateEmpty(character.transform, new Vector2(0.02f, 0.25f)).SetOrderInLayer(character.m.last_order_in_layer + 1);
					}
				}
			} else if(character.worker.state == ParttimeManager.eState.HUNGRY) {
				if(Services.RequestCatering(character)) {
					character.AddItem(Item.Type.Telephone);
					ParttimeManager.SetState(character.id, ParttimeManager.eState.WAIT_CATERING);
				}
			} else if(character.worker.state == ParttimeManager.eState.SLEEPY) {
				if(!character.SetPurpose(Target.Purpose.Sleep, Route.SpecificID.None)) {
					character.SetTemporaryNode(Target.Purpose.Sleep);
				}
			}
		} else if(character.m.scene_type == Manager.SceneType.Villa) {
			character.data.SetState(character.id, ParttimeManager.eState.NONE);
			character.territory.RemoveCharacter(character);
			character.m.dogs.Remove(character as Character);
			Destroy(character.gameObject);
			character = null;
		}
	}

	/// <summary>
	/// General harvest arrival. In the store it maps GO_FARM_x to FARM_x; in a field it maps the
	/// current harvest purpose. The per-fruit callbacks below each do the same for a single fruit.
	/// </summary>
	static private void EventSetHarvest(Character character) {
		if(character.m.scene_type == Manager.SceneType.Store) {
			character.SetEnabled(false);
			ParttimeManager.eState state = character.data.worker[character.id].state;
			if(state == ParttimeManager.eState.GO_FARM_STRAWBERRY) {
				ParttimeManager.SetState(character.id, ParttimeManager.eState.FARM_STRAWBERRY);
			} else if(state == ParttimeManager.eState.GO_FARM_BANANA) {
				ParttimeManager.SetState(character.id, ParttimeManager.eState.FARM_BANANA);
			} else if(state == ParttimeManager.eState.GO_FARM_GRAPE) {
				ParttimeManager.SetState(character.id, ParttimeManager.eState.FARM_GRAPE);
			} else if(state == ParttimeManager.eState.GO_FARM_FISH) {
				ParttimeManager.SetState(character.id, ParttimeManager.eState.FARM_FISH);
			} else if(state == ParttimeManager.eState.GO_FARM_MUSHROOM) {
				ParttimeManager.SetState(character.id, ParttimeManager.eState.FARM_MUSHROOM);
			}
			Field field	= UI.GetField();
			if((field != null) && (field.type == Field.Type.HarvestStrawberry)) {
				Manager.AddCharacter(Character.Type.Dog, character.id, Target.Purpose.HarvestStrawberry);
			} else if((field != null) && (field.type == Field.Type.HarvestBanana)) {
				Manager.AddCharacter(Character.Type.Dog, character.id, Target.Purpose.HarvestBanana);
			} else if((field != null) && (field.type == Field.Type.HarvestGrape)) {
				Manager.AddCharacter(Character.Type.Dog, character.id, Target.Purpose.HarvestGrape);
			} else if((field != null) && (field.type == Field.Type.HarvestFish)) {
				Manager.AddCharacter(Character.Type.Dog, character.id, Target.Purpose.HarvestFish);
			} else if((field != null) && (field.type == Field.Type.HarvestMushroom)) {
				Manager.AddCharacter(Character.Type.Dog, character.id, Target.Purpose.HarvestMushroom);
			}
		} else if(character.m.scene_type == Manager.SceneType.Field) {
			Utils.Log("GoOtherFarm = " + character.GetPurpose());
			if(character.GetPurpose() == Target.Purpose.HarvestStrawberry) {
				ParttimeManager.SetState(character.id, ParttimeManager.eState.FARM_STRAWBERRY);
			} else if(character.GetPurpose() == Target.Purpose.HarvestBanana) {
				ParttimeManager.SetState(character.id, ParttimeManager.eState.FARM_BANANA);
			} else if(character.GetPurpose() == Target.Purpose.HarvestGrape) {
				ParttimeManager.SetState(character.id, ParttimeManager.eState.FARM_GRAPE);
			} else if(character.GetPurpose() == Target.Purpose.HarvestFish) {
				ParttimeManager.SetState(character.id, ParttimeManager.eState.FARM_FISH);
			} else if(character.GetPurpose() == Target.Purpose.HarvestMushroom) {
				ParttimeManager.SetState(character.id, ParttimeManager.eState.FARM_MUSHROOM);
			}

			FieldHarvest field	= UI.GetField() as FieldHarvest;
			field.GoOtherFarm(character);
		}
	}

	/// <summary>
	/// In the store the dog is hidden, marked FARM_STRAWBERRY and, if the strawberry field is open,
	/// given a field copy. In a field scene the state is set and the harvest field sends the dog to
	/// another farm. The banana, grape, fish and mushroom callbacks below follow the same pattern.
	/// </summary>
	static private void EventSetHarvestStrawberry(Character character) {
		if(character.m.scene_type == Manager.SceneType.Store) {
			character.SetEnabled(false);
			ParttimeManager.SetState(character.id, ParttimeManager.eState.FARM_STRAWBERRY);
			Field field	= UI.GetField();
			if((field != null) && (field.type == Field.Type.HarvestStrawberry)) {
				Manager.AddCharacter(Character.Type.Dog, character.id, Target.Purpose.HarvestStrawberry);
			}
		} else if(character.m.scene_type == Manager.SceneType.Field) {
			ParttimeManager.SetState(character.id, ParttimeManager.eState.FARM_STRAWBERRY);
			FieldHarvest field	= UI.GetField() as FieldHarvest;
			field.GoOtherFarm(character);
		}

	}

	static private void EventSetHarvestBanana(Character character) {
		if(character.m.scene_type == Manager.SceneType.Store) {
			character.SetEnabled(false);
			ParttimeManager.SetState(character.id, ParttimeManager.eState.FARM_BANANA);
			Field field	= UI.GetField();
			if((field != null) && (field.type == Field.Type.HarvestBanana)) {
				Manager.AddCharacter(Character.Type.Dog, character.id, Target.Purpose.HarvestBanana);
			}
		} else if(character.m.scene_type == Manager.SceneType.Field) {
			ParttimeManager.SetState(character.id, ParttimeManager.eState.FARM_BANANA);
			FieldHarvest field	= UI.GetField() as FieldHarvest;
			field.GoOtherFarm(character);
		}
	}

	static private void EventSetHarvestGrape(Character character) {
		if(character.m.scene_type == Manager.SceneType.Store) {
			character.SetEnabled(false);
			ParttimeManager.SetState(character.id, ParttimeManager.eState.FARM_GRAPE);
			Field field	= UI.GetField();
			if((field != null) && (field.type == Field.Type.HarvestGrape)) {
				Manager.AddCharacter(Character.Type.Dog, character.id, Target.Purpose.HarvestGrape);
			}
		} else if(character.m.scene_type == Manager.SceneType.Field) {
			ParttimeManager.SetState(character.id, ParttimeManager.eState.FARM_GRAPE);
			FieldHarvest field	= UI.GetField() as FieldHarvest;
			field.GoOtherFarm(character);
		}
	}

	static private void EventSetHarvestFish(Character character) {
		if(character.m.scene_type == Manager.SceneType.Store) {
			character.SetEnabled(false);
			ParttimeManager.SetState(character.id, ParttimeManager.eState.FARM_FISH);
			Field field	= UI.GetField();
			if((field != null) && (field.type == Field.Type.HarvestFish)) {
				Manager.AddCharacter(Character.Type.Dog, character.id, Target.Purpose.HarvestFish);
			}
		} else if(character.m.scene_type == Manager.SceneType.Field) {
			ParttimeManager.SetState(character.id, ParttimeManager.eState.FARM_FISH);
			FieldHarvest field	= UI.GetField() as FieldHarvest;
			field.GoOtherFarm(character);
		}
	}

	static private void EventSetHarvestMushroom(Character character) {
		if(character.m.scene_type == Manager.SceneType.Store) {
			character.SetEnabled(false);
			ParttimeManager.SetState(character.id, ParttimeManager.eState.FARM_MUSHROOM);
			Field field	= UI.GetField();
			if((field != null) && (field.type == Field.Type.HarvestMushroom)) {
				Manager.AddCharacter(Character.Type.Dog, character.id, Target.Purpose.HarvestMushroom);
			}
		} else if(character.m.scene_type == Manager.SceneType.Field) {
			ParttimeManager.SetState(character.id, ParttimeManager.eState.FARM_MUSHROOM);
			FieldHarvest field	= UI.GetField() as FieldHarvest;
			field.GoOtherFarm(character);
		}
	}

	/// <summary>
	/// Lets the harvest field handle a character reaching its exit, if a harvest field is open.
	/// </summary>
	static private void EventSetExitHarvest(Character character) {
		FieldHarvest field	= UI.GetField() as FieldHarvest;
		if(field != null) {
			field.ArrivedExitHarvest(character);
		}
	}

	/// <summary>
	/// Parks the catering bike as a Services object at the current position, facing and territory
	/// id, and removes the bike and basket items. The rider is moved down by the collider height so
	/// it stands off the parked bike.
	/// </summary>
	public void CateringBikeOff() {																				//!< for catering team
		Services.SetCateringBike(transform.localPosition, dir, territory.id);
		ReleaseItem(Item.Type.CateringBike);
		ReleaseItem(Item.Type.CateringBasket);
		Vector2 pos	= transform.localPosition;
		Utils.SetPosition(transform, new Vector2(pos.x, pos.y - region.collider.size.y));
	}

	/// <summary>
	/// At the bike drop point the rider parks, picks up the food and walks to the catering arrival
	/// spot.
	/// </summary>
	static public void EventCateringBikeOff(Character character) {
		character.CateringBikeOff();

		character.AddItem(Item.Type.Catering);
		character.SetPurpose(Target.Purpose.CateringArrive, Route.SpecificID.None);
	}

	/// <summary>
	/// Remounting sets safety_pos to where the bike stood, removes the parked bike, turns it back
	/// into items and starts the trip to the delivery start point.
	/// </summary>
	static private void EventCateringBikeOn(Character character) {
		character.safety_pos	= Services.CateringBikePos();
		Services.RemoveCateringBike();
		character.AddItem(Item.Type.CateringBike);
		character.AddItem(Item.Type.CateringBasket);
		character.SetPurpose(Target.Purpose.CateringDeliveryStart, Route.SpecificID.None);
	}

	/// <summary>
	/// At the start point the trip is finished as a delivery if this character is the delivery
	/// driver, otherwise as catering.
	/// </summary>
	static private void EventCateringFinished(Character character) {
		if(character == Services.DeliveryDriver()) {
			Services.FinishedDelivery();
		} else	{
			Services.FinishedCatering();
		}
	}

	/// <summary>
	/// Mounts a parked bike from its furniture spot. Furniture id 0 takes the catering bike and id
	/// 1 the delivery bike, judging by which Services bike each branch removes. The items get the
	/// field mask when in a field.
	/// </summary>
	static private void EventBikeOn(Character character) {
		if(character.furniture_spot != null) {
			character.ReleaseItem();
			if(character.furniture_spot.furniture.id == 0) {
				character.safety_pos	= Services.CateringBikePos();
				Services.RemoveCateringBike();
				character.AddItemWithMask(Item.Type.CateringBike);
				character.AddItemWithMask(Item.Type.CateringBasket);
			} else if(character.furniture_spot.furniture.id == 1) {
				character.safety_pos	= Services.DeliveryBikePos();
				Services.RemoveDeliveryBike();
				character.AddItemWithMask(Item.Type.DeliveryBike);
				character.AddItemWithMask(Item.Type.DeliveryBasket);
			}
		}
	}

	/// <summary>
	/// Delivery counterpart of CateringBikeOff: parks the delivery bike and steps the rider down by
	/// the collider height.
	/// </summary>
	public void DeliveryBikeOff() {								//!< for Delivery team
		Services.SetDeliveryBike(transform.localPosition, dir, territory.id);
		ReleaseItem(Item.Type.DeliveryBike);
		ReleaseItem(Item.Type.DeliveryBasket);
		Vector2 pos	= transform.localPosition;
		Utils.SetPosition(transform, new Vector2(pos.x, pos.y - region.collider.size.y));
	}

	/// <summary>
	/// At the drop point the rider parks, picks up a masked delivery box and walks to the delivery
	/// arrival spot.
	/// </summary>
	static private void EventDeliveryBikeOff(Character character) {
		character.DeliveryBikeOff();
		Item item	= character.AddItem(Item.Type.DeliveryBox);
		item.FieldMask();
		character.SetPurpose(Target.Purpose.DeliveryArrive, Route.SpecificID.None);
	}

	/// <summary>
	/// Remounts the delivery bike as masked items, with safety_pos at the old bike position, then
	/// heads to the start point.
	/// </summary>
	static private void EventDeliveryBikeOn(Character character) {
		character.safety_pos	= Services.DeliveryBikePos();
		Services.RemoveDeliveryBike();
		Item item				= character.AddItem(Item.Type.DeliveryBike);
		item.FieldMask();
		item	= character.AddItem(Item.Type.DeliveryBasket);
		item.FieldMask();
		character.SetPurpose(Target.Purpose.CateringDeliveryStart, Route.SpecificID.None);
	}

	static private void EventDeliveryFinished(Character character) {
		Services.FinishedCatering();
	}

	/// <summary>
	/// In the store, a worker in GO_FLYER is hidden and switched to FLYER, and gets a field copy if
	/// the flyers field is open; any other worker is sent back to the wagon. In a field scene the
	/// flyer field handles the arrival.
	/// </summary>
	static private void EventSetFlyers(Character character) {
		Manager.SceneType type	= character.m.scene_type;
		if(type == Manager.SceneType.Store) {
			if(character.data.worker[character.id].state == ParttimeManager.eState.GO_FLYER) {
				character.SetEnabled(false);
				ParttimeManager.SetState(character.id, ParttimeManager.eState.FLYER);
				Field field	= UI.GetField();
				if((field != null) && (field.type == Field.Type.Flyers)) {
					Manager.AddCharacter(Character.Type.Dog, character.id, Target.Purpose.Flyers);
				}
			} else {
				character.SetPurpose(Target.Purpose.Wagon, Route.SpecificID.None);
			}
		} else if(type == Manager.SceneType.Field) {
			FieldFlyer field	= UI.GetField() as FieldFlyer;
			if(field != null) {
				field.ArriveAtFlyers(character);
			}
		}
	}

	static private void EventFlyerGate(Character character) {
		FieldFlyer field	= UI.GetField() as FieldFlyer;
		if(field != null) {
			field.ArriveAtGate(character.customer_id);
		}
	}

	/// <summary>
	/// Workers stationed at a flyer point face down in the idle pose.
	/// </summary>
	static private void EventSetFlyerPoint(Character character) {
		if(character.data.worker[character.id].state == ParttimeManager.eState.STAY_FLYER) {
			character.SetDir(Entity.Dir.Down);
			character.SetPose(CharacterParts.Pose.Stay_1);
			character.SetGraphics();
		}
	}

	/// <summary>
	/// The Chase arrival is handed to whatever component registered event_chase; nothing happens if
	/// none did.
	/// </summary>
	static private void EventChase(Character character) {
		if(character.event_chase != null) {
			character.event_chase();
		}
	}

	public void RegistEventChase(UnityEngine.Events.UnityAction action) {
		event_chase	= action;
	}

	public void RemoveEventChase() {
		event_chase	= null;
	}

	/// <summary>
	/// Prepare callbacks run before setting off (see _setPurpose). In the store this one swaps the
	/// held items for flyers.
	/// </summary>
	static private void PrepareSetFlyers(Character character) {			// for Flyer Team
		if(character.m.scene_type == Manager.SceneType.Store) {
			character.ReleaseItem();
			character.AddItem(Item.Type.Flyers);
		}
	}

	/// <summary>
	/// The beater is handed over only when the cooking field is not open and the worker does not
	/// stay in the field.
	/// </summary>
	static private void PrepareSetKitchen(Character character) {		// for Cooking Team
		FieldCooking f	= UI.GetField() as FieldCooking;

		if(f == null && !ParttimeManager.IsStayField(character.id))
		{
			character.ReleaseItem();
			character.AddItem(Item.Type.CookingBeater);
		}
	}

	static private void PrepareSetHarvest(Character character) {			// for Harvest Team
		if(character.m.scene_type == Manager.SceneType.Store) {
			character.ReleaseItem();
			character.AddItem(Item.Type.Basket);
		}
	}

	static private void PrepareSetVilla(Character character) {			// for Villa Team
		character.ReleaseItem();
	}

	/// <summary>
	/// In the store the wine item is put away, the state cleared and the dog hidden. In the villa
	/// the state is cleared and an idle worker picks a new action.
	/// </summary>
	static private void EventSetVilla(Character character) {
		if(character.m.scene_type == Manager.SceneType.Store) {
			character.ReleaseItem(Item.Type.Wine);
			character.data.SetState(character.id, ParttimeManager.eState.NONE);
			character.SetEnabled(false);
		} else if(character.m.scene_type == Manager.SceneType.Villa) {
			character.data.SetState(character.id, ParttimeManager.eState.NONE);
			if(character.worker.state == ParttimeManager.eState.NONE) {
				character.ResetParttimerAction(character.id);
			}
		}
	}

	/// <summary>
	/// Casts the manager to the furniture field, so this purpose is valid only in that scene; the
	/// tutorial callback below does the same for the tutorial field.
	/// </summary>
	static private void EventStoracte(Character character) {
		FieldFurniture field	= character.m as FieldFurniture;
		field.IntoTheStorage();
	}

	static private void EventTutorialFinished(Character character) {
		FieldTutorial field	= character.m as FieldTutorial;
		field.ArrivalPoint();
	}

	static private void EventSetTrash(Character character)
	{
		FieldCooking field	= UI.GetField() as FieldCooking;
		if(field != null) {
			field.ArriveTrash(character);
		}
	}

	/// <summary>
	/// Workers on a crepe break carry a crepe; everyone else carries a catering meal.
	/// </summary>
	static private void PrepareLunch(Character character) {
		if(character.data.worker[character.id].state == ParttimeManager.eState.CREPE_EATING) {
			character.AddItem(Item.Type.Crepe);
		}
		else
		{
			character.AddItem(Item.Type.Catering);
		}
	}

	/// <summary>
	/// Hands over the item for the last order. The specific crepe or drink type is applied only to
	/// non-dog characters.
	/// </summary>
	static private void PrepareCrepeEating(Character character) {
		if(character.last_order == CustomerManager.eOrder.CREPE) {
			Item item ;
			item = character.AddItem(Item.Type.Crepe);
			if(character.type != Type.Dog)
			{
				item.SetCrepeType(character.eating_crepe);
			}
		} else if(character.last_order == CustomerManager.eOrder.DRINK) {
			Item item;
			item = character.AddItem(Item.Type.Drink);
			if(character.type != Type.Dog)
			{
				item.SetDrinkType(character.drinking);
			}
		}
	}

	static private void PrepareChase(Character character) {
		if(character.prepare_chase != null) {
			character.prepare_chase();
		}
	}

	public void RegistPrepareChase(UnityEngine.Events.UnityAction action) {
		prepare_chase	= action;
	}

	public void RemovePrepareChase() {
		prepare_chase	= null;
	}

	/// <summary>
	/// Lookups into PurposeToUnit. Each indexes the dictionary directly by (int)purpose.
	/// </summary>
	static public State PurposeToState(Target.Purpose purpose) {
		return PurposeToUnit[(int)purpose].state;
	}

	static private int PurposeToExpire(Target.Purpose purpose) {
		return PurposeToUnit[(int)purpose].expire_time.Get();
	}

	static private int PurposeToTargetExpire(Target.Purpose purpose) {
		return PurposeToUnit[(int)purpose].target_expire;
	}

	static private int PurposeToRunProbability(Target.Purpose purpose) {
		return PurposeToUnit[(int)purpose].run_probability;
	}

	/// <summary>
	/// A node that lists the purpose supplies its own pose; otherwise the table pose is used.
	/// </summary>
	static private CharacterParts.Pose PurposeToPose(Target.Purpose purpose, RouteNode _node) {
		if(_node != null && _node.Contains( purpose, Route.SpecificID.None))
		{
			return _node.CharacterPose(purpose);
		}
		return PurposeToUnit[(int)purpose].pose;
	}

	static private void PurposeToPrepare(Target.Purpose purpose, Character character) {
		if(PurposeToUnit[(int)purpose].prepares != null) {
			PurposeToUnit[(int)purpose].prepares(character);
		}
	}

	static private void PurposeToEvent(Target.Purpose purpose, Character character) {
		if(PurposeToUnit[(int)purpose].events != null) {
			PurposeToUnit[(int)purpose].events(character);
		}
	}

	static private CharacterParts.Pose PurposeToWaitPose(Target.Purpose purpose) {
		return PurposeToUnit[(int)purpose].wait_pose;
	}

	/// <summary>
	/// Step length toward last_pos: the distance to a guide point placed distance units along angle
	/// and rounded by Ceil3rd, capped by the distance to last_pos so a step never overshoots. For
	/// example, distance 0.05 with the target 0.03 away returns 0.03.
	/// </summary>
	private float Distance(Vector2 from, float angle, Vector2 last_pos, float distance) {
		Vector2 guide_pos		= Utils.Ceil3rd(Utils.GetTargetPos(from, distance, angle));
		float get_distance;
		get_distance			= Vector2.Distance(from, guide_pos);
		float last_distance		= Vector2.Distance(from, last_pos);
		return (get_distance < last_distance) ? get_distance : last_distance;
	}

	/// <summary>
	/// Skips the ride. The character is placed at the bike drop node, and the drop event parks the
	/// bike, takes the box and sets the DeliveryArrive purpose. It then moves straight to the
	/// arrival node and the waypoints are cleared, so it does not walk there.
	/// </summary>
	public void SetDeliveryArrivalPos() {
		RouteNode arrival_node	= GetPurposePos(Target.Purpose.DeliveryBikeOff);
		Utils.SetPosition(transform, arrival_node.GetPos(null));
		EventDeliveryBikeOff(this);

		arrival_node			= GetPurposePos(Target.Purpose.DeliveryArrive);
		Utils.SetPosition(transform, arrival_node.GetPos(null));
		target.RouteClear();
	}

	/// <summary>
	/// Random free point in the current territory's outline. Returns Vector2.zero when all
	/// challenge_count tries fail.
	/// </summary>
	public Vector2 GetSafetyPoint(int challenge_count) {
		Utils.Corner area	= territory.OutlineTerritory();
		Vector2 pos			= Vector2.zero;
		if(GetSafetyPoint(area, challenge_count, ref pos)) {
			return pos;
		}
		return pos;
	}

	// A free spot in area (Limited: the whole body stays inside area)
	public bool GetSafetyPoint(Utils.Corner area, int challenge_count, ref Vector2 pos) {
		return GetSafetyPoint(area, Vector2.zero, challenge_count, ref pos);
	}

	/// <summary>
	/// Shrinks the area by half the region size on each axis, so the whole body fits inside it.
	/// </summary>
	public bool GetSafetyPointLimited(Utils.Corner area, int challenge_count, ref Vector2 pos) {
		return GetSafetyPoint(area, region.GetSize() * 0.5f, challenge_count, ref pos);
	}

	/// <summary>
	/// Each try samples a uniform point within the area shrunk by margin, rounds it with Ceil3rd,
	/// and accepts it if AvailablePos passes.
	/// </summary>
	private bool GetSafetyPoint(Utils.Corner area, Vector2 margin, int challenge_count, ref Vector2 pos) {
		for(int i = 0; i < challenge_count; i++) {
			Vector2 point	= Utils.Ceil3rd(new Vector3(UnityEngine.Random.Range(area.left + margin.x, area.right - margin.x), UnityEngine.Random.Range(area.bottom + margin.y, area.top - margin.y)));
			if(AvailablePos(point)) {
				pos	= point;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Wandering: picks a free point from 5 random tries in the territory and walks there. If every
	/// try fails, it idles for the None purpose's time instead.
	/// </summary>
	private void SetStateMove() {
		//targetの終着駅まで行ってもその先に行動がない場合このクラスから浮くとが呼ばれる
		Utils.Corner area	= territory.OutlineTerritory();
		Vector2 pos			= Vector2.zero;
		if(!GetSafetyPoint(area, 5, ref pos)) {
			SetStateStay(CharacterParts.Pose.Stay_1, dir, PurposeToExpire( Target.Purpose.None ));
			return;
		}
		SetStateMove(pos);
	}

	/// <summary>
	/// Enters Move, picks walk or run and plans waypoints. Chase plans short so it replans often
	/// (see the range constants). elapsed_time starts at 0.1, which is at least either tick
	/// interval, so the first step happens on the next frame.
	/// </summary>
	private void SetStateMove(Vector2 target_pos) {
		SetState(State.Move);
		SetPose(GetMovePose(target.purpose));
		SetTargetList (target_pos, target.purpose != Target.Purpose.Chase );
		if(target.RouteCount() > 0) {
			SetDir(Entity.GetDir(transform.localPosition, target.Route( 0 )), contents);
			SetGraphics();
			elapsed_time	= 0.1f;
			SetExpireTime( (pose == CharacterParts.Pose.Walk_1) ? 0.1f : 0.05f);
		} else {
			SetStateStay(CharacterParts.Pose.Stay_1, dir, PurposeToExpire( Target.Purpose.None ));
		}
	}

	/// <summary>
	/// Passes the weights {prob, 10 - prob} to Utils.GetRandomIndex; index 0 means run, anything
	/// else walk.
	/// </summary>
	private CharacterParts.Pose GetMovePose(Target.Purpose purpose) {
		int prob	= PurposeToRunProbability(purpose);
		return (Utils.GetRandomIndex(new int[] {prob, 10 - prob}) == 0) ? CharacterParts.Pose.Run_1 : CharacterParts.Pose.Walk_1;
	}

	public bool IsStatusRecoverState() {
		return (state == State.Lunch || state == State.Shower || state == State.Sleep);
	}

	/// <summary>
	/// Lowers one of the main dog's statuses by 1, only while it is above 0, so it never goes below
	/// 0.
	/// </summary>
	private void SetStatus(Data.CharacterData.eStatus status) {
		if(data.worker[data.main_id].status[(int)status] > 0) {
			if(status == Data.CharacterData.eStatus.CLEANLINESS) {
				data.AddCharacterCleanliness(data.main_id, -1);
			} else if(status == Data.CharacterData.eStatus.HUNGER) {
				data.AddCharacterHunger(data.main_id, -1);
			} else if(status == Data.CharacterData.eStatus.SLEEPLINESS) {
				data.AddCharacterSleepiness(data.main_id, -1);
			}
		}
	}

	private void UpdateMainStatus() {	// generate status
		// Decay applies only to the main dog, outside recovery states, and after lifework step 2.
		// Every 5 seconds, harvest fields lower cleanliness, the cooking field lowers hunger half
		// the time, and the flyers field lowers sleepiness. In other scenes a 1-in-7 roll lowers
		// one of status values 0 to 2, chosen at random.
		if((data != null) && (data.main_id == id) && (type == Type.Dog) && (state != State.Lunch) && (state != State.Shower) && (state != State.Sleep) && (data.MissionAchievement(Data.MissionData.CategoryType.Lifework, 2) == 1)) {
			status_elapsed_time	+= UnityEngine.Time.deltaTime;
			if(status_elapsed_time >= StatusUpdateLimit) {
				if(m.scene_type == Manager.SceneType.Field) {
					Field field	= m as Field;
					if(Common.IsHarvestField(field.type)) {
						SetStatus(Data.CharacterData.eStatus.CLEANLINESS);
					} else if(field.type == Field.Type.Cooking) {
						if(UnityEngine.Random.Range(0, 2) == 1) {
							SetStatus(Data.CharacterData.eStatus.HUNGER);
						}
					} else if(field.type == Field.Type.Flyers) {
						SetStatus(Data.CharacterData.eStatus.SLEEPLINESS);
					}
				} else {
					if(UnityEngine.Random.Range(0, 7) == 3) {
						Data.CharacterData.eStatus ope	= (Data.CharacterData.eStatus)UnityEngine.Random.Range(0, 3);
						SetStatus(ope);
					}
				}
				status_elapsed_time = 0;
			}
		}
	}

	/// <summary>
	/// For dogs that are not customers, statuses show as items. Cleanliness 0 adds dust, except in
	/// the villa pool or while recovering, and any other value removes it. Hunger 0 shows the
	/// hungry feel on a 1-in-30 roll per frame. Sleepiness 0 adds the sleepy item. Items added in a
	/// field get the field mask; in the store with a field open they go to the 'Ignore' layer.
	/// </summary>
	private void ChkStatus() {
		if((type == Type.Dog) && (customer_id == -1)) {
			if(data.worker[id].status[(int)Data.CharacterData.eStatus.CLEANLINESS] == 0) {
				if((territory.type != Territory.Type.VillaPool) && !IsStatusRecoverState()) {		// 洗われていない
					if(items.Find(new System.Predicate<Item>(a => (a.type == Item.Type.Dust))) == null) {			// アイテム無し
						Item item		= AddItem(Item.Type.Dust);
						if(m.scene_type == Manager.SceneType.Field) {
							Field field	= (Field)m;
							if(field.type == Field.Type.Cooking || field.type == Field.Type.Shop || field.type == Field.Type.Jobs || field.type == Field.Type.MainChange) {
								item.FieldCookingMask();
							} else {
								item.FieldMask();
							}
						} else {
							if(UI.GetField() != null) {
								item.FieldMask(SpriteMaskInteraction.None, MaterialData.Type.Character, LayerMask.NameToLayer("Ignore"));
							}
						}
					}
				}
			} else {
				if(items.Count > 0) {
					if(items.Find(new System.Predicate<Item>(a => (a.type == Item.Type.Dust))) != null) {				// アイテム有り
						ReleaseItem(Item.Type.Dust);
					}
				}
			}
			if((data.worker[id].status[(int)Data.CharacterData.eStatus.HUNGER] == 0) && !IsStatusRecoverState() && (feel == null) && (UnityEngine.Random.Range(0, 30) == 10)) {
				SetHungry();
			}
			if(data.worker[id].status[(int)Data.CharacterData.eStatus.SLEEPLINESS] == 0) {
				if(!IsStatusRecoverState()) {
					if(items.Find(new System.Predicate<Item>(a => (a.type == Item.Type.Sleepy))) == null) {			// アイテム無し
						Item item			= AddItem(Item.Type.Sleepy);
						if(m.scene_type == Manager.SceneType.Field) {
							item.FieldCookingMask();
						} else {
							if(UI.GetField() != null) {
								item.FieldMask(SpriteMaskInteraction.None, MaterialData.Type.Character, LayerMask.NameToLayer("Ignore"));
							}
						}
					}
				}
			} else {
				if(items.Count > 0) {
					if(items.Find(new System.Predicate<Item>(a => (a.type == Item.Type.Sleepy))) != null) {				// アイテム有り
						ReleaseItem(Item.Type.Sleepy);
					}
				}
			}
		}
	}

	/// <summary>
	/// Raises the feel icon while a speech bubble is up (y 0.32 instead of 0.23) and lowers it
	/// afterwards. Only y is compared, so it is repositioned only when that changes.
	/// </summary>
	private void AdjustFeelPos() {
		if(feel != null) {
			if(speech != null) {
				if(feel.transform.localPosition.y != FeelPosWithSpeech.y) {
					feel.SetPosition(FeelPosWithSpeech);
				}
			} else {
				if(feel.transform.localPosition.y != FeelPos.y) {
					feel.SetPosition(FeelPos);
				}
			}
		}
	}

	/// <summary>
	/// Records the current rounded position as the new safe point whenever it is inside a territory
	/// and clear of furniture. During a carry the current territory is the carry one, so the
	/// territory under the character is searched instead.
	/// </summary>
	private void SetSafetyPos() {
		if(region != null) {
			Vector2 now_pos	= Utils.Ceil3rd(transform.localPosition);
			if(now_pos != safety_pos) {
				Utils.Corner next_corner	= region.Corner(now_pos);
				Territory next_territory	= (state != State.Carry) ? territory : SearchTerritory();
				if((next_territory != null) && next_territory.IsAvailable(this, next_corner) && (null == next_territory.OverlapFurniture(next_corner))) {
					SetSafetyTerritory(next_territory);
					safety_pos				= now_pos;
				}
			}
		}
	}

	/// <summary>
	/// Counts seconds toward the next present only while the main dog is in the store with no box
	/// on the ground and no present held. Any other case resets the count.
	/// </summary>
	private void ChkPresentBox() {
		if((type == Type.Dog) && (id == data.main_id) && Tutorial.IsAchieved(Data.MissionData.CategoryType.Lifework, 2)) {
			if((m.scene_type == Manager.SceneType.Store) && (m.HasPresentBox() == false) && (HasItem(Item.Type.Present) == false)) {
				present_time	+= UnityEngine.Time.deltaTime;
			} else {
				present_time	 = 0;
			}
		}
	}

	//****************************************************
	//
	//  noLightingへの対応
	//
	//****************************************************
	private bool IsThisMaterial(MaterialData.Type material_type) {
		// Uses the tongue sprite as the sample for the body material, and the head and left-arm
		// clothes as samples for the clothes.
		if(MaterialData.IsThis(MaterialData.Type.CharacterNoLighting, parts[(int)CharacterParts.Parts.Tongue].sr)) {
			Clothes clothes_head	= parts[(int)CharacterParts.Parts.ClothesHead].clothes;
			if(clothes_head != null) {
				if(!clothes_head.IsThisMaterial(material_type)) {
					return false;
				}
			}
			Clothes clothes_arm_L	= parts[(int)CharacterParts.Parts.ClothesArm_L].clothes;
			if(clothes_arm_L != null) {
				return clothes_arm_L.IsThisMaterial(material_type);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// When no-lighting handling is needed and neither the wagon appearance nor the shower
	/// shake-off is running, materials follow the territory. In the wagon, the body switches to
	/// no-lighting once its region overlaps the wagon outline; elsewhere it switches back. Items
	/// are set on every such frame.
	/// </summary>
	private void UpdateHarbor() {
		if(IsNeedToNoLighting() && !Manager.IsWagonAppearance() && (water_fall == false)) {
			if(territory.type == Territory.Type.Wagon) {
				if(!IsThisMaterial(MaterialData.Type.CharacterNoLighting) && territory.OutlineTerritory().Overlap(region.Corner())) {
					CustomMask(SpriteMaskInteraction.None, MaterialData.Type.CharacterNoLighting, parts[(int)CharacterParts.Parts.Tongue].GetBodyObject().layer);
				}
				foreach(Item item in items) {
					item.SetMaterial(MaterialData.Type.CharacterNoLighting);
				}
			} else {
				if(!IsThisMaterial(MaterialData.Type.Character)) {
					CustomMask(SpriteMaskInteraction.None, MaterialData.Type.Character, parts[(int)CharacterParts.Parts.Tongue].GetBodyObject().layer);
				}
				foreach(Item item in items) {
					item.SetMaterial(MaterialData.Type.Character);
				}
			}
		}
	}

	/// <summary>
	/// Ceil3rd rounding gives the revert point the same precision as the waypoints.
	/// </summary>
	private void SavePos() {
		revert_pos		= Utils.Ceil3rd(transform.localPosition);
		revert_territory= territory;
	}

	private void RevertPos() {
		SetTerritoryAndPos(revert_territory, revert_pos);
	}

	private void SetTerritoryAndPos(Territory territory, Vector2 pos) {
		SetTerritory(territory);
		Utils.SetPosition(transform, pos);
	}

	/// <summary>
	/// Builds the four axis directions (0, 90, 180, 270) as pairs of signed turn from angle and
	/// direction, sorted ascending by the integer part of the turn. The direction matching
	/// ConvAngle(GetTurnAngle(prev_angle)) is moved to the end. The list always has four entries,
	/// so callers may index 0 to 3.
	/// </summary>
	private List<Vector2> GetDeltaAngleList(float angle, float prev_angle) {
		delta_list.Clear();
		Vector2 turn	= new Vector2(0, -1);

		int prev		= ConvAngle(Utils.GetTurnAngle(prev_angle));
		for(int a = 0; a < 360; a += 90) {
			Vector2 get	= new Vector2(Utils.DeltaAngle(angle, a), a);
			if(prev != get.y) {
				delta_list.Add(get);
			} else {
				turn	= get;
			}
		}
		delta_list.Sort(new System.Comparison<Vector2>(((Vector2 a, Vector2 b)=> { return (int)a.x - (int)b.x; })));
		if(turn.y != -1) {
			delta_list.Add(turn);
		}
		return delta_list;
	}

	/// <summary>
	/// Snaps an angle to an axis by its 45-degree octant: 0–44 gives 0, 45–134 gives 90, 135–224
	/// gives 180, 225–314 gives 270 and 315–359 gives 0. An angle of 360 or more would index past
	/// AngleTable.
	/// </summary>
	private int ConvAngle(float angle) {
		return AngleTable[(int)(angle / 45)];
	}

	/// <summary>
	/// True when angle, after GetTurnAngle, snaps to the same axis as prev_angle.
	/// </summary>
	private bool IsTurnAngle(float angle, float prev_angle) {
		return ConvAngle(prev_angle) == ConvAngle((int)Utils.GetTurnAngle(angle));
	}

	//移動距離
	private const int TARGET_LIST_MAX_LONG	= 20;
	/// <summary>
	/// Long plans take up to 20 steps of random length 0.01 to 0.08. Short plans, used for Chase,
	/// take up to 2 steps of 0.01 to 0.03.
	/// </summary>
	private const float RANGE_MAX_LONG		= 0.08f;
	private const int TARGET_LIST_MAX_SHORT = 2;
	private const float RANGE_MAX_SHORT		= 0.03f;
	private static readonly int[] AngleTable= {0,90,90,180,180,270,270,0};
	/// <summary>
	/// Plans a waypoint path toward target_pos in greedy steps. Each step tries the straight
	/// heading first. If the body would leave the territory or hit furniture, it tries the four
	/// axis directions, smallest turn first, skipping an immediate reversal. Planning stops within
	/// 0.01 of the target, at the step limit, or when stuck. Being blocked near the target or
	/// unable to move raises the impassable feel.
	/// </summary>
	private void SetTargetList(Vector2 target_pos, bool isLongRange) {
		target.RouteClear();									// belongs to Route.
		Vector2 movePos				= transform.localPosition;
		int listTotal				= isLongRange ? TARGET_LIST_MAX_LONG : TARGET_LIST_MAX_SHORT;
		float range					= isLongRange ? RANGE_MAX_LONG : RANGE_MAX_SHORT;
		bool find_block				= false;
		Furniture blocked_furniture	= null;
		for(int list_count = 0; list_count < listTotal; list_count++) {
			float _range			= UnityEngine.Random.Range( 0.01f, range);
			float target_angle		= Utils.GetAngle(movePos, target_pos);
			float _distance			= Distance(movePos, target_angle, target_pos, _range);
			blocked_furniture		= null;
			// Blocked by furniture while on an errand. If that furniture serves the purpose, the
			// target itself becomes the last waypoint, and the collision with the spot handles
			// entry. If it is the character's own spot, or the target is under 0.05 away, the
			// current point becomes the destination. Under 0.1 away it counts as blocked.
			if(AvailablePos(movePos, target_angle, _distance, ref blocked_furniture) == false) {
				//家具にも切り分け	領地にも切り分け
				if((target.purpose != Target.Purpose.None) && (blocked_furniture != null)) {
					float distance	= Vector2.Distance(target_pos, movePos);
					if(blocked_furniture.SpotExist(target.purpose, target.id)) {		// 料理用の場合等フィールドの家具に進入できるか
						target.Add(target_pos);
						break;
					} else if(blocked_furniture.IsMySpot(route) != null || distance < 0.05f){							// 自分自身の家具なら目的地と言ってしまう
						target.Add(movePos);
						target.distination	= movePos;
						break;
					} else if(distance < 0.1f) {
						find_block	= true;
					}
				}
				List<Vector2> deltaDir	= GetDeltaAngleList(target_angle, (int)prev_angle);
				target_angle			= -1;
				for(int d = 0; d < 4; ++d) { 
					_distance			= Distance(movePos, deltaDir[d].y, target_pos, _range);
					if(IsTurnAngle(deltaDir[d].y, (int)prev_angle)) {		//直近で方向転換した方向転換の場合
						continue;
					}
					if(AvailablePos(movePos, deltaDir[d].y, _distance, ref blocked_furniture)) {
						target_angle	= deltaDir[d].y;
						break;
					}
				}
				// No axis works. If no territory accepts the body at all, the plan jumps to the
				// nearest gateway. On an errand it retries with furniture ignored (lenient). If
				// that still finds nothing, planning ends, flagged as blocked unless the blocker
				// is the character's own spot.
				if(target_angle == -1) {
					if(SearchTerritory() == null) {
						SearchNearGateway();
						break;
					} else if(target.purpose != Target.Purpose.None) {
						for(int d = 0; d < 4; ++d) { 
							_distance			= Distance(movePos, deltaDir[d].y, target_pos, _range);
							if(AvailablePos(movePos, deltaDir[d].y, _distance, ref blocked_furniture, true)) {
								target_angle	= deltaDir[d].y;
								break;
							}
						}
					}
					if(target_angle == -1) {
						if((blocked_furniture == null) || (blocked_furniture.IsMySpot(route) == null)) {
							find_block	= true;
						}
						break;
					}
				}
			}
			// The heading used for this step is remembered so a later blocked step will not
			// reverse it.
			prev_angle			= (int)target_angle;
			movePos				= Utils.Ceil3rd(Utils.GetTargetPos(movePos, _distance, target_angle));
			target.Add(movePos);
			if(Vector2.Distance(movePos, target_pos) < 0.01f) {
				break;
			}
		}

		// The impassable feel is raised only for a block; a clean plan clears a leftover
		// impassable feel.
		if(find_block) {
			SetImpassable();
		} else {
			if((feel != null) && (feel.type == Feels.Type.Impassable)) {
				RemoveFeel();
			}
		}
	}

	/// <summary>
	/// Fallback when the body fits in no territory, used only on an errand with a known gateway.
	/// The character is forced through the gateway paired across the relay when no route exists on
	/// the far side or the route leads back to the same gateway. Otherwise it goes through the last
	/// gateway itself.
	/// </summary>
	private void SearchNearGateway() {
		if(this.gateway != null && target.purpose != Target.Purpose.None) {
			Route route = gateway.territory.GetRoute(target.purpose, target.id, transform.localPosition);
			if(null == route) {
				SetGatewayForced(gateway.relay_node.GetGateway(this.gateway), this.gateway);
			} else if(route.type == Route.Type.Gateway && route == this.gateway) {
				if(gateway.relay_node != null)
					SetGatewayForced(gateway.relay_node.GetGateway(this.gateway), this.gateway);
			} else {
				SetGatewayForced(gateway, gateway);
			}
		}
	}

	/// <summary>
	/// Jumps the plan straight to a gateway. The territory switches at once, and the gateway's
	/// position becomes the destination and a new waypoint.
	/// </summary>
	private void SetGatewayForced(RouteGateway _gateway, Route _route) {
		Vector2 next_pos			= _gateway.GetPos(transform.localPosition, territory, region.GetSize());
		SetTerritory(_gateway.territory);
		target.distination			= next_pos;
		route						= _route;
		gateway						= _gateway;
		target.Add(next_pos);
	}

	//指定位置にそのドッグの座標を配置できるか
	public bool AvailablePos(Vector2 from, float angle, float dis, ref Furniture overlap_furniture, bool lenient = false) {
		// Checks the spot dis along angle from 'from'. The body's corner must be accepted by the
		// current territory and, unless lenient, must overlap no furniture in any territory.
		// overlap_furniture reports the first furniture hit, or null when the territory itself
		// rejects the spot.
		Vector2 v2		= Utils.Ceil3rd(Utils.GetTargetPos(from, dis, angle));
		Utils.Corner cor= region.Corner(v2);
		if(territory.IsAvailable(this, cor) == false) {
			overlap_furniture	= null;
			return false;
		} else {
			if(lenient == false) {
				List<Territory> territories	= m.GetTerritoryList();
				for(int t = 0; t < territories.Count; ++t) {
					Territory v			= territories[t];
					overlap_furniture	= v.OverlapFurniture(cor);
					if(overlap_furniture != null) {
						return false;
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Single-point check used for random safe points: the territory must accept the spot and its
	/// own furniture must not overlap it. Furniture in other territories is not checked here.
	/// </summary>
	public bool AvailablePos(Vector2 search_pos) {
		Utils.Corner cor	= region.Corner(search_pos);
		if(territory.IsAvailable(this, cor) && (null == territory.OverlapFurniture(cor))) {
			return true;
		}
		return false;
	}

	//****************************************************
	//
	// Furniture
	//
	//****************************************************
	private void SetShowerSe() {
		// Picks the looping shower sound for the furniture id from ShowerSe, with the bath sound
		// for ids outside the table. ShowerSe must have at least Furniture.MAX[5] entries;
		// otherwise an error is logged and no sound plays.
		if(Furniture.MAX[5] > ShowerSe.Length) {
			Utils.Error("Shower SE is not enougth.");
		} else {
			if((furniture_spot != null) && (furniture_spot.furniture != null) && (furniture_spot.furniture.id >= 0) && (furniture_spot.furniture.id < ShowerSe.Length)) {
				sound.Play(ShowerSe[furniture_spot.furniture.id], true);
			} else {
				sound.Play(Sound.SeType.Bath, true);
			}
		}
	}

	static private readonly Sound.SeType[] ShowerSe	= new Sound.SeType[] {
		Sound.SeType.Shower,
		Sound.SeType.Bath,
		Sound.SeType.Bath,
		Sound.SeType.Bath,
		Sound.SeType.Bath,
		Sound.SeType.Bath,
		Sound.SeType.Bath,
		Sound.SeType.Shower,
		Sound.SeType.Shower,
		Sound.SeType.Shower,
		Sound.SeType.Shower,
		Sound.SeType.Shower,
	};

	/// <summary>
	/// Arrival handling. The purpose's event runs first and may set a new purpose; then the wait
	/// pose and next state come from the table. Stay, Shower and Cooking use the table's stay time,
	/// Catering waits 3 seconds, and Lunch, Sleep, CrepeBuy and CrepeEating wait 20. A None state
	/// changes nothing: a character still in Move with no waypoints and a cleared target goes to
	/// OnMove's no-purpose branch next frame and idles.
	/// </summary>
	virtual public void NextBehavior(Target.Purpose purpose, CharacterParts.Pose pose, Dir dir) {
		PurposeToEvent(purpose, this);
		wait_pose				= PurposeToWaitPose(purpose);
		State next				= PurposeToState(purpose);
		if(next == State.Stay) {
			SetStateStay(pose, dir, PurposeToExpire(purpose));
		} else if(next == State.Move) {
			SetStateMove();
		} else if(next == State.Catering) {
			SetStateStay(pose, dir, 3);
			SetState(State.Catering);
		} else if(next == State.Lunch) {
			SetStateStay(pose, dir, 20);
			SetState(State.Lunch);
			SetPositionNode(purpose);
			if((type == Type.Dog) && (sound != null)) {
				sound.Play(Sound.SeType.Eat, true);
			}
		} else if(next == State.Sleep) {
			SetStateStay(pose, dir, 20);
			SetState(State.Sleep);
			SetPositionNode(purpose);
			if((type == Type.Dog) && (sound != null)) {
				sound.Play(Sound.SeType.Snore, true);
			}
		} else if(next == State.CateringArrive) {
			SetStateCateringArrive(pose, dir);
			m.GetTerritory(Territory.Type.Wagon).OpenDoor(true);
		} else if(next == State.DeliveryArrive) {
			SetStateDeliveryArrive(pose, dir);
		} else if(next == State.Shower) {
			ReleaseItem(Item.Type.Dust);
			SetStateStay(pose, dir, PurposeToExpire(purpose));
			SetState(State.Shower);
			SetPositionNode(purpose);
			if((type == Type.Dog) && (sound != null)) {
				SetShowerSe();
			}
		} else if(next == State.Cooking) {
			// The Cooking state is entered only when the manager reports this worker as current in
			// the main area; otherwise the previous state is kept.
			if(Manager.IsCurrent(data.main_area, id)) {
				SetStateStay(pose, dir, PurposeToExpire(purpose));
				SetState(State.Cooking);
			}
		} else if(next == State.CrepeBuy) {
			SetStateStay(pose, dir, 20);
			SetState(State.CrepeBuy);
			SetDir(dir);
			SetGraphics();
		} else if(next == State.CrepeEating) {
			SetStateStay(pose, dir, 20);
			SetState(State.CrepeEating);
			SetPositionNode(purpose);
			Sound.PlaySe(Sound.SeType.Eat);
		}
	}

	/// <summary>
	/// A temporary node leaves the character where it stands; a real node moves it to the node's
	/// character position for the purpose.
	/// </summary>
	private void SetPositionNode(Target.Purpose purpose) {
		if(node != null && node.IsTemporary() == false) {
			Utils.SetPosition(transform, node.CharacterPos(purpose));
		}
	}

	/// <summary>
	/// Resets the timer, so the stay lasts _expire_time seconds from now. The default of -1 means
	/// the stay lasts until something else changes the state.
	/// </summary>
	public void SetStateStay(CharacterParts.Pose pose, Dir dir, float _expire_time = -1.0f) {
		SetState(State.Stay);
		SetPose(pose);
		SetDir(dir, contents);
		elapsed_time	= 0.0f;
		SetExpireTime(_expire_time);
		SetGraphics();
	}

	/// <summary>
	/// Catering arrival also plays the chime, greets, notifies Services and arms trigger, so
	/// OnCateringArrive waits for Fire.
	/// </summary>
	private void SetStateCateringArrive(CharacterParts.Pose pose, Dir dir) {
		Sound.PlaySe(Sound.SeType.Chime);
		SetState(State.CateringArrive);
		SetPose(pose);
		SetDir(dir, contents);
		SetGraphics();
		SetGreetingSpeech(true);
		Services.CateringArrival();
		WaitTrigger();
	}

	private void SetStateDeliveryArrive(CharacterParts.Pose pose, Dir dir) {
		SetState(State.DeliveryArrive);
		SetPose(pose);
		SetDir(dir, contents);
		SetGraphics();
		Services.DeliveryArrival();
		WaitTrigger();
	}

	/// <summary>
	/// Hiding deactivates the GameObject and sets state None, so no handler runs. Showing sets Stay
	/// with the existing timer values and redraws.
	/// </summary>
	public void SetEnabled(bool enabled) {
		if(enabled) {
			base.gameObject.SetActive(true);
			this.state		= State.Stay;
			SetGraphics();
		} else {
			base.gameObject.SetActive(false);
			this.state		= State.None;
		}
	}

	public bool IsEnabled() {
		return (state != State.None);
	}

	public void SetState(State _state) {
		state	= _state;
	}

	/// <summary>
	/// Entering Sleep_1 dresses the character in the clothes whose id is (int)m.area, for head and
	/// tops. Leaving it puts the worker's own head and tops back on; bottoms are untouched. pose is
	/// assigned last, so the comparisons see the old pose.
	/// </summary>
	public void SetPose(CharacterParts.Pose _pose) {
		//寝ている状態から入った時
		if(pose == CharacterParts.Pose.Sleep_1 && _pose != CharacterParts.Pose.Sleep_1) {

				AddClothesHead(data.worker[id].clothes.head);
				AddClothesTops(data.worker[id].clothes.tops);


		}
		//寝ている暇もさえられたらとき、管理人の服を着せる。
		else if(pose != CharacterParts.Pose.Sleep_1 && _pose == CharacterParts.Pose.Sleep_1) {
			AddClothesHead((int)m.area);
			AddClothesTops((int)m.area);
		}

		this.pose = _pose;

	}

	public void SetWaitPose() {
		SetState(State.Stay);
		SetPose(wait_pose);
		SetGraphics();
	}

	/// <summary>
	/// Redraws in dependency order: body animation, clothes animation, clothes draw-order lists,
	/// sprites, then item poses. Any change to pose, facing, items or clothes needs this call
	/// afterwards.
	/// </summary>
	public void SetGraphics() {
		SetAnimation();
		SetClothesAnimation();
		SetSpecificClothesOrder();
		SetSprite(frame);
		foreach(Item item in items) {
			item.Set(pose, dir);
		}
	}

	private void SetAnimation() {
		SetAnimation(GetPose(), 1.0f, 0.0f);
	}

	/// <summary>
	/// The clip name is '&lt;pose&gt;_&lt;side&gt;' from Converter, played from normalized_time at
	/// the given speed.
	/// </summary>
	private void SetAnimation(CharacterParts.Pose pose, float speed, float normalized_time){
		str_builder.Length	= 0;
		str_builder.Append(Converter.PoseStr(pose));
		str_builder.Append("_");
		str_builder.Append(Converter.DirSideStr(dir));
		Utils.Play(anim, str_builder.ToString(), speed, normalized_time);
	}

	/// <summary>
	/// Speed 0 holds the pose on its first frame.
	/// </summary>
	public void StopAnimation(CharacterParts.Pose pose) {
		SetAnimation(pose, 0.0f, 0.0f);
	}

	public void SetDir(Dir dir) {
		SetDir(dir, contents);
	}

	protected void ClearSpecificOrderList() {
		for(int i = 0; i < variable_order.Length; ++i) {
			if(variable_order[i] == null) {
				variable_order[i] = new List<SortObject>();
			} else {
				variable_order[i].Clear();
			}
		}
	}

	/// <summary>
	/// Head clothes, which sit in the BodyMax slot, are queued before the part given by
	/// HeadBeforeOrderParts. A clothes' specific piece is queued before the part it names. Both
	/// depend on the current pose and facing.
	/// </summary>
	private void SetSpecificClothesOrder(CharacterParts.Parts parts) {
		if(this.parts[(int)parts].enabled) {
			Clothes clothes			= this.parts[(int)parts].clothes;
			if(clothes != null) {
				if(clothes.type == CharacterParts.Parts.BodyMax) {
					variable_order[(int)clothes.HeadBeforeOrderParts(pose, dir)].Add(clothes);
				}
				ClothesSpecific specific		= clothes.GetClothesSpecific();
				if(specific != null) {
					CharacterParts.Parts before	= specific.BeforeOrderParts(pose, dir);
					if(before != CharacterParts.Parts.None) {
						variable_order[(int)before].Add(specific);
					}
				}
			}
		}
	}

	/// <summary>
	/// Rebuilt from scratch on every redraw, because the chosen parts depend on pose and facing.
	/// </summary>
	protected void SetSpecificClothesOrder() {
		ClearSpecificOrderList();
		SetSpecificClothesOrder(CharacterParts.Parts.BodyMax);				// Non SpecificClothes with Head.
		SetSpecificClothesOrder(CharacterParts.Parts.ClothesTops);
		SetSpecificClothesOrder(CharacterParts.Parts.ClothesBottoms);
		SetSpecificClothesOrder(CharacterParts.Parts.ClothesArm_L);
		SetSpecificClothesOrder(CharacterParts.Parts.ClothesArm_R);
		SetSpecificClothesOrder(CharacterParts.Parts.ClothesFoot_L);
		SetSpecificClothesOrder(CharacterParts.Parts.ClothesFoot_R);
	}

	/// <summary>
	/// Disables the slot and destroys its clothes object. A slot already disabled is left as it is.
	/// </summary>
	public void DelClothes(CharacterParts.Parts _parts) {
		if(parts[(int)_parts].enabled) {
			Clothes clothes	= parts[(int)_parts].clothes;
			parts[(int)_parts].enabled	= false;
			if(clothes != null) {
				Destroy(clothes.gameObject);
				parts[(int)_parts].clothes	= null;
			}
		}
	}

	virtual protected GameObject GetClothesPrefab(CharacterParts.Parts _parts) {
		return PrefabData.GetClothes(_parts);
	}

	/// <summary>
	/// Replaces a clothes slot. The old clothes are removed, the prefab is instantiated under the
	/// body part it sits on, the slot is bound to it, and it is initialised with the clothes id.
	/// </summary>
	public void AddClothes(CharacterParts.Parts _parts, CharacterParts.Parts body_parts, int id) {
		DelClothes(_parts);

		GameObject Prefab		= GetClothesPrefab(_parts);
		GameObject new_clothes	= Instantiate(Prefab, parts[(int)body_parts].GetBodyObject().transform, false);
		new_clothes.name		= Prefab.name;
		parts[(int)_parts].Enable(new_clothes.transform);

		parts[(int)_parts].clothes.Init(this, _parts, id);
	}

	/// <summary>
	/// Head clothes use the BodyMax slot; an id of -1 removes them.
	/// </summary>
	public void AddClothesHead(int id) {
		if(id != -1) {
			AddClothes(CharacterParts.Parts.BodyMax, CharacterParts.Parts.Head, id);
		}else {
			DelClothes(CharacterParts.Parts.BodyMax);
		}
	}

	/// <summary>
	/// Tops also dress both arms, with the right arm mirrored. An id of -1 removes all three.
	/// </summary>
	public void AddClothesTops(int id) {
		if(id != -1) {
			AddClothes(CharacterParts.Parts.ClothesTops, CharacterParts.Parts.Body, id);
			AddClothes(CharacterParts.Parts.ClothesArm_L, CharacterParts.Parts.Arm_L, id);
			AddClothes(CharacterParts.Parts.ClothesArm_R, CharacterParts.Parts.Arm_R, id);
			parts[(int)CharacterParts.Parts.ClothesArm_R].SetFlipX(true);
		}else {
			DelClothes(CharacterParts.Parts.ClothesTops);
			DelClothes(CharacterParts.Parts.ClothesArm_L);
			DelClothes(CharacterParts.Parts.ClothesArm_R);
		}
	}

	/// <summary>
	/// Bottoms also dress both feet, with the right foot mirrored. An id of -1 removes all three.
	/// </summary>
	public void AddClothesBottoms(int id) {
		if(id != -1) {
			AddClothes(CharacterParts.Parts.ClothesBottoms, CharacterParts.Parts.Body, id);
			AddClothes(CharacterParts.Parts.ClothesFoot_L, CharacterParts.Parts.Foot_L, id);
			AddClothes(CharacterParts.Parts.ClothesFoot_R, CharacterParts.Parts.Foot_R, id);
			parts[(int)CharacterParts.Parts.ClothesFoot_R].SetFlipX(true);
		}else {
			DelClothes(CharacterParts.Parts.ClothesBottoms);
			DelClothes(CharacterParts.Parts.ClothesFoot_L);
			DelClothes(CharacterParts.Parts.ClothesFoot_R);
		}
	}

	public void DelClothesHead() {
		DelClothes(CharacterParts.Parts.BodyMax);
	}

	public void DelClothesTops() {
		DelClothes(CharacterParts.Parts.ClothesTops);
		DelClothes(CharacterParts.Parts.ClothesArm_L);
		DelClothes(CharacterParts.Parts.ClothesArm_R);
	}

	public void DelClothesBottoms() {
		DelClothes(CharacterParts.Parts.ClothesBottoms);
		DelClothes(CharacterParts.Parts.ClothesFoot_L);
		DelClothes(CharacterParts.Parts.ClothesFoot_R);
	}

	/// <summary>
	/// Clothes follow the item-adjusted pose from GetPose, as the body does.
	/// </summary>
	private void SetClothesAnimation() {
		CharacterParts.Pose cur_pose	= GetPose();
		for(int parts_head = (int)CharacterParts.Parts.ClothesHead; parts_head < (int)CharacterParts.Parts.Max; ++parts_head) {
			if(parts[parts_head].enabled) {
				if(parts[parts_head].clothes != null) {
					parts[parts_head].clothes.SetAnimation(cur_pose, dir);
				}
			}
		}
	}

	public void SetClothesSample(CharacterParts.Pose pose, Dir dir, float time) {
		for(int parts_head = (int)CharacterParts.Parts.ClothesHead; parts_head < (int)CharacterParts.Parts.Max; ++parts_head) {
			if(parts[parts_head].enabled) {
				if(parts[parts_head].clothes != null) {
					parts[parts_head].clothes.SetSample(pose, dir, time);
				}
			}
		}
	}

	/// <summary>
	/// Sets each enabled part's sprite for type, id, facing and pose. Head parts are refreshed only
	/// on frame 0, parts wearing clothes pass the frame to the clothes, and the tongue is handled
	/// separately.
	/// </summary>
	public void SetSprite(int frame) {
		SetTongueSprite(frame);
		for(int parts_head = 0; parts_head < (int)CharacterParts.Parts.Max; ++parts_head) {
			if(parts_head != (int)CharacterParts.Parts.Tongue) {
				if(parts[parts_head].enabled) {
					if(Common.IsHeadParts((CharacterParts.Parts)parts_head) == false || frame == 0) {
						if(parts[parts_head].clothes == null) {
							CharacterParts.Pose cur_pose = GetPose();
							parts[parts_head].sr.sprite	= SpriteCharacter.Get(type, id, dir, cur_pose, (CharacterParts.Parts)parts_head, frame);
						} else {
							parts[parts_head].clothes.SetSprite(frame);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Only types flagged in EnabeldTongue, and ids not in ignore_tongue_dog, show a tongue.
	/// Asleep, the front and back views use the down tongue and side views use SleepSideTongue: ids
	/// 0 and 1 use their own entry, other ids use entry 0. Awake, the tongue hides when facing up
	/// or on a 1-in-10 roll per redraw.
	/// </summary>
	private void SetTongueSprite(int frame) {
		if(EnabeldTongue[(int)type] && !ignore_tongue_dog.Contains(id)) {
			if(pose == CharacterParts.Pose.Sleep_1) {
				if(dir == Dir.Down || dir == Dir.Up) {
					parts[(int)CharacterParts.Parts.Tongue].sr.sprite = SpriteCharacter.Tongue((int)SpriteCharacter.TongueType.Down);
				} else {
					parts[(int)CharacterParts.Parts.Tongue].sr.sprite = SpriteCharacter.Tongue((int)SleepSideTongue[((id < 2) ? id : 0)]);
				}
			} else {
				if(dir == Dir.Up || UnityEngine.Random.Range(0, 10) == 1) {
					parts[(int)CharacterParts.Parts.Tongue].sr.sprite = null;
				} else {
					parts[(int)CharacterParts.Parts.Tongue].sr.sprite = SpriteCharacter.Tongue((dir == Dir.Down) ? (int)SpriteCharacter.TongueType.Down : (int)SpriteCharacter.TongueType.Side);
				}
			}
		} else {
			parts[(int)CharacterParts.Parts.Tongue].sr.sprite = null;
		}
	}

	/// <summary>
	/// Indexed by (int)Type, one entry for each member before Max.
	/// </summary>
	static private readonly bool[] EnabeldTongue = new bool[(int)Type.Max] {
		true, 
		false, false, false, false, true, false, false, false
	};

	static private readonly SpriteCharacter.TongueType[] SleepSideTongue	= new SpriteCharacter.TongueType[] {
		SpriteCharacter.TongueType.Down,
		SpriteCharacter.TongueType.SleepRetrieverType,
		SpriteCharacter.TongueType.SleepRetrieverType,
		SpriteCharacter.TongueType.Down,
		SpriteCharacter.TongueType.Down,
		SpriteCharacter.TongueType.Down,
		SpriteCharacter.TongueType.Down,
		SpriteCharacter.TongueType.SleepRetrieverType,
		SpriteCharacter.TongueType.SleepRetrieverType,
		SpriteCharacter.TongueType.SleepRetrieverType,
		SpriteCharacter.TongueType.Down,
		SpriteCharacter.TongueType.Down,
		SpriteCharacter.TongueType.Down,
	};
	static private List<int> ignore_tongue_dog = new List<int> {
		10,
		11,
		12,
	};

	public void ReleaseNode() {
		if(node != null) {
			node.Release(this, false);
			node = null;
		}
	}

	/// <summary>
	/// Applies the furniture spot's sort offset for this purpose when the node belongs to a
	/// furniture spot.
	/// </summary>
	private void SetSortOffset(RouteNode _node, Target.Purpose purpose) {
		Furniture owner_furniture	= _node.GetFurniture();
		if(owner_furniture != null) {
			Furniture.Spot spot		= owner_furniture.IsMySpot(_node);
			if(spot != null) {
				SetSortOffset(spot.SortOffset(purpose));
			}
		}
	}

	/// <summary>
	/// Items are checked in the order held, and the first one that swaps the pose decides it.
	/// </summary>
	public CharacterParts.Pose GetPose() {
		CharacterParts.Pose new_pose		= pose;
		foreach(Item item in items) {
			CharacterParts.Pose item_pose	= item.SwapPose(pose, dir);
			if(item_pose != CharacterParts.Pose.None) {
				new_pose					= item_pose;
				break;
			}
		}
		return new_pose;
	}

	
	/// <summary>
	/// Starts travel along a chosen route. It is ignored while carried, or while on furniture
	/// outside the safety territory. It re-enables a hidden character, runs the purpose's prepare
	/// callback, leaves furniture and node, sets the target at the route's position with the
	/// table's target expire, and plans the walk.
	/// </summary>
	private void _setPurpose(Target.Purpose purpose, Route.SpecificID id, Route _route)
    {
		if(state == Character.State.Carry || (furniture_spot != null && safety_territory != territory))
			return;
		if(state == State.None) {
			SetEnabled(true);
		}
		PurposeToPrepare(purpose, this);
		FinishFurnitureEvent();
		ReleaseNode();
		route					= _route;
		target.SetPurpose(purpose, id, _route.GetPos(transform.localPosition, territory, region.GetSize()), PurposeToTargetExpire(purpose) );
		SetStateMove	(target.distination);
		if(_route.type == Route.Type.Gateway) {
			gateway		= (RouteGateway)_route;
		}
	}
	/// <summary>
	/// Purpose None drops any errand and either idles for 2 to 4 seconds or wanders, with even
	/// odds. Any other purpose asks the current territory for a route. It returns false when there
	/// is none, leaving the previous target unchanged.
	/// </summary>
	protected bool _setPurpose(Target.Purpose purpose, Route.SpecificID id, bool ignore_occupied)
    {
		if(purpose == Target.Purpose.None) {
			PurposeToPrepare(purpose, this);
			FinishFurnitureEvent();
			ReleaseNode();
			if(this.target.purpose != Target.Purpose.None) {
				this.target.Clear();
			}
			if(UnityEngine.Random.Range(0, 2) == 1) {
				SetStateStay(CharacterParts.Pose.Stay_1, dir, UnityEngine.Random.Range(2, 5));
			} else {
				SetStateMove();
			}
			return true;
		}
        Route route	= territory.GetRoute(purpose, id, transform.localPosition, ignore_occupied);
		if(route != null) {
			_setPurpose(purpose, id, route);
			return true;
		}
		return false;
	}

	public bool SetPurpose(Target.Purpose purpose, bool force = false) {
		return SetPurpose(purpose, Route.SpecificID.None, force);
	}

	/// <summary>
	/// Public entry point. It refuses while carried, when the purpose is already set unless force
	/// is true, and while on furniture outside the safety territory. The route lookup here always
	/// passes ignore_occupied as false.
	/// </summary>
	virtual public bool SetPurpose(Target.Purpose purpose, Route.SpecificID id, bool force = false) {
		if(IsAvailablePurpose(purpose, force)) {
			return _setPurpose(purpose, id, false);
		}
		return false;
	}

	protected bool IsAvailablePurpose(Target.Purpose purpose, bool force = false) {
		if(state != Character.State.Carry) {
			if(force || purpose != target.purpose) {
				if((furniture_spot == null) || (safety_territory==territory)) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Collects the shadow, the bare part renderers and the clothes renderers, sorted by
	/// sortingOrder ascending.
	/// </summary>
	public List<SpriteRenderer> GetSpriteRendererList() {
		List<SpriteRenderer> renderers = new List<SpriteRenderer>();
										renderers.Add(shadow);
		for(int i = 0; i < parts.Count; ++i) {
			if(parts[i].enabled) {
				if(parts[i].clothes != null) {
					renderers.AddRange(parts[i].clothes.renderers);
				} else {
										renderers.Add(parts[i].sr);
				}
			}
		}

		renderers.Sort(new System.Comparison<SpriteRenderer>((a, b) => {
			return a.sortingOrder - b.sortingOrder;
		}));
		return renderers;
	}

	/// <summary>
	/// Changes the OrderSet row and reapplies sorting from the current base.
	/// </summary>
	public void SetOrder(int order) {
		this.order		= order;
		SetOrderInLayer(this.base_order_in_layer);
	}

	/// <summary>
	/// Assigns consecutive sorting orders from order_in_layer, following the parts in the OrderSet
	/// row. A bare part takes one slot; clothes assign their own and return the next value, except
	/// head clothes, which variable_order places. Queued extras and items that sit before the part
	/// follow it, and items with no part (Max) follow the first part. Example: base 100 with N bare
	/// parts and nothing else gives 100 to 100+N-1 and returns 101+N.
	/// </summary>
	public override int SetOrderInLayer(int order_in_layer) {
		base_order_in_layer	= order_in_layer;
		int layer_order		= order_in_layer;
		for(int parts = 0; parts < this.parts.Count; ++parts) {
			CharacterParts.Parts parts_num	= CharacterParts.OrderSet[order, parts];
			CharacterParts parts_unit	= this.parts[(int)parts_num];
			if(parts_unit.enabled) {
				if(parts_unit.clothes != null) {
					if(parts_num != CharacterParts.Parts.BodyMax) {
						layer_order	= parts_unit.clothes.SetOrderInLayer(layer_order);
					}
				} else {
					parts_unit.sr.sortingOrder	= layer_order;
					++layer_order;
				}
			}

			for(int clothes_num = 0; clothes_num < variable_order[(int)parts_num].Count; ++clothes_num) {
				layer_order	= variable_order[(int)parts_num][clothes_num].SetOrderInLayer(layer_order);
			}

			foreach(Item item in items) {
				CharacterParts.Parts item_parts	= item.BeforeParts(pose, dir);
				if((item_parts == CharacterParts.Parts.Max) && (parts == 0)) {
					layer_order				= item.SetOrderInLayer(layer_order);
				} else if(item_parts == parts_num) {
					layer_order				= item.SetOrderInLayer(layer_order);
				}
			}
		}
		return ++layer_order;
	}

	private static readonly UnityEngine.Vector2 FeelPos				= new UnityEngine.Vector2(0.04f, 0.23f);
	private static readonly UnityEngine.Vector2 FeelPosWithSpeech	= new UnityEngine.Vector2(0.04f, 0.32f);
	/// <summary>
	/// Current speech bubble, at most one; SetSpeech replaces it.
	/// </summary>
	private Speech speech;

	/// <summary>
	/// Sidestep direction when colliding during a move. If the other entity lies within 90 degrees
	/// on one side of the heading, the character turns 90 to the other side; outside that range
	/// there is no turn.
	/// </summary>
	private float GetAvoidAngle(float angle, Entity other) {
		float delta	= Utils.DeltaAngle(angle, Utils.GetAngle(transform.localPosition, other.transform.localPosition));
		if(delta <= 0.0f && delta >= -90.0f) {
			return 90.0f;
		} else if(delta >= 0.0f && delta <= 90.0f) {
			return -90.0f;
		}
		return 0.0f;
	}

	public bool IsFurnitureEvent() {
		 return furniture_spot != null;
	}

	/// <summary>
	/// Seats the character on a free spot of the furniture for the purpose. The spot's node becomes
	/// both node and route, the character snaps to it, and the arrival runs. Skipped during
	/// CateringArrive. With no free spot, only CrepeEating looks for another seat or a temporary
	/// node.
	/// </summary>
	private void FurnitureEvent(Furniture furniture, Target.Purpose purpose) {
		if(state != State.CateringArrive) {
			furniture_spot	= furniture.SetCharacter(this, purpose);
			if(furniture_spot != null) {
				node		= furniture_spot.Node();
				route		= node;
				Utils.SetPosition(transform, node.CharacterPos(purpose));
				NextBehavior(purpose, PurposeToPose(purpose, node), node.CharacterDir(purpose, this));
			} else {
				if(purpose == Target.Purpose.CrepeEating) {
					if(!SetPurpose(purpose, Route.SpecificID.None)) {
						this.SetTemporaryNode(purpose);
					}
				}
			}
		}
	}

	/// <summary>
	/// Frees the spot only if its node still belongs to this character, then moves the character
	/// out to safety_pos.
	/// </summary>
	public void ReleaseFurniture() {
		if(furniture_spot != null) {
			if(furniture_spot.node.character == this) {
				furniture_spot.furniture.DelCharacter(furniture_spot);
				Utils.SetPosition(transform, safety_pos);
				furniture_spot = null;
			}
		}
	}

	/// <summary>
	/// Returns false, releasing nothing, while seated outside the safety territory, so callers keep
	/// the wait pose. Returns true when there is no spot or the spot was released.
	/// </summary>
	public bool FinishFurnitureEvent() {
		if(furniture_spot != null) {
			if(territory != safety_territory) {
				return false;
			}
			ReleaseFurniture();
		}
		return true;
	}

	private bool CanUseTemporary(Target.Purpose purpose) {
		return (purpose == Target.Purpose.Lunch || purpose == Target.Purpose.CrepeEating || purpose == Target.Purpose.Sleep);
	}

	/// <summary>
	/// Temporary nodes are placed at a random free point from 20 tries, or at Vector2.zero if all
	/// fail.
	/// </summary>
	private void SetTemporaryNode(Target.Purpose purpose) {
		SetTemporaryNode(purpose, GetSafetyPoint(20));
	}

	/// <summary>
	/// Creates a one-off node at pos, converting it from manager-local to world space for
	/// RouteNode.Temporary, gives it the purpose's action and routes to it. node is assigned after
	/// _setPurpose, because _setPurpose releases the current node.
	/// </summary>
	private void SetTemporaryNode(Target.Purpose purpose, Vector2 pos) {
		RouteNode _node		= RouteNode.Temporary(m, m.transform.TransformPoint(pos));
		_node.AddPurpose( purpose, Route.SpecificID.None, null, GetTemporaryNodeAction(purpose, _node));
		_setPurpose(purpose, Route.SpecificID.None, _node);
		node				= _node;
	}

	static private int RandomExpireTime(int min, int max) {
		return UnityEngine.Random.Range(min, max);
	}

	/// <summary>
	/// Nudges the character 0.01 straight away from the other entity if the new spot stays in the
	/// territory and clear of furniture. A character that is eating holds still.
	/// </summary>
	private void CollisionImmediate(Region region, Entity other) {
		if((state != State.CrepeEating) && (state != State.Lunch)) {
			avoid.Clear();
			float angle = Utils.GetAngle(other.transform.localPosition, transform.localPosition);
			Vector2 targetPos = Utils.GetTargetPos(transform.localPosition, 0.01f, angle);
			Utils.Corner endCorner = region.Corner(targetPos);
			if((territory.IsAvailable(this, endCorner) == true) && (null == territory.OverlapFurniture(endCorner)) ) {
				Utils.SetPosition(transform, targetPos);
			}
		}
	}

	/// <summary>
	/// A character heading to mount a bike that collides with the bike's current rider takes it
	/// over: the rider parks, and this character is seated on the bike furniture at once.
	/// </summary>
	private bool RobbedVehicle(Target.Purpose purpose, Character other) {
		if(purpose == Target.Purpose.CateringBikeOn) {
			if(other.HasItem(Item.Type.CateringBike)) {
				other.CateringBikeOff();
				FurnitureEvent(Services.GetCateringBikeFurniture(), purpose);
				return true;
			}
		} else if(purpose == Target.Purpose.DeliveryBikeOn) {
			if(other.HasItem(Item.Type.DeliveryBike)) {
				other.DeliveryBikeOff();
				FurnitureEvent(Services.GetDeliveryBikeFurniture(), purpose);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Reacts to touching entities of the same manager while not on furniture and not carried. For
	/// characters, the flyer field's notice check comes first, then a bike handover, then a nudge
	/// when idle or a sidestep while moving. For furniture with no purpose, a default purpose other
	/// than shower or bed is used on contact, except by cooking part-timers or a character already
	/// on a node. With a purpose, furniture that offers it is used.
	/// </summary>
	public override void OccurCollisionEnter(Region region, Entity other, Collider2D col) {
		if( other.GetManager() == m && ( furniture_spot == null ) && state != State.Carry) {
			if(other.usage == Usage.Character) {
				if(NoticeFlyer(other)) {
					return;
				}
				Character character = other as Character;
				if(RobbedVehicle(target.purpose, character) == false) {
					if(state == State.Stay || (target.RouteCount() == 0)) {
						CollisionImmediate(region, other);
					} else if(state == State.Move) {
						float angle = Utils.GetAngle(transform.localPosition, target.Route(0));
						Vector2 pos = Utils.GetTargetPos(transform.localPosition, 0.02f, angle + GetAvoidAngle(angle, other));
						avoid.Set(pos);
						// Makes the next IsTimePassed fire, so the sidestep starts on the next
						// frame.
						elapsed_time = 2147483647.0f;
					}
				}
			} else if(other.usage == Usage.Furniture) {
				Furniture furniture = other as Furniture;
				if(null != furniture && furniture_spot == null) {
					Target.Purpose default_purpose = furniture.default_purpose;
					Target.Purpose purpose			= target.purpose;
					Route.SpecificID id				= target.id;

					if(purpose == Target.Purpose.None) {
						if((furniture.default_purpose != Target.Purpose.None) && (furniture.default_purpose != Target.Purpose.Shower && furniture.default_purpose != Target.Purpose.Sleep)) {
							if((this.type != Type.Dog) || this.id == this.data.main_id || (!Common.IsCooking(data.worker[this.id].state))) {
								if(node == null) {
									FurnitureEvent(furniture, furniture.default_purpose);	//ドッグ行動開始
								}
							}
						}
					} else {
						if(furniture.SpotExist(purpose, id)) {												//目的を持った家具
							target.Clear();
							FurnitureEvent(furniture, purpose);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// While overlapping furniture, outside makeover and not eating, an idle or route-less
	/// character is pushed 0.01 to 0.03 away each frame. Only the territory is checked for the new
	/// spot.
	/// </summary>
	public override void OccurCollisionStay(Region region, Entity other, Collider2D col) {
		if( furniture_spot == null ) {	// furniture_spotはCollsionに関係なく設定されることがあるので注意			
			if(other.usage == Usage.Character) {
				if(NoticeFlyer(other)) {
					return;
				}
			} else if(other.usage == Usage.Furniture) {
				if(state != State.CrepeEating && state != State.Lunch) {
					if(FurnitureController.IsMakeover() == false) {
						if(state == State.Stay || (target.RouteCount() == 0)) {
							float angle			= Utils.GetAngle(other.transform.localPosition, transform.localPosition);
							Vector2 targetPos	= Utils.GetTargetPos(transform.localPosition, UnityEngine.Random.Range(0.01f, RANGE_MAX_SHORT), angle);
							Utils.Corner endCorner = region.Corner(targetPos);
							if((territory.IsAvailable(this, endCorner) == true)) {
								Utils.SetPosition(transform, targetPos);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// last_order records which item was ordered last; OnCrepeEating and PrepareCrepeEating read
	/// it.
	/// </summary>
	public void SetEatingCrepe(Data.eFoodType food_type) {
		eating_crepe = food_type;
		last_order = CustomerManager.eOrder.CREPE;
	}

	public void SetDrink(Data.DrinkType drink_type) {
		drinking	= drink_type;
		last_order	= CustomerManager.eOrder.DRINK;
	}

    /// <summary>
    /// Only in the flyers field, and only for characters that are not customers: asks the field
    /// whether the other character's customer id is noticed. A true result stops the rest of the
    /// collision handling.
    /// </summary>
    private bool NoticeFlyer(Entity other) {
		bool notice		= false;
		if((m.scene_type == Manager.SceneType.Field) && ((m as Field).type == Field.Type.Flyers)) {
			Field field	= m as Field;
			if((field.type == Field.Type.Flyers) && (customer_id == -1)) {
				notice	= (field as FieldFlyer).NoticeTarget(this, (other as Character).customer_id);
			}
		}
		return notice;
	}

	/// <summary>
	/// Removes the customer from its manager; null is ignored.
	/// </summary>
	static public void CancelEatingCustomer(Character customer)
	{
		if ((customer != null))
		{
			customer.m.RemoveCustomer(customer.customer_id);
		}
	}

	/// <summary>
	/// Creates a feel drawn above everything in the manager, at the normal offset and with the
	/// given expiry. With ignore_feel set it only clears the existing feel and returns false.
	/// Callers remove the old feel first.
	/// </summary>
	private bool SetFeel(int expire_time) {
		if(ignore_feel) {
			RemoveFeel();
			return false;
		} else {
			feel		= Feels.Create(m, this);
			feel.SetOrderInLayer(m.last_order_in_layer + 1);
			feel.SetPosition(FeelPos);
			feel.SetExpires(expire_time);
		}
		return true;
	}

	private void RemoveFeel() {
		if(feel != null) {
			feel.Destroy();
			feel	= null;
		}
	}

	/// <summary>
	/// Replaces the feel with the lunch icon for 3. It gets the field mask in a field, or the
	/// 'Ignore' layer in the store while a field is open.
	/// </summary>
	private void SetHungry() {
		if(feel == null || (feel.type != Feels.Type.Bad || feel.type != Feels.Type.Lunch)) {
			RemoveFeel();
			if(SetFeel(3)) {
				feel.SetLuch();
				if(m.scene_type == Manager.SceneType.Field) {
					feel.FieldMask();
				} else {
					if(UI.GetField() != null) {
						feel.SetMask(SpriteMaskInteraction.None, MaterialData.Type.Character, LayerMask.NameToLayer("Ignore"));
					}
				}
			}
		}
	}

	/// <summary>
	/// Not shown in field scenes. An existing impassable feel is kept instead of being recreated.
	/// </summary>
	private void SetImpassable() {
		if(m.scene_type != Manager.SceneType.Field) {
			if(feel != null && feel.type != Feels.Type.Impassable) {
				RemoveFeel();
			}
			if(feel == null) {
				if(SetFeel(3)) {
					feel.SetImpassable();
				}
			}
		}
	}

	/// <summary>
	/// Ban icon for 2; it is not recreated while an X feel is already showing.
	/// </summary>
	private void SetBan() {
		if(feel == null || feel.type != Feels.Type.X) {
			RemoveFeel();
			if(SetFeel(2)) {
				feel.SetBan();
				if(m.scene_type == Manager.SceneType.Field) {
					feel.FieldMask();
				}
			}
		}
	}

	public void SetFeeldissatisfied() {
		if(feel == null || feel.type != Feels.Type.Bad) {
			RemoveFeel();
			if(SetFeel(3)) {
				feel.SetBad();
				if(m.scene_type == Manager.SceneType.Field) {
					feel.FieldMask();
				}
			}
		}
	}
	
	public Utils.Corner GetRegionCorner() {
		return region.Corner();
	}

	/// <summary>
	/// Always removes the current bubble, then creates one unless the wagon is appearing, and
	/// returns whether it did. In field scenes and dog selection the bubble is masked to the field
	/// frame, and in puzzle mode it gets the field mask.
	/// </summary>
	private bool SetSpeech(int fix_order_in_layer = -1) {
		RemoveSpeech();
		if(!Manager.IsWagonAppearance()) {
			if(fix_order_in_layer >= 0) {
				speech		= Speech.Create(m, transform, fix_order_in_layer);
			} else {
			speech		= Speech.Create(m, transform);
			}
			Utils.SetPosition(speech.transform, Speech.CharacterPos);
			if((m.scene_type == Manager.SceneType.Field) || SelectDog.IsSelecting()) {
				Field field	= (Field)m;
				speech.SetFieldMask();
				speech.SetMask(field.GetFrameCenter(), field.GetFrameSize());
			} else if(PuzzleManager.IsPuzzleMode()) {
				speech.SetFieldMask();
			}
			return true;
		}
		return false;
	}

	public void RemoveSpeech() {
		if(speech != null) {
			speech.Remove();
			speech		= null;
		}
	}

	/// <summary>
	/// Each Set...Speech creates a new bubble and fills it. The second timing value is the expire
	/// time, and -1 keeps the bubble up.
	/// </summary>
	public void SetDesignedSpeech(Speech.TextPattern text_pattern, float expire_time, UnityEngine.Events.UnityAction<Speech> callback = null) {
		if(SetSpeech()) {
			speech.SetText(text_pattern, 0.1f, expire_time, callback);
		}
	}

	public void SetTastySpeech() {
		if(SetSpeech()) {
			speech.SetTastyText(0.1f, 2.0f, null);
		}
	}

	public void SetCustomerServiceSpeech() {
		if(SetSpeech()) {
			speech.SetCustomerServicesText(0.1f, 2.0f, null);
		}
	}

	public void SetGreetingSpeech(bool for_customer = false) {
		if(SetSpeech()) {
			if(for_customer) {
				speech.SetCustomerGreetingText(0.1f, 2.0f, null);
			} else {
				speech.SetGreetingText(0.1f, 2.0f, null);
			}
		}
	}

	public void SetThanksSpeech() {
		if(SetSpeech()) {
			speech.SetThanksText(0.1f, 2.0f, null);
		}
	}

	public void SetGoodbyeSpeech() {
		if(SetSpeech()) {
			speech.SetGoodbyeText(0.1f, 2.0f, null);
		}
	}

	public void SetWorkingSpeech() {
		if(SetSpeech()) {
			speech.SetWorkingText(0.1f, 2.0f, null);
		}
	}

	public void SetFullSpeech() {
		if(SetSpeech()) {
			speech.SetText(Speech.TextPattern.FULL, 0.1f, 2.0f, null);
		}
	}

	public void SetZZZSpeech() {
		if(SetSpeech()) {
			speech.SetText(Speech.TextPattern.ZZZ, 0.1f, 2.0f, null);
		}
	}

	/// <summary>
	/// Shown only when no bubble is already up; the same guard applies to the go-out, came-back,
	/// flop, happy and makeover speeches.
	/// </summary>
	public void SetDenySpeech() {
		if(speech == null && SetSpeech()) {
			SetSpeech();
			speech.SetDenyText(0.1f, 2.0f, null);
		}
	}

	public void SetGoOutSpeech() {
		if(speech == null && SetSpeech()) {
			SetSpeech();
			speech.SetGoOutText(0.1f, 2.0f, null);
		}
	}

	public void SetCameBackSpeech() {
		if(speech == null && SetSpeech()) {
			SetSpeech();
			speech.SetCameBackText(0.1f, 2.0f, null);
		}
	}

	public void SetFlopSpeech() {
		if(speech == null && SetSpeech()) {
			SetSpeech();
			speech.SetFlopText(0.1f, 2.0f, null);
		}
	}

	/// <summary>
	/// The refusal text is chosen by the status that is lacking.
	/// </summary>
	public void SetRefuseToWorkSpeech(Data.CharacterData.eStatus status) {
		if(SetSpeech()) {
			if(status == Data.CharacterData.eStatus.CLEANLINESS) {
				speech.SetSmellyText(0.1f, 2.0f, null);
			} else if(status == Data.CharacterData.eStatus.SLEEPLINESS) {
				speech.SetSleepyText(0.1f, 2.0f, null);
			} else if(status == Data.CharacterData.eStatus.HUNGER) {
				speech.SetHungryText(0.1f, 2.0f, null);
			}
		}
	}

	public void SetHappySpeech() {
		if(speech == null && SetSpeech()) {
			SetSpeech();
			speech.SetHappyText(0.1f, 2.0f, null);
		}
	}

	public void SetMakeoverSpeech() {
		if(speech == null && SetSpeech()) {
			SetSpeech();
			speech.SetMakeoverText(0.1f, 2.0f, null);
		}
	}

	public void SetDepartureSpeech(UnityEngine.Events.UnityAction<Speech> callback) {
		if(SetSpeech()) {
			speech.SetText(Speech.TextPattern.LETS_GO, 0.05f, 1.0f, callback);
		}
	}

	public void SetTrySpeech(int fix_order_in_layer = -1) {
		if(SetSpeech(fix_order_in_layer)) {
			speech.SetText(Speech.TextPattern.LETS_TRY, 0.05f, -1.0f, null);
		}
	}

	public void SetCompletedSpeech(int fix_order_in_layer = -1) {
		if(SetSpeech(fix_order_in_layer)) {
			speech.SetText(Speech.TextPattern.I_DID_IT, 0.05f, -1.0f, null);
		}
	}
	
	public void SetDigOKSpeech(bool success, int fix_order_in_layer = -1) {
		if(SetSpeech(fix_order_in_layer)) {
			speech.SetText(success ? Speech.TextPattern.OK : Speech.TextPattern.ONE_MORE, 0.05f, -1.0f, null);
		}
	}

	public void SetSpeechMask(int layer) {
		if(speech != null) {
			speech.CustomMask(SpriteMaskInteraction.None, layer);
		}
	}

	/// <summary>
	/// Flips the bubble and moves it to x at the usual height.
	/// </summary>
	public void SetSpeechOpposite(float x) {
		if(speech != null) {
			speech.SetOpposite();
			Utils.SetPosition(speech.transform, new Vector2(x, Speech.CharacterPos.y));
		}
	}

	public void SetSpeechSortingLayer(int layer) {
		if(speech != null) {
			speech.SetSortingLayer(layer);
		}
	}

	/// <summary>
	/// The pin shows while an impassable feel is up, or for a dog whose status panel is open
	/// (MainStatus for the main dog, Status for that dog's id). It is created, moved or destroyed
	/// to match.
	/// </summary>
	private void SetPin(Vector2 pos) {
		bool visible	= false;
		if((feel != null) && (feel.type == Feels.Type.Impassable)) {
			visible		= true;
		} else if(type == Type.Dog) {
			UIBottomContents contents	= UI.GetUIBottomContents();
			if(contents != null) {
				if((contents.type == UIBottomContents.Type.MainStatus) && (id == data.main_id)) {
					visible	= true;
				} else if((contents.type == UIBottomContents.Type.Status) && (id == contents.status_dog_id)) {
					visible	= true;
				}
			}
		}
		if(pin == null) {
			if(visible) {
				pin	= new Common.Pin(m.transform, transform);
				pin.Update(pos);
			}
		} else {
			if(!visible) {
				pin.Destroy();
				pin	= null;
			} else {
				pin.Update(pos);
			}
		}

	}

	/// <summary>
	/// Footsteps play only for the main dog, while the game runs without the wagon appearance or
	/// during dog selection.
	/// </summary>
	private void PlayFootStep() {
		if((Manager.IsRunning() && !Manager.IsWagonAppearance()) || SelectDog.IsSelecting()) {
			if(type == Type.Dog && id == m.data.main_id) {
				sound.PlaySe(Sound.SeType.FootStep);
			}
		}
	}

	//****************************************************
	//
	// Puzzle
	//
	//****************************************************
	static private void EventSetPuzzleWagon(Character character) {
		// Puzzle arrival: the character freezes in place facing left, with the field cooking mask
		// and a timer that never fires. The customer wait callback below does the same facing
		// right.
		character.SetState(State.Stay);
		character.SetDir(Dir.Left);
		character.SetPose( CharacterParts.Pose.Stay_1 );
		character.SetGraphics();
		character.FieldCookingMask();
		character.SetExpireTime(-1);
	}

	/// <summary>
	/// Replaces the leaving puzzle customer with a new one.
	/// </summary>
	static private void EventSetPuzzleCustomerEnter(Character character) {
		FieldPuzzle.RemoveCustomer(character);
		FieldPuzzle.AddCustomer();
	}

	static private void EventSetPuzzleCustomerWait(Character character) {
		character.SetState(State.Stay);
		character.SetDir(Dir.Right);
		character.SetPose( CharacterParts.Pose.Stay_1 );
		character.SetGraphics();
		character.FieldCookingMask();
		character.SetExpireTime(-1);
	}

	/// <summary>
	/// Sorts characters top to bottom (higher y first), breaking ties by instance id so the order
	/// is deterministic.
	/// </summary>
	public class yComper : IComparer<Character>
	{
		// 上から始まるよに順位をつけている
		public int Compare(Character a, Character b)
		{
			float x = a.transform.localPosition.y;
			float y = b.transform.localPosition.y;

			if (y.CompareTo(x) != 0)
			{
				return y.CompareTo(x);
			}
			else
			{
				return a.GetInstanceID() - b.GetInstanceID();
			}
		}
	}

	/// <summary>
	/// Pending sidestep target. Clear only disables it and leaves pos as last set.
	/// </summary>
	public class Avoid {
		public Avoid() {}

		public void Set(Vector2 pos) {
			enabled	= true;
			this.pos= pos;
		}

		public void Clear() {
			enabled	= false;
		}

		public bool	enabled;
		public Vector2 pos;
	}
}
