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

	// A scene as the Host builds it. Its start stops at PrefabData.Init (no prefabs on the stand-in). CustomerManager.Init
	// and ParttimeManager.Init stop at their data-holder prefab: their instance is a bare object given what Init gives it
	// (the resume callback too), then the real Init goes on.
	void Start(string scene) {
		Program.Load(scene);
		m = Manager.GetSceneManager();
		data = m.data;
		// Fields are set before the Init that uses each instance, and pm's before its callback is
		// registered.
		CustomerManager cm = FieldBuild.Install<CustomerManager>();
		FieldBuild.Set(cm, "data", data);
		m.customer_mg = CustomerManager.Init(m);
		ParttimeManager pm = FieldBuild.Install<ParttimeManager>();
		FieldBuild.Set(pm, "cm", cm);
		FieldBuild.Set(pm, "data", data);
		FieldBuild.Set(pm, "worker", data.worker);
		Manager.AddResumeCallback(pm.ResumeNotify);
		m.parttime_mg = ParttimeManager.Init(m);
	}

	// the wagon, its store's crepes given to CrepeManager as the wagon's start does
	void Wagon() {
		Start("wagon_0");
		CrepeManager.Init(data, data.store_data[(int)m.area]);
	}

	// The time away, as the wagon's start runs it: one turn a second.
	void Away(int seconds) {
		// ReStartApplication is private, hence reflection. The flag is cleared afterwards so later
		// steps run as live play, not as time away.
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
		// Only the hired area's list is set, holding that area's current part-timers plus this
		// dog. The other areas stay null.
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
		// Repeated so every customer moves as far along as the counter allows. Orders are set once
		// they are there.
		for (int i = 0; i < 12; i++) m.customer_mg.CheckCusotmerReg();
		for (int i = 0; i < ids.Length; i++) data.SetRequestFood(Area.TOWN, ids[i], orders[i]);
		return ids;
	}

	[Fact]
	public void CustomerQueuesOrdersIsServedAndPays() {
		Wagon();
		data.SetStoreReg(Area.TOWN, 1);
		Hire(1, Area.TOWN);
		Stock(Area.TOWN, FoodType.STRAWBERRY, 9);
		Customer(Area.TOWN);
		Away(60);
		// One crepe from stock (9 to 8) is paid straight to coin, leaving nothing in stock_sales.
		// Working at the town leaves main_area at the countryside.
		Data.StoreData town = data.store_data[(int)Area.TOWN];
		Assert.Equal(Price.BuyCrepe(FoodType.STRAWBERRY), data.coin);
		Assert.Equal(0, town.stock_sales);
		Assert.Equal(8, town.fridge.GetFoodCount()[(int)FoodType.STRAWBERRY]);
		Assert.Empty(town.order_customer);
		Assert.Equal(1, data.total_cusutomer);
		Assert.Equal(Area.COUNTRYSIDE, data.main_area);
	}

	[Fact]
	public void CounterTakesThreeTheNextQueuesAndEachPaysForWhatItGets() {
		Wagon();
		int[] ids = Counter(FoodType.BANANA, FoodType.BANANA, FoodType.NONE, FoodType.STRAWBERRY);
		Data.StoreData town = data.store_data[(int)Area.TOWN];
		// Sorted, so only which three are ordering is checked, not their order.
		Assert.Equal(new[] { ids[0], ids[1], ids[2] }, town.order_customer.ToArray().OrderBy(a => a));
		for (int plate = 0; plate < 3; plate++) {
			Assert.Equal(Data.StoreData.Customer.eState.WAIT_PURCHASE_1 + plate, town.customers[town.plates[plate].wait_chara].state);
		}
		Assert.Equal(new[] { ids[3] }, town.wait_customer);
		Assert.Equal(Data.StoreData.Customer.eState.WAIT_PROCESSION, town.customers[ids[3]].state);
		// the liked crepe pays in full, another crepe and another drink less; away sales are paid once
		data.SetRequestDrink(Area.TOWN, ids[2], Data.DrinkType.Grape);
		town.plates[0].cook_crepe.food_type = FoodType.BANANA;
		ParttimeManager.GiftCrepe(Area.TOWN, 0, 1);
		town.plates[0].cook_crepe.food_type = FoodType.STRAWBERRY;
		ParttimeManager.GiftCrepe(Area.TOWN, 0, 1);
		ParttimeManager.GiftDrink(Area.TOWN, 1, ids[2], Data.DrinkType.Banana, 1);
		Assert.Equal(new[] { ids[0], ids[1], ids[2] }, town.eating_customer);
		// 25 = 15 + 5 + 10/2, and none of it reaches coin until GetStockSales.
		Assert.Equal(15 + 5 + 10 / 2, town.stock_sales);
		Assert.Equal(0, data.coin);
		ParttimeManager.GetStockSales(Area.TOWN);
		// The second call pays nothing, since the first emptied stock_sales.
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
		// five seconds to the kitchen, three to pour
		Away(8);
		Data.StoreData.Drink drink = data.store_data[(int)Area.TOWN].drink[0];
		Assert.Equal(Data.StoreData.Drink.eState.POURING, drink.state);
		Away(1);
		Assert.Equal(Price.BuyDrink(Data.DrinkType.Grape), data.coin);
		Assert.Equal(Data.StoreData.Drink.eState.NONE, drink.state);
		Assert.Empty(data.store_data[(int)Area.TOWN].order_customer);
	}

	// a baked crepe when every order already has its finished crepe: SetTopping takes the food the fridge holds least of
	[Fact]
	public void ABakedCrepeNoOrderNeedsTakesTheLeastStockedFood() {
		Wagon();
		Counter(FoodType.STRAWBERRY);
		Stock(Area.TOWN, FoodType.GRAPE, 3);
		Stock(Area.TOWN, FoodType.BANANA, 2);
		Data.StoreData town = data.store_data[(int)Area.TOWN];
		town.plates[1].cook_crepe.food_type = FoodType.STRAWBERRY;
		town.plates[1].cook_crepe.SetState(Data.StoreData.Crepe.eState.COMPLETE);
		typeof(ParttimeManager).GetMethod("SetTopping", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { Area.TOWN, 1, 0 });
		// Banana, with 2 to grape's 3, is taken, and one is used.
		Assert.Equal((FoodType.BANANA, Data.StoreData.Crepe.eState.COMPLETE), (town.plates[0].cook_crepe.food_type, town.plates[0].cook_crepe.state));
		Assert.Equal(1, town.fridge.GetFoodCount()[(int)FoodType.BANANA]);
	}

	[Fact]
	public void EveryCrepeBakesInItsTimeWhileAway() {
		Data.StoreData store = new Data.StoreData(Area.COUNTRYSIDE);
		Data.StoreData.Crepe crepe = store.plates[0].cook_crepe;
		Manager.restart = true;
		int[] turns = new int[3];
		for (int n = 0; n < 2; n++) {
			CrepeManager.Baking(crepe, 5);
			// With the restart flag, each Monitoring call is one away turn. Baking takes 5 turns,
			// the same again after a reset, and burning takes 35, that is 30 past baked.
			for (turns[n] = 0; crepe.state == Data.StoreData.Crepe.eState.BAKING; turns[n]++) CrepeManager.Monitoring(store);
			crepe.SetState(Data.StoreData.Crepe.eState.NONE);
		}
		CrepeManager.Baking(crepe, 5);
		for (turns[2] = 0; crepe.state != Data.StoreData.Crepe.eState.BURNT; turns[2]++) CrepeManager.Monitoring(store);
		Manager.restart = false;
		Assert.Equal(new[] { 5, 5, 35 }, turns);
	}

	// The review prompt (UI.SetReview) pauses the wagon; on Resume, ParttimeManager.ResumeNotify gives the crepe on the plate
	// the seconds paused (counted on the clock), so they bake nothing.
	[Fact]
	public void APauseBakesNothingOfTheWorkersCrepe() {
		Wagon();
		Hire(1, Area.TOWN);
		Stock(Area.TOWN, FoodType.STRAWBERRY, 9);
		Counter(FoodType.STRAWBERRY);
		Away(6);
		Data.StoreData.Crepe crepe = data.store_data[(int)Area.TOWN].plates[0].cook_crepe;
		Assert.Equal(Data.StoreData.Crepe.eState.BAKING, crepe.state);
		Manager.Pause();
		// Over a second, so the paused span counts at least one whole second on the clock.
		System.Threading.Thread.Sleep(1100);
		Manager.Resume();
		Away(4);
		Assert.Equal(Data.StoreData.Crepe.eState.BAKING, crepe.state);
	}

	[Fact]
	public void HiredWorkerIsAssignedAndLevelsUp() {
		Wagon();
		Hire(1, Area.COUNTRYSIDE);
		m.parttime_mg.CheckParttimerReg();
		Assert.Equal(WorkerState.NONE, data.worker[1].state);
		// Three SetDogExp calls raise level_up, and only then does the worker leave NONE for
		// GO_FLYER.
		for (int i = 0; i < 3; i++) data.SetDogExp(1, 1);
		Assert.True(data.level_up);
		m.parttime_mg.CheckParttimerReg();
		Assert.Equal(WorkerState.GO_FLYER, data.worker[1].state);
	}

	[Fact]
	public void AWorkerOfEveryLevelMaySlipOutToEatTheLowestNever() {
		Wagon();
		Hire(3, Area.COUNTRYSIDE);
		// 200 tries, so a single yes at the lowest level would show.
		for (int i = 0; i < 200; i++) Assert.False(ParttimeManager.IsEatOK(Area.COUNTRYSIDE, 3));
		data.SetDogExp(3, 100);
		Assert.Equal(Data.LevelMax, data.worker[3].level);
		// At LevelMax only the call itself is checked.
		ParttimeManager.IsEatOK(Area.COUNTRYSIDE, 3);
	}

	[Fact]
	public void BoughtWorkerJoinsWithAPlaceAtItsWagon() {
		Wagon();
		m.purchaser.InitializePurchasing();
		// Marked bought before the purchase and cleared in finally, so no other test sees the
		// product owned.
		StandardPurchasingModule.MarkBoughtForTest(Purchaser.kProductIDNonConsumable[(int)Purchaser.eTYPE.PANDA]);
		try {
			m.purchaser.BuyNonConsumable(Purchaser.eTYPE.PANDA);
		} finally {
			StandardPurchasingModule.ClearBoughtForTest();
		}
		Assert.Equal(1, data.worker[10].level);
		// The bought worker adds a place at the countryside wagon: 4 there against 3 at the town.
		Assert.Equal(4, data.GetParttimerMax(Area.COUNTRYSIDE));
		Assert.Equal(3, data.GetParttimerMax(Area.TOWN));
	}

	[Fact]
	public void HolidayFromTheStatusWindowTakesTheWorkerOffTheWagon() {
		Wagon();
		Hire(1, Area.TOWN);
		Stock(Area.TOWN, FoodType.STRAWBERRY, 9);
		// Dog 1 takes town plate 2, which the holiday has to free.
		data.SetUseKitchen((int)Area.TOWN, 2, 1);
		// the status window as UI.ChgUIBottomContents leaves it for dog 1 (its panel is a prefab)
		UIBottomContents status = new GameObject("UIBottomContents").AddComponent<UIBottomContents>();
		FieldBuild.Set(status, "m", m);
		status.status_dog_id = 1;
		Assert.Equal(1, status.GoHoliday());
		Assert.Equal(-1, data.store_data[(int)Area.TOWN].plates[2].use_chara);
		Assert.Equal(Data.ePlace.VILLA_AREA, data.worker[1].place);
		Assert.Contains(1, data.villa_data.visit_list);
		Counter(FoodType.STRAWBERRY);
		m.parttime_mg.CheckParttimerReg();
		// Once on holiday, a customer at the counter no longer sets the dog to work.
		Assert.Equal(WorkerState.NONE, data.worker[1].state);
	}

	[Fact]
	public void HarvestWorkerFillsTheFridge() {
		Wagon();
		Hire(1, Area.COUNTRYSIDE, 8);
		data.SetWorkingAll(1, -1, -1, 1);
		// Sixty seconds of harvest give five strawberries in store 0.
		Away(60);
		Assert.Equal(5, data.store_data[0].fridge.GetFoodCount()[(int)FoodType.STRAWBERRY]);
	}

	[Fact]
	public void FlyerWorkerBringsCustomers() {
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
	public void MapMarkerTravelsToAnotherWagon() {
		// Scene loads go through Program.Load. The loader and Loading state are reset before the
		// asserts, so a failure leaves neither set for other tests.
		Engine.scene_loader = Program.Load;
		SceneManager.LoadSceneAsync("wagon_0");
		Engine.Frame();
		m = Manager.GetSceneManager();
		data = m.data;
		FieldBuild.Install<UI>(); // what UI.Init does with its prefab's instance
		data.SetStoreReg(Area.TOWN, 1);
		FieldMap map = FieldBuild.Field<FieldMap>(m, Field.Type.Map);
		map.ChangeMap(Manager.SceneType.Store, Area.TOWN, 0);
		Engine.Run(300);
		Loading.state = Loading.State.None;
		Engine.scene_loader = null;
		Assert.NotNull(GameObject.Find("wagon_1"));
		Assert.Null(GameObject.Find("wagon_0"));
		Assert.Null(GameObject.Find("loading"));
		Assert.Equal(Area.TOWN, Manager.GetSceneManager().area);
		// Travelling moves main_area, which serving in the town alone does not.
		Assert.Equal(Area.TOWN, data.main_area);
	}

	// The dogs at the villa are prefab characters (CharacterVilla); their motivation is data.
	[Fact]
	public void ADogOnHolidayAtTheVillaGainsMotivationEachSecond() {
		Start("villa");
		data.AddVillaVisitList(1); // as UIBottomContents.GoHoliday leaves it
		data.AddCharacterMotivation(1, -Data.MotivationMax);
		// 30 frames bring nothing yet; by 61 the motivation reaches 20.
		Engine.Run(30);
		Assert.Equal(0, data.worker[1].motivation);
		Engine.Run(31);
		Assert.Equal(20, data.worker[1].motivation);
	}

	// RequestCatering stops at its driver, a prefab character (Character.Create).
	[Fact]
	public void CateringIsOneAtATimeAndCancelledOnlyUntilTheDriverLeaves() {
		Wagon();
		Services services = FieldBuild.Install<Services>(); // what Services.Init does with its prefab's instance
		FieldBuild.Set(services, "m", m);
		Character dog = new GameObject("dog").AddComponent<Character>();
		// The main dog, the one IsMainCatering reports on.
		dog.id = data.main_id;
		Assert.True(Services.CanRequestCatering(dog));
		FieldBuild.UntilPrefab(() => Services.RequestCatering(dog));
		Assert.Same(dog, Services.CateringCustomer());
		Assert.True(Services.IsMainCatering());
		Assert.False(Services.CanRequestCatering(dog));
		Assert.False(Services.CateringReceipt());
		// the driver as RequestCatering would leave it
		Character driver = new GameObject("driver").AddComponent<Character>();
		services.catering_driver = driver;
		foreach (Target.Purpose purpose in new[] { Target.Purpose.CateringBikeOff, Target.Purpose.CateringArrive, Target.Purpose.CateringDeliveryStart, Target.Purpose.CateringBikeOn }) {
			driver.target.purpose = purpose;
			// Cancelling is allowed only while the driver's purpose is CateringBikeOff or
			// CateringArrive, and not from delivery start on.
			Assert.Equal(purpose == Target.Purpose.CateringBikeOff || purpose == Target.Purpose.CateringArrive, Services.CanCancelCatering(dog));
		}
		Services.ClearCateringCustomer();
		Assert.False(Services.IsMainCatering());
	}
}
