/*
 * Serves as the base for objects placed in a scene, built on SortObject and also run in edit mode;
 * it keeps the facing direction, a Region hit box, the current and previous Territory, and a
 * Manager reference set through SetManager. Each LateUpdate rounds the local position with
 * Utils.Ceil3rd once the object has moved. Overlap tests measure the Region collider in the
 * Manager's local space. Subclasses react to collisions by overriding the three empty
 * OccurCollision hooks.
 */
using UnityEngine;
using System.Collections.Generic;

/* 全ての"生きているモノ"の親クラス */
[ExecuteInEditMode()]
public class Entity : SortObject
{
	// 方角
	public enum Dir
	{
		None = -1,
		Down,
		Up,
		Left,
		Right,
		Max,
	}

	public enum Usage
	{
		None = -1,
		Character,
		Furniture,
		Max,
	}

	protected Manager m;

	public Dir dir;
	public Region region;
	public Territory territory;
	public Territory prev_territory;

	public Usage usage = Usage.None;

	protected List<SpriteRenderer> upper = new List<SpriteRenderer>();
	protected List<SpriteRenderer> lower = new List<SpriteRenderer>();

	protected List<Entity> child_units = new List<Entity>();

	/// <summary>
	/// Holds the position from the last rounding, so rounding runs again only after the object
	/// moves.
	/// </summary>
	private Vector2 prev_pos;

	/// <summary>
	/// Reused by every Corner call, so the returned object is overwritten by the next call.
	/// </summary>
	private Utils.Corner corner = new Utils.Corner();

	public virtual void SetTerritory(Territory territory)
	{
	}
	public Territory GetTerritory()
	{
		return territory;
	}

	private void LateUpdate()
	{
		// ローカル座標を丸める
		if (prev_pos != (Vector2)transform.localPosition)
		{
			// The comparison is done as Vector2, so z is ignored; storing the rounded value in
			// prev_pos keeps an unmoved object from being rounded every frame.
			transform.localPosition = Utils.Ceil3rd(transform.localPosition);
			prev_pos = transform.localPosition;
		}
	}

	/* 角度から方角を求める */
	public static Dir GetDir(float angle)
	{
		// Exactly 135 matches Up before Left, and 225 matches Left before Down; any other angle,
		// such as 10, 350 or a negative value, falls through to Right.
		if ((angle >= 45f) && (angle <= 135f)) return Dir.Up;
		if ((angle >= 135f) && (angle <= 225f)) return Dir.Left;
		if ((angle >= 225f) && (angle <= 315f)) return Dir.Down;
		return Dir.Right;
	}

	public Manager GetManager()
	{
		return m;
	}

	public void SetManager(Manager _m)
	{
		m = _m;
	}

	/* 第一引数から見て、第二引数がどっち方向にあるか方角求める */
	public static Dir GetDir(Vector2 from, Vector2 to)
	{
		return GetDir(Utils.GetAngle(from, to));
	}

	/* 方角に合わせてX方向のスケールを反転させるメソッド */
	public static void SetScaleDirX(Dir dir, Transform t)
	{
		if (t != null)
		{
			// Right makes the x scale negative and every other direction makes it positive,
			// keeping its magnitude; z is reset to 1.
			if (dir == Dir.Right) t.localScale = new Vector3(-1f * Mathf.Abs(t.localScale.x), t.localScale.y, 1f);
			else t.localScale = new Vector3(Mathf.Abs(t.localScale.x), t.localScale.y, 1f);
		}
	}

	/* 方角に合わせてY方向のスケールを反転させるメソッド */
	public static void SetScaleDirY(Dir dir, Transform t)
	{
		if (dir == Dir.Right) t.localScale = new Vector3(t.localScale.x, -1f * Mathf.Abs(t.localScale.y), 1f);
		else t.localScale = new Vector3(t.localScale.x, Mathf.Abs(t.localScale.y), 1f);
	}

	public void SetDir(Dir dir, Transform t)
	{
		this.dir = dir;
		SetScaleDirX(dir, t);
	}

	/* 当たり判定の領域を設定する */
	public void SetRegion(Transform t)
	{
		if (t != null)
		{
			region = t.GetComponent<Region>();
			// Passes null as the manager transform when SetManager has not been called.
			region.SetEntity(m != null ? m.transform : null, this);
		}
	}

	public static Dir ConvertDir(Dir dir)
	{
		// Right maps to Left and other values pass through, which pairs with SetScaleDirX
		// mirroring only for Right.
		return (dir == Dir.Right) ? Dir.Left : dir;
	}


	public Utils.Corner Corner()
	{
		// Needs both m and region set; the region position is moved into the Manager's local space
		// before the corner is built from the collider size.
		Vector2 pos = m.transform.InverseTransformPoint(region.transform.position);

		corner.Clear();
		corner.Set(pos, region.collider.size);
		return corner;
	}

	// 矩形同士の重なり判定
	public bool Overlap(Utils.Corner corner)
	{
		// A missing region or a disabled collider counts as no overlap.
		if ((region == null) || (region.collider.enabled == false)) return false;

		return Corner().Overlap(corner);
	}
	// 点と矩形の重なり判定
	public bool OverlapPoint(Vector2 pos)
	{
		if ((region == null) || (region.collider.enabled == false)) return false;

		return Corner().OverlapPoint(pos);
	}

	protected bool IsNeedToNoLighting()
	{
		// True only in a Store scene whose area is HARBOR.
		if ((m.scene_type == Manager.SceneType.Store) &&
			(m.area == Data.AreaData.eArea.HARBOR))
		{
			return true;
		}
		return false;
	}

	// 当たり判定の通知
	public virtual void OccurCollisionEnter(Region region, Entity other, Collider2D col) { }
	public virtual void OccurCollisionStay(Region region, Entity other, Collider2D col) { }
	public virtual void OccurCollisionExit(Region region, Entity other, Collider2D col) { }
}
