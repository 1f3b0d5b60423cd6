/*
 * Drives a vertically dragged list that reuses a fixed pool of row groups to show a longer list of
 * Data.ScrollData groups. Init finds the pooled groups and their slots under root by name and
 * measures the visible range. SetContents then binds the first data groups to the pool in order.
 * Drag events from the TouchEvent move root, and Update moves the top group to the tail (or the
 * tail to the top) as groups leave the range, refilling it from the data by its id and invoking
 * the callback. On release, an overscroll past point_top or point_bottom sets a target that Update
 * eases root back to.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Events;

[RequireComponent(typeof(TouchEvent))]
public class Scroller : MonoBehaviour
{
	/// <summary>
	/// Set by SetContents. Reset, InsteadToTail and InsteadToTop index its groups by group id, so
	/// SetContents must run before groups are recycled.
	/// </summary>
	private Data.ScrollData meta_data;

	/// <summary>
	/// This is the class's own flag and hides the inherited Behaviour.enabled. Update and all three
	/// drag handlers do nothing while it is false.
	/// </summary>
	public bool enabled;
	public Transform root;
	public RectTransform range;
	public Transform point_top;
	public Transform point_bottom;
	public float range_bottom_offset;

	/// <summary>
	/// Index of the last data group, set to the data count minus 1. Moving a group to the tail
	/// stops once the tail's id reaches it.
	/// </summary>
	public int tail_id;
	private float range_top;
	private float range_bottom;

	private Utils.Corner screen;

	/// <summary>
	/// Up and Down come from the latest drag step; Back means Update is easing root toward target.
	/// </summary>
	public ScrollDir scroll_dir = ScrollDir.None;
	public enum ScrollDir
	{
		None = -1,
		Up,
		Down,
		Back,
		Max
	}

	private TouchEvent touch;
	[System.Serializable]
	public class Contents
	{
		public int index;
		public int id;
		public GameObject obj;
		public GameObject product;
		public TextContents text_contents;
		public TouchEvent touch;
		BoxCollider2D collider;
		public Common.Lock lock_area;
		List<Renderer> renderers = new List<Renderer>();

		/// <summary>
		/// "text_contents" gets a TextContents wrapper. "parts" contributes its own SpriteRenderer
		/// plus whatever Utils.SetList collects beneath it, sorted by ascending sortingOrder. A
		/// slot lacking both keeps text_contents null and an empty renderer list.
		/// </summary>
		public Contents(GameObject _obj)
		{
			obj = _obj;

			Transform tr_test = obj.transform.Find("text_contents");
			if (tr_test != null) {
				text_contents = new TextContents (tr_test.gameObject);
			}

			Transform tr_parts = obj.transform.Find("parts");
			if (tr_parts != null) {
				SpriteRenderer parts = tr_parts.GetComponent<SpriteRenderer>();
				if (parts != null) {
					renderers.Add(parts);
				}
				Utils.SetList<Renderer>(tr_parts, renderers, true);
				renderers.Sort((Renderer a, Renderer b) => { return a.sortingOrder - b.sortingOrder; });
			}
		}

		public void SetIndex(int _index) {
			index = _index;
		}

		public void SetId(int _id) {
			id = _id;
		}

		public void SetPosition(float x) {
			obj.transform.localPosition = new Vector2(x, obj.transform.localPosition.y);
		}

		public void SetActive(bool value) {
			if (obj.activeSelf != value) {
				obj.SetActive(value);
			}
		}

		/// <summary>
		/// Destroys any previous product first. _touch must be non-null because its BoxCollider2D
		/// is read at once; FitIn returns false until such a collider is set.
		/// </summary>
		public void SetProduct(GameObject _product, TouchEvent _touch) {
			if (product != null) {
				MonoBehaviour.Destroy(product);
			}

			product = _product;
			touch = _touch;
			collider = touch.GetComponent<BoxCollider2D>();
		}

		public void SetText(string str) {
			if (text_contents != null) {
				text_contents.text.SetText (str);
			}
		}

		public void SetTextColor(Color color) {
			if (text_contents != null) {
				text_contents.text.SetColor(color);
			}
		}

		public void SetBgColor(Color color) {
			if (text_contents != null) {
				text_contents.bg.color = color;
			}
		}

		/// <summary>
		/// Maps the collider into root's space and builds a Corner from the collider's offset and
		/// size, then passes 0.7 as FitIn's second argument.
		/// </summary>
		public bool FitIn(Transform root, Utils.Corner screen) {
			if (collider != null) {
				Vector2 v = root.InverseTransformPoint(collider.transform.position);
				Utils.Corner c = new Utils.Corner (v, collider.offset, collider.size);
				return screen.FitIn (c, 0.7f);
			}
			return false;
		}

		public List<Renderer> GetPartsRenderers() {
			return renderers;
		}

		public List<Renderer> GetTextRenderers() {
			return text_contents.renderers;
		}
	}

	[System.Serializable]
	public class TextContents
	{
		public GameObject root;
		public CustomText text;
		public SpriteRenderer bg;
		public List<Renderer> renderers = new List<Renderer>();

		/// <summary>
		/// Requires a "text" child with a CustomText and a "bg" child with a SpriteRenderer. Text
		/// sorts 10 above the background (bg at 5 puts text at 15). The object starts hidden until
		/// Group.SetRendering shows it.
		/// </summary>
		public TextContents(GameObject obj) {
			root = obj;

			text = obj.transform.Find ("text").GetComponent<CustomText> ();
			text.Init ();

			bg = obj.transform.Find ("bg").GetComponent<SpriteRenderer> ();

			Utils.SetList<Renderer> (root.transform, renderers, true);

			text.SetOrderInLayer (bg.sortingOrder + 10);

			renderers.Sort((Renderer a, Renderer b) => { return a.sortingOrder - b.sortingOrder; });

			SetActive (false);
		}

		public bool IsFit(Transform root, Utils.Corner screen) {
			Vector2 v = root.InverseTransformPoint (bg.transform.position);
			Utils.Corner c = new Utils.Corner (v, Vector2.zero, bg.size);
			return screen.FitIn (c);
		}

		public void SetActive(bool enabled) {
			if (root.activeSelf != enabled) {
				root.SetActive (enabled);
			}
		}
	}

	[System.Serializable]
	public class Group
	{
		Scroller scroller;
		public int id;
		public Transform root;
		Vector2 default_pos;
		public List<Contents> contents = new List<Contents>();
		bool rendering;
		Utils.Corner rendering_area;

		/// <summary>
		/// Fills contents_max slots named ContentsName plus a 1-based number (contents_1 to
		/// contents_3 for 3). An existing child with that name is reused; otherwise prefab is
		/// instantiated under root and renamed. With the string-based Init no prefab is passed, so
		/// every slot must already exist.
		/// </summary>
		public Group(Scroller _scroller, int _id, Transform _root, int contents_max, GameObject prefab) {
			scroller = _scroller;
			id = _id;
			root = _root;

			default_pos = root.localPosition;

			for (int i = 0; i < contents_max; ++i) {
				Contents contents;
				string cnts_name = scroller.ContentsName + (i+1);
				Transform cnts_tr = root.Find (cnts_name);

				if (cnts_tr == null) {
					contents = new Contents (UnityEngine.Object.Instantiate (prefab, root, false));
				} else {
					contents = new Contents (cnts_tr.gameObject);	
				}

				contents.obj.name = cnts_name;
				this.contents.Add (contents);
			}
		}

		/// <summary>
		/// Binds one slot per data entry in order, hides the remaining slots, and moves root to the
		/// data's y. The data group must not hold more entries than the pool has slots.
		/// </summary>
		public void Set(Data.ScrollData.Group meta_group) {
			for (int i = 0; i < meta_group.contents.Count; ++i) {
				contents [i].SetActive (true);
				contents [i].SetId (meta_group.contents [i].id);
				contents [i].SetIndex (i);
				contents [i].SetPosition (meta_group.contents [i].x);
			}

			for (int i = meta_group.contents.Count; i < contents.Count; ++i) {
				contents [i].SetActive (false);
			}

			Utils.SetPosition (root, new Vector2 (root.localPosition.x, meta_group.y));
		}

		public void SetActiveGroup(bool active) {
			if (root.gameObject.activeSelf != active) {
				root.gameObject.SetActive (active);
			}
		}

		/// <summary>
		/// Gives provisional ids of id times the slot count plus i (group 2 with 3 slots gets 6, 7
		/// and 8). Set replaces these with data ids.
		/// </summary>
		public void Reset(int _id) {
			id = _id;

			Utils.SetPosition (root, default_pos);

			for (int i = 0; i < contents.Count; ++i) {
				contents [i].SetId (id * contents.Count + i);
				contents [i].SetIndex (i);
			}
		}

		/// <summary>
		/// The first slot's text fit decides for the whole group, so all slots show text or none
		/// do. Every slot needs text_contents when the first has it.
		/// </summary>
		public void SetRendering(Utils.Corner screen) {
			if (contents[0].text_contents != null) {
				var r = contents [0].text_contents.IsFit (scroller.transform, screen);
				foreach (var cnt in contents) {
					cnt.text_contents.SetActive (r);
				}
			}
		}

		/// <summary>
		/// Likewise, the first slot's FitIn result enables or disables touch on every slot that has
		/// a touch.
		/// </summary>
		public void SetTouchEnabled(Utils.Corner screen) {
			var r = contents [0].FitIn (scroller.transform, screen);
			foreach (var cnt in contents) {
				if (cnt.touch != null) {
					cnt.touch.SetEnabled (r);
				}
			}
		}
	}

	/// <summary>
	/// Repeats one slot count for up to six groups, because SetGroup looks up one name per array
	/// entry.
	/// </summary>
	public void Init(int group_contents_max, GameObject contents_prefab) {
		default_root_pos = root.transform.localPosition;

		SetTouchEvent ();

		int[] group_contents_max_arr = {group_contents_max, group_contents_max, group_contents_max, group_contents_max, group_contents_max, group_contents_max};
		SetGroup (contents_prefab, group_contents_max_arr);
		SetRange ();

		if (scroll_bar != null) {
			scroll_bar.Init (1f);
			scroll_bar.Hide ();
		}
	}

	public void Init(int[] group_contents_max, string _GroupName, string _ContentsName) {
		// A null name keeps the "group_" or "contents_" prefix.
		GroupName = (_GroupName == null) ? GroupName : _GroupName;
		ContentsName = (_ContentsName == null) ? ContentsName : _ContentsName;

		default_root_pos = root.transform.localPosition;

		SetTouchEvent ();
		SetGroup (null, group_contents_max);
		SetRange ();

		if (scroll_bar != null) {
			scroll_bar.Init (1f);
			scroll_bar.Hide ();
		}
	}

	void SetTouchEvent() {
		touch = GetComponent<TouchEvent> ();
		touch.DragStart.AddListener (() => { OnScrollStart(touch); });
		touch.Drag.AddListener (() => { OnScroll(touch); });
		touch.DragEnd.AddListener (() => { OnScrollEnd(touch); });
		touch.SetUseDrag (true);
		default_root_pos = root.transform.localPosition;
	}

	/// <summary>
	/// Holds groups in their found order; groups gets reordered by recycling, and Reset rebuilds it
	/// from this list.
	/// </summary>
	List<Group> orgin = new List<Group>();
	public List<Group> groups = new List<Group>();
	string GroupName = "group_";
	string ContentsName = "contents_";

	/// <summary>
	/// Looks up group_1, group_2 and so on and stops at the first missing name. Each group's id is
	/// its 0-based index.
	/// </summary>
	void SetGroup(GameObject contents_prefab, int[] group_contents_max) {
		for (int i = 0; i < group_contents_max.Length; ++i) {
			Transform tr = root.Find (GroupName + (i + 1));
			if (tr != null) {
				Group g = new Group (this, i, tr, group_contents_max [i], contents_prefab);
				orgin.Add(g);
				groups.Add (g);
			} else {
				break;
			}
		}
	}

	void SetRange() {
		screen = new Utils.Corner (LocalPos (range.transform.position), Vector2.zero, range.rect.size);

		// Vertex 0's y and vertex 2's y of the range Corner serve as the top and bottom edges for
		// recycling in Update.
		Vector2[] v = screen.GetVertex ();
		range_top = v[0].y;
		range_bottom = v[2].y;
	}

	UnityAction<Group> callback;
	public void SetCallback(UnityAction<Group> call) {
		callback = call;
	}

	public ScrollBar scroll_bar;
	/// <summary>
	/// Restores the found order with ids 0 to n-1, puts root back at its start, binds data group i
	/// to pooled group i, and hides pooled groups beyond the data count. Clearing scroll_dir also
	/// stops any Back easing.
	/// </summary>
	void Reset() {
		groups.Clear ();

		for (int i = 0; i < orgin.Count; ++i) {
			groups.Add (orgin [i]);
			groups [i].Reset (i);
		}

		Utils.SetPosition (root, default_root_pos);
		target = default_root_pos;

		scroll_dir = ScrollDir.None;

		for (int i = 0; i < groups.Count && i < meta_data.groups.Count; ++i) {
			groups [i].SetActiveGroup (true);
			groups [i].Set (meta_data.groups [i]);
		}

		for (int i = meta_data.groups.Count; i < groups.Count; ++i) {
			groups [i].SetActiveGroup (false);
		}
	}

	Vector2 prev_pos;

	Vector2 default_root_pos;
	public float bottom_y;
	public void SetContents(Data.ScrollData _meta_data) {
		meta_data = _meta_data;

		Reset ();

		tail_id = meta_data.groups.Count - 1;

		// With 5 data groups tail_id is 4, so the bar size is 2/5 = 0.4. With two or fewer groups
		// the size is 1.
		float v = (tail_id > 1) ? 2f / (tail_id+1) : 1f;
		if (scroll_bar != null) {
			scroll_bar.SetBarSize (v);
			scroll_bar.SetBar (0f);
		}

		// Distance in the scroller's space from data group 0 to the second-to-last group (the last
		// when there are two); the bar position is root's |y| divided by it. Groups at y 0, -1,
		// -2, -3 give index 2 and bottom_y 2.
		bottom_y = default_root_pos.y;
		if (meta_data.groups.Count > 1) {
			Vector2 start = transform.InverseTransformPoint (root.transform.TransformPoint (new Vector2 (0f, meta_data.groups [0].y)));
			int idx = (meta_data.groups.Count > 2) ? (meta_data.groups.Count-2) : (meta_data.groups.Count-1);
			Vector2 end = transform.InverseTransformPoint (root.transform.TransformPoint (new Vector2 (0f, meta_data.groups [idx].y)));
			bottom_y = Mathf.Abs (start.y - end.y);
		}
	}

	public List<Contents> GetContents(Group group, bool all_contents = false) {
		List<Contents> contents_list = new List<Contents> ();
		foreach (Contents cnts in group.contents) {
			if (all_contents || cnts.obj.activeSelf) {
				contents_list.Add (cnts);
			}
		}
		return contents_list;
	}

	public List<Contents> GetContents(bool all_contents = false) {
		List<Contents> contents_list = new List<Contents> ();
		foreach (Group group in groups) {
			if (all_contents || group.root.gameObject.activeSelf) {
				contents_list.AddRange (GetContents (group, all_contents));
			}
		}
		return contents_list;
	}

	/// <summary>
	/// Hides every slot's text. While enabled stays true, the next Update shows text again where it
	/// fits.
	/// </summary>
	public void SetEnabled(bool _enabled) {
		enabled = _enabled;
		foreach (var group in groups) {
			foreach (var cnt in group.contents) {
				if (cnt.text_contents != null) {
					cnt.text_contents.SetActive (false);
				}
			}
		}
	}

	void UpdateContents() {
		foreach (Group group in groups) {
			group.SetRendering (screen);
			group.SetTouchEnabled (screen);
		}
	}

	Vector2 target;
	/// <summary>
	/// Back eases root toward target by at most 0.1 units per frame and snaps once within 0.01. Up
	/// and Down recycle at most one group per frame: the top goes to the tail once above range_top
	/// if data lies beyond the tail, and the tail goes to the top once below range_bottom plus
	/// range_bottom_offset if the top is not data group 0.
	/// </summary>
	void Update() {
		if (enabled) {
			Group g = groups [0];
			Group t = GetTail ();
			if (scroll_dir == ScrollDir.Back) {
				Utils.SetPosition (root, Utils.Ceil3rd((Vector3)Vector2.MoveTowards (root.localPosition, target, 0.1f)));
				if (Vector2.Distance (root.localPosition, target) < 0.01f) {
					Utils.SetPosition (root, target);
					scroll_dir = ScrollDir.None;
				}
				if (scroll_bar != null) {
					scroll_bar.SetBar (Mathf.Abs (root.transform.localPosition.y) / bottom_y);
				}
			}
			if (scroll_dir == ScrollDir.Up) {
				if (t.id < tail_id) {
					if (LocalPos (g.root.position).y > range_top) {
						InsteadToTail (g, t);
					}
				}
			} else if (scroll_dir == ScrollDir.Down) {
				if (g.id > 0) {
					if (LocalPos (t.root.position).y < range_bottom + range_bottom_offset) {
						InsteadToTop (g, t);
					}
				}
			}
			UpdateContents ();
		}
	}

	/// <summary>
	/// The group's y comes from its new data, so root does not move when a group is relocated.
	/// </summary>
	void InsteadToTail(Group top, Group tail) {		
		groups.Remove (top);
		top.id = tail.id + 1;
		groups.Insert (groups.Count, top);
		top.Set (meta_data.groups [top.id]);

		if (callback != null) {
			callback.Invoke (top);
		}
	}

	void InsteadToTop(Group top, Group tail) {
		groups.Remove (tail);
		tail.id = top.id - 1;
		groups.Insert (0, tail);
		tail.Set (meta_data.groups [tail.id]);

		if (callback != null) {
			callback.Invoke (tail);
		}
	}

	Vector2 LocalPos(Vector2 pos) {
		return transform.InverseTransformPoint (pos);
	}

	ScrollDir GetScrollDir(Vector2 _prev_pos, Vector2 pos) {
		if (prev_pos.y < pos.y) return ScrollDir.Up;
		if (prev_pos.y > pos.y) return ScrollDir.Down;
		return ScrollDir.None;
	}

	Group GetTail() {
		for (int i = groups.Count-1; i >= 0; --i) {
			if (groups [i].root.gameObject.activeSelf) {
				return groups [i];
			}
		}
		return null;
	}

	public void SetPointTop(float y) {
		Vector2 v = new Vector2 (point_top.transform.localPosition.x, y);
		Utils.SetPosition (point_top.transform, v);
	}

	const float MAX_DIST = 0.3f;
	/// <summary>
	/// Returns true when OnScroll should apply the raw drag. Dragging down with data group 0 on top
	/// 0.3 or more below point_top raises root by the whole gap: point_top at 1 and the group at
	/// 0.5 give 0.5 - 0.7 = -0.2, so root rises 0.2. Dragging up with the last group at the tail
	/// lowers root by the gap above point_bottom + 0.3, capped at 0.2 per event.
	/// </summary>
	bool AdjustTop() {
		if (scroll_dir == ScrollDir.Down) {
			float top_y = LocalPos (groups[0].root.position).y;
			if (groups[0].id == 0) {
				if (top_y <= point_top.localPosition.y-MAX_DIST) {
					float distance = RoundMin (top_y - (point_top.localPosition.y-MAX_DIST), 0.2f);
					Vector2 v = new Vector2 (root.localPosition.x, root.localPosition.y - distance);
					Utils.SetPosition (root, v);
					return false;
				}
			}
		} else if (scroll_dir == ScrollDir.Up) {
			Group t = GetTail ();
			if (t != null && t.id == tail_id) {
				float tail_y = LocalPos (t.root.position).y;
				if (tail_y >= point_bottom.localPosition.y + MAX_DIST) {
					float distance = RoundMin (tail_y - (point_bottom.localPosition.y + MAX_DIST), 0.2f);
					Vector2 v = new Vector2 (root.localPosition.x, root.localPosition.y - distance);
					Utils.SetPosition (root, v);
					return false;
				}
			}
		} else if (scroll_dir == ScrollDir.None) {
			return false;
		}
		return true;
	}

	public void ShowScrollBar () {
		if (scroll_bar != null) {
			scroll_bar.Show ();
			scroll_bar.Hide ();
		}
	}
	void OnScrollStart(TouchEvent touch) {		
		if (enabled) {
			prev_pos = LocalPos (touch.param.pos);
			scroll_dir = ScrollDir.None;
			if (scroll_bar != null) {
				scroll_bar.Show ();
			}
		}
	}

	/// <summary>
	/// Moves root by the finger's vertical movement since the last event unless AdjustTop already
	/// moved it, then stores the point for the next event.
	/// </summary>
	void OnScroll(TouchEvent touch) {
		if (enabled) {
			var pos = LocalPos (touch.param.pos);
			scroll_dir = GetScrollDir (prev_pos, pos);

			if (AdjustTop ()) {
				float dist = pos.y - prev_pos.y;
				Vector2 v = new Vector2 (root.localPosition.x, root.localPosition.y + dist);
				Utils.SetPosition (root, v);
			}
			prev_pos = pos;
			if (scroll_bar != null) {
				scroll_bar.SetBar (Mathf.Abs (root.transform.localPosition.y) / bottom_y);
			}
		}
	}

	/// <summary>
	/// If data group 0 is on top but below point_top, target raises root so the group lines up with
	/// point_top. If the last data group is above point_bottom, target lowers root by that gap,
	/// capped at 1. Either case starts Back easing and returns.
	/// </summary>
	void OnScrollEnd(TouchEvent touch) {
		if (enabled) {
			if (scroll_bar != null) {
				scroll_bar.Hide ();
			}

			scroll_dir = ScrollDir.None;
			target = root.localPosition;

			Group g = groups[0];
			Group t = GetTail ();
			float top_y = LocalPos (g.root.position).y;
			float tail_y = LocalPos (t.root.position).y;
			if (g.id == 0) {
				if (top_y < point_top.localPosition.y) {
					float d = RoundMin (top_y - point_top.localPosition.y, 1f);
					target = new Vector2 (root.localPosition.x, root.localPosition.y - d);
					scroll_dir = ScrollDir.Back;
					return;
				}
			}
			if (t.id == tail_id) {
				if (tail_y > point_bottom.localPosition.y) {
					float d = RoundMin (tail_y - point_bottom.localPosition.y, 1f);
					target = new Vector2 (root.localPosition.x, root.localPosition.y - d);
					scroll_dir = ScrollDir.Back;
					return;
				}
			}
			Vector2 end = LocalPos (touch.param.pos);
			float dist = end.y - prev_pos.y;
			if (scroll_dir == ScrollDir.Down && g.id == 0) {
				if (top_y > point_top.localPosition.y) {
					float e = top_y - point_top.localPosition.y;
					target = new Vector2 (root.localPosition.x, root.localPosition.y - RoundMin (e, dist));
					scroll_dir = ScrollDir.Back;
				}
			} else if (scroll_dir == ScrollDir.Up && t.id == tail_id) {
				if (tail_y < point_bottom.localPosition.y) {
					float e = tail_y - point_bottom.localPosition.y;
					target = new Vector2 (root.localPosition.x, root.localPosition.y - RoundMin (e, dist));
					scroll_dir = ScrollDir.Back;
				}
			}
		}
	}

	public bool IsAvailable(Utils.Corner corner) {
		return screen.Overlap(corner);
	}

	/// <summary>
	/// Returns the smaller value; for example, RoundMin(0.5, 0.2) caps a correction at 0.2.
	/// </summary>
	float RoundMin(float a, float b) {
		return a < b ? a : b;
	}
}
