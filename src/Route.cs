/*
 * Base class for navigation points whose positions are measured in the local space of the
 * Manager's transform. PurposeToUnit maps each purpose, cast to int, to a Unit that names the next
 * node and the action for that purpose; subclasses fill it. GetPos clamps a requested point into
 * the route's RectTransform area. If furniture overlaps a region of the given size at that point,
 * it searches rings around the point for a free spot and, failing that, falls back to the route's
 * own position passed through Utils.Ceil3rd.
 */
using System.Collections.Generic;
using UnityEngine;

public class Route : MonoBehaviour {
	// RouteNode 特別処理ID
	public enum SpecificID {
		None = -1,
		ID_0,
		ID_1,
		ID_2,
		ID_3,
		ID_4,
		ID_5,
		ID_6,
		ID_7,
		ID_8,
		ID_9,
		ID_10,
		ID_11,
		ID_12,
		ID_13,
		ID_14,
		ID_15,
		MAX
	}
	// 種類
	public enum Type {
		Node,
		Gateway,
		Relay,
		Max
	}
	// 内部管理クラス
	[System.Serializable]
	public class Unit {
		public RouteNode next_node;
		public RouteAction action;
		public Target.Purpose purpose = Target.Purpose.None;
		public SpecificID id = SpecificID.None;
		
		// コンストラクタ
		public Unit(Target.Purpose purpose, SpecificID id, RouteNode next_node, RouteAction action) {
			this.purpose = purpose;
			this.id = id;
			this.next_node = next_node;
			this.action = action;
		}
	}
	protected Manager m;
	[HideInInspector]
	public Type type;
	private RectTransform rect;
	protected Furniture furniture;

	// 次のノードヘの辞書リスト
	protected Dictionary<int, Unit> PurposeToUnit = new Dictionary<int, Unit>();

	// 初期化
	public virtual void Init(Manager m) {
		this.m = m;
		this.rect = GetComponent<RectTransform>();
	}

	// 家具を取得する
	public Furniture GetFurniture() {
		return furniture;
	}

	// 誰も居ない経路の座標を探す
	private bool SearchPos(Vector2 center, Territory territory, Vector2 region_size, ref Vector2 result_p) {
		Vector2 rect_pos = m.transform.InverseTransformPoint(this.transform.position);
		Utils.Corner corner = new Utils.Corner(rect_pos, region_size);
		// Tries up to 10 ring radii from 0.05 to 0.5 at 30-degree steps, 12 angles per ring, and
		// takes the first point that lies inside a region_size box at the route's position and has
		// no furniture overlap.
		for (float magnitude = 0.05f; magnitude <= 0.5f; magnitude += 0.05f) {
			for (int angle = 0; angle < 360; angle += 30) {
				Vector2 tgt_pos = Utils.GetTargetPos(center, magnitude, angle);
				Utils.Corner tgt_corner = new Utils.Corner(tgt_pos, region_size);
				if (corner.OverlapPoint(tgt_pos) && territory.OverlapPointFurniture(tgt_corner, this.furniture) == null) {
					result_p = tgt_pos;
					return true;
				}
			}
		}
		return false;
	}

	// 座標から規定の位置、領域から離れている場合は規定の位置を定める
	public Vector2 GetPos(Vector2 pos, Territory territory) {
		return GetPos(pos, territory, Vector2.zero);
	}
	/// <summary>
	/// With no rect, returns the rounded route position. Otherwise a point inside the rect is kept
	/// and an outside point moves to corner.Nearest. The two-argument overload passes a zero
	/// region_size, so only the point itself is tested against furniture.
	/// </summary>
	public Vector2 GetPos(Vector2 pos, Territory territory, Vector2 region_size) {
		Vector2 rect_pos = m.transform.InverseTransformPoint(this.transform.position);
		if (this.rect == null) {
			return Utils.Ceil3rd(rect_pos);
		}
		Utils.Corner corner = new Utils.Corner(rect_pos, this.rect.rect.size);
		Vector2 tgt_pos;
		if (corner.OverlapPoint(pos)) {
			tgt_pos = pos;
		} else {
			tgt_pos = corner.Nearest(pos);
		}
		// 向かう経路にオブジェクトがあるならランダムで探す
		Utils.Corner tgt_corner = new Utils.Corner(tgt_pos, region_size);
		if (territory.OverlapPointFurniture(tgt_corner, this.furniture) != null) {
			// SearchPos overwrites tgt_pos only when it succeeds, so on failure the route's own
			// position is used instead.
			if (!SearchPos(tgt_pos, territory, region_size, ref tgt_pos)) {
				return  Utils.Ceil3rd(rect_pos);
			}
		}
		return tgt_pos;
	}

	// 座標を返す
	public Vector2 GetPos(Transform t = null, Territory territory = null) {
		if (t == null) {
			return m.transform.InverseTransformPoint(this.transform.position);
		} else {
			Vector2 tgt_pos = m.transform.InverseTransformPoint(t.position);
			return GetPos(tgt_pos, territory);
		}
	}

	// 次ルートに目的,IDが存在するか
	public bool Contains(Target.Purpose purpose, SpecificID id = SpecificID.None) {
		// A null unit, as stored by gateways, answers true for any id. Otherwise the id must match
		// exactly, so the default None matches only units whose id is None.
		if (PurposeToUnit.ContainsKey((int)purpose)) {
			Unit unit = PurposeToUnit[(int)purpose];
			if (unit != null) {
				return PurposeToUnit[(int)purpose].id == id;
			}
			return true;
		}
		return false;
	}

	// RectTransformを元に生成されたかどうか
	public bool IsRect() {
		return this.rect != null;
	}

	// 一時的なノードか
	public virtual bool IsTemporary() {
		return false;
	}

}
