/*
 * Lets a food sprite be carried by finger from the status basket or a fridge plate onto a baked
 * crepe on the griddle, into the trash, or back to the fridge or status area. WagonItem runs the
 * drag itself; Food answers which area lies under the finger and decides what the drop does,
 * either topping the crepe through Crepe.SetTopping or handing the food to UI. While a fridge food
 * is carried, its id sits in a static list shared by every Food, added in CarryStart and removed
 * on drop or destroy. SetPlate, SetFridge and SetStatus must be called first, or those areas are
 * never found.
 */
using UnityEngine;
using System.Collections.Generic;

//--------------------------------------------------------------------------------
// 食材: 状態画面のかご、冷蔵庫の皿から指で運ぶ
//--------------------------------------------------------------------------------
[RequireComponent(typeof(SpriteRenderer))]
public class Food : WagonItem
{
	// 冷蔵庫から運んでいる皿 (アルバイトは使わない)
	static List<int> protect_ids = new List<int>();

	public Data.eFoodType type;
	public int id;				// かご・皿の番号

	bool fridge;				// 冷蔵庫の食材
	RectTransform fridge_rect;
	RectTransform status_rect;
	/// <summary>
	/// Indexed by Crepe.Type (Left, Center, Right), so a plate_id passed to SetPlate must be below
	/// Crepe.Type.Max, which is 3; slots left null are skipped in FindArea.
	/// </summary>
	Crepe[] plates = new Crepe[(int)Crepe.Type.Max];

	public static void ClearProtectId()
	{
		protect_ids.Clear();
	}

	public static bool IsProtectDragFood(int id)
	{
		return protect_ids.Contains(id);
	}

	/// <summary>
	/// Must run before any drag: it sets sr, which SetColor and WagonItem's sorting order use, and
	/// InitTouch records the current local position as the place to return to.
	/// </summary>
	public void Init(Data.eFoodType type, int id, int order_in_layer, bool fridge = false)
	{
		this.type = type;
		this.id = id;
		this.fridge = fridge;
		sr = GetComponent<SpriteRenderer>();
		sr.sprite = SpriteCommon.GetFood(type);
		sr.sortingOrder = order_in_layer;
		InitTouch();
	}

	public void SetEnabled(bool enabled)
	{
		touch.SetEnabled(enabled);
	}

	public void SetColor(Color color)
	{
		sr.color = color;
	}

	public void SetFridge(RectTransform rect)
	{
		fridge_rect = rect;
	}

	public void SetStatus(RectTransform rect)
	{
		status_rect = rect;
	}

	public void SetPlate(Crepe crepe, int plate_id)
	{
		plates[plate_id] = crepe;
	}

	/// <summary>
	/// A food destroyed mid-drag would otherwise leave its id protected; List.Remove drops only one
	/// matching entry.
	/// </summary>
	void OnDestroy()
	{
		if(dragging && fridge)
		{
			protect_ids.Remove(id);
		}
	}

	//-------------------------------------------------
	// ドラッグ
	//-------------------------------------------------
	protected override bool CanDrag()
	{
		return true;
	}

	protected override void CarryStart()
	{
		if(fridge)
		{
			protect_ids.Add(id);
		}
		UI.FoodCarry(this);
	}

	protected override Area FindArea(Vector2 pos, out int index)
	{
		// The trash is tested first, so it wins where it overlaps a plate, the fridge or the
		// status area.
		index = -1;
		if(InTrash(pos))
		{
			return Area.Trash;
		}
		// The first plate in Crepe.Type order wins if its crepe is BAKED, not itself being
		// carried, and under pos.
		for(int i = 0; i < plates.Length; i++)
		{
			if(plates[i] != null && plates[i].IsToppingReady() && plates[i].Contains(pos))
			{
				index = i;
				return Area.Plate;
			}
		}
		if(fridge_rect != null && InRect(fridge_rect, pos))
		{
			return Area.Fridge;
		}
		if(status_rect != null && InRect(status_rect, pos))
		{
			return Area.Status;
		}
		return Area.None;
	}

	protected override void Enter(Area area, int index)
	{
		switch(area)
		{
			case Area.Fridge:	UI.FoodFitInFridge(this);		break;
			case Area.Status:	UI.FoodFitInStatus(this);		break;
			case Area.Trash:	UI.FoodFitInTrash(this);		break;
			case Area.Plate:	UI.FoodFitInPlate(this, index);	break;
			default:			UI.FoodOutOfArea(this);			break;
		}
	}

	protected override void Drop(Area area, int index)
	{
		// Keeps the id as it was when the drop began; the protect entry removed at the end uses
		// this value.
		int dish = id;
		// The plate was checked at the last drag move, and its crepe is checked again here because
		// CrepeManager can turn BAKED into BURNT before the finger lifts.
		if(area == Area.Plate && plates[index].IsToppingReady())
		{
			plates[index].SetTopping(type);
			UI.FixFoodFitInPlate(this, index);
		}
		else if(area == Area.Trash)
		{
			UI.FixFoodFitInTrash(this);
		}
		else if(area == Area.Fridge || fridge)
		{
			// 冷蔵庫の食材は置き先がなければ冷蔵庫に戻る
			if(!UI.FixFoodFitInFridge(this))
			{
				// The fridge did not take the food. A fridge food slides back to where its drag
				// began. A basket food dropped on the fridge goes to the status area. This branch
				// also catches a fridge food dropped on the status area or on nothing.
				if(fridge)
				{
					BackToDefaultPos(false);
				}
				else
				{
					UI.FixFoodFitInStatus(this);
				}
			}
		}
		else
		{
			// かごの食材はかごに戻る
			UI.FixFoodFitInStatus(this);
		}

		// Reached on every outcome, including a drop on no area, so a carried fridge food is
		// always unprotected once released.
		if(fridge)
		{
			protect_ids.Remove(dish);
		}
	}
}
