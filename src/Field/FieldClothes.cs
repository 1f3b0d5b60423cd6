/*
 * Runs the clothes stock field scene. Post builds one room per current storage level, sets up the
 * stock counter and plus button, and starts the delivery driver when deliveries are pending.
 * Update runs the field loop until Close sets the close flag, and every frame it refreshes each
 * delivery box timer. Buying storage takes two calls: AddStorage shows the price and disables OK
 * when coins fall short, then FixAddStorage charges, levels up, saves and adds the new room.
 * AcceptDeliveryBox previews the head delivery on a mannequin, and FinishedAcceptEffect moves it
 * into stock. A watched video sets a box's delivery time to zero through PlayedVideo.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class FieldClothes : FieldFurniture
{
	/// <summary>
	/// Offset in the next window's local space, converted to UI space in SetPlusButton, so the
	/// button sits right of and above that window's origin.
	/// </summary>
	static readonly Vector2 PlusButtonPos = new Vector2(5.0f / 100.0f, 7.0f / 100.0f);
	static readonly Vector2 TimerPos = new Vector2(-2.0f / 100.0f, -5.0f / 100.0f);

	/// <summary>
	/// Alpha that AddStorage passes to ButtonDisabled for the OK button when the price is more than
	/// the current coins.
	/// </summary>
	const float DeliveryBoxAlpha = 0.4f;

	protected Data.ClothesStock clothes_stock;

	public class Room
	{
		public Transform window;
		public Transform room;
	}

	/// <summary>
	/// Indexed by level minus one, and only the first clothes_stock.level slots are filled. The
	/// length of 4 matches the top level checked in SetPlusButton.
	/// </summary>
	Room[] rooms = new Room[4];
	/// <summary>
	/// Set by Close. After that Update skips FieldUpdate but still refreshes the delivery timers.
	/// </summary>
	bool close = false;

	public FieldClothes()
	{
	}

    protected override void Post()
	{
		SetCancelTouchEvent(()=>{UI.CancelControllerButton(UIBottomContents.ControllerType.Clothes);});

		main_dog.SetTerritory(GetDefaultTerritory());
		main_dog.SetPurposePos(Target.Purpose.AnonymousEnter, Route.SpecificID.None);
		main_dog.SetPurpose(Target.Purpose.AnonymousConnectEnter, Route.SpecificID.None);
		main_dog.SetGraphics();

		fire_post = SetAnonymousFurniture("AnonymousObject_1");
		lights[0] = SetAnonymousFurniture("AnonymousLight_0");
		lights[1] = SetAnonymousFurniture("AnonymousLight_1");

		Transform ui_bg = GetTerritory(Territory.Type.UI).GetBg().transform;

		cursor = ui_bg.Find("cursor").GetComponent<ButtonObject>();
		cursor.Init();
		cursor.SetEnabled(false);

		clothes_stock = data.clothes_stock;
		Territory outside = GetTerritory(Territory.Type.FieldOutside);
		// Builds rooms for levels 1 up to the current level. For example, level 2 fills rooms[0]
		// from room_1 and rooms[1] from room_2.
		for(int i = 0; i < clothes_stock.level; i++)
		{
			rooms[i] = SetRoom(i + 1, outside);
		}

		GameObject stock_obj = GetTerritory(Territory.Type.Frame).transform.Find("stock_area").gameObject;
		fix_pos_stock = SetFixUI(0.0f, stock_obj);
		stock_count = new Common.StockImage(Common.StockImage.Type.Clothes, fix_pos_stock.obj.transform.Find("stock").gameObject, data);
		stock_count.icon.gameObject.SetActive(false);
		stock_count.SetClothesStockText();

		bg_delivery_accept = GetTerritory(Territory.Type.Frame).transform.Find("bg_delivery_accept").gameObject;
		bg_delivery_accept.SetActive(false);

		plus_button = ui_bg.Find("plus_button").GetComponent<ButtonObject>();
		plus_button.Init();
		SetPlusButton();

		InitDetails(3);

		InitDeliveryBox(3);

		// The driver starts only when a delivery is pending, and it uses the limit of the head
		// delivery.
		if(clothes_stock.delivery_list.Count > 0)
		{
			InitDeliveryDriver(clothes_stock.delivery_list[0].GetLimit());
		}

		ShowNative(type);
	}

	void SetPlusButton()
	{
		// Level 4 has no next window, so the button is hidden. Otherwise it goes beside
		// window_{level+1}; for example, level 2 uses mansion/window_3.
		if(clothes_stock.level == 4)
		{
			plus_button.gameObject.SetActive(false);
			return;
		}

		Territory outside = GetTerritory(Territory.Type.FieldOutside);
		Vector2 pos = outside.GetBg().transform.Find("mansion/window_" + (clothes_stock.level + 1)).TransformPoint(PlusButtonPos);

		// The point comes from the outside territory's transform, so it is converted into the UI
		// background's local space before positioning.
		Transform ui_bg = GetTerritory(Territory.Type.UI).GetBg().transform;
		Utils.SetPosition(plus_button.transform, ui_bg.InverseTransformPoint(pos));
	}

	protected override void SetDeliveryObject(int delivery_id)
	{
		// delivery_id indexes both the data list and delivery_boxes, so the two must stay in the
		// same order.
		Data.ClothesStock.DeliveryBox dv = clothes_stock.delivery_list[delivery_id];
		DeliveryBox dv_obj = delivery_boxes[delivery_id];

		// The mannequin is dressed in the delivered clothes, masked, and drawn at order 1000 for
		// the box preview. It is registered under the UI territory.
		CharacterMannequin cm = CharacterMannequin.CreateMannequin(this, 0, dv.clothes);
		cm.CustomMask(SpriteMaskInteraction.VisibleInsideMask, MaterialData.Type.CharacterNoLighting, LayerMask.NameToLayer("Field"));
		cm.SetOrderInLayer(1000);

		box_detail.Add(cm.transform, delivery_id);
		dv_obj.product = new Field.Product(cm.gameObject);
		RegistSpriteRenderer(cm.GetSpriteRendererList(), dv_obj.product, Territory.Type.UI);
	}

	Room SetRoom(int id, Territory outside)
	{
		Room room = new Room();
		Transform _bg = outside.GetBg().transform;
		room.room = _bg.Find("mansion/room_" + id);
		outside.AddBg(SetRoomInner(room.room).GetComponent<SpriteRenderer>());
		room.window = _bg.Find("mansion/window_" + id);
		SetRoomWindow(room.window);

		// Gathers the window root and its descendant renderers, including the newly added window
		// prefab, then sorts them by sortingOrder in ascending order. They are added to the
		// background in that order, so their relative draw order is kept.
		List<SpriteRenderer> sort_list = new List<SpriteRenderer>();
		sort_list.Add(room.window.GetComponent<SpriteRenderer>());
		Utils.SetList<SpriteRenderer>(room.window, sort_list, true);
		sort_list.Sort((SpriteRenderer a, SpriteRenderer b)=>{return a.sortingOrder - b.sortingOrder;});
		foreach(SpriteRenderer sr in sort_list)
		{
			outside.AddBg(sr);
		}

		return room;
	}

	GameObject SetRoomInner(Transform _parent)
	{
		GameObject obj = PrefabData.GetFieldClothesRoom();
		GameObject ret_val = Instantiate(obj,
		                     _parent,
		                     false);
		// Instantiate adds a clone suffix to the name, so the prefab's name is copied back onto
		// the instance.
		ret_val.name = obj.name;
		return ret_val;
	}

	GameObject SetRoomWindow(Transform _parent)
	{
		GameObject obj = PrefabData.GetFieldClothesWindow();
		GameObject ret_val = Instantiate(obj,
									 _parent,
									 false);
		ret_val.name = obj.name;
		return ret_val;
	}

	protected override int GetDeliveryCount()
	{
		return clothes_stock.delivery_list.Count;
	}

	protected override void CompletedOpen(bool first_time)
	{
		_completedOpen(first_time);
	}

	void Update()
	{
		if(!close)
		{
			FieldUpdate();
		}

		for(int i = 0; i < clothes_stock.delivery_list.Count; i++)
		{
			Data.ClothesStock.DeliveryBox dv = clothes_stock.delivery_list[i];
			UpdateTimer(delivery_boxes[i].timer, dv.time, 600);
			// isDeliverying latches once any RequestDelivery succeeds. Later boxes and frames skip
			// the request while it stays true.
			if(!isDeliverying && RequestDelivery(dv.GetLimit()))
			{
				isDeliverying = true;
			}
		}
	}

	public override bool AddStorage()
	{
		// Any earlier sales popup is removed first, so only one exists at a time.
		RemoveSales();
		sales = SetSales();
		int need_coin = Price.BuyClothesStorage(data.clothes_stock.level);
		Transform icon = sales.root.transform.Find("icon");
		SpriteRenderer sr = icon.GetComponent<SpriteRenderer>();
		sr.sprite = SpriteCommon.GetStockIcon(Common.StockImage.Type.Clothes);
		sales.text.SetText(""+need_coin);
		// When coins are short the text turns red and OK is disabled, but the method still returns
		// true. The purchase itself happens in FixAddStorage.
		if(need_coin > data.coin)
		{
			sales.text.SetColor(Color.red);
			ButtonDisabled(sales.ok, DeliveryBoxAlpha, false);
		}
		return true;
	}

	public override bool ShowDeliveryBox(int delivery_id)
	{
		ButtonObject button = delivery_boxes[delivery_id].button;
		BoxDetailEnabled(button);
		Data.ClothesStock.DeliveryBox dv = clothes_stock.delivery_list[button.id];

		// Uses the current box's remaining time, computed with the same 600 passed to the timers.
		// The video option is offered only while more than 30 remain and an ad video has loaded.
		int time = Utils.ReminderTime(data.clothes_stock.delivery_list[box_detail.current_box].time, 600);
		if(time > 30)
		{
			box_detail.SetVideoEnabled(AdManager.IsVideoLoadCompleted());
		} else {
			box_detail.SetVideoEnabled(false);
		}

		return true;
	}

	public override void AcceptDeliveryBox()
	{
		Sound.PlaySe(Sound.SeType.Character_Touch);
		// Accept stays disabled until the stock check below passes.
		delivery_accept = new DeliveryAccept(base.transform.parent, this);
		delivery_accept.SetEnabledAccept(false);
		bg_delivery_accept.SetActive(true);

		// Acceptance always works on the head of the delivery list.
		Data.ClothesStock.DeliveryBox dv = clothes_stock.delivery_list[0];

		CharacterMannequin cm = CharacterMannequin.CreateMannequin(this, 0, dv.clothes);
		cm.CustomMask(SpriteMaskInteraction.VisibleInsideMask, MaterialData.Type.CharacterNoLighting, LayerMask.NameToLayer("Field"));
		// A shadow at 10000 and the body at 10001 keep the mannequin above the accept popup.
		cm.shadow.sortingOrder = 10000;
		cm.SetOrderInLayer(10001);

		delivery_accept.product = new Field.Product(cm.gameObject);

		cm.transform.SetParent(delivery_accept.contents);
		Utils.SetPosition(cm.transform, new Vector2(0.0f, 0.02f));

		Clothes.Type t = dv.clothes.GetClothesType();
		// If the stock cannot take this clothes type at its value, a stock-over notice is shown
		// and accept stays disabled.
		if(!data.clothes_stock.IsPossibleAdd(t, dv.clothes.GetValue(t)))
		{
			CreateStockOver(Common.StockImage.Type.Clothes, delivery_accept.root.transform);
		}
		else
		{
			delivery_accept.SetEnabledAccept(true);
		}
	}

	public override void FinishedAcceptEffect()
	{
		// The clothes are read before RemoveDeliveryBox runs, so the item added to stock is the
		// head delivery.
		Clothes.Set clothes = clothes_stock.delivery_list[0].clothes;
		clothes_stock.AddStock(clothes);
		clothes_stock.RemoveDeliveryBox();
		EffectStockCount();
		PostAcceptEffect();

		stock_count.SetClothesStockText();
		Tutorial.SetMissionAchieved(Data.MissionData.CategoryType.Clothes, 1);
	}

	public override void Close(bool immediate = false)
	{
		close = true;
		_close(immediate);
	}

	public override void FixAddStorage()
	{
		// The price is taken at the old level, before LevelUp. For example, upgrading from level 2
		// charges BuyClothesStorage(2).
		int need_coin = Price.BuyClothesStorage(data.clothes_stock.level);
		data.clothes_stock.LevelUp();
		data.SetCoinCount(data.coin-need_coin);
		data.Save();

		stock_count.SetClothesStockText();
		int level = data.clothes_stock.level;
		// The new level's room goes into rooms[level-1]. SetPlusButton then moves the button to
		// the next window, or hides it at level 4.
		rooms[level - 1] = SetRoom(level, GetTerritory(Territory.Type.FieldOutside));
		SetPlusButton();
		UI.DelCoinUI(need_coin);
		RemoveSales();

		Common.Smoke obj = Common.Smoke.Create(rooms[level - 1].room.parent, rooms[level - 1].room.localPosition, 1.5f);
		obj.SetFieldMask(true);
		obj.SetOrderInLayer(m.last_order_in_layer + 1);
		Sound.PlaySe(Sound.SeType.Smoke);
		main_dog.SetWorkingSpeech();
	}

	public override void ShowDeliveryVideo()
	{
		express_video = new Common.ExpressVideo(Common.StockImage.Type.Clothes, this);
		bg_delivery_accept.SetActive(true);

		// The express video timer starts from the same remaining time that ShowDeliveryBox checks.
		int time = Utils.ReminderTime(data.clothes_stock.delivery_list[box_detail.current_box].time, 600);
		express_video.SetTimer(time);
		express_video.SetVideoEnabled( AdManager.IsVideoLoadCompleted() );
	}

	public override void WatchDeliveryVideo()
	{
		AdManager.PlayVideo(
			PlayedVideo,
			PlayVideoFailed
		);
		// The video button is disabled as soon as playback is requested. PlayedVideo or
		// PlayVideoFailed is then called back.
		express_video.SetVideoEnabled( false );
	}

	public override void PlayedVideo()
	{
		// A time of 0 ends this box's wait. SortDeliveryBox can reorder the list, so
		// ResetDeliveryBox rebuilds the box views after the save.
		data.clothes_stock.UpdateDeliveryTime( box_detail.current_box, 0L );
		data.clothes_stock.SortDeliveryBox( box_detail.current_box );
		data.Save();
		OnTouchDeliveryBox(box_detail.touch);
		ResetDeliveryBox(3);
		express_video.EffectTimerShorteing();

		box_detail.SetVideoEnabled(false);

		// Another video is requested after both a successful and a failed playback.
		AdManager.LoadVideo();
	}

	void PlayVideoFailed()
	{
		Utils.Log("Clothes PlayVideoFailed");
		AdManager.LoadVideo();
		OnTouchDeliveryBox(box_detail.touch);
	}
}
