/*
 * Drives one panel of the bottom UI bar, chosen by Type: the controller button row, the main dog's
 * status panel, another worker's status panel, the furniture makeover panel or the paint panel. A
 * static Create overload instantiates the prefab through GetObject, places the panel at its start
 * position below view and runs the matching Set* initializer. FadeIn and FadeOut each move the
 * panel 0.1 per call and return true once it has arrived. Each frame, Update refreshes busy
 * overlays, gauges and text for the two status types and then drains the static unlock_pending
 * queue. Work icons, controller, puzzle, dig and bone locks, the pending-unlock list,
 * reserved_status_max and the new mark are static, so every instance shares them and they outlive
 * the panel that filled them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIBottomContents : MonoBehaviour {
	/// <summary>
	/// Panel kinds; values 0..4 index ContentsStartPos, and Max is only a count.
	/// </summary>
	public enum Type {
		None=-1,
		Controller,
		MainStatus,
		Status,
		Makeover,
		Paint,
		Max,
	}
	/// <summary>
	/// Work kinds; values 0..3 index the static icon_works array. Loops that stop at Catering touch
	/// only Cooking, Flyer and Harvest.
	/// </summary>
	public enum WorkType {
		None=-1,
		Cooking,
		Flyer,
		Harvest,
		Catering,
		Max,
	}
	/// <summary>
	/// Controller buttons; after SetController sorts buttons by id, value i indexes both buttons
	/// and controller_locks (7 slots, matching Max).
	/// </summary>
	public enum ControllerType {
		None=-1,
		Map=0,
		Jobs,
		Shop,
		Camera,
		Furniture,
		Clothes,
		Settings,
		Max,
	}

	/// <summary>
	/// One work button plus its state. busy is non-null only while the busy overlay is shown, which
	/// the IsBusy* methods test, and lock_obj is non-null while the button is locked.
	/// </summary>
	public class WorkIcon {
		public ButtonObject		button;
		public GameObject busy;
		public Common.Lock lock_obj;
	}
	public class Status {
		public Animation		anim;
		public Gauge			gauge;
		public SpriteRenderer	icon;

		/// <summary>
		/// Only the Animation is taken from the root; gauge and icon are assigned afterwards by
		/// SetMainStatus or SetStatus.
		/// </summary>
		public Status(Transform root){
			this.anim = root.GetComponent<Animation>();
		}
	}
	public class Basket {
		public SpriteRenderer	sr;
		public Food			food;
	}
	/// <summary>
	/// Queued unlock of one lock kind; id is a ControllerType, WorkType or area value depending on
	/// type, and 0 for the single shop, puzzle, dig and bone locks.
	/// </summary>
	public class UnlockPending {
		public Common.Lock.Types type;
		public int id;

		public UnlockPending(
			Common.Lock.Types _type,
			int _id
		){
			this.type = _type;
			this.id = _id;
		}
	}

    public Type type = Type.None;
    Manager m;
    GameObject root;
    GameObject level_up;

    List<ButtonObject>	buttons = new List<ButtonObject>();
	/// <summary>
	/// Static and indexed by WorkType, so the MainStatus panel that last ran SetInitWorkIcon owns
	/// these buttons and overlays.
	/// </summary>
	static WorkIcon[]	icon_works = new WorkIcon[] {
		new WorkIcon(),
		new WorkIcon(),
		new WorkIcon(),
		new WorkIcon()
	};
	/// <summary>
	/// Filled only for controllers that are still locked; a null slot means unlocked.
	/// </summary>
	static Common.Lock[] controller_locks = new Common.Lock[7];
	WorkIcon icon_airplane = new WorkIcon();

	static Common.Lock puzzle_lock;
	static Common.Lock dig_lock;
	static Common.Lock bone_lock;

	/// <summary>
	/// Three entries in status order (hunger, sleepiness, cleanliness as found in InitText), filled
	/// by SetMainStatus or SetStatus.
	/// </summary>
	List<Status> status = new List<Status>();
	GameObject food_area;
	ButtonObject button_fridge;
	RectTransform rect;
	Color ColorBasketDefault;

	public UIBottomHarvest ui_harvest;
	FurnitureController furniture_controller;
	PaintController paint_controller;

	Trash trash;
	CharacterUI ui_character;
	Character current_dog;

	[HideInInspector]
	public int status_dog_id = -1;

	List<Rank>					ranks = new List<Rank>();
	List<Transform>				skills = new List<Transform>();
	List<Basket>				baskets = new List<Basket>();
	/// <summary>
	/// Displayed maximum shown after the slash in the status text; Create sets it to the current
	/// level's maximum, and UpdateStatusText counts it up by one step at a time after a level
	/// change.
	/// </summary>
	static int					reserved_status_max;
	/// <summary>
	/// One slot per skill type, holding the exp popup created by ShowSkillExp.
	/// </summary>
	SkillExp[]					skill_exp = new SkillExp[3];
	public readonly static Color	SelectWork = Utils.Color(255, 147, 46, 1);
	public readonly static Color	UnSelectWork = Utils.Color(255, 237, 120, 1);
	public readonly static Color	LockWork = Utils.Color(1, 1, 1, 0);
	readonly static Color		ColorStatusFault = new Color(0.56f, 0.73f, 1);
	readonly static Color		ColorCarryBasket = new Color( 0.43f, 0.82f, 1 );
	readonly static Vector2		FoodPos = new Vector2( 0.03f, 0.03f );
	readonly static Vector2		WorkerFoodPos = new Vector2( -0.01f, 0.01f );
	readonly static Vector2[]	StatusGaugePos = new Vector2[] {
		new Vector2( 0.16f, 0.07f ),
		new Vector2( 0.17f, 0.07f ),
		new Vector2( 0.16f, 0.07f ),
	};
	readonly static Vector2		BusyPos = new Vector2( 0.07f, 0.03f );
	/// <summary>
	/// Indexed by (int)Type; GetContentsStartPos subtracts the root's y from it to get a local
	/// start position.
	/// </summary>
	readonly static float[]		ContentsStartPos = new float[] {
		-0.3f,-0.6f,-0.6f,-0.6f,-0.6f // root(-0.3f)から調整
	};
	/// <summary>
	/// Lock icon x offsets, indexed by ControllerType; a 0 entry places the lock at the button's x.
	/// </summary>
	readonly static float[]     ControllerLockX = new float[]
    {
        0.05f, 0.1f, 0.12f, 0f, 0.14f, 0.1f, 0f
    };
	readonly static float		PuzzleLockX	= 0.08f;
	readonly static float		DigLockX	= 0.05f;
	readonly static float		BoneLockX	= 0.1f;
	readonly static string		StatusVibrate = "StatusVibrate";
	/// <summary>
	/// Work choices as last shown on the Cooking, Flyer and Harvest buttons: 1 selected, 0 not
	/// selected, -1 locked. IsUpdateWorking compares it with the saved worker data.
	/// </summary>
	public int[]				work_button = new int[3];
	CustomText[]				status_text = new CustomText[3];
	SpriteRenderer[]			level_sprite = new SpriteRenderer[5];
	/// <summary>
	/// Lock icons added to locked work buttons, in button order; RemoveLockIcon plays and removes
	/// the first one.
	/// </summary>
	List<Animation>				un_lock_work_list = new List<Animation>();
	GameObject[]				arrow = new GameObject[3];

	List<Basket>				worker_baskets = new List<Basket>();		//ダッシュアイコン用

	readonly public static UnityEngine.Color	IgnoreFixColor = new Color(1, 1, 1, 0.6f);
	/// <summary>
	/// Unlocks waiting for a panel that can show them; HandlePendingUnlock removes entries once
	/// applied.
	/// </summary>
	static List<UnlockPending> unlock_pending = new List<UnlockPending>();
	/// <summary>
	/// Seconds of accumulated time before reserved_status_max steps up by one.
	/// </summary>
	const float UpdateLimit = 0.5f;
	float elapsed_time;

	GameObject current_speech;
	Coroutine coroutine;

	GameObject rank_up;
	ParticleSystem system;

	public ButtonObject bone;

	static GameObject new_mark;

	public bool FadeIn(){
		// Steps the panel 0.1 toward local zero; buttons are turned on only on arrival, so they
		// stay disabled while the panel slides.
		if( MoveTowards( this.transform, Vector2.zero, 0.1f ) ){
			SetButtonEnabled( true );
			return true;
		}
		return false;
	}
	public bool FadeOut(){
		// Unlike FadeIn, this leaves the button state unchanged.
		return MoveTowards( this.transform, GetContentsStartPos(), 0.1f );
	}

	void Update(){
		// On the main status panel, busy overlays are only updated while the jobs field is closed,
		// because SetInitWorkIcon already marked all four busy when it was open.
		if( type == Type.MainStatus ){
            Field fObj = UI.GetField();
            if (!UI.IsOpenJobsField())
            {
                WorkIcon button_works = icon_works[(int)WorkType.Catering];
                // Depressed catering button: shown busy while the main dog is catering and that
                // catering cannot be cancelled.
                if (button_works.button.state == ButtonObject.State.KeepDepression)
                {
                    if (Services.IsMainCatering() && !Services.CanCancelCatering(this.m.main_dog))
                    {
                        SetBusyIcon(button_works);
                    }
                    else
                    {
                        ReleaseBusyIcon(button_works);
                    }
                }
                else if (button_works.button.state == ButtonObject.State.Convex)
                {
                    // Raised catering button: shown busy when catering cannot be requested or the
                    // main dog is recovering.
                    if (!Services.CanRequestCatering(m.main_dog) || m.main_dog.IsStatusRecoverState())
                    {
                        SetBusyIcon(button_works);
                    }
                    else
                    {
                        ReleaseBusyIcon(button_works);
                    }
                }

                // The status-fault check is computed once and shared by the three non-catering
                // icons.
                bool status_fault = IsStatusFault();
                for (int i = 0; i < (int)WorkType.Catering; i++)
                {
                    UpdateWorkIcon(icon_works[i], status_fault);
                }
            }

			UpdateStatusGauge( m.data.worker[m.data.main_id] );
			UpdateStatusText (m.data.worker[m.data.main_id]);
		}
		else if( type == Type.Status ){
			Data.Worker dog = m.data.worker[status_dog_id];
			UpdateStatusGauge( dog );
			UpdateStatusText (dog);
		}
		// Runs for every panel type, so a Controller panel also applies controller unlocks and the
		// shop and area unlocks.
		HandlePendingUnlock ();
	}
	void UpdateStatusGauge( Data.Worker dog ){
		for( int i = 0 ; i < 3 ; i++ ){
			// Fraction of each status against the maximum for the dog's level; a status of 0 also
			// tints its icon with ColorStatusFault.
			status[i].gauge.Set( Utils.Per( dog.status[i], Data.GetStatusMaxToLevel( dog.level ) ) );
			status[i].icon.color = ( dog.status[i] == 0 ) ? ColorStatusFault : Color.white;
		}
	}
	void UpdateStatusText(Data.Worker dog)
	{
		for( int i = 0 ; i < 3 ; i++ ){
			// When the level's maximum differs from the shown one, accumulated time steps the
			// shown value up by one per UpdateLimit. The accumulation sits inside the per-status
			// loop, so each frame adds deltaTime three times; for example, going from 90 to 100
			// takes ten steps.
			if (reserved_status_max != Data.tMAX_STATUS[dog.level])
			{
                elapsed_time += Time.deltaTime;
                if (elapsed_time >= UpdateLimit)
                {
                    reserved_status_max += 1;
                    elapsed_time = 0;
                }
			}
            // The gauge uses the real maximum while the text uses the stepped value, so right
            // after a level-up the two can disagree for a few seconds.
            status_text[i].SetText(string.Empty + dog.status[i] + "/" + reserved_status_max);
		}
	}
	void UpdateWorkIcon (WorkIcon icon, bool status_fault) {
		// Only raised buttons outside the villa scene get busy or released here. A button with no
		// overlay turns busy on a status fault or on catering that cannot be cancelled, and any
		// raised button turns busy while the dog is recovering.
		if (icon.button.state == ButtonObject.State.Convex && m.scene_type != Manager.SceneType.Villa)
        {
            if ((icon.busy == null && (status_fault || (Services.IsMainCatering() && !CanMainCateringCancel()))) || m.main_dog.IsStatusRecoverState())
            {
                SetBusyIcon(icon);
            }else if(icon.busy != null && !status_fault)
            {
                if(!Services.IsMainCatering() || CanMainCateringCancel())
                {
                    ReleaseBusyIcon(icon);
                }
            }
        } else if (icon.button.state == ButtonObject.State.KeepDepression && m.main_dog.IsStatusRecoverState())
        {
            // A depressed work button is pushed again once the dog enters the recovering state.
            UI.PushedButton(icon.button);
        }
       
	}

	public bool MoveTowards( Transform t, Vector2 target, float speed ) {
		// Moves at most speed units per call; within 0.01 it snaps exactly onto target and reports
		// arrival. For example, going from y -0.6 to 0 at 0.1 takes six calls.
		Vector2 local_pos = Vector2.MoveTowards( t.localPosition, target, speed );
		Utils.SetPosition( t.transform, local_pos );
		if( Vector2.Distance( local_pos, target ) < 0.01f ) {
			Utils.SetPosition( t, target );
			return true;
		}
		return false;
	}

    static UIBottomContents GetObject(Manager m, Type type, GameObject ui_bottom_root) {
		GameObject prefab = PrefabData.GetUIBottomContents (type);
		// The prefab has no UIBottomContents of its own; the component is added here and given the
		// manager, type and root before anything else reads them.
		GameObject obj = GameObject.Instantiate<GameObject>(prefab, ui_bottom_root.transform, false);
		UIBottomContents uibc = obj.AddComponent<UIBottomContents>();
		uibc.name = prefab.name;
        uibc.m = m;
		uibc.type = type;
		uibc.root = ui_bottom_root;

		// Starts at the hidden position so that FadeIn slides it into view.
		Utils.SetPosition( uibc.transform, uibc.GetContentsStartPos() );

		return uibc;
	}
	public static UIBottomContents Create(Manager m, Type type, int dog_id, GameObject ui_bottom_root ) {
		UIBottomContents uibc = GetObject (m, type, ui_bottom_root);
		if (type == Type.Controller) {
			uibc.SetController ();
		} else if( type == Type.MainStatus ){
			// Sets the shared displayed maximum to the dog's current level so the status text
			// starts with no count-up.
			reserved_status_max = Data.tMAX_STATUS[m.data.worker[dog_id].level];
			uibc.SetMainStatus (dog_id);
		} else if( type == Type.Status ){
			reserved_status_max = Data.tMAX_STATUS [m.data.worker [dog_id].level];
			uibc.SetStatus (dog_id);
		}
		return uibc;
	}
	/// <summary>
	/// Builds the Makeover panel and selects the given furniture; furniture_type None or id -1
	/// means no preselection.
	/// </summary>
	public static UIBottomContents Create(Manager m, Furniture.Type furniture_type, int furniture_id, GameObject ui_bottom_root){
		UIBottomContents uibc = GetObject (m, Type.Makeover, ui_bottom_root);
		uibc.SetMakeover (furniture_type, furniture_id);
		return uibc;
	}
	/// <summary>
	/// Builds the Paint panel; there is no dog or furniture to pass.
	/// </summary>
	public static UIBottomContents Create(Manager m, GameObject ui_bottom_root){
		UIBottomContents uibc = GetObject (m, Type.Paint, ui_bottom_root);
		uibc.SetPaint ();
		return uibc;
	}

	void InitButton() {
        // Cleared because SetSelectWork refills it for the buttons found below.
        un_lock_work_list.Clear();
		Utils.SetList( transform, buttons );
		foreach( ButtonObject b in buttons ){
			// Fridge buttons are not initialized here; CreateFoodArea initializes its own fridge
			// button.
			if( b.type != ButtonObject.Type.StatusFridge ){
				b.Init();
				if (b.type == ButtonObject.Type.ButtonJobs)
				{
					if (UI.IsOpenJobsField())
					{
						// Keeps the Jobs button pressed when the panel is rebuilt while the jobs
						// field is already open.
						b.SetKeepDepression();
					}
				}else if (b.type == ButtonObject.Type.SelectWork)
				{
					SetSelectWork(b);
				}
			}
		}
	}
	void InitText(){
		status_text [0] = transform.Find ("StatusHunger/contents/text").GetComponent<CustomText>();
		status_text [1] = transform.Find ("StatusSleepiness/contents/text").GetComponent<CustomText>();
		status_text [2] = transform.Find ("StatusCleanliness/contents/text").GetComponent<CustomText> ();
	}
	void InitLevelSprite(){
		GameObject star = this.transform.Find ("Level").gameObject;
		// All five stars are reset to empty before SetLevelStar fills them, so a redraw after
		// level-up leaves no stale stars.
		for( int i = 0; i < 5; i++ ) {
			level_sprite[i] = star.transform.Find("star_"+i).GetComponent<SpriteRenderer>();
			level_sprite[i].sprite = SpriteCommon.GetUiLevelStar(SpriteCommon.LevelStarType.NONE);
		}
		SetLevelStar ();
	}
	void SetLevelStar()
	{
		int level = -1;
		if (type == Type.MainStatus) {
			level = m.data.worker[m.data.main_id].level;
		} else {
			level = m.data.worker [status_dog_id].level;
		}
		// Lights the first level stars; for example, level 3 lights star_0 to star_2.
		for (int i = 0; i < level; i++) {
			level_sprite[i].sprite = SpriteCommon.GetUiLevelStar (SpriteCommon.LevelStarType.ON);
		}
	}
	/// <summary>
	/// Disabled means not touchable and drawn with IgnoreFixColor (alpha 0.6); enabled means drawn
	/// white.
	/// </summary>
	public void SetFixButtonEnable(bool enabled){
		ButtonObject fix = transform.Find( "Work/b_fix_work" ).GetComponent<ButtonObject>();
		fix.SetEnabled( enabled );
		if (enabled) {
			fix.SetButtonColor (Color.white);
		} else {
			fix.SetButtonColor (IgnoreFixColor);
		}
	}
	void SetSelectWork(ButtonObject b){
		SpriteRenderer sr = b.GetComponent<SpriteRenderer> ();
		Field.ButtonEnabled (b);
		// The button name picks the WorkType index; the saved working value then chooses selected
		// (1), unselected (0) or locked (any other value).
		int work_id = -1;
		if (b.name == "b_cooking") {
			work_id = (int)WorkType.Cooking;
		} else if (b.name == "b_flyer") {
			work_id = (int)WorkType.Flyer;
		} else if (b.name == "b_harvest") {
			work_id = (int)WorkType.Harvest;
		}
		if (m.data.worker [status_dog_id].working [work_id] == 1) {
			sr.color = SelectWork;
			work_button [work_id] = 1;
		} else if (m.data.worker [status_dog_id].working [work_id] == 0) {
			sr.color = UnSelectWork;
			work_button [work_id] = 0;
		} else {
			sr.color = UnSelectWork;
			work_button [work_id] = -1;
			// A locked work button is dimmed and gets a lock icon, put on the Default sorting
			// layer and offset to the button's corner, then queued for RemoveLockIcon.
			Field.ButtonDisabled (b, 0.5f);
			Animation un_lock_work = Utils.Load("Prefab/UI/lock_icon", b.transform) .GetComponent<Animation>();
			SpriteRenderer body = un_lock_work.transform.Find ("body").GetComponent<SpriteRenderer>();
			body.sortingLayerName = "Default";
			SpriteRenderer handle = body.transform.Find ("handle").GetComponent<SpriteRenderer>();
			handle.sortingLayerName = "Default";
			un_lock_work.name = "lock_icon";
			Utils.SetPosition (un_lock_work.transform, new Vector2 (0.09f, 0.05f));
            un_lock_work_list.Add(un_lock_work);
		}
	}

	public void SetButtonEnabled( bool enabled ) {
		foreach( ButtonObject b in buttons ) {
			b.SetEnabled( enabled );
		}
	}
	public void SetButtonDepression( ButtonObject.Type button_type ) {
		// Throws if no button of that type is in the list; it also registers the button as its
		// group's current one.
		ButtonObject b = buttons.Find( a => a.type == button_type );
		b.SetKeepDepression();
		UI.SetCurrentButton( b.group, b );
	}
	public ButtonObject GetControllerButton( ControllerType type ) {
		// Relies on the id sort done in SetController, so it is only meaningful on a Controller
		// panel.
		return buttons[ (int)type ];
	}
	void SetController() {
		InitButton();
		SetButtonEnabled( false );
		// Sorted by id so that list position equals the ControllerType value used by the lock loop
		// and by GetControllerButton.
		buttons.Sort (delegate(ButtonObject a, ButtonObject b) {
			return a.id - b.id;
		});
		for (int i = 0; i < (int)ControllerType.Max; i++)
        {
            var achievement = Tutorial.IsControllerAchievement((ControllerType)i);
            // A controller gets a lock while its tutorial achievement is still open or while its
            // unlock is queued; keeping the lock while queued lets HandlePendingUnlock play the
            // unlock on it.
            if (achievement != null || IsPendingUnlock(Common.Lock.Types.Controller, i))
            {
                Vector2 pos = new Vector2(ControllerLockX[i], 0.08f);
                controller_locks[i] = new Common.Lock(buttons[i].transform, pos, Common.Lock.Types.Controller);
            }
            else if (i == (int)ControllerType.Jobs && m.data.purchase_new == 1)
			{
				GameObject mark = PrefabData.GetNewMark();
				new_mark = GameObject.Instantiate<GameObject> (mark, buttons [i].transform, false);
				new_mark.name = mark.name;
				Vector2 pos = new Vector2(0.06f,0.09f);
				Utils.SetPosition( new_mark.transform, pos );
			}
		}
	}
		
	public void CreateFoodArea( bool touch = true ){
		// Does nothing if an area already exists or in the villa scene.
		if (food_area == null && m.scene_type != Manager.SceneType.Villa) {
			GameObject prefab = PrefabData.GetFoodArea ();
			food_area = GameObject.Instantiate<GameObject> (prefab, transform, false);
			food_area.name = prefab.name;
			button_fridge = food_area.transform.Find ("icon_fridge").GetComponent<ButtonObject> ();
			button_fridge.Init ();

			baskets.Clear ();
			// Each basket is filled from the main dog's saved harvest slot of the same index; the
			// food's id is that index, which CarryFood and related methods use to find its basket.
			int basket_num = 8;
			for (int i = 0; i < 8; ++i) {
				Basket basket = new Basket ();
				basket.sr = food_area.transform.Find ("basket_" + i).GetComponent<SpriteRenderer> ();
				if (basket_num > i) {
					Data.eFoodType type = m.data.worker [m.data.main_id].harvest [i];
					if (type != Data.eFoodType.NONE) {
						CreateFood (basket, type, i, touch, FoodPos);
					}
					baskets.Add (basket);
				} else {
					GameObject food_lock = Common.CreateLockIcon (basket.sr.transform, new Vector2 (0.03f, 0.03f));
				}
			}
			// The tint that FixFood and LeaveFood restore.
			ColorBasketDefault = Color.white;
		}
	}
	public void RemoveFoodArea(){
		if (food_area != null) {
			button_fridge = null;
			// Destroying the area also destroys the food objects under it, so only the references
			// need clearing.
			baskets.Clear ();
			Destroy(food_area);
			food_area = null;
		}
	}
	public void CreateFood(Basket basket, Data.eFoodType type, int food_id, bool touch, Vector2 food_pos){
		GameObject prefab = PrefabData.GetFood ();	
		basket.food = GameObject.Instantiate<GameObject> (prefab, basket.sr.transform, false).GetComponent<Food> ();
		basket.food.name = prefab.name;
		Utils.SetPosition (basket.food.transform, food_pos);
		// The food is told the bg_filter rect as its status drop area; touch decides whether the
		// player can drag it.
		basket.food.Init (type, food_id, 10000);
		basket.food.SetStatus (rect);
		basket.food.SetEnabled (touch);
	}
	public void RemoveFood(Basket basket){
		if (basket.food != null) {
			Destroy (basket.food.gameObject);
			basket.food = null;
			// sr is cleared too, so the basket object is no longer usable after this; worker
			// baskets are discarded right after.
			basket.sr = null;
		}
	}

	public void CreateFoodAreaForHarvest(Field field){
		// Rebuilds the area without touch so the harvest copy starts from the saved harvest slots.
		RemoveFoodArea ();
		CreateFoodArea (false);
		// Takes a point 1.45 below the field, converts it into the area parent's space and keeps
		// only its y, then reparents the area to the field.
		Vector2 pos = food_area.transform.parent.InverseTransformPoint(field.transform.TransformPoint(new Vector2(field.transform.localPosition.x, field.transform.localPosition.y-1.45f)));
		Utils.SetPosition (food_area.transform, new Vector2(-0.1f, pos.y));
		food_area.transform.SetParent (field.transform);
		foreach (Basket basket in baskets) {
			if (basket.food != null) {
				Utils.SetPosition( basket.food.transform, FoodPos );
			}
		}
		// The fridge icon is hidden during harvest.
		button_fridge.gameObject.SetActive (false);
	}
	public void RemoveFoodAreaForHarvest(){
		RemoveFoodArea ();
	}
	public Vector2 GetEmptyBasketPos(){
		Vector2 pos = Vector2.zero;
		// Returns the world position of the first empty basket, or Vector2.zero when all are full
		// or there is no area.
		Basket empty_basket = baskets.Find (b => b.food == null);
		if (empty_basket != null) {
			pos = empty_basket.sr.transform.position;
		}
		return pos;
	}
	public void FoodIntoBasket(Data.eFoodType type){
		// Fills the first empty basket; the basket index becomes the food id. Nothing happens when
		// all are full.
		Basket empty_basket = baskets.Find (b => b.food == null);
		if (empty_basket != null) {
			CreateFood (empty_basket, type, baskets.IndexOf(empty_basket), false, FoodPos);
		}
	}

	public void CreateUIHarvest(){
		GameObject prefab = PrefabData.GetUIBottomHarvest ();
		// Placed under the parent, beside this panel rather than inside it.
		ui_harvest = GameObject.Instantiate<GameObject> (prefab, transform.parent, false).GetComponent<UIBottomHarvest> ();
		ui_harvest.name = prefab.name;
		ui_harvest.Init (m);
	}
	public void RemoveUIHarvest(){
		if (ui_harvest != null) {
			Destroy (ui_harvest.gameObject);
			ui_harvest = null;
		}
	}

	public void SetTrash(){
		GameObject prefab = PrefabData.GetTrash ();
		trash = GameObject.Instantiate<GameObject> (prefab, transform, false).GetComponent<Trash> ();
		trash.name = prefab.name;
		trash.Init (5000);
		// Only food already in baskets learns the trash rect; food added later is not updated
		// here.
		foreach (Basket basket in baskets) {
			if (basket.food != null) {
				basket.food.SetTrash (trash.GetRect ());
			}
		}
	}
	public void RemoveTrash(){
		if (trash != null) {
			Destroy (trash.gameObject);
			trash = null;
		}
	}
	public Trash GetTrash(){
		return trash;
	}

	CharacterUI SetUICharacter(int dog_id){
		Transform character_root = transform.Find ("CharacterArea");
		CharacterUI ui = CharacterUI.CreateUI (m, character_root, CharacterUI.UIType.Status, Character.Type.Dog, dog_id);
		// Sorting orders 5000 for the frame, 5001 for the area and 5002 for the character keep the
		// character drawn above its frame.
		character_root.transform.Find ("frame").GetComponent<SpriteRenderer>().sortingOrder = 5000;
		character_root.transform.Find("area").GetComponent<SpriteRenderer>().sortingOrder = 5001;
		ui.SetOrderInLayer (5002);
		return ui;
	}

	void SetMainStatus( int dog_id ) {
		// Drop rect given to basket food through SetStatus.
		rect = transform.Find( "bg_filter" ).GetComponent<RectTransform>();
		status_dog_id = dog_id;
		ui_character = SetUICharacter (dog_id);

		status.Clear();
		for( int i = 0 ; i < 3 ; i++ ){
            //ステータスの初期化(ゲージ・アイコン)
			Transform ts = transform.Find( "Status" + Converter.StatusStr((Data.CharacterData.eStatus)i) );
			Status s = new Status( ts );
			// A fresh gauge is added under each status node and filled from the maximum for this
			// dog id.
			s.gauge = GameObject.Instantiate<GameObject>( PrefabData.GetGauge( Gauge.Style.Normal ), ts, false ).GetComponent<Gauge>();
			Utils.SetPosition( s.gauge.transform, StatusGaugePos[i] );
			s.gauge.Init( 0.18f );
			Data.Worker dog = m.data.worker[dog_id];
			s.gauge.Set( Utils.Per( dog.status[i], Data.GetStatusMax( dog_id ) ) );
			s.icon = ts.Find( "contents/icon" ).GetComponent<SpriteRenderer>();
			status.Add( s );
		}

		ranks.Clear();
		skills.Clear();
		// Order cooking, flyer, harvest matches the skill-type index used by ShowSkillExp.
		skills.AddRange (new Transform[] { transform.Find ("Work/b_cooking"), transform.Find ("Work/b_flyer"), transform.Find ("Work/b_harvest") });
		// Food created before this panel existed is pointed at the new drop rect.
		foreach (Basket b in baskets) {
			if (b.food != null) {
				b.food.SetStatus (rect);
			}
		}

		// InitText and InitButton must run before InitLevelSprite and SetInitWorkIcon, which read
		// status_text and the buttons list.
		this.InitText ();
		InitButton();
		InitLevelSprite();
		SetButtonEnabled( false );
		SetInitWorkIcon();
		// Each of the three locks is created while the puzzle achievement is still open, or while
		// its own unlock is queued; the static fields keep the lock for HandlePendingUnlock.
		if (Tutorial.IsPuzzleAchievement() != null || IsPendingUnlock(Common.Lock.Types.Bone, 0))
		{
			Vector2 pos = new Vector2(BoneLockX, 0.09f);
			bone_lock = new Common.Lock(buttons.Find(a => a.type == ButtonObject.Type.LevelBone).transform, pos, Common.Lock.Types.Dig);
		}
		if (Tutorial.IsPuzzleAchievement() != null || IsPendingUnlock(Common.Lock.Types.Puzzle, 0))
		{
			Vector2 pos = new Vector2(PuzzleLockX, 0.08f);
			puzzle_lock = new Common.Lock(transform.Find("icon_puzzle"), pos, Common.Lock.Types.Puzzle);
		}
		if (Tutorial.IsPuzzleAchievement() != null || IsPendingUnlock(Common.Lock.Types.Dig, 0))
		{
			Vector2 pos = new Vector2(DigLockX, 0.08f);
			dig_lock = new Common.Lock(transform.Find("icon_dig"), pos, Common.Lock.Types.Dig);
		}
	}

	void SetStatus( int dog_id ) {
		status_dog_id = dog_id;
		// Takes the character shown on the status panel for this id.
		current_dog = m._getCharacter (Character.Type.Dog, status_dog_id);
		ui_character = SetUICharacter (dog_id);

		status.Clear();
		for( int i = 0 ; i < 3 ; i++ ){
			Transform ts = transform.Find( "Status" + Converter.StatusStr((Data.CharacterData.eStatus)i) );
			Status s = new Status( ts );
			s.gauge = GameObject.Instantiate<GameObject>( PrefabData.GetGauge( Gauge.Style.Normal ), ts, false ).GetComponent<Gauge>();
			Utils.SetPosition( s.gauge.transform, StatusGaugePos[i] );
			s.gauge.Init(0.18f);
			Data.Worker dog = m.data.worker[dog_id];
			s.gauge.Set( Utils.Per( dog.status[i], Data.GetStatusMax( dog_id ) ) );
			s.icon = ts.Find( "contents/icon" ).GetComponent<SpriteRenderer>();
			status.Add( s );
		}
		// Must follow the status_dog_id assignment, because CreateWorkerBasket only acts when the
		// id matches.
		CreateWorkerBasket (dog_id);

		ranks.Clear();
		skills.Clear();
		skills.AddRange (new Transform[] { transform.Find ("Work/b_cooking"), transform.Find ("Work/b_flyer"), transform.Find ("Work/b_harvest") });

		this.InitText ();
		InitButton();
		// The fix button starts disabled because work_button still equals the saved working
		// values.
		SetFixButtonEnable( false );
		InitLevelSprite();
		SetButtonEnabled( false );
		SetInitWorkerIcon ();
	}
	public void CreateWorkerBasket(int dog_id){
		// Ignored on any other panel type or for another dog, so callers can pass any id.
		if (type == Type.Status && this.status_dog_id == dog_id) {
			ClearWorkerBasket ();
			// The count equals the loop bound, so all five baskets are filled from the dog's first
			// five harvest slots.
			int dash_bonus_count = 5;
			for (int i = 0; i < 5; ++i) {
				Basket basket = new Basket ();
				basket.sr = transform.Find ("Basket/basket_" + i).GetComponent<SpriteRenderer> ();
				if (dash_bonus_count > i) {
					Data.eFoodType type = m.data.worker [dog_id].harvest [i];
					if (type != Data.eFoodType.NONE) {
						CreateFood (basket, type, i, false, WorkerFoodPos);
					}
					worker_baskets.Add (basket);
				}
			}
		}
	}
	void ClearWorkerBasket(){
		for (int i = 0; i < 5; ++i) {
			// Destroys any child named lock under the five basket nodes.
			Transform lock_obj = transform.Find ("Basket/basket_" + i + "/lock");
			if (lock_obj != null) {
				Destroy (lock_obj.gameObject);
			}
		}
		foreach (Basket basket in worker_baskets) {
			RemoveFood (basket);
		}
		worker_baskets.Clear ();
	}
	public void FoodIntoBasket(int dog_id, Data.eFoodType type){
		// Adds food to the first empty worker basket, only on this dog's Status panel.
		if (this.type == Type.Status && this.status_dog_id == dog_id) {
			Basket empty_basket = worker_baskets.Find (b => b.food == null);
			if (empty_basket != null) {
				CreateFood (empty_basket, type, worker_baskets.IndexOf (empty_basket), false, WorkerFoodPos);
			}
		}
	}


	void SetMakeover( Furniture.Type furniture_type, int furniture_id ) {
		// The makeover prefab is expected to carry a FurnitureController; it is initialized before
		// furniture touch is enabled.
		furniture_controller = GetComponent<FurnitureController>();
		furniture_controller.Init(m);
		FurnitureController.SetFurnituresTouchEnabled ( true );
		if (furniture_type != Furniture.Type.None && furniture_id != -1) {
			furniture_controller.CreateSelectFurniture (furniture_type, furniture_id);
		}
	}
	public FurnitureController GetFurnitureController(){
		return furniture_controller;
	}

	void SetPaint(){
		// The paint prefab is expected to carry a PaintController.
		paint_controller = GetComponent<PaintController> ();
		paint_controller.Init (m);
	}
	public PaintController GetPaintController(){
		return paint_controller;
	}

	void SetInitWorkIcon() {
		// Binds the static icons to this panel's buttons by button type, so the static array
		// follows the latest MainStatus panel.
		icon_works [(int)WorkType.Catering].button = buttons.Find (b => b.type == ButtonObject.Type.Lunch);
		icon_works [(int)WorkType.Cooking].button = buttons.Find (b => b.type == ButtonObject.Type.Kitchen);
		icon_works [(int)WorkType.Flyer].button = buttons.Find (b => b.type == ButtonObject.Type.Flyer);
		icon_works [(int)WorkType.Harvest].button = buttons.Find (b => b.type == ButtonObject.Type.Harvest);
		Vector2 pos = new Vector2(0.21f, 0.12f);
		// Each work kind gets a lock at (0.21, 0.12) while its achievement is open or its unlock
		// is queued.
		for (int i = 0; i < (int)WorkType.Max; i++)
        {
            var achievement = Tutorial.IsWorkAchievement((WorkType)i);
            if (achievement != null || IsPendingUnlock(Common.Lock.Types.Work, i))
            {
                icon_works[i].lock_obj = new Common.Lock(icon_works[i].button.transform, pos, Common.Lock.Types.Work);
            }
        }

		Field field = UI.GetField ();
		WorkIcon target = null;
		if( field != null ){
			if (field.type == Field.Type.Cooking)
            {
				target = icon_works [(int)WorkType.Cooking];
			}else if (field.type == Field.Type.Flyers)
            {
				target = icon_works [(int)WorkType.Flyer];
			}else if (field.type >= Field.Type.HarvestStrawberry && field.type <= Field.Type.HarvestMushroom)
            {
				target = icon_works [(int)WorkType.Harvest];
			}
		} else if (Services.IsMainCatering ()) {
			target = icon_works [(int)WorkType.Catering];
			if (!Services.CanCancelCatering (this.m.main_dog)) {
				SetBusyIcon (target);
			}
			target.button.Depression ();
			UI.SetCurrentButton (target.button.group, target.button);
		} else if (!Services.CanRequestCatering(m.main_dog)) {
			SetBusyIcon( icon_works[(int)WorkType.Catering] );
		}
		// With the jobs field open every work icon, catering included, is marked busy; in the
		// villa, on a status fault or during catering that cannot be cancelled, only the first
		// three are.
		if (UI.IsOpenJobsField())
        {
			for (int i = 0; i < (int)WorkType.Max; ++i) {
				SetBusyIcon (icon_works[i]);
			}
		}else if (m.scene_type == Manager.SceneType.Villa || IsStatusFault() || (Services.IsMainCatering() && !CanMainCateringCancel())) {
			for (int i = 0; i < (int)WorkType.Catering; ++i) {
				SetBusyIcon (icon_works[i]);
			}
		}
	}

	void SetInitWorkerIcon() {
		icon_airplane.button = buttons.Find (b => b.type == ButtonObject.Type.AirPlane);
		// A dog already in the villa visit list shows the airplane pressed; otherwise, a reg of 0
		// marks it busy.
		if (m.data.villa_data.visit_list.Contains (status_dog_id)) {
			icon_airplane.button.SetKeepDepression ();
		} else if (m.data.villa_data.reg == 0) {
			SetBusyIcon (icon_airplane);
		}
	}

	bool IsStatusFault(){
		Data.Worker dog = m.data.worker[status_dog_id];
		// A fault is either a fault state or any status at exactly 0.
		return Common.IsStatusFault (dog.state) || Array.IndexOf (dog.status, 0) != -1;
	}
	public int GoHoliday() {
        Data.Worker worker = m.data.worker[status_dog_id];
		// The dog leaves the kitchen part-timers first, then is marked GO_VILLA and added to the
		// villa visit list.
		ParttimeManager.RemoveKitchenParttimer (ParttimeManager.GetWorkerArea (status_dog_id), status_dog_id);

        m.data.SetState(status_dog_id, ParttimeManager.eState.GO_VILLA);
        m.data.AddVillaVisitList(status_dog_id);

        Character c = null;
		// When the dog is in the current area its character is sent to the villa carrying wine. In
		// the villa scene it is brought in at the wagon, added to the dog list and sent on. In the
		// store scene the state goes back to NONE.
		if (Manager.IsCurrent (m.data.main_area, status_dog_id)) {
            if (UI.IsOpenJobsField())
            {
                //本来ならjobs情報からCharacterを取得すべきだが、簡単のため、strayworkの情報から取得してしまう
                c = m._getCharacter(Character.Type.Dog, status_dog_id);
            }
            else
            {
                c = Manager.GetCharacter(Character.Type.Dog, status_dog_id);
            }
			c.SetPurpose (Target.Purpose.Villa);
			c.AddItem (Item.Type.Wine);
		} else if (m.scene_type == Manager.SceneType.Villa) {
			VillaManager vm = m as VillaManager;
			c = vm.VillaInDogs (status_dog_id);
			c.SetPurposePos (Target.Purpose.Wagon);
            Utils.CheckAdd(m.dogs, c);
			c.SetPurpose(Target.Purpose.Villa);
		} else if (m.scene_type == Manager.SceneType.Store) {
            m.data.SetState(status_dog_id, ParttimeManager.eState.NONE);
        }
        // The workplace becomes the villa area in every case; the dog id is returned.
        m.data.SetWorkPlace(status_dog_id, Data.ePlace.VILLA_AREA);
		return status_dog_id;
	}

	public void SetUICharacterPose(CharacterUI.UIPose ui_pose){
		if (ui_character != null) {
			ui_character.SetUIPose (ui_pose);
		}
	}

    //ケータリングがキャンセルできるかどうか
    private bool CanMainCateringCancel()
    {
        Character dog = m.main_dog;
        return Services.CanCancelCatering(dog);
    }

	void SetBusyIcon( WorkIcon icon ) {
		// Creates the overlay only if it is missing, so repeated calls per frame do not stack it;
		// ReleaseBusyIcon is likewise a no-op when no overlay exists.
		if (icon.busy == null) {
			GameObject prefab = PrefabData.GetBusy ();
			icon.busy = GameObject.Instantiate<GameObject> (prefab, icon.button.transform, false);
			icon.busy.name = prefab.name;
			Utils.SetPosition( icon.busy.transform, BusyPos );
		}
	}
	void ReleaseBusyIcon( WorkIcon icon ) {
		if( icon.busy != null ) {
			Destroy( icon.busy );
			icon.busy = null;
		}
	}

	//-------------------------------------------------------------------
	// CommonのLockに用意されているプロパティから目的の鍵を返す
	//-------------------------------------------------------------------
	public Common.Lock GetControllerLock( ControllerType type) {
		// Null when that controller is unlocked or was never locked.
		return controller_locks[(int)type];
	}
	/// <summary>
	/// Static, so the value set by the latest MainStatus panel is returned.
	/// </summary>
	public Common.Lock GetBoneLock(){
		return bone_lock;
	}
	public Common.Lock GetPuzzleLock(){
		return puzzle_lock;
	}
	public Common.Lock GetDigLock(){
		return dig_lock;
	}

	void _vibrate(Status st){
		// A status already vibrating is not restarted, so rapid calls do not cut the animation
		// short.
		if( st.anim.isPlaying )
			return;
		Utils.Play( st.anim, StatusVibrate, 1.0f );
	}
	public void Vibrate(Data.CharacterData.eStatus status_type = Data.CharacterData.eStatus.NONE) {
		_vibrate(status[(int)status_type]);
	}

	Vector2 GetContentsStartPos() {
		// x stays where it is; y is the per-type start minus the root's y. For example, type
		// MainStatus with root y -0.3 gives -0.6 + 0.3 = -0.3.
		return new Vector2 (transform.localPosition.x, ContentsStartPos [(int)type] - root.transform.localPosition.y);
	}
	public WorkIcon GetWorkIcon(WorkType type){
		return icon_works [(int)type];
	}

	public void SetFridge(Fridge fridge){
		// Gives every food in a basket the fridge's rect as a drop target; RemoveFridge clears it
		// with null.
		for (int i = 0; i < baskets.Count; i++) {
			if (baskets [i].food != null) {
				baskets [i].food.SetFridge (fridge.GetRect ());
			}
		}
	}

	public void RemoveFridge(){
		for (int i = 0; i < baskets.Count; i++) {
			if (baskets [i].food != null) {
				baskets [i].food.SetFridge (null);
			}
		}
	}

	public ButtonObject GetButtonFridge(){
		return button_fridge;
	}

	public void ShowSkillExp(Data.CharacterData.eSkillType skill_type)
    {
		// Any earlier popup for this skill is removed, so at most one exists per skill.
		HideSkillExp (skill_type);
		// The popup is parented to the work button for this skill from skills.
		skill_exp[(int)skill_type] = GameObject.Instantiate<GameObject> (PrefabData.GetExp (), skills [(int)skill_type], false).GetComponent<SkillExp> ();
		skill_exp [(int)skill_type].Init (3000);
	}

	public void HideSkillExp(Data.CharacterData.eSkillType skill_type){
		if (skill_exp[(int)skill_type] != null) {
			Destroy (skill_exp [(int)skill_type].gameObject);
			skill_exp [(int)skill_type] = null;
		}
	}

	public void CarryFood(Food food)
    {
		// All four basket methods index baskets by food.id and are no-ops when no food area
		// exists. Carrying tints the basket at alpha 0.7; hovering over it shows full alpha.
		if (baskets.Count > 0) {
			baskets [food.id].sr.color = UIBottomContents.ColorCarryBasket;
			baskets [food.id].sr.color = Utils.Alpha( baskets[food.id].sr.color, 0.7f);	
		}
	}
	public void EnterFood(Food food)
    {
		if (baskets.Count > 0) {
			baskets [food.id].sr.color = UIBottomContents.ColorCarryBasket;
			baskets [food.id].sr.color = Utils.Alpha( baskets[food.id].sr.color, 1.0f);	
		}
	}
	public void FixFood(Food food)
    {
		if (baskets.Count > 0) {
			baskets [food.id].sr.color = ColorBasketDefault;
		}
	}
	public void LeaveFood(Food food)
    {
		if (baskets.Count > 0) {
			baskets [food.id].sr.color = ColorBasketDefault;
			// Leaving removes the food from saved data for the main dog as well as from the
			// basket.
			m.data.RemoveBasket ( m.data.main_id, food.id);
			Destroy (baskets [food.id].food.gameObject);
			baskets [food.id].food = null;
		}
	}

	public void SetWorkButtonColor(ButtonObject button, int on_off){
		SpriteRenderer sr = button.GetComponent<SpriteRenderer>();
		// Only 1 means selected; 0 and -1 both use the unselected color.
		if(on_off == 1){
			sr.color = SelectWork;
		}else{
			sr.color = UnSelectWork;
		}
	}

	public void SetFixButton(){
		// The fix button is enabled exactly when a work choice differs from the saved data.
		if(IsUpdateWorking()){
			SetFixButtonEnable(true);
		}else{
			SetFixButtonEnable(false);
		}
	}

	public bool IsUpdateWorking(){
		for (int i = 0; i < 3; i++) {
			// Returns true at the first of the three slots that differs from the saved working
			// value.
			if (this.m.data.worker [status_dog_id].working [i] != work_button [i]) {
				return true;
			}
		}
		return false;
	}

	public void DestroyUILevelUp(ButtonObject button){
		// Calls UI.CancelLevelBone only when a level-up object exists.
		if (level_up != null) {
			GameObject.Destroy (level_up);
			level_up = null;
			UI.CancelLevelBone (button, null);
		}
	}

	public void SetLevelUpDog(){
		Sound.PlaySe (Sound.SeType.Mission_Complete);
		// Redraws the stars for the new level, then plays the rank-up effect and arrows.
		this.InitLevelSprite ();
		SetRankUpAnim ();
		SetRankUpArrow ();
		if (type == Type.Status) {
			// Only the worker Status panel unlocks a work button and plays a lock icon on
			// level-up.
			SetLevelUpWorkButton ();
			RemoveLockIcon ();
		}
	}

	void SetRankUpAnim(){
		rank_up = Utils.Load ("Prefab/Common/effect_rank_up", transform).gameObject;
		Animation anim = rank_up.GetComponent<Animation> ();
		// The effect's position depends on the panel type.
		if (type == Type.MainStatus) {
			Utils.SetPosition (anim.transform, new Vector2 (0.2f, 0.65f));
		} else if(type == Type.Status){
			Utils.SetPosition (anim.transform, new Vector2 (0.27f, 0.65f));
		}
		Utils.Play (anim, "EffectRankUp");
		system = rank_up.GetComponent<ParticleSystem> ();
		system.Play ();
	}

	void SetLevelUpWorkButton(){
		GameObject button_root = transform.Find ("Work").gameObject;
		ButtonObject button = null;
		SpriteRenderer sr = null;
		// Level 2 opens and selects flyer (slot 1) and level 3 opens and selects harvest (slot 2);
		// other levels change nothing.
		if (this.m.data.worker [status_dog_id].level == 2) {
			button = button_root.transform.Find ("b_flyer").GetComponent<ButtonObject> ();
			Field.ButtonEnabled (button);
			sr = button.GetComponent<SpriteRenderer> ();
			sr.color = SelectWork;
			work_button [1] = 1;
		} else if (this.m.data.worker [status_dog_id].level == 3) {
			button = button_root.transform.Find ("b_harvest").GetComponent<ButtonObject> ();
			Field.ButtonEnabled (button);
			sr = button.GetComponent<SpriteRenderer> ();
			sr.color = SelectWork;
			work_button [2] = 1;
		}
	}

	//送り出しスポットに鍵がかかっていなければ、解放
	void RemoveLockIcon(){
		// Plays the first queued lock icon's Unlock animation and drops it from the list, so each
		// level-up opens the earliest locked button.
		if (un_lock_work_list.Count > 0) {
			Animation un_lock_icon = un_lock_work_list [0];
            Utils.Play(un_lock_icon, "Unlock");
			un_lock_work_list.RemoveAt (0);
		}
	}

	void SetRankUpArrow(){
		Animation[] rank_up_arrow = new Animation[3];
		// Three arrows, one per status, placed at x positions that depend on the panel type.
		for(int i = 0; i < 3 ; i++ ){
			arrow[i] = Utils.Load( "Prefab/UI/rankup_arrow", transform ).gameObject;
			rank_up_arrow [i] = arrow [i].GetComponent<Animation> ();
			rank_up_arrow [i].name = "arrow_" + i;
			if (type == Type.MainStatus) {
				if (i == 0) {
					Utils.SetPosition (rank_up_arrow [i].transform, new Vector2 (0.95f, 0.18f));
				} else if (i == 1) {
					Utils.SetPosition (rank_up_arrow [i].transform, new Vector2 (1.35f, 0.18f));
				} else if (i == 2) {
					Utils.SetPosition (rank_up_arrow [i].transform, new Vector2 (1.72f, 0.18f));
				}
			} else if (type == Type.Status) {
				if (i == 0) {
					Utils.SetPosition (rank_up_arrow [i].transform, new Vector2 (0.81f, 0.33f));
				} else if (i == 1) {
					Utils.SetPosition (rank_up_arrow [i].transform, new Vector2 (1.18f, 0.33f));
				} else if (i == 2) {
					Utils.SetPosition (rank_up_arrow [i].transform, new Vector2 (1.53f, 0.33f));
				}
			}
			Utils.Play(rank_up_arrow [i], "RankUpArrow");
		}
	}
	/// <summary>
	/// Cleans up what SetRankUpAnim and SetRankUpArrow created; each part is checked, so calling it
	/// twice is harmless.
	/// </summary>
	public void RemoveRankUpItems(){
		if (system != null) {
			Destroy (system.gameObject);
			system = null;
		}
		if (rank_up != null) {
			Destroy (rank_up);
			rank_up = null;
		}
		for (int i = 0; i < 3; i++) {
			if (arrow [i] != null) {
				Destroy (arrow [i]);
				arrow [i] = null;
			}
		}
	}

	public void SetUnLockSpeech(Data.CharacterData.eSkillType skill){
		// Only one speech exists at a time; a new one replaces the old.
		if (current_speech != null) {
			Destroy (current_speech);
			current_speech = null;
		}
		GameObject button = null;
		if (skill == Data.CharacterData.eSkillType.FLYERS) {
			button = transform.Find ("Work/b_flyer").gameObject;
		} else if (skill == Data.CharacterData.eSkillType.HARVEST) {
			button = transform.Find ("Work/b_harvest").gameObject;
		}
		current_speech = Utils.Load ("Prefab/UI/un_lock_speech", button.transform).gameObject;
		// Takes the five star sprites inside the speech so SetStar can clear the higher ones.
		SpriteRenderer[] star = new SpriteRenderer[5];
		for (int i = 0; i < 5; i++) {
			star [i] = current_speech.transform.Find ("star_" + i).GetComponent<SpriteRenderer> ();
		}
		SetStar (skill, star);
		// Restarts the 2.5 second removal timer for the new speech; StartCoroutine by name needs
		// the method name to match RemoveUnLockSpeech.
		if (coroutine != null) {
			StopCoroutine (coroutine);
		}
		coroutine = StartCoroutine ("RemoveUnLockSpeech");
	}

	void SetStar(Data.CharacterData.eSkillType skill, SpriteRenderer[] stars){
		// FLYERS sets stars 2 to 4 to the empty sprite and HARVEST sets stars 3 and 4; any other
		// skill leaves the prefab's stars as they are.
		if (skill == Data.CharacterData.eSkillType.FLYERS) {
			stars [2].sprite = SpriteCommon.GetUiLevelStar (SpriteCommon.LevelStarType.NONE);
			stars [3].sprite = SpriteCommon.GetUiLevelStar (SpriteCommon.LevelStarType.NONE);
			stars [4].sprite = SpriteCommon.GetUiLevelStar (SpriteCommon.LevelStarType.NONE);
		} else if (skill == Data.CharacterData.eSkillType.HARVEST) {
			stars [3].sprite = SpriteCommon.GetUiLevelStar (SpriteCommon.LevelStarType.NONE);
			stars [4].sprite = SpriteCommon.GetUiLevelStar (SpriteCommon.LevelStarType.NONE);
		}
	}

	IEnumerator RemoveUnLockSpeech() {
		// Removes the speech after 2.5 seconds unless something has already destroyed it.
		yield return new WaitForSeconds(2.5f);
		if (current_speech != null) {
			Destroy (current_speech);
			current_speech = null;
			coroutine = null;
		}
	}
	public bool IsPendingUnlock(Common.Lock.Types type, int id)
    {
		// True when any queued entry has the same type and id.
		return !(unlock_pending.FindIndex (a => a.type == type && a.id == id) == -1);
	}

	public void PendingUnlock(Data.MissionData.CategoryType category_id, int item_id) {
		// Queues every controller, work and area unlock reported for this mission item, plus the
		// shop unlock. A puzzle unlock queues three entries (puzzle, dig and bone), and entries
		// are not checked for duplicates.
		List<ControllerType> controller_type = Tutorial.GetUnlockController (category_id, item_id);
		for (int i = 0; i < controller_type.Count; i++) {
			unlock_pending.Add (new UnlockPending (Common.Lock.Types.Controller, (int)controller_type[i]));
		}
		List<WorkType> work_type = Tutorial.GetUnlockWork (category_id, item_id);
		for (int i = 0; i < work_type.Count; i++) {
			unlock_pending.Add (new UnlockPending (Common.Lock.Types.Work, (int)work_type[i]));
		}
		if (Tutorial.GetUnlockShop (category_id, item_id)) {
			unlock_pending.Add (new UnlockPending (Common.Lock.Types.Shop, 0));
		}
		if(Tutorial.GetUnlockPuzzle (category_id, item_id))
		{
				unlock_pending.Add (new UnlockPending (Common.Lock.Types.Puzzle, 0));
				unlock_pending.Add (new UnlockPending (Common.Lock.Types.Dig, 0));
				unlock_pending.Add (new UnlockPending (Common.Lock.Types.Bone, 0));
		}
		List<Data.AreaData.eArea> area_type = Tutorial.GetUnlockArea (category_id, item_id);
		for (int i = 0; i < area_type.Count; i++) {
            unlock_pending.Add(new UnlockPending(Common.Lock.Types.Area, (int)area_type[i]));
		}
	}

	//鍵がかかっていて、お仕事ボタンを押した時
	public bool IsBusyCooking(){
		return icon_works [0].busy != null;
	}
	public bool IsBusyFlyer(){
		return icon_works [1].busy != null;
	}
	public bool IsBusyHarvest(){
		return icon_works [2].busy != null;
	}
	public bool IsBusyLunch(){
		return icon_works [3].busy != null;
	}
	public bool IsBusyAirplane(){
		return icon_airplane.busy != null;
	}

	void HandlePendingUnlock()
    {
		//解禁待ち
		if (unlock_pending.Count > 0) {
			// Walks backward so that RemoveAt(i) does not shift entries not yet visited.
			for (int i = unlock_pending.Count - 1; i >= 0; i--) {
				UnlockPending unlock = unlock_pending [i];
				if (unlock.type == Common.Lock.Types.Shop)
                {
					// Shop and area unlocks wait until their field is open and Running, then apply
					// and are removed; any panel type can do this.
					if (UI.GetField () != null && UI.GetField ().type == Field.Type.Shop) {
						FieldShop shop = UI.GetField () as FieldShop;
						if (shop.state == Field.State.Running)
                        {
							shop.Open2F ();
							unlock_pending.RemoveAt (i);
						}
					}
				}else if (unlock.type == Common.Lock.Types.Area)
                {
                    if (UI.GetField() != null && UI.GetField().type == Field.Type.Map) {
						FieldMap map = UI.GetField () as FieldMap;
						if (map.state == Field.State.Running) {
							map.OpenArea ((Data.AreaData.eArea)unlock.id);
							unlock_pending.RemoveAt (i);
						}
					}
				}

				// Controller entries are applied only by a Controller panel and work, bone, puzzle
				// and dig entries only by a MainStatus panel; other entries stay queued until such
				// a panel updates.
				if (type == Type.Controller) {
					if (unlock.type == Common.Lock.Types.Controller)
                    {
						// Uses the lock that SetController created for a queued id.
						Common.Lock lo = controller_locks [unlock.id];
						lo.Unlock ();
						controller_locks [unlock.id] = null;
						//消せるものは消しておく
						unlock_pending.RemoveAt (i);
					}
				} else if (type == Type.MainStatus) {
					if (unlock.type == Common.Lock.Types.Work)
                    {
						// The work lock is unlocked and cleared in the static array, so a rebuilt
						// MainStatus panel creates no new lock once its achievement is done.
						Common.Lock lo = icon_works[unlock.id].lock_obj;
						lo.Unlock ();
						icon_works [unlock.id].lock_obj = null;
						unlock_pending.RemoveAt (i);
					}else if (unlock.type == Common.Lock.Types.Bone)
					{
						bone_lock.Unlock ();
						bone_lock = null;
						unlock_pending.RemoveAt (i);
					}else if (unlock.type == Common.Lock.Types.Puzzle)
					{
						puzzle_lock.Unlock ();
						puzzle_lock = null;
						unlock_pending.RemoveAt (i);
					}else if (unlock.type == Common.Lock.Types.Dig)
					{
						dig_lock.Unlock ();
						dig_lock = null;
						unlock_pending.RemoveAt (i);
					}
				}
			}
		}
	}

	public static void RemoveNewMark()
	{
		// The static mark is shared across Controller panels, so any caller can remove it once.
		if (new_mark != null) {
			Destroy (new_mark.gameObject);
			new_mark = null;
		}
	}
}
