/*
 * Runs the paint mode for recolouring parts of either the store wagon (main_place 0) or the villa
 * (any other value). Init builds the slider, the buttons and the part icons, and reads each part's
 * saved colour into a SettingColor, before CreatePalette fills the slider with palette buttons for
 * the chosen part. Tapping a palette previews its colour through m.ChangeColor. OnColorSet writes
 * the previewed choices to data, and OnColorCancel restores the saved ones. Dragging scrolls the
 * palette row; pulling past either end switches the slider to Revise, and Update then eases the
 * row back. The static instance is set from Init until FinishControl, and IsPaint reads it.
 */
using System.Collections.Generic;
using UnityEngine;

public class PaintController : MonoBehaviour {
	/// <summary>
	/// Serves both as the x spacing between palette buttons and as the distance a drag may pull the
	/// row past either end before it springs back.
	/// </summary>
	const float WIDTH = 0.27f;
	const float PALETTE_POS_Y = -0.08f;
	/// <summary>
	/// Distance Update moves the row on each frame while in Revise, so the snap-back speed depends
	/// on frame rate.
	/// </summary>
	const float EFFECT_SPEED = 0.02f;

	public enum State : int {
		Paint = 0,
		Wagon,
	}

	/// <summary>
	/// Panel of part icons; it either shows every part at its layout position or collapses to the
	/// selected part alone at IconPos.
	/// </summary>
	[System.Serializable]
	public class PartsBotton {
		public GameObject bg;
		Vector2 IconPos = new Vector2(0.1f, 0.19f);
		public ColorObject.Type select;
		public List<ButtonObject> list = new List<ButtonObject>();
		public List<Vector2> init_pos = new List<Vector2>();
		public int parts_max;

		/// <summary>
		/// Only the first parts_max icons are visited; icons beyond that are hidden once in Init.
		/// </summary>
		public void SetIcon() {
			for(int i = 0; i < parts_max; i++) {
				if(i == (int)select) {
					Utils.SetPosition(list[i].transform, IconPos);
				} else {
					list[i].gameObject.SetActive(false);
				}
			}

			bg.SetActive(false);
		}

		public void SetIcon(ColorObject.Type select) {
			this.select = select;
			SetIcon();
		}

		/// <summary>
		/// init_pos holds only parts_max entries, filled in Init, so parts_max must not exceed its
		/// count.
		/// </summary>
		public void SetPanel() {
			for(int i = 0; i < parts_max; i++) {
				list[i].gameObject.SetActive(true);
				Utils.SetPosition(list[i].transform, init_pos[i]);
			}

			bg.SetActive(true);
		}
	}

	/// <summary>
	/// Indexed as [main_place][part][palette index]; the first group has five parts and the second
	/// three, each with ten colours to match PALETTE_MAX.
	/// </summary>
	private static readonly List<List<List<Color>>> palette_colors = new List<List<List<Color>>> {
		new List<List<Color>> {
			new List<Color> {
				new Color (1,0.627451f,0.627451f),
				new Color (0.3831435f,0.7420966f,0.7735849f),
				new Color (0.4685302f,0.754717f,0.3951584f),
				new Color (0.9716981f,0.8372252f,0.2612585f),
				new Color (0.7169812f,0.6102619f,0.5580278f),
				new Color (0.8773585f,0.7821734f,0.8532292f),
				new Color (0.5927821f,0.6030291f,0.7264151f),
				new Color (0.5921569f,0.7254902f,0.6459459f),
				new Color (0.754717f,0.587919f,0.2313991f),
				new Color (0.6603774f,0.6603774f,0.6603774f)
			},
			new List<Color>	/* 壁 */ {
				new Color (1,1,1),
				new Color (0.4764596f,0.7015486f,0.7830189f),
				new Color (0.5730911f,0.7843137f,0.4745098f),
				new Color (0.754717f,0.6782653f,0.6158776f),
				new Color (0.754717f,0.4723104f,0.3809185f),
				new Color (0.8128031f,0.7326896f,0.8396226f),
				new Color (0.5935386f,0.6516412f,0.735849f),
				new Color (1,1,1),
				new Color (1,1,1),
				new Color (1,1,1)
			},
			new List<Color>	/* 床 */ {
				new Color (1,1,1),
				new Color (0.8244927f,0.9056604f,0.9041336f),
				new Color (0.7048772f,0.9056604f,0.7342995f),
				new Color (0.8962264f,0.8683525f,0.8683525f),
				new Color (0.9622642f,0.6632f,0.6127626f),
				new Color (0.9036465f,0.8238252f,0.9339623f),
				new Color (0.6696333f,0.7580667f,0.8301887f),
				new Color (1,1,1),
				new Color (1,1,1),
				new Color (1,1,1)
			},
			new List<Color>	/*  天井 */ {
				new Color (1,1,1),
				new Color (0.5740477f,0.7850531f,0.9433962f),
				new Color (0.7749831f,0.945098f,0.572549f),
				new Color (0.990566f,0.9416501f,0.3224012f),
				new Color (1,0.604037f,0.5613208f),
				new Color (0.7820308f,0.7082592f,0.8679245f),
				new Color (0.6543699f,0.7621786f,0.8018868f),
				new Color (0.7168476f,0.8396226f,0.7503229f),
				new Color (1,0.7923898f,0.740566f),
				new Color (0.6603774f,0.6603774f,0.6603774f)
			},
			new List<Color>	/* その他 */ {
				new Color (1,0.627451f,0.627451f),
				new Color (0.3831435f,0.7420966f,0.7735849f),
				new Color (0.4685302f,0.754717f,0.3951584f),
				new Color (0.9716981f,0.8372252f,0.2612585f),
				new Color (0.7169812f,0.6102619f,0.5580278f),
				new Color (1,1,1),
				new Color (1,1,1),
				new Color (1,1,1),
				new Color (1,1,1),
				new Color (1,1,1)
			}
		},
		new List<List<Color>> {
			new List<Color> {	/* 車外面 */
				new Color (1,1,1),
				new Color (0.6928622f, 0.8426796f, 0.8490566f),
				new Color (0.7069241f, 0.8867924f, 0.7788715f),
				new Color (0.8862745f, 0.8586673f, 0.7058824f),
				new Color (0.8862745f, 0.7757472f, 0.7058824f),
				new Color (0.9056604f, 0.7988608f, 0.8703796f),
				new Color (0, 0.9360785f, 1),
				new Color (0.6658682f, 0.9433962f, 0.493948f),
				new Color (1f, 0.9250336f, 0.5613208f),
				new Color (1f, 0.6181225f, 0.5607843f)
			}, 
			new List<Color> {	/* 車内面 */
				new Color (1f,1f,1f),
				new Color (0.6668299f, 0.764151f, 0.7530318f),
				new Color (0.6788769f, 0.7647059f, 0.6666667f),
				new Color (0.8301887f,0.8199871f,0.6226415f),
				new Color (0.8679245f,0.7098154f,0.6263795f),
				new Color (0.8113208f,0.7156461f,0.7639276f),
				new Color (0.6603774f,0.6603774f,0.6603774f),
				new Color (0.7012727f, 0.9716981f, 0.9465837f),
				new Color (0.8807557f, 1f, 0.7688679f),
				new Color (0.9811321f, 0.7156372f, 0.7080812f)
			},
			new List<Color> {	/* ライト */
				new Color (1,1,1),
				new Color (0.5442774f, 0.6850778f, 0.764151f),
				new Color (0.6397824f, 0.7647059f, 0.5450981f),
				new Color (0.9056604f, 0.7143338f, 0.2862228f),
				new Color (0.7830189f, 0.5386971f, 0.4247508f),
				new Color (0.6597047f, 0.6509804f, 0.7372549f),
				new Color (0.6509434f, 0.6509434f, 0.6509434f),
				new Color (0.06959773f, 0.7907935f, 0.8679245f),
				new Color (0.5913829f, 0.8490566f, 0.1001246f),
				new Color (0.9150943f, 0.5015278f, 0.2287736f)
			}
		}
	};

	/// <summary>
	/// [0]: house 
	/// [1]: car
	/// </summary>
	private static List<List<int>> PALETTE_MAX = new List<List<int>>{
		new List<int>{10,10,10,10,10},
		new List<int>{10,10,10}
	};

	/// <summary>
	/// Non-null only between Init and FinishControl; IsPaint depends on that.
	/// </summary>
	private static PaintController instance = null;
	private Manager m;
	private Data data;
	public State state = new State();
	/// <summary>
	/// Position in this list equals each button's id and its index in the part's colour list, so
	/// parts_color.select can index it directly.
	/// </summary>
	public List<ButtonObject> palettes = new List<ButtonObject>();
	public PartsBotton bt_parts = new PartsBotton();
	public List<SettingColor> parts_color = new List<SettingColor>();	// [0]: wall,floor,floor2,floor3,roof [1]: car
	// slider
	public PaletteSlider slider;
	/// <summary>
	/// Pointer position minus the row's position at drag start, so the row keeps its grip point
	/// instead of jumping under the finger.
	/// </summary>
	Vector2 offset;
	/// <summary>
	/// Target x and y for the Update snap-back, set by SetRevise.
	/// </summary>
	Vector2 revise_pos = Vector2.zero;
	ButtonObject b_set, b_reset, b_back;

	/// <summary>
	/// setting is the saved palette index; select is the one being previewed, and it only becomes
	/// setting in OnColorSet.
	/// </summary>
	[System.Serializable]
	public class SettingColor {
		public int setting;
		public int select;

		public SettingColor(Manager m, ColorObject.Type type, Color init_color) {
			// IndexOf compares Colors exactly, so a stored colour that matches no palette entry
			// falls back to index 0.
			setting = palette_colors[(int)m.data.main_place][(int)type].IndexOf(init_color);
			setting = (setting == -1) ? 0 : setting;
			select = setting;
		}
	}

	/// <summary>
	/// Holds the scrolling row and its marker transforms, plus the touch currently dragging it.
	/// </summary>
	[System.Serializable]
	public class PaletteSlider {
		/// <summary>
		/// Each name other than SLIDER and MAX, lowercased, is the child looked up under the
		/// slider, e.g. CONTENTS finds "contents"; MAX is the count.
		/// </summary>
		public enum OBJS : int {
			SLIDER = 0,
			CONTENTS,
			LIMIT_LEFT,
			LIMIT_RIGHT,
			BG,
			MAX
		}
		/// <summary>
		/// Newtral accepts taps and new drags, Slide follows one touch, and Revise blocks both
		/// while Update eases the row back.
		/// </summary>
		public enum State : int {
			Newtral = 0,
			Slide,
			Revise,
		} public State state;
		public TouchEvent drag_touch;
		public TouchEvent touch;

		public Vector2 init_contents_pos = Vector2.zero;
		public List<Transform> list = new List<Transform>();

		/// <summary>
		/// The list order matches OBJS, with index 0 being the slider transform itself, so each
		/// OBJS value indexes list directly.
		/// </summary>
		public PaletteSlider(Transform slider) {
			list.Add(slider);
			for(int i = 1; i < (int)OBJS.MAX; i++) {
				list.Add(list[0].Find(((OBJS)i).ToString().ToLower()));
			}
			init_contents_pos = list[(int)OBJS.CONTENTS].localPosition;
			touch = list[(int)OBJS.SLIDER].GetComponent<TouchEvent>();
		}

		/// <summary>
		/// x of the left marker, used as the x of the first palette button; LIMIT_RIGHT is used to
		/// measure how far the row overflows.
		/// </summary>
		public float LIMIT_LEFT { get{return list[(int)OBJS.LIMIT_LEFT].localPosition.x;} }
		public float LIMIT_RIGHT { get{return list[(int)OBJS.LIMIT_RIGHT].localPosition.x;} }
		
		public void RestContentsPos() {
			Utils.SetPosition(list[(int)OBJS.CONTENTS], init_contents_pos);
		}
	}

	/// <summary>
	/// Order matters: the slider must exist before its drag events are registered, and parts_color
	/// must be filled before CreatePalette reads parts_color[select].
	/// </summary>
	public void Init(Manager m) {
		instance = this;
		this.m = m;

		slider = new PaletteSlider(transform.Find("slider"));

		b_set = SetButtonEnabled("icon_set", true);
		b_reset = SetButtonEnabled("icon_reset", true);
		b_back = SetButtonEnabled("b_back", true);

		bt_parts.bg = transform.Find("wagon/bg").gameObject;
		// Five colourable parts for main_place 0 and three otherwise, matching the group sizes in
		// palette_colors.
		bt_parts.parts_max = ((int)m.data.main_place == 0) ? 5 : 3;
		// All five icon buttons are looked up in every case; those at or beyond parts_max stay in
		// the list but are hidden.
		for(int i = 0; i < 5; i++) {
			bt_parts.list.Add(SetButtonEnabled("wagon/icon_wagon_" + i, true));
			if(i < bt_parts.parts_max) {
				bt_parts.init_pos.Add(bt_parts.list[i].transform.localPosition);
				// The starting index comes from the colour saved for the current area's store or
				// for the villa, matched against this part's palette.
				parts_color.Add(new PaintController.SettingColor(m, (ColorObject.Type)i,
					((int)m.data.main_place == 0)
						? m.data.store_data[(int)m.area].color[i]
						: m.data.villa_data.color[i]
				));
			} else {
				bt_parts.list[i].gameObject.SetActive(false);
			}
		}

		RegistDragEvent(slider.touch);

		bt_parts.SetIcon();
		CreatePalette();

		UI.SetCoinEnabled(false);
		UI.SetPopularEnabled(false);
		UI.SetCrepeCustomerEnabled(false);
		UI.SetAreaIconEnabled(false);
	}

	/// <summary>
	/// OnColorCancel runs before instance is cleared, so any unsaved preview reverts to the saved
	/// colours when paint mode ends.
	/// </summary>
	public void FinishControl() {
		UI.SetAreaIconEnabled(true);
		UI.SetCrepeCustomerEnabled(true);
		UI.SetPopularEnabled(true);
		UI.SetCoinEnabled(true);
		OnColorCancel();

		instance = null;
	}

	public static bool IsPaint() {
		return instance != null;
	}

	/// <summary>
	/// Names are lowercased before lookup, so "b_back" and "icon_set" must match lowercase child
	/// names.
	/// </summary>
	ButtonObject SetButtonEnabled(string name, bool enabled) {
		ButtonObject button = transform.Find(name.ToLower()).GetComponent<ButtonObject>();
		button.Init();
		button.SetEnabled(enabled);
		return button;
	}

	/// <summary>
	/// The slider and every palette button forward drags here; drag_touch then records which touch
	/// started, and the others are ignored.
	/// </summary>
	void RegistDragEvent(TouchEvent touch) {
		touch.DragStart.AddListener(delegate() { OnPaletteDragStart(touch); });
		touch.Drag.AddListener(delegate() { OnPaletteDrag(touch); });
		touch.DragEnd.AddListener(delegate() { OnPaletteDragEnd(touch); });
	}

	/// <summary>
	/// Rebuilds from scratch for bt_parts.select; button i sits at LIMIT_LEFT + 0.27*i, e.g. i 3 is
	/// 0.81 right of the left marker, at z -10.
	/// </summary>
	void CreatePalette() {
		DeletePalette();
		slider.touch.SetEnabled(true);
		slider.RestContentsPos();

		for(int i = 0; i < PALETTE_MAX[(int)m.data.main_place][(int)bt_parts.select]; i++) {
			ButtonObject palette;
			if((int)m.data.main_place == 0) {
				palette = Instantiate(PrefabData.GetPaletteButton((Data.StoreData.WagonColorParts)bt_parts.select), slider.list[(int)PaletteSlider.OBJS.CONTENTS], false).GetComponent<ButtonObject>();
			} else {
				palette = Instantiate(PrefabData.GetPaletteButton((Data.VillaData.ColorParts)bt_parts.select), slider.list[(int)PaletteSlider.OBJS.CONTENTS], false).GetComponent<ButtonObject>();
			}
			palette.name = "icon_palette_" + i;
			Utils.SetPosition(palette.transform, new Vector3(slider.LIMIT_LEFT + WIDTH*i, PALETTE_POS_Y, -10));
			palette.id = i;
			palette.PaletteInit(palette_colors[(int)m.data.main_place][(int)bt_parts.select][i]);

			TouchEvent touch = palette.GetTouchEvent();
			RegistDragEvent(touch);

			// 選択状態の復元
			if(parts_color[(int)bt_parts.select].select == i) {
				palette.Depression();
				palette.SetBgColor(Color.white);
			}

			palettes.Add(palette);
		}

		slider.list[(int)PaletteSlider.OBJS.BG].gameObject.SetActive(true);

		slider.touch.SetEnabled(true);
	}

	/// <summary>
	/// Touch is disabled while buttons are destroyed, and CreatePalette re-enables it.
	/// </summary>
	void DeletePalette() {
		slider.touch.SetEnabled(false);
		slider.list[(int)PaletteSlider.OBJS.BG].gameObject.SetActive(false);

		foreach(ButtonObject palette in palettes) {
			Destroy(palette.gameObject);
		}
		palettes.Clear();
	}

	/// <summary>
	/// Commits every part's preview and sends the colours in part order, so the list index equals
	/// the part index.
	/// </summary>
	public void OnColorSet() {
		List<Color> color = new List<Color>();
		for(int i = 0; i < bt_parts.parts_max; i++) {
			parts_color[i].setting = parts_color[i].select;
			color.Add(palette_colors[(int)m.data.main_place][i][parts_color[i].setting]);
		}

		if((int)m.data.main_place == 0) {
			m.data.SetWagonColor(color);
		} else {
			m.data.SetVillaColor(color);
		}
	}

	/// <summary>
	/// Only the current part has palette buttons, so only its highlight is swapped; the Count check
	/// covers the Wagon state, where the palettes are deleted.
	/// </summary>
	public void OnColorCancel() {
		for(int i = 0; i < bt_parts.parts_max; i++) {
			m.ChangeColor(i, palette_colors[(int)m.data.main_place][i][parts_color[i].setting]);
			if((int)bt_parts.select == i && palettes.Count > 0) {
				// 現在選択しているパレットを未選択に
				palettes[parts_color[i].select].Convex();

				// 保存されていたパレットを選択しているように
				palettes[parts_color[i].setting].Depression();
			}
			parts_color[i].select = parts_color[i].setting;
		}
	}

	// パレットを選択
	public void OnSelectPalette(ButtonObject button) {
		// Taps are ignored while sliding or easing back, so ending a drag over a button does not
		// also select it.
		if(slider.state == PaletteSlider.State.Newtral) {
			palettes[parts_color[(int)bt_parts.select].select].Convex();
			palettes[parts_color[(int)bt_parts.select].select].DefaultBgColor();

			parts_color[(int)bt_parts.select].select = button.id;
			button.Convex();
			button.Depression();
			button.SetBgColor(Color.white);

			// Only previews the colour; nothing is saved until OnColorSet.
			m.ChangeColor((int)bt_parts.select, palette_colors[(int)m.data.main_place][(int)bt_parts.select][parts_color[(int)bt_parts.select].select]);
		}
	}

	/// <summary>
	/// Toggles between states: from Paint it opens the full parts panel, and from Wagon the tapped
	/// icon's id becomes the part whose palette is built.
	/// </summary>
	public void OnSelectWagon(ButtonObject button) {
		if(state == State.Paint) {
			DeletePalette();
			bt_parts.SetPanel();
			state = State.Wagon;
		} else {
			// icon
			bt_parts.SetIcon((ColorObject.Type)button.id);

			// palette
			CreatePalette();

			state = State.Paint;
		}
	}

	public void OnPaletteDragStart(TouchEvent touch) {
		if(slider.state == PaletteSlider.State.Newtral) {
			slider.drag_touch = touch;
			slider.state = PaletteSlider.State.Slide;
			// Converts the screen touch into slider-local space, the same space as the CONTENTS
			// localPosition.
			Vector2 pos = slider.list[(int)PaletteSlider.OBJS.SLIDER].InverseTransformPoint(touch.param.pos);
			offset = new Vector2(pos.x - slider.list[(int)PaletteSlider.OBJS.CONTENTS].localPosition.x, pos.y - slider.list[(int)PaletteSlider.OBJS.CONTENTS].localPosition.y);
		}
	}

	/// <summary>
	/// Only the touch that started the drag moves the row, and only along x; once the row passes a
	/// limit by more than WIDTH it is clamped and Revise is set, so further Drag calls stop
	/// matching Slide.
	/// </summary>
	public void OnPaletteDrag(TouchEvent touch) {
		if(slider.state == PaletteSlider.State.Slide && slider.drag_touch == touch) {
			Vector2 pos = slider.list[(int)PaletteSlider.OBJS.SLIDER].InverseTransformPoint(touch.param.pos);
			Vector2 target_pos = new Vector2(pos.x - offset.x, slider.list[(int)PaletteSlider.OBJS.CONTENTS].localPosition.y);
			if(IsOverRight(target_pos, WIDTH)) {
				SetRevise();
				// E.g. with init x 0, a drag to 0.4 is clamped to 0.27 and the row then eases back
				// to 0.
				target_pos.x = slider.init_contents_pos.x + WIDTH;
			} else if(IsOverLeft(target_pos, WIDTH)) {
				SetRevise(GetLeftLimitOffset());
				target_pos.x = slider.init_contents_pos.x - (GetLeftLimitOffset()+WIDTH);
			}
			Utils.SetPosition(slider.list[(int)PaletteSlider.OBJS.CONTENTS], target_pos);
		}
	}

	/// <summary>
	/// At release any overshoot, even without the WIDTH margin, triggers the snap-back; otherwise
	/// the slider returns to Newtral.
	/// </summary>
	public void OnPaletteDragEnd(TouchEvent touch) {
		if(slider.state == PaletteSlider.State.Slide && slider.drag_touch == touch) {
			if(IsOverRight(slider.list[(int)PaletteSlider.OBJS.CONTENTS].localPosition)) {
				SetRevise();
			} else if(IsOverLeft(slider.list[(int)PaletteSlider.OBJS.CONTENTS].localPosition)) {
				SetRevise(GetLeftLimitOffset());
			} else {
				slider.state = PaletteSlider.State.Newtral;
			}
		}
	}

	/// <summary>
	/// True when the row has moved right of its start by more than margin.
	/// </summary>
	bool IsOverRight(Vector2 pos, float margin = 0) {
		return slider.init_contents_pos.x + margin < pos.x;
	}

	/// <summary>
	/// True when the row has scrolled left beyond its farthest allowed point plus margin.
	/// </summary>
	bool IsOverLeft(Vector2 pos, float margin = 0) {
		return slider.init_contents_pos.x - (GetLeftLimitOffset()+margin) > pos.x;
	}

	/// <summary>
	/// An offset of 0 returns to the start position; GetLeftLimitOffset returns to the farthest
	/// left scroll.
	/// </summary>
	void SetRevise(float offset = 0) {
		revise_pos = new Vector2(slider.init_contents_pos.x - offset, slider.init_contents_pos.y);
		slider.state = PaletteSlider.State.Revise;
	}

	/// <summary>
	/// How far the last button lies past the right marker, clamped at 0 when all fit; e.g. last x
	/// 1.23 and LIMIT_RIGHT 1.0 give 0.23. Needs at least one palette.
	/// </summary>
	float GetLeftLimitOffset() {
		float offset = palettes[palettes.Count-1].transform.localPosition.x - slider.LIMIT_RIGHT;
		return offset < 0 ? 0 : offset;
	}

	/// <summary>
	/// Steps at most speed per call and reports arrival within 0.01.
	/// </summary>
	bool MoveTowards(Transform trans, Vector2 pos, float speed) {
		Utils.SetPosition(trans, Vector2.MoveTowards(trans.localPosition, pos, speed));
		return Vector2.Distance(trans.localPosition, pos) <= 0.01f;
	}

	/// <summary>
	/// Each frame in Revise moves the row toward revise_pos and returns to Newtral on arrival.
	/// </summary>
	void Update() {
		if(slider.state == PaletteSlider.State.Revise) {
			if(MoveTowards(slider.list[(int)PaletteSlider.OBJS.CONTENTS], revise_pos, EFFECT_SPEED)) {
				slider.state = PaletteSlider.State.Newtral;
			}
		}
	}
}
