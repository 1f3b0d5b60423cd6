/*
 * Holds the game's whole save state in one component that outlives scene loads, with the nested
 * classes giving the shape of each saved record. Init creates the single instance on a "Data"
 * object. LoadData or LoadPuzzleData then fill its public fields from the XML file by field name,
 * and SetRestrict pulls the loaded values back into range. Save writes every public,
 * non-NonSerialized field back, one XML element each, through a temporary file. In between, the
 * game changes the state through the setters, which reach stores, customers and dogs by index, and
 * many of them clamp their values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// The save data of the game: one instance on the "Data" object, kept across scenes.
/// Every public field is saved as XML in Application.persistentDataPath; the field initializers are a new game.
/// </summary>
public class Data : MonoBehaviour {
	/// <summary>
	/// Save writes to this name plus ".tmp" and then moves it over; GetFilePath puts it under
	/// Application.persistentDataPath.
	/// </summary>
	public const string FileName = "data.xml";

	/// <summary>
	/// NewWorkers builds exactly this many records, and a dog id is an index into worker; index 0
	/// starts as the hired main dog.
	/// </summary>
	public const int WorkerMax = 13;
	/// <summary>
	/// A hired dog's level runs from 1 to this value. tMAX_STATUS has LevelMax + 1 entries, indexed
	/// 0..5. SetDogExp reads tNEED_EXP only at indexes 1 to 4, because it stops once a dog reaches
	/// this level.
	/// </summary>
	public const int LevelMax = 5;
	public const int MotivationMax = 100;
	/// <summary>
	/// Upper bound for coin, applied by SetCoinCount and SetRestrict.
	/// </summary>
	public const int CoinMax = 99999999;
	/// <summary>
	/// Part-timers per store; GetParttimerMax allows one more in a store whose purchased worker is
	/// owned.
	/// </summary>
	public const int ParttimerMax = 3;
	/// <summary>
	/// Each store gets this many customer slots, and a customer_id is an index into
	/// StoreData.customers.
	/// </summary>
	public const int CustomerMax = 40;
	/// <summary>
	/// PlateMax, DrinkMax and DishMax match the plates array, the drink array (and the AreaDrinks
	/// columns) and the fridge dish count that StoreData builds.
	/// </summary>
	public const int PlateMax = 3;
	public const int DrinkMax = 2;
	public const int DishMax = 5;
	/// <summary>
	/// A single fridge dish holds at most this many of one food; Fridge.Add caps at it and Reserved
	/// skips full dishes.
	/// </summary>
	public const int DishCountMax = 9;
	/// <summary>
	/// A basket has this many slots; eFoodType.NONE marks an empty one.
	/// </summary>
	public const int BasketMax = 8;
	/// <summary>
	/// A layout list stops taking new furniture at this size; see RegistFurnitureLayoutData and
	/// IsSetFurniture.
	/// </summary>
	public const int LayoutMax = 50;
	/// <summary>
	/// At most this many boxes wait in a delivery list. A box arrives DeliveryTime seconds (ten
	/// minutes) after its time.
	/// </summary>
	public const int DeliveryMax = 3;
	public const int DeliveryTime = 600;
	/// <summary>
	/// Stock capacity grows with the stock level: level 3 holds 3 * 100 = 300 items in all, with no
	/// single item above 99.
	/// </summary>
	public const int StockPerLevel = 100;
	public const int StockUnitMax = 99;

	// 0 = not hired; the status maximum of each level
	public static readonly int[] tMAX_STATUS = { 100, 100, 120, 140, 170, 200 };
	// bones that take a dog from the level to the next one
	public static readonly int[] tNEED_EXP = { 1, 3, 5, 8, 12 };

	/// <summary>
	/// Indexed by area, not by food, so the order differs from eFoodType: FoodByArea(HARBOR) reads
	/// index 2 and gets FISH, and SPA gets GRAPE.
	/// </summary>
	static readonly eFoodType[] AreaFood = { eFoodType.STRAWBERRY, eFoodType.BANANA, eFoodType.FISH, eFoodType.GRAPE, eFoodType.MUSHROOM };
	// the area whose store gets a fourth place with each bought worker (PANDA, POLAR_BEAR, RED_PANDA)
	static readonly AreaData.eArea[] PurchaseWorkerArea = { AreaData.eArea.COUNTRYSIDE, AreaData.eArea.TOWN, AreaData.eArea.HARBOR };
	/// <summary>
	/// The default color of each WagonColorParts entry; every StoreData clones this array, so a
	/// store's edits never reach the others or the defaults.
	/// </summary>
	static readonly Color[] WagonColor = { new Color(1f, 0.627451f, 0.627451f), Color.white, Color.white, Color.white, new Color(1f, 0.627451f, 0.627451f) };

	/// <summary>
	/// Furniture scroll rows: an item takes its collider width plus ScrollMargin, and a new row
	/// starts when the next item would pass ScrollRowWidth or the row already holds FurnitureRowMax
	/// items.
	/// </summary>
	const float ScrollRowWidth = 1.5f;
	const float ScrollMargin = 0.06f;
	const int FurnitureRowMax = 5;
	const float FurnitureRowHeight = 0.4f;
	/// <summary>
	/// Clothes scroll grid: ClothesRowMax items per row, ClothesColumnWidth apart, rows
	/// ClothesRowHeight apart going down.
	/// </summary>
	const int ClothesRowMax = 4;
	const float ClothesColumnWidth = 0.36f;
	const float ClothesRowHeight = 0.45f;

	/// <summary>
	/// Set once by Init. Static members such as GetStatusMax read through it, so they need Init to
	/// have run first.
	/// </summary>
	private static Data instance = null;

#region Types
	// FOREST_AREA: the part-timers' name for the wagon
	public enum ePlace { NONE = -1, WORK_AREA, VILLA_AREA, FOREST_AREA = WORK_AREA }
	/// <summary>
	/// RICE shares value 0 with STRAWBERRY. MAX (5) sizes the arrays indexed by food, as in
	/// GetFoodCount.
	/// </summary>
	public enum eFoodType { NONE = -1, STRAWBERRY, BANANA, GRAPE, FISH, MUSHROOM, MAX, RICE = STRAWBERRY }
	/// <summary>
	/// Latte shares value 0 with Coke.
	/// </summary>
	public enum DrinkType { None = -1, Coke, Ginger, Grape, Banana, Vanilla, Chocolate, Latte = Coke }
	/// <summary>
	/// None and Max bound the valid range that SystemLang loops over and SetRestrict checks.
	/// </summary>
	public enum eLang { None = -1, English, Japanese, ChineseSimplified, ChineseTraditional, Korean, German, French, Russian, Italian, Spanish, Thai, Max }
	public enum eVillaType { VILLA }
	public enum ShopType { Furniture, Clothes }
	public enum eNEW_PURCHASE_INDEX { PAGE_PURCHASE_SUB }

	public static class AreaData {
		/// <summary>
		/// MAX (5) sizes store_data and the layout stores; NARA shares value 0 with COUNTRYSIDE, so
		/// a wagon scene named "wagon_0" opens COUNTRYSIDE.
		/// </summary>
		public enum eArea { NONE = -1, COUNTRYSIDE, TOWN, HARBOR, SPA, MOUNTAINOUS, MAX, NARA = COUNTRYSIDE }
	}

	public static class CharacterData {
		/// <summary>
		/// MAX (3) sizes Worker.status, indexed by these values.
		/// </summary>
		public enum eStatus { NONE = -1, HUNGER, SLEEPLINESS, CLEANLINESS, MAX }
		public enum eSkillType { COOKING, FLYERS, HARVEST }
	}

	public static class PurchaseData {
		/// <summary>
		/// Indexes the purchase array. PANDA, POLAR_BEAR and LESSER_PANDA must stay consecutive and
		/// in the order of ePurchaseWorker, because GetParttimerMax and SetPurchaseWorkerOnly add
		/// the worker's index to PANDA.
		/// </summary>
		public enum Type { ADS, DONATION_1, DONATION_2, DONATION_3, PANDA, POLAR_BEAR, LESSER_PANDA, MAX }
		public enum ePurchaseWorker { PANDA, POLAR_BEAR, RED_PANDA }
	}

	// the store side (wagon) as opposed to the villa
	public static class MainPlace {
		public const ePlace Facility = ePlace.WORK_AREA;
	}

	/// <summary>
	/// One saved record per dog. A new record has level -1, which GetStatusMaxToLevel clamps to
	/// index 0 of tMAX_STATUS.
	/// </summary>
	public class Worker {
		public int level = -1;
		public int exp;
		public ParttimeManager.eState state = ParttimeManager.eState.NONE;
		public ePlace place = ePlace.NONE;
		/// <summary>
		/// Indexed by CharacterData.eStatus and clamped by AddStatus to the level's maximum.
		/// </summary>
		public int[] status = new int[(int)CharacterData.eStatus.MAX];
		public int motivation;
		/// <summary>
		/// One entry per work, in order cooking, flyers, harvest. -1 means locked; UnlockWorking
		/// writes 1 only over -1, so other values set by SetWorkingAll survive it.
		/// </summary>
		public int[] working = { -1, -1, -1 };
		public int turn_count;
		public float current_count;
		public bool preparing;
		public Clothes.Set clothes = new Clothes.Set();
		/// <summary>
		/// Three saved outfits, indexed by reserved_id in SetReservedClothes.
		/// </summary>
		public Clothes.Set[] reserved_clothes = { new Clothes.Set(), new Clothes.Set(), new Clothes.Set() };
		public List<eFoodType> harvest = new List<eFoodType>();

		/// <summary>
		/// Rebuilds the basket as exactly BasketMax empty slots, whatever its length was before.
		/// </summary>
		public void ClearBasket() {
			harvest.Clear();
			for(int i = 0; i < BasketMax; ++i) {
				harvest.Add(eFoodType.NONE);
			}
		}

		// the works open at the level: cooking from 1, flyers from 2, harvest from 3
		public void UnlockWorking() {
			// For level 2: slot 0 needs level 1 and slot 1 needs level 2, so both open, while
			// harvest needs level 3 and stays -1.
			for(int i = 0; i < working.Length; ++i) {
				if(working[i] == -1 && level >= i + 1) {
					working[i] = 1;
				}
			}
		}
	}

	/// <summary>
	/// One per area: the state of that store's plates, drinks, fridge, customer slots, queues and
	/// wagon colors.
	/// </summary>
	public class StoreData {
		public enum Type { Cooking }
		public enum StorePartColor { Body, Wall, Floor }
		/// <summary>
		/// Indexes color. Inner and Floor share values with Accent_1 and Accent_2.
		/// </summary>
		public enum WagonColorParts { Main, Accent_1, Accent_2, Accent_3, Accent_4, Inner = Accent_1, Floor = Accent_2 }

		public class Crepe {
			/// <summary>
			/// Several nested enums here are all named eState. XmlSerializer needs a distinct XML
			/// type name for each, which these attributes give.
			/// </summary>
			[XmlType("CrepeState")]
			public enum eState { NONE, BAKING, BAKED, COMPLETE, BURNT }
			public eState state;
			public eFoodType food_type = eFoodType.NONE;
			/// <summary>
			/// The end of baking as absolute DateTime ticks. SetBakingTime(30) stores now + 30 *
			/// 10,000,000.
			/// </summary>
			public long limit;

			public void SetState(eState state) {
				this.state = state;
			}
			public void SetBakingTime(int seconds) {
				// Multiplying by the long TicksPerSecond widens seconds to long, so the product
				// does not overflow int.
				limit = DateTime.Now.Ticks + seconds * TimeSpan.TicksPerSecond;
			}
			public long GetLimit() {
				return limit;
			}
		}

		public class Plate {
			public Crepe cook_crepe = new Crepe();
			/// <summary>
			/// Customer and dog ids at this plate; -1 means none. They are written through
			/// SetWaitKitchen and SetUseKitchen.
			/// </summary>
			public int wait_chara = -1;
			public int use_chara = -1;
			public int restart_count;
		}

		public class Drink {
			[XmlType("DrinkState")]
			public enum eState { NONE, POURING, COMPLETE }
			// the two drinks of each store's counter
			static readonly DrinkType[,] AreaDrinks = {
				{ DrinkType.Coke, DrinkType.Ginger },
				{ DrinkType.Grape, DrinkType.Banana },
				{ DrinkType.Vanilla, DrinkType.Chocolate },
				{ DrinkType.None, DrinkType.None },
				{ DrinkType.None, DrinkType.None },
			};
			/// <summary>
			/// Column of AreaDrinks, 0 or 1.
			/// </summary>
			public int id;
			public AreaData.eArea area = AreaData.eArea.NONE;
			public DrinkType type = DrinkType.None;
			public eState state;
			public long limit;

			public Drink() { }
			/// <summary>
			/// Takes the type from the area's row of AreaDrinks, so SPA and MOUNTAINOUS get None
			/// and IsUnlock returns false for them. area must be 0..4 and id 0..1, or the lookup
			/// throws.
			/// </summary>
			public Drink(AreaData.eArea area, int id) {
				this.area = area;
				this.id = id;
				type = AreaDrinks[(int)area, id];
			}

			/// <summary>
			/// Reverse lookup of the row: Banana sits in row 1 and gives TOWN. None gives NONE even
			/// though rows 3 and 4 hold None, because the type check skips it.
			/// </summary>
			public static AreaData.eArea GetArea(DrinkType type) {
				for(int i = 0; i < AreaDrinks.GetLength(0); ++i) {
					for(int j = 0; j < AreaDrinks.GetLength(1); ++j) {
						if(type != DrinkType.None && AreaDrinks[i, j] == type) {
							return (AreaData.eArea)i;
						}
					}
				}
				return AreaData.eArea.NONE;
			}
			public bool IsUnlock() {
				return type != DrinkType.None;
			}
			public void SetState(eState state) {
				this.state = state;
			}
			/// <summary>
			/// Same tick arithmetic as Crepe.SetBakingTime.
			/// </summary>
			public void SetFillupTime(int seconds) {
				limit = DateTime.Now.Ticks + seconds * TimeSpan.TicksPerSecond;
			}
			public long GetLimit() {
				return limit;
			}
		}

		public class Customer {
			[XmlType("CustomerState")]
			public enum eState { NONE, GO_PROCESSION, WAIT_PROCESSION, GO_PURCHASE_1, GO_PURCHASE_2, GO_PURCHASE_3, WAIT_PURCHASE_1, WAIT_PURCHASE_2, WAIT_PURCHASE_3, EATING, GO_HOME }
			// the first and last stages the cooking view shows: going to and waiting at the three counters
			public static class State {
				public const eState Cooking = eState.GO_PURCHASE_1;
				public const eState Cooking_Retry = eState.WAIT_PURCHASE_3;
			}
			public int id;
			public Character.Type type = Character.Type.None;
			public Clothes.Set clothes = new Clothes.Set();
			public eState state;
			public eFoodType request_food = eFoodType.NONE;
			public DrinkType request_drink = DrinkType.None;
			/// <summary>
			/// Counted down by DecreaseCustomerActionCount, which stops at 0.
			/// </summary>
			public int turn_count;
		}

		/// <summary>
		/// StoreData(area) fills dishes with DishMax empty dishes; indexes into dishes serve as
		/// dish ids.
		/// </summary>
		public class Fridge {
			public class Dish {
				public eFoodType type = eFoodType.NONE;
				public int count;
				public bool operate;
			}
			public List<Dish> dishes = new List<Dish>();

			// the dish that takes one more of the food: one holding it, else an empty one (-1: none)
			public int Reserved(eFoodType type) {
				int empty = -1;
				for(int i = 0; i < dishes.Count; ++i) {
					if(dishes[i].count > 0 && dishes[i].type == type && dishes[i].count < DishCountMax) {
						return i;
					}
					if(empty == -1 && dishes[i].count == 0) {
						empty = i;
					}
				}
				return empty;
			}
			public void Add(AreaData.eArea area, eFoodType type, int index) {
				// Overwrites the dish's type, so passing an index from Reserved keeps one food per
				// dish; the count stops at DishCountMax.
				dishes[index].type = type;
				dishes[index].count = Mathf.Min(dishes[index].count + 1, DishCountMax);
			}
			public void Del(AreaData.eArea area, int index) {
				// At zero the dish goes back to NONE, so Reserved and GetFoodCount treat it as
				// empty.
				if(--dishes[index].count <= 0) {
					dishes[index].count = 0;
					dishes[index].type = eFoodType.NONE;
				}
			}
			public int[] GetFoodCount() {
				// Totals per food over all dishes, indexed by eFoodType; empty dishes are skipped.
				int[] counts = new int[(int)eFoodType.MAX];
				foreach(Dish dish in dishes) {
					if(dish.type != eFoodType.NONE) {
						counts[(int)dish.type] += dish.count;
					}
				}
				return counts;
			}
		}

		/// <summary>
		/// NewStores and SetRestrict force COUNTRYSIDE's reg to 1. SetStoreReg writes the same
		/// value into first_appearance, which SetStoreFinishedAppearance sets to 0.
		/// </summary>
		public int reg;
		public int first_appearance;
		public int stock_sales;
		/// <summary>
		/// The parameterless Drink objects are replaced by StoreData(area); plates has PlateMax
		/// entries.
		/// </summary>
		public Plate[] plates = { new Plate(), new Plate(), new Plate() };
		public Drink[] drink = { new Drink(), new Drink() };
		public Fridge fridge = new Fridge();
		/// <summary>
		/// Fixed customer slots, indexed by customer_id; ClearCustomerData swaps a slot for a fresh
		/// record.
		/// </summary>
		public List<Customer> customers = new List<Customer>();
		/// <summary>
		/// Dog ids visiting this store. SetRestrict trims it to GetParttimerMax, and
		/// SetWorkMainChange swaps ids in place.
		/// </summary>
		public List<int> visit_parttimer = new List<int>();
		/// <summary>
		/// Customer slot ids per stage. The Delete methods use List.Remove, which drops the first
		/// matching id.
		/// </summary>
		public List<int> wait_customer = new List<int>();
		public List<int> order_customer = new List<int>();
		public List<int> eating_customer = new List<int>();
		/// <summary>
		/// A per-store copy, so SetWagonColor changes only the current store.
		/// </summary>
		public Color[] color = (Color[])WagonColor.Clone();

		/// <summary>
		/// XmlSerializer needs a parameterless constructor; this one leaves the fridge and customer
		/// lists empty for the loaded values to fill.
		/// </summary>
		public StoreData() { }
		/// <summary>
		/// A new game's store: two drinks from AreaDrinks, DishMax empty dishes and CustomerMax
		/// empty customer slots.
		/// </summary>
		public StoreData(AreaData.eArea area) {
			for(int i = 0; i < DrinkMax; ++i) {
				drink[i] = new Drink(area, i);
			}
			for(int i = 0; i < DishMax; ++i) {
				fridge.dishes.Add(new Fridge.Dish());
			}
			for(int i = 0; i < CustomerMax; ++i) {
				customers.Add(new Customer());
			}
		}
	}

	public class VillaData {
		public enum ColorParts { Main, Mat, Roof, Max }
		/// <summary>
		/// Starts at 1; color is indexed by ColorParts, Main to Roof.
		/// </summary>
		public int reg = 1;
		public List<int> visit_list = new List<int>();
		public Color[] color = { Color.white, Color.white, Color.white };
	}

	public class FarmData {
	}

	public class ShopData {
		/// <summary>
		/// ReplaceTime is in seconds (half an hour); a line-up holds at most ProductMax products.
		/// </summary>
		public const int ReplaceTime = 1800;
		public const int ProductMax = 16;

		public class Product {
			/// <summary>
			/// An index of Furniture.Type or of a clothes type, depending on which list holds the
			/// product; SetProductSoldout sets soldout to 1.
			/// </summary>
			public int type;
			public int id;
			public int soldout;
			public Product() { }
			public Product(int type, int id) {
				this.type = type;
				this.id = id;
			}
		}
		public class Products {
			public List<Product> list = new List<Product>();
		}
		public long time;
		/// <summary>
		/// Indexed by ShopType.
		/// </summary>
		public Products[] products = { new Products(), new Products() };

		// a new line-up every half hour (or at once when forced)
		public void Replace(bool force = false) {
			// The early return also needs a non-empty furniture line-up, so a new save or an empty
			// list builds one even inside the half hour. Every rebuild lists all products of every
			// type and resets time to now.
			if(!force && Utils.ReminderTime(time, ReplaceTime) > 0 && products[(int)ShopType.Furniture].list.Count > 0) {
				return;
			}
			time = DateTime.Now.Ticks;
			List<Product> furniture = new List<Product>();
			for(int t = 0; t < (int)Furniture.Type.Max; ++t) {
				for(int i = 0; i < Furniture.MAX[t]; ++i) {
					furniture.Add(new Product(t, i));
				}
			}
			List<Product> clothes = new List<Product>();
			for(int t = 0; t < Clothes.ClothesMax.Length; ++t) {
				for(int i = 0; i < Clothes.ClothesMax[t]; ++i) {
					clothes.Add(new Product(t, i));
				}
			}
			products[(int)ShopType.Furniture].list = Pick(furniture);
			products[(int)ShopType.Clothes].list = Pick(clothes);
		}

		/// <summary>
		/// Draws without repeats: each pick is removed from all, which empties the caller's list.
		/// From 40 products it returns 16 different ones; from 10 it returns all 10 in random
		/// order.
		/// </summary>
		static List<Product> Pick(List<Product> all) {
			List<Product> list = new List<Product>();
			while(list.Count < ProductMax && all.Count > 0) {
				int index = UnityEngine.Random.Range(0, all.Count);
				list.Add(all[index]);
				all.RemoveAt(index);
			}
			return list;
		}
	}

	/// <summary>
	/// Counts per item id of one type; units[type].counts[id].
	/// </summary>
	public class StockUnit {
		public int[] counts = new int[0];
		public StockUnit() { }
		public StockUnit(int max) {
			counts = new int[max];
		}
	}

	public class DeliveryBase {
		/// <summary>
		/// Ticks when the box was ordered; it arrives DeliveryTime seconds later.
		/// </summary>
		public long time;
		public long GetLimit() {
			return time + DeliveryTime * TimeSpan.TicksPerSecond;
		}
	}

	/// <summary>
	/// Shared stock rules: the total over all units stays within level * StockPerLevel, and each
	/// item stays within StockUnitMax.
	/// </summary>
	public class StockBase {
		public int level = 1;
		public int purchase_count;
		public StockUnit[] units = new StockUnit[0];

		protected virtual int LevelLimit { get { return LevelMax; } }

		public int total_count {
			get {
				int total = 0;
				foreach(StockUnit unit in units) {
					foreach(int count in unit.counts) {
						total += count;
					}
				}
				return total;
			}
		}

		public void AddPurchaseCount() {
			++purchase_count;
		}
		/// <summary>
		/// Capped at LevelLimit: 5 for furniture, 4 for clothes.
		/// </summary>
		public void LevelUp() {
			level = Mathf.Min(level + 1, LevelLimit);
		}

		protected static StockUnit[] NewUnits(int[] max) {
			StockUnit[] list = new StockUnit[max.Length];
			for(int i = 0; i < max.Length; ++i) {
				list[i] = new StockUnit(max[i]);
			}
			return list;
		}
		/// <summary>
		/// Rejects negative or too large type and id, so Add and Del ignore them instead of
		/// throwing.
		/// </summary>
		protected bool IsValid(int type, int id) {
			return type >= 0 && type < units.Length && id >= 0 && id < units[type].counts.Length;
		}
		protected bool IsPossible(int type, int id, int count) {
			// At level 2 the cap is 200. With a total of 195, a count of 5 passes and a count of 6
			// fails. An item already at 99 fails with any positive count.
			return IsValid(type, id) && total_count + count <= level * StockPerLevel && units[type].counts[id] + count <= StockUnitMax;
		}
		protected void Add(int type, int id, int count) {
			// Checks bounds only; the capacity rules are applied only when the caller asks
			// IsPossible first.
			if(IsValid(type, id)) {
				units[type].counts[id] += count;
			}
		}
		protected void Del(int type, int id, int count) {
			if(IsValid(type, id)) {
				// Floors at 0 rather than going negative.
				units[type].counts[id] = Mathf.Max(units[type].counts[id] - count, 0);
			}
		}
		// puts the box at the place of its arrival time
		protected static void Sort<T>(List<T> list, int index) where T : DeliveryBase {
			// Only the moved box is placed; the rest must already be in order. Limits [10, 20, 30]
			// with box 0 changed to 25: removing it leaves [20, 30], i stops at 1, giving [20, 25,
			// 30]. Equal limits go after the box they match.
			T box = list[index];
			list.RemoveAt(index);
			int i = 0;
			while(i < list.Count && list[i].GetLimit() <= box.GetLimit()) {
				++i;
			}
			list.Insert(i, box);
		}
	}

	public class FurnitureStock : StockBase {
		[XmlType("FurnitureDeliveryBox")]
		public class DeliveryBox : DeliveryBase {
			public Furniture.Type type = Furniture.Type.None;
			public int id = -1;
			public DeliveryBox() { }
			public DeliveryBox(long time, Furniture.Type type, int id) {
				this.time = time;
				this.type = type;
				this.id = id;
			}
		}
		/// <summary>
		/// Kept in arrival order by SortDeliveryBox; RemoveDeliveryBox takes the front box.
		/// </summary>
		public List<DeliveryBox> delivery_list = new List<DeliveryBox>();

		public FurnitureStock() {
			// One unit per furniture type, sized by Furniture.MAX.
			units = NewUnits(Furniture.MAX);
		}

		public bool IsPossibleAdd(Furniture.Type type, int id, int count = 1) {
			return IsPossible((int)type, id, count);
		}
		public void AddStock(Furniture.Type type, int id, int count = 1) {
			Add((int)type, id, count);
		}
		public void DelStock(Furniture.Type type, int id, int count = 1) {
			Del((int)type, id, count);
		}
		public void SetDeliveryBox(long time, Furniture.Type type, int id) {
			// A fourth box is dropped without notice.
			if(delivery_list.Count < DeliveryMax) {
				delivery_list.Add(new DeliveryBox(time, type, id));
			}
		}
		public void RemoveDeliveryBox() {
			if(delivery_list.Count > 0) {
				delivery_list.RemoveAt(0);
			}
		}
		public void UpdateDeliveryTime(int index, long time) {
			// Changing a time can break the order, so SortDeliveryBox(index) should follow.
			delivery_list[index].time = time;
		}
		public void SortDeliveryBox(int index) {
			Sort(delivery_list, index);
		}
	}

	public class ClothesStock : StockBase {
		[XmlType("ClothesDeliveryBox")]
		public class DeliveryBox : DeliveryBase {
			public Clothes.Set clothes = new Clothes.Set();
			public DeliveryBox() { }
			public DeliveryBox(long time, Clothes.Set clothes) {
				this.time = time;
				// Copies the set, so later edits to the caller's set do not reach the box.
				this.clothes = new Clothes.Set(clothes);
			}
		}
		public List<DeliveryBox> delivery_list = new List<DeliveryBox>();

		/// <summary>
		/// Clothes stock stops at level 4.
		/// </summary>
		protected override int LevelLimit { get { return 4; } }

		public ClothesStock() {
			units = NewUnits(Clothes.ClothesMax);
		}

		public bool IsPossibleAdd(Clothes.Type type, int id) {
			return IsPossible((int)type, id, 1);
		}
		public void AddStock(Clothes.Type type, int id) {
			Add((int)type, id, 1);
		}
		public void AddStock(Clothes.Set clothes) {
			// One of each part; a part whose id fails IsValid, such as a negative one, is skipped.
			Add((int)Clothes.Type.Head, clothes.head, 1);
			Add((int)Clothes.Type.Tops, clothes.tops, 1);
			Add((int)Clothes.Type.Bottoms, clothes.bottoms, 1);
		}
		public void DelStock(Clothes.Type type, int id) {
			Del((int)type, id, 1);
		}
		public void SetDeliveryBox(long time, Clothes.Set clothes) {
			if(delivery_list.Count < DeliveryMax) {
				delivery_list.Add(new DeliveryBox(time, clothes));
			}
		}
		public void RemoveDeliveryBox() {
			if(delivery_list.Count > 0) {
				delivery_list.RemoveAt(0);
			}
		}
		public void UpdateDeliveryTime(int index, long time) {
			delivery_list[index].time = time;
		}
		public void SortDeliveryBox(int index) {
			Sort(delivery_list, index);
		}
	}

	public class MissionData {
		public enum CategoryType { None = -1, AttractCustomers, MakeCrepe, SalesCrepe, Lifework, Earnings, Customers, Jobs, Furniture, Clothes, Store, Max, Pickup = Lifework }
		public enum idJobs { ardisia, citrus }
		/// <summary>
		/// Items per category, one entry for each CategoryType from AttractCustomers to Store;
		/// Pickup shares a value with Lifework.
		/// </summary>
		public static readonly int[] ItemMax = { 1, 3, 1, 3, 3, 2, 2, 4, 4, 4 };

		// 1: achieved, by category and item
		public int[][] achievement = NewAchievement();

		/// <summary>
		/// A jagged array shaped by ItemMax and filled with 0.
		/// </summary>
		public static int[][] NewAchievement() {
			int[][] list = new int[ItemMax.Length][];
			for(int i = 0; i < ItemMax.Length; ++i) {
				list[i] = new int[ItemMax[i]];
			}
			return list;
		}
	}

	public class LayoutInfo {
		/// <summary>
		/// unique_id comes from layout_furniture_data.last_unique_id. reference_unique_id points at
		/// another entry's unique_id, or -1, and is cleared when that entry is removed.
		/// </summary>
		public int unique_id = -1;
		public Furniture.Type type = Furniture.Type.None;
		public int id = -1;
		public Entity.Dir dir = Entity.Dir.None;
		public Vector2 pos;
		public int territory_id = -1;
		public int reference_unique_id = -1;

		public LayoutInfo() { }
		public LayoutInfo(int unique_id, Furniture.Type type, int id, Entity.Dir dir, Vector2 pos, int territory_id, int reference_unique_id) {
			this.unique_id = unique_id;
			this.type = type;
			this.id = id;
			this.dir = dir;
			this.pos = pos;
			this.territory_id = territory_id;
			this.reference_unique_id = reference_unique_id;
		}
	}

	public class LayoutFurnitureData {
		public class Layout {
			public List<LayoutInfo> list = new List<LayoutInfo>();
		}
		/// <summary>
		/// One layout per area, indexed by eArea, plus the villa's.
		/// </summary>
		public Layout[] stores = { new Layout(), new Layout(), new Layout(), new Layout(), new Layout() };
		public Layout villa = new Layout();
		/// <summary>
		/// Only increases, so each new placed furniture gets a fresh id.
		/// </summary>
		public int last_unique_id;
	}

	/// <summary>
	/// Row layout for the shop scrolls, built by CreateScrollData into NonSerialized fields and
	/// never saved.
	/// </summary>
	public class ScrollData {
		public class Contents {
			public int id;
			public float x;
		}
		public class Group {
			public float y;
			public List<Contents> contents = new List<Contents>();
		}
		public List<Group> groups = new List<Group>();
		public int contents_total;
	}

	public class DimensionsMeta {
		public int id;
		public int collider_width;	// 1/100 units

		public DimensionsMeta(int id, Furniture.Dimensions width, Furniture.Dimensions height, float collider_width) {
			this.id = id;
			// A width of 0.354 becomes 35.4 and rounds to 35.
			this.collider_width = (int)Math.Round(collider_width * 100f);
		}
	}

	public class DigData {
		/// <summary>
		/// SetDigTime(true) writes 0 here; otherwise it holds the ticks when the wait started.
		/// </summary>
		public long time;
		public int play_count;
	}

	public class PuzzleData {
		public long time;
		public int ready_flag;
		public int play_count;
	}

	// the scalar values, as exported for analysis
	public class Analysis {
		public int coin;
		public int running_time;
		public int main_id;
		public ePlace main_place;
		public AreaData.eArea main_area;
		public eVillaType main_villa;
		public float bgm_volume;
		public float se_volume;
		public int opening;
		public int ending;
		public int date_popular_food;
		public int total_coin;
		public int total_cusutomer;
		public int tap_dog;
		public int dress_up;
		public int main_change;
		public eLang lang;
		public int interstitial_count;
		public bool interstitial_on;
		public int review;
		public long game_time;
	}
#endregion

#region Saved values
	public int coin;
	public int bone;
	public int total_bone;
	public int running_time;
	/// <summary>
	/// A new game stamps the current ticks at creation; a loaded value replaces it.
	/// </summary>
	public long game_time = DateTime.Now.Ticks;
	/// <summary>
	/// 0 until SetSystemTime runs, and GetSystemDiffTime returns 0 for it.
	/// </summary>
	public long system_time;
	/// <summary>
	/// -1 until SetMainCharaId picks a dog.
	/// </summary>
	public int main_id = -1;
	public ePlace main_place = ePlace.WORK_AREA;
	public AreaData.eArea main_area = AreaData.eArea.COUNTRYSIDE;
	public eVillaType main_villa = eVillaType.VILLA;
	public float bgm_volume = 1f;
	public float se_volume = 1f;
	public int opening;
	public int ending;
	public int date_popular_food;
	public int total_coin;
	public int total_cusutomer;
	public int tap_dog;
	public int dress_up;
	public int main_change;
	/// <summary>
	/// A new game starts in the system language; SetRestrict falls back to it for an out-of-range
	/// saved value.
	/// </summary>
	public eLang lang = SystemLang();
	public int interstitial_count;
	public bool interstitial_on;
	public int review;
	/// <summary>
	/// Indexed by PurchaseData.Type; 1 means bought.
	/// </summary>
	public int[] purchase = new int[(int)PurchaseData.Type.MAX];
	/// <summary>
	/// SetNewFlag clears it to 0.
	/// </summary>
	public int purchase_new = 1;
	public List<Worker> worker = NewWorkers();
	public StoreData[] store_data = NewStores();
	public VillaData villa_data = new VillaData();
	public FarmData farm_data = new FarmData();
	public ShopData shop_data = new ShopData();
	public FurnitureStock furniture_stock = new FurnitureStock();
	public ClothesStock clothes_stock = new ClothesStock();
	public MissionData missioin_data = new MissionData();
	public LayoutFurnitureData layout_furniture_data = new LayoutFurnitureData();
	public DigData dig_data = new DigData();
	public PuzzleData puzzle_data = new PuzzleData();
#endregion

	// set by SetDogExp when the dog went up a level
	[NonSerialized] public bool level_up;
	/// <summary>
	/// Built by CreateScrollData and indexed by type; empty until it runs.
	/// </summary>
	[NonSerialized] public ScrollData[] furniture_scroll_data = new ScrollData[0];
	[NonSerialized] public ScrollData[] clothes_scroll_data = new ScrollData[0];

	public bool no_ads { get { return purchase[(int)PurchaseData.Type.ADS] == 1; } }

	/// <summary>
	/// Every dog gets an empty basket, but only dog 0 is hired: level 1, in the store, full
	/// motivation, all three works, and each status at tMAX_STATUS[1] = 100.
	/// </summary>
	static List<Worker> NewWorkers() {
		List<Worker> list = new List<Worker>();
		for(int i = 0; i < WorkerMax; ++i) {
			Worker w = new Worker();
			w.ClearBasket();
			list.Add(w);
		}
		// the first main dog
		Worker main = list[0];
		main.level = 1;
		main.place = ePlace.WORK_AREA;
		main.motivation = MotivationMax;
		main.working = new int[] { 1, 1, 1 };
		for(int i = 0; i < main.status.Length; ++i) {
			main.status[i] = tMAX_STATUS[main.level];
		}
		return list;
	}

	/// <summary>
	/// One store per area, with COUNTRYSIDE marked by reg and first_appearance.
	/// </summary>
	static StoreData[] NewStores() {
		StoreData[] list = new StoreData[(int)AreaData.eArea.MAX];
		for(int i = 0; i < list.Length; ++i) {
			list[i] = new StoreData((AreaData.eArea)i);
		}
		list[(int)AreaData.eArea.COUNTRYSIDE].reg = 1;
		list[(int)AreaData.eArea.COUNTRYSIDE].first_appearance = 1;
		return list;
	}

	// the language of the system if the game has it, else English
	static eLang SystemLang() {
		CultureInfo culture = CultureInfo.CurrentUICulture;
		// Starts at English (0), not None. The first language whose code matches the full culture
		// name or the two-letter code, ignoring case, wins.
		for(eLang lang = 0; lang < eLang.Max; ++lang) {
			string name = Converter.LangStr(lang);
			if(string.Compare(name, culture.Name, true) == 0 || string.Compare(name, culture.TwoLetterISOLanguageName, true) == 0) {
				return lang;
			}
		}
		return eLang.English;
	}

#region Init, load and save
	/// <summary>
	/// Later calls return the same component. DontDestroyOnLoad keeps it through scene loads, and
	/// its fields hold the new-game values until LoadData.
	/// </summary>
	public static Data Init() {
		if(instance == null) {
			GameObject obj = new GameObject("Data");
			instance = obj.AddComponent<Data>();
			DontDestroyOnLoad(obj);
		}
		return instance;
	}

	public static bool IsInitialized() {
		return instance != null;
	}

	public static string GetFilePath() {
		return Path.Combine(Application.persistentDataPath, FileName);
	}

	static IEnumerable<FieldInfo> SavedFields() {
		// DeclaredOnly keeps out the public fields of the MonoBehaviour base types. Properties
		// such as no_ads are not fields and are never saved.
		foreach(FieldInfo field in typeof(Data).GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)) {
			if(!field.IsNotSerialized) {
				yield return field;
			}
		}
	}

	// without a save file the values stay those of a new game
	public void LoadData() {
		Read(null);
	}

	/// <summary>
	/// Reads only the puzzle_data element and leaves every other field as it is.
	/// </summary>
	public void LoadPuzzleData() {
		Read("puzzle_data");
	}

	void Read(string only) {
		string path = GetFilePath();
		if(!File.Exists(path)) {
			return;
		}
		XmlDocument doc = new XmlDocument();
		doc.Load(path);
		foreach(XmlNode node in doc.DocumentElement.ChildNodes) {
			XmlElement element = node as XmlElement;
			// Elements without a child and elements with no matching public field are skipped, so
			// fields missing from the file keep their current values.
			if(element == null || element.FirstChild == null || (only != null && element.GetAttribute("name") != only)) {
				continue;
			}
			FieldInfo field = typeof(Data).GetField(element.GetAttribute("name"), BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			if(field != null && !field.IsNotSerialized) {
				// Each field's value is the element's first child, read by an XmlSerializer for
				// the field's type; this is the layout Save writes.
				field.SetValue(this, new XmlSerializer(field.FieldType).Deserialize(new XmlNodeReader(element.FirstChild)));
			}
		}
	}

	public void Save() {
		string path = GetFilePath();
		// The empty namespace mapping keeps the xsi and xsd declarations out of each field's XML.
		Directory.CreateDirectory(Application.persistentDataPath);
		XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
		ns.Add(string.Empty, string.Empty);
		XmlWriterSettings settings = new XmlWriterSettings();
		settings.Indent = true;
		// The file is a Data root with one "field" element per saved field, named by a name
		// attribute; Read matches fields by that attribute.
		using(XmlWriter writer = XmlWriter.Create(path + ".tmp", settings)) {
			writer.WriteStartElement("Data");
			foreach(FieldInfo field in SavedFields()) {
				writer.WriteStartElement("field");
				writer.WriteAttributeString("name", field.Name);
				new XmlSerializer(field.FieldType).Serialize(writer, field.GetValue(this), ns);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}
		// Overwrites data.xml only after the temporary file is complete, so an interrupted write
		// leaves the previous save in place.
		File.Move(path + ".tmp", path, true);
	}

	// keeps the loaded values within the limits the game relies on
	public void SetRestrict() {
		coin = Mathf.Clamp(coin, 0, CoinMax);
		bone = Mathf.Max(bone, 0);
		bgm_volume = Mathf.Clamp01(bgm_volume);
		se_volume = Mathf.Clamp01(se_volume);
		if(lang <= eLang.None || lang >= eLang.Max) {
			lang = SystemLang();
		}
		if(main_place == ePlace.NONE) {
			main_place = ePlace.WORK_AREA;
		}
		if(main_area <= AreaData.eArea.NONE || main_area >= AreaData.eArea.MAX) {
			main_area = AreaData.eArea.COUNTRYSIDE;
		}
		// COUNTRYSIDE's reg is 1 in every loaded save.
		store_data[(int)AreaData.eArea.COUNTRYSIDE].reg = 1;
		for(int i = 0; i < worker.Count; ++i) {
			Worker w = worker[i];
			// -1 stays possible for dogs not hired; each status is then clamped to that level's
			// maximum.
			w.level = Mathf.Clamp(w.level, -1, LevelMax);
			w.motivation = Mathf.Clamp(w.motivation, 0, MotivationMax);
			for(int j = 0; j < w.status.Length; ++j) {
				w.status[j] = Mathf.Clamp(w.status[j], 0, GetStatusMaxToLevel(w.level));
			}
			// Pads short baskets up to BasketMax; longer ones are kept.
			while(w.harvest.Count < BasketMax) {
				w.harvest.Add(eFoodType.NONE);
			}
		}
		for(int i = 0; i < store_data.Length; ++i) {
			List<int> visit = store_data[i].visit_parttimer;
			// Drops ids from the end until the list fits, freeing each dropped dog: with no
			// purchase and 4 ids, the last id is removed and its place becomes NONE.
			while(visit.Count > GetParttimerMax((AreaData.eArea)i)) {
				worker[visit[visit.Count - 1]].place = ePlace.NONE;
				visit.RemoveAt(visit.Count - 1);
			}
		}
	}

	public void CreateScrollData() {
		List<List<DimensionsMeta>> dimensions = FurnitureData.GetDimensionsList();
		furniture_scroll_data = new ScrollData[dimensions.Count];
		for(int t = 0; t < dimensions.Count; ++t) {
			ScrollData scroll = new ScrollData();
			ScrollData.Group group = null;
			float x = 0f;
			foreach(DimensionsMeta meta in dimensions[t]) {
				// With margin 0.06, items 0.5 wide take 0.56 each: centers fall at 0.28 and 0.84,
				// and a third item would reach 1.68 > 1.5, so it opens the next row.
				float width = meta.collider_width / 100f + ScrollMargin;
				if(group == null || group.contents.Count >= FurnitureRowMax || x + width > ScrollRowWidth) {
					group = AddGroup(scroll, FurnitureRowHeight);
					x = 0f;
				}
				AddContents(scroll, group, meta.id, x + width / 2f);
				x += width;
			}
			furniture_scroll_data[t] = scroll;
		}
		clothes_scroll_data = new ScrollData[Clothes.ClothesMax.Length];
		for(int t = 0; t < clothes_scroll_data.Length; ++t) {
			ScrollData scroll = new ScrollData();
			ScrollData.Group group = null;
			for(int id = 0; id < Clothes.ClothesMax[t]; ++id) {
				// Four ids per row: id 5 goes in row 1 (y = -0.45) at x = 1 * 0.36.
				if(id % ClothesRowMax == 0) {
					group = AddGroup(scroll, ClothesRowHeight);
				}
				AddContents(scroll, group, id, (id % ClothesRowMax) * ClothesColumnWidth);
			}
			clothes_scroll_data[t] = scroll;
		}
	}

	static ScrollData.Group AddGroup(ScrollData scroll, float height) {
		ScrollData.Group group = new ScrollData.Group();
		// Rows go downward: the third row of a furniture scroll gets y = -2 * 0.4 = -0.8.
		group.y = -scroll.groups.Count * height;
		scroll.groups.Add(group);
		return group;
	}

	static void AddContents(ScrollData scroll, ScrollData.Group group, int id, float x) {
		ScrollData.Contents contents = new ScrollData.Contents();
		contents.id = id;
		contents.x = x;
		group.contents.Add(contents);
		// contents_total counts items over all rows.
		++scroll.contents_total;
	}
#endregion

#region Getters
	public static int GetStatusMax(int id) {
		// Needs Init to have run, and reads the dog's level at the time of the call.
		return GetStatusMaxToLevel(instance.worker[id].level);
	}

	public static int GetStatusMaxToLevel(int level) {
		// Level -1 maps to index 0 (100) and a level above 5 maps to 5 (200).
		return tMAX_STATUS[Mathf.Clamp(level, 0, LevelMax)];
	}

	// the language of the texts that exist in every language set (Japanese, else English)
	public static eLang ConvertLang(eLang lang) {
		return lang == eLang.Japanese ? eLang.Japanese : eLang.English;
	}

	public eLang Lang() {
		return lang;
	}

	public eFoodType FoodByArea(AreaData.eArea area) {
		return AreaFood[(int)area];
	}

	public int GetParttimerMax(AreaData.eArea area) {
		for(int i = 0; i < PurchaseWorkerArea.Length; ++i) {
			// TOWN with POLAR_BEAR bought: i = 1 matches and purchase[PANDA + 1] is 1, so the
			// store allows 4.
			if(PurchaseWorkerArea[i] == area && purchase[(int)PurchaseData.Type.PANDA + i] == 1) {
				return ParttimerMax + 1;
			}
		}
		return ParttimerMax;
	}

	public int MissionAchievement(MissionData.CategoryType category_id, int item_id) {
		// Throws on a category or item outside ItemMax.
		return missioin_data.achievement[(int)category_id][item_id];
	}

	// seconds since SetSystemTime
	public int GetSystemDiffTime() {
		if(system_time == 0) {
			return 0;
		}
		// A clock set back before system_time gives 0, not a negative number.
		return (int)Math.Max(0L, (DateTime.Now.Ticks - system_time) / TimeSpan.TicksPerSecond);
	}

	List<LayoutInfo> CurrentLayout() {
		// The villa's list when the main place is the villa, else the list of the store in
		// main_area.
		return main_place == ePlace.VILLA_AREA ? layout_furniture_data.villa.list : layout_furniture_data.stores[(int)main_area].list;
	}

	public LayoutInfo GetFurnitureLayoutData(AreaData.eArea area, int index) {
		List<LayoutInfo> list = layout_furniture_data.stores[(int)area].list;
		// Past the end returns null; a negative index throws.
		return index < list.Count ? list[index] : null;
	}

	public LayoutInfo GetFurnitureLayoutData(int index) {
		List<LayoutInfo> list = layout_furniture_data.villa.list;
		return index < list.Count ? list[index] : null;
	}

	public bool IsSetFurniture() {
		return CurrentLayout().Count < LayoutMax;
	}
#endregion

#region Game
	public void SetCoinCount(int coin) {
		this.coin = Mathf.Clamp(coin, 0, CoinMax);
	}

	public void SetTotalCoin(int coin) {
		// Adds to the total rather than replacing it, as SetTotalCustomer does.
		total_coin += coin;
	}

	public void SetTotalCustomer(int count) {
		total_cusutomer += count;
	}

	public void IncreaseBone(int count) {
		// total_bone keeps every bone earned; DecreaseBone lowers only bone, never below 0.
		bone += count;
		total_bone += count;
	}

	public void DecreaseBone(int count) {
		bone = Mathf.Max(bone - count, 0);
	}

	public void SetRunningTime(int time) {
		running_time = time;
	}

	public void SetSystemTime() {
		system_time = DateTime.Now.Ticks;
	}

	public void SetMainPlace(ePlace place) {
		main_place = place;
	}

	public void SetMainArea(AreaData.eArea area) {
		main_area = area;
	}

	public void SetMainCharaId(int id) {
		main_id = id;
	}

	public void SetMainChange(int main_change) {
		this.main_change = main_change;
	}

	public void SetLang(eLang lang) {
		this.lang = lang;
	}

	public void SetOpening() {
		opening = 1;
	}

	public void SetTapDog() {
		tap_dog = 1;
	}

	public void SetDressUpWorker() {
		dress_up = 1;
	}

	public void SetReview() {
		review = 1;
	}

	public bool SetMissionAchievement(MissionData.CategoryType category_id, int item_id = 0) {
		// True only on the first achievement of the item; later calls change nothing and return
		// false.
		if(MissionAchievement(category_id, item_id) == 1) {
			return false;
		}
		missioin_data.achievement[(int)category_id][item_id] = 1;
		return true;
	}

	public void SetPurchase(int index) {
		purchase[index] = 1;
	}

	public void SetPurchaseWorkerOnly(PurchaseData.ePurchaseWorker purchase_worker) {
		// RED_PANDA is 2, so this sets purchase[PANDA + 2], the LESSER_PANDA entry.
		purchase[(int)PurchaseData.Type.PANDA + (int)purchase_worker] = 1;
	}

	public void SetNewFlag(eNEW_PURCHASE_INDEX index) {
		if(index == eNEW_PURCHASE_INDEX.PAGE_PURCHASE_SUB) {
			purchase_new = 0;
		}
	}

	// an interstitial ad after every "limit" games, without the ad removal
	public void InterstitialCount(int limit) {
		// Cleared on every call, so interstitial_on is true only right after the call that reaches
		// the limit. With limit 3 the counts go 1, 2, then 3 resets to 0 and sets it; with ads
		// removed it stays false and the count does not move.
		interstitial_on = false;
		if(no_ads) {
			return;
		}
		if(++interstitial_count >= limit) {
			interstitial_count = 0;
			interstitial_on = true;
		}
	}

	public void InterstitialCountReset() {
		interstitial_count = 0;
		interstitial_on = false;
	}

	public void SetProductSoldout(ShopType type, int product_id) {
		shop_data.products[(int)type].list[product_id].soldout = 1;
	}

	public void SetDigPlayCount() {
		++dig_data.play_count;
	}

	// ready: the wait is over at once; else the wait starts now
	public void SetDigTime(bool ready) {
		dig_data.time = ready ? 0 : DateTime.Now.Ticks;
	}

	public void SetPuzzlePlayCount() {
		++puzzle_data.play_count;
	}

	public void SetPuzzleReady(int ready_flag) {
		puzzle_data.ready_flag = ready_flag;
	}

	public void WaitStartTime() {
		// Also clears ready_flag, so the wait starts over.
		puzzle_data.time = DateTime.Now.Ticks;
		puzzle_data.ready_flag = 0;
	}
#endregion

#region Stores
	public void SetStoreReg(AreaData.eArea area, int reg) {
		// Both fields get the same value.
		store_data[(int)area].reg = reg;
		store_data[(int)area].first_appearance = reg;
	}

	public void SetStoreFinishedAppearance(AreaData.eArea area) {
		store_data[(int)area].first_appearance = 0;
	}

	public void SetStockSales(AreaData.eArea area, int sales) {
		store_data[(int)area].stock_sales = sales;
	}

	public void SetWagonColor(List<Color> colors) {
		// Writes the store of main_area, one part per color. More than five colors throws.
		for(int i = 0; i < colors.Count; ++i) {
			store_data[(int)main_area].color[i] = colors[i];
		}
	}

	public void SetVillaColor(List<Color> colors) {
		for(int i = 0; i < colors.Count; ++i) {
			villa_data.color[i] = colors[i];
		}
	}

	public void SetUseKitchen(int area, int kitchen_id, int chara_id) {
		// Kitchen ids outside the plates are ignored; the area is not checked.
		if(kitchen_id >= 0 && kitchen_id < PlateMax) {
			store_data[area].plates[kitchen_id].use_chara = chara_id;
		}
	}

	public void SetWaitKitchen(int area, int customer_id, int kitchen_id) {
		if(kitchen_id >= 0 && kitchen_id < PlateMax) {
			store_data[area].plates[kitchen_id].wait_chara = customer_id;
		}
	}

	public void SetCrepeState(int area, int plate_id, StoreData.Crepe.eState state) {
		// No range check: a wrong area or plate throws.
		store_data[area].plates[plate_id].cook_crepe.state = state;
	}

	public void SetCrepeTopping(int area, int plate_id, eFoodType food_type) {
		store_data[area].plates[plate_id].cook_crepe.food_type = food_type;
	}

	public void RegistFurnitureLayoutData(Furniture furniture) {
		List<LayoutInfo> list = CurrentLayout();
		// The first registration draws a new id and writes it back onto the furniture: with
		// last_unique_id 7, it gets 8.
		if(furniture.unique_id == -1) {
			furniture.unique_id = ++layout_furniture_data.last_unique_id;
		}
		LayoutInfo layout = new LayoutInfo(furniture.unique_id, furniture.type, furniture.id, furniture.dir, furniture.transform.localPosition, furniture.territory.id, furniture.reference_unique_id);
		int index = list.FindIndex(a => a.unique_id == furniture.unique_id);
		// An entry with the same id is replaced in place. A new one is added only below LayoutMax;
		// when the list is full it is not stored, though its id is already used.
		if(index != -1) {
			list[index] = layout;
		}
		else if(list.Count < LayoutMax) {
			list.Add(layout);
		}
	}

	public void RemoveFurnitureLayoutData(int unique_id) {
		List<LayoutInfo> list = CurrentLayout();
		// Removes the entry, then clears every reference to it, so no entry points at a removed
		// id.
		list.RemoveAll(a => a.unique_id == unique_id);
		foreach(LayoutInfo layout in list) {
			if(layout.reference_unique_id == unique_id) {
				layout.reference_unique_id = -1;
			}
		}
	}
#endregion

#region Customers
	StoreData.Customer GetCustomer(AreaData.eArea area, int customer_id) {
		// Throws for an index outside the customer slots.
		return store_data[(int)area].customers[customer_id];
	}

	public void SetCustomerType(AreaData.eArea area, int customer_id, Character.Type type) {
		GetCustomer(area, customer_id).type = type;
	}

	public void SetCustomerId(AreaData.eArea area, int customer_id, int id) {
		GetCustomer(area, customer_id).id = id;
	}

	public void SetCustomerClothes(AreaData.eArea area, int customer_id, Clothes.Set clothes) {
		// Stores a copy of the set.
		GetCustomer(area, customer_id).clothes = new Clothes.Set(clothes);
	}

	public void SetState(AreaData.eArea area, int customer_id, StoreData.Customer.eState state) {
		GetCustomer(area, customer_id).state = state;
	}

	public void SetRequestFood(AreaData.eArea area, int customer_id, eFoodType food) {
		GetCustomer(area, customer_id).request_food = food;
	}

	public void SetRequestDrink(AreaData.eArea area, int customer_id, DrinkType drink) {
		GetCustomer(area, customer_id).request_drink = drink;
	}

	public void ResetCustomerActionCount(AreaData.eArea area, int customer_id, int count) {
		GetCustomer(area, customer_id).turn_count = count;
	}

	public void DecreaseCustomerActionCount(AreaData.eArea area, int customer_id) {
		StoreData.Customer customer = GetCustomer(area, customer_id);
		customer.turn_count = Mathf.Max(customer.turn_count - 1, 0);
	}

	// the place is free for a new customer
	public void ClearCustomerData(AreaData.eArea area, int customer_id) {
		// Replaces the object, so a record fetched earlier is no longer the saved one.
		store_data[(int)area].customers[customer_id] = new StoreData.Customer();
	}

	public void AddWaitCustomer(int area, int customer_id) {
		store_data[area].wait_customer.CheckAdd(customer_id);
	}

	public void DeleteWaitCustomer(int area, int customer_id) {
		store_data[area].wait_customer.Remove(customer_id);
	}

	public void AddOrderCustomer(int area, int customer_id) {
		store_data[area].order_customer.CheckAdd(customer_id);
	}

	public void DeleteOrderCustomer(int area, int customer_id) {
		store_data[area].order_customer.Remove(customer_id);
	}

	public void AddEatingCustomer(int area, int customer_id) {
		store_data[area].eating_customer.CheckAdd(customer_id);
	}

	public void DeleteEatingCustomer(int area, int customer_id) {
		store_data[area].eating_customer.Remove(customer_id);
	}
#endregion

#region Dogs
	public void SetState(int id, ParttimeManager.eState state) {
		worker[id].state = state;
	}

	public void SetWorkPlace(int id, ePlace place) {
		worker[id].place = place;
	}

	public void SetPreparing(int id, bool preparing) {
		worker[id].preparing = preparing;
	}

	public void ResetCharacterActionCount(int id, int count) {
		worker[id].turn_count = count;
	}

	public void DecreaseCharacterActionCount(int id) {
		worker[id].turn_count = Mathf.Max(worker[id].turn_count - 1, 0);
	}

	void AddStatus(int id, CharacterData.eStatus status, int value) {
		int[] list = worker[id].status;
		// The bound depends on the dog's current level, through GetStatusMax.
		list[(int)status] = Mathf.Clamp(list[(int)status] + value, 0, GetStatusMax(id));
	}

	public void AddCharacterHunger(int id, int value) {
		AddStatus(id, CharacterData.eStatus.HUNGER, value);
	}

	public void AddCharacterSleepiness(int id, int value) {
		AddStatus(id, CharacterData.eStatus.SLEEPLINESS, value);
	}

	public void AddCharacterCleanliness(int id, int value) {
		AddStatus(id, CharacterData.eStatus.CLEANLINESS, value);
	}

	public void AddCharacterMotivation(int id, int value) {
		worker[id].motivation = Mathf.Clamp(worker[id].motivation + value, 0, MotivationMax);
	}

	// a newly hired dog: level 1, cooking only
	public void SetLevelAndWorking(int id) {
		Worker w = worker[id];
		w.level = 1;
		w.exp = 0;
		// Clearing before UnlockWorking at level 1 gives { 1, -1, -1 }: cooking only.
		w.working = new int[] { -1, -1, -1 };
		w.UnlockWorking();
	}

	public void SetWorkingAll(int id, int cooking, int flyers, int harvest) {
		worker[id].working = new int[] { cooking, flyers, harvest };
	}

	// a hired dog starts without orders nor basket
	public void SetWorkerOrder(int id) {
		Worker w = worker[id];
		w.state = ParttimeManager.eState.NONE;
		w.turn_count = 0;
		w.current_count = 0f;
		w.ClearBasket();
	}

	public void SetDogExp(int id, int exp) {
		Worker w = worker[id];
		level_up = false;
		// Dogs not hired and dogs at LevelMax get no experience, and level_up stays false.
		if(w.level < 1 || w.level >= LevelMax) {
			return;
		}
		w.exp += exp;
		// Leftover experience carries over. Level 1 with 0 exp gaining 5: 5 >= 3, so exp becomes 2
		// at level 2; 2 < 5, so the loop stops with level_up set.
		while(w.level < LevelMax && w.exp >= tNEED_EXP[w.level]) {
			w.exp -= tNEED_EXP[w.level];
			++w.level;
			level_up = true;
		}
		// Opens any works the new level allows and keeps those already open.
		w.UnlockWorking();
	}

	// the previous main dog takes the place of the new one among the workers
	public void SetWorkMainChange(int prev_main_id) {
		foreach(StoreData store in store_data) {
			// main_id is read as the new main dog, so SetMainCharaId must run before this; each
			// store list gets the previous main's id in the new one's place.
			int index = store.visit_parttimer.IndexOf(main_id);
			if(index != -1) {
				store.visit_parttimer[index] = prev_main_id;
			}
		}
		villa_data.visit_list.Remove(main_id);
		Worker w = worker[prev_main_id];
		// The previous main dog keeps only the works its level unlocks.
		w.working = new int[] { -1, -1, -1 };
		w.UnlockWorking();
		w.preparing = false;
	}

	public void SaveParttimer(List<int>[] parttimers) {
		// Copies each list. A null entry leaves that store's list as it was, and entries beyond
		// the number of stores are ignored.
		for(int i = 0; i < parttimers.Length && i < store_data.Length; ++i) {
			if(parttimers[i] != null) {
				store_data[i].visit_parttimer = new List<int>(parttimers[i]);
			}
		}
	}

	public void AddVillaVisitList(int id) {
		villa_data.visit_list.CheckAdd(id);
	}

	public void RemoveVillaVisitList(int id) {
		villa_data.visit_list.Remove(id);
	}

	public void SetClothes(int id, Clothes.Set clothes) {
		// Stores a copy of the set.
		worker[id].clothes = new Clothes.Set(clothes);
	}

	public void SetClothesHead(int id, int head) {
		// Changes only the head of the current outfit.
		worker[id].clothes.head = head;
	}

	public void SetReservedClothes(int id, int reserved_id, Clothes.Set clothes) {
		worker[id].reserved_clothes[reserved_id] = new Clothes.Set(clothes);
	}

	// into the first empty place of the basket
	public void AddBasket(int id, eFoodType food) {
		// A full basket has no NONE slot, so the food is dropped.
		int index = worker[id].harvest.IndexOf(eFoodType.NONE);
		if(index != -1) {
			worker[id].harvest[index] = food;
		}
	}

	public void RemoveBasket(int id, int index) {
		// Leaves a gap rather than shifting the rest; AddBasket fills the first gap.
		worker[id].harvest[index] = eFoodType.NONE;
	}

	public void ClearBasket(int id) {
		worker[id].ClearBasket();
	}
#endregion
}
