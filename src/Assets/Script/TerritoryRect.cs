/*
 * Keeps a rectangular placement zone, measured in the Manager's local space, and answers whether
 * furniture or characters may use a given Corner. Inside and Outline zones require the candidate
 * to fit inside, while Outside zones require no overlap. On sides flagged in ChangeType, the rect
 * stretches to the screen edge plus MARGIN at Init and on each FixUI size change. Attached
 * transforms move by the same amount and have their Territory corners refreshed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(RectTransform))]
public class TerritoryRect : MonoBehaviour
{
	Manager m;

	[Utils.EnumFlagsAttribute]
	public DirFlag ChangeType;
	[System.FlagsAttribute]
	public enum DirFlag
	{
		Top = 1,
		Bottom = 2,
		Left = 4,
		Right = 8
	}

	public List<Transform> top;
	public List<Transform> bottom;
	public List<Transform> left;
	public List<Transform> right;

	public int id = -1;

	public bool safety_area;
	public bool allow_character;
	public Available available = Available.Inside;

	public enum Available
	{
		Outline,
		Inside,
		Outside,
		Max
	}

	[HideInInspector] public RectTransform rect;
	[HideInInspector] public Utils.Corner corner;

	/// <summary>
	/// Filled only for Outside zones, so IsAllow(Furniture) is false for any other zone.
	/// </summary>
	Dictionary<int, bool> AllowList = new Dictionary<int, bool> ();
	public List<Furniture.Type> allow_furniture = new List<Furniture.Type>();

	public bool deny_carrying = false;

	[Utils.EnumFlagsAttribute]
	public DenyCharacter deny_character;
	[System.FlagsAttribute]
	public enum DenyCharacter
	{
		Dog = 1,
		Customer = 2,
		Main = 4
	}

	/// <summary>
	/// m must be set first, because RectSizeChange returns early without it and SetCorner reads it.
	/// Invalid settings are reported through Utils.Error but setup continues.
	/// </summary>
	public void Init(Manager m) {
		this.m = m;
		rect = GetComponent<RectTransform> ();

		SetCorner ();

		if (available != Available.Outside) {
			if (allow_furniture.Count > 0 || allow_character) {
				Utils.Error ("AllowList is the only for Outside territories");
			}
		} else {
			foreach (Furniture.Type type in allow_furniture) {
				AllowList.Add ((int)type, true);
			}
		}
			
		if (safety_area) {
			if (available != Available.Outside) {
				Utils.Error ("safety_area is the only for Outside");
			} else if (allow_character != true) {
				Utils.Error ("safety_area is the only for Characters");
			}
		}

		RectSizeChange (new Vector2 (Screen.width, Screen.height));

		if (ChangeType != 0) {
			FixUI.AddCallbacks (RectSizeChange);
		}
	}

	public float MARGIN = 0.3f;
	/// <summary>
	/// Each size is the gap from the rect's edge to the screen edge plus MARGIN. Screen right at 5
	/// and rect right at 4 give 1.3 with the default margin.
	/// </summary>
	void RectSizeChange(Vector2 screen_size) {
		if (m == null) {
			return;
		}

		if (ChangeType != 0) {

			Vector2 WorldLB = m.transform.InverseTransformPoint (Camera.main.ScreenToWorldPoint (Vector2.zero));

			Vector2 WorldLT = m.transform.InverseTransformPoint (Camera.main.ScreenToWorldPoint (new Vector2 (0, screen_size.y)));
			Vector2 WorldRB = m.transform.InverseTransformPoint (Camera.main.ScreenToWorldPoint (new Vector2 (screen_size.x, 0)));

			// Corners are read once before any side changes, in the order bottom-left, top-left,
			// top-right, bottom-right.
			Vector3[] r = new Vector3[4];
			rect.GetWorldCorners (r);

			float size;
			if (Utils.HasFlag (ChangeType, DirFlag.Right)) {
				size = WorldRB.x - m.transform.InverseTransformPoint (r [3]).x + MARGIN;
				SetRectSize (size, DirFlag.Right);

				foreach (Transform tr in right) {
					PositionChange (size, DirFlag.Right, tr);
				}
			}

			if (Utils.HasFlag (ChangeType, DirFlag.Left)) {
				size = m.transform.InverseTransformPoint (r [0]).x - WorldLB.x + MARGIN;
				SetRectSize (size, DirFlag.Left);

				foreach (Transform tr in left) {
					PositionChange (size, DirFlag.Left, tr);
				}
			}

			if (Utils.HasFlag (ChangeType, DirFlag.Top)) {
				size = WorldLT.y - m.transform.InverseTransformPoint (r [1]).y + MARGIN;
				SetRectSize (size, DirFlag.Top);

				foreach (Transform tr in top) {
					PositionChange (size, DirFlag.Top, tr);
				}
			}

			if (Utils.HasFlag (ChangeType, DirFlag.Bottom)) {
				size = m.transform.InverseTransformPoint (r [0]).y - WorldLB.y + MARGIN;
				SetRectSize (size, DirFlag.Bottom);

				foreach (Transform tr in bottom) {
					PositionChange (size, DirFlag.Bottom, tr);
				}
			}
		}
		SetCorner ();
	}

	/// <summary>
	/// Grows width or height by size; for Left and Bottom the position also moves left or down by
	/// size.
	/// </summary>
	void SetRectSize(float size, DirFlag dir) {
		if (dir == DirFlag.Left || dir == DirFlag.Right) {
			rect.transform.localPosition = new Vector2 (rect.transform.localPosition.x - ((dir == DirFlag.Left) ? size : 0), rect.transform.localPosition.y);
			rect.sizeDelta = new Vector2 (rect.sizeDelta.x + size, rect.sizeDelta.y);
		} else {
			rect.transform.localPosition = new Vector2 (rect.transform.localPosition.x, rect.transform.localPosition.y - ((dir == DirFlag.Bottom) ? size : 0));
			rect.sizeDelta = new Vector2 (rect.sizeDelta.x, rect.sizeDelta.y + size);
		}
	}

	/// <summary>
	/// After moving t, refreshes the Territory on t and those Utils.SetList gathers beneath it, so
	/// their stored corners follow.
	/// </summary>
	void PositionChange(float size, DirFlag dir, Transform t) {
		if (dir == DirFlag.Left || dir == DirFlag.Right) {
			Utils.SetPosition (t, new Vector2(t.localPosition.x + ((dir == DirFlag.Left)? -size : size), t.localPosition.y));
		} else {
			Utils.SetPosition (t, new Vector2(t.localPosition.x, t.localPosition.y + ((dir == DirFlag.Top)? size : -size)));
		}

		var list = new List<Territory> ();
		var tt = t.GetComponent<Territory> ();
		if (tt != null) {
			list.Add (tt);
		}
		Utils.SetList<Territory> (t, list, true);
		foreach (var li in list) {
			li.ResetTerritoryCorner ();
		}
	}

	public void SetCorner() {
		corner = new Utils.Corner (m.transform.InverseTransformPoint(rect.transform.position), rect.pivot, rect.rect.size);
	}

	public bool IsAllow(Furniture furniture) {
		return AllowList.ContainsKey ((int)furniture.type);
	}

	public bool IsAllow(Character character) {
		return allow_character;
	}

	public bool IsAvailable(Utils.Corner corner) {
		if (available == Available.Inside || available == Available.Outline) {
			return this.corner.FitIn (corner);
		} else {
			return !this.corner.Overlap (corner);
		}
	}

	public bool Overlap(Utils.Corner corner) {
		return this.corner.Overlap (corner);
	}

	public bool OverlapPoint(Vector2 point) {
		return corner.OverlapPoint (point);
	}

	public bool IsDenyCarrying() {
		return deny_carrying;
	}

	/// <summary>
	/// Any non-default Character.Type counts as Customer; the default type counts as Main when id
	/// equals m.data.main_id and as Dog otherwise.
	/// </summary>
	public bool IsDeny(Character.Type type, int id) {
		DenyCharacter deny_value = 0;
		if (type != default(Character.Type)) {
			deny_value = DenyCharacter.Customer;
		} else {
			deny_value = (id == m.data.main_id) ? DenyCharacter.Main : DenyCharacter.Dog;
		}
		return Utils.HasFlag (deny_character, deny_value);
	}
}
