/*
 * Runs a clothes-changing screen. Init points touch input at the field camera, opens a companion
 * FieldDressupDog field and registers this object as its invoker. Post then builds the tabs, the
 * stock counter and a scroller that starts on the head category. Each scroller entry gets a
 * mannequin wearing that single item, built by its own short-delayed coroutine. The shared tab
 * field picks the category for every lookup into clothes_stock, worker clothes and scroll data, so
 * it must change together with the scroller contents. Touching a mannequin selects it, Fix wears
 * or removes the item, and Sales/FixSales sell it for coins; both Fix and FixSales save data
 * afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.U2D;
using UnityEngine.Events;

public class FieldDressup : FieldMakeover
{
	/// <summary>
	/// Companion field showing the current character; most button handlers here simply forward to
	/// it.
	/// </summary>
	public FieldDressupDog			dressup;
	/// <summary>
	/// Stays None until Post sets Head, so category lookups before Post would use None.
	/// </summary>
	private Clothes.Type			tab = Clothes.Type.None;
	private Clothes.Set				trial_clothes = new Clothes.Set();
	/// <summary>
	/// At most one mark exists, because SetCurrentMark destroys the previous one before creating
	/// another.
	/// </summary>
	private SpriteRenderer			current_mark;
	public ButtonObject				unset_button;

	/// <summary>
	/// Arguments that GetSelect passes to Common.Select.Create for the selection frame around an
	/// entry.
	/// </summary>
	static readonly Vector2 SelectPos = new Vector2(-0.04f, -0.01f);
	static readonly Vector2	SelectMin = new Vector2(0.28f, 0.44f);
	static readonly Vector2	SelectMax = new Vector2(0.28f, 0.44f);

	public override void Init(Manager m)
	{
		tm = GetComponent<TouchManager>();
		tm.Init();

		// Needs at least one object tagged "Field Camera", and uses the first one found.
		var cameras = GameObject.FindGameObjectsWithTag("Field Camera");
		tm.SetTargetCamera(cameras[0].GetComponent<Camera>());

		SetProperty(m);

		OpenFrame();

		SetTerritory();

		state = Field.State.Open;

		// The as cast yields null if the opened field is not a FieldDressupDog.
		dressup = Field.Open(Field.Type.DressUpDog, m, 1.0f) as FieldDressupDog;

		// Lets the dog field call back into this screen.
		dressup.SetInvoker(this);

		SetCancelTouchEvent(() =>
		{
			UI.CancelControllerButton(UIBottomContents.ControllerType.Clothes);
		});
		Sound.PlayBgm(Field.Type.Shop ,true);
	}
	protected override void Post()
	{
		// Three tabs are created, but the third is hidden.
		InitTabs(3);
		tabs[2].gameObject.SetActive(false);

		InitStockCount(Common.StockImage.Type.Clothes);

		InitUIArea();

		// Found by name under the UI territory background, and starts out disabled until a worn
		// item is selected.
		unset_button = GetTerritory(Territory.Type.UI).GetBg().transform.Find("unset_button").GetComponent<ButtonObject>();
		Field.ButtonDisabled(unset_button, true);

		tab = Clothes.Type.Head;
		InitScroller(4, data.clothes_scroll_data[0], PrefabData.GetScrollClothesContents());

		SetMannequin(Clothes.Type.Head, scroller.GetContents());
	}
	protected override void SetFixUIScale()
	{
		FixUI.AddFixScale(FixUI.BaseResultion, gameObject);
	}

	private void SetMannequin(Clothes.Type type, List<Scroller.Contents> contents)
	{
		for (int i = 0; i < contents.Count; i++)
		{
			int				id		= contents[i].id;
			// Stock count is indexed first by category, then by item id.
			int				count	= data.clothes_stock.units[(int)type].counts[id];
			StartCoroutine(AsyncSetMannequin(count, new Clothes.Set(type, id), id, contents[i]));
		}
	}
	private IEnumerator AsyncSetMannequin(int count, Clothes.Set clothes, int clothes_id, Scroller.Contents content)
	{
		// Short wait so the mannequins are built after the current frame rather than all at once
		// inside SetMannequin.
		yield return new WaitForSeconds(0.01f);

		Character			current		= dressup.GetCurrent();
		// A negative count builds a mannequin whose touch listener is disabled.
		CharacterMannequin	mannequin	= SetMannequin(clothes, content.obj, count >= 0);

		mannequin.transform.SetParent(content.obj.transform);
		Utils.SetPosition(mannequin.transform, new Vector2(0.1f, 0.05f));
		// Entry already had a mannequin (e.g. after a group swap), so the old one and its lock are
		// detached first.
		if (content.product != null)
		{
			GetTerritory(Territory.Type.Background).RemoveCharacter(content.product.GetComponent<CharacterMannequin>());
			if (content.lock_area != null)
			{
				content.lock_area.RemoveTerritory();
			}
		}
		content.SetProduct(mannequin.gameObject, mannequin.touch);

		// Marks the entry the current worker wears in this category, skipping id -1.
		if (current != null && data.worker[current.id].clothes.GetValue(tab) == clothes_id && clothes_id != -1)
		{
			SetCurrentMark(content.obj);
		}
		if (count == -1)
		{
			// Count -1 moves the mannequin to the "Ignore" layer mask.
			mannequin.CustomMask(SpriteMaskInteraction.VisibleInsideMask, MaterialData.Type.CharacterNoLighting, LayerMask.NameToLayer("Ignore"));
		}
		SetStockCount(content, count);

		Data.AreaData.eArea area = Clothes.GetSaleArea(clothes.GetClothesType(), clothes_id);
		// Items whose sale area store has reg 0 get a lock; touching the lock shows the store
		// mission condition.
		if (area != Data.AreaData.eArea.NONE && data.store_data[(int)area].reg == 0)
		{
			content.lock_area = new Common.Lock(mannequin.transform, new Vector2(-0.06f, 0.04f), Common.Lock.Types.None);
			content.lock_area.FieldMask(content.text_contents.bg.sortingOrder);
			content.lock_area.SetTerritory(GetTerritory(Territory.Type.Anonymous));

			UnityAction action = () =>
			{
				content.lock_area.Deny();
				// Mission condition index is the area value minus one.
				UIMission mission = UIMission.Condition(m, Data.MissionData.CategoryType.Store, (int)area - 1, mannequin.transform);
				if (mission != null)
				{
					mission.SetPosition(Data.ShopType.Clothes, content.index);
				}
			};
			content.lock_area.SetTouchEvent(new Vector2(0.26f, 0.26f), action);
		}
	}
	private CharacterMannequin SetMannequin(Clothes.Set clothes, GameObject group_obj, bool touch_enabled)
	{
		CharacterMannequin base_mannequin = CharacterMannequin.CreateMannequin(this, 0, clothes);
		// Mannequins render inside the field sprite mask with unlit character material.
		base_mannequin.CustomMask(SpriteMaskInteraction.VisibleInsideMask, MaterialData.Type.CharacterNoLighting, LayerMask.NameToLayer("Field"));

		Transform t = base_mannequin.transform.Find("Contents").Find("touch");
		if (t != null)
		{
			TouchEvent	te = t.GetComponent<TouchEvent>();

			// Touch child moves to the "Sub Contents" layer; its param carries the entry object
			// and the clothes set, which SetSelectContents reads back.
			te.gameObject.layer = LayerMask.NameToLayer("Sub Contents");
			te.param.value_obj1 = group_obj;
			te.param.value_obj2 = clothes;
			SetTouchEventListener(te, touch_enabled);
			base_mannequin.touch = te;
		}
		// Shadow off and mannequin registered in the background territory, from which
		// AsyncSetMannequin later removes replaced ones.
		base_mannequin.shadow.enabled = false;
		GetTerritory(Territory.Type.Background).AddCharacter(base_mannequin);
		return base_mannequin;
	}

	public static Common.Select GetSelect(Transform t, object selected)
	{
		return Common.Select.Create(t, SelectPos, SelectMin, SelectMax, selected);
	}
	/// <summary>
	/// Does nothing when the dog field has no current character; otherwise builds the selection
	/// frame and passes worn state and stock to Selected.
	/// </summary>
	protected override void SetSelectContents(TouchEvent.Param param)
	{
		Character current = dressup.GetCurrent();
		if (current != null)
		{
			Sound.PlaySe(Sound.SeType.Character_Touch);

			Clothes.Set		new_clothes = param.value_obj2 as Clothes.Set;
			var				contents = new SelectContents(param.value_obj1, new_clothes);
			
			select = GetSelect(param.value_obj1.transform, contents);

			bool			current_object = IsCurrentClothes(data.worker[current.id].clothes, new_clothes);
			// Stock is indexed by the selected set's value in the current tab.
			int				stock_count = data.clothes_stock.units[(int)tab].counts[new_clothes.GetValue(tab)];
			Selected(new_clothes, current_object, stock_count);
		}
	}
	private bool IsCurrentClothes(Clothes.Set current, Clothes.Set clothes)
	{
		return current.GetValue(tab) == clothes.GetValue(tab);
	}
	public override void Selected(object contents, bool current_object, int stock_count)
	{
		trial_clothes = contents as Clothes.Set;

		// Fix is offered only for an unworn item in stock; e.g. a worn item with stock 2 gives
		// UIEnabled(false, true), then the block below re-enables fix and unset so it can be taken
		// off.
		UIEnabled(!current_object && stock_count > 0, stock_count > 0);

		if (current_object == true)
		{
			Field.ButtonDisabled(fix_button, false);
			Field.ButtonEnabled(unset_button);
		}
	}
	public override void Unselected()
	{
		// Clears selection and sale state and turns off the sale confirm and unset buttons.
		trial_clothes = null;
		RemoveSelect();
		Field.ButtonDisabled(sales_ok_button, 0.0f, false);
		Field.ButtonDisabled(unset_button, 0.0f, false);
		CloseSales();
		UIDisabled();
	}
	protected override void InsteadGroup(Scroller.Group group)
	{
		// Old mark removed first; the coroutines re-add it if the worn item is in the new group.
		List<Scroller.Contents> contents = scroller.GetContents(group);
		RemoveCurrentMark();
		SetMannequin(tab, contents);
	}

	protected override void CompletedOpen(bool first_time)
	{
		stock_count.icon.gameObject.SetActive(true);
		stock_count.SetClothesStockText();

		// Fix button stays disabled until an entry is selected.
		Field.ButtonDisabled(fix_button, 0.2f, false);

		for (int i = 0; i < tabs.Length; i++)
		{
			if (tabs[i] != null)
			{
				Field.ButtonEnabled(tabs[i]);
			}
		}

		scroller.SetEnabled(true);
	}
	private void Update()
	{
		FieldUpdate();
	}
	protected override void Clean()
	{
		if (dressup != null)
		{
			// Closes the companion field together with this one.
			dressup.Close(true);
		}
		base.Clean();
	}
	public override void Close(bool immediate=false)
	{
		// Scroller is disabled and entry texts hidden before the companion field and fixed UI
		// positions are released.
		scroller.SetEnabled(false);

		List<Scroller.Contents> contents = scroller.GetContents(true);
		foreach (Scroller.Contents content in contents)
		{
			content.text_contents.SetActive(false);
		}

		dressup.Close(immediate);

		FixUI.RemoveFixPos(fix_pos_obj);
		FixUI.RemoveFixPos(fix_pos_ui);

		stock_count.icon.gameObject.SetActive(false);

		Field.ButtonDisabled(fix_button, false);
		Field.ButtonDisabled(sales_button, false);
		Field.ButtonDisabled(unset_button, false);
		CloseSales();

		for (int i = 0; i < tabs.Length; i++)
		{
			if (tabs[i] != null)
			{
				Field.ButtonDisabled(tabs[i], false);
			}
		}
		// Base close runs last, after all buttons are disabled.
		_close(immediate);
	}
	public void RemoveCurrentMark()
	{
		if (current_mark != null)
		{
			Destroy(current_mark.gameObject);
			current_mark = null;
		}
	}
	private void SetCurrentMark(GameObject group)
	{
		RemoveCurrentMark();

		GameObject original = PrefabData.GetCurrentMark();
		GameObject obj = Instantiate(original, group.transform, false);
		current_mark = obj.GetComponent<SpriteRenderer>();
		current_mark.name = original.name;
		current_mark.sortingOrder = fix_button.bg.sortingOrder - 1;
	}
	public void SetCurrentMark()
	{
		// Needs a current character; marks the first active entry whose id matches the worn item,
		// then stops.
		Clothes.Set current = data.worker[dressup.GetCurrent().id].clothes;

		List<Scroller.Contents> contents = scroller.GetContents();
		foreach (Scroller.Contents content in contents)
		{
			if (content.obj.activeSelf == true)
			{
				if (current.GetValue(tab) == content.id)
				{
					SetCurrentMark(content.obj);
					break;
				}
			}
		}
	}
	public void PushedAreaTab(ButtonObject button)
	{
		dressup.ChangeArea((Data.AreaData.eArea)button.id);
	}
	public void PushedClothesTab(ButtonObject button)
	{
		// Stops pending mannequin coroutines of the previous category before the tab and contents
		// change.
		StopAllCoroutines();
		RemoveCurrentMark();
		RemoveSelect();

		tab = (Clothes.Type)button.id;
		// Scroll data is indexed by the new tab.
		scroller.SetContents(data.clothes_scroll_data[(int)tab]);

		List<Scroller.Contents> contents = scroller.GetContents();
		SetMannequin(tab, contents);

		scroller.ShowScrollBar();
	}
	public void ShowClothesSet(ButtonObject button)
	{
		dressup.ShowClothesSet(button);
	}
	public void HideClothesSet(ButtonObject button, ButtonObject next)
	{
		dressup.HideClothesSet(button, next);
	}
	public void PushedSave()
	{
		dressup.PushedSave();
	}
	public void PushedDressup()
	{
		dressup.PushedDressup();
	}
	public void FixClothesSet()
	{
		dressup.FixClothesSet();
	}
	/// <summary>
	/// Only entries with the old or new id are refreshed: stock text and touch listener (enabled
	/// when stock &gt;= 0).
	/// </summary>
	public void RefreshClothesArea(int new_clothes_id, int old_clothes_id)
	{
		List<Scroller.Contents> contents = scroller.GetContents();
		bool set = false;
		foreach (Scroller.Contents content in contents)
		{
			if (content.id == old_clothes_id || content.id == new_clothes_id)
			{
				SetStockCount(content, data.clothes_stock.units[(int)tab].counts[content.id]);

				Character touch = content.product.GetComponent<Character>();
				SetTouchEventListener(touch.touch, data.clothes_stock.units[(int)tab].counts[content.id] >= 0);

				// The set flag keeps the old entry from erasing the new mark: if new id 3 precedes
				// old id 5, 5 is skipped; if 5 comes first, the mark is removed and then placed on
				// 3.
				if (content.id == new_clothes_id)
				{
					SetCurrentMark(content.obj);
					set = true;
				}
				else if (set == false && content.id == old_clothes_id)
				{
					RemoveCurrentMark();
				}
			}
		}

		// Selection is cleared after every refresh.
		Unselected();
	}
	public void Fix()
	{
		SelectContents	contents = (SelectContents)select.selected;
		int				old_id   = data.worker[dressup.GetCurrent().id].clothes.GetValue(tab);
		int				new_id   = ((Clothes.Set)contents.contents).GetValue(tab);

		// Worn item returns to stock before any change.
		data.clothes_stock.AddStock(tab, old_id);
		// Different item: take one from stock and wear it. Same item: wear the category's
		// ClothesMax value instead, e.g. wearing 2 and fixing 2 gives stock of 2 +1 and
		// RefreshClothesArea(-1, 2).
		if (old_id != new_id)
		{
			Sound.PlaySe(Sound.SeType.Confirm);
			data.clothes_stock.DelStock(tab, new_id);

			dressup.FixMerge(trial_clothes);
			RefreshClothesArea(new_id, old_id);
		}
		else
		{
			Sound.PlaySe(Sound.SeType.Confirm2);
			RemoveCurrentMark();

			dressup.FixMerge(new Clothes.Set(tab, Clothes.ClothesMax[(int)tab]));
			RefreshClothesArea(-1, old_id);		// 着せてない状態にする
		}
		data.Save();
	}
	public Clothes.Type GetCurrentTab()
	{
		return tab;
	}
	public override void Sales(ButtonObject button)
	{
		// Sale price depends on category and item id.
		Clothes.Set set = (((SelectContents)select.selected).contents as Clothes.Set);

		Field.ButtonDisabled(fix_button, 0.0f, false);
		Field.ButtonDisabled(unset_button, false);
		Field.ButtonEnabled(sales_ok_button);
		OpenSales(Price.SalesClothes(tab, set.GetValue(tab)));
	}
	public override void CancelSales()
	{
		Character current = dressup.GetCurrent();
		Clothes.Set set = (((SelectContents)select.selected).contents as Clothes.Set);
		// Fix is re-offered only when the selected item is not the one being worn.
		if (m.data.worker[current.id].clothes.GetValue(tab) != set.GetValue(tab))
		{
			Field.ButtonEnabled(fix_button);
		}
		Field.ButtonDisabled(sales_ok_button, 0.0f, false);
		CloseSales();
	}
	public override void FixSales()
	{
		// Smoke is drawn just above the last used sorting order.
		Common.Smoke smoke = Common.Smoke.Create(select.root, new Vector2(0.0f, 0.0f), 0.6f);
		smoke.SetFieldMask(true);
		smoke.SetOrderInLayer(m.last_order_in_layer + 1);
		Sound.PlaySe(Sound.SeType.Smoke);

		Clothes.Set		clothes = (((SelectContents)select.selected).contents as Clothes.Set);
		int				id = clothes.GetValue(tab);
		int				value = Price.SalesClothes(tab, id);
		// Coins are added and stock reduced before saving; the popup's close callback runs
		// RemovePopup.
		data.SetCoinCount(data.coin + value);
		UI.AddCoinUI(value);
		FixShopPopup(() =>
		{
			RemovePopup(clothes);
		});
		data.clothes_stock.DelStock(tab, id);
		data.Save();

		stock_count.SetClothesStockText();

		// Updates the stock text of each entry showing the sold id.
		List<Scroller.Contents> contents = scroller.GetContents();
		foreach (Scroller.Contents content in contents)
		{
			if (content.id == id)
			{
				SetStockCount(content, data.clothes_stock.units[(int)tab].counts[id]);
			}
		}
	}
	/// <summary>
	/// Runs after the sale popup closes: keeps the item selected while stock remains, otherwise
	/// clears the selection.
	/// </summary>
	private void RemovePopup(Clothes.Set clothes)
	{
		sales_button.Convex();
		UI.SetCurrentButton(sales_button.group, null);
		CancelSales();

		int id = clothes.GetValue(tab);
		int count = data.clothes_stock.units[(int)tab].counts[id];
		if (count > 0)
		{
			Selected(clothes, false, count);
		}
		else
		{
			Field.ButtonDisabled(fix_button, false);
			Field.ButtonDisabled(unset_button, false);
			Unselected();
		}
	}
}
