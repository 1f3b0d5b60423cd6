/*
 * Base for items carried by finger. It wires TouchEvent's click and drag events to hooks and runs
 * the drag cycle. On start it checks CanDrag, records the home position, raises the sorting order
 * and calls CarryStart. On each move it asks FindArea and calls Enter only when the area or index
 * changes. On release it lowers the order and calls Drop with the last area found.
 * BackToDefaultPos either snaps the item home or lets Update slide it there. Subclasses must set
 * sr and call InitTouch before any drag event arrives.
 */
using UnityEngine;

//--------------------------------------------------------------------------------
// 指で運ぶワゴンの品物 (食材・クレープ・ドリンク) の共通処理
//--------------------------------------------------------------------------------
[RequireComponent(typeof(TouchEvent))]
public abstract class WagonItem : MonoBehaviour
{
	// 運んでいる先
	protected enum Area
	{
		None,
		Fridge,
		Status,
		Trash,
		Plate,
		Customer,
	}

	/// <summary>
	/// The step handed to Utils.MoveTowards on each frame while returning.
	/// </summary>
	const float ReturnSpeed = 0.05f;
	/// <summary>
	/// Added while dragging so the item draws above its neighbours; for example, order 5 becomes
	/// 105.
	/// </summary>
	const int DragOrder = 100;

	/// <summary>
	/// Public and read by subclasses to hold off redraws and by Crepe.IsToppingReady to refuse a
	/// carried crepe.
	/// </summary>
	public bool dragging;

	protected Manager m;
	protected TouchEvent touch;
	protected SpriteRenderer sr;
	protected RectTransform trash;
	protected RectTransform[] customers;

	Vector2 default_pos;
	bool returning;
	/// <summary>
	/// The area and index found at the last move of the current drag; both are reset at drag start
	/// and end.
	/// </summary>
	Area area = Area.None;
	int area_index = -1;

	protected void InitTouch()
	{
		// The guard keeps the listeners from being added twice when Init runs again, while
		// default_pos is refreshed on every call.
		if(touch == null)
		{
			touch = GetComponent<TouchEvent>();
			// A tap is ignored while dragging, so a release that ends a drag never also counts as
			// a tap.
			touch.ClickUp.AddListener(delegate() { if(!dragging) OnTap(); });
			touch.DragStart.AddListener(delegate() { OnDragStart(); });
			touch.Drag.AddListener(delegate() { OnDrag(); });
			touch.DragEnd.AddListener(delegate() { OnDragEnd(); });
			touch.SetUseDrag(true);
		}
		default_pos = transform.localPosition;
	}

	//-------------------------------------------------
	// 品物ごとの処理
	//-------------------------------------------------
	protected virtual void OnTap() { }
	protected abstract bool CanDrag();
	protected abstract void CarryStart();
	protected abstract Area FindArea(Vector2 pos, out int index);
	// the trash lights up under a crepe or a drink (Food has its own areas)
	protected virtual void Enter(Area area, int index)
	{
		if(area == Area.Trash)
		{
			UI.CrepeFitInTrash();
		}
		else
		{
			UI.CrepeOutOfArea();
		}
	}
	protected abstract void Drop(Area area, int index);

	//-------------------------------------------------
	// ドラッグ
	//-------------------------------------------------
	void OnDragStart()
	{
		if(!CanDrag())
		{
			return;
		}
		// An item still sliding home keeps its old home rather than its mid-slide spot, so
		// grabbing it again still returns it to the right place.
		if(!returning)
		{
			default_pos = transform.localPosition;
		}
		returning = false;
		dragging = true;
		SetSortingOrder(sr.sortingOrder + DragOrder);
		area = Area.None;
		area_index = -1;
		CarryStart();
		// Calls OnDrag at once so the area under the starting point is found before the first
		// move; Enter fires here only if that area is not None with index -1.
		OnDrag();
	}

	void OnDrag()
	{
		if(!dragging)
		{
			return;
		}
		Vector2 pos = touch.param.pos;
		Utils.WorldToLocalPosition(transform, pos);

		int index;
		Area next = FindArea(pos, out index);
		// Index changes count too, so moving from plate 0 to plate 1 calls Enter again even though
		// the area stays Plate.
		if(next != area || index != area_index)
		{
			area = next;
			area_index = index;
			Enter(area, index);
		}
	}

	void OnDragEnd()
	{
		if(!dragging)
		{
			return;
		}
		dragging = false;
		// The order is lowered before Drop, so it is restored even when Drop snaps the item home.
		SetSortingOrder(sr.sortingOrder - DragOrder);
		Drop(area, area_index);
		area = Area.None;
		area_index = -1;
	}

	// 元の位置へ戻す (immediate でなければ滑らせて戻す)
	public void BackToDefaultPos(bool immediate)
	{
		// Only a sliding return sets returning; a snap clears it and moves the item at once.
		returning = !immediate;
		if(immediate)
		{
			Utils.SetPosition(transform, default_pos);
		}
	}

	protected virtual void Update()
	{
		// When MoveTowards reports arrival, the position is set exactly and the slide stops.
		if(returning && Utils.MoveTowards(transform, default_pos, ReturnSpeed))
		{
			Utils.SetPosition(transform, default_pos);
			returning = false;
		}
	}

	//-------------------------------------------------
	// 置き先
	//-------------------------------------------------
	public void SetTrash(RectTransform rect)
	{
		trash = rect;
	}

	public void DisableTrash()
	{
		trash = null;
	}

	public void SetCustomers(RectTransform[] rects)
	{
		customers = rects;
	}

	public void SetOrderInLayer(int order_in_layer)
	{
		// Adds DragOrder while dragging, so a reorder mid-drag keeps the item on top and the later
		// subtraction in OnDragEnd still balances.
		SetSortingOrder(order_in_layer + (dragging ? DragOrder : 0));
	}

	protected virtual void SetSortingOrder(int order_in_layer)
	{
		sr.sortingOrder = order_in_layer;
	}

	protected bool InTrash(Vector2 pos)
	{
		// After DisableTrash the trash is null, so nothing counts as the trash.
		return trash != null && InRect(trash, pos);
	}

	// pos の下にいるお客様の受け取り口, なければ -1
	protected int CustomerIndex(Vector2 pos)
	{
		if(customers != null)
		{
			// The first rect in array order that holds pos wins; null entries are skipped.
			for(int i = 0; i < customers.Length; i++)
			{
				if(customers[i] != null && InRect(customers[i], pos))
				{
					return i;
				}
			}
		}
		return -1;
	}

	// タッチ判定の範囲に pos が入っているか
	public bool Contains(Vector2 pos)
	{
		// Moves pos into the TouchEvent's local space and tests the BoxCollider2D box centred on
		// its offset. For example, with size (1,2) and offset (0,0.5), local y must lie between
		// -0.5 and 1.5. A BoxCollider2D must be present.
		Vector2 p = touch.transform.InverseTransformPoint(pos);
		Vector2 size = touch.GetColliderSize();
		Vector2 offset = touch.GetColliderOffset();
		return Mathf.Abs(p.x - offset.x) <= size.x / 2 && Mathf.Abs(p.y - offset.y) <= size.y / 2;
	}

	protected static bool InRect(RectTransform rect, Vector2 pos)
	{
		Vector3[] corners = new Vector3[4];
		rect.GetWorldCorners(corners);
		// GetWorldCorners puts the bottom-left corner at index 0 and the top-right at index 2; the
		// test treats the rect as an axis-aligned box with inclusive edges.
		return pos.x >= corners[0].x && pos.x <= corners[2].x && pos.y >= corners[0].y && pos.y <= corners[2].y;
	}
}
