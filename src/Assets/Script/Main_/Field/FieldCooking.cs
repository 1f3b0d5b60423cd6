/*
 * Runs the crepe wagon scene as a Field: Post builds field-local worker dogs and customers from
 * the stored store and part-timer data, and Update then drives a per-frame worker loop until Close
 * sets cooking_close. Each worker is tracked by a WorkerInfo and each customer by a CustomerInfo,
 * and the state stored in data.worker (ParttimeManager.eState) decides what a worker does next.
 * The usual path is: take a finished crepe or drink from a plate, choose a waiting customer, walk
 * to that kitchen point, play the gift effect, then hand the item over, pay coins and swap the
 * order balloon for a smile. Trash handling sends burnt crepes to the trash can. Close gives every
 * character back to the character m._getCharacter returns for the same id, with its position,
 * state and kitchen restored.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class FieldCooking : Field {

	/// <summary>
	/// One entry per worker dog on this field. Entries are added only by the dog overload of
	/// _addCharacter, and only when no entry with that id exists yet. ArriveAtCooking removes an
	/// entry once the worker has reached the exit point in EXIT state.
	/// </summary>
	public System.Collections.Generic.List<WorkerInfo> workers = new List<WorkerInfo>();
	/// <summary>
	/// One entry per customer standing at the wagon. Entries are added by the customer overload of
	/// _addCharacter and removed in ArriveAtcustomerExit.
	/// </summary>
	public System.Collections.Generic.List<CustomerInfo> guests = new List<CustomerInfo>();

	/// <summary>
	/// Local position of the trash sprite, captured in Post. TrashJumpStop writes it back so the
	/// sprite returns to its resting place after the jump animation.
	/// </summary>
	Vector2 trash_pos = new Vector2();

	/// <summary>
	/// Offsets for reaction balloons (smile and bitter smile) and order balloons. Slot 0 uses
	/// FeelPos or FeelHarvestPos and slot 1 uses the Second* pair, which is shifted left and up so
	/// two balloons do not cover each other.
	/// </summary>
	static readonly Vector2 FeelPos = new Vector2(0.1f, 0.25f);
	static readonly Vector2 FeelHarvestPos = new Vector2(0.03f, 0.25f);

	static readonly Vector2 SecondFeelPos = new Vector2(-0.06f, 0.3f);
	static readonly Vector2 SecondFeelHarvestPos = new Vector2(-0.12f, 0.3f);

	const int MAX_FEEL = 2;

	/// <summary>
	/// Field-local record for one customer: its Character, the balloons above it and where it is in
	/// its visit. state becomes WAIT on creation and EXIT after CatchCrepe or CatchDrink.
	/// ArriveAtcustomerExit acts only on EXIT.
	/// </summary>
	[System.Serializable]
	public class CustomerInfo{
		public eState state;
		public enum eState{
			NEWTRAL,
			WAIT,
			EXIT,
		}
		public Character	  guest;
		/// <summary>
		/// Holds slot 0 and slot 1 balloons. A slot can be null for a moment while ChangeFeels
		/// replaces it.
		/// </summary>
		public System.Collections.Generic.List<Feels>	feel_list = new List<Feels>();
		public RouteNode target_node;
		/// <summary>
		/// Set to true by GiftOrderAnim while a worker's gift effect is in flight and cleared in
		/// GiftOrderAnimEnd. The direct crepe hand-over is refused while it is true. reserve_drink
		/// plays the same role for the direct drink hand-over.
		/// </summary>
		public bool reserve;
		public bool reserve_drink;
		public CustomerInfo(Character _guest){
			guest = _guest;
			state = eState.NEWTRAL;
			reserve = false;
		}
	}

	[System.Serializable]
	public class WorkerInfo{
		public WorkerInfo(Character _dog){
			dog = _dog;
			state = eState.NEWTRAL;
			target_crepe = -1;
			crepe_food = Data.eFoodType.NONE;
			drink_type = Data.DrinkType.None;
			target_customer = -1;
		}
		public eState state;
		public enum eState{
			NEWTRAL,
			WORK,
			WAIT,
			EXIT,
		}
		/// <summary>
		/// Plate index the worker is heading to or taking from. IsFreeCrepe treats a plate as taken
		/// while any worker holds it here.
		/// </summary>
		public int target_crepe = -1;
		public int target_customer = -1;
		public Character  dog;
		public RouteNode target_node;
		public float	  worktime;
		public Data.eFoodType crepe_food;
		public Data.DrinkType drink_type;
	}

	/// <summary>
	/// The cooking wagon territory, set in Post. The crepe, drink, trash and customer getters read
	/// from it, so they need Post to have run.
	/// </summary>
	TerritoryWagon wagon;

	GameObject crepe_obj;

	const int MAIN = 0;

	ButtonObject price_board;

	/// <summary>
	/// True while the trash jump animation plays. Update skips CheckCrepeBurnt meanwhile, so the
	/// animation is not restarted every frame. _endTrashAnim clears it.
	/// </summary>
	bool trash_jump = false;
	/// <summary>
	/// Set by Close. It stops the whole Update loop and makes ArriveAtPlate return at once, so no
	/// worker logic runs while characters are being handed back.
	/// </summary>
	bool cooking_close = false;
	/// <summary>
	/// Price detail panel. PushedPriceBoard creates and destroys it, and Close destroys it if it is
	/// open.
	/// </summary>
	GameObject detail_price_board;

	/// <summary>
	/// Registers the cancel-touch handler that cancels the Cooking work button, puts the main dog
	/// on the cooking mask and starts this field's BGM.
	/// </summary>
	public override void Init(Manager m) {
		base.Init(m);

		SetCancelTouchEvent(delegate() {
			UI.CancelWorkButton(UIBottomContents.WorkType.Cooking);
		});

		main_dog.FieldCookingMask();

		Sound.PlayBgm(type, true);
		Sound.SetBgmNormal();
	}

	/// <summary>
	/// Order matters here: the wagon must be fetched before anything calls the getters, and
	/// MakeWorker and MakeCustomer run after the main dog is placed. Drag protection ids for crepes
	/// and drinks are cleared, and the price board stays disabled until CompletedOpen checks
	/// whether it may be used.
	/// </summary>
	protected override void Post(){
		main_dog.SetTerritory(GetDefaultTerritory());
		main_dog.SetPurposePos(Target.Purpose.Cooking, Route.SpecificID.None);

		var cooking_beater = main_dog.AddItem(Item.Type.CookingBeater);
		cooking_beater.FieldCookingMask();

		main_dog.SetGraphics();

		wagon = GetTerritory(Territory.Type.WagonCooking) as  TerritoryWagon;
		wagon.trash.Init( 10000 );

		MakeWorker(Target.Purpose.Cooking);
		MakeCustomer();

		ChangeColor();

		Crepe.ClearProtectCrepeId();
		Drink.ClearProtectDrinkId();
		price_board = GetTerritory(Territory.Type.Frame).transform.Find("PriceBoard").GetComponent<ButtonObject>();
		Field.ButtonDisabled(price_board,0f);
		var trash_transform = transform.Find("Wagon/Bg/FieldBg/trash/parts").GetComponent<SpriteRenderer>();
		trash_pos = new Vector2(trash_transform.transform.localPosition.x, trash_transform.transform.localPosition.y);
	}

	/// <summary>
	/// Tints the wagon floor with the area's Floor colour and the inner part with its Wall colour.
	/// </summary>
	void ChangeColor(){
		(GetTerritory(Territory.Type.WagonCooking) as  TerritoryWagon).SetColor(Data.StoreData.WagonColorParts.Floor, data.store_data[(int)area].color[(int)Data.StoreData.StorePartColor.Floor]);
		(GetTerritory(Territory.Type.WagonCooking) as  TerritoryWagon).SetColor(Data.StoreData.WagonColorParts.Inner, data.store_data[(int)area].color[(int)Data.StoreData.StorePartColor.Wall]);
	}

	public override Territory      GetDefaultTerritory(){
		return GetTerritory(Territory.Type.WagonCooking);
	}

	/// <summary>
	/// Enables the price board only when the reg value of the Cooking store entry equals 1.
	/// Otherwise it stays disabled, as set in Post.
	/// </summary>
	protected override void CompletedOpen(bool first_time){

		if(data.store_data[(int)Data.StoreData.Type.Cooking].reg == 1){
			Field.ButtonEnabled(price_board);
		}
	}

	// Update is called once per frame
	void Update () {
		// While open: general field update, then worker logic, then the burnt check. The burnt
		// check only runs when no trash jump is in progress.
		if (cooking_close  == false) {			
			FieldUpdate();
			FieldWorkerUpdate();
			if (trash_jump == false) {
				CheckCrepeBurnt ();
			}
		}
	}

	/// <summary>
	/// These getters return the wagon's own arrays and trash object. Arrays are reference types, so
	/// a caller that changes an element changes the wagon.
	/// </summary>
	public Crepe[]  GetCrepes(){
		return wagon.crepes;
	}

	public Drink[]  GetDrink(){
		return wagon.drinks;
	}

	public Trash  GetTrash(){
		return wagon.trash;
	}

	public RectTransform[] GetCustomers(){
		return wagon.customers;
	}

	/// <summary>
	/// Direct hand-over of a finished crepe to the customer waiting at plate index customer. The
	/// waiting customer id comes from that plate's wait_chara and must have a guests entry. It
	/// succeeds only when no worker gift is reserved, the crepe on crepe.id is COMPLETE and the
	/// customer has a food request. On success the guest holds the crepe, the character from
	/// m._getCharacter starts eating it, ParttimeManager records the gift, and data is saved when
	/// the sales mission advances.
	/// </summary>
	public bool FixCrepeForCustomers(Crepe crepe, int customer){
		var plate = data.store_data[(int)area].plates[crepe.id];
		var crepe_info = plate.cook_crepe;
		var customer_id = data.store_data[(int)area].plates[customer].wait_chara;
		var customer_info = SearchCustomer(customer_id);
		if((!customer_info.reserve)
			&& crepe_info.state == Data.StoreData.Crepe.eState.COMPLETE
			&& data.store_data[(int)area].customers[customer_id].request_food != Data.eFoodType.NONE){
			
			main_dog.SetCustomerServiceSpeech();
			
			var item = customer_info.guest.AddItem(Item.Type.Crepe);

			item.SetCrepeType(crepe_info.food_type);
			item.FieldMask();

			customer_info.guest.SetGraphics();

			var character = m._getCharacter(customer_id);
			character.SetEatingCrepe(crepe_info.food_type);

			ParttimeManager.GiftCrepeMain(data.main_area, crepe.id, customer);

			if(data.SetMissionAchievement(Data.MissionData.CategoryType.SalesCrepe)){
				data.Save();
			}

			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Drink version of the direct hand-over. It checks reserve_drink, the drink slot's COMPLETE
	/// state and a pending drink request. The gift is recorded with worker id -1, since no
	/// part-timer carried it.
	/// </summary>
	public bool FixDrinkForCustomers(Drink drink, int customer){
		var drink_info = data.store_data[(int)area].drink[drink.id];
		var customer_id = data.store_data[(int)area].plates[customer].wait_chara;
		var customer_info = SearchCustomer(customer_id);
		if((!customer_info.reserve_drink)
			&& drink_info.state == Data.StoreData.Drink.eState.COMPLETE
			&& data.store_data[(int)area].customers[customer_id].request_drink != Data.DrinkType.None){
			Utils.Log(drink_info.state);
			
			main_dog.SetCustomerServiceSpeech();

			var character = m._getCharacter(customer_id);
			character.SetDrink(drink.drink_type);

			var drink_id = ParttimeManager.GetDrinkIdFromType(drink.drink_type);
			ParttimeManager.GiftDrink(data.main_area, -1, customer_id, drink.drink_type, drink_id);

			var item = customer_info.guest.AddItem(Item.Type.Drink);

			item.SetDrinkType(drink.drink_type);
			item.FieldMask();

			customer_info.guest.SetGraphics();

			return true;
		}
		
		return false;
	}

   /// <summary>
   /// Sends a worker toward the exit. Every matching entry not already in EXIT first gets the item
   /// for its stored state: a crepe while eating, a basket when going to harvest.
   /// </summary>
   public void RemoveKitchen(Character character){
		for (int i = 0; i < workers.Count; ++i) {
			if (workers[i].dog.id == character.id && workers[i].state != WorkerInfo.eState.EXIT) {
				if(data.worker[character.id].state == ParttimeManager.eState.CREPE_EATING){					
					var item = workers[i].dog.AddItem(Item.Type.Crepe);
					item.SetCrepeType(character.eating_crepe);
					item.FieldCookingMask();
				}
				else if(Common.IsGoHarvest(data.worker[character.id].state)){
					var item = workers[i].dog.AddItem(Item.Type.Basket);
					item.FieldCookingMask();
				}
				else if(data.worker[character.id].state != ParttimeManager.eState.NONE && ParttimeManager.IsWorkeStatusEmpty(character.id)){
					
				}
				// Workers that are trashing, carrying a crepe or drink gift, or eating keep their
				// current task and are not switched to EXIT. ArriveAtCooking later removes only
				// entries that did switch.
				if(data.worker[character.id].state != ParttimeManager.eState.TRASH
					&& data.worker[character.id].state != ParttimeManager.eState.GIFT_CREPE
					&& data.worker[character.id].state != ParttimeManager.eState.GIFT_DRINK
					&& data.worker[character.id].state != ParttimeManager.eState.CREPE_EATING){
					workers[i].state = WorkerInfo.eState.EXIT;
					workers[i].dog.SetPurpose(Target.Purpose.Cooking);
				}

				workers[i].dog.SetGraphics();
			}
		}
	}

	/// <summary>
	/// ClearWorkerInfo must run before target_crepe is set, because it resets the target to -1.
	/// GIFT_CREPE with no purpose makes IsStateFree true, so on the next frame FieldWorkerUpdate
	/// calls ArriveAtPlate and the crepe on this plate is picked up.
	/// </summary>
	public void TakeCompleteCrepe(int worker_id, int plate_id){
		var kitchen_worker = SearchWorker(worker_id);
		ClearWorkerInfo(kitchen_worker);
		kitchen_worker.target_crepe = plate_id;
		kitchen_worker.dog.ReleaseItem();
		data.worker[kitchen_worker.dog.id].state = ParttimeManager.eState.GIFT_CREPE;
		kitchen_worker.dog.SetPurpose(Target.Purpose.None);
	}

	/// <summary>
	/// Puts the worker into GIFT_DRINK with empty hands. drink_id is not stored here;
	/// GetCompleteDrink is what sets drink_type and the held item.
	/// </summary>
	public void TakeCompleteDrink(int worker_id, int drink_id){
		var worker = SearchWorker(worker_id);
		ClearWorkerInfo(worker);
		worker.dog.ReleaseItem();
		data.worker[worker.dog.id].state = ParttimeManager.eState.GIFT_DRINK;
		worker.dog.SetPurpose(Target.Purpose.None);
	}

	/// <summary>
	/// Per-frame worker state machine. A free worker (gift state, no purpose) with empty hands goes
	/// through ArriveAtPlate. One with an item but no target gets a customer chosen for its state.
	/// If the target customer no longer waits at a kitchen (-1), a customer is chosen again for the
	/// held item. Otherwise the worker walks to that customer's kitchen.
	/// </summary>
	void FieldWorkerUpdate(){
		WorkerInfo  info = null;

		for(int i = 0; i < workers.Count; ++i)
		{
			info = workers[i];

			if(IsStateFree(info)){
				if(info.crepe_food == Data.eFoodType.NONE && info.drink_type == Data.DrinkType.None){
					ArriveAtPlate(info.dog);
				}
				else{
					if(info.target_customer == -1){
						if(data.worker[info.dog.id].state == ParttimeManager.eState.GIFT_CREPE){
							SetTargetCustomer(info);
						}
						else if(data.worker[info.dog.id].state == ParttimeManager.eState.GIFT_DRINK){
							SetTargetDrinkCustomer(info);
						}
					}
					else{
						var target_kitchen_id = CustomerManager.GetCustomerWaitKitchenId(data.main_area, info.target_customer);
						if(target_kitchen_id == -1){
							if(info.crepe_food != Data.eFoodType.NONE){
								SetTargetCustomer(info);
							}
							else{
								SetTargetDrinkCustomer(info);
							}
						}
						else
						{
							info.dog.SetPurpose(ParttimeManager.GetPurposeFromKitchenId(target_kitchen_id), Route.SpecificID.None);
						}
					}
				}
			}
			else if(data.worker[info.dog.id].state == ParttimeManager.eState.GO_COOKING){
				// A worker in GO_COOKING that has lost its purpose, for example after a carry
				// ends, is sent to Plate_2.
				if(info.dog.GetPurpose() == Target.Purpose.None){
					info.dog.SetPurpose(Target.Purpose.Plate_2, Route.SpecificID.None);
				}
			}
		}
	}
		
	/// <summary>
	/// Called on arrival at a plate and by the update loop. With empty hands, a COMPLETE crepe that
	/// is not being dragged is taken in two cases: there are no customers and the worker may eat,
	/// or a customer has ordered a crepe. With no customers and eating not allowed, the worker
	/// leaves. With customers but no crepe orders, nothing happens this call. Any other plate state
	/// sends the worker back to COOKING.
	/// </summary>
	public void ArriveAtPlate(Character character){
		if(cooking_close){
			return;
		}
		var worker = SearchWorker(character);

		if(worker.crepe_food == Data.eFoodType.NONE && worker.drink_type == Data.DrinkType.None){
			if(data.store_data[(int)data.main_area].plates[worker.target_crepe].cook_crepe.state == Data.StoreData.Crepe.eState.COMPLETE
				&& !Crepe.IsProtectDragCrepe(worker.target_crepe)){
				if(CustomerManager.CountCustomer( data.main_area ) == 0){
					if(ParttimeManager.IsEatOK(data.main_area, character.id)){
						GetCompleteCrepe(worker);
					}
					else{
						ClearWorkerInfo(worker);
						data.worker[character.id].state = ParttimeManager.eState.NONE;
						RemoveKitchen(character);
					}
				}
				else if(CustomerManager.GetOrderCrepeCount(m.data.main_area) > 0){
					GetCompleteCrepe(worker);
				}
			}
			else{
				data.SetState(worker.dog.id, ParttimeManager.eState.COOKING);
				ClearWorkerInfo(worker);
			}
		}
		else if(worker.crepe_food != Data.eFoodType.NONE){
			// Holding a crepe: if the target left, choose again; if the worker is already at the
			// target's kitchen point, play the gift; otherwise walk there.
			var wait_target_kitchen_id = CustomerManager.GetCustomerWaitKitchenId(data.main_area, worker.target_customer);

			if(wait_target_kitchen_id == -1){
				SetTargetCustomer(worker);
			}
			else if(IsTargetFront(worker, wait_target_kitchen_id)){
				var customer = SearchCustomer(worker.target_customer);
				GiftOrderAnim(worker, customer, CustomerManager.eOrder.CREPE);
			}
			else{
				worker.dog.SetPurpose(ParttimeManager.GetPurposeFromKitchenId(wait_target_kitchen_id), Route.SpecificID.None);
			}
		}
		else if(worker.drink_type != Data.DrinkType.None){
			// For drinks the target is looked up again on every call from the drink type, so any
			// earlier choice is replaced.
			worker.target_customer = CustomerManager.GetDrinkLikeCustomerId(data.main_area, worker.drink_type);
			var wait_target_kitchen_id = CustomerManager.GetCustomerWaitKitchenId(data.main_area, worker.target_customer);

			if(wait_target_kitchen_id == -1){
				SetTargetDrinkCustomer(worker);
			}
			else if(IsTargetFront(worker, wait_target_kitchen_id)){
				var customer = SearchCustomer(worker.target_customer);
				GiftOrderAnim(worker, customer, CustomerManager.eOrder.DRINK);
			}
			else{
				worker.dog.SetPurpose(ParttimeManager.GetPurposeFromKitchenId(wait_target_kitchen_id), Route.SpecificID.None);
			}
		}
	}

	/// <summary>
	/// ChooseCustomer returns -1 when nobody fits. If there are no customers at all, the worker
	/// eats the crepe itself. Otherwise its purpose is cleared, so FieldWorkerUpdate retries on the
	/// next frame.
	/// </summary>
	void SetTargetCustomer(WorkerInfo worker){
		var target_customer = m.customer_mg.ChooseCustomer(data.main_area, worker.crepe_food);
		if(target_customer == -1){
			if(CustomerManager.CountCustomer( data.main_area ) == 0){
				worker.dog.EatCrepeWorker();
				ClearWorkerInfo(worker);
			}
			else{
				worker.dog.SetPurpose(Target.Purpose.None);
			}
		}
		else
		{
			var wait_target_kitchen_id = CustomerManager.GetCustomerWaitKitchenId(data.main_area, target_customer);
			worker.target_customer = target_customer;
			worker.dog.SetPurpose(ParttimeManager.GetPurposeFromKitchenId(wait_target_kitchen_id), Route.SpecificID.None);
		}
	}

	/// <summary>
	/// When no customer wants the held drink, the worker drops it, gets the cooking mask again and
	/// returns to COOKING. Otherwise it walks to the chosen customer's kitchen.
	/// </summary>
	void SetTargetDrinkCustomer(WorkerInfo worker){
		var target_customer = m.customer_mg.ChooseDrinkCustomer(data.main_area, worker.drink_type);
		if(target_customer == -1){
			worker.dog.ReleaseItem();
			worker.dog.FieldCookingMask();
			worker.dog.SetGraphics();
			ClearWorkerInfo(worker);
			data.SetState(worker.dog.id, ParttimeManager.eState.COOKING);
			worker.dog.SetPurpose(Target.Purpose.None);
		}
		else
		{
			var wait_target_kitchen_id = CustomerManager.GetCustomerWaitKitchenId(data.main_area, target_customer);
			worker.target_customer = target_customer;
			worker.dog.SetPurpose(ParttimeManager.GetPurposeFromKitchenId(wait_target_kitchen_id), Route.SpecificID.None);
		}
	}

	/// <summary>
	/// Free means the worker is in a gift state and has no current route purpose. FieldWorkerUpdate
	/// uses this to know when to decide the next step.
	/// </summary>
	bool IsStateFree(WorkerInfo worker){
		return (data.worker[worker.dog.id].state == ParttimeManager.eState.GIFT_CREPE
			|| data.worker[worker.dog.id].state == ParttimeManager.eState.GIFT_DRINK)
			&& worker.dog.GetPurpose() == Target.Purpose.None;
	}

	/// <summary>
	/// Kitchen ids 0, 1 and 2 map to the route nodes WorkerPoint_1, WorkerPoint_2 and
	/// WorkerPoint_3. A worker without a node, or any other id, counts as not in front.
	/// </summary>
	bool IsTargetFront(WorkerInfo worker, int target_id){
		var node = worker.dog.node;
		if(node == null){
			return false;
		}
		if(target_id == 0){ return node.name == "WorkerPoint_1" ? (true) : (false); }
		if(target_id == 1){ return node.name == "WorkerPoint_2" ? (true) : (false); }
		if(target_id == 2){ return node.name == "WorkerPoint_3" ? (true) : (false); }
		return false;
	}

	/// <summary>
	/// A plate is not free if any worker targets it, including the caller, or if the plate's
	/// use_chara is another character. For example, with use_chara 4 and worker_id 4 and no
	/// targets, it returns true.
	/// </summary>
	public bool IsFreeCrepe( int worker_id, int plate_id) {
		for (int i = 0; i < workers.Count; ++i) {
			if (workers[i].target_crepe == plate_id) {
				return false;
			}
		}

		var id = data.store_data[(int)data.main_area].plates[plate_id].use_chara;
		if (id != -1 && id != worker_id) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Only BURNT or COMPLETE plates are checked for being free. Any other state is always allowed.
	/// </summary>
	public bool CrepeStateInField(Data.StoreData.Crepe.eState crepe_state, int worker_id, int plate_id) {		
		if (crepe_state == Data.StoreData.Crepe.eState.BURNT
		   || crepe_state == Data.StoreData.Crepe.eState.COMPLETE) {
			if (!IsFreeCrepe(worker_id, plate_id)) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Stores the crepe's food type on the worker, then clears the plate with CrepeManager.Clean
	/// and sets its topping to NONE. After that it shows the crepe in the worker's hands and plays
	/// the catch sound.
	/// </summary>
	void GetCompleteCrepe(WorkerInfo worker){
		worker.dog.SetDir(Entity.Dir.Up);
		var crepe = data.store_data[(int)data.main_area].plates[worker.target_crepe].cook_crepe;
		worker.crepe_food = crepe.food_type;
		CrepeManager.Clean(crepe);
		data.SetCrepeTopping((int)data.main_area, worker.target_crepe, Data.eFoodType.NONE);

		var item = worker.dog.AddItem(Item.Type.Crepe);
		item.SetCrepeType(worker.crepe_food);
		item.FieldCookingMask();
		worker.dog.SetGraphics();
		Sound.PlaySe(Sound.SeType.CatchFood);
	}

	/// <summary>
	/// Sets GIFT_DRINK before anything else, so once the worker has no purpose the update loop
	/// routes it to a drink customer. The drink slot is cleaned and the held item swapped for the
	/// drink.
	/// </summary>
	public void GetCompleteDrink(int worker_id, int drink_id){
		data.worker[worker_id].state = ParttimeManager.eState.GIFT_DRINK;
		var worker = SearchWorker(worker_id);
		worker.dog.SetDir(Entity.Dir.Up);
		var drink_plate = data.store_data[(int)data.main_area].drink[drink_id];
		worker.drink_type = drink_plate.type;
		DrinkManager.Clean(drink_plate);
		worker.dog.ReleaseItem();

		var item = worker.dog.AddItem(Item.Type.Drink);
		item.SetDrinkType(worker.drink_type);
		item.FieldCookingMask();
		worker.dog.SetGraphics();
		Sound.PlaySe(Sound.SeType.CatchFood);
	}

	/// <summary>
	/// Both characters turn to Stay_2, and reserve is set to block direct hand-overs while the
	/// effect flies. The item type is set on the character from m._getCharacter now. The effect
	/// starts 0.08 left of and 0.24 above the worker, ends 0.06 left of the customer, and calls
	/// GiftOrderAnimEnd when it finishes.
	/// </summary>
	void GiftOrderAnim(WorkerInfo worker, CustomerInfo customer, CustomerManager.eOrder order){
		worker.dog.ReleaseItem();
		worker.dog.SetDir(Entity.Dir.Up);
		worker.dog.SetPose(CharacterParts.Pose.Stay_2);
		worker.dog.SetGraphics();

		customer.reserve = true;
		customer.guest.SetPose(CharacterParts.Pose.Stay_2);
		customer.guest.SetGraphics();

		var character = m._getCharacter(customer.guest.customer_id);
		GameObject obj = null;
		if(order == CustomerManager.eOrder.CREPE){
			character.SetEatingCrepe(worker.crepe_food);
			obj = (GameObject)Instantiate(PrefabData.GetGiftCrepe(), transform,false);
		}
		else if(order == CustomerManager.eOrder.DRINK){
			character.SetDrink(worker.drink_type);
			obj = (GameObject)Instantiate(PrefabData.GetGiftDrink(), transform,false);
		}

		Vector2 worker_pos = new Vector2(worker.dog.transform.position.x - 0.08f, worker.dog.transform.position.y + 0.24f);
		Vector2 customer_pos = new Vector2(customer.guest.transform.position.x - 0.06f, customer.guest.transform.position.y);
		obj.GetComponent<EffectCooking>().Init(worker_pos, customer_pos, worker, order, delegate() {
			GiftOrderAnimEnd(worker, customer, order);			
		});
		Sound.PlaySe(Sound.SeType.Gift);
	}

	/// <summary>
	/// Completes the gift: ParttimeManager records it, the guest holds the item, reserve is
	/// cleared, and the worker is cleared and put back in COOKING.
	/// </summary>
	void GiftOrderAnimEnd(WorkerInfo worker, CustomerInfo customer, CustomerManager.eOrder order){
		if(worker == null){return;}
		customer.guest.SetPose(CharacterParts.Pose.Stay_1);
		if(order == CustomerManager.eOrder.CREPE){
			ParttimeManager.GiftCrepeConfirmCustomer(data.main_area, worker.target_crepe, worker.dog.id, worker.target_customer, worker.crepe_food);

			var item = customer.guest.AddItem(Item.Type.Crepe);
			item.SetCrepeType(customer.guest.eating_crepe);
			item.FieldCookingMask();
		}
		else if(order == CustomerManager.eOrder.DRINK){
			var drink_id = ParttimeManager.GetDrinkIdFromType(worker.drink_type);
			ParttimeManager.GiftDrink(data.main_area, worker.dog.id, customer.guest.customer_id, worker.drink_type, drink_id);

			var item = customer.guest.AddItem(Item.Type.Drink);
			item.SetDrinkType(worker.drink_type);
			item.FieldMask();

		}
		customer.reserve = false;
		customer.guest.SetGraphics();
		ClearWorkerInfo(worker);
		data.SetState(worker.dog.id, ParttimeManager.eState.COOKING);
	}

	/**
	 * @brief 選択できるお客様であるか
	 * @return true  : 選択出来る
	 * @return false : 選択出来ない
	 */
	public bool   IsFreeCustomer(int customer_id){
		
		// Only worker targets are checked; the reserve flags play no part here.
		for (int i = 0; i < workers.Count; ++i) {
			if(workers[i].target_customer == customer_id){
				return false;
			}
		}
		return true;
	}

	void ClearWorkerInfo(WorkerInfo worker){
		worker.target_crepe = -1;
		worker.target_customer = -1;
		worker.crepe_food = Data.eFoodType.NONE;
		worker.drink_type = Data.DrinkType.None;
	}

	/**
	 * @brief ワーカーを産み出す
	 */
	void   MakeWorker(Target.Purpose _purpose){
		for(int i = 0; i < data.store_data[(int)area].visit_parttimer.Count; ++i){
			var id = data.store_data[(int)area].visit_parttimer[i];
			var worker = data.worker[id];
			
			if(Common.IsCooking(worker.state)){
				if(SearchWorker(id) == null){
					var use_kitchen = ParttimeManager.GetUseKitchenID(data.main_area, id);
					var char_dog = m._getCharacter(Character.Type.Dog, id);
					if(worker.state == ParttimeManager.eState.COOKING){
						_addCharacter(Character.Type.Dog, id, ParttimeManager.GetPurposeFromKitchenId(use_kitchen));
					}
					else{
						_addCharacter(Character.Type.Dog, id, Target.Purpose.Cooking);
					}
				}
			}

		}
	}

	/// <summary>
	/// The setup below runs only the first time an id is seen: clothes, beater, a WorkerInfo in
	/// WORK state and a carry-end callback into ReCreateRoute. It also disables the character from
	/// m._getCharacter with the same id and frees its node. The worker's kitchen reservation is set
	/// to -1 before the starting plate is chosen.
	/// </summary>
	public override Character _addCharacter(Character.Type type, int id, Target.Purpose purpose){
		Character dog = base._addCharacter(type, id, purpose);
		Utils.CheckAdd<Character>(dogs, dog);

		if(SearchWorker(dog.id) == null){
			var worker_data = data.worker[id];
			dog.SetDir(Entity.Dir.Up);
			
			dog.AddClothesHead( worker_data.clothes.head );
			dog.AddClothesTops( worker_data.clothes.tops );
			dog.AddClothesBottoms( worker_data.clothes.bottoms );
			dog.FieldCookingMask();
			var item = dog.AddItem(Item.Type.CookingBeater);
			item.FieldCookingMask();
			dog.SetGraphics();
			
			workers.Add(new WorkerInfo(dog));		
			WorkerInfo w_info = SearchWorker(dog);
			w_info.state = WorkerInfo.eState.WORK;
			w_info.dog.RegistCarryEnd(delegate() {
				ReCreateRoute(w_info);
			});

			var other_character = m._getCharacter(Character.Type.Dog, dog.id);
			other_character.ReleaseItem();
			other_character.SetEnabled(false);
			if(other_character.node != null){
				other_character.node.Release(other_character);
			}

			var use_kitchen = ParttimeManager.GetUseKitchenID(data.main_area, dog.id);
			if(use_kitchen != -1) {
				data.SetUseKitchen((int)data.main_area, use_kitchen, -1);
			}

			var store = data.store_data[(int)data.main_area];
			// GO_COOKING starts toward Plate_2. COOKING goes to the plate whose use_chara matches
			// the id among Left and Center, and to Plate_3 otherwise.
			if(data.worker[id].state == ParttimeManager.eState.GO_COOKING){
				dog.SetPurpose(Target.Purpose.Plate_2);
			}
			else if(data.worker[id].state == ParttimeManager.eState.COOKING){
				if(id == store.plates [(int)Crepe.Type.Left].use_chara){
					dog.SetPurpose(Target.Purpose.Plate_1);
				}
				else if(id == store.plates [(int)Crepe.Type.Center].use_chara){
					dog.SetPurpose(Target.Purpose.Plate_2);
				}
				else{
					dog.SetPurpose(Target.Purpose.Plate_3);
				}
			}
		}
		return dog;
	}

	/// <summary>
	/// Only workers in EXIT are handled. The field dog and its entry are removed first, then the
	/// character from m._getCharacter is given its next job. A worker going to harvest gets its
	/// harvest purpose and a basket. An eating worker gets the crepe. Any other worker goes to the
	/// Wagon in NONE.
	/// </summary>
	public void ArriveAtCooking(Character character){
		var worker = SearchWorker(character);
		if (worker.state == WorkerInfo.eState.EXIT) {
			RemoveCharacter (worker.dog.id);
			var dog = m._getCharacter(Character.Type.Dog, worker.dog.id);
			workers.Remove (worker);
			worker.dog = null;
			dog.ReleaseItem();

			if(Common.IsGoHarvest(data.worker[dog.id].state)){
				dog.SetPurpose(ParttimeManager.changePurpose(data.main_area, data.worker[dog.id].state, dog.id));
				dog.AddItem(Item.Type.Basket);
			}
			else if(data.worker[dog.id].state == ParttimeManager.eState.CREPE_EATING){					
				var item = dog.AddItem(Item.Type.Crepe);
				item.SetCrepeType(character.eating_crepe);
			}
			else{
				dog.SetPurpose(Target.Purpose.Wagon);
				data.SetState(character.id, ParttimeManager.eState.NONE);
			}
		}
	}

	/**
	 * @brief お客様を産み出す
	 */
	void   MakeCustomer(){
		for(int i = 0; i < data.store_data[(int)area].order_customer.Count; ++i){
			var id = data.store_data[(int)area].order_customer[i];			
			var customer = CustomerManager.GetCustomer(data.main_area, id);

			int use_seat = -1;

			if(Common.IsOrder1(customer.state) && (SearchCustomer(id) == null)){
				use_seat = ((int)Crepe.Type.Left);
				AddCustomer(id, Target.Purpose.CrepeBuy_1);
			}
			else if(Common.IsOrder2(customer.state) && (SearchCustomer(id) == null)){
				use_seat = ((int)Crepe.Type.Center);
				AddCustomer(id, Target.Purpose.CrepeBuy_2);
			}
			else if(Common.IsOrder3(customer.state) && (SearchCustomer(id) == null)){
				use_seat = ((int)Crepe.Type.Right);
				AddCustomer(id, Target.Purpose.CrepeBuy_3);
			}
		}
	}

	/// <summary>
	/// Places the customer at its buy node, marks that node used, makes sure an order exists and
	/// shows its balloons. The character from m._getCharacter is hidden while the field copy is
	/// shown.
	/// </summary>
	void   AddCustomer(int customer_id, Target.Purpose purpose){
		var store_customer = CustomerManager.GetCustomer(data.main_area, customer_id);
		var customer = _addCharacter(customer_id, store_customer.type, store_customer.id, store_customer.clothes, purpose);
		customer.SetPurpose(purpose);
		customer.state = Character.State.CrepeBuy;
		customer.node.Use( customer );
		SetFeelLikeFood(customer);
		var field_character = m._getCharacter(customer_id);
		field_character.SetEnabled(false);
	}

	/// <summary>
	/// The local data here shadows the field and holds the stored customer record, which supplies
	/// the clothes. A new entry starts in WAIT.
	/// </summary>
	public override Character  _addCharacter(int customer_id, Character.Type type, int id, Clothes.Set clothes, Target.Purpose purpose){
		Character customer = base._addCharacter(customer_id, type, id, clothes, purpose);
		Utils.CheckAdd<Character>(customers, customer);

		if(SearchCustomer(customer_id) == null){
			var data = CustomerManager.GetCustomer(this.data.main_area, customer_id);
			customer.SetDir(Entity.Dir.Down);
			
			customer.AddClothesHead( data.clothes.head );
			customer.AddClothesTops( data.clothes.tops );
			customer.AddClothesBottoms( data.clothes.bottoms );
			customer.FieldMask();
			customer.SetGraphics();

			guests.Add(new CustomerInfo(customer));		
			CustomerInfo c_info = SearchCustomer(customer);
			c_info.state = CustomerInfo.eState.WAIT;
		}
		return customer;
	}

	/// <summary>
	/// For a customer arriving at the wagon: GO_PURCHASE_n becomes WAIT_PURCHASE_n first, because
	/// ChangeStateToPurpose reads the new state. The field copy spawns at CustomerEnter and walks
	/// to the buy point. The character from m._getCharacter is placed straight on that node and
	/// hidden, so Close can re-enable it in place.
	/// </summary>
	public void GoOrder(int chara_id){
		ChangeStateOrderGoWait(chara_id);
		var purpose = ChangeStateToPurpose(chara_id);
		var store_customer = CustomerManager.GetCustomer(data.main_area, chara_id);
		var customer = _addCharacter(chara_id, store_customer.type, store_customer.id, store_customer.clothes, Target.Purpose.CustomerEnter);

		customer.SetPurpose(purpose);

		ClearAllFeels(customer);

		var field_character = m._getCharacter(chara_id);
		field_character.SetPurpose(purpose);
		field_character.SetDir(Entity.Dir.Right);
		Utils.SetPosition(field_character.transform, field_character.GetNodePos(purpose,Route.SpecificID.None));
		field_character.node = field_character.GetPurposePos(purpose,Route.SpecificID.None);
		field_character.route = field_character.node;
		field_character.target.Clear();
		field_character.gateway = null;
		field_character.SetEnabled(false);
	}

	/// <summary>
	/// Frees the node for both the field guest and the character from m._getCharacter, gives both
	/// the crepe, sends the guest back to CustomerEnter in EXIT, then pays.
	/// </summary>
	public void CatchCrepe(int customer_id, bool like_food){
		var store_customer = SearchCustomer(customer_id);
		RouteNode node     = store_customer.guest.node;
		node.Release(store_customer.guest);
		Character colleage = m._getCharacter(customer_id);
		colleage.ReleaseNode();
		var item = store_customer.guest.AddItem(Item.Type.Crepe);
		item.SetCrepeType(store_customer.guest.eating_crepe);
		item.FieldCookingMask();
		store_customer.guest.SetPurpose(Target.Purpose.CustomerEnter);
		store_customer.state = CustomerInfo.eState.EXIT;
		item = colleage.AddItem(Item.Type.Crepe);
		item.SetCrepeType(store_customer.guest.eating_crepe);

		GetMoney(store_customer, CustomerManager.eOrder.CREPE, like_food);
	}

	/// <summary>
	/// Drink version of CatchCrepe: same node release, hand-over and exit, using the guest's drink
	/// type.
	/// </summary>
	public void CatchDrink(int customer_id, bool like_food){
		var store_customer = SearchCustomer(customer_id);
		RouteNode node     = store_customer.guest.node;
		node.Release(store_customer.guest);
		Character colleage = m._getCharacter(customer_id);
		colleage.ReleaseNode();
		var item = store_customer.guest.AddItem(Item.Type.Drink);
		item.SetDrinkType(store_customer.guest.drinking);
		item.FieldMask();
		store_customer.guest.SetPurpose(Target.Purpose.CustomerEnter);
		store_customer.state = CustomerInfo.eState.EXIT;
		item = colleage.AddItem(Item.Type.Drink);
		item.SetDrinkType(store_customer.guest.drinking);

		GetMoney(store_customer, CustomerManager.eOrder.DRINK, like_food);
	}

	public void _getMoney(int customer_id, CustomerManager.eOrder order, bool like_food){
		var store_customer = SearchCustomer(customer_id);
		GetMoney(store_customer, order, like_food);
	}

	/// <summary>
	/// A liked order pays its Price value with 5 coins. A disliked one pays a flat 5 for a crepe or
	/// 2 for a drink, with 2 coins. Example: a disliked crepe gives price 5 and amount 2. The coin
	/// money is added only when the effect finishes.
	/// </summary>
	void GetMoney(CustomerInfo info, CustomerManager.eOrder order, bool like_food){
		int price = 0;
		if(order == CustomerManager.eOrder.CREPE){
			price = Price.BuyCrepe(info.guest.eating_crepe);
		}
		else if(order == CustomerManager.eOrder.DRINK){
			price = Price.BuyDrink(info.guest.drinking);
		}

		int amount = 5;
		if(!like_food){
			if(order == CustomerManager.eOrder.CREPE){
				price = 5;
			}
			else if(order == CustomerManager.eOrder.DRINK){
				price = 2;
			}
			amount = 2;
		}

		UpdateFeels(info.guest, order, like_food);

		var effect = Effect.Coin(price, amount, m.transform.InverseTransformDirection( new Vector2(info.guest.transform.position.x,info.guest.transform.position.y + 0.08f)),UI.GetUICoin(),Color.white);
		effect.SetLayer(LayerMask.NameToLayer("Field"));
		effect.SetOrderInLayer(m.last_order_in_layer);

		effect.AddFinishCallback(delegate() {
			UICoin.FinishedEffectCoin(price);
		});
	}

	/// <summary>
	/// When an EXIT customer reaches the exit, its entry and field copy are removed, and the
	/// character from m._getCharacter is re-enabled to carry its last order.
	/// </summary>
	public void ArriveAtcustomerExit(Character character){
		var customer = SearchCustomer(character);
		if(customer.state == CustomerInfo.eState.EXIT){
			var field_character = m._getCharacter(customer.guest.customer_id);
			guests.Remove(customer);
			RemoveCustomer(customer.guest.customer_id);
			customer.guest = null;
			field_character.SetEnabled(true);
			field_character.CatchCrepe( GetOrderType( character ), false);
		}
	}

	/// <summary>
	/// cooking_close is set first so Update and ArriveAtPlate stop while characters are handed
	/// back.
	/// </summary>
	override public void Close(bool immediate = false){
		cooking_close = true;

		for(int i = 0; i < workers.Count; ++i){
			var info = workers[i];
			var chara = m._getCharacter(Character.Type.Dog, info.dog.id);
			// Exiting workers go to harvest with a basket, or return to the Wagon in NONE with
			// their node released.
			if(info.state == WorkerInfo.eState.EXIT){
				if(Common.IsGoHarvest(data.worker[chara.id].state)){
					chara.SetPurpose(ParttimeManager.changePurpose(data.main_area, data.worker[chara.id].state, chara.id));
					chara.AddItem(Item.Type.Basket);
				}
				else{
					chara.SetState(Character.State.None);
					data.SetState(chara.id, ParttimeManager.eState.NONE);
					chara.SetPurpose(Target.Purpose.Wagon);
					if(chara.node != null){
						chara.node.Release(chara);
					}
				}
				chara.SetEnabled(true);
			}
			else{
				// A staying worker first tries the plate at its own list index and falls back to a
				// free kitchen if that plate is taken. It then gets that kitchen, COOKING state, a
				// beater and an area-based facing. The unnamed area 0 and TOWN face left, and
				// HARBOR faces down.
				int use_kitchen = -1;
				if(data.store_data[(int)data.main_area].plates[i].use_chara == -1){
					use_kitchen = i;
				}
				else{
					use_kitchen = ParttimeManager.GetFreeKitchenID(data.main_area);
				}
				data.SetUseKitchen((int)data.main_area, use_kitchen, chara.id);
				chara.SetPurposePos(ParttimeManager.GetPurposeFromKitchenId(use_kitchen),Route.SpecificID.None);
				data.SetState(chara.id,ParttimeManager.eState.COOKING);
				chara.AddItem(Item.Type.CookingBeater);

				if((int)data.main_area == 0 || data.main_area == Data.AreaData.eArea.TOWN){
					chara.SetDir(Entity.Dir.Left);
				}
				else if(data.main_area == Data.AreaData.eArea.HARBOR){
					chara.SetDir(Entity.Dir.Down);
				}
				chara.SetPose(CharacterParts.Pose.Stay_1);
				chara.SetEnabled(true);
				chara.SetState(Character.State.Cooking);
				chara.SetGraphics();
			}
		}
		// Customers already leaving continue with their last order. Waiting ones are put back on
		// their kitchen's node facing the counter. They get an order if both requests are empty.
		for(int i = 0; i < guests.Count; ++i){
			var info = guests[i];
			var chara = m._getCharacter(info.guest.customer_id);
			if(chara != null){
				if(info.state == CustomerInfo.eState.EXIT){
					chara.SetEnabled(true);
					chara.CatchCrepe(GetOrderType(chara), false);
				}
				else{
					var t_kitchen_id = CustomerManager.GetCustomerWaitKitchenId(data.main_area ,info.guest.customer_id);
					CheckCustomerNode(chara, t_kitchen_id);
					chara.SetEnabled(true);
					chara.target.Clear();
					chara.state = Character.State.CrepeBuy;
					if((int)data.main_area == 0 || data.main_area == Data.AreaData.eArea.TOWN){
						chara.SetDir(Entity.Dir.Right);
					}
					else if(data.main_area == Data.AreaData.eArea.HARBOR){
						chara.SetDir(Entity.Dir.Up);
					}
					chara.SetPose(CharacterParts.Pose.Stay_1);
					chara.SetGraphics();
					if(data.store_data[(int)data.main_area].customers[info.guest.customer_id].request_food == Data.eFoodType.NONE && data.store_data[(int)data.main_area].customers[info.guest.customer_id].request_drink == Data.DrinkType.None) {
						CustomerManager.SetOrder(data.main_area, info.guest.customer_id);
					}
				}
			}
		}
		Sound.PlayBgm(m.area, true);
		Field.ButtonDisabled(price_board, 0f, false);
		if(detail_price_board != null){
			Destroy(detail_price_board);
			detail_price_board = null;
		}
		base.Close(immediate);
	}

	/// <summary>
	/// Gives a worker with no node the route node for the plate, and takes it only if it is not
	/// occupied.
	/// </summary>
	void ChecWorkerkNode(Character character, int plate_id){
		if(character.node == null){
			var purpose = ParttimeManager.GetPurposeFromKitchenId(plate_id);
			character.SetPurpose(purpose);
			var _node =         character.GetPurposePos(purpose,Route.SpecificID.None);
			if(!_node.IsOccupied()){
				character.node = _node;
				character.node.Use( character );
			}
		}
	}
	/// <summary>
	/// Unlike the worker version, the node is assigned even when occupied; only the Use call
	/// depends on it being free.
	/// </summary>
	void CheckCustomerNode(Character character, int plate_id){
		RouteNode _node = null;
		if(character.node == null){
			var purpose = CustomerManager.GetPurposeFromPlateID(plate_id);
			character.SetPurpose(purpose);
			_node = character.GetPurposePos(purpose,Route.SpecificID.None);
			character.node = _node;
		}else{
			_node = character.node;
		}
		if(!_node.IsOccupied()){
			character.node.Use( character );
		}
	}
			
	void ChangeStateOrderGoWait(int customer_id){
		if(CustomerManager.GetCustomer(data.main_area, customer_id).state == Data.StoreData.Customer.eState.GO_PURCHASE_1){
			data.SetState(data.main_area, customer_id, Data.StoreData.Customer.eState.WAIT_PURCHASE_1);
		}
		else if(CustomerManager.GetCustomer(data.main_area, customer_id).state == Data.StoreData.Customer.eState.GO_PURCHASE_2){
			data.SetState(data.main_area, customer_id, Data.StoreData.Customer.eState.WAIT_PURCHASE_2);
		}
		else if(CustomerManager.GetCustomer(data.main_area, customer_id).state == Data.StoreData.Customer.eState.GO_PURCHASE_3){
			data.SetState(data.main_area, customer_id, Data.StoreData.Customer.eState.WAIT_PURCHASE_3);
		}
	}

	/// <summary>
	/// Any state other than WAIT_PURCHASE_1 or WAIT_PURCHASE_2 maps to CrepeBuy_3.
	/// </summary>
	Target.Purpose ChangeStateToPurpose(int chara_id){
		if(CustomerManager.GetCustomer(data.main_area, chara_id).state == Data.StoreData.Customer.eState.WAIT_PURCHASE_1){
			return Target.Purpose.CrepeBuy_1;
		}
		else if(CustomerManager.GetCustomer(data.main_area, chara_id).state == Data.StoreData.Customer.eState.WAIT_PURCHASE_2){
			return Target.Purpose.CrepeBuy_2;
		}
		else{
			return Target.Purpose.CrepeBuy_3;
		}
	}

	/// <summary>
	/// CrepeBuy_1 maps to kitchen 0 and CrepeBuy_2 to kitchen 1; every other purpose maps to 2.
	/// </summary>
	int GetPurposeToKitchen(Target.Purpose purpose){
		if(purpose == Target.Purpose.CrepeBuy_1){ return 0; }
		if(purpose == Target.Purpose.CrepeBuy_2){ return 1; }
		return 2;
	}

	/// <summary>
	/// With index -1 the balloon is appended and drawn in slot 0 if the list was empty, otherwise
	/// slot 1. Otherwise it replaces the given slot. Smile and bitter smile use reaction positions
	/// and expire after 2, then ResetFeels rebuilds the order balloons. Slot 1 is drawn at 2001,
	/// above slot 0.
	/// </summary>
	public void  MakeFeel(Feels.Type type, Character owner, int index = -1){
		var info = SearchCustomer(owner);
		Feels feel = Feels.Create(m, owner);
		feel.SetMask(SpriteMaskInteraction.None, MaterialData.Type.UI, LayerMask.NameToLayer("Field"));
		if(index == -1){			
			index = 0;
			if(info.feel_list.Count != 0){
				index = 1;
			}
			info.feel_list.Add(feel);
		}
		else{
			info.feel_list[index] = feel;
		}
		if(type == Feels.Type.Smile){
			feel.SetSmile();
			feel.SetPosition(GetFeelPos(index));
			feel.SetExpires(2, delegate()
			{
				ResetFeels(info, index);
			});
		}
		else if(type == Feels.Type.BitterSmile){
			feel.SetBitterSmile();
			feel.SetPosition(GetFeelPos(index));
			feel.SetExpires(2, delegate()
			{
				ResetFeels(info, index);
			});
		}
		else if(Common.IsFeelTypeDrink(type)){
			feel.SetDrink(type);
			feel.SetBalloon(Feels.BalloonType.Simple);
			feel.SetPosition(GetOrderPos(index));
		}
		else{
			feel.SetHarvest(type);
			feel.SetBalloon(Feels.BalloonType.Simple);
			feel.SetPosition(GetOrderPos(index));
		}
		feel.type = type;
		if(index == 0){
			feel.SetOrderInLayer(2000);
		}
		else{
			feel.SetOrderInLayer(2000 + 1);
		}
	}

	Vector2 GetFeelPos(int index){
		if(index == 0){
			return FeelPos;
		}
		return SecondFeelPos;
	}
	Vector2 GetOrderPos(int index){
		if(index == 0){
			return FeelHarvestPos;
		}
		return SecondFeelHarvestPos;
	}

	/// <summary>
	/// Makes sure the customer has an order before building its balloons.
	/// </summary>
	void SetFeelLikeFood(Character character){
		Data.eFoodType tmp = CustomerManager.GetCustomer (data.main_area, character.customer_id).request_food;
		Data.DrinkType tmp2 = CustomerManager.GetCustomer(data.main_area, character.customer_id).request_drink;
		if (tmp == Data.eFoodType.NONE && tmp2 == Data.DrinkType.None) {
			CustomerManager.SetOrder (data.main_area, character.customer_id);
		}
		SetFeel(character);
	}

	/// <summary>
	/// The food balloon is made before the drink balloon, so with both requests food takes slot 0
	/// and drink slot 1.
	/// </summary>
	public void SetFeel(Character character){
		var tmp = CustomerManager.GetCustomer (data.main_area, character.customer_id).request_food;
		if(tmp != Data.eFoodType.NONE){
			Feels.Type fType = GetFellsHarvest(tmp);
			MakeFeel(fType, character);
		}
		var tmp2 = CustomerManager.GetCustomer(data.main_area, character.customer_id).request_drink;
		if(tmp2 != Data.DrinkType.None){
			Feels.Type fType = GetFellsDrink(tmp2);
			MakeFeel(fType, character);
		}
	}

	/// <summary>
	/// Only the first balloon matching the order kind, crepe or drink, is replaced with a smile or
	/// bitter smile.
	/// </summary>
	public void UpdateFeels(Character owner, CustomerManager.eOrder order, bool like){
		var info = SearchCustomer(owner);		
		for (int i = 0; i < info.feel_list.Count; ++i) {			
			Feels.Type type = info.feel_list[i].type;
			if(order == CustomerManager.eOrder.CREPE && Common.IsFeelTypeCrepe(type)){
				ChangeFeels(info, like, i);
				break;
			}
			else if(order == CustomerManager.eOrder.DRINK && Common.IsFeelTypeDrink(type)){
				ChangeFeels(info, like, i);
				break;
			}
		}
	}

	void ChangeFeels(CustomerInfo info, bool like, int index){
		
		if(info.feel_list[index] != null){
			Destroy(info.feel_list[index].gameObject);
			info.feel_list[index] = null;
		}
		
		if(like){
			MakeFeel(Feels.Type.Smile, info.guest, index);
		}
		else{
			MakeFeel(Feels.Type.BitterSmile, info.guest, index);
		}
	}

	/// <summary>
	/// index is not used; every balloon is cleared and rebuilt from the current requests.
	/// </summary>
	void ResetFeels(CustomerInfo info, int index){
		ClearAllFeels(info.guest);
		SetFeel(info.guest);
	}
		

	/// <summary>
	/// Destroys every balloon game object that is not null, then empties the list.
	/// </summary>
	public void ClearAllFeels(Character owner){
		var info = SearchCustomer(owner);		
		for (int i = 0; i < info.feel_list.Count; ++i) {
			if(info.feel_list[i] != null){
				Destroy(info.feel_list[i].gameObject);
			}
		}
		info.feel_list.Clear();
	}

	/// <summary>
	/// Balloons made here are not added to feel_list, so ClearAllFeels does not remove them.
	/// </summary>
	public void  MakeOrderFeel(Character owner){
		Feels harvest = null;
		Feels drink   = null;
		Data.StoreData.Customer customer = data.store_data[data.main_id].customers[owner.customer_id];
		if(customer.request_food != Data.eFoodType.NONE){
			harvest = Feels.Create(m, owner);
			harvest.SetMask(SpriteMaskInteraction.None, MaterialData.Type.UI, LayerMask.NameToLayer("Field"));
			harvest.SetHarvest(GetFellsHarvest(customer.request_food));
			harvest.SetBalloon(Feels.BalloonType.Simple);
			harvest.SetPosition( FeelHarvestPos );
		}

		if(customer.request_drink != Data.DrinkType.None){
			Feels drink_balloon = Feels.Create(m,owner);
			drink_balloon.SetMask(SpriteMaskInteraction.None, MaterialData.Type.UI, LayerMask.NameToLayer("Field"));
			drink_balloon.SetDrink(GetFellsDrink(customer.request_drink));
			drink_balloon.SetBalloon(Feels.BalloonType.Simple);
			if(harvest == null){
				harvest = drink_balloon;
				harvest.SetPosition( FeelHarvestPos );
			}
			else{
				drink = drink_balloon;
				drink.SetPosition( FeelHarvestPos );
			}
		}
	}

	/// <summary>
	/// Maps the five foods to balloon types; any other value gives None.
	/// </summary>
	public Feels.Type GetFellsHarvest(Data.eFoodType food_type){
		Feels.Type feels = Feels.Type.None;
		if(food_type == Data.eFoodType.STRAWBERRY){feels = Feels.Type.Strawberry;}
		else if(food_type == Data.eFoodType.BANANA){feels = Feels.Type.Banana;}
		else if(food_type == Data.eFoodType.GRAPE){feels = Feels.Type.Grape;}
		else if(food_type == Data.eFoodType.FISH){feels = Feels.Type.Fish;}
		else if(food_type == Data.eFoodType.MUSHROOM){feels = Feels.Type.Mushroom;}
		return feels;
	}

	/// <summary>
	/// Maps the six drinks to balloon types; any other value gives None.
	/// </summary>
	public Feels.Type GetFellsDrink(Data.DrinkType drink_type){
		Feels.Type feels = Feels.Type.None;
		if(drink_type == Data.DrinkType.Coke){feels = Feels.Type.DrinkCoke;}
		else if(drink_type == Data.DrinkType.Ginger){feels = Feels.Type.DrinkGinger;}
		else if(drink_type == Data.DrinkType.Grape){feels = Feels.Type.DrinkGrape;}
		else if(drink_type == Data.DrinkType.Banana){feels = Feels.Type.DrinkBanana;}
		else if(drink_type == Data.DrinkType.Vanilla){feels = Feels.Type.DrinkVanilla;}
		else if(drink_type == Data.DrinkType.Chocolate){feels = Feels.Type.DrinkChocolate;}

		return feels;
	}

	/// <summary>
	/// The worker's node is released first. At the plate front, a BURNT crepe that is not being
	/// dragged is cleaned, the beater is swapped for the burnt crepe and the worker heads to Trash.
	/// At the front without a burnt crepe, the worker returns to COOKING. Away from the front, it
	/// walks to the plate in GO_COOKING.
	/// </summary>
	public void TrashCrepe(int chara_id, int plate_id){
		var crepe = data.store_data[(int)data.main_area].plates[plate_id].cook_crepe;
		var worker = SearchWorker(chara_id);

		if(worker.dog.node != null){
			worker.dog.node.Release(worker.dog);
		}
		if(IsTargetFront(worker, plate_id)){
			if(crepe.state == Data.StoreData.Crepe.eState.BURNT
				&& !Crepe.IsProtectDragCrepe(plate_id)){
				CrepeManager.Clean(crepe);
				worker.dog.ReleaseItem(Item.Type.CookingBeater);

				var item = worker.dog.AddItem(Item.Type.BurntedCrepe);
				item.FieldCookingMask();
				worker.dog.SetPurpose(Target.Purpose.Trash);
				worker.dog.SetFlopSpeech();
			}
			else{
				data.SetState(chara_id, ParttimeManager.eState.COOKING);
				var item = worker.dog.AddItem(Item.Type.CookingBeater);
				item.FieldCookingMask();
				ClearWorkerInfo(worker);
			}
		}
		else{
			worker.dog.SetPurpose(ParttimeManager.GetPurposeFromKitchenId(plate_id),Route.SpecificID.None);
			data.SetState(chara_id, ParttimeManager.eState.GO_COOKING);
				var item = worker.dog.AddItem(Item.Type.CookingBeater);
				item.FieldCookingMask();
		}
		worker.dog.SetGraphics();
	}

	public void TrashAnimPlay(){
		Animation trash_box = transform.Find("Wagon/Bg/FieldBg/trash").GetComponent<Animation> ();
		Utils.Play (trash_box, "TrashGrowing");
		Sound.PlaySe(Sound.SeType.Trash);
	}

	/// <summary>
	/// Clears trash_jump so Update checks for burnt crepes again.
	/// </summary>
	public void _endTrashAnim(){
		trash_jump = false;
	}

	public void TrashJumpStop(){
		
		var obj = transform.Find("Wagon/Bg/FieldBg/trash/parts").GetComponent<SpriteRenderer> ();
		obj.transform.localPosition = trash_pos;
	}

	void TrashJumpPlay(){
		trash_jump = true;
		Animation trash_box = transform.Find("Wagon/Bg/FieldBg/trash").GetComponent<Animation> ();
		Utils.Play (trash_box, "TrashJump");
	}

	/// <summary>
	/// Resets the trash sprite, plays the disposal animation and sound, then sends the worker to
	/// the next burnt, unclaimed plate. With none, it goes to plate 1.
	/// </summary>
	public void ArriveTrash(Character character){
		TrashJumpStop();
		TrashAnimPlay();
		var worker = SearchWorker(character);
		worker.dog.ReleaseItem();

		int choose_plate = CheckBurntPlate();
		if(choose_plate == -1){
			choose_plate = 1;
		}
		worker.dog.SetPurpose(ParttimeManager.GetPurposeFromKitchenId(choose_plate),Route.SpecificID.None);
		data.SetState(character.id, ParttimeManager.eState.GO_COOKING);

		var item = worker.dog.AddItem(Item.Type.CookingBeater);
		item.FieldCookingMask();
	}

	/// <summary>
	/// Returns the first of plates 0 to 2 that is BURNT, not being dragged and not reserved, or -1
	/// if there is none.
	/// </summary>
	int CheckBurntPlate(){
		for (int i = 0; i < 3; ++i) {
			if( data.store_data[(int)data.main_area].plates[i].cook_crepe.state == Data.StoreData.Crepe.eState.BURNT
				&& !Crepe.IsProtectDragCrepe(i)
				&& !ParttimeManager.IsUsedKitchen(data.main_area, i)
			  ){
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Same scan as CheckBurntPlate, looking for a COMPLETE crepe instead.
	/// </summary>
	int CheckCompletePlate(){
		for (int i = 0; i < 3; ++i) {
			if( data.store_data[(int)data.main_area].plates[i].cook_crepe.state == Data.StoreData.Crepe.eState.COMPLETE
				&& !Crepe.IsProtectDragCrepe(i)
				&& !ParttimeManager.IsUsedKitchen(data.main_area, i)
			){
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// When the plate is the worker's own kitchen, the crepe is taken and eaten at once. Otherwise
	/// the worker targets the plate and walks there.
	/// </summary>
	public void   MoveWorkerForCrepe(Character character, int plate_id){
		var worker = SearchWorker(character);
		var use_kitchen = ParttimeManager.GetUseKitchenID(data.main_area, worker.dog.id);
		if(use_kitchen == plate_id){
			GetCompleteCrepe(worker);
			worker.dog.EatCrepeWorker();
		}
		else{
			worker.target_crepe = plate_id;
			worker.dog.SetPurpose(ParttimeManager.GetPurposeFromKitchenId(plate_id),Route.SpecificID.None);
		}
	}

	/// <summary>
	/// If any customer is ordering, the worker goes back to cooking at Plate_2 with a beater.
	/// Otherwise it is set to NONE and leaves.
	/// </summary>
	public void EndCrepeEating(Character character){
		var worker = SearchWorker(character);
		if(CustomerManager.IsOrderCustomer(data.main_area)){
			character.SetPurpose(Target.Purpose.Plate_2);
			data.SetState(character.id, ParttimeManager.eState.GO_COOKING);
			var item = character.AddItem(Item.Type.CookingBeater);
			item.FieldCookingMask();
		}
		else{
			data.worker[character.id].state = ParttimeManager.eState.NONE;
			RemoveKitchen(character);
		}
		ClearWorkerInfo(worker);
	}

	/// <summary>
	/// Carry-end callback. It acts only when the worker has no purpose. COOKING goes back to the
	/// reserved kitchen as GO_COOKING. The middle branch compares enum values, so any state at or
	/// above both CREPE_EATING and GIFT_CREPE makes the worker leave. TRASH reaches the last branch
	/// only if it does not match that test.
	/// </summary>
	void ReCreateRoute(WorkerInfo worker){
		if(worker.dog.GetPurpose() == Target.Purpose.None){
			if(data.worker[worker.dog.id].state == ParttimeManager.eState.COOKING){
				
				var use_kitchen = ParttimeManager.GetUseKitchenID(data.main_area, worker.dog.id);

				worker.dog.SetPurpose(ParttimeManager.GetPurposeFromKitchenId(use_kitchen));
				data.SetState(worker.dog.id,  ParttimeManager.eState.GO_COOKING);
			}
			else if((int)data.worker[worker.dog.id].state >= (int)ParttimeManager.eState.CREPE_EATING
				&& (int)data.worker[worker.dog.id].state >= (int)ParttimeManager.eState.GIFT_CREPE){
				RemoveKitchen(worker.dog);
			}
			else if(data.worker[worker.dog.id].state == ParttimeManager.eState.TRASH){
				var item = worker.dog.AddItem(Item.Type.BurntedCrepe);
				item.FieldCookingMask();
				worker.dog.SetPurpose(Target.Purpose.Trash);
			}
		}
		worker.dog.SetGraphics();
	}

	/// <summary>
	/// Each search returns the first match or null, so callers that use the result directly need
	/// the id to be present.
	/// </summary>
	WorkerInfo SearchWorker(int _id){
		return workers.Find(w => w.dog.id == _id);
	}

	WorkerInfo SearchWorker(Character worker){
		return workers.Find(w => w.dog == worker);
	}

	CustomerInfo SearchCustomer(int _id){
		return guests.Find(w => w.guest.customer_id == _id);
	}

	public CustomerInfo SearchCustomer(Character customer){
		return guests.Find(w => w.guest == customer);
	}

	/// <summary>
	/// Toggles the price detail panel and returns true when it was opened.
	/// </summary>
	public bool PushedPriceBoard(){
		if(detail_price_board == null){
			detail_price_board = Utils.Load("Prefab/UI/detail_price_board", GetTerritory(Territory.Type.Frame).transform);
			return true;
		}
		else{
			Destroy(detail_price_board);
			detail_price_board = null;
			return false;
		}
	}

	/// <summary>
	/// Any burnt plate starts the trash jump. trash_jump then keeps Update from calling this again
	/// until _endTrashAnim.
	/// </summary>
	void CheckCrepeBurnt(){
		for(int i = 0; i < 3;++i){
			if(data.store_data[(int)data.main_area].plates[i].cook_crepe.state == Data.StoreData.Crepe.eState.BURNT){
				TrashJumpPlay();
			}
		}	
	}

	/// <summary>
	/// Passing NONE matches any empty-handed worker.
	/// </summary>
	public bool IsCrepeHolding(Data.eFoodType _food){
		for(int i = 0; i < workers.Count; ++i){
			if(workers[i].crepe_food == _food){
				return true;
			}
		}
		return false;
	}

	CustomerManager.eOrder GetOrderType(Character character){
		return character.last_order;
	}

	public bool IsTakingDrink(Data.DrinkType type){
		for(int i = 0; i < workers.Count; ++i){
			if(workers[i].drink_type == type){
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Counts the workers currently holding a crepe.
	/// </summary>
	public int     GetTakingCrepe(){
		int result = 0;
		for(int i = 0; i < workers.Count; ++i){
			if(workers[i].crepe_food != Data.eFoodType.NONE){
				result++;
			}
		}
		return result;
	}
}
