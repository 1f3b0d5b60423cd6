using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;
using Area = Data.AreaData.eArea;
using FoodType = Data.eFoodType;
using WorkerState = ParttimeManager.eState;

// The crepe wagon's business, the part-timers, harvest, flyers, travel and catering.
public class WagonTests : GameTest
{
	Manager m;
	Data data;
	UI ui;

	// The wagon scene as the Host builds it. Its start stops at PrefabData.Init (no prefabs on the stand-in),
	// so the managers it would make from prefabs are put on plain objects, as their Init leaves them.
	void Wagon() {
		Program.Load("wagon_0");
		m = Manager.GetSceneManager();
		data = m.data;
		CustomerManager cm = Install<CustomerManager>();
		Set(cm, "data", data);
		m.customer_mg = CustomerManager.Init(m);
		ParttimeManager pm = Install<ParttimeManager>();
		Set(pm, "data", data);
		Set(pm, "cm", cm);
		Set(pm, "worker", data.worker);
		m.parttime_mg = ParttimeManager.Init(m);
		SpriteCommon.Init();
		CrepeManager.Init(data, data.store_data[(int)m.area]);
		ui = Install<UI>();
		Set(ui, "data", data);
		Set(ui, "m", m);
	}

	static T Install<T>() where T : MonoBehaviour {
		T c = new GameObject(typeof(T).Name).AddComponent<T>();
		Set(typeof(T), "instance", c);
		return c;
	}

	static void Set(object target, string name, object value) {
		Type t = target as Type ?? target.GetType();
		FieldInfo f = null;
		for (; f == null; t = t.BaseType) f = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly);
		f.SetValue(target is Type ? null : target, value);
	}

	// The time away, as the wagon's start runs it: one turn a second.
	void Away(int seconds) {
		typeof(Manager).GetMethod("ReStartApplication", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m, new object[] { seconds });
		Manager.restart = false;
	}

	// As FieldJobs hires a dog into a wagon; bones as the status window gives them.
	void Hire(int id, Area area, int bones = 0) {
		data.SetWorkerOrder(id);
		data.SetWorkPlace(id, Data.ePlace.WORK_AREA);
		data.SetLevelAndWorking(id);
		data.AddCharacterCleanliness(id, 100);
		data.AddCharacterHunger(id, 100);
		data.AddCharacterSleepiness(id, 100);
		List<int>[] parttimers = new List<int>[(int)Area.MAX];
		parttimers[(int)area] = new List<int>(data.store_data[(int)area].visit_parttimer) { id };
		data.SaveParttimer(parttimers);
		data.SetDogExp(id, bones);
	}

	void Stock(Area area, FoodType food, int count) {
		Data.StoreData.Fridge fridge = data.store_data[(int)area].fridge;
		for (int i = 0; i < count; i++) fridge.Add(area, food, fridge.Reserved(food));
	}

	// As a flyer brings a customer (ParttimeManager.CheckFlyer).
	int Customer(Area area) {
		int id = CustomerManager.CreateCustomerId(area);
		CustomerManager.CreateCustomer(area, id);
		m.customer_mg.AddCustomer(area, id);
		return id;
	}

	// Customers at the town's counter, their orders as given.
	int[] Counter(params FoodType[] orders) {
		data.SetStoreReg(Area.TOWN, 1);
		int[] ids = Array.ConvertAll(orders, o => Customer(Area.TOWN));
		for (int i = 0; i < 12; i++) m.customer_mg.CheckCusotmerReg();
		for (int i = 0; i < ids.Length; i++) data.SetRequestFood(Area.TOWN, ids[i], orders[i]);
		return ids;
	}

	static Character Plain(int id) {
		Character c = new GameObject("dog_" + id).AddComponent<Character>();
		c.id = id;
		c.territory = new GameObject("territory").AddComponent<Territory>();
		return c;
	}

	[Fact]
	public void Job3_CustomerQueuesOrdersIsServedAndPays() {
		Wagon();
		data.SetStoreReg(Area.TOWN, 1);
		Hire(1, Area.TOWN);
		Stock(Area.TOWN, FoodType.STRAWBERRY, 9);
		Customer(Area.TOWN);
		Away(60);
		Data.StoreData town = data.store_data[(int)Area.TOWN];
		Assert.Equal(Price.BuyCrepe(FoodType.STRAWBERRY), data.coin);
		Assert.Equal(0, town.stock_sales);
		Assert.Equal(8, town.fridge.GetFoodCount()[(int)FoodType.STRAWBERRY]);
		Assert.Empty(town.order_customer);
		Assert.Equal(1, data.total_cusutomer);
		Assert.Equal(Area.COUNTRYSIDE, data.main_area);
	}

	[Fact]
	public void Job4_HiredWorkerIsAssignedAndLevelsUp() {
		Wagon();
		Hire(1, Area.COUNTRYSIDE);
		m.parttime_mg.CheckParttimerReg();
		Assert.Equal(WorkerState.NONE, data.worker[1].state);
		for (int i = 0; i < 3; i++) data.SetDogExp(1, 1);
		Assert.True(data.level_up);
		m.parttime_mg.CheckParttimerReg();
		Assert.Equal(WorkerState.GO_FLYER, data.worker[1].state);
		Rank rank = new GameObject("Rank").AddComponent<Rank>();
		for (int i = 0; i < Rank.RankMax; i++) rank.starts[i] = new GameObject("star_" + i).AddComponent<SpriteRenderer>();
		rank.Set(data.worker[1].level);
		Assert.Equal(new[] { "RED", "RED", "BLACK", "BLACK", "BLACK" }, Array.ConvertAll(rank.starts, s => s.sprite.name));
	}

	[Fact]
	public void Job5_HarvestWorkerFillsTheFridge() {
		Wagon();
		Hire(1, Area.COUNTRYSIDE, 8);
		data.SetWorkingAll(1, -1, -1, 1);
		Away(60);
		Assert.Equal(5, data.store_data[0].fridge.GetFoodCount()[(int)FoodType.STRAWBERRY]);
	}

	[Fact]
	public void Job6_FlyerWorkerBringsCustomers() {
		Wagon();
		Hire(1, Area.COUNTRYSIDE, 3);
		data.SetWorkingAll(1, -1, 1, -1);
		Away(25);
		Data.StoreData store = data.store_data[0];
		Assert.Equal(1, store.wait_customer.Count + store.order_customer.Count);
		Assert.Equal(1, data.total_cusutomer);
		Assert.Equal(WorkerState.FLYER, data.worker[1].state);
	}

	[Fact]
	public void Job7_MapMarkerTravelsToAnotherWagon() {
		Engine.scene_loader = Program.Load;
		SceneManager.LoadSceneAsync("wagon_0");
		Engine.Frame();
		m = Manager.GetSceneManager();
		data = m.data;
		Set(Install<UI>(), "m", m);
		data.SetStoreReg(Area.TOWN, 1);
		FieldMap map = new GameObject("FieldMap").AddComponent<FieldMap>();
		map.m = m;
		map.data = data;
		map.ChangeMap(Manager.SceneType.Store, Area.TOWN, 0);
		Engine.Run(300);
		Loading.state = Loading.State.None;
		Engine.scene_loader = null;
		Assert.NotNull(GameObject.Find("wagon_1"));
		Assert.Null(GameObject.Find("wagon_0"));
		Assert.Null(GameObject.Find("loading"));
		Assert.Equal(Area.TOWN, Manager.GetSceneManager().area);
		Assert.Equal(Area.TOWN, data.main_area);
	}

	[Fact]
	public void Job20_CateringCanBeCancelledUntilTheDriverLeaves() {
		Wagon();
		Services services = Install<Services>();
		Set(services, "m", m);
		Character dog = Plain(data.main_id), driver = Plain(1);
		Assert.True(Services.CanRequestCatering(dog));
		// what RequestCatering leaves (its driver is a prefab character)
		services.catering_customer = dog;
		services.catering_driver = driver;
		driver.target.purpose = Target.Purpose.CateringDeliveryStart;
		Assert.True(Services.IsMainCatering());
		Assert.False(Services.CancelCatering(dog));
		driver.target.purpose = Target.Purpose.CateringBikeOff;
		Assert.True(Services.CancelCatering(dog));
		Assert.False(Services.IsMainCatering());
		Assert.False(Services.CanRequestCatering(dog));
		Services.FinishedCatering();
		Assert.True(Services.CanRequestCatering(dog));
	}

	[Fact]
	public void CounterTakesThreeCustomersAndTheNextQueues() {
		Wagon();
		data.SetStoreReg(Area.TOWN, 1);
		int[] ids = { Customer(Area.TOWN), Customer(Area.TOWN), Customer(Area.TOWN), Customer(Area.TOWN) };
		for (int i = 0; i < 12; i++) m.customer_mg.CheckCusotmerReg();
		Data.StoreData town = data.store_data[(int)Area.TOWN];
		Assert.Equal(new[] { ids[0], ids[1], ids[2] }, town.order_customer.ToArray().OrderBy(a => a));
		for (int plate = 0; plate < 3; plate++) {
			Data.StoreData.Customer customer = town.customers[town.plates[plate].wait_chara];
			Assert.Equal(Data.StoreData.Customer.eState.WAIT_PURCHASE_1 + plate, customer.state);
			Assert.Equal(FoodType.STRAWBERRY, customer.request_food);
		}
		Assert.Equal(new[] { ids[3] }, town.wait_customer);
		Assert.Equal(Data.StoreData.Customer.eState.WAIT_PROCESSION, town.customers[ids[3]].state);
	}

	[Fact]
	public void PaymentFollowsTheOrderAndAwaySalesArePaidOnce() {
		Wagon();
		int[] ids = Counter(FoodType.BANANA, FoodType.BANANA, FoodType.NONE);
		Data.StoreData town = data.store_data[(int)Area.TOWN];
		data.SetRequestDrink(Area.TOWN, ids[2], Data.DrinkType.Grape);
		town.plates[0].cook_crepe.food_type = FoodType.BANANA;
		ParttimeManager.GiftCrepe(Area.TOWN, 0, 1);
		town.plates[0].cook_crepe.food_type = FoodType.STRAWBERRY;
		ParttimeManager.GiftCrepe(Area.TOWN, 0, 1);
		ParttimeManager.GiftDrink(Area.TOWN, 1, ids[2], Data.DrinkType.Banana, 1);
		Assert.Equal(new[] { ids[0], ids[1], ids[2] }, town.eating_customer);
		Assert.Equal(15 + 5 + 10 / 2, town.stock_sales);
		Assert.Equal(0, data.coin);
		ParttimeManager.GetStockSales(Area.TOWN);
		ParttimeManager.GetStockSales(Area.TOWN);
		Assert.Equal(25, data.coin);
		Assert.Equal(0, town.stock_sales);
	}

	[Fact]
	public void DrinkOnlyOrderIsPouredAndServedWithoutFood() {
		Wagon();
		Hire(1, Area.TOWN);
		int[] ids = Counter(FoodType.NONE);
		data.SetRequestDrink(Area.TOWN, ids[0], Data.DrinkType.Grape);
		Away(20);
		Assert.Equal(Price.BuyDrink(Data.DrinkType.Grape), data.coin);
		Assert.Equal(Data.StoreData.Drink.eState.NONE, data.store_data[(int)Area.TOWN].drink[0].state);
		Assert.Empty(data.store_data[(int)Area.TOWN].order_customer);
	}

	// While away each turn is a second: every crepe bakes in 5 turns and burns 30 turns later.
	[Fact]
	public void EveryCrepeBakesInItsTimeWhileAway() {
		Data.StoreData store = new Data.StoreData(Area.COUNTRYSIDE);
		Data.StoreData.Crepe crepe = store.plates[0].cook_crepe;
		Manager.restart = true;
		int[] turns = new int[3];
		for (int n = 0; n < 2; n++) {
			CrepeManager.Baking(crepe, 5);
			for (turns[n] = 0; crepe.state == Data.StoreData.Crepe.eState.BAKING; turns[n]++) CrepeManager.Monitoring(store);
			crepe.SetState(Data.StoreData.Crepe.eState.NONE);
		}
		CrepeManager.Baking(crepe, 5);
		for (turns[2] = 0; crepe.state != Data.StoreData.Crepe.eState.BURNT; turns[2]++) CrepeManager.Monitoring(store);
		Manager.restart = false;
		Assert.Equal(new[] { 5, 5, 35 }, turns);
	}

	[Fact]
	public void BoughtWorkerAddsAPlaceAtItsWagonOnly() {
		Wagon();
		FieldJobs jobs = new GameObject("FieldJobs").AddComponent<FieldJobs>();
		jobs.data = data;
		ButtonObject fix = new GameObject("b_fix").AddComponent<ButtonObject>();
		fix.GetComponent<BoxCollider2D>().enabled = false;
		Set(jobs, "fix_button", fix);
		Hire(1, Area.COUNTRYSIDE);
		Hire(2, Area.COUNTRYSIDE);
		Hire(3, Area.COUNTRYSIDE);
		Assert.False(jobs._CanCtrlButtonEnabled());
		StandardPurchasingModule.ClearBoughtForTest();
		StandardPurchasingModule.MarkBoughtForTest(Purchaser.kProductIDNonConsumable[(int)Purchaser.eTYPE.PANDA]);
		m.purchaser.InitializePurchasing();
		m.purchaser.BuyNonConsumable(Purchaser.eTYPE.PANDA);
		StandardPurchasingModule.ClearBoughtForTest();
		Assert.Equal(1, data.worker[10].level);
		Assert.Equal(4, data.GetParttimerMax(Area.COUNTRYSIDE));
		Assert.Equal(3, data.GetParttimerMax(Area.TOWN));
		Assert.True(jobs._CanCtrlButtonEnabled());
		data.store_data[0].visit_parttimer = new List<int> { 1, 2, 3, 10 };
		data.store_data[1].visit_parttimer = new List<int> { 4, 5, 6, 7 };
		data.worker[7].place = Data.ePlace.WORK_AREA;
		data.SetRestrict();
		Assert.Equal(4, data.store_data[0].visit_parttimer.Count);
		Assert.Equal(new[] { 4, 5, 6 }, data.store_data[1].visit_parttimer);
		Assert.Equal(Data.ePlace.NONE, data.worker[7].place);
	}

	[Fact]
	public void HolidayFromTheStatusWindowTakesTheWorkerOffTheWagon() {
		Wagon();
		Hire(1, Area.TOWN);
		Stock(Area.TOWN, FoodType.STRAWBERRY, 9);
		data.SetUseKitchen((int)Area.TOWN, 2, 1);
		UIBottomContents status = new GameObject("UIBottomContents").AddComponent<UIBottomContents>();
		Set(status, "m", m);
		status.status_dog_id = 1;
		Assert.Equal(1, status.GoHoliday());
		Assert.Equal(-1, data.store_data[(int)Area.TOWN].plates[2].use_chara);
		Assert.Equal(Data.ePlace.VILLA_AREA, data.worker[1].place);
		Assert.Contains(1, data.villa_data.visit_list);
		Counter(FoodType.STRAWBERRY);
		m.parttime_mg.CheckParttimerReg();
		Assert.Equal(WorkerState.NONE, data.worker[1].state);
	}

	[Theory]
	[InlineData(2, 1, new[] { 1, -1, -1 })]
	[InlineData(3, 2, new[] { 1, 1, -1 })]
	[InlineData(8, 3, new[] { 1, 1, 1 })]
	[InlineData(100, 5, new[] { 1, 1, 1 })]
	public void BonesLevelUpAWorkerAndOpenItsWorks(int bones, int level, int[] working) {
		Data d = Data.Init();
		d.SetLevelAndWorking(1);
		d.SetDogExp(1, bones);
		Assert.Equal(level, d.worker[1].level);
		Assert.Equal(working, d.worker[1].working);
		Assert.Equal(level > 1, d.level_up);
		d.SetDogExp(2, 10);
		Assert.Equal(-1, d.worker[2].level);
	}

	[Fact]
	public void HarvestPlantRegrowsAfterReaping() {
		GameObject field_obj = new GameObject("FieldHarvest");
		field_obj.SetActive(false);
		FieldHarvest field = field_obj.AddComponent<FieldHarvest>();
		field.type = Field.Type.HarvestStrawberry;
		GameObject plant = new GameObject("strawberry");
		plant.AddComponent<SpriteRenderer>();
		new GameObject("touch").AddComponent<TouchEvent>().transform.SetParent(plant.transform);
		Harvest harvest = plant.AddComponent<Harvest>();
		harvest.Init(field);
		Assert.True(harvest.DoReap());
		Assert.False(harvest.DoReap());
		harvest.FinishReap();
		Engine.Run(270);
		harvest.touch.ClickDown.Invoke();
		Assert.Equal(Harvest.eState.NONE, harvest.state);
		Engine.Run(40);
		Assert.Equal(Harvest.eState.RIPE, harvest.state);
		Assert.Equal(1f, harvest.sr.color.a);
	}

	[Fact]
	public void HarvestFieldsOfUnreachedAreasStayLocked() {
		Wagon();
		UIBottomHarvest bottom = new GameObject("UIBottomHarvest").AddComponent<UIBottomHarvest>();
		for (int i = 0; i < bottom.buttons.Length; i++) {
			bottom.buttons[i] = new GameObject("button_" + i).AddComponent<ButtonObject>();
			bottom.buttons[i].mark = new GameObject("mark").AddComponent<SpriteRenderer>();
		}
		bottom.Init(m);
		Assert.False(bottom.PushedHarvestBanana());
		Assert.False(bottom.PushedHarvestFish());
		Assert.False(bottom.PushedHarvestGrape());
		Assert.False(bottom.PushedHarvestMushroom());
		Assert.Equal("LockIcon", bottom.GetButton(FoodType.BANANA).mark.sprite.name);
		Assert.Null(bottom.GetButton(FoodType.STRAWBERRY).mark.sprite);
	}

	[Fact]
	public void CustomerCounterCountsTheCurrentWagonOnly() {
		Wagon();
		GameObject root = new GameObject("UICrepeCustomer");
		root.transform.SetParent(ui.transform);
		root.AddComponent<Animation>();
		root.AddComponent<TouchEvent>();
		GameObject contents = new GameObject("contents");
		contents.transform.SetParent(root.transform);
		new GameObject("text").AddComponent<CustomText>().transform.SetParent(contents.transform);
		UICrepeCustomer counter = root.AddComponent<UICrepeCustomer>();
		counter.Init(m);
		Set(ui, "ui_crepe_customer", counter);
		UI.SetCustomerCount(Area.COUNTRYSIDE, 2);
		UI.AddCustomerCount(Area.COUNTRYSIDE);
		UI.AddCustomerCount(Area.TOWN);
		UI.DelCustomerCount(Area.COUNTRYSIDE);
		Assert.Equal(2, counter.customer_count);
	}
}
