/*
 * Runs one scene of the game. Awake-driven initialisation loads or reuses the shared Data, sends
 * the player to the saved scene when it differs from this one, then rebuilds territories,
 * furniture, colours and dogs from saved data and may simulate time that passed while the app was
 * away. Each frame it re-sorts sprite order and depth, counts running time and handles the Android
 * back key. Static accessors let other code reach the current manager, add, find or remove
 * characters, and pause or resume with elapsed-time callbacks. It also owns the timed present box
 * and the coin reward video flow.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

public class Manager : MonoBehaviour
{
	public enum SceneType {
		None = -1,

		Store,
		Field,
		Villa,
		Puzzle,
		Dig,

		Max		
	};

	[HideInInspector]
	public Data data;
	[HideInInspector]
	public ParttimeManager parttime_mg;
	[HideInInspector]
	public CustomerManager customer_mg;

	/// <summary>
	/// Set in Init for every scene type except Field, so a Field scene leaves the previous manager
	/// reachable through the static accessors.
	/// </summary>
	protected static Manager instance = null;
	public SceneType scene_type = SceneType.None;
	public Data.AreaData.eArea area;
	public Data.eVillaType villa;

	public List<Territory> territories = new List<Territory>();
	/// <summary>
	/// Indexed by the integer value of Territory.Type and filled in SetTerritory; GetTerritory
	/// returns null for any type whose territory is not in this scene.
	/// </summary>
	protected Territory[] territory_set = new Territory[33];
	public int base_order_in_layer = 10;
	[HideInInspector]
	public int last_order_in_layer = 0;

	public Character main_dog;
	public List<Character> dogs = new List<Character>();
	public List<Character> customers = new List<Character>();

	/// <summary>
	/// Init sets this to SortingLimit so the first running frame sorts at once. SetOrderInLayer
	/// resets it to zero, which limits sorting to about 20 passes a second.
	/// </summary>
	private float sort_elapsed_time = 0f;
	private const float SortingLimit = 0.05f;
	/// <summary>
	/// Reused each sort pass to avoid allocating a new list every frame.
	/// </summary>
	private List<Character> z_sort_list = new List<Character>();
	public TouchManager tm;

	/// <summary>
	/// Copy of the territory list without the Carry and light territories, handed out by
	/// GetTerritoryList.
	/// </summary>
	public List<Territory> after_move_territory = new List<Territory>();

	/// <summary>
	/// Stays false when InitLoading redirects to another scene, so Update never sorts a scene that
	/// is about to be replaced; Pause and Resume toggle it.
	/// </summary>
	private bool running = false;
	/// <summary>
	/// Static so it survives the scene reload that OnApplicationPause triggers, and the next Init
	/// can replay that many catch-up steps.
	/// </summary>
	private static int diff_time = 0;
	public static bool restart = false;

	public Furniture required_shower;
	public Furniture required_bed;

	public AdManager ad;
	public Purchaser purchaser;
	private float running_elapsed_time = 0f;

	/// <summary>
	/// One list per position in the id-sorted territories. The lists hold extra territories whose
	/// sorting order is assigned right after that territory's own.
	/// </summary>
	private List<Territory>[] post_set_territory;

	/// <summary>
	/// Each callback receives the number of whole seconds between Pause and Resume.
	/// </summary>
	private List<UnityAction<int>> resume_callback = new List<UnityAction<int>>();
	/// <summary>
	/// DateTime ticks recorded by Pause and read by Resume.
	/// </summary>
	private long pause_time = 0;

	public bool onApplicationPause = false;

	private Coroutine present_routine = null;
	private Furniture present = null;
	private Common.UICoinPresent prompt = null;
	public bool dont_back_key = false;
	private const int FountainFlowerMax = 14;

	private List<Speech> speeches = new List<Speech>();

	//-------------------------------
	// 初期化処理
	//-------------------------------
	void Awake () {
		Init ();
	}

	private void Init() {
		// Frees assets left over from the previous scene before this scene loads its own.
		Resources.UnloadUnusedAssets ();
		
		if (scene_type != SceneType.Field) {
			instance = this;
		}

		// Checked before Data.Init, so saved data is loaded only the first time; later scene loads
		// reuse the data already in memory.
		bool init_data = Data.IsInitialized ();

		data = Data.Init();
		if (!init_data) {
			data.LoadData ();
		}

		data.SetRestrict ();
		if (data.main_id == -1) {
			data.main_id = 0;
		}

		Tutorial.Init (this);
		Sound.Init(data);
		ad = AdManager.Init (this);
		purchaser = Purchaser.Init (this);
		
		tm = GetComponent<TouchManager> ();
		tm.Init ();
		
		// In Store and Villa scenes this records the scene as the saved place and saves before
		// InitLoading compares the saved place with this scene.
		SetStore (area);
		// On a mismatch the correct scene is being loaded, so the rest of setup is skipped and
		// running stays false.
		if (!InitLoading ()) {
			return;
		}

		PrefabData.Init ();
		Boot.InitExteriorObj (data.no_ads);
		AdManager.LoadVideo ();

		customer_mg = CustomerManager.Init (this);
		parttime_mg = ParttimeManager.Init (this);
		GetComponent<FixUI> ().Init ();

		Price.Init ();
		CameraObject.Init ();
		MaterialData.Init ();
		SpriteCharacter.Init ();
		SpriteClothes.Init ();
		SpriteCommon.Init ();
		FurnitureData.Init ();

		DateManager.Init (this);
		if (scene_type == SceneType.Store) {
			CrepeManager.Init (data, data.store_data [(int)area]);
		}
		LinkEvent.Init (data);
		Services.Init (this);
		Character.Init ();
		UI.Init (this, SceneType.None);
		UI.SetUIButton (UI.NoAds);
		data.CreateScrollData ();
		
		// Must run before RestoreLayout and RestoreDogs, which look up territories through
		// territory_set.
		SetTerritory ();
		
		sort_elapsed_time = SortingLimit; 
		
		if (scene_type == SceneType.Store && area == Data.AreaData.eArea.TOWN) {
			SetFountain ();
		}

		RestoreLayout ();
		RestoreColor ();
		RestoreDogs ();
		// Catch-up runs on the first launch of the process or after a return of 60 or more.
		// Otherwise only stock sales are collected for each store whose reg is 1.
		if (Tutorial.IsAchieved (Data.MissionData.CategoryType.Lifework, 2)) {
			if (first_time || diff_time >= 60) {
				// A zero here means no resume measured a gap, so the gap is read from saved data
				// instead. GetDifftime may still return 0, and then the replay loop does nothing.
				if (diff_time <= 0) {
					diff_time = GetDifftime ();
				}
				ReStartApplication (diff_time);
				diff_time = 0;
				parttime_mg.SetAllWorkerStateNone (data.main_area);
				parttime_mg.RemoveKitchenAllWorker (data.main_area);
			} else {
				for (int i = 0; i < 5; i++) {
					if (data.store_data [i].reg == 1) {
						ParttimeManager.GetStockSales ((Data.AreaData.eArea)i);
					}
				}
			}
		}

		RestoreWagonCharacter ();

		if (data.main_place == Data.ePlace.WORK_AREA) {
			Sound.PlayBgm (area, true);
		} else if (data.main_place == Data.ePlace.VILLA_AREA) {
			Sound.PlayBgm (villa, true);
		}
		
		Sound.SetBgmNormal ();
		
		if (data.opening == 0) {
			UI.OpenField (Field.Type.Opening);
		} else if (scene_type == SceneType.Store && (first_time || data.store_data [(int)area].first_appearance == 1)) {
			AppearanceWagon ();
		}
		running = true;
		first_time = false;
	}


	/// <summary>
	/// Returns false after starting a load of the scene that matches the saved place, with touch
	/// ignored meanwhile. For example, a Puzzle scene with a saved WORK_AREA place loads the Wagon
	/// scene for the saved main_area.
	/// </summary>
	private bool InitLoading() {
		if (scene_type == SceneType.Store) {
			Loading.Init (Loading.Scene.Wagon, (int)area);
		} else if (scene_type == SceneType.Villa) {
			Loading.Init (Loading.Scene.Villa, -1);
		}

		if (data.main_place == Data.ePlace.WORK_AREA) {
			if (scene_type != SceneType.Store || area != data.main_area) {
				tm.SetMode (TouchManager.Ignore);
				Loading.Next (Loading.Scene.Wagon, (int)(data.main_area));
				return false;
			}
		} else if (data.main_place == Data.ePlace.VILLA_AREA && scene_type != SceneType.Villa) {
			tm.SetMode (TouchManager.Ignore);
			Loading.Next (Loading.Scene.Villa, -1);
			return false;
		}
		return true;
	}

	private void SetStore(Data.AreaData.eArea area) {
		this.area = area;
		if (scene_type == SceneType.Store) {		
			data.SetMainPlace (Data.ePlace.WORK_AREA);
			data.SetMainArea (area);
		} else if (scene_type == SceneType.Villa) {
			data.SetMainPlace (Data.ePlace.VILLA_AREA);
		}
		data.Save ();
	}

	/// <summary>
	/// Re-initialises an existing dog object with its saved clothes and puts it in the default
	/// territory, also used as its safety territory.
	/// </summary>
	private void SetDog(Character dog) {
		Data.Worker worker = data.worker [dog.id];
		dog.Init (this, Character.Type.Dog, dog.id, worker.clothes.head, worker.clothes.tops, worker.clothes.bottoms, false);
		dog.SetTerritory (GetDefaultTerritory ());
		dog.SetSafetyTerritory (GetDefaultTerritory ());
	}

	/// <summary>
	/// Creates a dog wearing its saved clothes and places it in the default territory through
	/// SetFirstPos. Subclasses may override it to change creation.
	/// </summary>
	protected virtual Character CreateDog(int id) {
		Character dog = Character.Create (this, Character.Type.Dog, id);
		dog.AddClothesHead (data.worker [id].clothes.head);
		dog.AddClothesTops (data.worker [id].clothes.tops);
		dog.AddClothesBottoms (data.worker [id].clothes.bottoms);
		dog.SetGraphics ();
		dog.SetTerritory (GetDefaultTerritory ());
		SetFirstPos (dog);
		return dog;
	}

	protected virtual void RestoreDogs() {
		main_dog = CreateDog (data.main_id);
		// The prefix tells the main dog's object apart from part-time dogs with the same base
		// name.
		main_dog.name = "main_" + main_dog.name;
		// 従業員
		for (int i = 0; i < data.store_data [(int)area].visit_parttimer.Count; ++i) {
			Character dog = CreateDog (data.store_data [(int)area].visit_parttimer[i]);
			// Part-timers working at the villa are still created and tracked but kept disabled in
			// this scene.
			if (data.worker [dog.id].place == Data.ePlace.VILLA_AREA) {
				dog.SetEnabled (false);
			}
			dogs.Add(dog);
		}
	}


	/// <summary>
	/// Tries to find a safe point inside the outline of the dog's territory, passing a limit of 10.
	/// If none is found, the dog walks in along the appear route instead.
	/// </summary>
	public void SetFirstPos(Character dog) {
		Utils.Corner corner = dog.territory.OutlineTerritory ();
		Vector2 safety_pos = Vector2.zero;
		if (dog.GetSafetyPointLimited (corner, 10, ref safety_pos)) {
			Utils.SetPosition (dog.transform, safety_pos);
		} else {
			SetAppearRoute (dog);
		}
	}

	protected virtual void SetAppearRoute(Character dog) {
		dog.SetPurposePos (Target.Purpose.Flyers, Route.SpecificID.None);
		dog.SetPurpose (Target.Purpose.Wagon, Route.SpecificID.None);
	}


	/// <summary>
	/// Slots 0 to 49 are read from the store's layout in a work area and from the global layout
	/// otherwise, and empty slots are skipped. Only after all furniture exists is each piece that
	/// references another placed into its matching spot.
	/// </summary>
	private void RestoreLayout() {
		for (int i = 0; i < 50; ++i) {
			Data.LayoutInfo layout = null;

			if (data.main_place == Data.ePlace.WORK_AREA) {
				layout = data.GetFurnitureLayoutData (area, i);
			} else {
				layout = data.GetFurnitureLayoutData (i);
			}

			if (layout == null) {
				continue;
			}
			Furniture.Create (this, layout.type, layout.id, layout.dir, layout.pos, layout.territory_id, layout.unique_id, layout.reference_unique_id);
		}
		foreach (Territory territory in territories) {
			
			foreach (Furniture furniture in territory.furnitures) {
				if (furniture.reference_unique_id != -1) {
					// The referenced piece is searched only within the same territory, so a
					// reference across territories is not resolved.
					Furniture reference_furniture = territory.furnitures.Find (other => other.unique_id == furniture.reference_unique_id);
					
					if (reference_furniture != null) {
						Furniture.Spot spot = furniture.GetFitInSpot (reference_furniture);
						if (spot != null) {
							furniture.PutSpot (spot);
						}
					}
				}
			}
		}

		// Available areas are recomputed only after all furniture and spots are placed.
		foreach (Territory territory in territories) {
			territory.SetValidAvailableArea ();
		}
	}

	/// <summary>
	/// Sets up scene children named "&lt;type&gt;_0" upward and stops at the first missing index,
	/// so numbering must have no gaps. Inactive children are skipped without ending the scan.
	/// </summary>
	protected void SetFurniture(Furniture.Type type, bool spot_enabled, bool region_enabled, Territory territory) {
		for (int i = 0; i < 10; ++i) {
			Transform table = transform.Find(Converter.FurnitureStr (type) + "_" + i);
			if (table == null) {
				return;
			}			
			
			Furniture funiture = table.GetComponent<Furniture>();
			if(funiture.gameObject.activeSelf){
				SetFurniture(funiture, spot_enabled, region_enabled, territory);
			}
			
		}

	}

	/// <summary>
	/// The steps run in a fixed order: Init first, then sort list, region, territory, route, enable
	/// flags and touch collider.
	/// </summary>
	protected void SetFurniture(Furniture furniture, bool spot_enabled, bool region_enabled, Territory territory, bool init_spots = true) {
		furniture.Init (this, furniture.type, furniture.id);
		furniture.SetSortList ();
		furniture.SetRegion (init_spots);
		furniture.SetTerritory (territory);
		furniture.SetRoute ();
		furniture.SetSpotEnabled (spot_enabled);
		furniture.SetRegionEnabled (region_enabled);
		furniture.SetTouchCollider ();
	}

	private void RestoreColor() {
		if (data.main_place == Data.ePlace.WORK_AREA) {
			for (int i = 0; i < 5; ++i) {
				// The five colour parts of the current store's wagon are applied in order, with i
				// cast to the parts enum inside ChangeColor.
				ChangeColor (i, data.store_data [(int)area].color [i]);
			}
		}
	}

	/// <summary>
	/// parts is cast to the wagon or villa colour-part enum. In a work area the window and upper
	/// wagon territories are optional; the villa house and its front are always recoloured.
	/// </summary>
	public void ChangeColor(int parts, Color color) {
		if (data.main_place == Data.ePlace.WORK_AREA) {
			((TerritoryWagon)GetTerritory (Territory.Type.Wagon)).SetColor ((Data.StoreData.WagonColorParts)parts, color);

			TerritoryWagon wagon_other = (TerritoryWagon)GetTerritory (Territory.Type.WagonWindow);
			if (wagon_other != null) { 
				wagon_other.SetColor ((Data.StoreData.WagonColorParts)parts, color);
			}

			wagon_other = (TerritoryWagon)GetTerritory (Territory.Type.WagonUpper);
			if (wagon_other != null) {
				wagon_other.SetColor ((Data.StoreData.WagonColorParts)parts, color);
			}
		} else {
			((TerritoryVillaHouse)GetTerritory (Territory.Type.VillaHouse)).SetColor ((Data.VillaData.ColorParts)parts, color);
			((TerritoryVillaHouse)GetTerritory (Territory.Type.VillaHouseFront)).SetColor ((Data.VillaData.ColorParts)parts, color);
		}
	}

	protected void SetTerritory() {
		// Sized before sorting, so index i always matches the i-th territory by id order that
		// SetOrderInLayer walks.
		post_set_territory = new List<Territory> [territories.Count];
		for (int i = 0; i < post_set_territory.Length; ++i) {
			post_set_territory [i] = new List<Territory> ();
		}

		// Sorting by id fixes the order in which territories take sorting-order numbers.
		territories.Sort ((a, b) => a.id - b.id);
		
		foreach (Territory territory in territories) { 
			territory.Init (this);
			// A later territory of the same type overwrites an earlier one in the lookup.
			territory_set [(int)territory.type] = territory;
		}

		// Routes are spread in a second pass so every territory is already initialised and
		// registered.
		foreach (Territory territory in territories) { 
			territory.SpredRoute ();
		}

		// 売り切れ時に並び順を逆転しない処理
		after_move_territory = new List<Territory> (territories);
		// List.Remove returns false without change when a type is absent from the scene.
		after_move_territory.Remove (GetTerritory (Territory.Type.Carry));
		after_move_territory.Remove (GetTerritory (Territory.Type.LightLower));
		after_move_territory.Remove (GetTerritory (Territory.Type.LightUpper));
	}

	//-------------------------------
	// アップデート処理
	//-------------------------------
	void Update () {

		if (running) {
			sort_elapsed_time += Time.deltaTime;
			// Both sorts run in the same throttled pass.
			if (sort_elapsed_time >= SortingLimit) {
				SetOrderInLayer ();
				SetPositionZ ();
			}
		}
		// Running time and the back key are handled even while the manager is paused.
		SetRunningTime ();
		BackKey ();

	}

	private void SetRunningTime() {
		running_elapsed_time += Time.deltaTime;
		// Adds one unit per full second of frame time; the counter restarts at zero, so a frame
		// ending at 1.03 drops the extra 0.03.
		if (running_elapsed_time >= 1.0f) {
			data.SetRunningTime (data.running_time + 1);
			running_elapsed_time = 0f;
		}
	}

	protected void BackKey() {
		if (Application.platform == RuntimePlatform.Android) {
			// Escape is the Android back button; JoystickButton1 is handled the same way.
			if (Input.GetKeyUp (KeyCode.Escape) || Input.GetKeyUp(KeyCode.JoystickButton1)) {
				_backKey ();
			}
		}
	}

	/// <summary>
	/// Registers the fountain and FlowerBed_1 to FlowerBed_14 as furniture of the Outside territory
	/// with spots off and regions on. Each of these children must exist.
	/// </summary>
	private void SetFountain() {
		Transform tran = transform.Find ("Fountain");
		Furniture furniture = tran.GetComponent<Furniture> ();
		SetFurniture (furniture, false, true, GetTerritory (Territory.Type.Outside), true);

		for (int i = 0; i < FountainFlowerMax; i++) {
			tran = transform.Find ("FlowerBed_" + (i + 1));
			furniture = tran.GetComponent<Furniture> ();
			SetFurniture (furniture, false, true, GetTerritory (Territory.Type.Outside), true);
		}
	}

	//===================================================================================
	// Accessor
	//===================================================================================
	public static Manager GetSceneManager() {		
		return instance;
	}

	//------------------------------------------------------------------------------------------------------------------------------------
	// キャラクタ追加
	//------------------------------------------------------------------------------------------------------------------------------------
	public static bool IsWagonAppearance() {
		// True only in a Store scene in area 0, TOWN or HARBOR while the wagon's state is not
		// Running.
		if (instance != null) {
			if (instance.scene_type == SceneType.Store) {
				if (instance.area == 0 || instance.area == Data.AreaData.eArea.TOWN || instance.area == Data.AreaData.eArea.HARBOR) {
					return ((TerritoryWagon)instance.GetTerritory (Territory.Type.Wagon)).state != TerritoryWagon.State.Running;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// When a field is open, the character goes to the Cooking, Flyers or harvest field with that
	/// field's mask, and other field types yield null. Without a field, an existing scene dog is
	/// reused, or a new one is created and added to dogs.
	/// </summary>
	public static Character AddCharacter(Character.Type type, int id, Target.Purpose purpose) {
		Character character = null;
		if (instance != null) {
			Field field = UI.GetField ();
			if (field != null) {
				if (field.type == Field.Type.Cooking) {
					character = field._addCharacter (type, id, purpose);
					character.FieldCookingMask ();
				} else if (field.type == Field.Type.Flyers) {
					character = field._addCharacter (type, id, purpose);
					character.FieldMask ();
				} else if (field.type >= Field.Type.HarvestStrawberry && field.type <= Field.Type.HarvestFish) {// 畑
					character = field._addCharacter (type, id, purpose);
					character.FieldMask ();
				}
			} else {
				character = instance._getCharacter (type, id);
				if (character == null) {
					character = instance._addCharacter (type, id, purpose);
					instance.dogs.Add (character);
				}
			}
		}
		return character;
	}

	public static Character AddCharacter(int customer_id, Character.Type type, int id, Clothes.Set clothes, Target.Purpose purpose) {
		Character character = null;
		if (instance != null) {
			Field field = UI.GetField();
			// The customer's state decides the target: only customers from Cooking up to
			// Cooking_Retry go to an open Cooking field, and all others are added to the scene's
			// customers.
			Data.StoreData.Customer customer = CustomerManager.GetCustomer(instance.data.main_area, customer_id);
			if (field != null && field.type == Field.Type.Cooking && customer.state >= Data.StoreData.Customer.State.Cooking && customer.state <= Data.StoreData.Customer.State.Cooking_Retry) {
				character = field._addCharacter(customer_id, type, id, clothes, purpose);
				character.FieldMask();
			} else {
				character = instance._addCharacter(customer_id, type, id, clothes, purpose);
				instance.customers.Add(character);
			}
		}
		return character;
	}

	/// <summary>
	/// The open field is searched first and the scene's dogs only if the field has no match.
	/// </summary>
	public static Character GetCharacter(Character.Type type, int id) {
		Character character = null;
		if (instance != null) {
			Field field = UI.GetField ();
			if (field != null) {
				character = field._getCharacter (type, id);
			}
			if (character == null) {
				character = instance._getCharacter (type, id);
			}
		}
		return character;
	}

	public static Character GetCharacter(int customer_id) {
		Character character = null;
		if (instance != null) {
			Field field = UI.GetField ();
			if (field != null) {
				character = field._getCharacter (customer_id);
			}
			if (character == null) {
				character = instance._getCharacter (customer_id);
			}
		}
		return character;
	}

	/// <summary>
	/// An existing character keeps its graphics and territory, but its purpose is always reset to
	/// the requested one.
	/// </summary>
	public virtual Character _addCharacter(Character.Type type, int id, Target.Purpose purpose) {
		Character character = _getCharacter (type, id);
		if (character == null) {
			character = Character.Create (this, type, id);
			character.SetTerritory (GetDefaultTerritory ());
			character.SetGraphics ();
		}
		character.SetPurposePos (purpose, Route.SpecificID.None);

		return character;
	}

	public virtual Character _addCharacter(int customer_id, Character.Type type, int id, Clothes.Set clothes, Target.Purpose purpose) {
		Character character = _getCharacter(customer_id);
		if (character == null) {
			character = Character.Create(this, type, id);
			character.SetCustomerId(customer_id);
			character.SetTerritory(GetDefaultTerritory());
			character.AddClothesHead(clothes.head);
			character.AddClothesTops(clothes.tops);
			character.AddClothesBottoms(clothes.bottoms);
			character.SetGraphics();
		}
		character.SetPurposePos(purpose, Route.SpecificID.None);
		
		return character;
	}

	//------------------------------------------------------------------------------------------------------------------------------------
	// キャラクタ削除
	//------------------------------------------------------------------------------------------------------------------------------------
	public void RemoveCharacter(int id) {
		// Only part-time dogs are searched, so the main dog cannot be removed this way.
		Character scene_dog = dogs.Find (a => a.id == id);
		if (scene_dog != null) {
			dogs.Remove (scene_dog);
			RemoveCharacter (scene_dog);
		}
	}

	public void RemoveCustomer (int customer_id) {
		Character customer = customers.Find (a => a.customer_id == customer_id);
		if (customer != null) {
			customers.Remove (customer);
			RemoveCharacter (customer);
		}
	}

	/// <summary>
	/// Speech, furniture and territory membership are released before the object is destroyed, so
	/// nothing keeps a link to the destroyed character.
	/// </summary>
	protected void RemoveCharacter(Character character) {
		if (character != null) {
			character.RemoveSpeech ();
			character.ReleaseFurniture ();
			character.territory.RemoveCharacter (character);
			Destroy (character.gameObject);
		}
	}

	//------------------------------------------------------------------------------------------------------------------------------------
	// キャラクタ取得
	//------------------------------------------------------------------------------------------------------------------------------------
	public Character _getCharacter(Character.Type type, int id) {
		return dogs.Find (a => a.type == type && a.id == id);
	}

	public Character _getCharacter(int customer_id) {
		return customers.Find (a => a.customer_id == customer_id);
	}

	/// <summary>
	/// While a Cooking field is open, the wagon is that field's WagonCooking territory instead of
	/// the scene's Wagon.
	/// </summary>
	private static TerritoryWagon GetWagon() {
		if (instance != null) {
			Field field = UI.GetField ();
			if (field != null && field.type == Field.Type.Cooking) {
				return field.GetTerritory (Territory.Type.WagonCooking) as TerritoryWagon;
			} else {
				return instance.GetTerritory (Territory.Type.Wagon) as TerritoryWagon;
			}
		}
		return null;
	}

	/// <summary>
	/// Shows or hides all non-None furniture of the wagon territory together with the main and
	/// part-time dogs. Showing again recomputes every territory's available area.
	/// </summary>
	public void SetVisibilityFurniture(bool visibility) {
		Territory territory = null;
		if (area == 0 || area == Data.AreaData.eArea.TOWN || area == Data.AreaData.eArea.HARBOR) {
			territory = GetTerritory (Territory.Type.Wagon);
		}
		for (int i = 0; i < territory.furnitures.Count; ++i) {
			if (territory.furnitures [i].type != Furniture.Type.None) {
				territory.furnitures [i].SetVisibility (visibility);
			}
		}

		main_dog.SetEnabled (visibility);
		foreach (Character dog in dogs) {
			dog.SetEnabled(visibility);
		}

		if (visibility) {
			foreach (Territory _territory in territories) {
				_territory.SetValidAvailableArea ();
			}
		}
	}

	/// <summary>
	/// Furniture and dogs are hidden and touch is ignored while the wagon and any window or upper
	/// wagon territories play their first appearance.
	/// </summary>
	private void AppearanceWagon() {
		SetVisibilityFurniture (false);
		tm.SetMode (TouchManager.Ignore);
		
		((TerritoryWagon)GetTerritory (Territory.Type.Wagon)).SetFirstAppearance ();
		TerritoryWagon wagon_other = (TerritoryWagon)GetTerritory (Territory.Type.WagonWindow);
		if (wagon_other != null) { 
			wagon_other.SetFirstAppearance ();
		}
		wagon_other = (TerritoryWagon)GetTerritory (Territory.Type.WagonUpper);
		if (wagon_other != null) {
			wagon_other.SetFirstAppearance ();
		}
	}

	public Territory GetTerritory(Territory.Type type) {
		return territory_set [(int)type];
	}

	public virtual Territory GetDefaultTerritory() {
		return GetTerritory (Territory.Type.Wagon);
	}

	/// <summary>
	/// target_territory_id is used as a position in the id-sorted territory list, not looked up by
	/// id.
	/// </summary>
	public void AddPostOrderInLayer(int target_territory_id, Territory territory) {
		post_set_territory[target_territory_id].Add(territory);
	}

	/// <summary>
	/// Each territory takes the next free order number and returns the following one. Its post
	/// territories come right after it, and speeches come last so they draw on top.
	/// </summary>
	protected void SetOrderInLayer() {
		int id = base_order_in_layer;
		for (int i = 0; i < territories.Count; ++i) {
			id = territories[i].SetOrderInLayer (id);
			foreach (Territory territory in post_set_territory[i]) {
				id = territory.SetPostOrderInLayer (territories[i], id);
			}
		}
		// Stored before speeches are numbered, so effects that use it share the first speech's
		// number.
		last_order_in_layer = id;
		sort_elapsed_time = 0f;

		bool exist_missing = false;
		foreach (Speech speech in speeches) {
			// A destroyed Unity object compares equal to null here, so speeches whose objects are
			// gone are found this way.
			if (speech == null) {
				exist_missing = true;
			} else {
				id = speech.SetOrderInLayer(id);
			}
		}
		if (exist_missing) {
			Debug.LogWarning ("Missing speech");
			// Walking backwards keeps RemoveAt from shifting entries that are not yet checked.
			for (int i = speeches.Count - 1; i >= 0; i--) {
				if (speeches [i] == null) {
					speeches.RemoveAt (i);
				}
			}
		}
	}
	
	protected void SetPositionZ() {
		z_sort_list.Clear ();
		// Characters get depth in the order of yComper: the first gets -0.01, the next -0.02, and
		// so on, so later entries sit nearer the camera.
		float z_factor = -0.01f;
		
		// 愛犬
		z_sort_list.Add (main_dog);
		z_sort_list.AddRange (dogs);

		// 客
		z_sort_list.AddRange (customers);

		// 設定
		z_sort_list.Sort (new Character.yComper ());
		foreach (Character character in z_sort_list) {
			Transform tran = character.transform;
			Utils.SetPosition (tran, new Vector3 (tran.localPosition.x, tran.localPosition.y, z_factor));
			z_factor += -0.01f;
		}
	}

	public List<Territory> GetTerritoryList() {
		return after_move_territory;
	}

	public static bool IsCurrentWagon(Data.AreaData.eArea area) {
		return instance != null && instance.area == area;
	}

	/// <summary>
	/// In the Villa scene a worker counts if their place is the villa. In the main area the dog
	/// must exist in a state other than None. Elsewhere only an open harvest field whose crop
	/// matches the worker's state counts.
	/// </summary>
	public static bool IsCurrent(Data.AreaData.eArea area, int worker_id) {
		if (instance.scene_type == SceneType.Villa) {
			return instance.data.worker [worker_id].place == Data.ePlace.VILLA_AREA;
		} else {
			if (instance.data.main_area == area) {
				Character head = instance._getCharacter (Character.Type.Dog, worker_id);
				return head != null && head.state != Character.State.None;
			} else {
				Field field = UI.GetField ();
				if (field != null && field.type >= Field.Type.HarvestStrawberry && field.type <= Field.Type.HarvestFish) {
					ParttimeManager.eState state = instance.data.worker [worker_id].state;
					return (field.type == Field.Type.HarvestStrawberry && Common.IsHarvestStrawberry (state))
						||	(field.type == Field.Type.HarvestBanana && Common.IsHarvestBanana (state))
						||	(field.type == Field.Type.HarvestGrape  && Common.IsHarvestGrape  (state))
						||	(field.type == Field.Type.HarvestFish   && Common.IsHarvestFish   (state))
						||	(field.type == Field.Type.HarvestMushroom && Common.IsHarvestMushroom (state));
				}
				return false;
			}
		}
	}

	public static void Pause() {
		if (instance != null) {
			instance.running = false;
			// DateTime ticks are kept so Resume can measure wall-clock time rather than game time.
			instance.pause_time = System.DateTime.Now.Ticks;
		}
	}

	public static void Resume() {
		if (instance != null) {
			long now = System.DateTime.Now.Ticks;
			// There are 10,000,000 ticks per second, so a 35.4 second pause yields 35 after
			// integer division.
			int elapsed_seconds = (int)((now - instance.pause_time) / System.TimeSpan.TicksPerSecond);
			// Callbacks run before running is set back to true.
			foreach (UnityAction<int> callback in instance.resume_callback) {
				callback (elapsed_seconds);
			}
			instance.running = true;
		}
	}

	public static void AddResumeCallback(UnityAction<int> callback) {
		instance.resume_callback.Add (callback);
	}

	public static void RemoveResumeCallback(UnityAction<int> callback) {
		instance.resume_callback.Remove (callback);
	}

	/// <summary>
	/// Expects two space-separated numbers; "320 50" becomes a Vector2 of 320 by 50 passed to
	/// UI.SetUIButton.
	/// </summary>
	public void bannerAdLoaded(string str) {
		Utils.Log ("[Shibainu] bannerAdLoaded: " + str);
		string[] sizes = str.Split (' ');
		UI.SetUIButton (new Vector2(float.Parse(sizes[0]), float.Parse(sizes[1])));
	}

	void OnApplicationQuit() { 
		Utils.Log ("[QUIT]");

		// The system time is stored before saving so the next launch can measure how long the app
		// was closed.
		data.SetSystemTime ();
		data.Save ();
	}

	/// <summary>
	/// Static, so it is true only for the first Init of the process; Init clears it at the end.
	/// </summary>
	private static bool first_time = true;
	void OnApplicationPause(bool pauseStatus) {
		if (pauseStatus) {
			Utils.Log ("[PAUSE]");
			data.SetSystemTime ();
			data.Save ();
			restart = false;
			onApplicationPause = true;
		} else {
			// Runs only after a pause was seen and the tutorial milestone reached. A gap bucket of
			// 60 or more reloads the wagon scene, whose Init replays the stored diff_time.
			if (Tutorial.IsAchieved (Data.MissionData.CategoryType.Lifework, 2) && onApplicationPause) {
				diff_time = GetDifftime ();
				Utils.Log ("[PLAY] 差分" + diff_time);
				if (diff_time >= 60) {
					tm.SetMode (TouchManager.Ignore);
					Loading.Next (Loading.Scene.Wagon, (int)(data.main_area));
				}

				onApplicationPause = false;
			}
		}
	}
	//復活
	private void ReStartApplication(int time) {
		// Remains true until RestoreWagonCharacter clears it, so code called during the replay can
		// check IsRestart.
		restart = true;

		Data.AreaData.eArea eMainArea = data.main_area;
		// main_area is set to NONE for the length of the replay and restored afterwards. Each loop
		// step runs one customer, crepe and part-timer check, so a time of 60 runs 60 steps.
		data.main_area = Data.AreaData.eArea.NONE;
		for (int i = 0; i < time; i++) {
			customer_mg.CheckCusotmerReg ();
			parttime_mg.CrepeMonitoring ();
			parttime_mg.CheckParttimerReg ();
		}
		for (int i = 0; i < 5; i++) {
			if (data.store_data [i].reg == 1) {
				ParttimeManager.GetStockSales ((Data.AreaData.eArea)i);
			}
		}
		data.main_area = eMainArea;

	}

	private void RestoreWagonCharacter() {
		customer_mg.RestoreCustomerFromList ();
		parttime_mg.RestoreWorkerFromState ();
		restart = false;
	}

	private void WorkerWagonStart() {
		parttime_mg.SetAllWorkerStateNone (data.main_area);
		parttime_mg.RemoveKitchenAllWorker (data.main_area);
	}

	public static bool IsRestart() {
		return restart;
	}

	public static bool IsRunning() {
		return instance != null && instance.running;
	}

	/// <summary>
	/// Turns the saved gap into a replay count: below 60 gives 0, 60 to 599 gives 60, 600 to 3599
	/// gives 180, and anything larger gives 300. A gap of 200 therefore yields 60 steps.
	/// </summary>
	private int GetDifftime() {
		int realTimeDiff = data.GetSystemDiffTime ();
		if (realTimeDiff < 60) {
			realTimeDiff = 0; //1分未満
		} else if (realTimeDiff >= 60 && realTimeDiff < 600) {
			realTimeDiff = 60;	//１時間
		} else if (realTimeDiff >= 600 && realTimeDiff < 3600) {
			realTimeDiff = 180; //３時間
		} else {
			realTimeDiff = 300;	//5時間
		}
		return realTimeDiff;
	}

	/// <summary>
	/// Does nothing while a box already exists. A new box is set up as furniture in the given
	/// territory, and a 60-second removal routine starts, replacing any earlier one.
	/// </summary>
	public void SetPresentBox(Vector2 pos, Territory territory) {
		if (present == null) {
			present = Utils.Load ("Prefab/Common/PresentBox", this.transform).GetComponent<Furniture> ();
			Utils.SetPosition (present.transform, pos);
			present.Init (this, present.type, present.id);
			present.SetSortList ();
			present.SetRegion (true);
			present.SetTerritory (territory);
			present.SetRegionEnabled (true);
			present.SelectMaterial ();
			TouchEvent touch = present.transform.Find ("touch").GetComponent<TouchEvent>();
			present.touch = touch;
			// Tapping the box removes it and opens the coin prompt.
			touch.ClickUp.AddListener (() => {
				TouchPresentBox ();
			});

			if (present_routine != null) {
				StopCoroutine (present_routine);
			}
			present_routine = StartCoroutine (RemovePresentBox ());
		}
	}

	private void TouchPresentBox() {
		DestroyPresentBox ();
		if (present_routine != null) {
			StopCoroutine (present_routine);
		}

		// The reward is reset to 200 and raised by 100 for each store whose reg is 1; three such
		// stores give 500.
		PresentCoin = 200;
		for (int i = 0; i < data.store_data.Length; i++) {
			if (data.store_data [i].reg == 1) {
				PresentCoin = PresentCoin + 100;
			}
		}
		prompt = new Common.UICoinPresent (this, PresentCoin);
		// The manager stays paused until CoinVideoOK or CoinVideoCancel calls Resume.
		Pause ();
	}

	private void DestroyPresentBox() {
		if (present != null) {
			present.Destroy ();
			present = null;
		}
	}

	public bool HasPresentBox() {
		return present != null;
	}

	private IEnumerator RemovePresentBox() {
		const float PresentBoxLifetimeSeconds = 60f;
		yield return new WaitForSeconds (PresentBoxLifetimeSeconds);

		// If the box was already tapped, present is null and this only clears the routine handle.
		DestroyPresentBox ();

		present_routine = null;
	}

	/// <summary>
	/// Closes the prompt and plays the reward video. Coins are added only in the success callback,
	/// and both outcomes reload a video.
	/// </summary>
	public void CoinVideoOK() {
		Resume ();
		if (prompt != null) {
			prompt.Remove (this);
		}

		AdManager.PlayVideo (PlayedCoinVideo, PlayCoinVideoFailed);
	}

	public void CoinVideoCancel() {
		Resume ();
		if (prompt != null) {
			prompt.Remove (this);
		}
	}

	/// <summary>
	/// Static, so the amount shown in the prompt is still set when the video-played callback adds
	/// it.
	/// </summary>
	private static int PresentCoin = 200;
	private void PlayedCoinVideo() {
		main_dog.SetThanksSpeech ();

		data.SetCoinCount (data.coin + PresentCoin);
		data.Save ();

		// The coin effect starts at the main dog and uses last_order_in_layer so it draws above
		// the sorted scene. Its finish callback reports the same amount to the coin UI.
		Effect effect = Effect.Coin (PresentCoin, 10, (Vector2)main_dog.transform.localPosition, UI.GetUICoin (), Color.white);
		effect.SetLayer (LayerMask.NameToLayer ("Default"));
		effect.SetOrderInLayer (last_order_in_layer);
		effect.AddFinishCallback (() => UICoin.FinishedEffectCoin(PresentCoin));

		AdManager.LoadVideo ();
	}

	private void PlayCoinVideoFailed() {
		Utils.Log ("Coin PlayVideoFailed");
		AdManager.LoadVideo ();
	}

	public void AddSpeech(Speech speech) {
		speeches.Add (speech);
	}

	public void RemoveSpeech(Speech speech) {
		speeches.Remove (speech);
	}

	/// <summary>
	/// Only Shower and Bed pieces are recorded; other types are ignored.
	/// </summary>
	public void SetRequiredFurniture(Furniture furniture) {
		if (furniture.type == Furniture.Type.Shower) {
			required_shower = furniture;
		} else if (furniture.type == Furniture.Type.Bed) {
			required_bed = furniture;
		}
	}

	public Furniture RequiredFurniture(Furniture.Type type) {
		return type == Furniture.Type.Shower ? required_shower : type == Furniture.Type.Bed ? required_bed : null;
	}

	/// <summary>
	/// Checks run in order: during the opening or the help screen the app quits, and while loading
	/// nothing happens. Otherwise the first open dialog, makeover or status panel found is closed
	/// and the method returns. The app quits only when none of these is open.
	/// </summary>
	private void _backKey() {

		ButtonObject button = null;
		Field field = UI.GetField ();
		
		if (data.opening == 0) {
			Application.Quit ();
			return;
		}
		if (Loading.IsHelpShow ()) {
			Application.Quit ();
			return;
		}
		if (Loading.state != Loading.State.None) {
			return;
		}
		
		if (FurnitureController.IsMakeover ()) {
			FurnitureController bottom_contentns = UI.GetBottomContents ();
			button = bottom_contentns.transform.Find ("b_back").GetComponent<ButtonObject> ();

			UI.PushedMakeoverFinished (button);
			return;
		}
		
		if (field != null && field.type == Field.Type.Map) {
			FieldMap map = field.GetComponent<FieldMap> ();
			if (map.area_prompt != null) {
				// While the area prompt's price object is hidden, back does nothing.
				if (!map.area_prompt.price_obj.activeSelf) {
					return;
				}
				map.CancelNextArea ();
				return;
			} else if (map.development_info != null) {
				map.development_info.Remove (); 
				map.development_info = null;
				return;
			}
		}
		
		if (field != null && field.type == Field.Type.Jobs) {
			FieldJobs jobs = field.GetComponent<FieldJobs> ();
			if (jobs.jobs_plus != null) {
				jobs.jobs_plus.Close (false);
				return;
			} else if (jobs.main_change != null) {
				jobs.main_change.Close (false);
				return;
			}
		}
		
		if (field != null && field.type == Field.Type.Shop) {
			FieldShop shop = field.GetComponent<FieldShop> ();
			if (shop.sales != null) {
				button = shop.sales.cancel.GetComponent<ButtonObject> ();
				UI.PushedCancelSales (button);
				return;
			} else if (shop.express_video != null) {
				button = shop.express_video.close.GetComponent<ButtonObject> ();
				UI.PushedCloseDeliveryVideo (button);
				return;
			}
		}
		
		if (field != null && field.type == Field.Type.Furniture) {
			FieldFurniture furniture = field.GetComponent<FieldFurniture> ();
			// While a box, sales or delivery view is open, back is ignored instead of closing it.
			if (furniture.IsBoxShow ()) {
				return;
			}
			if (furniture.IsSalesShow ()) {
				return;
			}
			if (furniture.IsDeliveryShow ()) {
				return;
			}
			
		}

		if (field != null && field.type == Field.Type.Clothes) {
			FieldClothes clothes = field.GetComponent<FieldClothes> ();
			if (clothes.IsBoxShow ()) {
				return;
			}
			if (clothes.IsSalesShow ()) {
				return;
			}
			if (clothes.IsDeliveryShow ()) {
				return;
			}
			
		}

		if (field != null && field.type == Field.Type.Setting) { 
			FieldSettings setting = field.GetComponent<FieldSettings> (); 
			if (setting.detail != null) {
				setting.PushedClosed ();
				return; 
			}
		}
		
		if (UIMission.IsCompleteRemove ()) {
			return;
		}
		
		// A pending screen touch event keeps back from acting.
		if (tm.IsExecuteScreenTouchEvent ()) {
			return;
		}
		if (UI.CurrentUIBottomContents () == UIBottomContents.Type.MainStatus || UI.CurrentUIBottomContents () == UIBottomContents.Type.Status) {
			// ステータスが開いたままだとコントローラが使えないので
			UI.ChgUIBottomContents (UIBottomContents.Type.Controller);
			return;
		}
		Utils.Log ("Quit");
		Application.Quit ();
	}
}
