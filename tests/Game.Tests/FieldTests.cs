using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Builds from plain objects what the fields' code looks up (their prefabs are engine content).
static class FieldBuild
{
	public static Data Data() {
		Data data = global::Data.Init();
		data.LoadData();
		data.SetRestrict();
		Sound.Init(data);
		SpriteCommon.Init();
		return data;
	}

	// the next start of the game, from the save file
	public static Data Restart() {
		Engine.Reset();
		return Data();
	}

	public static Manager Manager(Data data) {
		GameObject root = new GameObject("wagon_0");
		root.SetActive(false);
		Manager m = root.AddComponent<Manager>();
		m.data = data;
		m.area = data.main_area;
		return m;
	}

	public static Transform Node(Transform parent, string path) {
		foreach(string name in path.Split('/')) {
			Transform child = parent.Find(name);
			if(child == null) {
				child = new GameObject(name).transform;
				child.SetParent(parent, false);
			}
			parent = child;
		}
		return parent;
	}

	public static T Child<T>(Transform parent, string path) where T : Component {
		return Node(parent, path).gameObject.AddComponent<T>();
	}

	public static ButtonObject Button(Transform parent, string path) {
		Transform t = Node(parent, path);
		t.gameObject.AddComponent<TouchEvent>();
		t.gameObject.AddComponent<BoxCollider2D>();
		ButtonObject button = t.gameObject.AddComponent<ButtonObject>();
		button.sr = t.gameObject.AddComponent<SpriteRenderer>();
		return button;
	}

	public static T Territory<T>(Manager m, global::Territory.Type type, int id) where T : global::Territory {
		T territory = Child<T>(m.transform, type.ToString());
		territory.type = type;
		territory.id = id;
		Child<TerritoryRect>(territory.transform, "outline").available = TerritoryRect.Available.Outline;
		m.territories.Add(territory);
		m.after_move_territory.Add(territory);
		return territory;
	}

	// a piece of furniture as Furniture.Create makes it: a parent part with a child, and a shadow
	public static Furniture Furniture(Manager m, global::Furniture.Type type, int id) {
		Furniture furniture = new GameObject(type + "_" + id).AddComponent<Furniture>();
		furniture.transform.SetParent(m.transform, false);
		FurnitureParts parent = Child<FurnitureParts>(furniture.transform, "parts_1");
		parent.gameObject.AddComponent<SpriteRenderer>().sortingOrder = 2;
		parent.type = FurnitureParts.SortType.Parent;
		Child<FurnitureParts>(parent.transform, "child").gameObject.AddComponent<SpriteRenderer>().sortingOrder = 1;
		FurnitureParts shadow = Child<FurnitureParts>(furniture.transform, "shadow_1");
		shadow.gameObject.AddComponent<SpriteRenderer>();
		shadow.type = FurnitureParts.SortType.Shadow;
		furniture.Init(m, type, id);
		furniture.SetSortList();
		return furniture;
	}

	// runs code whose next step needs a prefab; it must get that far
	public static void UntilPrefab(Action action) {
		Exception e = Record.Exception(action);
		Assert.True(e != null && (e.Message.Contains("instantiate is null") || e.StackTrace.Contains("PrefabData.")), "stopped before a prefab: " + e);
	}
}

public class FieldTests : GameTest
{
	[Fact]
	public void ShopPurchasePaysTheCoinsAndTheDeliveryFillsTheStock() {
		Data data = FieldBuild.Data();
		data.SetCoinCount(3000);
		data.shop_data.Replace();
		List<Data.ShopData.Product> line = data.shop_data.products[(int)Data.ShopType.Furniture].list;
		Data.ShopData.Product product = line[0];
		Furniture.Type type = (Furniture.Type)product.type;

		// FieldShop.FixBuy, then SetProductToSoldout once the box left
		int price = Price.BuyFurniture(type, product.id);
		data.furniture_stock.SetDeliveryBox(DateTime.Now.Ticks, type, product.id);
		data.furniture_stock.AddPurchaseCount();
		data.SetCoinCount(data.coin - price);
		data.SetProductSoldout(Data.ShopType.Furniture, 0);
		data.Save();
		data = FieldBuild.Restart();
		// the line-up stays for half an hour, with the sold-out mark
		data.shop_data.Replace();
		Data.ShopData.Product kept = data.shop_data.products[0].list[0];
		Assert.Equal((product.type, product.id, 1), (kept.type, kept.id, kept.soldout));
		Assert.Equal((3000 - price, 1), (data.coin, data.furniture_stock.purchase_count));

		// FieldFurniture.FinishedAcceptEffect takes the first box into the storage
		Data.FurnitureStock.DeliveryBox box = data.furniture_stock.delivery_list[0];
		Assert.True(data.furniture_stock.IsPossibleAdd(box.type, box.id, 1));
		data.furniture_stock.AddStock(box.type, box.id);
		data.furniture_stock.RemoveDeliveryBox();
		Assert.Equal(1, data.furniture_stock.units[product.type].counts[product.id]);
		Assert.Empty(data.furniture_stock.delivery_list);
	}

	[Fact]
	public void FurnitureSetInAStoreIsDrawnByDepthAndSavedWithItsPlace() {
		Data data = FieldBuild.Data();
		Manager m = FieldBuild.Manager(data);
		Territory outside = FieldBuild.Territory<Territory>(m, Territory.Type.Outside, 3);
		outside.Init(m);
		Furniture table = FieldBuild.Furniture(m, Furniture.Type.Table, 2);
		table.AddToTerritory(outside);
		Assert.Contains(table, outside.furnitures);
		Assert.Contains(table.sort_targets[0], outside.sort_object);
		// a piece further in front is drawn over it; each keeps the order of its parts
		Furniture chair = FieldBuild.Furniture(m, Furniture.Type.Chair, 0);
		chair.transform.localPosition = new Vector2(0f, -0.5f);
		chair.AddToTerritory(outside);
		outside.SetOrderInLayer(10);
		Assert.Equal(new[] { 10, 11, 12, 13 }, new[] { table.sort_targets[0].list[0], table.sort_targets[0].list[1], chair.sort_targets[0].list[0], chair.sort_targets[0].list[1] }.Select(p => p.Renderer().sortingOrder));

		// FurnitureController.OnSetting
		table.transform.localPosition = new Vector2(0.4f, -0.2f);
		data.RegistFurnitureLayoutData(table);
		data.Save();
		Data.LayoutInfo layout = FieldBuild.Restart().GetFurnitureLayoutData(Data.AreaData.eArea.COUNTRYSIDE, 0);
		Assert.Equal((Furniture.Type.Table, 2, new Vector2(0.4f, -0.2f), 3), (layout.type, layout.id, layout.pos, layout.territory_id));
	}

	[Fact]
	public void BoughtClothesArriveAsOneItemInTheWardrobeAndSellForAFifth() {
		Data data = FieldBuild.Data();
		data.SetCoinCount(1000);
		data.shop_data.Replace();
		Data.ShopData.Product product = data.shop_data.products[(int)Data.ShopType.Clothes].list[0];
		Clothes.Type type = (Clothes.Type)product.type;

		// FieldShop.FixBuy on the clothes floor
		data.clothes_stock.SetDeliveryBox(DateTime.Now.Ticks, new Clothes.Set(type, product.id));
		int price = Price.BuyClothes(type, product.id);
		data.SetCoinCount(data.coin - price);
		// FieldClothes.AcceptDeliveryBox, FinishedAcceptEffect
		Clothes.Set clothes = data.clothes_stock.delivery_list[0].clothes;
		Assert.Equal((type, product.id), (clothes.GetClothesType(), clothes.GetValue(clothes.GetClothesType())));
		Assert.True(data.clothes_stock.IsPossibleAdd(type, product.id));
		data.clothes_stock.AddStock(clothes);
		data.clothes_stock.RemoveDeliveryBox();
		Assert.Equal((1, 1), (data.clothes_stock.total_count, data.clothes_stock.units[product.type].counts[product.id]));
		// FieldDressup.FixSales
		data.SetCoinCount(data.coin + Price.SalesClothes(type, product.id));
		data.clothes_stock.DelStock(type, product.id);
		Assert.Equal((1000 - price + price / 5, 0), (data.coin, data.clothes_stock.total_count));
	}

	// FieldDressup.Fix: the worn piece goes back to the wardrobe; the same piece again takes it off (FieldDressupDog.FixMerge)
	static void Dress(Data data, int dog, Clothes.Type tab, int new_id) {
		int old_id = data.worker[dog].clothes.GetValue(tab);
		data.clothes_stock.AddStock(tab, old_id);
		Clothes.Set now = data.worker[dog].clothes;
		if(old_id != new_id) {
			data.clothes_stock.DelStock(tab, new_id);
			now.Merge(new Clothes.Set(tab, new_id));
		} else {
			now.Merge(new Clothes.Set(tab, Clothes.ClothesMax[(int)tab]));
		}
		data.SetClothes(dog, now);
	}

	[Fact]
	public void DressingADogTakesFromTheWardrobeAndTakingOffPutsBack() {
		Data data = FieldBuild.Data();
		data.clothes_stock.AddStock(Clothes.Type.Head, 3);
		data.clothes_stock.AddStock(Clothes.Type.Head, 7);
		data.clothes_stock.AddStock(Clothes.Type.Tops, 5);
		Dress(data, 0, Clothes.Type.Head, 3);
		Dress(data, 0, Clothes.Type.Tops, 5);
		Dress(data, 0, Clothes.Type.Head, 7);
		Assert.True(Clothes.Equals(new Clothes.Set(7, 5, -1), data.worker[0].clothes));
		Assert.Equal((1, 0, 0), (data.clothes_stock.units[0].counts[3], data.clothes_stock.units[0].counts[7], data.clothes_stock.units[1].counts[5]));
		Dress(data, 0, Clothes.Type.Head, 7);
		Assert.True(Clothes.Equals(new Clothes.Set(-1, 5, -1), data.worker[0].clothes));
		Assert.Equal(1, data.clothes_stock.units[0].counts[7]);
		Assert.True(data.worker[0].clothes.IsEnabled());
	}

	internal static PaintController Paint(Manager m) {
		PaintController paint = FieldBuild.Child<PaintController>(m.transform, "paint");
		FieldBuild.Child<TouchEvent>(paint.transform, "slider");
		foreach(string name in new[] { "contents", "limit_left", "limit_right", "bg" }) {
			FieldBuild.Node(paint.transform, "slider/" + name);
		}
		FieldBuild.Node(paint.transform, "wagon/bg");
		foreach(string name in new[] { "icon_set", "icon_reset", "b_back", "wagon/icon_wagon_0", "wagon/icon_wagon_1", "wagon/icon_wagon_2", "wagon/icon_wagon_3", "wagon/icon_wagon_4" }) {
			FieldBuild.Button(paint.transform, name);
		}
		// the palette buttons are prefabs
		FieldBuild.UntilPrefab(() => paint.Init(m));
		return paint;
	}

	[Fact]
	public void MakeoverPaletteColourBecomesTheWagonsAndIsSelectedNextTime() {
		Data data = FieldBuild.Data();
		PaintController paint = Paint(FieldBuild.Manager(data));
		Assert.Equal(5, paint.parts_color.Count);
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

	[Fact]
	public void ColorPickerStartsOnTheWagonPinkAndPicksFromTheTappedHue() {
		ColorPicker picker = new GameObject("color_picker_root").AddComponent<ColorPicker>();
		SpriteRenderer spectrum = FieldBuild.Child<SpriteRenderer>(picker.transform, "spectrum");
		spectrum.size = new Vector2(0.1f, 1f);
		spectrum.gameObject.AddComponent<TouchEvent>();
		FieldBuild.Node(spectrum.transform, "slider");
		SpriteRenderer board = FieldBuild.Child<SpriteRenderer>(picker.transform, "color_picker");
		board.size = new Vector2(1f, 1f);
		board.gameObject.AddComponent<TouchEvent>();
		FieldBuild.Node(board.transform, "selector");
		Engine.Frame();
		Assert.Equal((0f, 0.37f, 1f), (picker.H, (float)Math.Round(picker.S, 2), picker.B));

		// a tap at a third of the spectrum: green, at the same saturation and brightness
		TouchEvent touch = spectrum.GetComponent<TouchEvent>();
		touch.param.pos = new Vector2(0.05f, 1f / 3f);
		touch.ClickDown.Invoke();
		Assert.Equal((0.33f, 0.37f, 1f), ((float)Math.Round(picker.H, 2), (float)Math.Round(picker.S, 2), picker.B));
		// the top right corner of the board is the pure hue
		touch = board.GetComponent<TouchEvent>();
		touch.param.pos = new Vector2(picker.Width, picker.Height);
		touch.ClickDown.Invoke();
		Assert.Equal("#00FF00", picker.Hex);
	}

	static FieldMainChange MainChange(Manager m) {
		FieldMainChange field = FieldBuild.Child<FieldMainChange>(m.transform, "main_change");
		foreach(string name in new[] { "ok_button", "close_button", "movie_button" }) {
			FieldBuild.Button(field.transform, "Background/Bg/" + name);
		}
		// the dogs are made from a prefab
		FieldBuild.UntilPrefab(() => field.Init(m, null));
		return field;
	}

	static bool Enabled(FieldMainChange field, string button) {
		return field.transform.Find("Background/Bg/" + button).GetComponent<BoxCollider2D>().enabled;
	}

	[Fact]
	public void MainChangeTicketComesFromTheVideoAndOpensNothingBeforeADogIsChosen() {
		Data data = FieldBuild.Data();
		FieldMainChange field = MainChange(FieldBuild.Manager(data));
		Assert.Equal((false, true), (Enabled(field, "ok_button"), Enabled(field, "movie_button")));
		// the smoke over the button is a prefab
		FieldBuild.UntilPrefab(() => field.PlayedVideo());
		Assert.Equal((false, false), (Enabled(field, "ok_button"), Enabled(field, "movie_button")));
		Assert.Equal(1, FieldBuild.Restart().main_change);
		field = MainChange(FieldBuild.Manager(Data.Init()));
		Assert.Equal((false, false), (Enabled(field, "ok_button"), Enabled(field, "movie_button")));
	}

	[Fact]
	public void TutorialMissionsOpenTheControllersAndAreRecordedOnce() {
		Program.Load("wagon_0");
		Assert.NotNull(Tutorial.IsControllerAchievement(UIBottomContents.ControllerType.Furniture));
		Assert.Null(Tutorial.IsControllerAchievement(UIBottomContents.ControllerType.Camera));
		Assert.NotNull(Tutorial.IsShop2FAchievement());
		// FieldShop.FixBuy
		Assert.True(Tutorial.SetMissionAchieved(Data.MissionData.CategoryType.Furniture, 0));
		Assert.False(Tutorial.SetMissionAchieved(Data.MissionData.CategoryType.Furniture, 0));
		Assert.Null(Tutorial.IsControllerAchievement(UIBottomContents.ControllerType.Furniture));
		Assert.Equal(new[] { UIBottomContents.ControllerType.Furniture }, Tutorial.GetUnlockController(Data.MissionData.CategoryType.Furniture, 0));
		Assert.Equal(1, FieldBuild.Restart().MissionAchievement(Data.MissionData.CategoryType.Furniture, 0));
	}

	[Fact]
	public void ShopLineUpIsKeptForHalfAnHourAndReplacedAfterTheVideo() {
		Data.ShopData shop = FieldBuild.Data().shop_data;
		shop.Replace();
		List<Data.ShopData.Product> furniture = shop.products[(int)Data.ShopType.Furniture].list;
		List<Data.ShopData.Product> clothes = shop.products[(int)Data.ShopType.Clothes].list;
		Assert.Equal(Data.ShopData.ProductMax, furniture.Select(p => Price.BuyFurniture((Furniture.Type)p.type, p.id) + "/" + p.type + "/" + p.id).Distinct().Count());
		Assert.Equal(Data.ShopData.ProductMax, clothes.Select(p => Price.BuyClothes((Clothes.Type)p.type, p.id) + "/" + p.type + "/" + p.id).Distinct().Count());
		shop.Replace();
		Assert.Same(furniture, shop.products[0].list);
		shop.time -= (Data.ShopData.ReplaceTime + 1) * TimeSpan.TicksPerSecond;
		shop.Replace();
		Assert.NotSame(furniture, shop.products[0].list);
		// FieldShop.DeleteProductAll
		furniture = shop.products[0].list;
		shop.Replace(true);
		Assert.NotSame(furniture, shop.products[0].list);
	}

	[Fact]
	public void TheFirstShowerIsRequiredAndGoesBackOnlyWhenAnotherTakesItsPlace() {
		Manager m = FieldBuild.Manager(FieldBuild.Data());
		Territory wagon = FieldBuild.Territory<Territory>(m, Territory.Type.Wagon, 0);
		wagon.Init(m);
		Furniture first = FieldBuild.Furniture(m, Furniture.Type.Shower, 0);
		first.AddToTerritory(wagon);
		Furniture table = FieldBuild.Furniture(m, Furniture.Type.Table, 0);
		table.AddToTerritory(wagon);
		// FurnitureController.OnPutBack needs a replacement
		Assert.Null(wagon.SearchReplacementFurniture(Furniture.Type.Shower));
		Assert.Same(table, wagon.SearchReplacementFurniture(Furniture.Type.Table));
		Furniture second = FieldBuild.Furniture(m, Furniture.Type.Shower, 1);
		second.AddToTerritory(wagon);
		Assert.Same(first, m.RequiredFurniture(Furniture.Type.Shower));
		Assert.Same(second, wagon.SearchReplacementFurniture(Furniture.Type.Shower));
		// Furniture.Destroy
		Assert.True(wagon.RemoveRequiredFurniture(first));
		first.RemoveFromTerritory();
		Assert.Same(second, m.RequiredFurniture(Furniture.Type.Shower));
		Assert.False(wagon.RemoveRequiredFurniture(second));
		Assert.True(wagon.RemoveRequiredFurniture(table));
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
