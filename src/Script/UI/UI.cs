/*
 * Runs the game's on-screen interface as one shared MonoBehaviour. Init places it under the scene
 * root that carries the main camera's tag and pins six screen-corner groups through FixUI. Button
 * presses go through two static tables indexed by ButtonObject.Type: events holds press handlers
 * that return whether the press is accepted, and cancels holds optional handlers run when a held
 * button is released or replaced. The bottom panel changes by setting next_contents, after which
 * Update fades out, destroys and rebuilds UIBottomContents over several frames. The class also
 * opens and closes Fields, owns the fridge and bone box, moves characters into and out of makeover
 * mode, and relays food and crepe drag results between fridge, bottom panel and cooking field.
 * Almost every static member reads the single instance, so Init must run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class UI : MonoBehaviour
{
	/// <summary>
	/// Press handler type. Returning true makes _pushedButton play the push sound, release the
	/// group's previous button and record this one as current. Returning false pops the button back
	/// up with a beep.
	/// </summary>
	private delegate bool PushedEvent(ButtonObject button);

	/// <summary>
	/// Zero-sized ad area. The public SetUIButton adds ads_size.y to its height, so this value
	/// contributes no extra height.
	/// </summary>
	public readonly static Vector2 NoAds = Vector2.zero;

	/// <summary>
	/// The single UI, set by Init or SetInstance. Static methods that do not test it for null
	/// assume Init has already run.
	/// </summary>
	private static UI instance;

	/// <summary>
	/// Scene manager supplied to Init. It gives access to the characters, territories, touch
	/// manager and the scene type that decides which panels are built.
	/// </summary>
	private Manager m;

	private Data data;

	public Camera ui_camera;

	public GameObject ui_bottom_root;

	private UIBottomContents ui_bottom_contents;

	private TouchEvent screen_touch;

	private Fridge fridge;

	private Field field;

	/// <summary>
	/// Anchors registered with FixUI. The two numbers are screen fractions that match each name:
	/// ui_top_R uses (1,1) and ui_bottom_C uses (0.5,0). Finished unregisters all six.
	/// </summary>
	private FixUI.FixPos ui_top_L;

	private FixUI.FixPos ui_top_C;

	private FixUI.FixPos ui_top_R;

	private FixUI.FixPos ui_bottom_L;

	private FixUI.FixPos ui_bottom_C;

	private FixUI.FixPos ui_bottom_R;

	/// <summary>
	/// Set by PushedRunMakeover when the pressed button has id 0, and cleared for any other id and
	/// by PushedSetFurniture. PushedMakeoverFinished reads it to reopen either the Furniture field
	/// (true) or the Makeover field (false).
	/// </summary>
	private bool makeover_to_field_furniture;

	/// <summary>
	/// World-space screen rectangle, relative to the manager's transform. ModifiedScreenSize
	/// recomputes it whenever FixUI reports a new screen size.
	/// </summary>
	public static Utils.Corner screen_corner = new Utils.Corner();

	private UICoin ui_coin;

	private UIPopular ui_popular;

	private UICrepeCustomer ui_crepe_customer;

	private UIRecommend ui_recommend;

	private GameObject ui_area;

	private Animation bone_box_area_L;

	private Animation bone_box_area_R;

	/// <summary>
	/// Area most recently passed to the private SetBoneBox. A hide request always plays on this
	/// area, and IsEnabledBoneBox checks whether its animation has stopped.
	/// </summary>
	private Animation current_bone_box_anim;

	/// <summary>
	/// Bone box prefab instance. It is loaded once on the first show and then reparented between
	/// the left and right areas instead of being reloaded.
	/// </summary>
	private GameObject bone_box;

	private ButtonObject mission_button;

	/// <summary>
	/// One slot per ButtonObject.Group, each holding the button currently held down in that group.
	/// (int)group is used directly as the index, so every group value passed in must be below 11.
	/// </summary>
	private ButtonObject[] current_button = new ButtonObject[11];

	/// <summary>
	/// Panel type actually built. It changes only after the previous panel has faded out and been
	/// destroyed.
	/// </summary>
	private UIBottomContents.Type current_contents = UIBottomContents.Type.None;

	/// <summary>
	/// Requested panel type. None means no change is pending. Update clears it back to None once
	/// the new panel finishes fading in.
	/// </summary>
	private UIBottomContents.Type next_contents = UIBottomContents.Type.None;

	/// <summary>
	/// Dog shown by the Status panel, or -1 for none. It is passed to UIBottomContents.Create and
	/// read by CancelAirplane.
	/// </summary>
	private int status_dog_id = -1;

	/// <summary>
	/// Furniture type and id used only when a Makeover panel is created. ChgUIBottomMakeover sets
	/// them.
	/// </summary>
	private Furniture.Type furniture_type = Furniture.Type.None;

	private int furniture_id = -1;

	/// <summary>
	/// True after a show request and false after a hide request on a loaded box. IsBoneBox returns
	/// it without looking at the animation.
	/// </summary>
	private bool bone_box_flag;

	/// <summary>
	/// Review dialog currently open. SetReview refuses to create a second one while this is set,
	/// and FinishedReview clears it.
	/// </summary>
	private Review review;

	private static readonly PushedEvent[] events;

	private static readonly UnityAction<ButtonObject, ButtonObject>[] cancels;

	static UI()
	{
		// Press table indexed by (int)ButtonObject.Type, with 113 entries. Several types share a
		// handler, for example types 22 to 26 all use PushedMapMarker. A new button type needs a
		// slot here and a larger array, or indexing in _pushedButton throws
		// IndexOutOfRangeException.
		PushedEvent[] pushedEvent = new PushedEvent[113];
		pushedEvent[0] = new PushedEvent(PushedButtonMap);
		pushedEvent[1] = new PushedEvent(PushedButtonJobs);
		pushedEvent[2] = new PushedEvent(PushedButtonShop);
		pushedEvent[3] = new PushedEvent(PushedButtonCamera);
		pushedEvent[4] = new PushedEvent(PushedButtonFurniture);
		pushedEvent[5] = new PushedEvent(PushedButtonClothes);
		pushedEvent[6] = new PushedEvent(PushedButtonSettings);
		pushedEvent[7] = new PushedEvent(PushedLunch);
		pushedEvent[8] = new PushedEvent(PushedSkillCooking);
		pushedEvent[9] = new PushedEvent(PushedSkillFlyer);
		pushedEvent[10] = new PushedEvent(PushedSkillHarvest);
		pushedEvent[11] = new PushedEvent(PushedAirplane);
		pushedEvent[12] = new PushedEvent(PushedStatusFridge);
		pushedEvent[13] = new PushedEvent(PushedCooking);
		pushedEvent[14] = new PushedEvent(PushedJobsOK);
		pushedEvent[15] = new PushedEvent(PushedFlyer);
		pushedEvent[16] = new PushedEvent(PushedHarvest);
		pushedEvent[17] = new PushedEvent(PushedHarvestStrawberry);
		pushedEvent[18] = new PushedEvent(PushedHarvestBanana);
		pushedEvent[19] = new PushedEvent(PushedHarvestGrape);
		pushedEvent[20] = new PushedEvent(PushedHarvestFish);
		pushedEvent[21] = new PushedEvent(PushedHarvestMushroom);
		pushedEvent[22] = new PushedEvent(PushedMapMarker);
		pushedEvent[23] = new PushedEvent(PushedMapMarker);
		pushedEvent[24] = new PushedEvent(PushedMapMarker);
		pushedEvent[25] = new PushedEvent(PushedMapMarker);
		pushedEvent[26] = new PushedEvent(PushedMapMarker);
		pushedEvent[27] = new PushedEvent(PushedMapMarkerVilla);
		pushedEvent[28] = new PushedEvent(PushedPlus);
		pushedEvent[29] = new PushedEvent(PushedShopArrow);
		pushedEvent[30] = new PushedEvent(PushedShopClothes);
		pushedEvent[31] = new PushedEvent(PushedShopFurniture);
		pushedEvent[32] = new PushedEvent(PushedFurnitureArrow);
		pushedEvent[33] = new PushedEvent(PushedDeliveryBox);
		pushedEvent[34] = new PushedEvent(PushedTabFurniture);
		pushedEvent[35] = new PushedEvent(PushedClothesArrow);
		pushedEvent[36] = new PushedEvent(PushedTabClothes);
		pushedEvent[37] = new PushedEvent(PushedTabArea);
		pushedEvent[38] = new PushedEvent(PushedClothesSet);
		pushedEvent[39] = new PushedEvent(PushedClothesSetSave);
		pushedEvent[40] = new PushedEvent(PushedClothesSetDressup);
		pushedEvent[41] = new PushedEvent(PushedClothesSetOK);
		pushedEvent[42] = new PushedEvent(PushedClothesFix);
		pushedEvent[43] = new PushedEvent(PushedSales);
		pushedEvent[44] = new PushedEvent(PushedSetFurniture);
		pushedEvent[45] = new PushedEvent(PushedMakeoverSet);
		pushedEvent[46] = new PushedEvent(PushedMakeoverReset);
		pushedEvent[47] = new PushedEvent(PushedMakeoverRotate);
		pushedEvent[48] = new PushedEvent(PushedMakeoverPutBack);
		pushedEvent[49] = new PushedEvent(PushedMakeoverMove);
		pushedEvent[50] = new PushedEvent(PushedMakeoverFinished);
		pushedEvent[51] = new PushedEvent(PushedRunMakeover);
		pushedEvent[52] = new PushedEvent(PushedSettingRemoveAds);
		pushedEvent[53] = new PushedEvent(PushedSettingDonate);
		pushedEvent[54] = new PushedEvent(PushedSettingTwitter);
		pushedEvent[55] = new PushedEvent(PushedSettingMyGames);
		pushedEvent[56] = new PushedEvent(PushedSettingLanguage);
		pushedEvent[57] = new PushedEvent(PushedSettingDetailClose);
		pushedEvent[58] = new PushedEvent(PushedPurchase);
		pushedEvent[59] = new PushedEvent(PushedPurchaseRestore);
		pushedEvent[60] = new PushedEvent(PushedFixSales);
		pushedEvent[61] = new PushedEvent(PushedCancelSales);
		pushedEvent[62] = new PushedEvent(PushedRunPaint);
		pushedEvent[63] = new PushedEvent(PushedPaintSet);
		pushedEvent[64] = new PushedEvent(PushedPaintReset);
		pushedEvent[65] = new PushedEvent(PushedPaintSelectPalette);
		pushedEvent[66] = new PushedEvent(PushedPaintSelectWagon);
		pushedEvent[67] = new PushedEvent(PushedPaintFinished);
		pushedEvent[68] = new PushedEvent(PushedCloseDelivery);
		pushedEvent[69] = new PushedEvent(PushedAcceptDelivery);
		pushedEvent[70] = new PushedEvent(PushedWatchDeliveryVideo);
		pushedEvent[71] = new PushedEvent(PushedCloseDeliveryVideo);
		pushedEvent[72] = new PushedEvent(PushedShowDeliveryVideo);
		pushedEvent[73] = new PushedEvent(PushedFixNextArea);
		pushedEvent[74] = new PushedEvent(PushedCancelNextArea);
		pushedEvent[75] = new PushedEvent(PushedOpenMission);
		pushedEvent[76] = new PushedEvent(PushedCloseMission);
		pushedEvent[77] = new PushedEvent(PushedCookingPriceBoard);
		pushedEvent[78] = new PushedEvent(PushedReview);
		pushedEvent[79] = new PushedEvent(PushedSelectDog);
		pushedEvent[80] = new PushedEvent(PushedRecommend);
		pushedEvent[81] = new PushedEvent(PushedHelp);
		pushedEvent[82] = new PushedEvent(PushedGdpr);
		pushedEvent[83] = new PushedEvent(PushedPrivacyPolicy);
		pushedEvent[84] = new PushedEvent(PushedCoinPresentOK);
		pushedEvent[85] = new PushedEvent(PushedCoinPresentCancel);
		pushedEvent[86] = new PushedEvent(PushedMainChange);
		pushedEvent[87] = new PushedEvent(PushedMainChangeMovie);
		pushedEvent[88] = new PushedEvent(PushedMainChangeOK);
		pushedEvent[89] = new PushedEvent(PushedMainChangeClose);
		pushedEvent[90] = new PushedEvent(PushedPuzzleOpen);
		pushedEvent[91] = new PushedEvent(PushedPuzzleStart);
		pushedEvent[92] = new PushedEvent(PushedPuzzlePause);
		pushedEvent[93] = new PushedEvent(PushedPuzzleRestart);
		pushedEvent[94] = new PushedEvent(PushedShopReplacementVidoe);
		pushedEvent[95] = new PushedEvent(PushedPuzzleCoinBag);
		pushedEvent[96] = new PushedEvent(PushedPuzzleCoinDouble);
		pushedEvent[97] = new PushedEvent(PushedPuzzleFinish);
		pushedEvent[98] = new PushedEvent(PushedPuzzleWaitMovie);
		pushedEvent[99] = new PushedEvent(PushedLevelBone);
		pushedEvent[100] = new PushedEvent(PushedFixWork);
		pushedEvent[101] = new PushedEvent(PushedSelectWork);
		pushedEvent[102] = new PushedEvent(PushedBonePlus);
		pushedEvent[103] = new PushedEvent(PushedOpenDig);
		pushedEvent[104] = new PushedEvent(PushedDigStart);
		pushedEvent[105] = new PushedEvent(PushedDigDouble);
		pushedEvent[106] = new PushedEvent(PushedDigShort);
		pushedEvent[107] = new PushedEvent(PushedGetBone);
		pushedEvent[108] = new PushedEvent(PushedDrinkBonePlus);
		pushedEvent[109] = new PushedEvent(PusheMoveMakeoverController);
		pushedEvent[110] = new PushedEvent(PushedOpenJobsPurchase);
		pushedEvent[111] = new PushedEvent(PushedCloseJobsPurchase);
		pushedEvent[112] = new PushedEvent(PushedPurchaseCharacterHelp);
		events = pushedEvent;
		// Cancel table of the same length. Most slots stay null, meaning the button does nothing
		// special on release. The main release and replace paths in _pushedButton test for null
		// before calling an entry.
		UnityAction<ButtonObject, ButtonObject>[] actionArray = new UnityAction<ButtonObject, ButtonObject>[113];
		actionArray[0] = new UnityAction<ButtonObject, ButtonObject>(CancelButtonMap);
		actionArray[1] = new UnityAction<ButtonObject, ButtonObject>(CancelButtonJobs);
		actionArray[2] = new UnityAction<ButtonObject, ButtonObject>(CancelButtonShop);
		actionArray[4] = new UnityAction<ButtonObject, ButtonObject>(CancelButtonFurniture);
		actionArray[5] = new UnityAction<ButtonObject, ButtonObject>(CancelButtonClothes);
		actionArray[6] = new UnityAction<ButtonObject, ButtonObject>(CancelButtonSetting);
		actionArray[7] = new UnityAction<ButtonObject, ButtonObject>(CancelLunch);
		actionArray[8] = new UnityAction<ButtonObject, ButtonObject>(CancelCookingSkillExp);
		actionArray[9] = new UnityAction<ButtonObject, ButtonObject>(CancelFlyerSkillExp);
		actionArray[10] = new UnityAction<ButtonObject, ButtonObject>(CancelHarvestSkillExp);
		actionArray[11] = new UnityAction<ButtonObject, ButtonObject>(CancelAirplane);
		actionArray[12] = new UnityAction<ButtonObject, ButtonObject>(CancelStatusFridge);
		actionArray[13] = new UnityAction<ButtonObject, ButtonObject>(CancelCooking);
		actionArray[15] = new UnityAction<ButtonObject, ButtonObject>(CancelFlyer);
		actionArray[16] = new UnityAction<ButtonObject, ButtonObject>(CancelHarvest);
		actionArray[17] = new UnityAction<ButtonObject, ButtonObject>(CancelHarvestDetails);
		actionArray[18] = new UnityAction<ButtonObject, ButtonObject>(CancelHarvestDetails);
		actionArray[19] = new UnityAction<ButtonObject, ButtonObject>(CancelHarvestDetails);
		actionArray[20] = new UnityAction<ButtonObject, ButtonObject>(CancelHarvestDetails);
		actionArray[21] = new UnityAction<ButtonObject, ButtonObject>(CancelHarvestDetails);
		actionArray[22] = new UnityAction<ButtonObject, ButtonObject>(CancelMapMarker);
		actionArray[23] = new UnityAction<ButtonObject, ButtonObject>(CancelMapMarker);
		actionArray[24] = new UnityAction<ButtonObject, ButtonObject>(CancelMapMarker);
		actionArray[25] = new UnityAction<ButtonObject, ButtonObject>(CancelMapMarker);
		actionArray[26] = new UnityAction<ButtonObject, ButtonObject>(CancelMapMarker);
		actionArray[27] = new UnityAction<ButtonObject, ButtonObject>(CancelMapMarker);
		actionArray[33] = new UnityAction<ButtonObject, ButtonObject>(CancelDeliveryBox);
		actionArray[38] = new UnityAction<ButtonObject, ButtonObject>(CancelClothesSet);
		actionArray[43] = new UnityAction<ButtonObject, ButtonObject>(CancelSales);
		actionArray[99] = new UnityAction<ButtonObject, ButtonObject>(CancelLevelBone);
		cancels = actionArray;
	}

	/// <summary>
	/// Builds the UI only on the first call; later calls reuse the existing instance and only
	/// initialise it again. It searches the scene's root objects for the first one whose tag equals
	/// Camera.main's tag and creates the UI camera prefab under it. If no root matches, instance
	/// stays null. Puzzle and Dig scenes get the reduced puzzle_init setup, and all other scenes
	/// get _init.
	/// </summary>
	public static void Init(Manager m, Manager.SceneType type = Manager.SceneType.None)
	{
		if (instance == null)
		{
			GameObject uICamera = PrefabData.GetUICamera();
			GameObject[] rootGameObjects = m.gameObject.scene.GetRootGameObjects();
			int i = 0;
			while (i < rootGameObjects.Length && instance == null)
			{
				// Ordinal, case-sensitive tag comparison. Roots with other tags are skipped.
				if (!string.Equals(rootGameObjects[i].tag, Camera.main.tag, StringComparison.Ordinal))
				{
					i++;
				}
				else
				{
					instance = UnityEngine.Object.Instantiate<GameObject>(uICamera, rootGameObjects[i].transform, false).GetComponent<UI>();
					// Gives the instance the prefab's name, replacing the name Unity gives the
					// clone.
					instance.name = uICamera.name;
					break;
				}
			}
		}
		if (type == Manager.SceneType.Puzzle || type == Manager.SceneType.Dig)
		{
			instance.puzzle_init(m);
			return;
		}
		instance._init(m);
	}

	public static void SetInstance(UI ui)
	{
		instance = ui;
	}

	/// <summary>
	/// Reduced setup for puzzle and dig scenes. It builds the bottom-centre anchor but hides it,
	/// shows the coin counter and hides the mission button, hides top-left, and keeps only the left
	/// bone-box area. No screen-touch handler or bottom panel is created, so panel-related statics
	/// find ui_bottom_contents null here.
	/// </summary>
	private void puzzle_init(Manager m)
	{
		this.m = m;
		this.data = m.data;
		FixUI.AddFixScale(FixUI.BaseResultion, this.ui_camera.gameObject);
		this.ui_bottom_C = new FixUI.FixPos(0.5f, 0f, base.transform.Find("ui_bottom_C").gameObject, this.ui_camera);
		FixUI.AddFixPos(this.ui_bottom_C);
		this.ui_bottom_C.obj.gameObject.SetActive(false);
		// Screen-size changes from FixUI refresh screen_corner through ModifiedScreenSize.
		FixUI.AddCallbacks(new UnityAction<Vector2>(instance.ModifiedScreenSize));
		this.ui_top_R = new FixUI.FixPos(1f, 1f, base.transform.Find("ui_top_R").gameObject, this.ui_camera);
		FixUI.AddFixPos(this.ui_top_R);
		this.ui_coin = this.ui_top_R.obj.transform.Find("coin").GetComponent<UICoin>();
		this.ui_coin.Init(m);
		this.mission_button = this.ui_top_R.obj.transform.Find("mission").GetComponent<ButtonObject>();
		this.mission_button.gameObject.SetActive(false);
		this.ui_top_L = new FixUI.FixPos(0f, 1f, base.transform.Find("ui_top_L").gameObject, this.ui_camera);
		this.ui_top_L.obj.gameObject.SetActive(false);
		this.ui_bottom_L = new FixUI.FixPos(0f, 0f, base.transform.Find("ui_bottom_L").gameObject, this.ui_camera);
		FixUI.AddFixPos(this.ui_bottom_L);
		this.bone_box_area_L = this.ui_bottom_L.obj.transform.Find("bone_box_area").GetComponent<Animation>();
	}

	/// <summary>
	/// Full setup for wagon scenes. It hooks screen taps, queues the Controller panel, anchors all
	/// six groups and initialises the counters. Customer count, popularity and area icon exist only
	/// in Store scenes; in any other scene the top-left group is hidden, so those fields stay null
	/// and the matching statics do nothing.
	/// </summary>
	private void _init(Manager m)
	{
		this.m = m;
		this.data = m.data;
		this.screen_touch = instance.GetComponent<TouchEvent>();
		// A finished tap anywhere on the screen calls OnScreenTouch. The same TouchEvent is also
		// registered with the manager's touch manager.
		screen_touch.ClickUp.AddListener(() => {
			OnScreenTouch(screen_touch);
		});
		m.tm.RegistScreenTouchEvent(screen_touch);
		FixUI.AddFixScale(FixUI.BaseResultion, this.ui_camera.gameObject);
		this.ui_bottom_C = new FixUI.FixPos(0.5f, 0f, base.transform.Find("ui_bottom_C").gameObject, this.ui_camera);
		FixUI.AddFixPos(this.ui_bottom_C);
		// instance is already assigned here, because Init sets it before calling _init.
		// current_contents starts as None, so Controller differs from it and is queued; the panel
		// itself is built by the next Update.
		UI.ChgUIBottomContents(UIBottomContents.Type.Controller, -1);
		FixUI.AddCallbacks(new UnityAction<Vector2>(instance.ModifiedScreenSize));
		this.ui_top_C = new FixUI.FixPos(0.5f, 1f, base.transform.Find("ui_top_C").gameObject, this.ui_camera);
		FixUI.AddFixPos(this.ui_top_C);
		this.ui_top_R = new FixUI.FixPos(1f, 1f, base.transform.Find("ui_top_R").gameObject, this.ui_camera);
		FixUI.AddFixPos(this.ui_top_R);
		this.ui_coin = this.ui_top_R.obj.transform.Find("coin").GetComponent<UICoin>();
		this.ui_coin.Init(m);
		this.mission_button = this.ui_top_R.obj.transform.Find("mission").GetComponent<ButtonObject>();
		this.mission_button.Init();
		this.ui_top_L = new FixUI.FixPos(0f, 1f, base.transform.Find("ui_top_L").gameObject, this.ui_camera);
		FixUI.AddFixPos(this.ui_top_L);
		if (m.scene_type == Manager.SceneType.Store)
		{
			this.ui_crepe_customer = this.ui_top_L.obj.transform.Find("customer").GetComponent<UICrepeCustomer>();
			this.ui_crepe_customer.Init(m);
			this.ui_popular = this.ui_top_L.obj.transform.Find("popular").GetComponent<UIPopular>();
			this.ui_popular.Init(m);
			this.ui_area = this.ui_top_L.obj.transform.Find("area").gameObject;
			SpriteRenderer component = this.ui_area.transform.Find("mark").GetComponent<SpriteRenderer>();
			// Area icon sprite chosen from the manager's current area.
			component.sprite = SpriteCommon.GetAreaIcon(m.area);
		}
		else
		{
			this.ui_top_L.obj.gameObject.SetActive(false);
		}
		this.ui_bottom_L = new FixUI.FixPos(0f, 0f, base.transform.Find("ui_bottom_L").gameObject, this.ui_camera);
		FixUI.AddFixPos(this.ui_bottom_L);
		this.ui_recommend = this.ui_bottom_L.obj.transform.Find("recommend").GetComponent<UIRecommend>();
		this.ui_recommend.Init(m);
		this.bone_box_area_L = this.ui_bottom_L.obj.transform.Find("bone_box_area").GetComponent<Animation>();
		this.ui_bottom_R = new FixUI.FixPos(1f, 0f, base.transform.Find("ui_bottom_R").gameObject, this.ui_camera);
		FixUI.AddFixPos(this.ui_bottom_R);
		this.bone_box_area_R = this.ui_bottom_R.obj.transform.Find("bone_box_area").GetComponent<Animation>();
	}

	/// <summary>
	/// Unregisters all six anchors from FixUI so they are no longer repositioned after the scene
	/// ends.
	/// </summary>
	public static void Finished()
	{
		FixUI.RemoveFixPos(instance.ui_top_L);
		FixUI.RemoveFixPos(instance.ui_top_C);
		FixUI.RemoveFixPos(instance.ui_top_R);
		FixUI.RemoveFixPos(instance.ui_bottom_C);
		FixUI.RemoveFixPos(instance.ui_bottom_L);
		FixUI.RemoveFixPos(instance.ui_bottom_R);
	}

	/// <summary>
	/// Affects only the mission button. The disabled state passes 0.4f to Field.ButtonDisabled,
	/// while SetMissionIconEnabled passes 0f.
	/// </summary>
	public static void SetUITouchEnabled(bool enabled)
	{
		if (enabled)
		{
			Field.ButtonEnabled(instance.mission_button);
			return;
		}
		Field.ButtonDisabled(instance.mission_button, 0.4f, false);
	}

	/// <summary>
	/// Returns the top-centre anchor's transform, or null when no UI exists yet.
	/// </summary>
	public static Transform GetUITopC()
	{
		if (instance != null)
		{
			return instance.ui_top_C.obj.transform;
		}
		return null;
	}

	private void Update()
	{
		this.UpdateUIBottomContents();
	}

	/// <summary>
	/// Panel swap state machine, advanced once per frame. Example, from Controller to Status: while
	/// the old panel exists, each frame calls FadeOut until it returns true, then destroys the
	/// panel. On the next frame the Status panel is created and current_contents becomes Status.
	/// Later frames call FadeIn until it returns true, which clears next_contents. A request that
	/// arrives mid-swap simply replaces the target.
	/// </summary>
	private void UpdateUIBottomContents()
	{
		if (this.next_contents == UIBottomContents.Type.None)
		{
			return;
		}
		if (this.current_contents != this.next_contents)
		{
			if (this.ui_bottom_contents == null)
			{
				// Remembers the previous panel type so the check below can tell that makeover mode
				// is being left.
				UIBottomContents.Type type = this.current_contents;
				this.current_contents = this.next_contents;
				// Makeover panels are built from the stored furniture type and id, Paint panels
				// use the overload without extra arguments, and every other type is built for
				// status_dog_id.
				if (this.next_contents != UIBottomContents.Type.Makeover)
				{
					if (this.next_contents != UIBottomContents.Type.Paint)
					{
						this.ui_bottom_contents = UIBottomContents.Create(this.m, this.next_contents, this.status_dog_id, this.ui_bottom_root);
					}
					else
					{
						this.ui_bottom_contents = UIBottomContents.Create(this.m, this.ui_bottom_root);
					}
				}
				else
				{
					this.ui_bottom_contents = UIBottomContents.Create(this.m, this.furniture_type, this.furniture_id, this.ui_bottom_root);
				}
				// Leaving Makeover for anything except Paint leaves the new panel's furniture
				// button shown as pressed.
				if (type == UIBottomContents.Type.Makeover && this.next_contents != UIBottomContents.Type.Paint)
				{
					this.ui_bottom_contents.SetButtonDepression(ButtonObject.Type.ButtonFurniture);
				}
			}
			else if (this.ui_bottom_contents.FadeOut())
			{
				UnityEngine.Object.Destroy(this.ui_bottom_contents.gameObject);
				this.ui_bottom_contents = null;
			}
		}
		else if (this.ui_bottom_contents.FadeIn())
		{
			this.next_contents = UIBottomContents.Type.None;
		}
	}

	/// <summary>
	/// Removes the harvest UI and disables the old panel's buttons so they cannot be pressed while
	/// it fades out. It does nothing when no panel exists.
	/// </summary>
	private void DisabledUIBottomContents()
	{
		if (this.ui_bottom_contents != null)
		{
			this.ui_bottom_contents.RemoveUIHarvest();
			this.ui_bottom_contents.SetButtonEnabled(false);
		}
	}

	public static void _disabledUIBottomContents()
	{
		UI.instance.DisabledUIBottomContents();
	}

	/// <summary>
	/// Every queued panel change also destroys any open fridge.
	/// </summary>
	private void _chgUIBottomContents(UIBottomContents.Type type, int dog_id = -1)
	{
		this.next_contents = type;
		this.status_dog_id = dog_id;
		this.DisabledUIBottomContents();
		this.RemoveFridge();
	}

	/// <summary>
	/// Ignores a request for the panel type already built, with one exception: a Status panel for a
	/// different dog. Example: Status for dog 3 is shown and Status for dog 5 is requested.
	/// current_contents is forced to None so it differs from the request, and Update then fades out
	/// the dog 3 panel and builds one for dog 5. The comparison uses current_contents, not
	/// next_contents.
	/// </summary>
	public static void ChgUIBottomContents(UIBottomContents.Type type, int dog_id = -1)
	{
		if (UI.instance.current_contents != type)
		{
			UI.instance._chgUIBottomContents(type, dog_id);
		}
		else if (type == UIBottomContents.Type.Status && UI.instance.status_dog_id != dog_id)
		{
			UI.instance.current_contents = UIBottomContents.Type.None;
			UI.instance._chgUIBottomContents(type, dog_id);
		}
	}

	/// <summary>
	/// Enters makeover mode. It sets next_contents directly, skipping the same-type check, reserves
	/// the furniture controller, disables the mission button, removes the fridge, moves the scene's
	/// dogs into makeover positions and force-cancels catering.
	/// </summary>
	public static void ChgUIBottomMakeover(Furniture.Type _furniture_type, int _furniture_id)
	{
		FurnitureController.Reserved(true);
		UI.SetUITouchEnabled(false);
		UI.instance.next_contents = UIBottomContents.Type.Makeover;
		UI.instance.furniture_type = _furniture_type;
		UI.instance.furniture_id = _furniture_id;
		UI.instance.DisabledUIBottomContents();
		UI.instance.RemoveFridge();
		if (UI.instance.m.scene_type == Manager.SceneType.Store)
		{
			UI.instance.SetMakeoverStore();
		}
		else if (UI.instance.m.scene_type == Manager.SceneType.Villa)
		{
			UI.instance.SetMakeoverVilla();
		}
		Services.ForceCancelCatering();
	}

	/// <summary>
	/// Queues the Paint panel and removes the fridge. Unlike the other changes, it does not disable
	/// the old panel's buttons first.
	/// </summary>
	public static void ChgUIBottomPaint()
	{
		UI.instance.next_contents = UIBottomContents.Type.Paint;
		UI.instance.RemoveFridge();
	}

	/// <summary>
	/// Height in screen pixels: the ad size's y value plus the screen fraction Yper multiplied by
	/// the screen height reported by WebMediator.
	/// </summary>
	public static void SetUIButton(Vector2 ads_size)
	{
		WebMediator.ScreenInfo screenInfo = WebMediator.GetScreenInfo();
		UI.instance.SetUIButton(ads_size.y + screenInfo.Yper * screenInfo.Height);
	}

	private void SetUIButton(float height)
	{
		Vector2 vector2 = new Vector2(0f, height);
		vector2 = this.ui_camera.ScreenToWorldPoint(vector2);
		vector2 = this.ui_bottom_root.transform.parent.InverseTransformPoint(vector2);
		Vector2 vector21 = new Vector2(this.ui_bottom_root.transform.localPosition.x, 0f);
		Utils.SetPosition(this.ui_bottom_root.transform, vector21);
	}

	/// <summary>
	/// Maps the screen centre and the top-right pixel through the main camera, then doubles the
	/// centre-to-corner distance to get the full size. Example: if the centre maps to (0,0) and the
	/// corner to (3,5), the size is (6,10). The stored centre is relative to the manager, so this
	/// is skipped until a manager is set.
	/// </summary>
	private void ModifiedScreenSize(Vector2 size)
	{
		Vector2 vector2 = Camera.main.ScreenToWorldPoint(new Vector2(size.x / 2f, size.y / 2f));
		Vector2 vector21 = Camera.main.ScreenToWorldPoint(new Vector2(size.x, size.y));
		if (this.m != null)
		{
			UI.screen_corner = new Utils.Corner(this.m.transform.InverseTransformPoint(vector2), new Vector2((vector21.x - vector2.x) * 2f, (vector21.y - vector2.y) * 2f));
		}
	}

	public static UIBottomContents.Type CurrentUIBottomContents()
	{
		return UI.instance.current_contents;
	}

	public static int CurrentUIBottomContentsDogID()
	{
		return UI.instance.status_dog_id;
	}

	/// <summary>
	/// A tap on the screen returns to the Controller panel, but only when no field is open or the
	/// Jobs field is. Nothing happens if Controller is already built or pending, or while Makeover
	/// or Paint is shown.
	/// </summary>
	private void OnScreenTouch(TouchEvent touch)
	{
		if (this.field == null || this.field.type == Field.Type.Jobs)
		{
			if (this.current_contents != UIBottomContents.Type.Controller && this.next_contents != UIBottomContents.Type.Controller && this.current_contents != UIBottomContents.Type.Makeover && this.current_contents != UIBottomContents.Type.Paint)
			{
				UI.ChgUIBottomContents(UIBottomContents.Type.Controller, -1);
			}
		}
	}

	/// <summary>
	/// Destroys any earlier fridge first, so at most one exists. The new fridge is created under
	/// _parent and keeps the prefab's name.
	/// </summary>
	private Fridge CreateFridge(Transform _parent)
	{
		this.RemoveFridge();
		GameObject fridge = PrefabData.GetFridge();
		this.fridge = UnityEngine.Object.Instantiate<GameObject>(fridge, _parent, false).GetComponent<Fridge>();
		this.fridge.name = fridge.name;
		return this.fridge;
	}

	/// <summary>
	/// Besides destroying the fridge, it tells the bottom panel to drop its fridge and trash
	/// references. This requires a bottom panel to exist whenever a fridge does.
	/// </summary>
	private void RemoveFridge()
	{
		if (this.fridge != null)
		{
			UnityEngine.Object.Destroy(this.fridge.gameObject);
			this.fridge = null;
			this.ui_bottom_contents.RemoveFridge();
			this.ui_bottom_contents.RemoveTrash();
		}
	}

	public static Fridge GetFridge()
	{
		return UI.instance.fridge;
	}

	/// <summary>
	/// Releases the catering work icon only if it is the current button in its group. Because it
	/// goes through CancelButton, no cancel handler runs. This parameterless overload differs from
	/// the two-argument cancel entry used in the cancels table.
	/// </summary>
	public static void CancelLunch()
	{
		if (UI.instance.ui_bottom_contents != null)
		{
			ButtonObject buttonObject = UI.instance.ui_bottom_contents.GetWorkIcon(UIBottomContents.WorkType.Catering).button;
			if (buttonObject != null)
			{
				UI.CancelButton(buttonObject);
			}
		}
	}

	/// <summary>
	/// Store makeover layout. The main dog waits at route ID_0. Part-timer i uses route i+1 and the
	/// pose and territory at index i of the arrays below, so the loop expects at most three
	/// visiting part-timers. The third goes outside with the Looking_2 pose and a Pressure item.
	/// Eating customers are cleared from data; waiting and ordering customers lose their speech and
	/// are disabled.
	/// </summary>
	private void SetMakeoverStore()
	{
		this.SetMakeoverDog(this.m.main_dog, this.m.GetTerritory(Territory.Type.MakeoverWait), Route.SpecificID.ID_0, CharacterParts.Pose.Looking_1);
		Data.StoreData storeDatum = this.m.data.store_data[(int)this.m.area];
		CharacterParts.Pose[] looking1 = new CharacterParts.Pose[] { CharacterParts.Pose.Looking_1, CharacterParts.Pose.Looking_1, CharacterParts.Pose.Looking_2 };
		Territory.Type[] type = new Territory.Type[] { Territory.Type.MakeoverWait, Territory.Type.MakeoverWait, Territory.Type.Outside };
		for (int i = 0; i < storeDatum.visit_parttimer.Count; i++)
		{
			Character visitParttimer = this.SetMakeoverDog(storeDatum.visit_parttimer[i], this.m.GetTerritory(type[i]), (Route.SpecificID)(i + 1), looking1[i]);
			if (visitParttimer != null && looking1[i] == CharacterParts.Pose.Looking_2)
			{
				visitParttimer.AddItem(Item.Type.Pressure);
			}
		}
		// count is fixed before the loop and element 0 is read on every pass. Each original entry
		// is handled only if DeleteEatingCustomer removes that id from eating_customer.
		int count = storeDatum.eating_customer.Count;
		for (int j = 0; j < count; j++)
		{
			int item = storeDatum.eating_customer[0];
			this.data.DeleteEatingCustomer((int)this.m.area, item);
			this.data.ClearCustomerData(this.m.area, item);
			Character.CancelEatingCustomer(this.m._getCharacter(item));
		}
		for (int k = 0; k < storeDatum.wait_customer.Count; k++)
		{
			Character character = this.m._getCharacter(storeDatum.wait_customer[k]);
			if (character != null)
			{
				character.RemoveSpeech();
				character.SetEnabled(false);
			}
		}
		for (int l = 0; l < storeDatum.order_customer.Count; l++)
		{
			Character character1 = this.m._getCharacter(storeDatum.order_customer[l]);
			if (character1 != null)
			{
				character1.RemoveSpeech();
				character1.SetEnabled(false);
			}
		}
	}

	/// <summary>
	/// Villa makeover layout. The main dog and every visitor are drawn in random order by removing
	/// random list entries. Each gets a random route ID from 0 to num; the int form of Random.Range
	/// excludes its upper bound, hence num + 1. IDs 0 to 6 wait at MakeoverWait, 7 to 10 stand in
	/// Anonymous with Looking_2 and a Pressure item, and 11 or more use Stay_1 without the item.
	/// </summary>
	private void SetMakeoverVilla()
	{
		List<Character> characters = new List<Character>()
		{
			this.m.main_dog
		};
		for (int i = 0; i < this.m.data.villa_data.visit_list.Count; i++)
		{
			characters.Add(this.m._getCharacter(Character.Type.Dog, this.m.data.villa_data.visit_list[i]));
		}
		int count = this.m.data.villa_data.visit_list.Count;
		// Upper route ID. It is 10 for up to ten visitors and equals the visitor count above that.
		// Example: 4 visitors give 10, and 13 visitors give 13.
		int num = 10 + (count >= 11 ? count - 10 : 0);
		for (int j = 0; j < count + 1; j++)
		{
			int num1 = UnityEngine.Random.Range(0, characters.Count);
			Character item = characters[num1];
			characters.RemoveAt(num1);
			Route.SpecificID specificId = (Route.SpecificID)UnityEngine.Random.Range(0, num + 1);
			Territory.Type typeMakeoverWait = Territory.Type.MakeoverWait;
			CharacterParts.Pose pose = CharacterParts.Pose.Looking_1;
			if (specificId >= Route.SpecificID.ID_7)
			{
				typeMakeoverWait = Territory.Type.Anonymous;
				pose = CharacterParts.Pose.Looking_2;
				if (specificId >= Route.SpecificID.ID_11)
				{
					pose = CharacterParts.Pose.Stay_1;
				}
			}
			this.SetMakeoverDog(item, this.m.GetTerritory(typeMakeoverWait), specificId, pose);
			if (pose == CharacterParts.Pose.Looking_2)
			{
				item.AddItem(Item.Type.Pressure);
			}
		}
	}

	/// <summary>
	/// Looks up the dog by id and moves it only when Manager.IsCurrent accepts its area and id,
	/// also calling HarvestPassRefrigerator in that case. It returns the character whether or not
	/// it was moved, which may be null.
	/// </summary>
	private Character SetMakeoverDog(int dog_id, Territory territory, Route.SpecificID specific_id, CharacterParts.Pose pose)
	{
		Character character = this.m._getCharacter(Character.Type.Dog, dog_id);
		if (character != null && Manager.IsCurrent(character.GetManager().area, character.id))
		{
			this.SetMakeoverDog(character, territory, specific_id, pose);
			ParttimeManager.HarvestPassRefrigerator(character.GetManager().area, dog_id);
		}
		return character;
	}

	/// <summary>
	/// Stops whatever the dog was doing before sending it to the makeover spot: furniture event,
	/// material, held item, speech and sound. It then sets the territory, purpose position and
	/// pose, facing down.
	/// </summary>
	private void SetMakeoverDog(Character dog, Territory territory, Route.SpecificID specific_id, CharacterParts.Pose pose)
	{
		dog.FinishFurnitureEvent();
		dog.SetMaterial(MaterialData.Type.Character);
		dog.ReleaseItem();
		dog.RemoveSpeech();
		dog.sound.Stop();
		dog.SetTerritory(territory);
		dog.SetPurposePos(Target.Purpose.Makeover, specific_id);
		dog.NextBehavior(Target.Purpose.Makeover, pose, Entity.Dir.Down);
	}

	/// <summary>
	/// Undoes the store makeover layout. Dogs return from outside to the wagon and waiting
	/// customers re-enter and queue again. Ordering customers resume according to their saved
	/// state: a waiting state goes straight back to CrepeBuy, and GO_PURCHASE_n is placed directly
	/// at CrepeBuy_n and saved as WAIT_PURCHASE_n, so the walk is skipped. The customer counter is
	/// then reset to the number of waiting plus ordering customers and data is saved.
	/// </summary>
	private void FinishedMakeoverStore()
	{
		this.FinishedMakeoverDog(this.m.main_dog, Target.Purpose.Wagon, Territory.Type.Outside);
		Data.StoreData storeDatum = this.m.data.store_data[(int)this.m.area];
		for (int i = 0; i < storeDatum.visit_parttimer.Count; i++)
		{
			this.FinishedMakeoverDog(storeDatum.visit_parttimer[i], Target.Purpose.Wagon, Territory.Type.Outside);
		}
		for (int j = 0; j < storeDatum.wait_customer.Count; j++)
		{
			Character character = this.m._getCharacter(storeDatum.wait_customer[j]);
			if (character != null)
			{
				character.SetEnabled(true);
				// Clears the old purpose, places the customer at the entrance point, then gives
				// the new purpose, so the route to the queue starts from the entrance.
				character.SetPurpose(Target.Purpose.None, Route.SpecificID.None, false);
				character.SetPurposePos(Target.Purpose.CustomerEnter, Route.SpecificID.None);
				character.SetPurpose(Target.Purpose.CrepeWait, Route.SpecificID.None, false);
			}
		}
		for (int k = 0; k < storeDatum.order_customer.Count; k++)
		{
			Character character1 = this.m._getCharacter(storeDatum.order_customer[k]);
			if (character1 != null)
			{
				character1.SetEnabled(true);
				Data.StoreData.Customer.eState state = CustomerManager.GetCustomer(this.m.area, character1.customer_id).state;
				character1.SetPurpose(Target.Purpose.None, Route.SpecificID.None, false);
				if (CustomerManager.IsWaitPurchase(state))
				{
					character1.SetState(Character.State.CrepeBuy);
				}
				else if (state == Data.StoreData.Customer.eState.GO_PURCHASE_1)
				{
					character1.SetTerritory(this.m.GetTerritory(Territory.Type.Outside));
					character1.SetPurposePos(Target.Purpose.CrepeBuy_1, Route.SpecificID.None);
					character1.SetPurpose(Target.Purpose.CrepeBuy_1, Route.SpecificID.None, false);
					character1.state = Character.State.CrepeBuy;
					// Reserves the purchase node for this customer, since it is placed there
					// directly instead of walking in.
					character1.node.Use(character1);
					this.data.SetState(this.data.main_area, character1.customer_id, Data.StoreData.Customer.eState.WAIT_PURCHASE_1);
				}
				else if (state == Data.StoreData.Customer.eState.GO_PURCHASE_2)
				{
					character1.SetTerritory(this.m.GetTerritory(Territory.Type.Outside));
					character1.SetPurposePos(Target.Purpose.CrepeBuy_2, Route.SpecificID.None);
					character1.SetPurpose(Target.Purpose.CrepeBuy_2, Route.SpecificID.None, false);
					character1.state = Character.State.CrepeBuy;
					character1.node.Use(character1);
					this.data.SetState(this.data.main_area, character1.customer_id, Data.StoreData.Customer.eState.WAIT_PURCHASE_2);
				}
				else if (state == Data.StoreData.Customer.eState.GO_PURCHASE_3)
				{
					character1.SetTerritory(this.m.GetTerritory(Territory.Type.Outside));
					character1.SetPurposePos(Target.Purpose.CrepeBuy_3, Route.SpecificID.None);
					character1.SetPurpose(Target.Purpose.CrepeBuy_3, Route.SpecificID.None, false);
					character1.state = Character.State.CrepeBuy;
					character1.node.Use(character1);
					this.data.SetState(this.data.main_area, character1.customer_id, Data.StoreData.Customer.eState.WAIT_PURCHASE_3);
				}
				character1.SetPose(CharacterParts.Pose.Stay_1);
				// All ordering customers stand in Stay_1 and face right, except in the HARBOR area
				// where they face up.
				if (this.data.main_area != Data.AreaData.eArea.HARBOR)
				{
					character1.SetDir(Entity.Dir.Right);
				}
				else
				{
					character1.SetDir(Entity.Dir.Up);
				}
				character1.SetGraphics();
			}
		}
		int count = storeDatum.wait_customer.Count + storeDatum.order_customer.Count;
		UI.SetCustomerCount(this.data.main_area, count);
		this.data.Save();
	}

	/// <summary>
	/// Sends the main dog and every villa visitor back from the villa outside territory toward
	/// their Villa purpose.
	/// </summary>
	private void FinishedMakeoverVilla()
	{
		this.FinishedMakeoverDog(this.m.main_dog, Target.Purpose.Villa, Territory.Type.VillaOutside);
		for (int i = 0; i < this.m.data.villa_data.visit_list.Count; i++)
		{
			this.FinishedMakeoverDog(this.m.data.villa_data.visit_list[i], Target.Purpose.Villa, Territory.Type.VillaOutside);
		}
	}

	/// <summary>
	/// Only dogs that Manager.IsCurrent accepts for their area are restored; ids with no character
	/// are skipped.
	/// </summary>
	private void FinishedMakeoverDog(int dog_id, Target.Purpose purpose, Territory.Type outside)
	{
		Character character = this.m._getCharacter(Character.Type.Dog, dog_id);
		if (character != null && Manager.IsCurrent(character.GetManager().area, character.id))
		{
			this.FinishedMakeoverDog(character, purpose, outside);
		}
	}

	/// <summary>
	/// Workers whose state is EATING, WAIT_CATERING, SLEEPING, SHOWER or CREPE_EATING are reset to
	/// NONE, and other states are kept. Each dog is then placed at the CateringArrive point of the
	/// given outside territory and set moving toward purpose.
	/// </summary>
	private void FinishedMakeoverDog(Character dog, Target.Purpose purpose, Territory.Type outside_type)
	{
		if (this.data.worker[dog.id].state == ParttimeManager.eState.EATING || this.data.worker[dog.id].state == ParttimeManager.eState.WAIT_CATERING || this.data.worker[dog.id].state == ParttimeManager.eState.SLEEPING || this.data.worker[dog.id].state == ParttimeManager.eState.SHOWER || this.data.worker[dog.id].state == ParttimeManager.eState.CREPE_EATING)
		{
			this.data.SetState(dog.id, ParttimeManager.eState.NONE);
		}
		dog.SetPurpose(Target.Purpose.None, Route.SpecificID.None, false);
		Territory territory = this.m.GetTerritory(outside_type);
		dog.SetTerritory(territory);
		dog.SetPose(CharacterParts.Pose.Stay_1);
		dog.SetPurposePos(Target.Purpose.CateringArrive, Route.SpecificID.None);
		dog.SetPurpose(purpose, Route.SpecificID.None, false);
		dog.SetState(Character.State.Move);
		dog.SetGraphics();
	}

	/// <summary>
	/// Hiding plays the area's clip with arguments (-1, 1), only when a box has been loaded, and
	/// returns null. Showing loads the prefab on first use, moves it under the given area,
	/// refreshes the bone count and plays with arguments (1, 0). The returned icon transform lies
	/// under the area at bone_box/area/box/icon.
	/// </summary>
	private Transform SetBoneBox(bool enabled, Animation bone_box_area)
	{
		this.current_bone_box_anim = bone_box_area;
		if (!enabled)
		{
			if (this.bone_box != null)
			{
				this.bone_box_flag = false;
				Utils.Play(bone_box_area, bone_box_area.clip.name, -1f, 1f);
			}
			return null;
		}
		if (this.bone_box == null)
		{
			this.bone_box = Utils.Load("prefab/Common/bone_box", bone_box_area.transform);
		}
		this.bone_box_flag = true;
		this.bone_box.transform.parent = bone_box_area.transform;
		UI.SetBoneBoneText(this.m.data.bone);
		Utils.Play(bone_box_area, bone_box_area.clip.name, 1f, 0f);
		return bone_box_area.transform.Find("bone_box/area/box/icon");
	}

	/// <summary>
	/// Preloads an interstitial ad when MissionAchievement(Lifework, 2) returns 1. It closes any
	/// announcement, disables the mission button, and stores the opened field so CloseField and the
	/// button handlers can find it.
	/// </summary>
	public static Field OpenField(Field.Type field_type, float frame_speed = 1f)
	{
		if (UI.instance.data.MissionAchievement(Data.MissionData.CategoryType.Lifework, 2) == 1)
		{
			AdManager.LoadInterstitial();
		}
		AdManager.ForceCloseAnnoucement();
		UI.SetUITouchEnabled(false);
		UI.instance.field = Field.Open(field_type, UI.instance.m, frame_speed);
		return UI.instance.field;
	}

	/// <summary>
	/// Overload that opens the field under transform t. It does not preload an interstitial.
	/// </summary>
	private static Field OpenField(Field.Type field_type, Transform t)
	{
		AdManager.ForceCloseAnnoucement();
		UI.SetUITouchEnabled(false);
		UI.instance.field = Field.Open(field_type, UI.instance.m, t, 1f);
		return UI.instance.field;
	}

	/// <summary>
	/// Closes the current field immediately before opening a harvest field, and hides the main dog.
	/// The field is stored but not returned.
	/// </summary>
	public static void OpenFieldHarvest(Field.Type field_type)
	{
		AdManager.ForceCloseAnnoucement();
		if (UI.instance.data.MissionAchievement(Data.MissionData.CategoryType.Lifework, 2) == 1)
		{
			AdManager.LoadInterstitial();
		}
		UI.SetUITouchEnabled(false);
		UI.CloseField(true);
		UI.instance.field = Field.Open(field_type, UI.instance.m, 1f);
		UI.instance.m.main_dog.SetVisibility(false);
	}

	public static Field GetField()
	{
		if (UI.instance != null)
		{
			return UI.instance.field;
		}
		return null;
	}

	/// <summary>
	/// With interstitials on and no immediate close, the field closes with Close(true) and an
	/// interstitial is tried. If one shows, touch input is set to Ignore and the mission button
	/// stays disabled. If none shows, the mission button is re-enabled and an open Condition
	/// mission closes. Otherwise the button is re-enabled first and the field closes with the
	/// requested immediacy.
	/// </summary>
	public static void CloseField(bool immediate = false)
	{
		Field field = UI.GetField();
		if (UI.instance.data.interstitial_on && !immediate)
		{
			// Always stores false here, since this branch runs only when immediate is false.
			UI.instance.m.ad.immediate = immediate;
			if (UI.instance.field != null)
			{
				UI.instance.field.Close(true);
				UI.instance.field = null;
			}
			if (AdManager.ShowInterstitial(null))
			{
				UI.instance.m.tm.SetMode(TouchManager.Ignore);
				return;
			}
			UI.SetUITouchEnabled(true);
			if (UIMission.IsOpen() && UIMission.MissionType() == UIMission.Type.Condition)
			{
				UIMission.Close();
			}
		}
		else
		{
			UI.SetUITouchEnabled(true);
			if (UI.instance.field != null)
			{
				UI.instance.field.Close(immediate);
				UI.instance.field = null;
			}
			if (UIMission.IsOpen() && UIMission.MissionType() == UIMission.Type.Condition)
			{
				UIMission.Close();
			}
		}
	}

	public static Camera GetUICamera()
	{
		return UI.instance.ui_camera;
	}

	/// <summary>
	/// Mission button position expressed in parent_t's local space.
	/// </summary>
	public static Vector2 GetMissionIconPos(Transform parent_t)
	{
		return parent_t.InverseTransformPoint(UI.instance.mission_button.transform.position);
	}

	public static bool IsOpenJobsField()
	{
		if (UI.instance == null || UI.instance.field == null || UI.instance.field.type != Field.Type.Jobs)
		{
			return false;
		}
		return true;
	}

	public static void AddCoinUI(int coin)
	{
		if (UI.instance != null && UI.instance.ui_coin != null)
		{
			UI.instance.ui_coin.UpdateCoin(coin);
		}
	}

	/// <summary>
	/// Passes the negated amount to UpdateCoin, so DelCoinUI(50) equals AddCoinUI(-50).
	/// </summary>
	public static void DelCoinUI(int coin)
	{
		if (UI.instance != null && UI.instance.ui_coin != null)
		{
			UI.instance.ui_coin.UpdateCoin(-coin);
		}
	}

	public static void SetPayment(Data.AreaData.eArea area, int coin)
	{
		if (UI.instance != null && UI.instance.ui_coin != null)
		{
			UI.instance.ui_coin.SetPayment(area, coin);
		}
	}

	/// <summary>
	/// Counts only customers for the main area and only when a customer counter exists, which is
	/// Store scenes. It also shows a "+1" effect at the counter's local position offset by (0.35,
	/// 0.15), converted from the counter's parent into the manager's local space.
	/// </summary>
	public static void AddCustomerCount(Data.AreaData.eArea area)
	{
		if (UI.instance != null && UI.instance.ui_crepe_customer != null && area == UI.instance.m.data.main_area)
		{
			UI.instance.ui_crepe_customer.UpdateCustomer(1);
			Vector2 vector2 = UI.instance.ui_crepe_customer.transform.parent.TransformPoint(new Vector2(UI.instance.ui_crepe_customer.transform.localPosition.x + 0.35f, UI.instance.ui_crepe_customer.transform.localPosition.y + 0.15f));
			Effect.Value(1, UI.instance.m.transform.InverseTransformPoint(vector2), Color.white);
			Sound.PlaySe(Sound.SeType.Plus);
		}
	}

	public static void DelCustomerCount(Data.AreaData.eArea area)
	{
		if (UI.instance != null && UI.instance.ui_crepe_customer != null && area == UI.instance.m.data.main_area)
		{
			UI.instance.ui_crepe_customer.UpdateCustomer(-1);
		}
	}

	public static void SetCustomerCount(Data.AreaData.eArea area, int value)
	{
		if (UI.instance != null && UI.instance.ui_crepe_customer != null && area == UI.instance.m.data.main_area)
		{
			UI.instance.ui_crepe_customer.SetCustomer(value);
		}
	}

	public static void UpdateUICreapeCustomer()
	{
		if (UI.instance != null && UI.instance.ui_crepe_customer != null)
		{
			UI.instance.ui_crepe_customer.UpdatePosition();
		}
	}

	public static void SetUICrepeCustomerOver()
	{
		if (UI.instance != null && UI.instance.ui_crepe_customer != null)
		{
			UI.instance.ui_crepe_customer.SetCustomerOver();
		}
	}

	public static void SetCoinEnabled(bool enabled)
	{
		if (UI.instance != null && UI.instance.ui_coin != null)
		{
			UI.instance.ui_coin.SetEnabled(enabled);
		}
	}

	public static void SetPopularEnabled(bool enabled)
	{
		if (UI.instance != null && UI.instance.ui_popular != null)
		{
			UI.instance.ui_popular.SetEnabled(enabled);
		}
	}

	public static void SetCrepeCustomerEnabled(bool enabled)
	{
		if (UI.instance != null && UI.instance.ui_crepe_customer != null)
		{
			UI.instance.ui_crepe_customer.SetEnabled(enabled);
		}
	}

	public static void SetAreaIconEnabled(bool enabled)
	{
		if (UI.instance != null && UI.instance.ui_area != null)
		{
			UI.instance.ui_area.SetActive(enabled);
		}
	}

	public static void SetMissionIconEnabled(bool enabled)
	{
		if (UI.instance != null && UI.instance.mission_button != null)
		{
			if (enabled)
			{
				Field.ButtonEnabled(UI.instance.mission_button);
				return;
			}
			Field.ButtonDisabled(UI.instance.mission_button, 0f, false);
		}
	}

	/// <summary>
	/// Hiding uses whichever area was last shown. Showing uses the left area unless R is true. It
	/// returns the icon transform when shown, and null when hiding or when the chosen area is
	/// missing.
	/// </summary>
	public static Transform SetBoneBox(bool enabled, bool R = false)
	{
		if (UI.instance != null)
		{
			if (!enabled)
			{
				if (UI.instance.current_bone_box_anim != null)
				{
					UI.instance.SetBoneBox(false, UI.instance.current_bone_box_anim);
				}
			}
			else if (!R)
			{
				if (UI.instance.bone_box_area_L != null)
				{
					return UI.instance.SetBoneBox(true, UI.instance.bone_box_area_L);
				}
			}
			else if (UI.instance.bone_box_area_R != null)
			{
				return UI.instance.SetBoneBox(true, UI.instance.bone_box_area_R);
			}
		}
		return null;
	}

	/// <summary>
	/// True only when an area has been used and its animation has stopped, whether the box ended up
	/// shown or hidden.
	/// </summary>
	public static bool IsEnabledBoneBox()
	{
		if (UI.instance == null || UI.instance.current_bone_box_anim == null || UI.instance.current_bone_box_anim.isPlaying)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Calls Init on the text before each update. Concatenating with the empty string turns the
	/// count into its decimal text.
	/// </summary>
	public static void SetBoneBoneText(int count)
	{
		if (UI.instance != null && UI.instance.bone_box != null)
		{
			CustomText component = UI.instance.bone_box.transform.Find("area/text").GetComponent<CustomText>();
			component.Init();
			component.SetText(string.Empty + count);
		}
	}

	/// <summary>
	/// Returns the box only after its animation has settled.
	/// </summary>
	public static Transform GetBoneBox()
	{
		if (UI.instance != null && UI.instance.bone_box != null && UI.IsEnabledBoneBox())
		{
			return UI.instance.bone_box.transform;
		}
		return null;
	}

	public static bool IsBoneBox()
	{
		return UI.instance.bone_box_flag;
	}

	/// <summary>
	/// The None group is never tracked, so it always reads as having no current button.
	/// </summary>
	private ButtonObject CurrentButton(ButtonObject.Group group)
	{
		if (group == ButtonObject.Group.None)
		{
			return null;
		}
		return this.current_button[(int)group];
	}

	private void _setCurrentButton(ButtonObject.Group group, ButtonObject button)
	{
		if (group == ButtonObject.Group.None)
		{
			return;
		}
		this.current_button[(int)group] = button;
	}

	public static void SetCurrentButton(ButtonObject.Group group, ButtonObject button)
	{
		UI.instance._setCurrentButton(group, button);
	}

	public static void PushedButton(ButtonObject button)
	{
		UI.instance._pushedButton(button);
	}

	/// <summary>
	/// Core press routing. If the button is not current in its group, its press handler runs. A
	/// refusal pops it up and beeps. An acceptance releases the previous button, runs its cancel
	/// with (previous, new) and records the new one. If the button is already current and is not
	/// its own group's default, it is released, its cancel runs with next null, and the default, if
	/// any, is pressed in its place.
	/// </summary>
	public void _pushedButton(ButtonObject button)
	{
		ButtonObject buttonObject = this.CurrentButton(button.group);
		if (buttonObject != button)
		{
			// The new press handler runs before the previous button's cancel. Example: Map is held
			// and Jobs is tapped. PushedButtonJobs has already replaced the map field by the time
			// CancelButtonMap runs, so that cancel finds no Map field and does nothing.
			if (!UI.events[(int)button.type](button))
			{
				button.Convex();
				Sound.PlaySe(Sound.SeType.Beep);
			}
			else
			{
				this.SetPushSound(button);
				if (buttonObject != null)
				{
					buttonObject.Convex();
					if (UI.cancels[(int)buttonObject.type] != null)
					{
						UI.cancels[(int)buttonObject.type](buttonObject, button);
					}
				}
				UI.SetCurrentButton(button.group, button);
			}
		}
		else if (button.default_button != buttonObject)
		{
			UI.CancelButton(button);
			if (UI.cancels[(int)button.type] != null)
			{
				UI.cancels[(int)button.type](button, null);
				Sound.PlaySe(Sound.SeType.Cancel);
			}
			if (button.default_button != null)
			{
				button = button.default_button;
				button.Depression();
				button.PushedUp();
				// The default button's handler result is ignored, so it becomes current even if
				// the handler refuses.
				UI.events[(int)button.type](button);
				this.SetPushSound(button);
				UI.SetCurrentButton(button.group, button);
			}
		}
		// Any press outside the Skill group also pops up a held Skill button and runs its cancel.
		if (button.group != ButtonObject.Group.Skill)
		{
			buttonObject = this.CurrentButton(ButtonObject.Group.Skill);
			if (buttonObject != null)
			{
				UI.cancels[(int)buttonObject.type](buttonObject, null);
				buttonObject.Convex();
			}
		}
	}

	public static void CancelButton(ButtonObject button)
	{
		UI.instance._cancelButton(button);
	}

	/// <summary>
	/// Acts only when button is the current one in its group. It pops the button up and empties the
	/// slot without running any cancel handler.
	/// </summary>
	public void _cancelButton(ButtonObject button)
	{
		ButtonObject buttonObject = this.CurrentButton(button.group);
		if (button == buttonObject)
		{
			buttonObject.Convex();
			UI.SetCurrentButton(buttonObject.group, null);
		}
	}

	/// <summary>
	/// SelectWork, ClothesFix and MakeoverPutBack play nothing here, and SelectWork plays its own
	/// click or beep. Confirm and cancel buttons get their own sounds, and every other button
	/// clicks.
	/// </summary>
	private void SetPushSound(ButtonObject button)
	{
		switch (button.type)
		{
			case ButtonObject.Type.ClothesFix:
			case ButtonObject.Type.MakeoverPutBack:
			case ButtonObject.Type.SelectWork:
			{
				return;
			}
			case ButtonObject.Type.ClothesSetOK:
			case ButtonObject.Type.SetFurniture:
			case ButtonObject.Type.MakeoverSet:
			case ButtonObject.Type.FixSales:
			case ButtonObject.Type.JobsFix:
			case ButtonObject.Type.AcceptDelivery:
			{
				Sound.PlaySe(Sound.SeType.Confirm);
				return;
			}
			case ButtonObject.Type.MakeoverReset:
			case ButtonObject.Type.CancelSales:
			case ButtonObject.Type.CloseMission:
			{
				Sound.PlaySe(Sound.SeType.Cancel);
				return;
			}
			default:
			{
				Sound.PlaySe(Sound.SeType.Click);
				return;
			}
		}
	}

	/// <summary>
	/// Checks the main dog's first three status values when the panel is MainStatus and only the
	/// first one otherwise. Each zero value vibrates its indicator, and the result is false if any
	/// was zero.
	/// </summary>
	private bool ChkStatusFault()
	{
		Data.Worker item = this.m.data.worker[this.m.data.main_id];
		int num = (this.ui_bottom_contents.type != UIBottomContents.Type.MainStatus ? 1 : 3);
		bool flag = true;
		for (int i = 0; i < num; i++)
		{
			if (item.status[i] == 0)
			{
				this.ui_bottom_contents.Vibrate((Data.CharacterData.eStatus)i);
				flag = false;
			}
		}
		return flag;
	}

	/// <summary>
	/// Opens the review dialog only when no mission window is open, makeover is not running,
	/// interstitials are off, no dialog exists, review is still 0 and total_coin is at least 1000.
	/// While it is open, touch input is occupied and the manager is paused. FinishedReview undoes
	/// both.
	/// </summary>
	private void SetReview()
	{
		if (!UIMission.IsOpen() && !FurnitureController.IsMakeover() && !this.data.interstitial_on && this.review == null && this.m.data.review == 0 && this.data.total_coin >= 1000)
		{
			this.m.tm.SetMode(TouchManager.OccupiedMode);
			Manager.Pause();
			this.review = Review.Create(this.m, new UnityAction(this.FinishedReview));
		}
	}

	public static bool IsReview()
	{
		if (UI.instance != null && UI.instance.review != null)
		{
			return true;
		}
		return false;
	}

	private void FinishedReview()
	{
		this.review = null;
		this.m.tm.SetMode(TouchManager.MainMode);
		Manager.Resume();
	}

	/// <summary>
	/// On the Controller panel, this feeds the chosen controller button back through PushedButton,
	/// so a held button takes the release path. On any other panel, it clears the bottom group's
	/// current button, closes the field and shows the main dog.
	/// </summary>
	public static void CancelControllerButton(UIBottomContents.ControllerType controller_type)
	{
		if (UI.instance != null && UI.instance.ui_bottom_contents != null)
		{
			if (UI.instance.ui_bottom_contents.type == UIBottomContents.Type.Controller)
			{
				UI.PushedButton(UI.instance.ui_bottom_contents.GetControllerButton(controller_type));
				return;
			}
			UI.SetCurrentButton(ButtonObject.Group.UIButtom, null);
			UI.CloseField(false);
			UI.instance.m.main_dog.SetVisibility(true);
		}
	}

	public static void CancelWorkButton(UIBottomContents.WorkType work_type)
	{
		if (UI.instance != null && UI.instance.ui_bottom_contents != null)
		{
			UI.PushedButton(UI.instance.ui_bottom_contents.GetWorkIcon(work_type).button);
		}
	}

	/// <summary>
	/// The map is locked while the tutorial reports an unmet mission for it or an unlock animation
	/// is pending for controller 0. A locked press plays the deny animation, shows the condition
	/// mission next to the button and refuses. Otherwise any open field closes immediately and the
	/// map opens. Jobs, Shop, Furniture and Clothes follow the same pattern with controller ids 1,
	/// 2, 4 and 5.
	/// </summary>
	private static bool PushedButtonMap(ButtonObject button)
	{
		if (Tutorial.IsControllerAchievement(UIBottomContents.ControllerType.Map) != null || UI.instance.ui_bottom_contents.IsPendingUnlock(Common.Lock.Types.Controller, 0))
		{
			UI.instance.ui_bottom_contents.GetControllerLock(UIBottomContents.ControllerType.Map).Deny();
			Tutorial.MissionSet missionSet = Tutorial.IsControllerAchievement(UIBottomContents.ControllerType.Map);
			UIMission uIMission = UIMission.Condition(UIBottomContents.ControllerType.Map, UI.instance.m, missionSet.category_id, missionSet.item_id);
			if (uIMission != null)
			{
				uIMission.SetPosition(UIBottomContents.ControllerType.Map);
			}
			return false;
		}
		UI.CloseField(true);
		UI.OpenField(Field.Type.Map, 1f);
		return true;
	}

	private static bool PushedButtonJobs(ButtonObject button)
	{
		if (Tutorial.IsControllerAchievement(UIBottomContents.ControllerType.Jobs) != null || UI.instance.ui_bottom_contents.IsPendingUnlock(Common.Lock.Types.Controller, 1))
		{
			UI.instance.ui_bottom_contents.GetControllerLock(UIBottomContents.ControllerType.Jobs).Deny();
			Tutorial.MissionSet missionSet = Tutorial.IsControllerAchievement(UIBottomContents.ControllerType.Jobs);
			UIMission uIMission = UIMission.Condition(UIBottomContents.ControllerType.Jobs, UI.instance.m, missionSet.category_id, missionSet.item_id);
			if (uIMission != null)
			{
				uIMission.SetPosition(UIBottomContents.ControllerType.Jobs);
			}
			return false;
		}
		UI.CloseField(true);
		UI.OpenField(Field.Type.Jobs, 1f);
		// The main dog is hidden while the Jobs field covers the scene. The matching cancel
		// handler shows it again.
		UI.instance.m.main_dog.SetVisibility(false);
		return true;
	}

	private static bool PushedButtonShop(ButtonObject button)
	{
		if (Tutorial.IsControllerAchievement(UIBottomContents.ControllerType.Shop) != null || UI.instance.ui_bottom_contents.IsPendingUnlock(Common.Lock.Types.Controller, 2))
		{
			UI.instance.ui_bottom_contents.GetControllerLock(UIBottomContents.ControllerType.Shop).Deny();
			Tutorial.MissionSet missionSet = Tutorial.IsControllerAchievement(UIBottomContents.ControllerType.Shop);
			UIMission uIMission = UIMission.Condition(UIBottomContents.ControllerType.Shop, UI.instance.m, missionSet.category_id, missionSet.item_id);
			if (uIMission != null)
			{
				uIMission.SetPosition(UIBottomContents.ControllerType.Shop);
			}
			return false;
		}
		UI.CloseField(true);
		UI.OpenField(Field.Type.Shop, 1f);
		UI.instance.m.main_dog.SetVisibility(false);
		return true;
	}

	private static bool PushedButtonCamera(ButtonObject button)
	{
		LinkEvent.DoTweet(UI.instance);
		return true;
	}

	private static bool PushedButtonFurniture(ButtonObject button)
	{
		if (Tutorial.IsControllerAchievement(UIBottomContents.ControllerType.Furniture) != null || UI.instance.ui_bottom_contents.IsPendingUnlock(Common.Lock.Types.Controller, 4))
		{
			UI.instance.ui_bottom_contents.GetControllerLock(UIBottomContents.ControllerType.Furniture).Deny();
			Tutorial.MissionSet missionSet = Tutorial.IsControllerAchievement(UIBottomContents.ControllerType.Furniture);
			UIMission uIMission = UIMission.Condition(UIBottomContents.ControllerType.Furniture, UI.instance.m, missionSet.category_id, missionSet.item_id);
			if (uIMission != null)
			{
				uIMission.SetPosition(UIBottomContents.ControllerType.Furniture);
			}
			return false;
		}
		UI.CloseField(true);
		// Quietens the music and switches to the furniture track. CancelButtonFurniture restores
		// the area music when no other button replaces this one.
		Sound.SetBgmSmall();
		Sound.PlayBgm(Field.Type.Furniture, true);
		UI.OpenField(Field.Type.Furniture, 1f);
		UI.instance.m.main_dog.SetVisibility(false);
		return true;
	}

	private static bool PushedButtonClothes(ButtonObject button)
	{
		if (Tutorial.IsControllerAchievement(UIBottomContents.ControllerType.Clothes) != null || UI.instance.ui_bottom_contents.IsPendingUnlock(Common.Lock.Types.Controller, 5))
		{
			UI.instance.ui_bottom_contents.GetControllerLock(UIBottomContents.ControllerType.Clothes).Deny();
			Tutorial.MissionSet missionSet = Tutorial.IsControllerAchievement(UIBottomContents.ControllerType.Clothes);
			UIMission uIMission = UIMission.Condition(UIBottomContents.ControllerType.Clothes, UI.instance.m, missionSet.category_id, missionSet.item_id);
			if (uIMission != null)
			{
				uIMission.SetPosition(UIBottomContents.ControllerType.Clothes);
			}
			return false;
		}
		UI.CloseField(true);
		Sound.SetBgmSmall();
		// The clothes field uses the same furniture music track.
		Sound.PlayBgm(Field.Type.Furniture, true);
		UI.OpenField(Field.Type.Clothes, 1f);
		UI.instance.m.main_dog.SetVisibility(false);
		return true;
	}

	private static bool PushedButtonSettings(ButtonObject button)
	{
		UI.CloseField(true);
		UI.OpenField(Field.Type.Setting, 1f);
		return true;
	}

	/// <summary>
	/// Unlike the controller buttons, a pending unlock here lets the press go on to the catering
	/// request, and only an unmet mission without one is denied. The press is accepted when lunch
	/// is not busy, the Jobs field is not open and RequestCatering succeeds; the main dog then
	/// holds a telephone item.
	/// </summary>
	private static bool PushedLunch(ButtonObject button)
	{
		Manager m = UI.instance.m;
		Tutorial.MissionSet missionSet = Tutorial.IsWorkAchievement(UIBottomContents.WorkType.Catering);
		if (missionSet != null && !UI.instance.ui_bottom_contents.IsPendingUnlock(Common.Lock.Types.Work, 3))
		{
			UI.instance.ui_bottom_contents.GetWorkIcon(UIBottomContents.WorkType.Catering).lock_obj.Deny();
			UIMission uIMission = UIMission.Condition(UIBottomContents.WorkType.Catering, UI.instance.m, missionSet.category_id, missionSet.item_id);
			if (uIMission != null)
			{
				uIMission.SetPosition(UIBottomContents.WorkType.Catering);
			}
		}
		else if (!UI.instance.ui_bottom_contents.IsBusyLunch() && !UI.IsOpenJobsField() && Services.RequestCatering(m.main_dog))
		{
			m.main_dog.AddItem(Item.Type.Telephone);
			m.main_dog.SetGraphics();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Refused while the airplane is busy. The value returned by GoHoliday is forwarded to an open
	/// Jobs field.
	/// </summary>
	private static bool PushedAirplane(ButtonObject button)
	{
		if (UI.instance.ui_bottom_contents.IsBusyAirplane())
		{
			return false;
		}
		int num = UI.instance.ui_bottom_contents.GoHoliday();
		Field field = UI.GetField();
		if (field != null && field.type == Field.Type.Jobs)
		{
			((FieldJobs)field).NotifyStartHoliday(num);
		}
		return true;
	}

	private static bool PushedSkillCooking(ButtonObject button)
	{
		UI.instance.ui_bottom_contents.ShowSkillExp(Data.CharacterData.eSkillType.COOKING);
		return true;
	}

	private static bool PushedSkillFlyer(ButtonObject button)
	{
		UI.instance.ui_bottom_contents.ShowSkillExp(Data.CharacterData.eSkillType.FLYERS);
		return true;
	}

	private static bool PushedSkillHarvest(ButtonObject button)
	{
		UI.instance.ui_bottom_contents.ShowSkillExp(Data.CharacterData.eSkillType.HARVEST);
		return true;
	}

	/// <summary>
	/// Creates the fridge under the bottom root in Save mode and gives the panel both the fridge
	/// and a trash target for food dragged out of the status view.
	/// </summary>
	private static bool PushedStatusFridge(ButtonObject button)
	{
		Fridge fridge = UI.instance.CreateFridge(UI.instance.ui_bottom_root.transform);
		fridge.Init(UI.instance.m, Fridge.Mode.Save);
		UI.instance.ui_bottom_contents.SetFridge(fridge);
		UI.instance.ui_bottom_contents.SetTrash();
		return true;
	}

	/// <summary>
	/// Refused while the Jobs field is open, in Villa scenes, while cooking is busy, or while the
	/// main dog is catering and cannot cancel it. The field opens before the fridge is created
	/// because the fridge is parented to it, with local z set to -10. Every crepe then gets the
	/// fridge's target rect, the trash and the customers, and every drink gets the trash and the
	/// customers.
	/// </summary>
	private static bool PushedCooking(ButtonObject button)
	{
		if (!UI.IsOpenJobsField())
		{
			Character mainDog = UI.instance.m.main_dog;
			if (UI.instance.m.scene_type != Manager.SceneType.Villa && !UI.instance.ui_bottom_contents.IsBusyCooking() && (!Services.IsMainCatering() || Services.CanCancelCatering(mainDog)))
			{
				Tutorial.MissionSet missionSet = Tutorial.IsWorkAchievement(UIBottomContents.WorkType.Cooking);
				if (missionSet != null && !UI.instance.ui_bottom_contents.IsPendingUnlock(Common.Lock.Types.Work, 0))
				{
					UI.instance.ui_bottom_contents.GetWorkIcon(UIBottomContents.WorkType.Cooking).lock_obj.Deny();
					UIMission uIMission = UIMission.Condition(UIBottomContents.WorkType.Cooking, UI.instance.m, missionSet.category_id, missionSet.item_id);
					if (uIMission != null)
					{
						uIMission.SetPosition(UIBottomContents.WorkType.Cooking);
					}
				}
				else
				{
					UI.CloseField(true);
					UI.OpenField(Field.Type.Cooking, 1f);
					Fridge fridge = UI.instance.CreateFridge(UI.instance.field.transform);
					fridge.Init(UI.instance.m, Fridge.Mode.Cooking);
					Utils.SetPosition(fridge.transform, new Vector3(fridge.transform.localPosition.x, fridge.transform.localPosition.y, -10f));
					UI.instance.m.main_dog.SetVisibility(false);
					FieldCooking fieldCooking = (FieldCooking)UI.instance.field;
					Crepe[] crepes = fieldCooking.GetCrepes();
					for (int i = 0; i < crepes.Length; i++)
					{
						fridge.SetTargetRect(crepes[i], fieldCooking.GetTrash());
						crepes[i].SetTrash(fieldCooking.GetTrash().GetRect());
						crepes[i].SetCustomers(fieldCooking.GetCustomers());
					}
					Drink[] drink = fieldCooking.GetDrink();
					for (int j = 0; j < drink.Length; j++)
					{
						drink[j].SetTrash(fieldCooking.GetTrash().GetRect());
						drink[j].SetCustomers(fieldCooking.GetCustomers());
					}
					UI.instance.ui_bottom_contents.SetUICharacterPose(CharacterUI.UIPose.Cooking);
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Same refusal rules as cooking. Before opening the flyers field, it removes the fridge and
	/// the panel's food area.
	/// </summary>
	private static bool PushedFlyer(ButtonObject button)
	{
		if (!UI.IsOpenJobsField())
		{
			Character mainDog = UI.instance.m.main_dog;
			if (UI.instance.m.scene_type != Manager.SceneType.Villa && !UI.instance.ui_bottom_contents.IsBusyFlyer() && (!Services.IsMainCatering() || Services.CanCancelCatering(mainDog)))
			{
				Tutorial.MissionSet missionSet = Tutorial.IsWorkAchievement(UIBottomContents.WorkType.Flyer);
				if (missionSet != null && !UI.instance.ui_bottom_contents.IsPendingUnlock(Common.Lock.Types.Work, 1))
				{
					UI.instance.ui_bottom_contents.GetWorkIcon(UIBottomContents.WorkType.Flyer).lock_obj.Deny();
					UIMission uIMission = UIMission.Condition(UIBottomContents.WorkType.Flyer, UI.instance.m, missionSet.category_id, missionSet.item_id);
					if (uIMission != null)
					{
						uIMission.SetPosition(UIBottomContents.WorkType.Flyer);
					}
				}
				else
				{
					UI.instance.RemoveFridge();
					UI.instance.ui_bottom_contents.RemoveFoodArea();
					UI.CloseField(true);
					UI.OpenField(Field.Type.Flyers, 1f);
					UI.instance.m.main_dog.SetVisibility(false);
					UI.instance.ui_bottom_contents.SetUICharacterPose(CharacterUI.UIPose.Flyers);
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Same refusal rules as cooking, but no harvest field opens here. Instead it closes the
	/// current field, which may show an interstitial, adds the harvest buttons to the panel and
	/// keeps the main dog visible. The Harvest pose is set only when the main dog's worker state
	/// already counts as harvesting.
	/// </summary>
	private static bool PushedHarvest(ButtonObject button)
	{
		if (!UI.IsOpenJobsField())
		{
			Character mainDog = UI.instance.m.main_dog;
			if (UI.instance.m.scene_type != Manager.SceneType.Villa && !UI.instance.ui_bottom_contents.IsBusyHarvest() && (!Services.IsMainCatering() || Services.CanCancelCatering(mainDog)))
			{
				Tutorial.MissionSet missionSet = Tutorial.IsWorkAchievement(UIBottomContents.WorkType.Harvest);
				if (missionSet != null && !UI.instance.ui_bottom_contents.IsPendingUnlock(Common.Lock.Types.Work, 2))
				{
					UI.instance.ui_bottom_contents.GetWorkIcon(UIBottomContents.WorkType.Harvest).lock_obj.Deny();
					UIMission uIMission = UIMission.Condition(UIBottomContents.WorkType.Harvest, UI.instance.m, missionSet.category_id, missionSet.item_id);
					if (uIMission != null)
					{
						uIMission.SetPosition(UIBottomContents.WorkType.Harvest);
					}
				}
				else
				{
					mainDog.SetEnabled(true);
					UI.CloseField(false);
					UI.instance.RemoveFridge();
					UI.instance.ui_bottom_contents.RemoveFoodArea();
					UI.instance.ui_bottom_contents.CreateUIHarvest();
					UI.instance.m.main_dog.SetVisibility(true);
					if (Common.IsHarvest(UI.instance.m.data.worker[UI.instance.m.data.main_id].state))
					{
						UI.instance.ui_bottom_contents.SetUICharacterPose(CharacterUI.UIPose.Harvest);
					}
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// The harvest UI decides whether a fruit can be picked. A false result makes _pushedButton pop
	/// the button up and beep.
	/// </summary>
	private static bool PushedHarvestStrawberry(ButtonObject button)
	{
		return UI.instance.ui_bottom_contents.ui_harvest.PushedHarvestStrawberry();
	}

	private static bool PushedHarvestBanana(ButtonObject button)
	{
		if (!UI.instance.ui_bottom_contents.ui_harvest.PushedHarvestBanana())
		{
			button.Convex();
			return false;
		}
		return true;
	}

	private static bool PushedHarvestGrape(ButtonObject button)
	{
		if (!UI.instance.ui_bottom_contents.ui_harvest.PushedHarvestGrape())
		{
			button.Convex();
			return false;
		}
		return true;
	}

	private static bool PushedHarvestFish(ButtonObject button)
	{
		if (!UI.instance.ui_bottom_contents.ui_harvest.PushedHarvestFish())
		{
			button.Convex();
			return false;
		}
		return true;
	}

	private static bool PushedHarvestMushroom(ButtonObject button)
	{
		if (!UI.instance.ui_bottom_contents.ui_harvest.PushedHarvestMushroom())
		{
			button.Convex();
			return false;
		}
		return true;
	}

	public static void CreateFoodAreaForHarvest(Field field)
	{
	}

	public static void RemoveFoodAreaForHarvest()
	{
	}

	public static UIBottomContents GetUIBottomContents()
	{
		return UI.instance.ui_bottom_contents;
	}

	public static GameObject GetUIBottomRoot()
	{
		return UI.instance.ui_bottom_root;
	}

	public static UICrepeCustomer GetUICustomer()
	{
		return UI.instance.ui_crepe_customer;
	}

	/// <summary>
	/// False whenever the UI or bottom panel is missing.
	/// </summary>
	public static bool IsPendingUnlock(Common.Lock.Types type, int id = 0)
	{
		if (UI.instance == null || UI.instance.ui_bottom_contents == null || !UI.instance.ui_bottom_contents.IsPendingUnlock(type, id))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// The button id is used directly as the destination area. The current field must be a
	/// FieldMap, or the cast throws. The marker pops up at once but is still recorded as current,
	/// and its cancel entry is empty.
	/// </summary>
	private static bool PushedMapMarker(ButtonObject button)
	{
		button.Convex();
		FieldMap gameObject = (FieldMap)UI.GetField();
		gameObject.ChangeMap(Manager.SceneType.Store, (Data.AreaData.eArea)button.id, 0);
		return true;
	}

	/// <summary>
	/// Villa marker: switches to the Villa scene with area NONE.
	/// </summary>
	private static bool PushedMapMarkerVilla(ButtonObject button)
	{
		button.Convex();
		FieldMap gameObject = (FieldMap)UI.GetField();
		gameObject.ChangeMap(Manager.SceneType.Villa, Data.AreaData.eArea.NONE, -1);
		return true;
	}

	private static bool PushedJobsOK(ButtonObject button)
	{
		button.Convex();
		FieldJobs gameObject = (FieldJobs)UI.GetField();
		return gameObject.FixParttimer();
	}

	/// <summary>
	/// Dispatches on the open field. Jobs adds a part-timer slot, and Furniture and Clothes add
	/// storage. Any other field refuses.
	/// </summary>
	private static bool PushedPlus(ButtonObject button)
	{
		Field field = UI.GetField();
		if (field.type == Field.Type.Jobs)
		{
			return ((FieldJobs)field).PushedAddParttimer();
		}
		else if (field.type == Field.Type.Furniture)
		{
			button.Convex();
			return ((FieldFurniture)field).AddStorage();
		}
		else if (field.type == Field.Type.Clothes)
		{
			button.Convex();
			return ((FieldClothes)field).AddStorage();
		}
		return false;
	}

	/// <summary>
	/// Floor changes are refused while a purchase is in progress.
	/// </summary>
	private static bool PushedShopArrow(ButtonObject button)
	{
		button.Convex();
		FieldShop gameObject = (FieldShop)UI.GetField();
		if (gameObject.IsPurchasing())
		{
			return false;
		}
		return gameObject.StartMoveFloor();
	}

	/// <summary>
	/// The second floor stays locked until its tutorial mission is met. Until then the press is
	/// denied and the condition mission is shown against the shop field.
	/// </summary>
	private static bool PushedShopClothes(ButtonObject button)
	{
		button.Convex();
		FieldShop gameObject = (FieldShop)UI.GetField();
		if (Tutorial.IsShop2FAchievement() != null)
		{
			gameObject.DenyClothesButton();
			Tutorial.MissionSet missionSet = Tutorial.IsShop2FAchievement();
			UIMission uIMission = UIMission.Condition(UI.instance.m, missionSet.category_id, missionSet.item_id, gameObject.transform);
			if (uIMission != null)
			{
				uIMission.SetPosition(Common.Lock.Types.Shop);
			}
			return false;
		}
		if (gameObject.IsPurchasing())
		{
			return false;
		}
		return gameObject.ChangeTo2F();
	}

	private static bool PushedShopFurniture(ButtonObject button)
	{
		button.Convex();
		FieldShop gameObject = (FieldShop)UI.GetField();
		if (gameObject.IsPurchasing())
		{
			return false;
		}
		return gameObject.ChangeTo1F();
	}

	/// <summary>
	/// Replaces the Furniture field with the Makeover field, parented under the bottom root, and
	/// shows the main dog.
	/// </summary>
	private static bool PushedFurnitureArrow(ButtonObject button)
	{
		UI.CloseField(true);
		UI.OpenField(Field.Type.Makeover, UI.instance.ui_bottom_root.transform);
		UI.instance.m.main_dog.SetVisibility(true);
		return true;
	}

	private static bool PushedDeliveryBox(ButtonObject button)
	{
		Field field = UI.GetField();
		return ((FieldFurniture)field).ShowDeliveryBox(button.id);
	}

	private static bool PushedTabFurniture(ButtonObject button)
	{
		Field field = UI.GetField();
		if (field != null)
		{
			((FieldMakeover)field).PushedFurnitureTab(button);
		}
		return true;
	}

	private static bool PushedTabClothes(ButtonObject button)
	{
		Field field = UI.GetField();
		if (field != null)
		{
			((FieldDressup)field).PushedClothesTab(button);
		}
		return true;
	}

	/// <summary>
	/// Area tabs act only in the DressUp field. They are accepted regardless, so the button still
	/// becomes current.
	/// </summary>
	private static bool PushedTabArea(ButtonObject button)
	{
		Field field = UI.GetField();
		if (field != null && field.type == Field.Type.DressUp)
		{
			((FieldDressup)field).PushedAreaTab(button);
		}
		return true;
	}

	private static bool PushedClothesArrow(ButtonObject button)
	{
		UI.CloseField(true);
		UI.OpenField(Field.Type.DressUp, 1f);
		UI.instance.m.main_dog.SetVisibility(true);
		return true;
	}

	private static bool PushedClothesSet(ButtonObject button)
	{
		Field field = UI.GetField();
		((FieldDressup)field).ShowClothesSet(button);
		return true;
	}

	private static bool PushedClothesSetSave(ButtonObject button)
	{
		button.Convex();
		Field field = UI.GetField();
		((FieldDressup)field).PushedSave();
		return true;
	}

	private static bool PushedClothesSetDressup(ButtonObject button)
	{
		button.Convex();
		Field field = UI.GetField();
		((FieldDressup)field).PushedDressup();
		return true;
	}

	private static bool PushedClothesSetOK(ButtonObject button)
	{
		button.Convex();
		Field field = UI.GetField();
		((FieldDressup)field).FixClothesSet();
		return true;
	}

	private static bool PushedClothesFix(ButtonObject button)
	{
		button.Convex();
		Field field = UI.GetField();
		((FieldDressup)field).Fix();
		return true;
	}

	private static bool PushedSales(ButtonObject button)
	{
		Field field = UI.GetField();
		((FieldMakeover)field).Sales(button);
		return true;
	}

	/// <summary>
	/// Places the furniture, closes the Makeover field, and clears the flag so that finishing a
	/// later makeover returns to the Makeover field.
	/// </summary>
	private static bool PushedSetFurniture(ButtonObject button)
	{
		button.Convex();
		Field field = UI.GetField();
		((FieldMakeover)field).Set();
		UI.CloseField(false);
		UI.instance.makeover_to_field_furniture = false;
		return true;
	}

	private static bool PushedMakeoverSet(ButtonObject button)
	{
		button.Convex();
		UI.instance.ui_bottom_contents.GetFurnitureController().OnSetting();
		return true;
	}

	private static bool PushedMakeoverReset(ButtonObject button)
	{
		button.Convex();
		UI.instance.ui_bottom_contents.GetFurnitureController().OnCancel();
		return true;
	}

	private static bool PushedMakeoverRotate(ButtonObject button)
	{
		button.Convex();
		UI.instance.ui_bottom_contents.GetFurnitureController().OnRotate();
		return true;
	}

	private static bool PushedMakeoverPutBack(ButtonObject button)
	{
		button.Convex();
		UI.instance.ui_bottom_contents.GetFurnitureController().OnPutBack();
		return true;
	}

	private static bool PushedMakeoverMove(ButtonObject button)
	{
		button.Convex();
		UI.instance.ui_bottom_contents.GetFurnitureController().OnMove((Entity.Dir)button.id);
		return true;
	}

	/// <summary>
	/// Order matters. Furniture touch is turned off and the controller finished before the
	/// Controller panel is queued. The field to reopen is chosen by makeover_to_field_furniture,
	/// and finally the scene's dogs and customers are restored.
	/// </summary>
	public static bool PushedMakeoverFinished(ButtonObject button)
	{
		button.Convex();
		FurnitureController.SetFurnituresTouchEnabled(false);
		UI.instance.ui_bottom_contents.GetFurnitureController().FinishControl();
		UI.ChgUIBottomContents(UIBottomContents.Type.Controller, -1);
		if (UI.instance.makeover_to_field_furniture)
		{
			UI.OpenField(Field.Type.Furniture, 1f);
		}
		else
		{
			UI.OpenField(Field.Type.Makeover, UI.instance.ui_bottom_root.transform);
		}
		if (UI.instance.m.scene_type == Manager.SceneType.Store)
		{
			UI.instance.FinishedMakeoverStore();
		}
		else if (UI.instance.m.scene_type == Manager.SceneType.Villa)
		{
			UI.instance.FinishedMakeoverVilla();
		}
		return true;
	}

	/// <summary>
	/// Closes the field and enters makeover with no furniture selected. Button id 0 also shows the
	/// main dog and marks that finishing should reopen the Furniture field.
	/// </summary>
	private static bool PushedRunMakeover(ButtonObject button)
	{
		button.Convex();
		UI.CloseField(false);
		UI.ChgUIBottomMakeover(Furniture.Type.None, -1);
		if (button.id == 0)
		{
			UI.instance.m.main_dog.SetVisibility(true);
			UI.instance.makeover_to_field_furniture = true;
		}
		else
		{
			UI.instance.makeover_to_field_furniture = false;
		}
		return true;
	}

	/// <summary>
	/// Asks FurnitureController to reposition its controller.
	/// </summary>
	private static bool PusheMoveMakeoverController(ButtonObject button)
	{
		button.Convex();
		FurnitureController.SetControllerPos();
		return true;
	}

	private static bool PushedSettingRemoveAds(ButtonObject button)
	{
		button.Convex();
		FieldSettings gameObject = (FieldSettings)UI.GetField();
		gameObject.PushedRemoveAds();
		return true;
	}

	private static bool PushedSettingDonate(ButtonObject button)
	{
		button.Convex();
		FieldSettings gameObject = (FieldSettings)UI.GetField();
		gameObject.PushedDonate();
		return true;
	}

	private static bool PushedSettingTwitter(ButtonObject button)
	{
		button.Convex();
		LinkEvent.GoToSns();
		return true;
	}

	private static bool PushedSettingMyGames(ButtonObject button)
	{
		button.Convex();
		LinkEvent.GoTodApps();
		return true;
	}

	private static bool PushedSettingLanguage(ButtonObject button)
	{
		FieldSettings gameObject = (FieldSettings)UI.GetField();
		gameObject.PushedLanguage(button);
		return true;
	}

	private static bool PushedSettingDetailClose(ButtonObject button)
	{
		button.Convex();
		FieldSettings gameObject = (FieldSettings)UI.GetField();
		gameObject.PushedClosed();
		return true;
	}

	/// <summary>
	/// Purchases are handled by the Settings and Jobs fields. In any other field the press is
	/// accepted but does nothing.
	/// </summary>
	private static bool PushedPurchase(ButtonObject button)
	{
		button.Convex();
		Field field = UI.GetField();
		if (field.type == Field.Type.Setting)
		{
			((FieldSettings)field).PushedPurchase(button);
		}
		else if (field.type == Field.Type.Jobs)
		{
			((FieldJobs)field).PushedPurchase(button);
		}
		return true;
	}

	private static bool PushedPurchaseRestore(ButtonObject button)
	{
		button.Convex();
		FieldSettings gameObject = (FieldSettings)UI.GetField();
		gameObject.PushedPurchaseRestore();
		return true;
	}

	/// <summary>
	/// The confirm button is shared across fields. The open field's type picks the action: buy,
	/// sales, add storage, or add a part-timer.
	/// </summary>
	private static bool PushedFixSales(ButtonObject button)
	{
		button.Convex();
		Field field = UI.GetField();
		if (field.type == Field.Type.Shop)
		{
			((FieldShop)field).FixBuy();
		}
		else if (field.type == Field.Type.Makeover)
		{
			((FieldMakeover)field).FixSales();
		}
		else if (field.type == Field.Type.DressUp)
		{
			((FieldDressup)field).FixSales();
		}
		else if (field.type == Field.Type.Furniture)
		{
			((FieldFurniture)field).FixAddStorage();
		}
		else if (field.type == Field.Type.Clothes)
		{
			((FieldClothes)field).FixAddStorage();
		}
		else if (field.type == Field.Type.Jobs)
		{
			((FieldJobs)field).FixAddParttimer();
		}
		return true;
	}

	/// <summary>
	/// Cancel counterpart of PushedFixSales, dispatched the same way. The CancelSales cancel entry
	/// also calls it when a Sales button is released.
	/// </summary>
	public static bool PushedCancelSales(ButtonObject button)
	{
		button.Convex();
		Field field = UI.GetField();
		if (field.type == Field.Type.Shop)
		{
			((FieldShop)field).CancelBuy();
		}
		else if (field.type == Field.Type.Makeover)
		{
			((FieldMakeover)field).CancelSales();
		}
		else if (field.type == Field.Type.DressUp)
		{
			((FieldDressup)field).CancelSales();
		}
		else if (field.type == Field.Type.Furniture)
		{
			((FieldFurniture)field).CancelAddStorage();
		}
		else if (field.type == Field.Type.Clothes)
		{
			((FieldClothes)field).CancelAddStorage();
		}
		else if (field.type == Field.Type.Jobs)
		{
			((FieldJobs)field).CancelJobsPlus();
		}
		return true;
	}

	/// <summary>
	/// Ends furniture control and switches the panel to Paint. The field stays untouched.
	/// </summary>
	private static bool PushedRunPaint(ButtonObject button)
	{
		button.Convex();
		FurnitureController.SetFurnituresTouchEnabled(false);
		UI.instance.ui_bottom_contents.GetFurnitureController().FinishControl();
		UI.ChgUIBottomPaint();
		return true;
	}

	private static bool PushedPaintSet(ButtonObject button)
	{
		button.Convex();
		UI.instance.ui_bottom_contents.GetPaintController().OnColorSet();
		return true;
	}

	private static bool PushedPaintReset(ButtonObject button)
	{
		button.Convex();
		UI.instance.ui_bottom_contents.GetPaintController().OnColorCancel();
		return true;
	}

	/// <summary>
	/// Palette buttons are not popped up, so the chosen colour stays shown as pressed.
	/// </summary>
	private static bool PushedPaintSelectPalette(ButtonObject button)
	{
		UI.instance.ui_bottom_contents.GetPaintController().OnSelectPalette(button);
		return true;
	}

	private static bool PushedPaintSelectWagon(ButtonObject button)
	{
		button.Convex();
		UI.instance.ui_bottom_contents.GetPaintController().OnSelectWagon(button);
		return true;
	}

	/// <summary>
	/// Returns to makeover through ChgUIBottomMakeover, which places the scene's dogs in makeover
	/// positions again.
	/// </summary>
	private static bool PushedPaintFinished(ButtonObject button)
	{
		button.Convex();
		UI.instance.ui_bottom_contents.GetPaintController().FinishControl();
		UI.ChgUIBottomMakeover(Furniture.Type.None, -1);
		return true;
	}

	private static bool PushedCloseDelivery(ButtonObject button)
	{
		button.Convex();
		FieldFurniture gameObject = (FieldFurniture)UI.GetField();
		gameObject.CloseAcceptScreen();
		return true;
	}

	private static bool PushedAcceptDelivery(ButtonObject button)
	{
		button.Convex();
		FieldFurniture gameObject = (FieldFurniture)UI.GetField();
		gameObject.FinishedAcceptEffect();
		return true;
	}

	/// <summary>
	/// The Furniture and Clothes fields both use the FieldFurniture cast here.
	/// </summary>
	private static bool PushedWatchDeliveryVideo(ButtonObject button)
	{
		button.Convex();
		Field field = UI.GetField();
		if (field.type == Field.Type.Shop)
		{
			((FieldShop)field).WatchDeliveryVideo();
		}
		else if (field.type == Field.Type.Furniture || field.type == Field.Type.Clothes)
		{
			((FieldFurniture)field).WatchDeliveryVideo();
		}
		return true;
	}

	public static bool PushedCloseDeliveryVideo(ButtonObject button)
	{
		button.Convex();
		Field field = UI.GetField();
		if (field.type == Field.Type.Shop)
		{
			((FieldShop)field).CloseDeliveryVideo();
		}
		else if (field.type == Field.Type.Furniture || field.type == Field.Type.Clothes)
		{
			((FieldFurniture)field).CloseDeliveryVideo();
		}
		return true;
	}

	private static bool PushedShowDeliveryVideo(ButtonObject button)
	{
		button.Convex();
		FieldFurniture gameObject = (FieldFurniture)UI.GetField();
		gameObject.ShowDeliveryVideo();
		return true;
	}

	private static bool PushedFixNextArea(ButtonObject button)
	{
		button.Convex();
		FieldMap gameObject = (FieldMap)UI.GetField();
		gameObject.FixNextArea();
		return true;
	}

	private static bool PushedCancelNextArea(ButtonObject button)
	{
		button.Convex();
		FieldMap gameObject = (FieldMap)UI.GetField();
		gameObject.CancelNextArea();
		return true;
	}

	private static bool PushedOpenMission(ButtonObject button)
	{
		button.Convex();
		if (!UIMission.IsOpen())
		{
			UIMission.Open(UI.instance.m);
		}
		return true;
	}

	private static bool PushedCloseMission(ButtonObject button)
	{
		UIMission.Close();
		return true;
	}

	/// <summary>
	/// Always accepted. The button pops up only when the price board refuses the press.
	/// </summary>
	private static bool PushedCookingPriceBoard(ButtonObject button)
	{
		FieldCooking field = (FieldCooking)UI.GetField();
		if (!field.PushedPriceBoard())
		{
			button.Convex();
		}
		return true;
	}

	private static bool PushedReview(ButtonObject button)
	{
		button.Convex();
		Review.Pushed((Review.Button)button.id);
		return true;
	}

	private static bool PushedSelectDog(ButtonObject button)
	{
		button.Convex();
		SelectDog.Select();
		return true;
	}

	private static bool PushedRecommend(ButtonObject button)
	{
		button.Convex();
		UI.instance.ui_recommend.Pushed();
		return true;
	}

	private static bool PushedHelp(ButtonObject button)
	{
		button.Convex();
		Loading.PushedHelp(button);
		return true;
	}

	private static bool PushedGdpr(ButtonObject button)
	{
		button.Convex();
		WebMediator.SetConsentForm();
		return true;
	}

	private static bool PushedPrivacyPolicy(ButtonObject button)
	{
		button.Convex();
		LinkEvent.GoToPrivacyPolicy();
		return true;
	}

	private static bool PushedCoinPresentOK(ButtonObject button)
	{
		button.Convex();
		UI.instance.m.CoinVideoOK();
		return true;
	}

	private static bool PushedCoinPresentCancel(ButtonObject button)
	{
		button.Convex();
		UI.instance.m.CoinVideoCancel();
		return true;
	}

	/// <summary>
	/// Refused when the open field is not FieldJobs. The as-cast then yields null instead of
	/// throwing.
	/// </summary>
	private static bool PushedMainChange(ButtonObject button)
	{
		button.Convex();
		FieldJobs field = UI.GetField() as FieldJobs;
		if (field != null)
		{
			return field.PushedMainChange();
		}
		return false;
	}

	private static bool PushedMainChangeMovie(ButtonObject button)
	{
		FieldJobs field = UI.GetField() as FieldJobs;
		if (field != null && field.main_change != null)
		{
			button.Convex();
			field.main_change.WatchChangerMovie();
			return true;
		}
		return false;
	}

	private static bool PushedMainChangeOK(ButtonObject button)
	{
		FieldJobs field = UI.GetField() as FieldJobs;
		if (field != null && field.main_change != null)
		{
			button.Convex();
			field.main_change.SetNewMainDog();
			return true;
		}
		return false;
	}

	private static bool PushedMainChangeClose(ButtonObject button)
	{
		FieldJobs field = UI.GetField() as FieldJobs;
		if (field != null && field.main_change != null)
		{
			button.Convex();
			field.main_change.Close(false);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Locked by the same puzzle tutorial mission as the dig and bone buttons. Before leaving, it
	/// saves the system time and game data, clears Manager.restart and sets onApplicationPause,
	/// then reloads into the puzzle scene with argument -1.
	/// </summary>
	private static bool PushedPuzzleOpen(ButtonObject button)
	{
		button.Convex();
		if (Tutorial.IsPuzzleAchievement() != null)
		{
			UI.instance.ui_bottom_contents.GetPuzzleLock().Deny();
			Tutorial.MissionSet missionSet = Tutorial.IsPuzzleAchievement();
			UIMission uIMission = UIMission.Condition(UI.instance.m, missionSet.category_id, missionSet.item_id, null);
			if (uIMission != null)
			{
				uIMission.SetPosition(Common.Lock.Types.Puzzle);
			}
			return false;
		}
		UI.instance.data.SetSystemTime();
		UI.instance.data.Save();
		Manager.restart = false;
		UI.instance.m.onApplicationPause = true;
		PuzzleManager.ReLoadScene(Loading.Scene.Puzzle, -1);
		return true;
	}

	/// <summary>
	/// Puzzle-scene buttons find their PuzzleManager on the root object of the button's own
	/// hierarchy rather than through the UI instance.
	/// </summary>
	private static bool PushedPuzzleStart(ButtonObject button)
	{
		button.Convex();
		GameObject parObj = button.gameObject.transform.root.gameObject;
		PuzzleManager puzzle_m = parObj.GetComponent<PuzzleManager>();
		puzzle_m.PlayPuzzle();
		return true;
	}

	private static bool PushedPuzzlePause(ButtonObject button)
	{
		button.Convex();
		GameObject parObj = button.gameObject.transform.root.gameObject;
		PuzzleManager puzzle_m = parObj.GetComponent<PuzzleManager>();
		puzzle_m.Pause();
		return true;
	}

	private static bool PushedPuzzleRestart(ButtonObject button)
	{
		button.Convex();
		GameObject parObj = button.gameObject.transform.root.gameObject;
		PuzzleManager puzzle_m = parObj.GetComponent<PuzzleManager>();
		puzzle_m.Resume();
		return true;
	}

	private static bool PushedShopReplacementVidoe(ButtonObject button)
	{
		button.Convex();
		FieldShop field = (FieldShop)UI.GetField();
		if (field != null)
		{
			field.ShowReplacementVideo();
		}
		return true;
	}

	/// <summary>
	/// The PuzzleResult comes from the child named Result under the button's root object.
	/// </summary>
	private static bool PushedPuzzleCoinBag(ButtonObject button)
	{
		button.Convex();
		GameObject parObj = button.gameObject.transform.root.gameObject;
		PuzzleResult puzzleResult = parObj.transform.Find("Result").GetComponent<PuzzleResult>();
		puzzleResult.GetCoinBag();
		return true;
	}

	private static bool PushedPuzzleCoinDouble(ButtonObject button)
	{
		button.Convex();
		GameObject parObj = button.gameObject.transform.root.gameObject;
		PuzzleResult puzzleResult = parObj.transform.Find("Result").GetComponent<PuzzleResult>();
		puzzleResult.GetDoubleCoin();
		return true;
	}

	/// <summary>
	/// ShowInterstitial is tried only when neither puzzle nor dig is playing a video and
	/// interstitials are on. If the ad shows, the return to the wagon scene is left to its callback
	/// and the puzzle is disabled meanwhile. Otherwise the wagon scene for the main area loads at
	/// once.
	/// </summary>
	private static bool PushedPuzzleFinish(ButtonObject button)
	{
		button.Convex();
		if (!PuzzleManager.IsPlayVideo() && !DigManager.IsPlayVideo() && UI.instance.data.interstitial_on && AdManager.ShowInterstitial(() => PuzzleManager.ReLoadScene(Loading.Scene.Wagon, (int)UI.instance.m.data.main_area)))
		{
			PuzzleManager.SetDisabledMode();
			return true;
		}
		PuzzleManager.ReLoadScene(Loading.Scene.Wagon, (int)UI.instance.m.data.main_area);
		return true;
	}

	private static bool PushedPuzzleWaitMovie(ButtonObject button)
	{
		button.Convex();
		GameObject parObj = button.gameObject.transform.root.gameObject;
		PuzzleManager puzzle_m = parObj.GetComponent<PuzzleManager>();
		puzzle_m.CutWaitTime();
		return true;
	}

	/// <summary>
	/// Once the puzzle mission is met, the press is refused for a dog at level 5 or above.
	/// Otherwise the rank-up items are removed and the bone-plus UI opens. Before that mission is
	/// met, the bone lock is denied and the condition mission shown.
	/// </summary>
	private static bool PushedLevelBone(ButtonObject button)
	{
		if (UI.instance != null && UI.instance.ui_bottom_contents != null)
		{
			if (Tutorial.IsPuzzleAchievement() == null)
			{
				int num = UI.instance.m.data.worker[UI.instance.ui_bottom_contents.status_dog_id].level;
				if (num >= 5)
				{
					return false;
				}
				UI.instance.ui_bottom_contents.RemoveRankUpItems();
				Common.SetBonePlus(UI.instance.m, button, UI.instance.ui_bottom_contents.gameObject);
				return true;
			}
			button.Convex();
			UI.instance.ui_bottom_contents.GetBoneLock().Deny();
			Tutorial.MissionSet missionSet = Tutorial.IsPuzzleAchievement();
			UIMission uIMission = UIMission.Condition(UI.instance.m, missionSet.category_id, missionSet.item_id, null);
			if (uIMission != null)
			{
				uIMission.SetPosition(Common.Lock.Types.Bone);
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Copies the toggle state into every unlocked work slot; a slot holding -1 stays -1. Example:
	/// working {1,-1,0} with work_button {0,x,1} gives {0,-1,1}. The dog's current work then ends,
	/// the new assignment is stored and data is saved. The fix button is disabled first.
	/// </summary>
	private static bool PushedFixWork(ButtonObject button)
	{
		if (UI.instance == null || UI.instance.ui_bottom_contents == null)
		{
			return false;
		}
		button.Convex();
		UI.instance.ui_bottom_contents.SetFixButtonEnable(false);
		int statusDogId = UI.instance.ui_bottom_contents.status_dog_id;
		Data.Worker item = UI.instance.data.worker[statusDogId];
		for (int i = 0; i < 3; i++)
		{
			if (item.working[i] != -1)
			{
				item.working[i] = UI.instance.ui_bottom_contents.work_button[i];
			}
		}
		ParttimeManager.EndWork(ParttimeManager.GetWorkerArea(statusDogId), statusDogId);
		UI.instance.data.SetWorkingAll(statusDogId, item.working[0], item.working[1], item.working[2]);
		UI.instance.data.Save();
		return true;
	}

	/// <summary>
	/// Toggles the work slot at index button.id: 1 becomes 0 and any other unlocked value becomes
	/// 1. The fix button state is refreshed after each toggle. A locked slot (-1) beeps, plays
	/// LockDeny and shows the unlock hint for the skill with the same index. Either way the press
	/// counts as accepted.
	/// </summary>
	private static bool PushedSelectWork(ButtonObject button)
	{
		int num = -1;
		if (UI.instance != null && UI.instance.ui_bottom_contents != null)
		{
			if (UI.instance.ui_bottom_contents.work_button[button.id] != -1)
			{
				Sound.PlaySe(Sound.SeType.Click);
				if (UI.instance.ui_bottom_contents.work_button[button.id] == 1)
				{
					UI.instance.ui_bottom_contents.work_button[button.id] = 0;
					num = 0;
				}
				else
				{
					UI.instance.ui_bottom_contents.work_button[button.id] = 1;
					num = 1;
				}
				UI.instance.ui_bottom_contents.SetWorkButtonColor(button, num);
				UI.instance.ui_bottom_contents.SetFixButton();
			}
			else
			{
				Sound.PlaySe(Sound.SeType.Beep);
				Animation component = button.transform.Find("lock_icon").GetComponent<Animation>();
				Utils.Play(component, "LockDeny", 1f, 0f);
				UI.instance.ui_bottom_contents.SetUnLockSpeech((Data.CharacterData.eSkillType)button.id);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Spends one bone for one experience point while bones remain and the dog is below level 5.
	/// hold_time is reset on each press. A level-up removes the bone UI and shows the level-up dog,
	/// and the result is saved each time.
	/// </summary>
	private static bool PushedBonePlus(ButtonObject button)
	{
		int level = UI.instance.data.worker[UI.instance.ui_bottom_contents.status_dog_id].level;
		if (UI.instance != null && UI.instance.ui_bottom_contents != null && UI.instance.data.bone > 0 && level < 5)
		{
			button.Convex();
			BonePlus.hold_time = 0f;
			UI.instance.data.DecreaseBone(1);
			UI.instance.data.SetDogExp(UI.instance.ui_bottom_contents.status_dog_id, 1);
			BonePlus.UpdateUILevelUp();
			if (UI.instance.data.level_up)
			{
				BonePlus.DestroyUI(UI.instance.ui_bottom_contents.bone);
				UI.instance.ui_bottom_contents.SetLevelUpDog();
			}
			UI.instance.data.Save();
			return true;
		}
		return false;
	}

	private static bool PushedOpenDig(ButtonObject button)
	{
		button.Convex();
		if (Tutorial.IsPuzzleAchievement() != null)
		{
			UI.instance.ui_bottom_contents.GetDigLock().Deny();
			Tutorial.MissionSet missionSet = Tutorial.IsPuzzleAchievement();
			UIMission uIMission = UIMission.Condition(UI.instance.m, missionSet.category_id, missionSet.item_id, null);
			if (uIMission != null)
			{
				uIMission.SetPosition(Common.Lock.Types.Dig);
			}
			return false;
		}
		UI.instance.data.SetSystemTime();
		UI.instance.data.Save();
		Manager.restart = false;
		UI.instance.m.onApplicationPause = true;
		PuzzleManager.ReLoadScene(Loading.Scene.Dig, -1);
		return true;
	}

	private static bool PushedDigStart(ButtonObject button)
	{
		button.Convex();
		DigManager.StartDig();
		return true;
	}

	private static bool PushedDigDouble(ButtonObject button)
	{
		button.Convex();
		DigManager.VideoDouble();
		return true;
	}

	private static bool PushedDigShort(ButtonObject button)
	{
		button.Convex();
		DigManager.VideoShort();
		return true;
	}

	/// <summary>
	/// Disables the button so the bone cannot be collected twice.
	/// </summary>
	private static bool PushedGetBone(ButtonObject button)
	{
		DigManager.GetBone();
		button.SetEnabled(false);
		return true;
	}

	private static bool PushedDrinkBonePlus(ButtonObject button)
	{
		if (UI.instance != null && UI.instance.ui_bottom_contents != null && UI.instance.data.bone > 0)
		{
			button.Convex();
			BonePlus.DrinkBonePlus();
			return true;
		}
		return false;
	}

	private static bool PushedOpenJobsPurchase(ButtonObject button)
	{
		FieldJobs field = UI.GetField() as FieldJobs;
		if (field != null)
		{
			button.Convex();
			return field.PushedJobsPlusPurchase();
		}
		return false;
	}

	private static bool PushedCloseJobsPurchase(ButtonObject button)
	{
		FieldJobs field = UI.GetField() as FieldJobs;
		if (field != null)
		{
			button.Convex();
			return field.CancelJobsPlusPurchase();
		}
		// Without a Jobs field this still returns true, unlike PushedOpenJobsPurchase.
		return true;
	}

	private static bool PushedPurchaseCharacterHelp(ButtonObject button)
	{
		FieldJobs field = UI.GetField() as FieldJobs;
		if (field != null)
		{
			button.Convex();
			return field.Help(button.id);
		}
		return true;
	}

	/// <summary>
	/// Runs only when the field being closed is still the map. A field that a new press has just
	/// opened is left alone. After closing, a review may be offered and the main dog is shown
	/// again.
	/// </summary>
	private static void CancelButtonMap(ButtonObject button, ButtonObject next)
	{
		if (UI.instance.field != null && UI.instance.field.type == Field.Type.Map)
		{
			UI.CloseField(false);
			UI.instance.SetReview();
			UI.instance.m.main_dog.SetVisibility(true);
		}
	}

	private static void CancelButtonJobs(ButtonObject button, ButtonObject next)
	{
		if (UI.instance.field != null && UI.instance.field.type == Field.Type.Jobs)
		{
			UI.CloseField(false);
			UI.instance.SetReview();
			UI.instance.m.main_dog.SetVisibility(true);
		}
	}

	private static void CancelButtonShop(ButtonObject button, ButtonObject next)
	{
		if (UI.instance.field != null && UI.instance.field.type == Field.Type.Shop)
		{
			UI.CloseField(false);
			UI.instance.SetReview();
			UI.instance.m.main_dog.SetVisibility(true);
		}
	}

	/// <summary>
	/// Closes either the Furniture field or its Makeover follow-up; only the former re-shows the
	/// dog. next is null when the button was released rather than replaced, and only then is the
	/// normal area music restored.
	/// </summary>
	private static void CancelButtonFurniture(ButtonObject button, ButtonObject next)
	{
		if (UI.instance.field != null)
		{
			if (UI.instance.field.type == Field.Type.Furniture)
			{
				UI.CloseField(false);
				UI.instance.m.main_dog.SetVisibility(true);
			}
			else if (UI.instance.field.type == Field.Type.Makeover)
			{
				UI.CloseField(false);
			}
			UI.instance.SetReview();
		}
		if (next == null)
		{
			Sound.SetBgmNormal();
			Sound.PlayBgm(UI.instance.m.area, true);
		}
	}

	private static void CancelButtonClothes(ButtonObject button, ButtonObject next)
	{
		if (UI.instance.field != null)
		{
			if (UI.instance.field.type == Field.Type.Clothes)
			{
				UI.CloseField(false);
				UI.instance.m.main_dog.SetVisibility(true);
			}
			else if (UI.instance.field.type == Field.Type.DressUp)
			{
				UI.CloseField(false);
			}
			UI.instance.SetReview();
		}
		if (next == null)
		{
			Sound.SetBgmNormal();
			Sound.PlayBgm(UI.instance.m.area, true);
		}
	}

	private static void CancelButtonSetting(ButtonObject button, ButtonObject next)
	{
		if (UI.instance.field != null && UI.instance.field.type == Field.Type.Setting)
		{
			UI.CloseField(false);
			UI.instance.m.main_dog.SetVisibility(true);
			UI.instance.SetReview();
		}
	}

	private static void CancelCookingSkillExp(ButtonObject button, ButtonObject next)
	{
		UI.instance.ui_bottom_contents.HideSkillExp(Data.CharacterData.eSkillType.COOKING);
	}

	private static void CancelFlyerSkillExp(ButtonObject button, ButtonObject next)
	{
		UI.instance.ui_bottom_contents.HideSkillExp(Data.CharacterData.eSkillType.FLYERS);
	}

	private static void CancelHarvestSkillExp(ButtonObject button, ButtonObject next)
	{
		UI.instance.ui_bottom_contents.HideSkillExp(Data.CharacterData.eSkillType.HARVEST);
	}

	private static void CancelStatusFridge(ButtonObject button, ButtonObject next)
	{
		UI.instance.RemoveFridge();
	}

	/// <summary>
	/// If catering cannot be cancelled, the button is pressed again and made current, so the
	/// release is undone. The telephone item is removed either way.
	/// </summary>
	private static void CancelLunch(ButtonObject button, ButtonObject next)
	{
		if (!Services.CancelCatering(UI.instance.m.main_dog))
		{
			button.Depression();
			UI.SetCurrentButton(button.group, button);
			UI.instance.ui_bottom_contents.SetUICharacterPose(CharacterUI.UIPose.None);
		}
		if (UI.instance != null)
		{
			UI.instance.m.main_dog.ReleaseItem(Item.Type.Telephone);
			UI.instance.m.main_dog.SetGraphics();
		}
	}

	/// <summary>
	/// Ends the holiday of status_dog_id. The dog is removed from the villa visit list and reset to
	/// NONE. If it belongs to the main area it is enabled and sent to the wagon, and an open Jobs
	/// field is notified. Its work place becomes WORK_AREA.
	/// </summary>
	private static void CancelAirplane(ButtonObject button, ButtonObject next)
	{
		UI.instance.data.RemoveVillaVisitList(UI.instance.status_dog_id);
		UI.instance.data.SetState(UI.instance.status_dog_id, ParttimeManager.eState.NONE);
		Character character = null;
		if (Manager.IsCurrent(UI.instance.data.main_area, UI.instance.status_dog_id))
		{
			if (UI.IsOpenJobsField())
			{
				character = UI.instance.m._getCharacter(Character.Type.Dog, UI.instance.status_dog_id);
				Field field = UI.GetField();
				((FieldJobs)field).NotifyFinishedHoliday(UI.instance.status_dog_id);
			}
			else
			{
				character = Manager.GetCharacter(Character.Type.Dog, UI.instance.status_dog_id);
			}
			if (!character.IsEnabled())
			{
				character.SetEnabled(true);
			}
			character.SetPurpose(Target.Purpose.Wagon, Route.SpecificID.None, false);
		}
		UI.instance.data.SetWorkPlace(UI.instance.status_dog_id, Data.ePlace.WORK_AREA);
	}

	/// <summary>
	/// Shared teardown for work fields: reset the pose, show the dog, remove the fridge, then close
	/// the field.
	/// </summary>
	private static void CancelCommon(ButtonObject button, ButtonObject next)
	{
		UI.instance.ui_bottom_contents.SetUICharacterPose(CharacterUI.UIPose.None);
		UI.instance.m.main_dog.SetVisibility(true);
		UI.instance.RemoveFridge();
		UI.CloseField(false);
	}

	/// <summary>
	/// After closing the cooking field, re-syncs the wagon's three crepe slots with their current
	/// state.
	/// </summary>
	private static void CancelCooking(ButtonObject button, ButtonObject next)
	{
		if (UI.instance.field != null && UI.instance.field.type == Field.Type.Cooking)
		{
			UI.CancelCommon(button, next);
			TerritoryWagon territory = (TerritoryWagon)UI.instance.m.GetTerritory(Territory.Type.Wagon);
			for (int i = 0; i < 3; i++)
			{
				territory.CrepeSync(i);
			}
		}
	}

	private static void CancelFlyer(ButtonObject button, ButtonObject next)
	{
		if (UI.instance.field != null && UI.instance.field.type == Field.Type.Flyers)
		{
			UI.CancelCommon(button, next);
		}
	}

	/// <summary>
	/// Harvest field types are matched as a range, so they must stay consecutive in Field.Type from
	/// HarvestStrawberry to HarvestMushroom.
	/// </summary>
	private static void CancelHarvest(ButtonObject button, ButtonObject next)
	{
		if (UI.instance.ui_bottom_contents != null)
		{
			UI.instance.ui_bottom_contents.RemoveUIHarvest();
		}
		if (UI.instance.field != null && UI.instance.field.type >= Field.Type.HarvestStrawberry && UI.instance.field.type <= Field.Type.HarvestMushroom)
		{
			UI.CancelCommon(button, next);
		}
	}

	/// <summary>
	/// Switching to another harvest button keeps the dog hidden and leaves the field to the next
	/// press. Releasing, or moving to a button outside the Harvest group, closes the field and
	/// shows the dog.
	/// </summary>
	private static void CancelHarvestDetails(ButtonObject button, ButtonObject next)
	{
		if (next == null || next.group != ButtonObject.Group.Harvest)
		{
			UI.instance.m.main_dog.SetVisibility(true);
			UI.CloseField(false);
		}
	}

	private static void CancelMapMarker(ButtonObject button, ButtonObject next)
	{
	}

	private static void CancelDeliveryBox(ButtonObject button, ButtonObject next)
	{
		Field field = UI.GetField();
		((FieldFurniture)field).HideDetail(button, next);
	}

	private static void CancelClothesSet(ButtonObject button, ButtonObject next)
	{
		Field field = UI.GetField();
		((FieldDressup)field).HideClothesSet(button, next);
	}

	private static void CancelSales(ButtonObject button, ButtonObject next)
	{
		UI.PushedCancelSales(button);
	}

	public static void CancelLevelBone(ButtonObject button, ButtonObject next)
	{
		if (UI.instance.ui_bottom_contents != null)
		{
			button.Convex();
		}
	}

	/// <summary>
	/// Drag callbacks from Food: the Fit calls report hovering over a target, and the Fix calls
	/// report a drop. Each tells both the bottom panel and the fridge, when present, where the food
	/// now is.
	/// </summary>
	public static void FoodCarry(Food food)
	{
		if (UI.instance.ui_bottom_contents != null)
		{
			UI.instance.ui_bottom_contents.CarryFood(food);
		}
		if (UI.instance.fridge != null)
		{
			UI.instance.fridge.CarryFood(food);
		}
	}

	public static void FoodFitInFridge(Food food)
	{
		if (UI.instance.ui_bottom_contents != null)
		{
			UI.instance.ui_bottom_contents.CarryFood(food);
			Trash trash = UI.instance.ui_bottom_contents.GetTrash();
			if (trash != null)
			{
				trash.ClearOutline();
			}
		}
		if (UI.instance.fridge != null)
		{
			UI.instance.fridge.EnterFood(food);
		}
	}

	public static void FoodFitInStatus(Food food)
	{
		if (UI.instance.ui_bottom_contents != null)
		{
			UI.instance.ui_bottom_contents.EnterFood(food);
			Trash trash = UI.instance.ui_bottom_contents.GetTrash();
			if (trash != null)
			{
				trash.ClearOutline();
			}
		}
		if (UI.instance.fridge != null)
		{
			UI.instance.fridge.LeaveFood(food);
		}
	}

	/// <summary>
	/// Highlights the trash on the panel and in the cooking field. Any open field is cast to
	/// FieldCooking here.
	/// </summary>
	public static void FoodFitInTrash(Food food)
	{
		if (UI.instance.ui_bottom_contents != null)
		{
			UI.instance.ui_bottom_contents.CarryFood(food);
			Trash trash = UI.instance.ui_bottom_contents.GetTrash();
			if (trash != null)
			{
				trash.SetOutline();
			}
		}
		if (UI.instance.fridge != null)
		{
			UI.instance.fridge.LeaveFood(food);
		}
		if (UI.instance.field != null)
		{
			FieldCooking field = (FieldCooking)UI.instance.field;
			field.GetTrash().SetOutline();
		}
	}

	public static void FoodFitInPlate(Food food, int plate)
	{
		if (UI.instance.fridge != null)
		{
			UI.instance.fridge.LeaveFood(food);
		}
	}

	/// <summary>
	/// Returns false when no fridge is open or the fridge refuses the food. Only an accepted drop
	/// is removed from the panel.
	/// </summary>
	public static bool FixFoodFitInFridge(Food food)
	{
		if (!(UI.instance.fridge != null) || !UI.instance.fridge.FixFood(food))
		{
			return false;
		}
		if (UI.instance.ui_bottom_contents != null)
		{
			UI.instance.ui_bottom_contents.LeaveFood(food);
		}
		return true;
	}

	/// <summary>
	/// A drop on the status view sends the food back to its default position after the panel takes
	/// it.
	/// </summary>
	public static void FixFoodFitInStatus(Food food)
	{
		if (UI.instance.ui_bottom_contents != null)
		{
			UI.instance.ui_bottom_contents.FixFood(food);
			food.BackToDefaultPos(false);
		}
		if (UI.instance.fridge != null)
		{
			UI.instance.fridge.FixLeaveFood(food);
		}
	}

	public static void FixFoodFitInTrash(Food food)
	{
		if (UI.instance.ui_bottom_contents != null)
		{
			UI.instance.ui_bottom_contents.LeaveFood(food);
			Trash trash = UI.instance.ui_bottom_contents.GetTrash();
			if (trash != null)
			{
				trash.ClearOutline();
			}
			Sound.PlaySe(Sound.SeType.Trash);
		}
		if (UI.instance.fridge != null)
		{
			UI.instance.fridge.FixLeaveFood(food);
		}
		if (UI.instance.field != null)
		{
			FieldCooking field = (FieldCooking)UI.instance.field;
			field.GetTrash().ClearOutline();
		}
	}

	public static void FixFoodFitInPlate(Food food, int plate)
	{
		if (UI.instance.fridge != null)
		{
			UI.instance.fridge.FixLeaveFood(food);
		}
	}

	/// <summary>
	/// When no fridge is open, the panel's fridge button is depressed and released.
	/// </summary>
	public static void FoodOutOfArea(Food food)
	{
		if (UI.instance.fridge != null)
		{
			UI.instance.fridge.LeaveFood(food);
		}
		if (UI.instance.ui_bottom_contents != null)
		{
			UI.instance.ui_bottom_contents.CarryFood(food);
			Trash trash = UI.instance.ui_bottom_contents.GetTrash();
			if (trash != null)
			{
				trash.ClearOutline();
			}
			if (UI.instance.fridge == null)
			{
				ButtonObject buttonFridge = UI.instance.ui_bottom_contents.GetButtonFridge();
				if (buttonFridge != null)
				{
					buttonFridge.Depression();
					buttonFridge.PushedUp();
				}
			}
		}
		if (UI.instance.field != null)
		{
			FieldCooking field = (FieldCooking)UI.instance.field;
			field.GetTrash().ClearOutline();
		}
	}

	public static void CrepeFitInTrash()
	{
		if (UI.instance.field != null)
		{
			FieldCooking field = (FieldCooking)UI.instance.field;
			field.GetTrash().SetOutline();
		}
	}

	public static void FixCrepeFitInTrash()
	{
		if (UI.instance.field != null)
		{
			FieldCooking field = (FieldCooking)UI.instance.field;
			field.GetTrash().ClearOutline();
			field.TrashJumpStop();
			field.TrashAnimPlay();
		}
	}

	/// <summary>
	/// A crepe drop is accepted only when the plate index has a waiting character id, the character
	/// exists and it is in CrepeBuy. The cooking field then decides the result.
	/// </summary>
	public static bool FixCrepeFitInCustomers(Crepe crepe, int customer)
	{
		int waitChara = UI.instance.data.store_data[(int)UI.instance.data.main_area].plates[customer].wait_chara;
		Character character = Manager.GetCharacter(waitChara);
		if (UI.instance.field == null || waitChara == -1 || character == null || character.state != Character.State.CrepeBuy)
		{
			return false;
		}
		FieldCooking field = (FieldCooking)UI.instance.field;
		return field.FixCrepeForCustomers(crepe, customer);
	}

	public static bool FixDrinkFitInCustomers(Drink drink, int customer)
	{
		int waitChara = UI.instance.data.store_data[(int)UI.instance.data.main_area].plates[customer].wait_chara;
		Character character = Manager.GetCharacter(waitChara);
		if (UI.instance.field == null || waitChara == -1 || character == null || character.state != Character.State.CrepeBuy)
		{
			return false;
		}
		FieldCooking field = (FieldCooking)UI.instance.field;
		return field.FixDrinkForCustomers(drink, customer);
	}

	public static void CrepeOutOfArea()
	{
		if (UI.instance.field != null)
		{
			FieldCooking field = (FieldCooking)UI.instance.field;
			field.GetTrash().ClearOutline();
		}
	}

	public static Transform GetUICoin()
	{
		return UI.instance.ui_coin.GetCoinTransform();
	}

	public static FurnitureController GetBottomContents()
	{
		return UI.instance.ui_bottom_contents.GetFurnitureController();
	}

	/// <summary>
	/// Created under the bottom root first so any earlier fridge is removed, registered with the
	/// panel in Harvest mode, and then moved into the harvest field at position (-0.75, -0.85).
	/// </summary>
	public static Fridge CreateFridgeForHarvest(Field field)
	{
		Fridge fridge = UI.instance.CreateFridge(UI.instance.ui_bottom_root.transform);
		fridge.Init(UI.instance.m, Fridge.Mode.Harvest);
		UI.instance.ui_bottom_contents.SetFridge(fridge);
		fridge.transform.SetParent(field.transform);
		Utils.SetPosition(fridge.transform, new Vector2(-0.75f, -0.85f));
		return fridge;
	}

	public static void RemoveFidgeForHarvest()
	{
		UI.instance.RemoveFridge();
	}
}
