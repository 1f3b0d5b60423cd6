using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class FieldTests : GameTest
{
	// the shop as Post leaves it, a product touched (OnTouch); the sales window, select mark and clerk are prefabs
	static FieldShop Shop(Manager m, Data.ShopType floor, object product) {
		FieldShop shop = FieldBuild.Field<FieldShop>(m, Field.Type.Shop);
		shop.floor = floor;
		FieldBuild.Set(shop, "bg_delivery_video", FieldBuild.Child<SpriteRenderer>(shop.transform, "Frame/bg_delivery_video"));
		shop.clerk.character = new GameObject("cat").AddComponent<Character>();
		Transform sales = FieldBuild.Node(shop.transform, "sales");
		FieldBuild.Child<CustomText>(sales, "price/text");
		foreach(string name in new[] { "price/bg", "icon", "bg" }) {
			FieldBuild.Child<SpriteRenderer>(sales, name);
		}
		FieldBuild.Button(sales, "ok_button");
		FieldBuild.Button(sales, "close_button");
		shop.sales = new Field.Sales(sales.gameObject) { product = product };
		FieldBuild.Set(shop, "select", new Common.Select { selected = new FieldShop.Product() });
		return shop;
	}

	// the stock count on the frame of the storage (Post)
	static T Storage<T>(Data data, Common.StockImage.Type type) where T : FieldFurniture {
		T field = FieldBuild.Field<T>(FieldBuild.Manager(data), type == Common.StockImage.Type.Furniture ? Field.Type.Furniture : Field.Type.Clothes);
		Transform stock = FieldBuild.Node(field.transform, "Frame/stock_area/stock");
		stock.gameObject.AddComponent<SpriteRenderer>();
		FieldBuild.Child<SpriteRenderer>(stock, "bg");
		FieldBuild.Child<CustomText>(stock, "text");
		FieldBuild.Set(field, "stock_count", new Common.StockImage(type, stock.gameObject, data));
		return field;
	}

	[Fact]
	public void ShopPurchasePaysTheCoinsAndTheDeliveryFillsTheStock() {
		Program.Load("wagon_0");
		Manager m = Manager.GetSceneManager();
		Data data = m.data;
		data.SetCoinCount(3000);
		data.shop_data.Replace();
		Data.ShopData.Product product = data.shop_data.products[(int)Data.ShopType.Furniture].list[0];
		Furniture.Type type = (Furniture.Type)product.type;
		int price = Price.BuyFurniture(type, product.id);
		FieldShop shop = Shop(m, Data.ShopType.Furniture, FieldBuild.Furniture(m, type, product.id));
		// the clerk's thanks is a prefab
		FieldBuild.UntilPrefab(() => shop.FixBuy());
		Assert.Equal((3000 - price, 1, null), (data.coin, data.furniture_stock.purchase_count, shop.sales));
		// SetProductToSoldout once the box left (its smoke, a prefab, comes first)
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

		// the box accepted: it goes into the storage (the stock's smoke is a prefab)
		FieldFurniture field = Storage<FieldFurniture>(data, Common.StockImage.Type.Furniture);
		FieldBuild.Set(field, "furniture_stock", data.furniture_stock);
		FieldBuild.Set(field, "delivery_boxes", new[] { new FieldFurniture.DeliveryBox { product = new Field.Product(FieldBuild.Furniture(field, type, product.id).gameObject) } });
		FieldBuild.UntilPrefab(() => field.FinishedAcceptEffect());
		Assert.Equal((1, 1), (data.furniture_stock.units[product.type].counts[product.id], data.furniture_stock.total_count));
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
		Program.Load("wagon_0");
		Manager m = Manager.GetSceneManager();
		Data data = m.data;
		data.SetCoinCount(1000);
		data.shop_data.Replace();
		Data.ShopData.Product product = data.shop_data.products[(int)Data.ShopType.Clothes].list[0];
		Clothes.Type type = (Clothes.Type)product.type;
		int price = Price.BuyClothes(type, product.id);
		FieldBuild.UntilPrefab(() => Shop(m, Data.ShopType.Clothes, product).FixBuy());
		Clothes.Set clothes = Assert.Single(data.clothes_stock.delivery_list).clothes;
		Assert.Equal((type, product.id), (clothes.GetClothesType(), clothes.GetValue(clothes.GetClothesType())));
		Assert.Equal((1000 - price, 1), (data.coin, data.clothes_stock.purchase_count));

		FieldClothes field = Storage<FieldClothes>(data, Common.StockImage.Type.Clothes);
		FieldBuild.Set(field, "clothes_stock", data.clothes_stock);
		FieldBuild.UntilPrefab(() => field.FinishedAcceptEffect());
		Assert.Equal((1, 1), (data.clothes_stock.total_count, data.clothes_stock.units[product.type].counts[product.id]));
		Assert.Empty(data.clothes_stock.delivery_list);
		// FieldDressup.FixSales pays a fifth back (it starts with its smoke, a prefab)
		Assert.Equal(price / 5, Price.SalesClothes(type, product.id));
	}

	// the dressing room as FieldDressup.Init and FieldDressupDog.Post leave it; the dog is the character prefab
	// (CharacterDressup.CreateDressup): here its parts hold nothing
	static FieldDressup DressingRoom(Manager m) {
		FieldDressupDog room = FieldBuild.Field<FieldDressupDog>(m, Field.Type.DressUpDog);
		Territory inside = FieldBuild.Territory<Territory>(room, Territory.Type.Anonymous, 0);
		inside.Init(room);
		CharacterDressup dog = new GameObject("dog_0").AddComponent<CharacterDressup>();
		dog.SetType(Character.Type.Dog, 0);
		FieldBuild.Set(dog, "parts", Enumerable.Range(0, (int)CharacterParts.Parts.Max).Select(i => new CharacterParts(null)).ToList());
		dog.SetTerritory(inside);
		FieldBuild.Set(room, "current", dog);
		FieldDressup field = FieldBuild.Field<FieldDressup>(m, Field.Type.DressUp);
		field.dressup = room;
		return field;
	}

	// a mannequin touched (SetSelectContents: its select mark is a prefab), then Fix; the dog's new clothes are prefabs
	static void Dress(FieldDressup field, Clothes.Type tab, int id) {
		Clothes.Set clothes = new Clothes.Set(tab, id);
		FieldBuild.Set(field, "tab", tab);
		FieldBuild.Set(field, "select", new Common.Select { selected = new FieldMakeover.SelectContents(null, clothes) });
		FieldBuild.Set(field, "trial_clothes", clothes);
		FieldBuild.UntilPrefab(() => field.Fix());
	}

	[Fact]
	public void DressingADogTakesFromTheWardrobeAndTakingOffPutsBack() {
		Data data = FieldBuild.Data();
		data.clothes_stock.AddStock(Clothes.Type.Head, 3);
		data.clothes_stock.AddStock(Clothes.Type.Head, 7);
		data.clothes_stock.AddStock(Clothes.Type.Tops, 5);
		FieldDressup field = DressingRoom(FieldBuild.Manager(data));
		Dress(field, Clothes.Type.Head, 3);
		Dress(field, Clothes.Type.Tops, 5);
		Dress(field, Clothes.Type.Head, 7);
		Assert.True(Clothes.Equals(new Clothes.Set(7, 5, -1), data.worker[0].clothes));
		Assert.Equal((1, 0, 0), (data.clothes_stock.units[0].counts[3], data.clothes_stock.units[0].counts[7], data.clothes_stock.units[1].counts[5]));
		// the same piece again takes it off
		Dress(field, Clothes.Type.Head, 7);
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
