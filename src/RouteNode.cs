/*
 * Walkable node that holds Units, each giving the next node and action for a purpose, plus
 * occupancy state. At most one character occupies a Limited node, and any number of furniture
 * items can also be registered. Using a Limited node that has a motion instantiates a motion
 * prefab and registers its FurnitureParts with the furniture's territory; Release removes them and
 * destroys temporary nodes. Temporary creates such a node at run time for one-off positions.
 * Purpose lookups go through the inherited PurposeToUnit dictionary, so Init must run first.
 */
using System.Collections.Generic;
using UnityEngine;

public class RouteNode : Route {
	// RouteNode同時使用制限
	public enum Occupied {
		Limited,
		Unlimited
	}
	// ノードのモーション
	public enum Motion {
		None = -1,
		Shower_0,
		Shower_1,
		Max
	}
	// 占有状態
	public Occupied occupied;
	
	// 使用している家具
	public List<Furniture> furnitures = new List<Furniture>();

	// 誰から使われているか
	public Character character;

	// 次のルートへ遷移する条件
	public List<Unit> units = new List<Unit>();

	// this.gameObject.SetActive(false)の際にモーションオブジェクトとして有効にするオブジェクト
	private GameObject motion_root;

	// モーション
	public Motion motion = Motion.None;

	// モーションで追加されたFurnitureParts
	private List<FurnitureParts> motion_parts = new List<FurnitureParts>();
	
	// 一時的な生成ノードか
	private bool temporary = false;

	// 初期化
	public override void Init(Manager m) {
		// The m check makes Init run only once. When units repeat a purpose, only the first enters
		// the dictionary, but every unit stays in the list and has its action bound.
		if (this.m == null) {
			base.Init(m);
			this.type = Type.Node;
			foreach (var u in this.units) {
				// 重複していても落ちないのが目的
				if (!PurposeToUnit.ContainsKey((int)u.purpose)) {
					PurposeToUnit.Add((int)u.purpose, u);
				}
				u.action.SetNode(this);
			}
		}
	}

	// 家具設定
	public void SetFurniture(Furniture furniture) {
		this.furniture = furniture;
	}

	// 目的毎に次のルートを追加する
	public void AddPurpose(Target.Purpose purpose, SpecificID id, RouteNode node, RouteAction action) {
		// The indexer assignment replaces any existing entry for the purpose without throwing. The
		// call is skipped when Contains already matches.
		if (!this.Contains(purpose, id)) {
			action.SetNode(this);
			Unit unit = new Unit(purpose, id, node, action);
			this.units.Add(unit);
			PurposeToUnit[(int)purpose] = unit;
		}
	}

	// 目的毎に次のルートを取得する
	public RouteNode NextHop(Target.Purpose purpose, SpecificID id) {
		if (this.Contains(purpose, id)) {
			return PurposeToUnit[(int)purpose].next_node;
		}
		return null;
	}

	// 占有されているか
	public bool IsOccupied(Entity entity = null) {
		// With no entity, or a character entity, both a character and registered furniture block
		// the node; other entity kinds are blocked only by a character.
		if (entity == null || entity.usage == Entity.Usage.Character) {
			return (this.character != null || this.furnitures.Count > 0);
		} else {
			return this.character != null;
		}
	}

	// 占有使用
	public void Use(Character character) {
		// On Unlimited nodes this records no character and plays no motion.
		if (this.occupied == Occupied.Limited) {
			this.character = character;
			if (motion != Motion.None) {
				SetNodeMotion();
			}
		}
	}
	public void Use(Furniture furniture) {
		this.furnitures.Add(furniture);
	}

	// 占有開放
	public void Release(Character character, bool force = false) {
		// Motion parts are removed before the ownership check, whichever character calls. The
		// character slot is cleared only for the same character or when forced. A temporary node
		// is destroyed in either case.
		RemoveNodeMotion();
		if (this.character == character || force) {
			this.character = null;
		}
		// 一時的なノードは削除
		if (temporary) {
			Destroy(this.gameObject);
		}
	}
	public void Release(Furniture furniture) {
		this.furnitures.Remove(furniture);
	}

	// NodeMotionをセットする
	private void SetNodeMotion() {
		// Requires SetFurniture to have been called, since the parts are registered with that
		// furniture's territory. The root part is collected together with the parts found under
		// it, and Child parts are skipped. Parent parts are added under the furniture's type and
		// Shadow parts as shadows; the remaining kept parts are only tracked for removal.
		GameObject prefab = Resources.Load("Prefab/NodeMotion/" + Converter.NodeMotionStr(motion)) as GameObject;
		motion_root = Instantiate(prefab, this.transform, false);
		var fp_root = motion_root.GetComponent<FurnitureParts>();
		List<FurnitureParts> result = new List<FurnitureParts>();
		result.Add(fp_root);
		Utils.SetList<FurnitureParts>(fp_root.transform, result, true);
		foreach (var fp in result) {
			if (fp.type != FurnitureParts.SortType.Child) {
				fp.SetList(fp.relation_id);
				motion_parts.Add(fp);
				if (fp.type == FurnitureParts.SortType.Parent) {
					furniture.GetTerritory().AddFurnitureParts(furniture.type , fp);
				} else if (fp.type == FurnitureParts.SortType.Shadow) {
					furniture.GetTerritory().AddFurnitureShadow(fp);
				}
			}
		}
	}
	// NodeMotionを削除する
	private void RemoveNodeMotion() {
		// Shadow parts leave the shadow list, and every other tracked part leaves the parts list
		// under the furniture's type.
		foreach (var fp in this.motion_parts) {
			if (fp.type == FurnitureParts.SortType.Shadow) {
				furniture.GetTerritory().RemoveFurnitureShadow(fp);
			} else {
				furniture.GetTerritory().RemoveFurnitureParts(furniture.type, fp);
			}
		}
		motion_parts.Clear();
		Destroy(motion_root);
	}

	// アクション
	public RouteAction Action(Target.Purpose purpose, SpecificID id) {
		// A purpose that is missing or has a different id logs a warning and yields null.
		if (!this.Contains(purpose, id)) {
			Debug.LogWarning("no action. purpose=" + purpose + " : node=" + this.name);
			return null;
		}
		return PurposeToUnit[(int)purpose].action;
	}

	// キャラクターの向き
	public Entity.Dir CharacterDir(Target.Purpose purpose, Character character) {
		// Temporary nodes have no units, so the character keeps its current direction. An action
		// with no direction also keeps it.
		if (temporary) {
			return character.dir;
		}
		Unit unit = PurposeToUnit[(int)purpose];
		RouteAction action = Action(purpose, unit.id);
		return action == null ? character.dir : action.dir == Entity.Dir.None ? character.dir : action.dir;
	}

	// キャラクターのポーズ
	public CharacterParts.Pose CharacterPose(Target.Purpose purpose) {
		if (!PurposeToUnit.ContainsKey((int)purpose)) {
			Utils.Log("No keys : " + this.transform.parent.name + "/" + this.name + " " + purpose);
		}
		Unit unit = PurposeToUnit[(int)purpose];
		RouteAction action = Action(purpose, unit.id);
		return action == null ? CharacterParts.Pose.None : action.pose;
	}
	public RouteAction GetAction(Target.Purpose purpose) {
		Unit unit = PurposeToUnit[(int)purpose];
		RouteAction action = Action(purpose, unit.id);
		return action;
	}

	// キャラクター座標
	public Vector2 CharacterPos(Target.Purpose purpose) {
		Unit unit = PurposeToUnit[(int)purpose];
		RouteAction action = Action(purpose, unit.id);
		// Binds the action to this node and lazily sets its root to the Manager transform, so
		// CharacterPos is computed in Manager space.
		action.SetNode(this);
		// RouteActionのrootがセットされていなかったら
		if (!action.HasRoot()) {
			if (m == null) { // 万が一、初期化できていない場合はゼロベクトルを返す
				return Vector2.zero;
			}
			action.SetRoot(m.transform);
		}
		return action == null ? Vector2.zero : action.CharacterPos();
	}

	// 極地的な用途で使われる一時ノードの生成
	public static RouteNode Temporary(Manager m, Vector2 position) {
		// The node is flagged temporary only after Init, with an empty units list, and is then
		// positioned by Utils.WorldToLocalPosition; Release destroys it.
		RouteNode node = new GameObject().AddComponent<RouteNode>();
		node.name = "temporary_node";
		node.transform.SetParent(m.transform);
		node.Init(m);
		node.temporary = true;
		Utils.WorldToLocalPosition(node.transform, position);
		return node;
	}
	public RouteAction GetRouteAction(Target.Purpose purpose) {
		// Scans the units list rather than the dictionary, ignores the id, and returns the first
		// match, including duplicates that Init left out of the dictionary.
		Unit unit = this.units.Find(a => a.purpose == purpose);
		return unit == null ? null : unit.action;
	}

	// 一時的なノードか、したかどうか
	public override bool IsTemporary() {
		return temporary;
	}
}
