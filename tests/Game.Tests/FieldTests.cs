using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The fields (shop, storage, dressing room, makeover, main change) are prefabs: their code runs here up to them,
// the rules they rest on are tested as their callers use them.
public class FieldTests : GameTest
{
	[Fact]
	public void Job8_ShopOpensOnItsPrefabAndABoughtPieceIsPaidBoxedAndSoldOut() {
		Program.Load("wagon_0");
		Manager m = Manager.GetSceneManager();
		Data data = m.data;
		// the main camera, where Field.Open puts it, is scene content: the wagon's root instead
		FieldBuild.UntilPrefab(() => Field.Open(Field.Type.Shop, m, m.transform));
		// FieldShop.Post lines up the products; FixBuy pays for one and boxes it; SetProductToSoldout marks it
		data.SetCoinCount(3000);
		data.shop_data.Replace();
		Data.ShopData.Product product = data.shop_data.products[(int)Data.ShopType.Furniture].list[0];
		Furniture.Type type = (Furniture.Type)product.type;
		int price = Price.BuyFurniture(type, product.id);
		data.furniture_stock.SetDeliveryBox(DateTime.Now.Ticks, type, product.id);
		Assert.True(Tutorial.SetMissionAchieved(Data.MissionData.CategoryType.Furniture, 0));
		data.furniture_stock.AddPurchaseCount();
		data.SetCoinCount(data.coin - price);
		data.SetProductSoldout(Data.ShopType.Furniture, 0);
		data.Save();

		data = FieldBuild.Restart();
		// the line-up stays for half an hour, with the sold-out mark
		data.shop_data.Replace();
		Data.ShopData.Product kept = data.shop_data.products[0].list[0];
		Assert.Equal((product.type, product.id, 1), (kept.type, kept.id, kept.soldout));
		Assert.Equal((3000 - price, 1, 1), (data.coin, data.furniture_stock.purchase_count, data.MissionAchievement(Data.MissionData.CategoryType.Furniture, 0)));
		Data.FurnitureStock.DeliveryBox box = Assert.Single(data.furniture_stock.delivery_list);
		Assert.Equal((type, product.id), (box.type, box.id));
	}

	// Data.ShopData.Replace may line up any piece: FixBuy and the sales (a fifth back) price each one
	[Fact]
	public void EveryPieceTheShopCanLineUpHasAPriceAndSellsBackForAFifth() {
		for(int t = 0; t < (int)Furniture.Type.Max; ++t) {
			for(int i = 0; i < Furniture.MAX[t]; ++i) {
				int price = Price.BuyFurniture((Furniture.Type)t, i);
				Assert.True(price > 0, (Furniture.Type)t + " " + i);
				Assert.Equal(price / 5, Price.SalesFurniture((Furniture.Type)t, i));
			}
		}
		for(int t = 0; t < Clothes.ClothesMax.Length; ++t) {
			for(int i = 0; i < Clothes.ClothesMax[t]; ++i) {
				int price = Price.BuyClothes((Clothes.Type)t, i);
				Assert.True(price > 0, (Clothes.Type)t + " " + i);
				Assert.Equal(price / 5, Price.SalesClothes((Clothes.Type)t, i));
			}
		}
	}

	[Fact]
	public void Job9_FurnitureDataIsAPrefabAndTheStorageGrowsForItsPrice() {
		Data data = FieldBuild.Data();
		// the pieces' parts come from the FurnitureData prefab (Furniture.Create asks it first)
		FieldBuild.UntilPrefab(() => FurnitureData.Init());
		// FieldFurniture.FixAddStorage: the next level at its price
		data.SetCoinCount(5000);
		List<int> prices = new List<int>();
		while(data.furniture_stock.level < Data.LevelMax) {
			int price = Price.BuyFurnitureStorage(data.furniture_stock.level);
			prices.Add(price);
			data.furniture_stock.LevelUp();
			data.SetCoinCount(data.coin - price);
		}
		Assert.Equal(new List<int> { 100, 3000, 10000, 50000 }, prices);
		Assert.Equal(0, data.coin);
		// FinishedAcceptEffect: the box's piece goes into the storage
		data.furniture_stock.SetDeliveryBox(DateTime.Now.Ticks, Furniture.Type.Table, 2);
		Data.FurnitureStock.DeliveryBox box = data.furniture_stock.delivery_list[0];
		data.furniture_stock.AddStock(box.type, box.id);
		data.furniture_stock.RemoveDeliveryBox();
		data.Save();
		Data.FurnitureStock saved = FieldBuild.Restart().furniture_stock;
		Assert.Equal((Data.LevelMax, 1, 1), (saved.level, saved.units[(int)Furniture.Type.Table].counts[2], saved.total_count));
		Assert.Empty(saved.delivery_list);
	}

	[Fact]
	public void Job10_BoughtClothesArriveAsOneItemInTheWardrobe() {
		Manager m = FieldBuild.Manager(FieldBuild.Data());
		Data data = m.data;
		// the shop's and the wardrobe's mannequins are the character prefab
		FieldBuild.UntilPrefab(() => CharacterMannequin.CreateMannequin(m, 0, new Clothes.Set(Clothes.Type.Tops, 5)));
		// FieldShop.FixBuy boxes the product as a set of one piece; FieldClothes.FinishedAcceptEffect stores it
		data.clothes_stock.SetDeliveryBox(DateTime.Now.Ticks, new Clothes.Set(Clothes.Type.Tops, 5));
		Clothes.Set clothes = data.clothes_stock.delivery_list[0].clothes;
		Assert.Equal((Clothes.Type.Tops, 5), (clothes.GetClothesType(), clothes.GetValue(Clothes.Type.Tops)));
		data.clothes_stock.AddStock(clothes);
		data.clothes_stock.RemoveDeliveryBox();
		Assert.Equal((1, 1), (data.clothes_stock.total_count, data.clothes_stock.units[(int)Clothes.Type.Tops].counts[5]));
		Assert.Empty(data.clothes_stock.delivery_list);
	}

	// FieldDressup.Fix (its dog and marks are prefabs): the worn piece goes back to the wardrobe and the chosen one is
	// taken; the same piece again merges its type's Max, which takes it off
	[Fact]
	public void Job11_DressingADogTakesFromTheWardrobeAndTheTypesMaxTakesAPieceOff() {
		Data data = FieldBuild.Data();
		data.clothes_stock.AddStock(Clothes.Type.Head, 7);
		Clothes.Set clothes = data.worker[0].clothes;
		data.clothes_stock.AddStock(Clothes.Type.Head, clothes.GetValue(Clothes.Type.Head));
		data.clothes_stock.DelStock(Clothes.Type.Head, 7);
		clothes.Merge(new Clothes.Set(Clothes.Type.Head, 7));
		clothes.Merge(new Clothes.Set(Clothes.Type.Tops, 5));
		Assert.True(Clothes.Equals(new Clothes.Set(7, 5, -1), clothes));
		Assert.Equal((0, 0), (data.clothes_stock.units[0].counts[7], data.clothes_stock.total_count));
		data.clothes_stock.AddStock(Clothes.Type.Head, 7);
		clothes.Merge(new Clothes.Set(Clothes.Type.Head, Clothes.ClothesMax[(int)Clothes.Type.Head]));
		// FieldDressupDog.Fix
		data.SetClothes(0, clothes);
		data.Save();
		data = FieldBuild.Restart();
		Assert.True(Clothes.Equals(new Clothes.Set(-1, 5, -1), data.worker[0].clothes));
		Assert.Equal(1, data.clothes_stock.units[0].counts[7]);
	}

	// the paint controller as its Init leaves it from the save data (its slider, buttons and palette are prefab content)
	static PaintController Paint(Manager m) {
		PaintController paint = new GameObject("paint").AddComponent<PaintController>();
		FieldBuild.Set(paint, "m", m);
		paint.bt_parts.parts_max = ((int)m.data.main_place == 0) ? 5 : 3;
		for(int i = 0; i < paint.bt_parts.parts_max; i++) {
			paint.parts_color.Add(new PaintController.SettingColor(m, (ColorObject.Type)i, ((int)m.data.main_place == 0) ? m.data.store_data[(int)m.area].color[i] : m.data.villa_data.color[i]));
		}
		return paint;
	}

	[Fact]
	public void Job12_MakeoverPaletteColourBecomesTheWagonsAndIsSelectedNextTime() {
		Data data = FieldBuild.Data();
		PaintController paint = Paint(FieldBuild.Manager(data));
		Assert.All(paint.parts_color, c => Assert.Equal((0, 0), (c.setting, c.select)));
		// OnSelectPalette on the fourth colour of the body, then OnColorSet
		paint.parts_color[0].select = 3;
		paint.OnColorSet();
		Assert.Equal(new Color(0.9716981f, 0.8372252f, 0.2612585f), data.store_data[0].color[0]);
		Assert.Equal(Color.white, data.store_data[0].color[1]);
		data.Save();
		paint = Paint(FieldBuild.Manager(FieldBuild.Restart()));
		Assert.Equal((3, 3), (paint.parts_color[0].setting, paint.parts_color[0].select));
	}

	// ColorPicker.Init starts on the wagon pink and a tap picks from the hue's board: both go through HSBColor
	[Fact]
	public void ColorPickerConvertsBetweenColoursAndHues() {
		ColorPicker.HSBColor pink = new ColorPicker.HSBColor(new Color(255 / 255f, 160 / 255f, 160 / 255f));
		Assert.Equal((0f, 0.37f, 1f), (pink.h, (float)Math.Round(pink.s, 2), pink.b));
		ColorPicker.HSBColor green = new ColorPicker.HSBColor(new Color(0f, 1f, 0f));
		Assert.Equal((0.33f, 1f, 1f), ((float)Math.Round(green.h, 2), green.s, green.b));
		Color blue = new ColorPicker.HSBColor(2 / 3f, 1f, 1f).ToColor();
		Assert.Equal((0f, 0f, 1f), ((float)Math.Round(blue.r, 2), (float)Math.Round(blue.g, 2), blue.b));
	}

	[Fact]
	public void Job13_MainChangeOpensOnItsPrefabAndTheFormerMainDogTakesTheNewOnesPlace() {
		Data data = FieldBuild.Data();
		FieldJobs jobs = FieldBuild.Field<FieldJobs>(FieldBuild.Manager(data), Field.Type.Jobs);
		FieldBuild.UntilPrefab(() => jobs.PushedMainChange());
		// FieldMainChange.SetNewMainDog: dog 3, at the wagon and on the villa's list, becomes the main dog
		data.SetLevelAndWorking(3);
		data.SaveParttimer(new List<int>[] { new List<int> { 2, 3 } });
		data.AddVillaVisitList(3);
		data.SetMainCharaId(3);
		data.SetWorkMainChange(0);
		Assert.Equal(new List<int> { 2, 0 }, data.store_data[0].visit_parttimer);
		Assert.Empty(data.villa_data.visit_list);
		Assert.Equal(3, data.main_id);
		Assert.Equal(new[] { 1, -1, -1 }, data.worker[0].working);
	}

	[Fact]
	public void Job15_ANewGameOpensBeforeTheTutorialAndTheTutorialMissionsOpenTheControllers() {
		Program.Load("wagon_0");
		Manager m = Manager.GetSceneManager();
		Assert.False(m.GetComponent<Tutorial>().enabled);
		m.data.SetOpening(); // FieldOpening.Depart
		m.data.Save();
		Engine.Reset();
		Program.Load("wagon_0");
		m = Manager.GetSceneManager();
		Assert.True(m.GetComponent<Tutorial>().enabled);
		Assert.NotNull(Tutorial.IsControllerAchievement(UIBottomContents.ControllerType.Furniture));
		Assert.Null(Tutorial.IsControllerAchievement(UIBottomContents.ControllerType.Camera));
		Assert.NotNull(Tutorial.IsShop2FAchievement());
		// FieldShop.FixBuy
		Tutorial.SetMissionAchieved(Data.MissionData.CategoryType.Furniture, 0);
		Assert.Null(Tutorial.IsControllerAchievement(UIBottomContents.ControllerType.Furniture));
		Assert.Equal(new[] { UIBottomContents.ControllerType.Furniture }, Tutorial.GetUnlockController(Data.MissionData.CategoryType.Furniture, 0));
	}

	[Theory]
	[InlineData(Data.MissionData.CategoryType.Store, 0, Data.MissionData.CategoryType.Jobs, 1)]
	[InlineData(Data.MissionData.CategoryType.Jobs, 1, Data.MissionData.CategoryType.Store, 0)]
	public void HarbourOpensWithTheLastOfItsTwoMissions(Data.MissionData.CategoryType first, int first_item, Data.MissionData.CategoryType last, int last_item) {
		Program.Load("wagon_0");
		Tutorial.SetMissionAchieved(first, first_item);
		Assert.Empty(Tutorial.GetUnlockArea(first, first_item));
		Assert.Single(Tutorial.IsAreaAchievement(Data.AreaData.eArea.HARBOR));
		Tutorial.SetMissionAchieved(last, last_item);
		Assert.Equal(new[] { Data.AreaData.eArea.HARBOR }, Tutorial.GetUnlockArea(last, last_item));
		Assert.Empty(Tutorial.IsAreaAchievement(Data.AreaData.eArea.HARBOR));
	}
}
