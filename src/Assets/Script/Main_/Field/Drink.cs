/*
 * Shows one drink cup at the wagon from the saved store data. Tapping an empty cup starts pouring,
 * tapping while pouring attaches one BonePlus through Common.SetBonePlus, and a complete drink can
 * be carried to a customer or the trash. The cup (child parts_1, held as sr) and its contents
 * (parts_2) are kept one sorting order apart. DrinkManager advances the state elsewhere, and
 * Update calls Show whenever the data state differs from the one last drawn. A static list marks
 * drinks being carried, and OnTap will not start pouring on an id in it.
 */
using UnityEngine;
using System.Collections.Generic;

//--------------------------------------------------------------------------------
// ドリンク: タップで注ぎ、できあがったらお客様へ運ぶ
//--------------------------------------------------------------------------------
public class Drink : WagonItem
{
	/// <summary>
	/// Handed to DrinkManager.Pouring as the timer when a tap starts pouring.
	/// </summary>
	const int PouringTime = 3;

	// 指で運んでいるドリンク (アルバイトは使わない)
	static List<int> protect_ids = new List<int>();

	public Data.DrinkType drink_type;
	public int id;

	Data.StoreData.Drink drink;
	SpriteRenderer contents;
	Data.StoreData.Drink.eState shown_state;

	public static void ClearProtectDrinkId()
	{
		protect_ids.Clear();
	}

	public static bool IsProtectDragDrink(int id)
	{
		return protect_ids.Contains(id);
	}

	public void Init(Manager m, int id)
	{
		this.m = m;
		this.id = id;
		// The entry is indexed by id within the current area; drink_type is read once here and not
		// refreshed later.
		drink = m.data.store_data[(int)m.area].drink[id];
		drink_type = drink.type;

		// カップと中身
		sr = transform.Find("parts_1").GetComponent<SpriteRenderer>();
		// Both children must exist, because Transform.Find returns null for a missing name and the
		// GetComponent call then throws.
		contents = transform.Find("parts_2").GetComponent<SpriteRenderer>();
		sr.sprite = SpriteCommon.GetDrinkCup(drink_type);
		contents.sprite = SpriteCommon.GetDrinkContents(drink_type);
		// Re-applies the cup's own order through the override, so the contents draw one above it.
		SetSortingOrder(sr.sortingOrder);
		InitTouch();
		// A locked drink takes no touches at all, and Show hides both of its renderers.
		touch.SetEnabled(drink.IsUnlock());
		Show();
	}

	void Show()
	{
		shown_state = drink.state;
		sr.enabled = drink.IsUnlock();
		// The contents are hidden when locked or empty (NONE), drawn at half alpha while POURING,
		// and at full alpha in other states.
		contents.enabled = drink.IsUnlock() && drink.state != Data.StoreData.Drink.eState.NONE;
		contents.color = Utils.Alpha(contents.color, drink.state == Data.StoreData.Drink.eState.POURING ? 0.5f : 1f);
	}

	protected override void SetSortingOrder(int order_in_layer)
	{
		sr.sortingOrder = order_in_layer;
		contents.sortingOrder = order_in_layer + 1;
	}

	protected override void Update()
	{
		base.Update();
		// アルバイトや時間で変わった状態を反映
		if(!dragging && drink != null && drink.state != shown_state)
		{
			// Skipped during a drag; Drop calls Show once the drag ends.
			Show();
		}
	}

	void OnDestroy()
	{
		if(dragging)
		{
			protect_ids.Remove(id);
		}
	}

	//-------------------------------------------------
	// 注ぐ: 注いでいる間は骨で仕上げられる
	//-------------------------------------------------
	protected override void OnTap()
	{
		if(drink.state == Data.StoreData.Drink.eState.NONE && !IsProtectDragDrink(id))
		{
			DrinkManager.Pouring(drink, PouringTime);
			Show();
		}
		else if(drink.state == Data.StoreData.Drink.eState.POURING && GetComponentInChildren<BonePlus>() == null)
		{
			// The child check stops repeated taps from attaching a second BonePlus.
			Common.SetBonePlus(m, m.area, this);
		}
	}

	//-------------------------------------------------
	// ドラッグ: お客様へ、またはごみ箱へ
	//-------------------------------------------------
	protected override bool CanDrag()
	{
		return drink.state == Data.StoreData.Drink.eState.COMPLETE;
	}

	protected override void CarryStart()
	{
		protect_ids.Add(id);
	}

	protected override Area FindArea(Vector2 pos, out int index)
	{
		// The customer index is found first and then reset to -1 for the trash, so the trash wins
		// where it overlaps a customer.
		index = CustomerIndex(pos);
		if(InTrash(pos))
		{
			index = -1;
			return Area.Trash;
		}
		return index != -1 ? Area.Customer : Area.None;
	}

	protected override void Drop(Area area, int index)
	{
		if(area == Area.Trash)
		{
			// Both the trash and an accepted customer drop empty the cup back to NONE; only the
			// customer drop saves the data.
			DrinkManager.Clean(drink);
			UI.FixCrepeFitInTrash();
			BackToDefaultPos(true);
		}
		else if(area == Area.Customer && UI.FixDrinkFitInCustomers(this, index))
		{
			DrinkManager.Clean(drink);
			m.data.Save();
			BackToDefaultPos(true);
		}
		else
		{
			UI.CrepeOutOfArea();
			BackToDefaultPos(false);
		}
		// Removed after the outcome is handled, and Show then redraws the emptied or unchanged
		// cup.
		protect_ids.Remove(id);
		Show();
	}
}
