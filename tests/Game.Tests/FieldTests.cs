using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// The fields (shop, storage, wardrobe, dressing room, makeover) are prefabs: their own methods run here on bare fields
// up to the prefab content they reach (a null), then the save data they leave is checked.
public class FieldTests : GameTest
{
	// FieldShop.Post lines up the products and saves them, then places the main dog, which Init makes from the character
	// prefab. FixBuy's first line reads the sales window, made only from its prefab's children.
	[Fact]
	public void TheShopLinesUpItsProductsAndSavesThem() {
		FieldShop shop = FieldBuild.Field<FieldShop>(FieldBuild.Manager(FieldBuild.Data()), Field.Type.Shop);
		// Post is private, so it is called by reflection, and its NullReferenceException arrives
		// wrapped in a TargetInvocationException.
		Exception e = Assert.Throws<TargetInvocationException>(() => typeof(FieldShop).GetMethod("Post", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(shop, null));
		Assert.IsType<NullReferenceException>(e.InnerException);
		// Restart reads what was saved, so this proves the products were saved before Post stopped
		// at the main dog.
		Data.ShopData saved = FieldBuild.Restart().shop_data;
		// Every product list must be full, at exactly ProductMax pieces.
		Assert.All(saved.products, p => Assert.Equal(Data.ShopData.ProductMax, p.list.Count));
	}

	// Data.ShopData.Replace may line up any piece: FixBuy and the sales (a fifth back) price each one
	[Fact]
	public void EveryPieceTheShopCanLineUpHasAPriceAndSellsBackForAFifth() {
		// Every furniture type up to Max is checked, for each of its MAX pieces.
		for(int t = 0; t < (int)Furniture.Type.Max; ++t) {
			for(int i = 0; i < Furniture.MAX[t]; ++i) {
				int price = Price.BuyFurniture((Furniture.Type)t, i);
				Assert.True(price > 0, (Furniture.Type)t + " " + i);
				// The division is on integers and rounds down: a price of 12 sells back for 2.
				Assert.Equal(price / 5, Price.SalesFurniture((Furniture.Type)t, i));
			}
		}
		// Clothes are bounded by the length of ClothesMax.
		for(int t = 0; t < Clothes.ClothesMax.Length; ++t) {
			for(int i = 0; i < Clothes.ClothesMax[t]; ++i) {
				int price = Price.BuyClothes((Clothes.Type)t, i);
				Assert.True(price > 0, (Clothes.Type)t + " " + i);
				Assert.Equal(price / 5, Price.SalesClothes((Clothes.Type)t, i));
			}
		}
	}

	// FixAddStorage saves, then shows the count on the field's stock image (prefab content)
	[Fact]
	public void TheFurnitureStorageGrowsForItsPrice() {
		Data data = FieldBuild.Data();
		data.SetCoinCount(5000);
		FieldFurniture room = FieldBuild.Field<FieldFurniture>(FieldBuild.Manager(data), Field.Type.Furniture);
		// The throw comes after the save, so it is expected here; Restart then reads the saved
		// storage.
		Assert.Throws<NullReferenceException>(() => room.FixAddStorage());
		data = FieldBuild.Restart();
		// With 5000 coins, one growth leaves level 2 and 4900 coins, so it cost 100.
		Assert.Equal((2, 4900), (data.furniture_stock.level, data.coin));
	}

	// FinishedAcceptEffect stores the first box (as Post, the field keeps the save data's stock), then smokes the stock image
	[Fact]
	public void BoughtClothesArriveAsOneItemInTheWardrobe() {
		Data data = FieldBuild.Data();
		data.clothes_stock.SetDeliveryBox(DateTime.Now.Ticks, new Clothes.Set(Clothes.Type.Tops, 5));
		FieldClothes wardrobe = FieldBuild.Field<FieldClothes>(FieldBuild.Manager(data), Field.Type.Clothes);
		// The field must hold the data's own stock, or the box it takes would not show in data.
		FieldBuild.Set(wardrobe, "clothes_stock", data.clothes_stock);
		Assert.Throws<NullReferenceException>(() => wardrobe.FinishedAcceptEffect());
		// One box holding one Tops piece 5 adds exactly one to the total and one to that piece.
		Assert.Equal((1, 1), (data.clothes_stock.total_count, data.clothes_stock.units[(int)Clothes.Type.Tops].counts[5]));
		Assert.Empty(data.clothes_stock.delivery_list);
	}

	// FieldDressup.Fix on the chosen hat for the dog in the dressing room (its id is all Fix reads of it): the stock's
	// change runs, then the new clothes go onto the dog's parts (character prefab)
	[Fact]
	public void DressingADogPutsTheWornPieceBackAndTakesTheChosenOne() {
		Data data = FieldBuild.Data();
		Manager m = FieldBuild.Manager(data);
		// Dog 0 wears hat 3, and the stock holds one hat 7.
		data.SetClothes(0, new Clothes.Set(Clothes.Type.Head, 3));
		data.clothes_stock.AddStock(Clothes.Type.Head, 7);
		FieldDressup room = FieldBuild.Field<FieldDressup>(m, Field.Type.DressUp);
		room.dressup = FieldBuild.Field<FieldDressupDog>(m, Field.Type.DressUpDog);
		CharacterDressup dog = new GameObject("dog").AddComponent<CharacterDressup>();
		dog.id = 0;
		// current and tab are private, so they are set as the dressing room would leave them.
		FieldBuild.Set(room.dressup, "current", dog);
		FieldBuild.Set(room, "tab", Clothes.Type.Head);
		// SelectContents gets null for its first argument, since Fix only reads the chosen set.
		FieldBuild.Set(room, "select", new Common.Select { selected = new FieldMakeover.SelectContents(null, new Clothes.Set(Clothes.Type.Head, 7)) });
		Assert.Throws<NullReferenceException>(() => room.Fix());
		// Hat 3 goes back to the stock and hat 7 leaves it.
		Assert.Equal((1, 0), (data.clothes_stock.units[0].counts[3], data.clothes_stock.units[0].counts[7]));
	}

	// PaintController.Init keeps the manager, then builds its slider from its children (prefab content); each part's
	// palette choice is restored from the saved colour by SettingColor
	[Fact]
	public void MakeoverPaletteColourBecomesTheWagonsAndIsSelectedNextTime() {
		Data data = FieldBuild.Data();
		Manager m = FieldBuild.Manager(data);
		PaintController paint = new GameObject("paint").AddComponent<PaintController>();
		// Init keeps the manager before it throws; the slider's part count and the five colours
		// are then set by hand.
		Assert.Throws<NullReferenceException>(() => paint.Init(m));
		paint.bt_parts.parts_max = 5;
		for(int i = 0; i < 5; i++) {
			paint.parts_color.Add(new PaintController.SettingColor(m, (ColorObject.Type)i, data.store_data[0].color[i]));
		}
		// OnSelectPalette on the fourth colour of the body, then OnColorSet
		paint.parts_color[0].select = 3;
		paint.OnColorSet();
		// The body takes the palette's fourth colour; the other parts keep theirs.
		Assert.Equal(new Color(0.9716981f, 0.8372252f, 0.2612585f), data.store_data[0].color[0]);
		Assert.Equal(Color.white, data.store_data[0].color[1]);
		// Restart reads the file, so the colour must be saved first.
		data.Save();
		data = FieldBuild.Restart();
		// SettingColor finds the saved colour in the palette again, at index 3.
		Assert.Equal(3, new PaintController.SettingColor(FieldBuild.Manager(data), ColorObject.Type.Variation_1, data.store_data[0].color[0]).setting);
	}

	// ColorPicker.Init starts on the wagon pink and a tap picks from the hue's board: both go through HSBColor
	[Fact]
	public void ColorPickerConvertsBetweenColoursAndHues() {
		ColorPicker.HSBColor pink = new ColorPicker.HSBColor(new Color(255 / 255f, 160 / 255f, 160 / 255f));
		// For pink (255, 160, 160), s = 1 - 160/255 = 0.3725, rounded to 0.37; the hue is 0 and
		// the brightness 1.
		Assert.Equal((0f, 0.37f, 1f), (pink.h, (float)Math.Round(pink.s, 2), pink.b));
		ColorPicker.HSBColor green = new ColorPicker.HSBColor(new Color(0f, 1f, 0f));
		// Green's hue is a third of the circle, 0.333, rounded to 0.33.
		Assert.Equal((0.33f, 1f, 1f), ((float)Math.Round(green.h, 2), green.s, green.b));
		Color blue = new ColorPicker.HSBColor(2 / 3f, 1f, 1f).ToColor();
		// A hue of 2/3 is blue; the float math is not exact, so r and g are rounded.
		Assert.Equal((0f, 0f, 1f), ((float)Math.Round(blue.r, 2), (float)Math.Round(blue.g, 2), blue.b));
	}

	// FieldMainChange.SetNewMainDog can't run: its first line reaches the scene's UI and its second the jobs field's
	// filter, both prefab content. The rule it ends with: the former main dog takes the new one's place at the wagon.
	[Fact]
	public void TheFormerMainDogTakesTheNewOnesPlaceAtTheWagon() {
		Data data = FieldBuild.Data();
		// Dog 3 helps at the wagon of store 0 and is on the villa's visit list.
		data.SaveParttimer(new List<int>[] { new List<int> { 2, 3 } });
		data.AddVillaVisitList(3);
		data.SetMainCharaId(3);
		data.SetWorkMainChange(0);
		// The former main dog 0 takes 3's place in the list, and 3 leaves the villa's list.
		Assert.Equal(new List<int> { 2, 0 }, data.store_data[0].visit_parttimer);
		Assert.Empty(data.villa_data.visit_list);
		Assert.Equal(new[] { 1, -1, -1 }, data.worker[0].working);
	}

	[Fact]
	public void ANewGameOpensBeforeTheTutorialAndTheTutorialMissionsOpenTheControllers() {
		Program.Load("wagon_0");
		Manager m = Manager.GetSceneManager();
		Assert.False(m.GetComponent<Tutorial>().enabled);
		m.data.SetOpening(); // FieldOpening.Depart
		m.data.Save();
		// The reset drops the live data, so the second load reads the opening from the saved file.
		Engine.Reset();
		Program.Load("wagon_0");
		m = Manager.GetSceneManager();
		Assert.True(m.GetComponent<Tutorial>().enabled);
		// A non-null answer means the controller is still locked behind its mission.
		Assert.NotNull(Tutorial.IsControllerAchievement(UIBottomContents.ControllerType.Furniture));
		Assert.Null(Tutorial.IsControllerAchievement(UIBottomContents.ControllerType.Camera));
		Assert.NotNull(Tutorial.IsShop2FAchievement());
		// FieldShop.FixBuy
		Tutorial.SetMissionAchieved(Data.MissionData.CategoryType.Furniture, 0);
		Assert.Null(Tutorial.IsControllerAchievement(UIBottomContents.ControllerType.Furniture));
		// The furniture mission's unlocks list exactly the furniture controller.
		Assert.Equal(new[] { UIBottomContents.ControllerType.Furniture }, Tutorial.GetUnlockController(Data.MissionData.CategoryType.Furniture, 0));
	}

	[Fact]
	public void HarbourOpensWithTheLastOfItsTwoMissions() {
		Program.Load("wagon_0");
		Tutorial.SetMissionAchieved(Data.MissionData.CategoryType.Store, 0);
		// The first of the harbour's two missions unlocks nothing and leaves one mission still
		// pending.
		Assert.Empty(Tutorial.GetUnlockArea(Data.MissionData.CategoryType.Store, 0));
		Assert.Single(Tutorial.IsAreaAchievement(Data.AreaData.eArea.HARBOR));
		Tutorial.SetMissionAchieved(Data.MissionData.CategoryType.Jobs, 1);
		// The second mission opens the harbour.
		Assert.Equal(new[] { Data.AreaData.eArea.HARBOR }, Tutorial.GetUnlockArea(Data.MissionData.CategoryType.Jobs, 1));
		Assert.Empty(Tutorial.IsAreaAchievement(Data.AreaData.eArea.HARBOR));
	}
}
