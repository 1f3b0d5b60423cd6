/*
 * Drives the furniture-editing mode. Init caches the single controller in a static field, wires
 * the arrow, set, rotate, put-back and back buttons, hides the normal HUD and sets furniture
 * depth. FinishControl undoes this. Selecting a piece goes through Regist and _Regist, which
 * snapshot its starting layout in InitialInfo and build the placement-area and spot overlays.
 * _Release clears the selection, resets the buttons and tears the overlays down. The button
 * handlers edit the selected piece and rebuild it from that snapshot when needed. Most static
 * helpers go through the cached instance, so they only work between Init and FinishControl.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Define;

public class FurnitureController : MonoBehaviour
{
	Manager m;
	Data data;

	//唯一のインスタンスのキャッシュ
	static FurnitureController instance = null;

	/// <summary>
	/// Bit values, so several facing directions can be OR-ed into one mask; Down|Left gives 3.
	/// </summary>
	[Flags]
	public enum ExistDirFlag
	{
		Down = 1,
		Left = 2,
		Up = 4,
		Right = 8,
	}

	//編集するM_Furniture
	public Furniture furniture;

	/// <summary>
	/// One arrow button per direction, filled in Init by casting the indices 0 to 3 to Entity.Dir.
	/// </summary>
	ButtonObject[] b_moves = new ButtonObject[4];
	ButtonObject b_set;
	ButtonObject b_reset;
	ButtonObject b_rotate;
	ButtonObject b_put_back;
	ButtonObject b_back;
	ButtonObject b_move;
	ButtonObject b_paint;
	Animation anim;
	public enum ControllerPos
	{
		Top,
		Bottom,
	}
	/// <summary>
	/// Which edge of the UI the controller sits at; SetControllerPos flips this value and reparents
	/// the object to match.
	/// </summary>
	ControllerPos controller_pos = ControllerPos.Bottom;
	
	/// <summary>
	/// Spot overlays hold one area each; store overlays use slots 0 to 2, and the beach slot is
	/// used only at the harbor.
	/// </summary>
	const int SPOT_MAX = 1;
	const int SPOT_AREA = 0;
	const int STORE_MAX = 3;
    const int STORE_WAGON = 0;
    const int STORE_OUTSIDE = 1;
    const int STORE_BEACH = 2;
	public Effective effect_area;

	/// <summary>
	/// exist_dir_listと対になっているlist
	/// </summary>
	static readonly List<Entity.Dir> rotate_list = new List<Entity.Dir>(new Entity.Dir[] { Entity.Dir.Down, Entity.Dir.Left, Entity.Dir.Up, Entity.Dir.Right });
    /// <summary>
    /// InitialInfo walks this list and rotate_list together by index to build exist_dir.
    /// </summary>
    static readonly List<ExistDirFlag> exist_dir_list = new List<ExistDirFlag>(new ExistDirFlag[] { ExistDirFlag.Down, ExistDirFlag.Left, ExistDirFlag.Up, ExistDirFlag.Right });
	public InitialInfo init_info;
	public List<SpotInfo> spots = new List<SpotInfo>();
	/// <summary>
	/// Hold state for the arrow that is pressed; it is null when no arrow is down, and then Update
	/// counts no time.
	/// </summary>
	KeepButton keep_moves = null;
	static readonly Color FixButtonIgnoreColor = new Color(0.98f, 0.7f, 0.2f);
	/// <summary>
	/// Lets IsMakeover report true before Init has cached an instance; Init clears it.
	/// </summary>
	static bool reserved_makeover = false;

	/// <summary>
	/// Rebuilt on every SortTouchObject call.
	/// </summary>
	public List<SortObject> sort_list = new List<SortObject>();
	/// <summary>
	/// Per-object z step while editing; SORT_OFF is the matching zero step.
	/// </summary>
	const float SORT_ON = -0.01f;
	const float SORT_OFF = 0;
	/// <summary>
	/// Territories changed by set or put-back; FinishControl calls SetValidAvailableArea on each
	/// one, and AddModifiedTerritory keeps each territory in the list once.
	/// </summary>
	public List<Territory> modified_territories = new List<Territory>();

    /// <summary>
    /// 生成時の初期化処理
    /// </summary>
    /// <param name="m">Manager</param>
    public void Init(Manager m)
    {
        //唯一のインスタンスをキャッシュする
        instance = this;
		reserved_makeover = false;

		this.m = m;
		anim = GetComponent<Animation>();
		Utils.Play(anim, anim.clip.name, 0, 0);
        //ボタンの登録&判定無効
        b_set		= SetButtonEnabled("icon_set", false);
        b_reset		= SetButtonEnabled("icon_reset", false);
        b_rotate	= SetButtonEnabled("icon_rotate", false);
		b_put_back	= SetButtonEnabled("icon_put_back", false);
		b_paint		= SetButtonEnabled("icon_paint", false);
		b_move		= SetButtonEnabled("b_move", true);
		b_back		= SetButtonEnabled("b_back", true);
		// btn and dir are copied into variables local to each pass, so each lambda keeps its own
		// arrow; capturing i would give every lambda the value left after the loop, 4.
		for (int i = 0; i < b_moves.Length; i++)
		{
			b_moves[i]	= SetButtonEnabled("icon_arrow_" + Converter.DirStr((Entity.Dir)i), false);
			ButtonObject btn = b_moves[i];
			Entity.Dir dir = (Entity.Dir)i;
			b_moves[i].AddDown(() => { OnMoveDown(btn, dir); });
			b_moves[i].AddMove(() => { OnMoveDepression(btn, dir); });
		}

		//その他
		SetButtonUnselected();
		//お金&人気度スタッフUIを見えなくする
		UI.SetCoinEnabled(false);
		UI.SetPopularEnabled(false);
		UI.SetCrepeCustomerEnabled(false);
		//エリアアイコン&ミッションアイコンを無効にする
		UI.SetAreaIconEnabled(false);
		UI.SetMissionIconEnabled(false);
		// Hidden here even though SetButtonUnselected styles it as enabled.
		b_paint.gameObject.SetActive(false);
		SortTouchObject(SORT_ON);

		Sound.PlayBgm(Field.Type.Jobs, true);

		ReleaseSpotAll();
	}

	public static void Reserved(bool reserved)
	{
		reserved_makeover = reserved;
	}

	public void FinishControl()
	{
        Sound.PlayBgm(Field.Type.Furniture, true);
		//エリアアイコン&ミッションアイコンを有効にする
		UI.SetMissionIconEnabled(true);
		UI.SetAreaIconEnabled(true);
		//お金&人気度スタッフUIを見えるようにする
		UI.SetCrepeCustomerEnabled(true);
		UI.SetPopularEnabled(true);
		UI.SetCoinEnabled(true);
		// A piece still selected on exit is resolved first: one taken from the inventory is handed
		// to OnPutBack, and any other is rebuilt at its starting layout by OnCancel.
		if (furniture != null)
        {
			if (init_info.from_depot)
			{
				OnPutBack();
			}
			else
			{
				OnCancel();
			}
        }
        // Cleared only after those calls, because _Release and RemoveEffect reach the controller
        // through instance.
        instance = null; //唯一のインスタンスをリリースしておく
		// With a step of 0, every sorted object gets the same z, -0.1.
		SortTouchObject(0);
		foreach (var t in modified_territories)
		{
			t.SetValidAvailableArea();
		}
    }

	/// <summary>
	/// 唯一のインスタンスが存在しているかどうかを返す
	/// </summary>
	/// <returns><c>true</c>, if furniture was existed, <c>false</c> otherwise.</returns>
	public static bool IsMakeover()
	{
		// The reserved flag counts as active editing even with no instance, until Init or
		// Reserved(false) clears it.
		if (reserved_makeover)
		{
			return true;
		}
		else
		{
			return instance != null;
		}
	}

	//----------------------------------------------------------------
	//Buttonに関してのメソッド
	//----------------------------------------------------------------
	ButtonObject SetButtonEnabled(string name, bool enabled)
	{
		// Child names are looked up in lower case; a missing child makes Find return null, and
		// GetComponent then throws.
		ButtonObject btn = transform.Find(name.ToLower()).GetComponent<ButtonObject>();
		btn.Init();
		btn.SetEnabled(enabled);
		return btn;
	}

	/// <summary>
	/// 未選択状態でボタンを設定する
	/// </summary>
	public static void SetButtonUnselected()
	{
		instance.SetFixEnabled(instance.b_set, false);
		instance.SetFixEnabled(instance.b_reset, false);
		instance.SetFixEnabled(instance.b_rotate, false);
		instance.SetFixEnabled(instance.b_put_back, false);
		// Paint is the only fix button left enabled when nothing is selected.
		instance.SetFixEnabled( instance.b_paint, true);
		instance.b_back.SetEnabled(true);
		instance.b_back.SetButtonColor(Color.white);
		foreach (ButtonObject btn in instance.b_moves)
		{
			instance.SetFixEnabled(btn, false);
		}
	}

	/// <summary>
	/// 選択状態でボタンを設定する
	/// ただしインベントリから配置する際はset_enableにtrue、put_back_enableにfalse
	/// インベントリにおいて再度アイテムを戻したいときはset_enableにfalse、put_back_enableにtrue
	/// それ以外の場合はどちらもfalse
	/// </summary>
	/// <param name="set_enable">If set to <c>true</c> set enable.</param>
	/// <param name="put_back_enable">If set to <c>true</c> put back enable.</param>
	public static void SetButtonSelected(bool set_enable, bool put_back_enable)
	{
		instance.SetFixEnabled( instance.b_set, set_enable);
		instance.SetFixEnabled( instance.b_reset, true);
		instance.SetFixEnabled( instance.b_rotate, true);
		instance.SetFixEnabled( instance.b_put_back, put_back_enable);
		instance.b_back.SetEnabled(true);
		instance.b_back.SetButtonColor(Color.white);
		foreach (ButtonObject btn in instance.b_moves)
		{
			instance.SetFixEnabled(btn, true);
		}
	}

	/// <summary>
	/// キャリー中はすべてを無効にする
	/// </summary>
	public static void SetButtonCarry()
	{
		// Unlike the other two presets, this one makes b_back fully transparent and leaves b_paint
		// as it was.
		instance.SetFixEnabled(instance.b_set, false);
		instance.SetFixEnabled(instance.b_reset, false);
		instance.SetFixEnabled(instance.b_rotate, false);
		instance.SetFixEnabled(instance.b_put_back, false);
		instance.b_back.SetEnabled(false);
		instance.b_back.SetButtonColor(new Color(1, 1, 1, 0));
		foreach (ButtonObject btn in instance.b_moves)
		{
			instance.SetFixEnabled(btn, false);
		}
	}

	/// <summary>
	/// Disabled buttons are drawn at 0.32 alpha, with the mark hidden and FixButtonIgnoreColor
	/// behind them; enabling sets all three colors back to white.
	/// </summary>
	void SetFixEnabled(ButtonObject button, bool enabled)
	{
		if (enabled)
		{
			button.SetButtonColor(Color.white);
			button.SetMarkColor(Color.white);
			button.SetBgColor(Color.white);
			button.SetEnabled(true);
		}
		else
		{
			button.SetButtonColor(new Color(1, 1, 1, 0.32f));
			button.SetMarkColor(new Color(1, 1, 1, 0));
			button.SetBgColor(FixButtonIgnoreColor);
			button.SetEnabled(false);
		}
	}
	//----------------------------------------------------------------

	// 家具&エリア上で表示されるオブジェのZ座標を調節する
	public void SortTouchObject(float pos_z)
	{
		//offはつけないと重なるので -0.1
		float off = pos_z - 0.1f;
		//Listをクリアしておく
		sort_list.Clear();
		// Only the bottom part of each piece is collected, and that part's parent transform is the
		// one that gets moved.
		foreach(Territory t in m.territories)
		{
			foreach(Furniture f in t.furnitures)
			{
				//家具の一番下のオブジェクトと比較してZ指定
				sort_list.Add(f.GetBottomParts());
			}
		}
		//リストを比較して最下部とするオブジェクトを決定
		sort_list.Sort(new Territory.yComper());
		//下から z を pos_z ずつ加算してZ指定
		foreach (SortObject obj in sort_list)
		{
			// With SORT_ON, the first object in sorted order gets z -0.11, the second -0.12 and
			// the third -0.13, so each later object sits 0.01 further toward negative z; local x
			// and y are kept.
			Transform parent = obj.transform.parent;
			Utils.SetPosition(parent, new Vector3(parent.localPosition.x, parent.localPosition.y, off));
			off += pos_z;
		}
	}

	//--------------------------------------------------------------------
	// Editor上で選択されている家具の参照関係
	//--------------------------------------------------------------------
	public static bool Regist(Furniture furniture)
	{
		// Returns false and changes nothing if another piece is already selected.
		if (instance._Regist(furniture))
		{
			SetFurnituresTouchEnabled(true);
			return true;
		}
		return false;
	}

	public static void Release(Furniture furniture)
	{
		instance._Release(furniture);
	}

	/// <summary>
	/// Takes the InitialInfo snapshot before any edit; OnRotate and OnCancel rebuild the piece from
	/// it. The overlays are built afterwards.
	/// </summary>
	bool _Regist(Furniture furniture, bool from_depot = false)
	{
		//もし他に選択中の家具がなければ、引数の家具を選択する
		if (this.furniture == null)
		{
			init_info = new InitialInfo(m, furniture, from_depot);
			this.furniture = furniture;
			CreateEffectiveStore();
			return true;
		}
		return false;
	}

	void _Release(Furniture furniture)
	{
		// A call for any piece other than the selected one is ignored.
		if (this.furniture == furniture)
		{
			SetButtonUnselected();
			this.furniture = null;
			init_info = null;
			RemoveEffect();
		}
	}

	/// <summary>
	/// 全ての家具のタッチ判定を設定する
	/// </summary>
	public static void SetFurnituresTouchEnabled(bool enable)
	{
		// Disabling turns off touch on every piece; enabling turns it on only for pieces whose
		// IsOpenSpot is true.
		foreach(Territory t in instance.m.territories)
		{
			foreach(Furniture f in t.furnitures)
			{
				if (!enable)
				{
					f.SetTouchEnabled(false);
				}
				else
				{
					f.SetTouchEnabled(f.IsOpenSpot());
				}
			}
		}
	}

	//--------------------------------------------------------------------
	// スポット＆エフェクト
	//--------------------------------------------------------------------
	void ReleaseSpotAll()
	{
        // Called from Init after instance is assigned, so instance.m is this controller's m.
        foreach (Territory t in instance.m.territories)
		{
			foreach(Furniture f in t.furnitures)
			{
				f.ReleaseSpotAll();
			}
		}
	}

	[Serializable]
	public class Areas
	{
		public Transform parent;
		public Renderer[] ren;
		public SpriteRenderer[] sr;
		public Territory territory;

		//--------------------------------------------------------------------
		// エリアの自動登録
		//--------------------------------------------------------------------
		public Areas(Transform parent, Territory territory)
		{
			this.parent = parent;
			this.territory = territory;
			ren = parent.GetComponentsInChildren<Renderer>();
			sr = parent.GetComponentsInChildren<SpriteRenderer>();
			foreach(Renderer obj in ren)
			{
				territory.AddBg(obj);
			}
		}

		public void Destroy()
		{
			if (territory != null)
			{
				foreach(Renderer obj in ren)
				{
					territory.RemoveBg(obj);
				}
			}
			parent = null;
			territory = null;
			ren = null;
			sr = null;
		}
	}

	[Serializable]
	public class Effective
	{
		public GameObject obj;
		public Areas[] areas;

		public Effective(GameObject obj, string name, int area_max)
		{
			this.obj = obj;
			this.obj.name = name;
			areas = new Areas[area_max];
		}

		public void Destroy()
		{
			foreach(Areas a in areas)
			{
				a.Destroy();
			}
			UnityEngine.Object.Destroy(obj);
		}
	}

	/// <summary>
	/// Outline over one spot region; building it switches the region's collider on, and Destroy
	/// switches it back off.
	/// </summary>
	[Serializable]
    public class SpotInfo
    {
        public GameObject obj;
        public RegionUpper region;
        public Effective effect;

        public SpotInfo(RegionUpper region, GameObject obj, string name, int area_max, Territory territory)
        {
            this.obj = obj;
            this.region = region;
            this.region.SetEnabled(true);
            this.effect = new Effective(this.obj, name, area_max);
            this.effect.areas[0] = new Areas(this.obj.transform, territory);
            // Needs at least two SpriteRenderers under obj. The second is 0.02 smaller on both
            // axes, so a 1 by 0.5 collider gives sizes of 1 by 0.5 and 0.98 by 0.48. obj is then
            // moved by half the collider size from the region's local position, e.g. region (1, 2)
            // with size (0.4, 0.6) gives (0.8, 1.7).
            this.effect.areas[0].sr[0].size = new Vector2(region.collider.size.x, region.collider.size.y);
            this.effect.areas[0].sr[1].size = new Vector2(region.collider.size.x - 0.02f, region.collider.size.y - 0.02f);
            //領域を指定
            Utils.SetPosition(obj.transform, new Vector2(region.transform.localPosition.x - region.collider.size.x / 2, region.transform.localPosition.y - region.collider.size.y / 2));
        }

        public void Destroy()
        {
            this.effect.Destroy();
            this.effect = null;
            this.region.SetEnabled(false);
            this.region = null;
			UnityEngine.Object.Destroy(obj);
        }
    }

	/// <summary>
	/// Snapshot of the selected piece taken at selection time, before any move or rotation.
	/// </summary>
	[Serializable]
	public class InitialInfo
	{
		//レイアウト情報（uniqueID以外は変化しない）
		public Data.LayoutInfo layout;

		//所属しているスポット
		public Furniture.Spot spot;

		//インベントリから持っていくかどうか
		public bool from_depot;

		//作っている家具に存在するDir情報
		[Utils.EnumFlags]
		public ExistDirFlag exist_dir;

		public InitialInfo(Manager m, Furniture furniture, bool from_depot)
		{
			layout = new Data.LayoutInfo(furniture.unique_id, furniture.type, furniture.id, furniture.dir, furniture.transform.localPosition, furniture.territory.id, furniture.reference_unique_id);
			spot = furniture.GetStaySpot();
			this.from_depot = from_depot;
			// exist_dir collects the flag of every direction that has data; data for Down and Left
			// only gives Down|Left.
			for (int i = 0; i < rotate_list.Count; i++)
			{
				if (Furniture.ExistDirData(layout.type, layout.id, rotate_list[i]))
				{
					exist_dir |= exist_dir_list[i];
				}
			}
		}
	}

	/// <summary>
	/// 配置可能エリアのエフェクトを生成する
	/// </summary>
	public static void CreateEffectiveStore()
	{
		// Facility play uses the area's store prefab and other play uses the villa prefab. Only a
		// facility at HARBOR gets the third, beach slot, so area_max is 3 there and 2 elsewhere.
		GameObject prefab = (instance.m.data.main_place == Data.MainPlace.Facility) ? PrefabData.GetEffectiveStore(instance.m.area) : PrefabData.GetEffectiveVilla();
		int area_max = (instance.m.data.main_place == Data.MainPlace.Facility && instance.m.data.main_area == Data.AreaData.eArea.HARBOR) ? STORE_MAX : STORE_MAX - 1;
		instance.effect_area = new Effective(Instantiate(prefab, instance.m.transform), prefab.name, area_max);
		if (instance.m.data.main_place == Data.MainPlace.Facility)
		{
			// Slot indices must match their territories: wagon 0, outside 1, beach 2. The villa
			// fills slot 0 with the house and slot 1 with the front.
			instance.effect_area.areas[STORE_WAGON] = new Areas(instance.effect_area.obj.transform.Find("wagon"), instance.m.GetTerritory(Territory.Type.Wagon));
			instance.effect_area.areas[STORE_OUTSIDE] = new Areas(instance.effect_area.obj.transform.Find("outside"), instance.m.GetTerritory(Territory.Type.Outside));
			if (instance.m.data.main_area == Data.AreaData.eArea.HARBOR)
			{
				instance.effect_area.areas[STORE_BEACH] = new Areas(instance.effect_area.obj.transform.Find("beach"), instance.m.GetTerritory(Territory.Type.Beach));
			}
		}
		else
		{
			instance.effect_area.areas[0] = new Areas(instance.effect_area.obj.transform.Find("house"), instance.m.GetTerritory(Territory.Type.VillaHouse));
			instance.effect_area.areas[1] = new Areas(instance.effect_area.obj.transform.Find("velandah"), instance.m.GetTerritory(Territory.Type.VillaHouseFront));
		}
		instance.CreateSpotEffect();
		// Alpha is set once for the current zone, and the callbacks registered below apply it
		// again on each later zone change.
		DateManager.TimeZone zone = DateManager.GetTimeZone();
		if (zone == DateManager.TimeZone.Evening || zone == DateManager.TimeZone.Night)
		{
			ChangeEffectInDark();
		}
		else
		{
			ChangeEffectInBright();
		}
		DateManager.Add(DateManager.TimeZone.Morning, ChangeEffectInDark);
		DateManager.Add(DateManager.TimeZone.Daytime, ChangeEffectInBright);
		DateManager.Add(DateManager.TimeZone.Evening, ChangeEffectInDark);
		DateManager.Add(DateManager.TimeZone.Night, ChangeEffectInDark);
	}

	/// <summary>
	/// 配置可能エリアのエフェクトを削除する
	/// </summary>
	public static void RemoveEffect()
	{
		// Unregisters the same four zone and method pairs that CreateEffectiveStore added, before
		// the overlays are destroyed.
		DateManager.Remove(DateManager.TimeZone.Morning, ChangeEffectInDark);
		DateManager.Remove(DateManager.TimeZone.Daytime, ChangeEffectInBright);
		DateManager.Remove(DateManager.TimeZone.Evening, ChangeEffectInDark);
		DateManager.Remove(DateManager.TimeZone.Night, ChangeEffectInDark);
		instance.RemoveSpotEffect();
		if (instance.effect_area != null)
		{
			instance.effect_area.Destroy();
			instance.effect_area = null;
		}
	}

	/// <summary>
	/// Dark mode (transparent true) lowers alpha to 0.25 on store sprites whose name contains
	/// "dot_" and to 0.4 on spot sprites named exactly "dot". Bright mode sets both to 0.65. Only
	/// alpha changes.
	/// </summary>
	public void ChangeEffectTransparent(bool transparent)
	{
		if (effect_area != null)
		{
			foreach (Areas area in effect_area.areas)
			{
				foreach (SpriteRenderer sr in area.sr)
				{
					if (sr.transform.name.Contains("dot_"))
					{
						sr.color = Utils.Alpha(sr.color, transparent ? 0.25f : 0.65f);
					}
				}
			}
		}
		foreach (SpotInfo spot in spots)
		{
			foreach (Areas area in spot.effect.areas)
			{
				foreach (SpriteRenderer sr in area.sr)
				{
					if (sr.transform.name == "dot")
					{
						sr.color = Utils.Alpha(sr.color, transparent ? 0.4f : 0.65f);
					}
				}
			}
		}
	}

	public static void ChangeEffectInBright()
	{
		instance.ChangeEffectTransparent(false);
	}

	public static void ChangeEffectInDark()
	{
		instance.ChangeEffectTransparent(true);
	}

	public void CreateSpotEffect()
	{
		// Every RegionUpper under the manager that has a BoxCollider2D gets an outline, except
		// regions of the selected piece itself. A region whose entity is not a Furniture never
		// matches the selected piece, so it is included.
		RegionUpper[] regions = m.transform.GetComponentsInChildren<RegionUpper>();
		foreach (RegionUpper region in regions)
		{
			if (region.transform.GetComponent<BoxCollider2D>() != null && (region.entity as Furniture) != furniture)
			{
				GameObject prefab = PrefabData.GetEffectiveLine();
				spots.Add(new SpotInfo(region, Instantiate(prefab, region.entity.transform), prefab.name, SPOT_MAX, m.GetTerritory(Territory.Type.MakeoverSpot)));
			}
		}
	}

	/// <summary>
	/// Each Destroy also disables its region's collider. Clearing the list lets a later
	/// CreateSpotEffect start fresh.
	/// </summary>
	public void RemoveSpotEffect()
	{
		if (spots != null)
		{
			foreach (SpotInfo spot in spots)
			{
				spot.Destroy();
			}
			spots.Clear();
		}
	}

	//--------------------------------------------------------------------
	// ボタンに対するメソッド
	//--------------------------------------------------------------------
	//設置
	public void OnSetting()
	{
		// Does nothing unless the piece can be placed where it is.
		if (furniture.IsAvailableSetting())
		{
			furniture.SetSelectMode(false);
			furniture.RemoveCursor();
			// Saves the layout; a piece from the inventory also uses up one stock item and reports
			// mission progress.
			m.data.RegistFurnitureLayoutData(furniture);
			if (init_info.from_depot)
			{
				m.data.furniture_stock.DelStock(furniture.type, furniture.id, 1);
				Tutorial.SetMissionAchieved(Data.MissionData.CategoryType.Furniture, 2);
			}
			AddModifiedTerritory(furniture.territory);
			furniture.SelectMaterial();
			// _Release drops the selection and the overlays, and then depth and touch are restored
			// for all pieces.
			_Release(furniture);
			SortTouchObject(SORT_ON);
			Sound.PlaySe(Sound.SeType.Impact);
			SetFurnituresTouchEnabled(true);
		}
	}

	//回転
	Entity.Dir NextDir()
	{
		// Looked up by (int)dir, so this table follows the Entity.Dir values, not rotate_list's
		// order.
		ExistDirFlag[] flags = new ExistDirFlag[]{ ExistDirFlag.Down, ExistDirFlag.Up, ExistDirFlag.Left, ExistDirFlag.Right, };
		int index = rotate_list.IndexOf(furniture.dir);
		index += 1;
		// Tries the next four rotate_list entries, wrapping at the end and finishing on the
		// current direction: from index 1 it checks 2, 3, 0, then 1. It returns the first entry
		// with data, or None. A direction not in the list gives IndexOf -1, so the search starts
		// at index 0.
		for (int i = 0; i < 4; i++, index++)
		{
			index = index == rotate_list.Count ? 0 : index;
			Entity.Dir dir = rotate_list[index];
			if (Utils.HasFlag(init_info.exist_dir, flags[(int)dir]))
			{
				return dir;
			}
		}
		return Entity.Dir.None;
	}

	public void OnRotate()
	{
		// The selected piece is destroyed and created anew from the snapshot's type, id, territory
		// and ids, facing the new direction and placed 0.05 below its current local position (y 2
		// becomes 1.95).
		Entity.Dir next_dir = NextDir();
		Entity.Dir pre_dir = next_dir;
		Vector2 make_pos = furniture.transform.localPosition;
		float hosei = 0.05f;
		make_pos.y -= hosei;

		// Checked before Destroy, so the rebuilt piece can take over the required slot.
		bool requisite = m.RequiredFurniture(furniture.type) == furniture;
		furniture.Destroy();

        furniture = Furniture.Create(m, init_info.layout.type, init_info.layout.id, pre_dir, make_pos, init_info.layout.territory_id, init_info.layout.unique_id, init_info.layout.reference_unique_id, false);
        if (requisite)
            m.SetRequiredFurniture(furniture);

        //回転した家具を再配置
		furniture.dir = next_dir;
        if (pre_dir == Entity.Dir.Left && next_dir == Entity.Dir.Right)
        {
            furniture.transform.localScale = new Vector2(-furniture.transform.localScale.x, furniture.transform.localScale.y);
        }

		furniture.SetTouchEnabled(true);
		// Puts the piece back into the spot it was in when it was selected.
		if (init_info.spot != null)
			furniture.PutSpot(init_info.spot);
		furniture.SetSelectMode(true);
		furniture.SetCursor();

		// Set is enabled only where the marker reports a free place; put back is enabled only if
		// the stock can take one more.
		SetButtonSelected(furniture.region_marker.IsAvailable(), m.data.furniture_stock.IsPossibleAdd(furniture.type, furniture.id, 1));
	}

	//スポット移動
	public void OnMove(Entity.Dir dir)
	{
		// Needs OnMoveDown to have set keep_moves. On release, one step is made only if the hold
		// did not already move, and then the hold state is cleared.
		if (furniture != null)
		{
			if (!keep_moves.move) furniture.OnMove(dir);
			keep_moves = null;
		}
	}

	public void OnMoveDown(ButtonObject btn, Entity.Dir dir)
	{
		// Starts the hold timer that Update advances and OnMoveDepression reads.
		keep_moves = new KeepButton(btn, dir);
	}

	/// <summary>
	/// The first repeat waits INIT_CHECK_TIME and each later one waits DEFAULT_CHECK_TIME, so a 0.5
	/// s hold steps at about 0.3, 0.4 and 0.5 s.
	/// </summary>
	[Serializable]
	public class KeepButton
	{
		public const float INIT_CHECK_TIME = 0.3f;
		public const float DEFAULT_CHECK_TIME = 0.1f;
		public float CHECK_TIME;
		public ButtonObject btn;
		public float time;
		public bool move;
		public Entity.Dir dir = Entity.Dir.None;

		public KeepButton(ButtonObject btn, Entity.Dir dir)
		{
			this.btn = btn;
			this.dir = dir;
			time = 0;
			CHECK_TIME = INIT_CHECK_TIME;
			move = false;
		}

		public void ResetTimer()
		{
			CHECK_TIME = DEFAULT_CHECK_TIME;
			time = 0;
		}
	}

	public void OnMoveDepression(ButtonObject btn, Entity.Dir dir)
	{
		// Needs keep_moves from OnMoveDown; each step resets the timer to the shorter interval.
		if (furniture != null && keep_moves.time >= keep_moves.CHECK_TIME)
		{
			furniture.OnMove(dir);
			keep_moves.ResetTimer();
		}
	}

	public void OnPutBack()
	{
		if (furniture != null)
		{
			// Allowed only if the territory finds a replacement for this type. Otherwise it plays
			// a beep, shows a deny popup and plays the DenyButtonObject animation on the button.
			if (furniture.territory.SearchReplacementFurniture(furniture.type) != null)
			{
				Sound.PlaySe(Sound.SeType.Confirm2);
				// A piece already in the layout goes back to stock and loses its saved layout. An
				// inventory piece skips this, because only OnSetting deducts stock.
				if(!init_info.from_depot)
				{
                	m.data.furniture_stock.AddStock(furniture.type, furniture.id);
					m.data.RemoveFurnitureLayoutData(furniture.unique_id);
				}
				AddModifiedTerritory(furniture.prev_territory);
				// Kept in tmp because _Release nulls the field before the object is destroyed.
				var tmp = furniture;
				_Release(furniture);
				tmp.Destroy();
			}
			else //設置できない場合はアラート
			{
				Sound.PlaySe(Sound.SeType.Beep);
				new Common.DenyFurniture(furniture.type, b_put_back.transform, 1f);
				b_put_back.SetAnimation("DenyButtonObject", 1f, 0f);
			}
		}
	}

	void AddModifiedTerritory(Territory territory)
	{
		// Compared with ==, so each territory is stored once.
		if (modified_territories.FindIndex((Territory a) => a == territory) == -1)
		{
			modified_territories.Add(territory);
		}
	}

	public void OnCancel()
	{
		if(furniture != null)
		{
			// Read before Destroy, while the old object is still registered as required.
			bool requisite = m.RequiredFurniture(furniture.type) == furniture;
        	furniture.Destroy();
			// An inventory piece is rebuilt at its snapshot position without the unique ids and
			// stays selected, with its buttons refreshed.
			if (init_info.from_depot)
			{
				// Create家具のインベントリ＞領域生成バージョン
				furniture = Furniture.Create(m, init_info.layout.type, init_info.layout.id, init_info.layout.dir, init_info.layout.pos, init_info.layout.territory_id, false);
				furniture.RemoveCursor();
				furniture.SetTouchEnabled(true);
				furniture.SetSelectMode(true);
				SetButtonSelected(furniture.region_marker.IsAvailable(), m.data.furniture_stock.IsPossibleAdd(furniture.type, furniture.id, 1));
			}
			else
			{
				// A piece that was in a spot returns to the spot entity's territory, and any other
				// piece to its recorded territory. It is then rebuilt with its ids, put back in
				// the spot and released.
				int territory_id = (init_info.spot == null) ? init_info.layout.territory_id : init_info.spot.region.entity.territory.id;
        		furniture = Furniture.Create(m, init_info.layout.type, init_info.layout.id, init_info.layout.dir, init_info.layout.pos, territory_id, init_info.layout.unique_id, init_info.layout.reference_unique_id, false);
				furniture.RemoveCursor();
				if (requisite)
					m.SetRequiredFurniture(furniture);
				furniture.SetTouchEnabled(true);
				if (init_info.spot != null)
					furniture.PutSpot(init_info.spot);
				furniture.SetSelectMode(true);
				furniture.SetSelectMode(false);
				furniture.SelectMaterial();
				_Release(furniture);
				SortTouchObject(SORT_ON);
			}
		}
	}

	public void CreateSelectFurniture(Furniture.Type type, int id)
	{
		// New inventory pieces start at (0, -1) in the Wagon territory at a facility, or in
		// VillaHouse at the villa, facing the parts' ui_dir.
		Territory.Type tType = (m.data.main_place == Data.MainPlace.Facility) ? Territory.Type.Wagon : Territory.Type.VillaHouse;
		int territory_id = m.GetTerritory(tType).id;
		Vector2 pos = new Vector2(0, -1);
		FurnitureData.PartsData part = FurnitureData.GetPartsData(type, id);
        Furniture furniture = Furniture.Create(m, type, id, part.ui_dir, pos, territory_id, false);
		furniture.SetCursor();
		// from_depot true marks the piece as coming from the inventory; registration succeeds only
		// when nothing else is selected.
		_Regist(furniture, true);
		furniture.SetTouchEnabled(true);
		furniture.SetSelectMode(true);
		SetButtonSelected(furniture.region_marker.IsAvailable(), m.data.furniture_stock.IsPossibleAdd(furniture.type, furniture.id, 1));
	}

    void Update()
    {
		// Hold time runs only while an arrow is down.
		if (keep_moves != null)
        	keep_moves.time += Time.deltaTime;
	}

	public static void SetControllerPos()
	{
		// Toggles between the two positions, and does nothing outside editing mode.
		if (instance != null)
		{
			if (instance.controller_pos == ControllerPos.Bottom)
			{
				instance.controller_pos = ControllerPos.Top;
				instance.transform.SetParent(UI.GetUITopC());
				Utils.SetPosition(instance.transform, new Vector2(-0.9f, -0.73f));

				Utils.Play(instance.anim, instance.anim.clip.name, 0, 1);
			}
			else
			{
				instance.controller_pos = ControllerPos.Bottom;
				instance.transform.SetParent(UI.GetUIBottomRoot().transform);
				Utils.SetPosition(instance.transform, Vector2.zero);
				Utils.Play(instance.anim, instance.anim.clip.name, 0, 0);
			}
		}
	}
}
