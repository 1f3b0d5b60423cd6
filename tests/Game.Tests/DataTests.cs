/*
 * Exercises the game's save data through xUnit facts, each taking a Data from FieldBuild.Data()
 * and driving it through its setters. Some facts check the object directly. Others call Save and
 * then FieldBuild.Restart(), which yields another Data read from the file at Data.GetFilePath().
 * Together they cover save/load round-trips, clamping of out-of-range values on load, floors and
 * ceilings of counts, shop rotation, dog levelling, furniture layout, puzzle-only loading, and
 * export and import of per-part XML files in an Analysis folder under save_dir.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class DataTests : GameTest
{
	/// <summary>
	/// Builds a Furniture component on a new GameObject with a type, id, fixed left-facing dir,
	/// local position and a Territory of its own carrying territory_id, which is what
	/// RegistFurnitureLayoutData is given in these tests.
	/// </summary>
	static Furniture NewFurniture(Furniture.Type type, int id, Vector2 pos, int territory_id) {
		Furniture furniture = new GameObject("furniture").AddComponent<Furniture>();
		furniture.type = type;
		furniture.id = id;
		furniture.dir = Entity.Dir.Left;
		furniture.transform.localPosition = pos;
		furniture.territory = new GameObject("territory").AddComponent<Territory>();
		furniture.territory.id = territory_id;
		return furniture;
	}

	[Fact]
	public void NewGameChangedSavedAndLoadedComesBackEqual() {
		Data data = FieldBuild.Data();
		// No save file may exist yet, so the later load can only read what this test's Save wrote.
		Assert.False(File.Exists(Data.GetFilePath()));
		Assert.Equal(0, data.coin);
		Assert.Equal(1, data.store_data[0].reg);

		data.SetCoinCount(data.coin + 1200);
		data.IncreaseBone(5);
		data.SetLang(Data.eLang.Japanese);
		data.SetMainCharaId(0);
		data.SetWorkPlace(4, Data.ePlace.NONE);
		data.SetLevelAndWorking(4);
		// Index 0 of the array maps to store 0, as the later visit_parttimer check shows; null
		// entries give the remaining stores no list.
		data.SaveParttimer(new List<int>[] { new List<int> { 4 }, null, null, null, null });
		data.SetClothes(4, new Clothes.Set(2, 3, -1));
		data.AddBasket(4, Data.eFoodType.BANANA);
		data.SetPurchaseWorkerOnly(Data.PurchaseData.ePurchaseWorker.PANDA);
		data.SetStoreReg(Data.AreaData.eArea.TOWN, 1);
		data.SetWagonColor(new List<Color> { new Color(0.2f, 0.4f, 0.6f) });
		data.SetCrepeState(0, 1, Data.StoreData.Crepe.eState.BAKED);
		data.SetCustomerType(Data.AreaData.eArea.COUNTRYSIDE, 2, Character.Type.Dog);
		data.AddWaitCustomer(0, 2);
		Data.StoreData.Fridge fridge = data.store_data[0].fridge;
		fridge.Add(Data.AreaData.eArea.COUNTRYSIDE, Data.eFoodType.STRAWBERRY, fridge.Reserved(Data.eFoodType.STRAWBERRY));
		data.RegistFurnitureLayoutData(NewFurniture(Furniture.Type.Chair, 3, new Vector2(1.5f, -0.25f), 2));
		data.furniture_stock.AddStock(Furniture.Type.Bed, 4, 2);
		// The delivery time comes from the clock, which does not disturb the final comparison
		// because both files are written from the same stored value.
		data.furniture_stock.SetDeliveryBox(DateTime.Now.Ticks, Furniture.Type.Tv, 1);
		data.clothes_stock.AddStock(new Clothes.Set(Clothes.Type.Tops, 5));
		data.shop_data.Replace(true);
		data.SetProductSoldout(Data.ShopType.Clothes, 0);
		data.SetMissionAchievement(Data.MissionData.CategoryType.MakeCrepe, 2);
		data.AddVillaVisitList(6);
		data.Save();
		string saved = File.ReadAllText(Data.GetFilePath());

		// NotSame guards against the checks passing on the object that was just saved rather than
		// on one built from the file.
		Data loaded = FieldBuild.Restart();
		Assert.NotSame(data, loaded);
		Assert.Equal(1200, loaded.coin);
		Assert.Equal(1, loaded.worker[4].level);
		Assert.Equal(new List<int> { 4 }, loaded.store_data[0].visit_parttimer);
		// The chair was registered with territory id 2 yet is read from COUNTRYSIDE slot 0, so the
		// area and index select the entry.
		Assert.Equal(new Vector2(1.5f, -0.25f), loaded.GetFurnitureLayoutData(Data.AreaData.eArea.COUNTRYSIDE, 0).pos);
		loaded.Save();
		Assert.Equal(saved, File.ReadAllText(Data.GetFilePath()));
	}

	[Fact]
	public void SetRestrictBringsALoadedSaveBackWithinLimits() {
		Data data = FieldBuild.Data();
		data.coin = Data.CoinMax + 5;
		data.bone = -3;
		data.bgm_volume = 2f;
		data.se_volume = -1f;
		data.lang = Data.eLang.None;
		data.main_place = Data.ePlace.NONE;
		data.main_area = Data.AreaData.eArea.NONE;
		data.store_data[0].reg = 0;
		Data.Worker dog = data.worker[3];
		dog.level = 9;
		dog.motivation = 150;
		dog.status = new int[] { 500, -5, 50 };
		// Shortening the harvest basket by five is expected to be refilled to BasketMax on load.
		dog.harvest.RemoveRange(0, 5);
		data.SetPurchaseWorkerOnly(Data.PurchaseData.ePurchaseWorker.POLAR_BEAR);
		data.SaveParttimer(new List<int>[] { new List<int> { 1, 2, 3, 5 }, new List<int> { 6, 7, 8, 9 } });
		// Worker 5 is the fourth part-timer in store 0, the one expected to be dropped, so its
		// WORK_AREA place should come back as NONE.
		data.worker[5].place = Data.ePlace.WORK_AREA;
		data.Save();

		data = FieldBuild.Restart();
		// CoinMax + 5 clamps to CoinMax, bone -3 to 0, bgm 2 to 1 and se -1 to 0.
		Assert.Equal((Data.CoinMax, 0, 1f, 0f), (data.coin, data.bone, data.bgm_volume, data.se_volume));
		Assert.InRange(data.lang, Data.eLang.English, Data.eLang.Max - 1);
		Assert.Equal((Data.ePlace.WORK_AREA, Data.AreaData.eArea.COUNTRYSIDE, 1), (data.main_place, data.main_area, data.store_data[0].reg));
		dog = data.worker[3];
		Assert.Equal((Data.LevelMax, Data.MotivationMax), (dog.level, dog.motivation));
		// Status 500 clamps to the maximum at LevelMax, -5 rises to 0 and 50 is kept, matching
		// level 9 clamping to LevelMax.
		Assert.Equal(new int[] { Data.tMAX_STATUS[Data.LevelMax], 0, 50 }, dog.status);
		Assert.Equal(Data.BasketMax, dog.harvest.Count);
		// three places in each store, four where the bought worker works
		Assert.Equal(new List<int> { 1, 2, 3 }, data.store_data[0].visit_parttimer);
		Assert.Equal(Data.ePlace.NONE, data.worker[5].place);
		Assert.Equal(new List<int> { 6, 7, 8, 9 }, data.store_data[1].visit_parttimer);
	}

	[Fact]
	public void EachStoreSellsTheFoodOfItsArea() {
		Data data = FieldBuild.Data();
		// Walks every area from 0 up to MAX and expects FoodByArea and FieldHarvest.FoodToArea to
		// map back to the same area.
		for(Data.AreaData.eArea area = 0; area < Data.AreaData.eArea.MAX; ++area) {
			Assert.Equal(area, FieldHarvest.FoodToArea(data.FoodByArea(area)));
		}
	}

	[Fact]
	public void TheShopLineUpChangesEveryHalfHour() {
		Data.ShopData shop = FieldBuild.Data().shop_data;
		shop.Replace(false);
		List<Data.ShopData.Product> furniture = shop.products[(int)Data.ShopType.Furniture].list;
		List<Data.ShopData.Product> clothes = shop.products[(int)Data.ShopType.Clothes].list;
		Assert.Equal(Data.ShopData.ProductMax, furniture.Count);
		// Counting distinct (type, id) pairs shows the clothes line-up has no duplicates.
		Assert.Equal(Data.ShopData.ProductMax, clothes.Select(a => (a.type, a.id)).Distinct().Count());
		shop.Replace(false);
		// A second call inside the interval keeps the same list instance.
		Assert.Same(furniture, shop.products[(int)Data.ShopType.Furniture].list);
		// Moving the stored time back by ReplaceTime + 1 seconds, in ticks, puts it past the
		// interval so the next call replaces the list.
		shop.time -= (Data.ShopData.ReplaceTime + 1) * TimeSpan.TicksPerSecond;
		shop.Replace(false);
		Assert.NotSame(furniture, shop.products[(int)Data.ShopType.Furniture].list);
		furniture = shop.products[(int)Data.ShopType.Furniture].list;
		// Passing true replaces the list even though the interval has just restarted.
		shop.Replace(true);
		Assert.NotSame(furniture, shop.products[(int)Data.ShopType.Furniture].list);
	}

	[Fact]
	public void CountsDoNotGoBelowZero() {
		Data data = FieldBuild.Data();
		data.SetCoinCount(data.coin + 50);
		data.SetCoinCount(data.coin - 80);
		data.IncreaseBone(2);
		data.DecreaseBone(5);
		data.ResetCharacterActionCount(0, 1);
		data.DecreaseCharacterActionCount(0);
		data.DecreaseCharacterActionCount(0);
		data.ResetCustomerActionCount(Data.AreaData.eArea.COUNTRYSIDE, 4, 0);
		data.DecreaseCustomerActionCount(Data.AreaData.eArea.COUNTRYSIDE, 4);
		data.AddCharacterMotivation(0, -500);
		data.AddCharacterHunger(0, -500);
		data.furniture_stock.AddStock(Furniture.Type.Tv, 2);
		data.furniture_stock.DelStock(Furniture.Type.Tv, 2, 3);
		data.clothes_stock.DelStock(Clothes.Type.Head, 0);
		Data.StoreData.Fridge fridge = data.store_data[0].fridge;
		fridge.Add(Data.AreaData.eArea.COUNTRYSIDE, Data.eFoodType.STRAWBERRY, 0);
		fridge.Del(Data.AreaData.eArea.COUNTRYSIDE, 0);
		fridge.Del(Data.AreaData.eArea.COUNTRYSIDE, 0);

		// total_bone stays at 2 after the decrease, so it records only what was added.
		Assert.Equal((0, 0, 2), (data.coin, data.bone, data.total_bone));
		Assert.Equal(0, data.worker[0].turn_count);
		Assert.Equal(0, data.store_data[0].customers[4].turn_count);
		Assert.Equal((0, 0), (data.worker[0].motivation, data.worker[0].status[(int)Data.CharacterData.eStatus.HUNGER]));
		Assert.Equal((0, 0), (data.furniture_stock.total_count, data.clothes_stock.total_count));
		// An emptied dish is expected to reset its type to NONE as well as its count.
		Assert.Equal((0, Data.eFoodType.NONE), (fridge.dishes[0].count, fridge.dishes[0].type));
	}

	[Fact]
	public void CountsStopAtTheirLimits() {
		Data data = FieldBuild.Data();
		data.SetCoinCount(Data.CoinMax + 1);
		data.AddCharacterMotivation(0, 500);
		data.AddCharacterSleepiness(0, 500);
		Assert.Equal((Data.CoinMax, Data.MotivationMax), (data.coin, data.worker[0].motivation));
		Assert.Equal(Data.GetStatusMax(0), data.worker[0].status[(int)Data.CharacterData.eStatus.SLEEPLINESS]);

		// a dish takes up to nine, then the next food goes to an empty dish
		Data.StoreData.Fridge fridge = data.store_data[0].fridge;
		// DishCountMax + 1 adds fill the first dish and spill one into the second, while
		// GetFoodCount totals across dishes.
		for(int i = 0; i < Data.DishCountMax + 1; ++i) {
			fridge.Add(Data.AreaData.eArea.COUNTRYSIDE, Data.eFoodType.BANANA, fridge.Reserved(Data.eFoodType.BANANA));
		}
		Assert.Equal((Data.DishCountMax, 1), (fridge.dishes[0].count, fridge.dishes[1].count));
		Assert.Equal(Data.DishCountMax + 1, fridge.GetFoodCount()[(int)Data.eFoodType.BANANA]);

		// the storage holds a hundred per level, at most 99 of one kind
		Data.FurnitureStock stock = data.furniture_stock;
		// One more than StockUnitMax of a single kind is refused even in empty storage.
		Assert.False(stock.IsPossibleAdd(Furniture.Type.Bed, 0, Data.StockUnitMax + 1));
		stock.AddStock(Furniture.Type.Bed, 0, Data.StockUnitMax);
		// With StockUnitMax beds stored only one more piece fits, and a level up makes room for
		// two.
		Assert.False(stock.IsPossibleAdd(Furniture.Type.Chair, 0, 2));
		Assert.True(stock.IsPossibleAdd(Furniture.Type.Chair, 0, 1));
		// An id equal to Furniture.MAX for chairs is refused.
		Assert.False(stock.IsPossibleAdd(Furniture.Type.Chair, Furniture.MAX[(int)Furniture.Type.Chair]));
		stock.LevelUp();
		Assert.True(stock.IsPossibleAdd(Furniture.Type.Chair, 0, 2));
		for(int i = 0; i < 5; ++i) {
			stock.LevelUp();
			data.clothes_stock.LevelUp();
		}
		// Furniture stock, raised six times in all, stops at LevelMax, while clothes stock, raised
		// five times, ends at 4.
		Assert.Equal((Data.LevelMax, 4), (stock.level, data.clothes_stock.level));

		// three delivery boxes; one sent at once (time 0) goes first
		for(int i = 0; i < Data.DeliveryMax + 1; ++i) {
			// DeliveryMax + 1 boxes are sent with ids counting from 0, and only DeliveryMax of
			// them are expected to be kept.
			stock.SetDeliveryBox(DateTime.Now.Ticks + i, Furniture.Type.Tv, i);
		}
		Assert.Equal(Data.DeliveryMax, stock.delivery_list.Count);
		// The last kept box gets time 0, is sorted into place and is removed first, leaving ids 0
		// and 1.
		stock.UpdateDeliveryTime(stock.delivery_list.Count - 1, 0);
		stock.SortDeliveryBox(stock.delivery_list.Count - 1);
		stock.RemoveDeliveryBox();
		Assert.Equal(new[] { 0, 1 }, stock.delivery_list.ConvertAll(a => a.id));
	}

	[Fact]
	public void DogExperienceRaisesLevelsAndOpensWorks() {
		Data data = FieldBuild.Data();
		// Experience before SetLevelAndWorking leaves level at -1 and raises no level_up.
		data.SetDogExp(7, 10);
		Assert.Equal((-1, false), (data.worker[7].level, data.level_up));

		data.SetLevelAndWorking(7);
		Assert.Equal(new[] { 1, -1, -1 }, data.worker[7].working);
		// At level 1, 2 exp stays short and a third point moves to level 2 with exp back at 0,
		// sets level_up and opens the second work.
		data.SetDogExp(7, 2);
		Assert.Equal((1, 2, false), (data.worker[7].level, data.worker[7].exp, data.level_up));
		data.SetDogExp(7, 1);
		Assert.Equal((2, 0, true), (data.worker[7].level, data.worker[7].exp, data.level_up));
		Assert.Equal(new[] { 1, 1, -1 }, data.worker[7].working);
		Assert.Equal(Data.tMAX_STATUS[2], Data.GetStatusMax(7));

		// A large gain lands on LevelMax with all three works open, and any later gain raises no
		// level_up.
		data.SetDogExp(7, 100);
		Assert.Equal(Data.LevelMax, data.worker[7].level);
		Assert.Equal(new[] { 1, 1, 1 }, data.worker[7].working);
		data.SetDogExp(7, 1);
		Assert.Equal((Data.LevelMax, false), (data.worker[7].level, data.level_up));
		Assert.Equal(Data.tMAX_STATUS[Data.LevelMax], Data.GetStatusMax(7));
	}

	[Fact]
	public void FurnitureLayoutKeepsOneEntryPerPieceUpToTheLimit() {
		Data data = FieldBuild.Data();
		Furniture table = NewFurniture(Furniture.Type.Table, 1, Vector2.zero, 0);
		Furniture tv = NewFurniture(Furniture.Type.Tv, 2, new Vector2(1f, 1f), 0);
		data.RegistFurnitureLayoutData(table);
		tv.reference_unique_id = table.unique_id;
		data.RegistFurnitureLayoutData(tv);
		// Unique ids are handed out in registration order, and the TV refers to the table through
		// reference_unique_id.
		Assert.Equal((1, 2), (table.unique_id, tv.unique_id));
		table.transform.localPosition = new Vector2(0.5f, 0.5f);
		// Registering the moved table again updates its entry instead of adding one.
		data.RegistFurnitureLayoutData(table);
		Assert.Equal(new Vector2(0.5f, 0.5f), data.GetFurnitureLayoutData(Data.AreaData.eArea.COUNTRYSIDE, 0).pos);
		data.RemoveFurnitureLayoutData(table.unique_id);
		// Removing the table moves the TV to slot 0 with its reference cleared to -1 and leaves
		// slot 1 empty.
		Assert.Equal((2, -1), (data.GetFurnitureLayoutData(Data.AreaData.eArea.COUNTRYSIDE, 0).unique_id, data.GetFurnitureLayoutData(Data.AreaData.eArea.COUNTRYSIDE, 0).reference_unique_id));
		Assert.Null(data.GetFurnitureLayoutData(Data.AreaData.eArea.COUNTRYSIDE, 1));

		// the villa has its own layout
		data.SetMainPlace(Data.ePlace.VILLA_AREA);
		// IsSetFurniture stays true until LayoutMax pieces are placed, and a further registration
		// is expected to be ignored.
		for(int i = 0; i < Data.LayoutMax; ++i) {
			Assert.True(data.IsSetFurniture());
			data.RegistFurnitureLayoutData(NewFurniture(Furniture.Type.Carpet, 0, Vector2.zero, 0));
		}
		Assert.False(data.IsSetFurniture());
		data.RegistFurnitureLayoutData(NewFurniture(Furniture.Type.Carpet, 0, Vector2.zero, 0));
		Assert.Equal(Data.LayoutMax, data.layout_furniture_data.villa.list.Count);
		// The store list still holds only the TV, so villa registrations never reach it.
		Assert.Single(data.layout_furniture_data.stores[0].list);
	}

	[Fact]
	public void PuzzleDataLoadsAlone() {
		Data data = FieldBuild.Data();
		data.SetPuzzleReady(1);
		data.SetPuzzlePlayCount();
		data.SetCoinCount(300);
		data.Save();
		data.SetPuzzleReady(0);
		data.SetCoinCount(10);
		// LoadPuzzleData restores only the puzzle fields saved earlier (ready 1, one play),
		// leaving the coin set after the save at 10.
		data.LoadPuzzleData();
		Assert.Equal((1, 1, 10), (data.puzzle_data.ready_flag, data.puzzle_data.play_count, data.coin));
	}

	[Fact]
	public void ExportWritesTheAnalysisFilesBesideTheProjectAndKeepsTheSave() {
		Data data = FieldBuild.Data();
		data.SetCoinCount(777);
		data.Save();
		Utils.ExportData(data);
		string dir = Path.Combine(save_dir, "Analysis");
		// Data.xml carries the coin, and Worker_12.xml shows per-worker files are written up to
		// that index.
		Assert.Equal(777, Utils.Deserialize<Data.Analysis>(Path.Combine(dir, "Data.xml")).coin);
		Assert.True(File.Exists(Path.Combine(dir, "Worker_12.xml")));
		Assert.True(File.Exists(Path.Combine(dir, "LayoutFurnitureData.xml")));
		// Exporting leaves the save intact, so a restart still reads 777.
		Assert.Equal(777, FieldBuild.Restart().coin);
	}

	[Fact]
	public void ImportTakesTheAnalysisFilesBesideTheProject() {
		Data source = FieldBuild.Data();
		source.SetCoinCount(777);
		source.SetRunningTime(90);
		source.SetLevelAndWorking(2);
		source.SetStoreReg(Data.AreaData.eArea.SPA, 1);
		source.furniture_stock.AddStock(Furniture.Type.Light, 3);
		source.SetMissionAchievement(Data.MissionData.CategoryType.Jobs, 1);
		string dir = Path.Combine(save_dir, "Analysis");
		Directory.CreateDirectory(dir);
		Data.Analysis analysis = new Data.Analysis();
		analysis.coin = source.coin;
		analysis.running_time = source.running_time;
		analysis.lang = source.lang;
		Utils.Serialize(Path.Combine(dir, "Data.xml"), analysis);
		for(int i = 0; i < source.worker.Count; ++i) {
			Utils.Serialize(Path.Combine(dir, "Worker_" + i + ".xml"), source.worker[i]);
		}
		for(int i = 0; i < source.store_data.Length; ++i) {
			Utils.Serialize(Path.Combine(dir, "StoreData_" + i + ".xml"), source.store_data[i]);
		}
		Utils.Serialize(Path.Combine(dir, "FarmData.xml"), source.farm_data);
		Utils.Serialize(Path.Combine(dir, "ShopData.xml"), source.shop_data);
		Utils.Serialize(Path.Combine(dir, "FurnitureStock.xml"), source.furniture_stock);
		Utils.Serialize(Path.Combine(dir, "ClothesStock.xml"), source.clothes_stock);
		Utils.Serialize(Path.Combine(dir, "MissionData.xml"), source.missioin_data);
		Utils.Serialize(Path.Combine(dir, "LayoutFurnitureData.xml"), source.layout_furniture_data);

		Data data = FieldBuild.Restart();
		Utils.ImportData(data);
		Assert.Equal((777, 90), (data.coin, data.running_time));
		Assert.Equal(1, data.worker[2].level);
		Assert.Equal(1, data.store_data[(int)Data.AreaData.eArea.SPA].reg);
		// The two-argument AddStock adds a single piece, so total_count is 1.
		Assert.Equal(1, data.furniture_stock.total_count);
		Assert.Equal(1, data.MissionAchievement(Data.MissionData.CategoryType.Jobs, 1));
	}
}
