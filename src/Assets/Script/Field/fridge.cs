/*
 * Displays the current area's fridge as five dishes, each with a food icon and a count loaded from
 * that area's store data. In Cooking mode food can be dragged out, and in Save mode food can be
 * dropped in for storage. A drag runs CarryFood, then EnterFood or LeaveFood while hovering, then
 * FixFood or FixLeaveFood on release. A static instance lets the static UpdateStock and UpdateFlow
 * queue worker popups, in which food icons fly between a worker and a dish and change the shown
 * counts when they land.
 */
using UnityEngine;
using System.Collections.Generic;

public class Fridge : MonoBehaviour
{
	/// <summary>
	/// View state for one dish slot; count is the number shown in text, and food stays null while
	/// the dish shows no icon.
	/// </summary>
	public class Dishes
	{
		public Transform	root;
		public Food			food;
		public SpriteRenderer dish;
		public CustomText	text;
		public int			count;

		public Behaviour	behaviour;
		public class Behaviour : MonoBehaviour
		{
			private enum Mode
			{
				STOP,
				DOWN,
				UP,
			}
			/// <summary>
			/// Rows are indexed by the Mode value (STOP 0, DOWN 1, UP 2) and hold the y offset for
			/// each step, so DOWN goes 0.01 below the start and then back to it.
			/// </summary>
			private List<List<float>>	pos_y;
			private Mode				mode = 0;

			private Transform root;
			private Vector2 init_pos;

			private int ACTION_MAX;
			private int action_count;
			private float timer;


			public Behaviour()
			{
				List<List<float>> table = new List<List<float>>();
				table.Add(new List<float>() {0, 0});
				table.Add(new List<float>() {-0.01f, 0});
				table.Add(new List<float>() {0.01f, 0});
				pos_y = table;

				ACTION_MAX = 2;
			}

			public Behaviour Init(Transform root)
			{
				this.root = root;
				this.init_pos = root.localPosition;
				this.mode = Mode.STOP;
				return this;
			}

			void Update()
			{
				if(mode != Mode.STOP) DoAction();
			}

			/// <summary>
			/// A step ends only after more than 0.05 seconds have passed and the root has reached
			/// its target. After ACTION_MAX steps (2), the dish is back at init_pos and the
			/// animation stops. Example: Down moves to y-0.01, then back to y.
			/// </summary>
			private void DoAction()
			{
				timer += Time.deltaTime;
				if(timer > 0.05f && Utils.MoveTowards(this.root, new Vector2(init_pos.x, init_pos.y + pos_y[(int)mode][action_count]), 0.1f))
				{
					action_count++;
					timer = 0;
					if(action_count == ACTION_MAX) mode = Mode.STOP;
				}
			}

			/// <summary>
			/// Starts again from init_pos, so a dip that begins mid-animation does not drift.
			/// </summary>
			public void Down()
			{
				mode = Mode.DOWN;
				timer = 0;
				action_count = 0;
				Utils.SetPosition(this.root, init_pos);
			}

			public void Up()
			{
				mode = Mode.UP;
				timer = 0;
				action_count = 0;
				Utils.SetPosition(this.root, init_pos);
			}
		}
	}

	public enum Mode
	{
		None = -1,

		Cooking = 0,
		Save,
		Harvest,

		Max,
	}

	public Mode					mode = Mode.None;
	public List<Dishes>			dishes = new List<Dishes>(5);

	private Manager				m;
	private Data.StoreData.Fridge fridge_data;

	private RectTransform		rect;
	private SpriteRenderer		sr;
	private GameObject			plus;

	private static Fridge		instance = null;
	private static bool			isOverwrite = false;

	private static readonly Color ColorTextDefault = new Color(0.216f, 0.216f, 0.216f, 1);   // #373737
	private static readonly Color ColorTextNoFood = new Color(1f, 0.53f, 0.1f);
	private static readonly Color ColorBgFitIn = new Color(0, 0.76f, 1f);


	#region BASE
	public void Init(Manager m, Mode mode)
	{
		// When a newer fridge replaces a live one, it sets isOverwrite, so the older fridge's
		// OnDestroy skips clearing instance and the static updates keep reaching the new one.
		if(instance != null)
		{
			isOverwrite = true;
		}
		instance = this;

		this.m = m;
		this.fridge_data = m.data.store_data[(int)m.area].fridge;
		this.mode = mode;
		rect = transform.Find("bg").GetComponent<RectTransform>();
		sr = rect.GetComponent<SpriteRenderer>();
		// Exactly five dish objects, dishes_1 to dishes_5, map to fridge_data.dishes[0] through
		// [4].
		for(int i=0; i < 5; i++)
		{
			var d = new Dishes();
			dishes.Add(d);
			d.root = transform.Find("dishes_"+(i+1));
			d.dish = d.root.transform.Find("dish").GetComponent<SpriteRenderer>();
			d.text = d.root.transform.Find("text").GetComponent<CustomText>();
			d.text.Init();
			var data = fridge_data.dishes[i];
			d.count = data.count;
			d.text.SetText(""+d.count);
			// An empty slot gets orange count text and no food object.
			if(data.type != Data.eFoodType.NONE)
			{
				SetFood(i, data.type, Color.white);
			}
			else
			{
				d.text.SetColor(ColorTextNoFood);
			}
			d.behaviour = d.root.gameObject.AddComponent<Dishes.Behaviour>().Init(d.root);
		}

		if(mode == Mode.Save)
		{
			Utils.SetPosition(this.transform, new Vector2(0.31f, 0.95f));
		}
		else if(mode == Mode.Cooking)
		{
			Utils.SetPosition(this.transform, new Vector2(-0.75f, -0.8f));
			Food.ClearProtectId();
		}

		// One popup queue per PopUp.eType, indexed by its value: Stock is 0 and Flow is 1.
		for(int i=0; i < 2; i++)
		{
			popup_list.Add(new PopUp());
		}
	}


	void OnDestroy()
	{
		// The flag is cleared once, so a later destruction of the current fridge resets instance
		// normally.
		if(isOverwrite)
		{
			isOverwrite = false;
			return;
		}
		instance = null;
	}

	public RectTransform GetRect()
	{
		return rect;
	}

	private void SetFood(int index, Data.eFoodType type, Color color)
	{
		// Creates a food only when the dish has none. The food's id is the dish index, which
		// CarryFood and the Fix methods use to find the dish. The food is enabled only in Cooking
		// mode.
		if(dishes[index].food == null)
		{
			var prefab = PrefabData.GetFood();
			var food = Instantiate(prefab, dishes[index].root, false).GetComponent<Food>();
			food.name = prefab.name;
			food.Init(type, index, 9000, true);
			food.SetEnabled(mode == Mode.Cooking);
			food.SetColor(color);
			if(mode == Mode.Cooking) food.SetFridge(rect);
			dishes[index].food = food;
		}
	}
	#endregion

	#region API
	public int ReservedDish(Data.AreaData.eArea area, Data.eFoodType type, out Vector2 target)
	{
		target = Vector2.zero;
		// Reserved gives the dish index for this food type, or -1 when none is available; an empty
		// dish gets a half-transparent icon until the food arrives.
		int index = this.fridge_data.Reserved(type);
		if(index != -1)
		{
			var dish = dishes[index];
			if(this.fridge_data.dishes[index].count == 0) SetFood(index, type, new Color(1,1,1,0.5f));
			this.fridge_data.Add(area, type, index);
			target = dish.root.transform.position;
		}
		return index;
	}

	public void FixHarvest(int dish_index, Data.eFoodType type)
	{
		// The food becomes opaque, the dish dips, and FixFoodForHarvest adds one to the shown
		// count.
		SetFood(dish_index, type, Color.white);
		dishes[dish_index].behaviour.Down();
		FixFoodForHarvest(dish_index, dishes[dish_index].food);
	}

	public void SetTargetRect(Crepe crepe, Trash trash)
	{
		for(int i=0; i < dishes.Count; i++)
		{
			if(dishes[i].food != null)
			{
				dishes[i].food.SetPlate(crepe, crepe.id);
				dishes[i].food.SetTrash(trash.GetRect());
			}
		}
	}

	private void SetPlus(int value, Dishes dish)
	{
		// Only one badge exists at a time, and while it exists later calls change nothing. A value
		// of -1 shows "-1" in red, and +1 shows "+1".
		if(plus == null)
		{
			var prefab = PrefabData.GetPlus();
			plus = Instantiate(prefab, dish.root, false);
			plus.name = prefab.name;

			var text = plus.transform.Find("text").GetComponent<CustomText>();
			text.Init();
	
			Utils.SetOrderInLayer(plus, dish.dish.sortingOrder + 10);
	
			if(value < 0)
			{
				text.SetText(""+value);
				text.SetColor(Color.red);
			}
			else
			{
				text.SetText("+"+value);
			}
		}
	}

	private void RemovePlus()
	{
		if(plus != null)
		{
			Destroy(plus);
			plus = null;
		}
	}

	private Food	temp_food;
	private void RemoveTempFood(Food food)
	{
		// Only acts while a temp copy exists; the dragged food is also sent back to its place.
		if(temp_food != null)
		{
			food.BackToDefaultPos(false);
			Destroy(temp_food.gameObject);
			temp_food = null;
		}
	}

	public void CarryFood(Food food)
	{
		if(mode == Mode.Cooking)
		{
			// operate stays true until FixFood or FixLeaveFood ends the drag. The copy at 70
			// percent alpha stays in the dish, so the dish still shows food while the real one is
			// carried.
			fridge_data.dishes[food.id].operate = true;

			var prefab = PrefabData.GetFood();
			temp_food = Instantiate(prefab, dishes[food.id].root, false).GetComponent<Food>();
			temp_food.name = "temp_" +prefab.name;
			temp_food.Init(food.type, (int)food.type, 10000, true);
			temp_food.SetEnabled(false);
			temp_food.SetColor(new Color(1,1,1,0.7f));
		}
	}

	public bool EnterFood(Food food)
	{
		if(mode == Mode.Cooking)
		{
			// Hovering back over the fridge while cooking undoes LeaveFood's -1 badge and fading.
			// In Save mode, hovering previews a +1 on the target dish but returns false.
			RemovePlus();
			sr.color = ColorBgFitIn;
			dishes[food.id].food.SetColor(Color.white);
			return true;
		}
		else if(mode == Mode.Save)
		{
			var index = fridge_data.Reserved(food.type);
			if(index != -1)
			{
				var dish = dishes[index];
				if(fridge_data.dishes[index].count == 0) SetFood(index, food.type, new Color(1,1,1,0.5f));
				sr.color = ColorBgFitIn;
				SetPlus(+1, dish);
			}
		}
		return false;
	}

	public bool FixFood(Food food)
	{
		sr.color = Color.white;
		RemovePlus();
		if(mode == Mode.Cooking)
		{
			// Dropping a cooking food back into the fridge cancels the take, so the count and
			// store data stay as they were.
			fridge_data.dishes[food.id].operate = false;

			var dish = dishes[food.id];
			RemoveTempFood(food);
			dish.text.SetText(""+dish.count);
			dish.text.SetColor(ColorTextDefault);
			dish.food.SetColor(Color.white);
			return true;
		}
		else if(mode == Mode.Save)
		{
			// A Save drop adds one to the reserved dish, both in the store data for the main area
			// and in its shown count; with no dish available it returns false.
			var index = fridge_data.Reserved(food.type);
			if(index != -1)
			{
				var dish = dishes[index];
				if(dish.count == 0) dish.food.SetColor(Color.white);
				fridge_data.Add(m.data.main_area, food.type, index);
				dish.count++;
				dish.text.SetText(""+dish.count);
				dish.text.SetColor(ColorTextDefault);
				return true;
			}
		}
		return false;
	}

	public bool FixFoodForHarvest(int dish_index, Food food)
	{
		sr.color = Color.white;
		// An index of -1 means no dish was reserved, so nothing changes.
		if(dish_index != -1)
		{
			var dish = dishes[dish_index];
			dish.food.SetColor(Color.white);
			dish.count++;
			dish.text.SetText(""+dish.count);
			dish.text.SetColor(ColorTextDefault);
			return true;
		}
		return false;
	}

	public void LeaveFood(Food food)
	{
		sr.color = Color.white;
		if(mode == Mode.Cooking)
		{
			// Fades the icon when the last one is taken, so the dish looks empty before the drop
			// is committed.
			var dish = dishes[food.id];
			SetPlus(-1, dish);
			if(dish.count == 1) dish.food.SetColor(new Color(1,1,1,0.5f));
		}
		else if(mode == Mode.Save)
		{
			var index = fridge_data.Reserved(food.type);
			if(index != -1)
			{
				// Removes the half-transparent icon that EnterFood put on an empty dish.
				if(fridge_data.dishes[index].count == 0 && dishes[index].food != null)
				{
					Destroy(dishes[index].food.gameObject);
					dishes[index].food = null;
				}
				RemovePlus();
			}
		}
	}

	public void FixLeaveFood(Food food)
	{
		sr.color = Color.white;
		RemovePlus();
		if(mode == Mode.Cooking)
		{
			// Commits the take: the store data and shown count drop by one, and at zero the food
			// object is removed and the text turns orange. Example: a count of 1 becomes 0, so the
			// dish ends empty.
			fridge_data.dishes[food.id].operate = false;

			var dish = dishes[food.id];
			fridge_data.Del(m.data.main_area, food.id);
			dish.count--;
			dish.text.SetText(""+dish.count);
			dish.food.BackToDefaultPos(true);
			RemoveTempFood(food);
			if(dish.count == 0)
			{
				Destroy(dish.food.gameObject);
				dish.food = null;
				dish.text.SetColor(ColorTextNoFood);
			}
		}
	}
	#endregion

	#region Statics
	[System.Serializable]
	public class PopUp
	{
		[System.Serializable]
		public class Info
		{
			public int worker_id;
			public List<int> dish_index;
			public List<Data.eFoodType> foods;
			public Info(int worker_id, List<int> dish_index, List<Data.eFoodType> foods)
			{
				this.worker_id = worker_id;
				this.dish_index = dish_index;
				this.foods = foods;
			}
		}
		public enum eType
		{
			Stock,
			Flow,

			Max
		}

		public Common.CharacterArea	character_area;
		public List<Info>			info = new List<Info>();
	}
	public List<PopUp>	popup_list = new List<PopUp>();

	/// <summary>
	/// Popup character positions, indexed like popup_list: Stock first, then Flow.
	/// </summary>
	private Vector2[] POPUP_POS = {new Vector2(1.1f, 0.28f), new Vector2(0.38f, 0.28f)};

	/// <summary>
	/// Does nothing when no fridge is open; otherwise it queues the entry and starts it if no Stock
	/// popup is showing.
	/// </summary>
	public static void UpdateStock(int worker_id, List<int> dishes_index, List<Data.eFoodType> foods)
	{
		if(instance != null)
		{
			instance.popup_list[(int)PopUp.eType.Stock].info.Add(new PopUp.Info(worker_id, dishes_index, foods));
			instance.SetPopUp(PopUp.eType.Stock);
		}
	}

	public static void UpdateFlow(int worker_id, List<int> dishes_index, List<Data.eFoodType> foods)
	{
		if(instance != null)
		{
			instance.popup_list[(int)PopUp.eType.Flow].info.Add(new PopUp.Info(worker_id, dishes_index, foods));
			instance.SetPopUp(PopUp.eType.Flow);
		}
	}

	private void SetPopUp(PopUp.eType type)
	{
		// Only one popup per type shows at a time. It displays the first queued entry, and later
		// entries wait until NextPopUp runs.
		if(popup_list[(int)type].info.Count > 0 && popup_list[(int)type].character_area == null)
		{
			popup_list[(int)type].character_area = new Common.CharacterArea(Common.CharacterArea.Type.Popup, m, this.transform, Character.Type.Dog, popup_list[(int)type].info[0].worker_id, CharacterUI.UIType.Status);
			popup_list[(int)type].character_area.SetPosition(POPUP_POS[(int)type]);
			StartCoroutine(CreateWorkerFood(popup_list[(int)type].info[0], type));
		}
	}

	private void NextPopUp(PopUp.eType type)
	{
		popup_list[(int)type].character_area = null;
		SetPopUp(type);
	}

	private System.Collections.IEnumerator CreateWorkerFood(PopUp.Info info, PopUp.eType popup_type)
	{
		// Entries with type NONE or index -1 are skipped. Stock icons fly from the worker to the
		// dish and Flow icons fly from the dish to the worker, each spawned 0.1 seconds after the
		// previous one.
		for(int i=0; i < info.foods.Count; i++)
		{
			var food_type	= info.foods[i];
			var dish_index	= info.dish_index[i];

			if(food_type != Data.eFoodType.NONE && dish_index != -1)
			{
				yield return new WaitForSeconds(0.1f);

				var prefab = PrefabData.GetFood();
				var food = Instantiate(prefab, this.transform, false).GetComponent<Food>();
				food.name = prefab.name;
				food.Init(food_type, (int)food_type, 10000, true);
				food.SetEnabled(false);
				food.SetColor(new Color(1f, 1f, 1f, 0.8f));

				var start	= (Vector2)(popup_type == PopUp.eType.Stock ? popup_list[(int)popup_type].character_area.root.transform.localPosition : dishes[dish_index].root.localPosition);
				var target	= (Vector2)(popup_type == PopUp.eType.Stock ? dishes[dish_index].root.localPosition : popup_list[(int)popup_type].character_area.root.transform.localPosition);
				// Only the item at the final list position gets last set, and its landing
				// schedules the next popup.
				bool last	= (info.foods.Count - 1) == i;
				food.gameObject.AddComponent<WorkerFood>().Init(start, target, ()=>
				{
					SetDishCount(dish_index, food_type, popup_type, last);
				});
				if(popup_type == PopUp.eType.Flow)
				{
					dishes[dish_index].behaviour.Up();
				}
			}
		}
		// The entry leaves the queue once all its icons are spawned, before they land, so
		// SetDishCount sees only the entries still waiting.
		popup_list[(int)popup_type].info.Remove(info);
	}

	private void SetDishCount(int dish_index, Data.eFoodType food_type, PopUp.eType popup_type, bool last)
	{
		var dish = Fridge.instance.dishes[dish_index];
		// Stock adds one and Flow removes one. Example: a Stock landing on an empty dish makes
		// count 1, creates the food and, if the cooking field is open, links it to each crepe
		// plate and to the trash.
		dish.count += popup_type == PopUp.eType.Stock ? 1 : -1;
		dish.text.SetText(""+dish.count);
		if(dish.count > 0)
		{
			Fridge.instance.SetFood(dish_index, food_type, Color.white);
			dish.text.SetColor(ColorTextDefault);
			if(popup_type == PopUp.eType.Stock && dish.count == 1)
			{
				var field = UI.GetField();
				if(field != null && field.type == Field.Type.Cooking)
				{
					var f = field as FieldCooking;
					var crepes = f.GetCrepes();
					for(int i=0; i < crepes.Length; i++)
					{
						dish.food.SetPlate(crepes[i], crepes[i].id);
						dish.food.SetTrash(f.GetTrash().GetRect());
					}
				}
			}
		}
		else
		{
			if(dish.food != null)
			{
				Destroy(dish.food.gameObject);
				dish.food = null;
			}
			dish.text.SetColor(ColorTextNoFood);
		}
		if(popup_type == PopUp.eType.Stock)
		{
			dish.behaviour.Down();
			Sound.PlaySe(Sound.SeType.Storage);
		}

		// The popup is removed after 0.3 seconds when more entries are waiting, or after 1 second
		// otherwise, and NextPopUp then shows the next one.
		if(last && popup_list[(int)popup_type].character_area != null)
		{
			var next_wait = popup_list[(int)popup_type].info.Count > 0 ? 0.3f : 1;
			popup_list[(int)popup_type].character_area.SetRemoveTimer(next_wait, ()=>
			{
				NextPopUp(popup_type);
			});
		}
	}

	public class WorkerFood : MonoBehaviour
	{
		private bool run = false;

		private Vector2 target;

		private UnityEngine.Events.UnityAction callback;

		public void Init(Vector2 start, Vector2 target, UnityEngine.Events.UnityAction callback)
		{
			Utils.SetPosition(this.transform, start);
			this.target = target;
			this.callback = callback;
			Sound.PlaySe(Sound.SeType.Swing);
			run = true;
		}

		private void Update()
		{
			if(run)
			{
				// Moves by 0.02 per frame toward target; on arrival it runs the callback once and
				// destroys itself.
				if(Utils.MoveTowards(this.transform, target, 0.02f))
				{
					if(callback != null) callback();
					Destroy(gameObject);
				}
			}
		}
	}
	#endregion
}
