/*
 * Shows one griddle slot's crepe from the saved store data and lets the player tap to start
 * baking, take a topping from a dragged Food, and carry the result to a customer or the trash. The
 * state lives in Data as plate.cook_crepe, and this class only mirrors it. Restore redraws
 * whenever the state or food type differs from what was last drawn, because CrepeManager moves
 * BAKING to BAKED to BURNT over time. Init must come first, since Restore and every handler read m
 * and plate. A static list marks crepes being carried, and OnTap will not start baking on an id in
 * it.
 */
using UnityEngine;
using System.Collections.Generic;

//--------------------------------------------------------------------------------
// 鉄板のクレープ: タップで焼き、食材をのせ、お客様へ運ぶ
//--------------------------------------------------------------------------------
[RequireComponent(typeof(SpriteRenderer))]
public class Crepe : WagonItem
{
	// 鉄板の位置 (= Data.StoreData.plates の番号)
	public enum Type
	{
		Left,
		Center,
		Right,

		Max
	}

	// 見た目
	public enum Mode
	{
		Cooking,
		Burnt
	}

	/// <summary>
	/// Handed to CrepeManager.Baking as the timer when a tap starts a crepe; BURNT_TIME there is
	/// the matching value for the baked-to-burnt step.
	/// </summary>
	const int BakingTime = 5;

	// 指で運んでいる鉄板 (アルバイトは使わない)
	static List<int> protect_ids = new List<int>();

	public int id;

	Data.StoreData.Plate plate;
	GameObject steam;
	Data.StoreData.Crepe.eState shown_state;
	Data.eFoodType shown_food;

	public static void ClearProtectCrepeId()
	{
		protect_ids.Clear();
	}

	public static bool IsProtectDragCrepe(int id)
	{
		return protect_ids.Contains(id);
	}

	public void Init(Manager m, int id)
	{
		this.m = m;
		this.id = id;
		sr = GetComponent<SpriteRenderer>();
		InitTouch();
		Restore();
	}

	public void SetTouchEnabled(bool enabled)
	{
		touch.SetEnabled(enabled);
	}

	// データの状態を表示する
	public void Restore()
	{
		// The plate is looked up afresh on each call from the current area's store data, with id
		// as the plate index.
		plate = m.data.store_data[(int)m.area].plates[id];
		Data.StoreData.Crepe crepe = plate.cook_crepe;
		shown_state = crepe.state;
		shown_food = crepe.food_type;

		// The old steam is destroyed first so repeated Restore calls never stack steam objects;
		// only BAKING and BURNT make a new one.
		if(steam != null)
		{
			Destroy(steam);
			steam = null;
		}
		switch(crepe.state)
		{
			case Data.StoreData.Crepe.eState.NONE:
				sr.sprite = null;
				break;
			case Data.StoreData.Crepe.eState.BAKING:
				sr.sprite = SpriteCommon.GetCrepe(Data.eFoodType.NONE, Mode.Cooking);
				SetSteam(Mode.Cooking);
				break;
			case Data.StoreData.Crepe.eState.BAKED:
				sr.sprite = SpriteCommon.GetCrepe(Data.eFoodType.NONE, Mode.Cooking);
				break;
			case Data.StoreData.Crepe.eState.BURNT:
				sr.sprite = SpriteCommon.GetCrepe(Data.eFoodType.NONE, Mode.Burnt);
				SetSteam(Mode.Burnt);
				break;
			case Data.StoreData.Crepe.eState.COMPLETE:
				sr.sprite = SpriteCommon.GetCrepe(crepe.food_type, Mode.Cooking);
				break;
		}
	}

	void SetSteam(Mode mode)
	{
		GameObject prefab = PrefabData.GetCrepeSteam(mode);
		steam = Instantiate(prefab, transform, false);
		steam.name = prefab.name;
	}

	protected override void Update()
	{
		base.Update();
		// アルバイトや時間で変わった状態を反映
		if(!dragging && plate != null && (plate.cook_crepe.state != shown_state || plate.cook_crepe.food_type != shown_food))
		{
			// Skipped while dragging so the carried sprite does not change under the finger; Drop
			// calls Restore itself once the drag ends.
			Restore();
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
	// 焼く・のせる
	//-------------------------------------------------
	// 空の鉄板をタップして焼き始める
	protected override void OnTap()
	{
		// Only an empty plate starts baking, and an id still in the carried list is skipped.
		if(plate.cook_crepe.state == Data.StoreData.Crepe.eState.NONE && !IsProtectDragCrepe(id))
		{
			CrepeManager.Baking(plate.cook_crepe, BakingTime);
			Sound.PlaySe(Sound.SeType.Crepe);
			// The data is saved only when SetMissionAchievement returns true; SetTopping reports
			// the same category with 2.
			if(m.data.SetMissionAchievement(Data.MissionData.CategoryType.MakeCrepe, 1))
			{
				m.data.Save();
			}
			// Redraws at once rather than waiting for the next Update comparison.
			Restore();
		}
	}

	// 焼けた生地に食材をのせられるか
	public bool IsToppingReady()
	{
		// Food calls this both while hovering and on drop, so a crepe being carried is never a
		// topping target.
		return !dragging && plate.cook_crepe.state == Data.StoreData.Crepe.eState.BAKED;
	}

	public void SetTopping(Data.eFoodType food)
	{
		// The topping is written before the state becomes COMPLETE, so Restore draws the topped
		// sprite from food_type.
		m.data.SetCrepeTopping((int)m.area, id, food);
		m.data.SetCrepeState((int)m.area, id, Data.StoreData.Crepe.eState.COMPLETE);
		Sound.PlaySe(Sound.SeType.CatchFood);
		if(m.data.SetMissionAchievement(Data.MissionData.CategoryType.MakeCrepe, 2))
		{
			m.data.Save();
		}
		Restore();
	}

	//-------------------------------------------------
	// ドラッグ: 完成品はお客様へ、焦げたものはごみ箱へ
	//-------------------------------------------------
	protected override bool CanDrag()
	{
		// NONE and BAKING cannot be picked up; everything else can at least go to the trash.
		Data.StoreData.Crepe.eState state = plate.cook_crepe.state;
		return state == Data.StoreData.Crepe.eState.BAKED
			|| state == Data.StoreData.Crepe.eState.BURNT
			|| state == Data.StoreData.Crepe.eState.COMPLETE;
	}

	protected override void CarryStart()
	{
		protect_ids.Add(id);
	}

	protected override Area FindArea(Vector2 pos, out int index)
	{
		index = -1;
		if(InTrash(pos))
		{
			return Area.Trash;
		}
		// Only a COMPLETE crepe looks for a customer; a BAKED or BURNT one can be dropped only in
		// the trash.
		if(plate.cook_crepe.state == Data.StoreData.Crepe.eState.COMPLETE)
		{
			index = CustomerIndex(pos);
			if(index != -1)
			{
				return Area.Customer;
			}
		}
		return Area.None;
	}

	protected override void Drop(Area area, int index)
	{
		if(area == Area.Trash)
		{
			// Sets the state back to NONE and the topping to NONE, then snaps home because the
			// plate slot is now empty.
			CrepeManager.Clean(plate.cook_crepe);
			m.data.SetCrepeTopping((int)m.area, id, Data.eFoodType.NONE);
			UI.FixCrepeFitInTrash();
			BackToDefaultPos(true);
		}
		else if(area == Area.Customer && UI.FixCrepeFitInCustomers(this, index))
		{
			BackToDefaultPos(true);
		}
		else
		{
			// The drop was refused or landed on no area, so the crepe slides back over the
			// following frames.
			UI.CrepeOutOfArea();
			BackToDefaultPos(false);
		}
		// Removed only after the outcome is handled; Restore then catches up on any change that
		// Update skipped during the drag.
		protect_ids.Remove(id);
		Restore();
	}
}
