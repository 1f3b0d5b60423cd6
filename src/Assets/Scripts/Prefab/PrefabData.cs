/*
 * Serves prefab references from a single instance of a Resources prefab whose inspector fields
 * hold them. Init instantiates it once, checks that the bottom-contents array has at least five
 * entries, and keeps it across scene loads while playing; Destroy clears it only outside play
 * mode. Every getter reads the static instance directly, so Init must run first or the getters
 * throw NullReferenceException. Enum-keyed getters cast the enum to an array index, and some
 * switch getters map several keys to one shared prefab.
 */
using UnityEngine;

public class PrefabData : MonoBehaviour {

	private static PrefabData instance = null;

	/// <summary>
	/// Indexed by Field.Type in GetField; the serialized prefab values replace this default size of
	/// 20.
	/// </summary>
	public GameObject[] fields = new GameObject[20];

	public GameObject social_worker = null;
	public GameObject character = null;

	public GameObject clothes_head = null;
	public GameObject clothes_tops = null;
	public GameObject clothes_bottoms = null;
	public GameObject clothes_arm_L = null;
	public GameObject clothes_arm_R = null;
	public GameObject clothes_foot = null;

	public GameObject mannequin_clothes_head = null;
	public GameObject mannequin_clothes_tops = null;
	public GameObject mannequin_clothes_bottoms = null;
	public GameObject mannequin_clothes_arm = null;
	public GameObject mannequin_clothes_foot = null;

	public GameObject gauge = null;
	public GameObject gauge_outline = null;
	public GameObject gauge_simple = null;
	public GameObject gauge_timer = null;
	public GameObject rank = null;
	public GameObject exp = null;

	/// <summary>
	/// Indexed by UIBottomContents.Type; Init logs an error when the prefab holds fewer than five.
	/// </summary>
	public GameObject[] ui_bottom_cotents = null;
	public GameObject ui_bottom_food_area = null;
	public GameObject ui_bottom_harvest = null;
	public GameObject food = null;
	public GameObject fridge = null;

	public GameObject plus = null;

	public GameObject busy = null;

	public GameObject trash = null;

	public GameObject text_over = null;

	public GameObject field_furniture_storage = null;
	public GameObject field_furniture_reserved = null;
	public GameObject field_clothes_window = null;
	public GameObject field_clothes_room = null;

	public GameObject select = null;

	public GameObject current_mark = null;

	public GameObject[] crepe_steam = new GameObject[2];

	public GameObject effect_harvest = null;
	/// <summary>
	/// Both arrays are indexed by Data.AreaData.eArea, as is effective_store.
	/// </summary>
	public GameObject[] field_flyers = new GameObject[5];
	public GameObject[] field_cookings = new GameObject[5];

	public GameObject new_mark = null;
	public GameObject scroll_clothes_contents = null;
	public GameObject scroll_furniture_contents = null;
	public GameObject price_card = null;
	public GameObject shop_clothes_root = null;
	public GameObject shop_clothes_head_root = null;
	public GameObject effective_line = null;
	public GameObject[] effective_store = new GameObject[5];
	public GameObject effective_villa = null;
	public GameObject[] setting_details = new GameObject[3];

	public GameObject field_sales = null;

	/// <summary>
	/// Indexed by Data.StoreData.WagonColorParts; palette_button_villa is indexed by
	/// Data.VillaData.ColorParts.
	/// </summary>
	public GameObject[] palette_button = null;
	public GameObject[] palette_button_villa = null;
	public GameObject lock_icon = null;

	public GameObject ui_wagon = null;

	public GameObject gift_crepe = null;
	public GameObject gift_drink = null;

	public GameObject delivery_accept = null;

	public GameObject character_area = null;

	public GameObject character_popup = null;
	public GameObject speech = null;

	public GameObject ui_camera = null;

	public GameObject pin = null;
	public GameObject feels = null;

	public GameObject ui_mission = null;
	public GameObject ui_mission_pickup = null;
	/// <summary>
	/// Indexed by the condition count minus one in UIMissionCondition.
	/// </summary>
	public GameObject[] ui_mission_condition = new GameObject[2];

	public static void Init() {
		// Repeat calls keep the first instance; unlike MaterialData, the getters here do not call
		// Init themselves.
		if(instance == null) {

			GameObject prefab = (GameObject)Resources.Load("Prefab/Data/PrefabData");
			instance = GameObject.Instantiate(prefab).GetComponent<PrefabData>();
			instance.name = prefab.name;

			// Only logs; Init still finishes and keeps the instance.
			if(instance.ui_bottom_cotents.Length < 5) {
				Utils.Error("UIButtomContents prefab Array is out of Range");
			}

			// DontDestroyOnLoad is applied only while playing, which keeps the instance through
			// scene changes; in edit mode, Destroy removes it instead.
			if(Application.isPlaying) {
				DontDestroyOnLoad(instance.gameObject);
			}
		}
	}

	/// <summary>
	/// Acts only outside play mode, using DestroyImmediate as edit mode requires, and resets
	/// instance so the next Init builds it again.
	/// </summary>
	public static void Destroy() {
		if(!Application.isPlaying && instance != null) {
			DestroyImmediate(instance.gameObject);
			instance = null;
		}
	}

	/// <summary>
	/// Getters return the prefab reference held by the instance; nothing is instantiated here.
	/// </summary>
	public static GameObject GetSocialWorker() {
		return instance.social_worker;
	}

	public static GameObject GetCharacter() {
		return instance.character;
	}

	/// <summary>
	/// Parts.BodyMax selects the head prefab, both feet share one foot prefab, each arm has its
	/// own, and any other part returns null.
	/// </summary>
	public static GameObject GetClothes(CharacterParts.Parts clothes) {
		switch(clothes) {
			case CharacterParts.Parts.BodyMax:
				return instance.clothes_head;
			case CharacterParts.Parts.ClothesTops:
				return instance.clothes_tops;
			case CharacterParts.Parts.ClothesBottoms:
				return instance.clothes_bottoms;
			case CharacterParts.Parts.ClothesArm_L:
				return instance.clothes_arm_L;
			case CharacterParts.Parts.ClothesArm_R:
				return instance.clothes_arm_R;
			case CharacterParts.Parts.ClothesFoot_L:
			case CharacterParts.Parts.ClothesFoot_R:
				return instance.clothes_foot;
			default:
				break;
		}
		return null;
	}

	/// <summary>
	/// Same keys as GetClothes, except both arms share one mannequin arm prefab; unmatched parts
	/// return null.
	/// </summary>
	public static GameObject GetMannequinClothes(CharacterParts.Parts clothes) {
		switch(clothes) {
			case CharacterParts.Parts.BodyMax:
				return instance.mannequin_clothes_head;
			case CharacterParts.Parts.ClothesTops:
				return instance.mannequin_clothes_tops;
			case CharacterParts.Parts.ClothesBottoms:
				return instance.mannequin_clothes_bottoms;
			case CharacterParts.Parts.ClothesArm_L:
			case CharacterParts.Parts.ClothesArm_R:
				return instance.mannequin_clothes_arm;
			case CharacterParts.Parts.ClothesFoot_L:
			case CharacterParts.Parts.ClothesFoot_R:
				return instance.mannequin_clothes_foot;
			default:
				break;
		}
		return null;
	}

	/// <summary>
	/// Simple and Timer pick their own prefabs; every other style falls back to the default gauge.
	/// </summary>
	public static GameObject GetGauge(Gauge.Style style) {
		if(style == Gauge.Style.Simple) {
			return instance.gauge_simple;
		} else if(style == Gauge.Style.Timer) {
			return instance.gauge_timer;
		} else {
			return instance.gauge;
		}
	}

	public static GameObject GetGaugeOutline() {
		return instance.gauge_outline;
	}

	public static GameObject GetRank() {
		return instance.rank;
	}

	public static GameObject GetExp() {
		return instance.exp;
	}

	/// <summary>
	/// No range check, so a type at or beyond the prefab array length throws
	/// IndexOutOfRangeException.
	/// </summary>
	public static GameObject GetUIBottomContents(UIBottomContents.Type type) {
		return instance.ui_bottom_cotents[(int)type];
	}

	public static GameObject GetFoodArea() {
		return instance.ui_bottom_food_area;
	}

	public static GameObject GetUIBottomHarvest() {
		return instance.ui_bottom_harvest;
	}

	public static GameObject GetFood() {
		return instance.food;
	}

	public static GameObject GetFridge() {
		return instance.fridge;
	}

	public static GameObject GetPlus() {
		return instance.plus;
	}

	public static GameObject GetBusy() {
		return instance.busy;
	}

	/// <summary>
	/// Casts Field.Type straight to an index, so the prefab array order must follow the enum.
	/// </summary>
	public static GameObject GetField(Field.Type type) {
		return instance.fields[(int)type];
	}

	public static GameObject GetFieldFlyer(Data.AreaData.eArea type) {
		return instance.field_flyers[(int)type];
	}

	public static GameObject GetFieldCooking(Data.AreaData.eArea type) {
		return instance.field_cookings[(int)type];
	}

	/// <summary>
	/// Crepe.Mode indexes the array; the default size holds two modes.
	/// </summary>
	public static GameObject GetCrepeSteam(Crepe.Mode mode) {
		return instance.crepe_steam[(int)mode];
	}

	public static GameObject GetTrash() {
		return instance.trash;
	}

	public static GameObject GetOverText() {
		return instance.text_over;
	}

	public static GameObject GetFieldFurnitureStorage() {
		return instance.field_furniture_storage;
	}

	public static GameObject GetFieldFurnitureReserved() {
		return instance.field_furniture_reserved;
	}

	public static GameObject GetFieldClothesWindow() {
		return instance.field_clothes_window;
	}

	public static GameObject GetFieldClothesRoom() {
		return instance.field_clothes_room;
	}

	public static GameObject GetSelect() {
		return instance.select;
	}

	public static GameObject GetCurrentMark() {
		return instance.current_mark;
	}

	public static GameObject GetEffectHarvest() {
		return instance.effect_harvest;
	}

	public static GameObject GetScrollClothesContents() {
		return instance.scroll_clothes_contents;
	}

	public static GameObject GetScrollFurnitureContents() {
		return instance.scroll_furniture_contents;
	}

	public static GameObject GetPriceCard() {
		return instance.price_card;
	}

	/// <summary>
	/// Head clothes use their own root prefab; every other type shares shop_clothes_root.
	/// </summary>
	public static GameObject GetShopClothesRoot(Clothes.Type type) {
		switch(type) {
		case Clothes.Type.Head:
			return instance.shop_clothes_head_root;
		default:
			return instance.shop_clothes_root;
		}
	}

	public static GameObject GetEffectiveLine() {
		return instance.effective_line;
	}

	/// <summary>
	/// Indexed by eArea like the flyer and cooking getters, with five slots by default.
	/// </summary>
	public static GameObject GetEffectiveStore(Data.AreaData.eArea type) {
		return instance.effective_store[(int)type];
	}

	public static GameObject GetEffectiveVilla() {
		return instance.effective_villa;
	}

	/// <summary>
	/// FieldSettings.DetailType indexes the three-slot default array.
	/// </summary>
	public static GameObject GetSettingDetail(FieldSettings.DetailType type) {
		return instance.setting_details[(int)type];
	}

	public static GameObject GetSales() {
		return instance.field_sales;
	}

	/// <summary>
	/// The overload is chosen by parameter type: wagon colour parts read palette_button, and villa
	/// colour parts read palette_button_villa.
	/// </summary>
	public static GameObject GetPaletteButton(Data.StoreData.WagonColorParts parts) {
		return instance.palette_button[(int)parts];
	}

	public static GameObject GetPaletteButton(Data.VillaData.ColorParts parts) {
		return instance.palette_button_villa[(int)parts];
	}

	public static GameObject GetLockIcon() {
		return instance.lock_icon;
	}

	public static GameObject GetUIWagon() {
		return instance.ui_wagon;
	}

	public static GameObject GetDeliveryAccept() {
		return instance.delivery_accept;
	}

	public static GameObject GetCharacterArea() {
		return instance.character_area;
	}

	public static GameObject GetCharacterPopup() {
		return instance.character_popup;
	}

	public static GameObject GetSpeech() {
		return instance.speech;
	}

	public static GameObject GetUICamera() {
		return instance.ui_camera;
	}

	public static GameObject GetPin() {
		return instance.pin;
	}

	public static GameObject GetFeel() {
		return instance.feels;
	}

	public static GameObject GetGiftCrepe() {
		return instance.gift_crepe;
	}

	public static GameObject UIMission() {
		return instance.ui_mission;
	}

	public static GameObject UIMissionPickup() {
		return instance.ui_mission_pickup;
	}

	/// <summary>
	/// cond_count is one-based: 1 reads slot 0 and 2 reads slot 1, so with the default two-slot
	/// array only 1 and 2 are in range.
	/// </summary>
	public static GameObject UIMissionCondition(int cond_count) {
		return instance.ui_mission_condition[cond_count - 1];
	}

	public static GameObject GetGiftDrink() {
		return instance.gift_drink;
	}

	public static GameObject GetNewMark() {
		return instance.new_mark;
	}
}
