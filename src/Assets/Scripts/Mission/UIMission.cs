/*
 * Drives the game's mission popups: a scrollable mission list, a pickup panel, a condition
 * balloon, a completion banner, a tutorial-finished banner and a small tutorial view. A static
 * factory creates each one by instantiating or loading a prefab and calling a matching Init
 * method, which sets `type`, the starting `state` and the phase timers. Update dispatches on
 * `type` to a per-type routine that advances `state` when an animation stops or a timer from
 * IsTimePassed elapses, then tears the popup down through Cleanup. The static `instance` holds the
 * one main popup and `view_instance` holds the tutorial view apart from it. MissionCategory and
 * MissionItem wrap the sprite renderers of each category block, and View lays out the tutorial
 * view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// One component class serves every popup variant; `type` picks the behaviour in Update and _close,
/// so the fields each variant uses differ.
/// </summary>
public class UIMission : MonoBehaviour {
	// Events
	public enum Type {
		/// <summary>
		/// None marks an object that has not been initialised, and Update ignores it.
		/// </summary>
		None = -1,
		List,
		Condition,
		Pickup,
		Completed,
		TutorialFinished,
		TutorialView,
		Max,
	}
	/// <summary>
	/// Show waits out ShowLimit, Open waits for the opening animation, Running steps through the
	/// timed actions, Close waits for the closing animation, and Hide is reached only by the
	/// completion banner while it slides away.
	/// </summary>
	public enum State {
		None = -1,
		Show,
		Open,
		Running,
		Close,
		Hide,
		Max,
	}
	/// <summary>
	/// Wraps one category block: its title sprite plus one MissionItem per row under the given
	/// root, with text sizing, pickup colouring and list selection.
	/// </summary>
	public class MissionCategory {
		private static readonly Color TextbgColor		 = new Color(0.93f, 0.77f, 0.47f) ;
		private static readonly Color TextbgPickupColor = new Color(1.0f, 0.89f, 0.69f) ;

		private UIMission mission = null ;
		private Data.MissionData.CategoryType category_id		= Data.MissionData.CategoryType.None ;
		public SpriteRenderer				title				= null ;
		public List<MissionItem>			items				= new List<MissionItem>() ;
		/// <summary>
		/// The x of the first row's background, read once in the constructor; it is the rest
		/// position that deselection restores and the start point for ItemMove's target.
		/// </summary>
		private float						defualt_item_pos_x	= 0.0f ;
		/// <summary>
		/// Text background width that fits inside an unmodified row; any extra width widens the row
		/// and triggers the slide in SetSelect.
		/// </summary>
		private const float					TextBgDefaultSize	= 0.79f ;

		/// <summary>
		/// Only the latest ItemMove coroutine is kept, so SetSelect(false) can stop that one slide.
		/// </summary>
		private Coroutine					coroutine			= null ;

        /// <summary>
        /// Expects children "title/text" and "item_1" to "item_N" under root. item_max must be at
        /// least 1, because items[0] is read at the end. mission.type must already be set, since it
        /// decides whether rows respond to touch.
        /// </summary>
        public MissionCategory(UIMission _mission, Transform root, Data.MissionData.CategoryType category_id, int item_max) {
			mission		= _mission ;
			this.category_id = category_id ;

			title = root.Find("title/text").GetComponent<SpriteRenderer>() ;
			for(int i = 0 ; i < item_max ; i++) {
				MissionItem item = new MissionItem(root.Find("item_" + (i + 1))) ;
				TouchEvent touch = item.bg.GetComponent<TouchEvent>() ;
				if(touch != null) {
					// Only the list popup lets rows be tapped; each TouchEvent stores its row
					// index in param.value1 so OnItemTouch knows which row it was. Every other
					// popup type switches row touch off.
					if(mission.type == UIMission.Type.List) {
						touch.param.value1 = i ;
						touch.ClickUp.AddListener(() => OnItemTouch(touch)) ;
					} else {
						touch.SetEnabled(false) ;
					}
				}
				items.Add(item) ;
			}
			defualt_item_pos_x = items[0].bg.transform.localPosition.x ;
		}
		public void SetCheckMark(int index, int onoff) {
			items[index].check_mark.sprite = SpriteCommon.GetMissionCheckMark(onoff) ;
		}
		/// <summary>
		/// Uses the row index as the item id, so row i shows mission item i of this category.
		/// </summary>
		public void SetText(Data.eLang lang) {
			SetCategoryText(lang) ;
			for(int i = 0 ; i < items.Count ; i++) {
				_setText(items[i], lang, i) ;
			}
		}
		public void SetCategoryText(Data.eLang lang) {
			title.sprite = SpriteCommon.GetMissionCategoryText(lang, category_id) ;
		}
		/// <summary>
		/// Separates row from item id, so a single-row block (condition and completion popups) can
		/// show any item in row 0.
		/// </summary>
		public void SetItemText(Data.eLang lang, int index, int item_id) {
			_setText(items[index], lang, item_id) ;
		}
		/// <summary>
		/// Sizes the text background to the sprite width plus a 0.06 margin. If that exceeds 0.79,
		/// the excess is added to the row's current bg width. Example: a text 1.0 wide gives a
		/// text_bg of 1.06, which is 0.27 over, so the bg grows by 0.27.
		/// </summary>
		private void _setText(MissionItem item, Data.eLang lang, int item_id) {
			item.text.sprite	= SpriteCommon.GetMissionItemText(lang, category_id, item_id) ;
			item.text_bg.size	= new Vector2(item.text.sprite.bounds.size.x + 0.06f, item.text_bg.size.y) ;
			if(item.text_bg.size.x > MissionCategory.TextBgDefaultSize) {
				item.bg.size	= new Vector2(item.bg.size.x + (item.text_bg.size.x - MissionCategory.TextBgDefaultSize), item.bg.size.y) ;
			}
		}
		/// <summary>
		/// item_id is used as a row index here.
		/// </summary>
		public void SetPickupColor(bool enabled, int item_id) {
			items[item_id].text_bg.color	= enabled == true ? TextbgPickupColor : TextbgColor ;
			items[item_id].bg.sprite		= SpriteCommon.GetMissionItemBg(enabled) ;
		}

		// Event
		void OnItemTouch(TouchEvent touch) {
			// value1 was set to the row index in the constructor.
			int item_id = touch.param.value1 ;
			mission.SetCurrent(category_id, item_id) ;
		}
		/// <summary>
		/// Selecting swaps in the selected bg sprite and, for text wider than the default, starts
		/// ItemMove so the whole row slides left to reveal it. Deselecting stops any running slide
		/// and snaps the row back to defualt_item_pos_x.
		/// </summary>
		public void SetSelect(bool selected, int item_id) {
			MissionItem item = items[item_id] ;
			item.bg.sprite = SpriteCommon.GetMissionItemBg(selected) ;
			if(selected == true) {
				if(item.text_bg.size.x > TextBgDefaultSize) {
					coroutine = mission.StartCoroutine(ItemMove(items[item_id])) ;
				}
			}
			else {
				if(coroutine != null) {
					mission.StopCoroutine(coroutine) ;
					coroutine = null ;
				}
				Utils.SetPosition(items[item_id].bg.transform, new Vector2(defualt_item_pos_x, items[item_id].bg.transform.localPosition.y)) ;
			}
		}
		/// <summary>
		/// The target x is the default x minus the text's excess width. Every 0.05 s the row moves
		/// 0.01 left until it reaches or passes the target, then it is clamped there. Example: an
		/// excess of 0.27 takes about 27 steps, roughly 1.35 s.
		/// </summary>
		IEnumerator ItemMove(MissionItem item) {
			float x = defualt_item_pos_x - (item.text_bg.size.x - MissionCategory.TextBgDefaultSize) ;
			while(true) {
				yield return new WaitForSeconds(0.05f) ;
				Utils.SetPosition(item.bg.transform, new Vector2(item.bg.transform.localPosition.x - 0.01f, item.bg.transform.localPosition.y)) ;
				if(item.bg.transform.localPosition.x <= x) {
					Utils.SetPosition(item.bg.transform, new Vector2(x, item.bg.transform.localPosition.y)) ;
					break ;
				}
			}
		}
	}
	/// <summary>
	/// Row renderers: bg is the root's own sprite, check_mark is optional and stays null when the
	/// row has no "check_mark" child, and text and text_bg come from the "text" and "bg" children.
	/// </summary>
	public class MissionItem {
		public SpriteRenderer check_mark	= null ;
		public SpriteRenderer text			= null ;
		public SpriteRenderer text_bg		= null ;
		public SpriteRenderer bg			= null ;

		public MissionItem(Transform root) {
			bg			= root.GetComponent<SpriteRenderer>() ;
			Transform t = root.Find("check_mark") ;
			if(t != null) {
				check_mark = t.GetComponent<SpriteRenderer>() ;
			}
			text		= root.Find("text").GetComponent<SpriteRenderer>() ;
			text_bg		= root.Find("bg").GetComponent<SpriteRenderer>() ;
		}
	}
	/// <summary>
	/// Tutorial view content: a category title over an item line, the item's own backing and an
	/// outer background that surrounds both.
	/// </summary>
	public class View {
		private Transform root ;
		private SpriteRenderer title ;
		private SpriteRenderer item ;
		private SpriteRenderer item_bg ;
		private SpriteRenderer bg ;

		public View(Transform root) {
			this.root	= root ;
			title		= root.Find("title")	.GetComponent<SpriteRenderer>() ;
			item		= root.Find("item")		.GetComponent<SpriteRenderer>() ;
			item_bg		= root.Find("item_bg")	.GetComponent<SpriteRenderer>() ;
			bg			= root.Find("bg")		.GetComponent<SpriteRenderer>() ;
		}
		/// <summary>
		/// Sets both sprites, then places each text at p.x minus half its width. item_bg starts
		/// 0.04 left of the item and is 0.08 wider, a margin on each side. The outer bg follows
		/// whichever text is wider: it starts 0.1 left, is 0.2 wider, and its height is the title
		/// height plus item_bg height plus 0.06.
		/// </summary>
		public void Set(Data.eLang lang, Data.MissionData.CategoryType category_id, int item_id) {
			title.sprite = SpriteCommon.GetMissionCategoryText(lang, category_id) ;
			item.sprite  = SpriteCommon.GetMissionItemText(lang, category_id, item_id) ;

			Vector2 p = title.transform.parent.InverseTransformPoint(title.transform.parent.localPosition) ;
			float x ;
			x = p.x - title.bounds.size.x / 2.0f ;
			Utils.SetPosition(title.transform, new Vector2(x, title.transform.localPosition.y)) ;
			x = p.x - item.bounds.size.x / 2.0f ;
			Utils.SetPosition(item.transform, new Vector2(x, item.transform.localPosition.y)) ;
			x = item.transform.localPosition.x - 0.04f ;
			Utils.SetPosition(item_bg.transform, new Vector2(x, item_bg.transform.localPosition.y)) ;
			item_bg.size = new Vector2(item.bounds.size.x + 0.08f, item_bg.size.y) ;
			SpriteRenderer use_rend = (title.bounds.size.x > item.bounds.size.x) ? title : item ;
			x = use_rend.transform.localPosition.x - 0.1f ;
			Utils.SetPosition(bg.transform, new Vector2(x, bg.transform.localPosition.y)) ;
			bg.size = new Vector2(use_rend.bounds.size.x + 0.2f, title.bounds.size.y + item_bg.size.y + 0.06f) ;

			// Applies visibility and vertical placement right away instead of waiting for the next
			// Update.
			UpdateTutorialView(this) ;
		}
		public void SetPos(float y) {
			Utils.SetPosition(root, new Vector2(root.localPosition.x, y)) ;
		}
		public void SetEnabled(bool enabled) {
			title.enabled	= enabled ;
			item.enabled	= enabled ;
			item_bg.enabled	= enabled ;
			bg.enabled		= enabled ;
		}
	}

	// Anim
	private const string OpenAnim				= "UIMissionOpen" ;
	/// <summary>
	/// GetPickupAnim appends the category's item count to this name, giving one clip per category
	/// size.
	/// </summary>
	private const string PickupAnim				= "UIMissionPickup" ;
	/// <summary>
	/// GetConditionAnim appends the mission-set count, except for a set of one, which uses the bare
	/// name.
	/// </summary>
	private const string ConditionAnim			= "UIMissionCondition" ;
	private const string BlinkAnim				= "UIMissionCheckmarkBlink" ;
	private const string ItemBlinkAnim			= "UIMissionItemBlink" ;
	private const string CompleteAnim			= "UIMissionComplete" ;
	/// <summary>
	/// GetCompletedOpenAnim appends the number of rows the banner shows.
	/// </summary>
	private const string CompleteOpenAnim		= "UIMissionCompleteOpen" ;
	private const string FinishedTutorialAnim	= "UIMissionFinishedTutorial" ;

	// Vars
	public  bool						enabled ;
	/// <summary>
	/// Game manager; gives access to data, the touch manager and the pause and resume calls.
	/// </summary>
	private Manager						m ;
	private Data						data ;
	/// <summary>
	/// The single main popup of any type except TutorialView; set by the factories and cleared in
	/// Cleanup.
	/// </summary>
	private static UIMission			instance ;
	/// <summary>
	/// Tutorial view, kept apart so it can coexist with a main popup; it hides itself while
	/// `instance` exists.
	/// </summary>
	private static UIMission			view_instance ;
	private TouchEvent					touch ;
	private Animation					anim ;
	private ButtonObject				close_button ;
	private Scroller					scroller ;

	public  Type						type			= Type.None ;
	public  State						state			= State.None ;
	/// <summary>
	/// One accumulator shared by every timer. IsTimePassed resets it when a limit is reached, so
	/// chained limits measure time since the previous one fired, not since the state began.
	/// </summary>
	private float						elapsed_time	= 0.0f ;
	private Transform					arrow			= null ;
	/// <summary>
	/// Recorded by the Condition overloads so that a repeat call for the same controller or work
	/// type closes the balloon instead of reopening it.
	/// </summary>
	public  UIBottomContents.ControllerType controller_type = UIBottomContents.ControllerType.None ;
	public  UIBottomContents.WorkType	worker_type		= UIBottomContents.WorkType.None ;
	private Data.MissionData.CategoryType category_id	= Data.MissionData.CategoryType.None ;
	private List<Tutorial.MissionSet>	mission_set		= null ;
	private int							item_id			= -1 ;

	private List<MissionCategory>		categories						= new List<MissionCategory>() ;

	/// <summary>
	/// Phase durations in seconds; -1 means unused or already fired. Each Update routine sets a
	/// limit to -1 once it fires so the next else-if in the chain starts counting.
	/// </summary>
	private float						ShowLimit			= -1f ;
	private float						PreActionLimit		= -1f ;
	private float						ActionLimit			= -1f ;
	private float						PostActionLimit		= -1f ;

 	/// <summary>
 	/// Called when the popup closes, with the category and item it was opened for.
 	/// </summary>
 	private UnityAction<Data.MissionData.CategoryType, int> closed_callback = null ;
	/// <summary>
	/// The list row that is currently selected, or None and -1 when no row is selected; maintained
	/// by SetCurrent.
	/// </summary>
	private Data.MissionData.CategoryType	current_category	= Data.MissionData.CategoryType.None ;
	private int								current_item	= -1 ;
	private View							view			= null ;
	private TouchManager					tm				= null ;

	/// <summary>
	/// Lets UpdateCompleted tell the end of CompleteAnim apart from the end of the following open
	/// clip.
	/// </summary>
	private bool							open_completed	= false ;
	private Common.CharacterArea			popup			= null ;

	/// <summary>
	/// y the completion banner slides to in the Hide state; recomputed by InitCompleted.
	/// </summary>
	private float							CompleteStartY	= -5.1f ;

	private string GetPickupAnim(int id) {
		return PickupAnim + id ;
	}
	/// <summary>
	/// The count argument is not used; the clip follows mission_set.Count, so a set of 2 plays
	/// "UIMissionCondition2".
	/// </summary>
	private string GetConditionAnim(int count) {
		return ConditionAnim + (mission_set.Count == 1 ? string.Empty : mission_set.Count.ToString()) ;
	}
	private string GetCompletedOpenAnim(int id) {
		return CompleteOpenAnim + id ;
	}

	// Open
    public static UIMission Open(Manager m) {
		// Opens only when no main popup exists and returns null otherwise, leaving the current
		// popup as it is. Touch is switched to occupied mode before the prefab exists.
		if(instance == null) {
			m.tm.SetMode(TouchManager.OccupiedMode) ;
			GameObject prefab = PrefabData.UIMission() ;
			instance = Instantiate(prefab, UI.GetUICamera().transform, false).GetComponent<UIMission>() ;
			instance.name = prefab.name ;
			instance.Init(m) ;
			Sound.PlaySe(Sound.SeType.FieldOpen) ;
			return instance ;
		}
		return null ;
	}
	/// <summary>
	/// Replaces any main popup. Only item 0 of a category shows the pickup panel; for any other
	/// item the callback runs at once and null is returned. Showing the panel pauses the manager
	/// and lowers the BGM, and _close reverses both.
	/// </summary>
	public static UIMission Pickup(Manager m, Data.MissionData.CategoryType category_id, int item_id, UnityAction<Data.MissionData.CategoryType, int> callback) {
		if(instance != null) {
			Destroy(instance.gameObject) ;
		}
		UIMission mission ;
		if(item_id == 0)
		{
			GameObject prefab = PrefabData.UIMissionPickup() ;
			mission = Instantiate(prefab, UI.GetUICamera().transform, false).GetComponent<UIMission>() ;
			mission.name = prefab.name ;
			// instance must be set before InitPickup, which calls instance.SetAvatarIcon.
			instance = mission ;
			instance.InitPickup(m, category_id, item_id, callback) ;
			Sound.SetBgmSmall() ;
			Sound.PlaySe(0.2f, Sound.SeType.PopUp, Sound.SeType.Mission_Pickup) ;
			Manager.Pause();
			return instance ;
		}
		else
		{
			callback.Invoke(category_id, item_id) ;
			return null ;
		}
	}
	/// <summary>
	/// Acts as a toggle: a second call for the controller type already on show closes that balloon
	/// and returns null.
	/// </summary>
	public static UIMission Condition(UIBottomContents.ControllerType type, Manager m, Data.MissionData.CategoryType category_id, int item_id) {
		if(instance != null && instance.controller_type == type) {
			Close() ;
			return null ;
		}
		UIMission mission = Condition(m, category_id, item_id) ;
		if(mission != null)
		{
			mission.controller_type = type ;
			return mission ;
		}else {
			return null ;
		}
	}
	/// <summary>
	/// Same toggle as the controller overload, keyed on the work type.
	/// </summary>
	public static UIMission Condition(UIBottomContents.WorkType type, Manager m, Data.MissionData.CategoryType category_id, int item_id) {
		if(instance != null && instance.worker_type == type) {
			Close() ;
			return null ;
		}
		UIMission mission = Condition(m, category_id, item_id) ;
		if(mission != null) {
			mission.worker_type = type ;
			return mission ;
		} else {
			return null ;
		}
	}
    public static UIMission Condition(Manager m, Data.MissionData.CategoryType category_id, int item_id, Transform t = null) {
		// Wraps a single category and item pair in a one-entry set so that every condition popup
		// goes through the list overload.
		List<Tutorial.MissionSet> mission_set = new List<Tutorial.MissionSet>() ;
		mission_set.Add(new Tutorial.MissionSet(category_id, item_id)) ;
		return Condition(m, mission_set, t) ;
	}
    /// <summary>
    /// Replaces any main popup. The balloon is parented to t, or else to the bottom contents; when
    /// neither is available nothing is created and null is returned.
    /// </summary>
    public static UIMission Condition(Manager m, List<Tutorial.MissionSet> list, Transform t = null) {
		if(instance != null) {
			Destroy(instance.gameObject) ;
		}
		Transform parent = t ;
		if(parent == null) {
			UIBottomContents bc = UI.GetUIBottomContents() ;
			if(bc != null) {
				parent = bc.transform ;
			}
		}
		if(parent != null) {
			// The prefab is chosen by set size, so it has one category block per entry for
			// InitCondition to fill.
			GameObject prefab = PrefabData.UIMissionCondition(list.Count) ;
			instance = Instantiate(prefab, parent, false).GetComponent<UIMission>() ;
			instance.name = prefab.name ;
			instance.InitCondition(m, list) ;
			Sound.PlaySe(Sound.SeType.FieldOpen) ;
			return instance ;
		}
		return null ;
	}
	/// <summary>
	/// Categories up to Pickup show the banner only for their last item; their other items just
	/// queue the unlock and fire the callback at once. Later categories always show it. Example:
	/// with ItemMax 5 for the category, only item_id 4 opens the banner.
	/// </summary>
	public static UIMission Completed(Manager m, Data.MissionData.CategoryType category_id, int item_id, UnityAction<Data.MissionData.CategoryType, int> callback) {
		if(instance != null) {
			Destroy(instance.gameObject) ;
		}
		if((int)category_id <= (int)Data.MissionData.CategoryType.Pickup && item_id != Data.MissionData.ItemMax[(int)category_id] - 1)
		{
			UI.GetUIBottomContents().PendingUnlock(category_id, item_id);
			callback.Invoke(category_id, item_id) ;
			return null;
		}else
		{
			// Loaded under the main camera, unlike the list and pickup popups, which sit under the
			// UI camera.
			instance = Utils.Load("Prefab/UI/UIMissionComplete", Camera.main.transform).GetComponent<UIMission>();

			instance.InitCompleted(m, category_id, item_id, callback) ;
			return instance ;
		}
	}
	public static UIMission TutorialFinished(Manager m, UnityAction<Data.MissionData.CategoryType, int> callback) {
		if(instance != null) {
			Destroy(instance.gameObject) ;
		}
		// Replaces any main popup with the tutorial-finished banner under the main camera.
		instance = Utils.Load("Prefab/UI/UIMissionTutorialFinished", Camera.main.transform).GetComponent<UIMission>();

		instance.InitTutorialFinished(m, callback) ;
		return instance ;
	}
	public static UIMission TutorialView(Manager m, Data.MissionData.CategoryType category_id, int item_id) {
		// Replaces any earlier tutorial view but leaves the main popup alone.
		RemoveTutorialView() ;
		view_instance = Utils.Load("Prefab/UI/UIMissionTutorialView", Camera.main.transform).GetComponent<UIMission>();

		view_instance.InitTutorialView(m, category_id, item_id) ;
		return view_instance ;
	}
	private void Init(Manager m) {
		// Must come before the MissionCategory constructors, which read type to decide whether
		// rows are tappable.
		type 		= Type.List ;
		this.m		= m ;
		data		= m.data;

		tm = GetComponent<TouchManager>() ;
		tm.Init() ;
		tm.SetTargetCamera(Camera.main) ;

		close_button = transform.Find("outline_bottom/close_button").GetComponent<ButtonObject>() ;
		close_button.Init() ;
		close_button.SetEnabled(false) ;

		scroller = transform.Find("scroller").GetComponent<Scroller>() ;
		// One category block per CategoryType below Max, each filled with localised text and check
		// marks from the saved achievement of every item.
		scroller.Init(Data.MissionData.ItemMax, "category_", "item_") ;
		for(int i = 0 ; i < (int)Data.MissionData.CategoryType.Max ; i++) {
			Data.MissionData.CategoryType category_id = (Data.MissionData.CategoryType)i ;
			MissionCategory category = new MissionCategory(this, scroller.root.Find("category_" + (i + 1)), category_id, Data.MissionData.ItemMax[i]) ;
			category.SetText(data.Lang()) ;
			for(int j = 0 ; j < Data.MissionData.ItemMax[i] ; j++) {
				category.SetCheckMark(j, data.MissionAchievement(category_id, j)) ;
			}
			categories.Add(category) ;
		}

		// Create content list.
		Data.ScrollData s_data = new Data.ScrollData() ;
		// Builds the scroll layout with one group per category placed at CategoryY[i] and one
		// content entry per item, so CategoryY needs an entry for every category.
		for(int i = 0 ; i < (int)Data.MissionData.CategoryType.Max ; i++) {
			Data.ScrollData.Group group = new Data.ScrollData.Group() ;
			group.y = CategoryY[i] ;

			s_data.groups.Add(group) ;
			for(int j = 0 ; j < Data.MissionData.ItemMax[i] ; j++) {
				Data.ScrollData.Contents content = new Data.ScrollData.Contents() ;
				content.id = j ;
				content.x = 0.0f ;
				group.contents.Add(content) ;
				s_data.contents_total ++ ;
			}
		}
		scroller.SetContents(s_data) ;

		anim = gameObject.GetComponent<Animation>() ;
		Utils.Play(anim, OpenAnim, 1.0f) ;
		// UpdateList enables the scroller and close button only after the open animation stops.
		state = State.Open ;
	}
	/// <summary>
	/// Shows every item of the category, with row i showing item i and its achievement mark.
	/// Timing: 1 s in Show, then the opening clip, then Running fires at 0.2 s, 0.5 s and 1.0 s in
	/// total.
	/// </summary>
	private void InitPickup(Manager m, Data.MissionData.CategoryType category_id, int item_id, UnityAction<Data.MissionData.CategoryType, int> callback) {
		this.m = m ;
		data = m.data;

		this.category_id	= category_id ;
		this.item_id		= item_id ;
		closed_callback		= callback ;

		type = Type.Pickup ;

		close_button = transform.Find("outline_bottom/close_button").GetComponent<ButtonObject>() ;
		close_button.Init() ;
		close_button.SetEnabled(false) ;

		int item_max = Data.MissionData.ItemMax[(int)category_id] ;
		// type is already Pickup, so the rows are created without touch.
		MissionCategory category = new MissionCategory(this, transform.Find("category_1"), category_id, item_max) ;
		category.SetCategoryText(data.Lang()) ;
		for(int i = 0 ; i < item_max ; i++) {
			category.SetItemText(data.Lang(), i, i) ;
			category.SetCheckMark(i, data.MissionAchievement(category_id, i)) ;
		}
		categories.Add(category) ;


		anim = gameObject.GetComponent<Animation>() ;
		Utils.Play(anim, GetPickupAnim(item_max)) ;

		ShowLimit				= 1.0f ;
		PreActionLimit			= 0.2f ;
		ActionLimit				= 0.3f ;
		PostActionLimit			= 0.5f ;

		instance.SetAvatarIcon(false) ;
		state = State.Show ;
	}
	/// <summary>
	/// Gives each set entry its own single-row block: row 0 shows that entry's item and achievement
	/// mark. The tap-to-close listener is added only once the opening clip ends. In Running the
	/// balloon blinks after 0.2 s and closes itself 3 s after that.
	/// </summary>
	private void InitCondition(Manager m, List<Tutorial.MissionSet> list) {
		this.m			= m ;
		data			= m.data;
		this.mission_set = list ;

		type = Type.Condition ;

		instance.touch = instance.transform.GetComponent<TouchEvent>() ;

		arrow = transform.Find("outline/arrow") ;

		for(int i = 0 ; i < list.Count ; i ++) {
			MissionCategory category = new MissionCategory(this, transform.Find("category_" + (i + 1)), list[i].category_id, 1) ;
			category.SetCategoryText(data.Lang()) ;
			category.SetItemText(data.Lang(), 0, list[i].item_id) ;
			category.SetCheckMark(0, data.MissionAchievement(list[i].category_id, list[i].item_id)) ;
			categories.Add(category) ;
		}

		anim = gameObject.GetComponent<Animation>() ;
		Utils.Play(anim, GetConditionAnim(mission_set.Count)) ;

		PreActionLimit			= 0.2f ;
		ActionLimit				= 3f ;

		state = State.Open ;
	}
	/// <summary>
	/// For categories up to Pickup every row is shown with its mark off, and UpdateCompleted later
	/// ticks them all. Other categories show only the completed item. Each Running step then
	/// follows 1 s after the previous one.
	/// </summary>
	private void InitCompleted(Manager m, Data.MissionData.CategoryType category_id, int item_id, UnityAction<Data.MissionData.CategoryType, int> callback) {
		this.m = m ;
		data = m.data;
		this.category_id	= category_id ;
		this.item_id		= item_id ;
		closed_callback		= callback ;

		type = Type.Completed ;

		open_completed = false ;

		MissionCategory category ;
		if((int)category_id <= (int)Data.MissionData.CategoryType.Pickup) {
			int item_max = Data.MissionData.ItemMax[(int)category_id] ;
			category = new MissionCategory(this, transform.Find("category_1"), category_id, item_max) ;
			for(int i = 0 ; i < item_max ; i++) {
				category.SetItemText(data.Lang(), i, i) ;
				category.SetCheckMark(i, 0) ;
			}
		} else {
			category = new MissionCategory(this, transform.Find("category_1"), category_id, 1) ;

			category.SetItemText(data.Lang(), 0, item_id) ;
			category.SetCheckMark(0, 0) ;
		}
		category.SetCategoryText(data.Lang()) ;
		categories.Add(category) ;

		anim = gameObject.GetComponent<Animation>() ;
		Utils.Play(anim, CompleteAnim, 0.0f) ;

		ShowLimit				= 1.0f ;
		PreActionLimit			= 1.0f ;
		ActionLimit				= 1.0f ;
		PostActionLimit			= 1.0f ;

		// Converts the world point of screen pixel (0,1) into the manager's local space and takes
		// 2 units off it, giving a y low enough for the Hide slide to carry the banner off the
		// bottom edge.
		Vector3 vector = Camera.main.ScreenToWorldPoint(new Vector2(0, 1)) ;
		CompleteStartY = m.transform.InverseTransformPoint(vector).y - 2f ;

		state = State.Show ;
	}
	/// <summary>
	/// Uses None and -1 as the ids the callback receives. Timing: 1 s in Show, then the clip, then
	/// 2 s in Running before Close.
	/// </summary>
	private void InitTutorialFinished(Manager m, UnityAction<Data.MissionData.CategoryType, int> callback) {
		this.m = m ;
		data = m.data;
		this.category_id	= Data.MissionData.CategoryType.None ;
		this.item_id		= -1 ;
		closed_callback		= callback ;

		type = Type.TutorialFinished ;

		instance.touch = instance.transform.GetComponent<TouchEvent>() ;

		anim = gameObject.GetComponent<Animation>() ;
		Utils.Play(anim, FinishedTutorialAnim, 0.0f) ;

		ShowLimit				= 1.0f ;
		PreActionLimit			= 2.0f ;

		state = State.Show ;
	}
	/// <summary>
	/// No animation or timers; it goes straight to Running, and Update repositions the view every
	/// frame.
	/// </summary>
	private void InitTutorialView(Manager m, Data.MissionData.CategoryType category_id, int item_id) {
		this.m = m ;
		data = m.data;
		this.category_id	= category_id ;
		this.item_id		= item_id ;
		type = Type.TutorialView ;

		view = new View(transform) ;
		view.Set(data.lang, category_id, item_id) ;

		state = State.Running ;
	}

	// Close
	public static void Close() {
		// Closing starts the closing animation only; the object stays in `instance` until the
		// per-type update sees the animation end.
		if(instance != null) {
			instance._close() ;
		}
	}
	/// <summary>
	/// Steps shared by every type: plays the close sound, removes any character popup and disables
	/// the close button. Then each type undoes its own setup: List restores the main touch mode,
	/// Pickup resumes the manager and the BGM and rewinds the avatar icon, Condition disables its
	/// touch, and Completed resumes the manager, drops the cleared overlay and plays its row clip.
	/// Each type also invokes the callback.
	/// </summary>
	private void _close() {
		Sound.PlaySe(Sound.SeType.FieldClose) ;
		if(popup != null) {
			popup.character.RemoveSpeech();
			popup.Remove() ;
			popup = null;
		}

		if(close_button != null) {
			close_button.SetEnabled(false) ;
		}
		if(type == Type.List) {
			scroller.SetEnabled(false);
			Utils.Play(anim, OpenAnim, -1.0f, 1.0f) ;
			m.tm.SetMode(TouchManager.MainMode) ;
			if(closed_callback != null) {
				closed_callback.Invoke(category_id, item_id) ;
			}
		}
		else
		if(type == Type.Pickup) {
			Manager.Resume();
			Sound.SetBgmNormal() ;


			Utils.Play(anim, GetPickupAnim(Data.MissionData.ItemMax[(int)category_id]), -1.0f, 1.0f) ;
			instance.SetAvatarIcon(true) ;
			if(closed_callback != null) {
				closed_callback.Invoke(category_id, item_id) ;
			}
		}
		else
		if(type == Type.Condition) {
			touch.SetEnabled(false) ;

			Utils.Play(anim, GetConditionAnim(mission_set.Count), -1.0f, 1.0f) ;
			if(closed_callback != null) {
				closed_callback.Invoke(category_id, item_id) ;
			}
		}
		else
		if(type == Type.Completed) {
			touch.SetEnabled(false) ;
			Manager.Resume();

			Destroy(anim.transform.Find("mission_cleared").gameObject) ;
			anim.transform.Find("bg_filter").gameObject.SetActive(false);
			if((int)category_id <= (int)Data.MissionData.CategoryType.Pickup) {
				Utils.Play(anim, GetCompletedOpenAnim(Data.MissionData.ItemMax[(int)category_id]), -1.0f, 1.0f) ;
			} else {
				Utils.Play(anim, GetCompletedOpenAnim(1), -1.0f, 1.0f);
			}
			if(closed_callback != null) {
				closed_callback.Invoke(category_id, item_id) ;
			}
		}
		// Resumes a BGM that the completion or tutorial sequence paused.
		if(!Sound.IsPlayBgm()) {
			Sound.UnPauseBgm();
		}

		state = State.Close ;
	}

	// Event
	private void SetAvatarIcon(bool rewind) {
		// Called with false when the pickup panel opens and with true when it closes.
		new Common.AvatarMissionIcon(Camera.main.transform, UI.GetMissionIconPos(Camera.main.transform), 1.5f, rewind) ;
	}
	public void SetEnabled(bool _enabled) {
		// The public field `enabled` hides the inherited property, so base is needed to reach
		// Behaviour.enabled, which stops Update while false.
		base.enabled = _enabled ;
	}
	public void SetPosition(UIBottomContents.ControllerType type) {
		// Places the condition balloon and its arrow for a controller button, indexing the tables
		// by the enum value. arrow is found only in InitCondition, so these overloads need a
		// condition popup.
		Utils.SetPosition(transform, new Vector2(CondControllerX[(int)type], CondControllerY)) ;
		Utils.SetPosition(arrow, new Vector2(CondArrowControllerX[(int)type], arrow.transform.localPosition.y)) ;
	}
	public void SetPosition(UIBottomContents.WorkType type) {
		Utils.SetPosition(transform, new Vector2(CondWorkX[(int)type], CondWorkY)) ;
		Utils.SetPosition(arrow, new Vector2(CondArrowWorkX[(int)type], arrow.transform.localPosition.y)) ;
	}
	public void SetPosition(Common.Lock.Types type) {
		// Fixed spots for each lock type; Dig shares CondPuzzleY, and other types leave the
		// balloon where it is.
		if(type == Common.Lock.Types.Shop) {
			Utils.SetPosition(transform, new Vector2(CondShopX, CondShopY)) ;
			Utils.SetPosition(arrow, new Vector2(CondArrowShopX, arrow.transform.localPosition.y)) ;
		} else
		if(type == Common.Lock.Types.Bone) {
			Utils.SetPosition(transform, new Vector2(CondBoneX, CondBoneY)) ;
			Utils.SetPosition(arrow, new Vector2(CondArrowBoneX, arrow.transform.localPosition.y)) ;
		} else
		if(type == Common.Lock.Types.Puzzle) {
			Utils.SetPosition(transform, new Vector2(CondPuzzleX, CondPuzzleY)) ;
			Utils.SetPosition(arrow, new Vector2(CondArrowPuzzleX, arrow.transform.localPosition.y)) ;
		} else
		if(type == Common.Lock.Types.Dig) {
			Utils.SetPosition(transform, new Vector2(CondDigX, CondPuzzleY)) ;
			Utils.SetPosition(arrow, new Vector2(CondArrowDigX, arrow.transform.localPosition.y)) ;
		}
	}
	public void SetPosition(Data.AreaData.eArea area) {
		Utils.SetPosition(transform, new Vector2(CondAreaX[(int)area], CondAreaY[(int)area])) ;
		Utils.SetPosition(arrow, new Vector2(CondArrowAreaX[(int)area], arrow.transform.localPosition.y)) ;
	}
	public void SetPosition(Data.ShopType shop_type, int contents_pos) {
		// Rows of the stock tables are indexed by shop type and columns by contents position (0 to
		// 4).
		Utils.SetPosition(transform, new Vector2(CondStockX[(int)shop_type, contents_pos], CondStockY)) ;
		Utils.SetPosition(arrow, new Vector2(CondArrowStockX[(int)shop_type, contents_pos], arrow.transform.localPosition.y)) ;
	}

	// Update
	void Update() {
		// Every type has its own state machine; an uninitialised object (Type.None) does nothing.
		if(type == Type.List) {
			UpdateList() ;
		} else
		if(type == Type.Pickup) {
			UpdatePickup() ;
		} else
		if(type == Type.Condition) {
			UpdateCondition() ;
		} else
		if(type == Type.Completed) {
			UpdateCompleted() ;
		} else
		if(type == Type.TutorialFinished) {
			UpdateTutorialFinished() ;
		}
		else
		if(type == Type.TutorialView) {
			UpdateTutorialView(view) ;
		}
	}
	private void UpdateList() {
		if(state == State.Open) {
			// Input is handed to the list only after the open animation finishes.
			if(anim.isPlaying == false) {
				scroller.SetEnabled(true) ;
				close_button.SetEnabled(true) ;
				m.tm.SetMode(TouchManager.OccupiedMode) ;
				state = State.Running ;
			}
		} else
		if(state == State.Close) {
			if(anim.isPlaying == false) {
				Cleanup() ;
			}
		}
	}
	/// <summary>
	/// In Running the else-if chain plus the shared timer make the limits run one after another:
	/// nothing at 0.2 s, then at 0.5 s the row blink, the character popup, the close button and
	/// occupied touch, then at 1.0 s the normal BGM.
	/// </summary>
	private void UpdatePickup() {
		if(state == State.Show) {
			if(IsTimePassed(ShowLimit) == true) {
				ShowLimit = -1f ;
				state = State.Open ;
			}

		} else
		if(state == State.Open) {
			if(anim.isPlaying == false) {
				state = State.Running ;
			}
		} else
		if(state == State.Running) {
			if(IsTimePassed(PreActionLimit) == true) {
				PreActionLimit = -1f ;
			} else if(IsTimePassed(ActionLimit) == true) {
				ActionLimit = -1f ;
				Utils.Play(anim, ItemBlinkAnim) ;
				PopupTimeout() ;

				close_button.SetEnabled(true) ;
				m.tm.SetMode(TouchManager.OccupiedMode) ;
			} else if(IsTimePassed(PostActionLimit) == true) {
				PostActionLimit = -1f ;
				Sound.SetBgmNormal() ;
			}
		} else
		if(state == State.Close) {
			if(anim.isPlaying == false) {
				Cleanup() ;
			}
		}
	}
	private void UpdateCondition() {
		if(state == State.Open) {
			if(anim.isPlaying == false) {
				// Tapping the balloon is enabled only once it has finished opening.
				instance.touch.ClickUp.AddListener(Close) ;
				state = State.Running ;
			}
		} else
		if(state == State.Running) {
			// 0.2 s into Running the check mark blinks; 3 s after that the balloon closes itself
			// unless a tap already closed it.
			if(IsTimePassed(PreActionLimit) == true) {
				PreActionLimit = -1f ;
				Utils.Play(anim, BlinkAnim) ;
			} else if(IsTimePassed(ActionLimit) == true) {
				ActionLimit = -1f ;
				_close() ;
			}
		} else
		if(state == State.Close) {
			if(anim.isPlaying == false) {
				Cleanup() ;
			}
		}
	}
	/// <summary>
	/// Show waits 1 s, pauses BGM and the manager and plays CompleteAnim. Open then plays the row
	/// clip once and moves to Running after it. Running spends 1 s each on the popup, the check
	/// marks and making the banner tappable. Close waits for the clip, then Hide slides the banner
	/// out.
	/// </summary>
	private void UpdateCompleted() {
		if(state == State.Show) {
			if(IsTimePassed(ShowLimit) == true) {
				ShowLimit = -1f ;
				Sound.PauseBgm() ;
				Manager.Pause();
				Sound.PlaySe(Sound.SeType.Mission_Complete) ;
				Utils.Play(anim, CompleteAnim) ;
				state = State.Open ;
			}

		} else
		if(state == State.Open) {
			if(anim.isPlaying == false) {
				if(open_completed == true)
				{
					state = State.Running ;
				}
				else
				{
					open_completed = true ;
					if((int)category_id <= (int)Data.MissionData.CategoryType.Pickup)
					{
						Utils.Play(anim, GetCompletedOpenAnim(Data.MissionData.ItemMax[(int)category_id])) ;
					}else
					{
						Utils.Play(anim, GetCompletedOpenAnim(1)) ;
					}
				}
			}
		} else
		if(state == State.Running) {
			if(IsTimePassed(PreActionLimit) == true) {
				PreActionLimit = -1f ;
				PopupTimeout() ;
				Sound.UnPauseBgm() ;

			} else if(IsTimePassed(ActionLimit) == true) {
				ActionLimit = -1f ;
				if((int)category_id <= (int)Data.MissionData.CategoryType.Pickup) {
					for(int i = 0 ; i < Data.MissionData.ItemMax[(int)category_id] ; i ++)
					{
						// The banner has a single category block, index 0, so every row of it gets
						// ticked.
						SetCheckMark(0, i, 1) ;
					}
				} else
				{
					SetCheckMark(0, 0, 1) ;
				}
				Sound.PlaySe(Sound.SeType.Check) ;
			} else if(IsTimePassed(PostActionLimit) == true) {
				PostActionLimit = -1f ;
				// The unlock is queued here for the banner path, as Completed does directly on the
				// short path.
				UI.GetUIBottomContents().PendingUnlock(category_id, item_id) ;
				// Tap-to-close is wired only at the end, so IsCompleteRemove cannot close the
				// banner earlier.
				instance.touch = instance.transform.GetComponent<TouchEvent>() ;
				instance.touch.ClickUp.AddListener(Close) ;
				m.tm.SetMode(TouchManager.OccupiedMode) ;
			}
		} else
		if(state == State.Close) { // Animation 
			if(anim.isPlaying == false) {
				state = State.Hide ;
				Sound.PlaySe(Sound.SeType.SwingUp) ;
			}
		}
		else if(state == State.Hide) {
			// Moves toward CompleteStartY by 0.1 per frame and cleans up once Utils.MoveTowards
			// reports true.
			if(Utils.MoveTowards(transform, new Vector2(transform.localPosition.x, CompleteStartY), 0.1f) == true) {
				Cleanup() ;
			}
		}
	}
	private void UpdateTutorialFinished() {
		if(state == State.Show) {
			if(IsTimePassed(ShowLimit) == true) {
				ShowLimit = -1f ;
				Sound.PauseBgm() ;
				Manager.Pause();
				Sound.PlaySe(Sound.SeType.Mission_Complete) ;
				Utils.Play(anim, FinishedTutorialAnim, 1.0f) ;
				state = State.Open ;
			}
		} else
		if(state == State.Open) {
			if(anim.isPlaying == false) {
				Sound.UnPauseBgm() ;
				state = State.Running ;
			}
		} else
		if(state == State.Running) {
			// After 2 s of Running it enters Close, which waits for the animation and then invokes
			// the callback.
			if(IsTimePassed(PreActionLimit) == true) {
				PreActionLimit = -1f ;
				state = State.Close ;
			}
		} else
		if(state == State.Close) { // Animation 
			if(anim.isPlaying == false) {
				if(closed_callback != null) {
					closed_callback.Invoke(category_id, item_id) ;
					Destroy(gameObject) ;
					state = State.None ;
				}
			}
		}
	}
	/// <summary>
	/// Static so View.Set can call it right after layout. The view is hidden whenever a main popup
	/// exists. The height depends on the active field type or, with no field, on the bottom
	/// contents layout; other cases keep the current height.
	/// </summary>
	private static void UpdateTutorialView(View view) {
		view.SetEnabled(instance == null) ;
		Field field = UI.GetField() ;
		if(field != null) {
			if(field.type == Field.Type.Cooking) {
				view.SetPos(0.63f) ;
			} else
			if(field.type == Field.Type.Flyers) {
				view.SetPos(0.7f) ;
			} else
			if(field.type == Field.Type.HarvestStrawberry) {
				view.SetPos(0.72f) ;
			} else
			if(field.type == Field.Type.Setting) {
				view.SetPos(0.57f) ;
			}
		} else {
			UIBottomContents uibc = UI.GetUIBottomContents() ;
			if(uibc != null) {
				if(uibc.type == UIBottomContents.Type.Controller) {
					view.SetPos(-1.16f) ;
				} else
				if(uibc.type == UIBottomContents.Type.MainStatus) {
					if(uibc.ui_harvest != null) {
						view.SetPos(-0.79f) ;
					} else {
						view.SetPos(-1.05f) ;
					}
				}
			}
		}
	}
	/// <summary>
	/// A negative limit returns false without adding time, which lets the chained else-if branches
	/// skip fired limits. Example: with a limit of 0.2 at 60 fps it returns true on about the 12th
	/// call, then elapsed_time starts from 0 again.
	/// </summary>
	private bool IsTimePassed(float Limit) {
		if(Limit >= 0f)
		{
			elapsed_time += Time.deltaTime ;
			if(elapsed_time >= Limit)
			{
				elapsed_time = 0.0f ;
				return true ;
			}
		}
		return false ;
	}
	private void Cleanup() {
		// Destroy takes effect at the end of the frame; clearing instance lets IsOpen report false
		// and lets Open create a new list.
		Destroy(gameObject) ;
		state = State.None ;
		instance = null ;
	}
	private void PopupTimeout() {
		Sound.PlaySe(type == Type.Completed ? Sound.SeType.Mission_Cleared : Sound.SeType.Voice_Touch01) ;
		// Shows the main worker as a dog character in its current clothes, with a speech chosen by
		// popup type; the completion banner also gets a different sound effect.
		popup = new Common.CharacterArea(Common.CharacterArea.Type.Popup, m, transform, Character.Type.Dog, m.data.main_id, m.data.worker[m.data.main_id].clothes, CharacterUI.UIType.Status) ;
		if(type == Type.Pickup) {
			popup.character.SetTrySpeech(20000) ;
			popup.SetPosition(new Vector2(0.55f, 0.03f)) ;
		}
		else
		if(type == Type.Completed) {
			popup.character.SetCompletedSpeech(20000);
			popup.SetPosition(new Vector2(0.58f, 0.27f)) ;
		}
		// The speech is masked on the UI layer and the popup is drawn on the MissionArea sorting
		// layer at order 15000.
		popup.character.SetSpeechOpposite(-0.05f) ;
		popup.character.SetSpeechMask(LayerMask.NameToLayer("UI"));
		popup.character.SetSpeechSortingLayer(SortingLayer.NameToID("CharacterArea"));
		popup.SetOrderInLayer(15000) ;
		popup.SetCustomRange(16000) ;
		popup.SetCustomSortingLayer("MissionArea") ;
	}
	/// <summary>
	/// Deselects the previous row first. A different row becomes selected, while tapping the
	/// selected row again clears the selection. In the list, blocks are indexed by category; other
	/// types use the AttractCustomers index. Example: tapping row 1 of a category twice selects it
	/// and then clears current_category to None.
	/// </summary>
	private void SetCurrent(Data.MissionData.CategoryType category_id, int item_id) {
		if(current_category != Data.MissionData.CategoryType.None) {
			categories[(int)(type == Type.List ? current_category : Data.MissionData.CategoryType.AttractCustomers)].SetSelect(false, current_item) ;
		}

		if(current_category != category_id || current_item != item_id) {
			categories[(int)(type == Type.List ? category_id : Data.MissionData.CategoryType.AttractCustomers)].SetSelect(true, item_id) ;
			current_category = category_id ;
			current_item = item_id ;
		} else
		{
			current_category = Data.MissionData.CategoryType.None ;
			current_item = -1 ;
		}
	}
	/// <summary>
	/// A pickup panel is closed right away; a completion banner only when it is tappable (touch
	/// set, animation stopped, Running). Returns true after closing, otherwise whether any main
	/// popup exists.
	/// </summary>
	public static bool IsCompleteRemove() {
		if(IsOpen() && MissionType() == Type.Pickup && instance.close_button != null) {
			Close() ;
			return true ;
		}

		if(IsOpen() && MissionType() == Type.Completed && instance.touch != null && instance.anim.isPlaying == false && instance.state == State.Running) {
			Close() ;
			return true ;
		}

		return IsOpen() ;
	}
	public void SetCheckMark(int category_index, int item_index, int onoff) {
		categories[category_index].SetCheckMark(item_index, onoff) ;
	}
	/// <summary>
	/// Without a mission set, row 0 of block 0 changes; with a set, row 0 of every block does.
	/// </summary>
	public void SetCheckMarkSimple(int onoff)
	{
		if(mission_set == null) {
			SetCheckMark(0, 0, onoff);
		}
		else {
			for(int i = 0 ; i < mission_set.Count ; i ++) {
				SetCheckMark(i, 0, onoff);
			}
		}
	}
	/// <summary>
	/// Stays true through the closing animation until Cleanup runs.
	/// </summary>
	public static bool IsOpen() {
		return instance != null ;
	}
	/// <summary>
	/// instance must exist; check IsOpen first.
	/// </summary>
	public static Type MissionType() {
		return instance.type ;
	}
	public static void RemoveTutorialView() {
		if(view_instance != null) {
			Destroy(view_instance.gameObject) ;
			view_instance = null ;
		}
	}
	/// <summary>
	/// Redraws the tutorial view in the new language, which re-runs its layout since sprite widths
	/// change.
	/// </summary>
	public static void SetViewLang(Data.eLang lang) {
		if(view_instance != null) {
			if(view_instance.view != null) {
				view_instance.view.Set(lang, view_instance.category_id, view_instance.item_id) ;
			}
		}
	}

	// static vars.
	private static readonly float[] CategoryY			= { 0.51f, 0.25f, -0.33f, -0.59f, -1.17f, -1.90f, -2.62f, -3.03f, -3.44f, -3.85f } ;

	/// <summary>
	/// Indexed by ControllerType; the balloon and arrow tables run in parallel, with 7 entries
	/// each.
	/// </summary>
	public static readonly float[] CondControllerX		= { 0.63f, 0.63f, 0.72f, 0.00f, 1.30f, 1.30f, 0.0f } ;
	public static readonly float[] CondArrowControllerX	= { 0.13f, 0.36f, 0.54f, 0.00f, 0.54f, 0.79f, 0.0f } ;
	public const float   CondControllerY	= 0.27f ;

	/// <summary>
	/// Indexed by WorkType, with 4 entries per table.
	/// </summary>
	public static readonly float[] CondWorkX			= { 0.74f, 0.00f, 1.20f, 1.28f } ;
	public static readonly float[] CondArrowWorkX		= { 0.54f, 0.00f, 0.76f, 1.02f } ;
	public const float   CondWorkY		= 0.49f ;

	public static readonly float   CondShopX		= -0.26f ;
	public const float   CondShopY		= -0.50f ;
	public static readonly float   CondArrowShopX	=  0.36f ;

	public static readonly float   CondBoneX		= 0.65f ;
	public const float   CondBoneY		= 0.27f ;
	public static readonly float   CondArrowBoneX	= 0.52f ;

	public static readonly float   CondPuzzleX		= 1.28f ;
	public const float   CondPuzzleY		= 0.74f ;
	public static readonly float   CondArrowPuzzleX	= 1.02f ;
	public static readonly float   CondDigX			= 1.08f ;
	public static readonly float   CondArrowDigX	= 1.02f ;

	/// <summary>
	/// Indexed by eArea, with 5 entries per table.
	/// </summary>
	public static readonly float[] CondAreaY		= { 0.00f, 0.00f, -0.01f, 1.20f, 1.28f } ;
	public static readonly float[] CondAreaX		= { 0.00f, 0.00f,  0.26f, 1.20f, 1.28f } ;
	public static readonly float[] CondArrowAreaX	= { 0.00f, 0.00f,  0.54f, 0.76f, 1.02f } ;

	/// <summary>
	/// Two shop types by five contents positions, used by the stock overload of SetPosition.
	/// </summary>
	public static readonly float[,] CondStockX	= {
		{ 0.42f, 0.11f, 0.07f, 0.05f, -0.25f },
		{ 0.27f, 0.05f, 0.05f, -0.15f,  0.00f },
	} ;
	public static readonly float[,] CondArrowStockX = {
		{ 0.24f, 0.55f, 0.58f, 0.61f,  0.91f },
		{ 0.33f, 0.54f, 0.54f, 0.74f, 0.00f },
	} ;
	public const float   CondStockY = 0.18f ;
}
