/*
 * Runs a dress-up screen where the main dog or a visiting part-timer enters a room, previews one
 * of three reserved outfits on a mannequin, and then either saves the previewed outfit into that
 * reserved slot or puts it on. Init creates the main dog, and Post wires up the tabs, area marks,
 * part-timer spawn rects, hanger buttons and detail box, then loads the countryside area. A hanger
 * press goes through ShowClothesSet to build the mannequin. PushedSave or PushedDressup then set a
 * flag, and FixClothesSet commits according to that flag. Most methods read the shared current dog
 * and reserved slot index, so the detail buttons rely on ShowClothesSet having run first.
 */
using System.Collections.Generic;
using UnityEngine;

public class FieldDressupDog : Field {
	// button, etc...
	private ButtonObject[] tabs = new ButtonObject[5];
	private List<TerritoryRect> territory_rects = new List<TerritoryRect>();

	/// <summary>
	/// Marks found as mark_0 and mark_1 in the background; both show the current area's icon and
	/// are removed in Close.
	/// </summary>
	private FixUI.FixPos[] fix_pos_objs = new FixUI.FixPos[ 2];
	private SpriteRenderer[] marks = new SpriteRenderer[ 2];

	private FieldDressup dressup;
	/// <summary>
	/// The dog currently in the dressing room, or null. Nearly every clothes-set method reads
	/// current.id.
	/// </summary>
	private CharacterDressup current;
	private ButtonObject current_tab;

	// detail
	public class StockContents
	{
		public GameObject root;
		public SpriteRenderer mark;
		public CustomText text;
		public SpriteRenderer bg;

		public StockContents( GameObject obj)
		{
			root = obj;
			mark = obj.transform.Find( "mark").GetComponent<SpriteRenderer>();
			bg = obj.transform.Find( "bg").GetComponent<SpriteRenderer>();
			text = obj.transform.Find( "text").GetComponent<CustomText>();
			text.Init();
		}

		/// <summary>
		/// A positive count uses the normal UI material, and zero or less uses a red outline to
		/// flag an empty stock; both cases restore full alpha.
		/// </summary>
		public void Show( int count)
		{
			if( count > 0) {
				MaterialData.SetMaterial( MaterialData.Type.UI, mark);
			} else { 
				MaterialData.SetMaterial( MaterialData.Type.UIOutlineRed, mark);
			}
			mark.color = Utils.Alpha( mark.color, 1.0f);
			bg.color = Utils.Alpha( bg.color, 1.0f);
			text.SetText( FieldMakeover.GetStockCountStr( count));
		}

		/// <summary>
		/// Used for clothing types the set leaves empty (value -1): it dims the mark and background
		/// to 0.2 alpha and clears the text.
		/// </summary>
		public void Hide()
		{
			MaterialData.SetMaterial( MaterialData.Type.UI, mark);
			mark.color = Utils.Alpha( mark.color, 0.2f);
			bg.color = Utils.Alpha( bg.color, 0.2f);
			text.SetText( string.Empty);
		}

		public void SetEnabled( bool enabled)
		{
			root.SetActive( enabled);
		}
	}

	public class ClothesSet {
		public GameObject root;
		public Field.BoxDetail box_detail;
		public Field.Product product;
		/// <summary>
		/// Index into the current dog's reserved_clothes for the slot on display, set by SetProduct
		/// from the hanger button's id.
		/// </summary>
		public int reserved_id;
		public ButtonObject b_stock;
		public ButtonObject b_dressup;
		public ButtonObject b_ok;
		/// <summary>
		/// The outfit on the mannequin: the reserved set after ShowClothesSet, or the worn clothes
		/// after PushedSave.
		/// </summary>
		public Clothes.Set mannequin_clothes;
		public ButtonObject[] hangers = new ButtonObject[3];
		public StockContents[] stock_contents = new StockContents[3];

		public const float Alpha = 0.3f;
	}
	private ClothesSet clothes_set = new ClothesSet();
	/// <summary>
	/// True after PushedDressup and false after PushedSave. FixClothesSet uses it to choose between
	/// dressing and saving, and HideClothesSet uses it to undo a preview.
	/// </summary>
	private bool dressup_clothes_set;

	public FieldDressupDog() {
	}

	/// <summary>
	/// The main dog comes from data.main_id and is given its stored head, tops and bottoms before
	/// the graphics refresh.
	/// </summary>
	public override void Init( Manager m)
	{
		base.SetProperty( m);
		
		base.OpenFrame();
		base.SetTerritory();
		base.state = Field.State.Open;

		// main dog
		main_dog = CharacterDressup.CreateDressup( this, Character.Type.Dog, data.main_id);

		main_dog.AddClothesHead( data.worker[ main_dog.id].clothes.head);
		main_dog.AddClothesTops( data.worker[ main_dog.id].clothes.tops);
		main_dog.AddClothesBottoms( data.worker[ main_dog.id].clothes.bottoms);
		main_dog.SetGraphics();
		main_dog.FieldCookingMask();
	}

	/// <summary>
	/// Order matters here: the marks must exist before ChangeArea sets their sprites,
	/// territory_rects must be sorted before AddParttime reads index 0, and InitClothesSet must run
	/// before InitBoxDetail, which searches under clothes_set.root.
	/// </summary>
	protected override void Post()
	{
		main_dog.SetTerritory( GetDefaultTerritory());
		(main_dog as CharacterDressup).SetFixedPos();
		SetCurrent( main_dog as CharacterDressup);

		InitTabs();

		// background
		Transform territory_back_tr = GetTerritory( Territory.Type.Background).GetBg().transform;
		for( int i = 0; i < fix_pos_objs.Length; ++i) {
			fix_pos_objs[ i] = SetFixUI( i, territory_back_tr.Find( "mark_" + i).gameObject);
			marks[ i] = fix_pos_objs[ i].obj.transform.Find( "icon").GetComponent<SpriteRenderer>();
		}

		// parttimers
		territory_rects = GetTerritory( Territory.Type.FieldOutside).GetTerritoryInside();
		// Sorting ascending by id puts the lowest-id rect at index 0, which is where every
		// part-timer first appears.
		territory_rects.Sort( delegate( TerritoryRect a, TerritoryRect b){ return a.id - b.id; });

		// Loading this area also sets current_tab to tabs[(int)COUNTRYSIDE].
		ChangeArea( Data.AreaData.eArea.COUNTRYSIDE);

		// clothes set
		InitClothesSet();

		// box_detail
		InitBoxDetail();
	}
	
	/// <summary>
	/// The stored controller receives callbacks from EnterDressRoom, LeaveDressRoom, ShowClothesSet
	/// and DressupClothesSet, so it has to be set before any of those run.
	/// </summary>
	public void SetInvoker( FieldDressup _dressup)
	{
		dressup = _dressup;
	}

	private void InitClothesSet()
	{
		// 各種ボタン
		const float Alpha = 0.3f;
		Transform root = GetTerritory( Territory.Type.Frame).transform;
		clothes_set.root = root.Find( "ClothesSet").gameObject;

		for( int i = 0; i < clothes_set.hangers.Length; ++i) {
			// Hanger names count from 1 while the array counts from 0, so hanger_1 lands at index
			// 0, the index EnabledClothesSet matches against reserved_clothes.
			clothes_set.hangers[ i] = clothes_set.root.transform.Find( "hanger_" + (i+1)).GetComponent<ButtonObject>();
			ButtonDisabled( clothes_set.hangers[ i], Alpha, true);
		}
	}
	
	private void InitBoxDetail()
	{
		clothes_set.box_detail = new Field.BoxDetail( clothes_set.root.transform.Find( "details"), 1);
		// The detail box starts hidden; ShowClothesSet activates it.
		clothes_set.box_detail.touch.gameObject.SetActive( false);

		const float Alpha = 0.3f;
		// Tapping the detail box closes it through OnTouchDetails, which reads the hanger that
		// ShowClothesSet stored in value_obj1.
		clothes_set.box_detail.touch.ClickUp.AddListener( delegate() { OnTouchDetails( clothes_set.box_detail.touch); });

		clothes_set.b_stock = clothes_set.box_detail.touch.transform.Find( "b_stock").GetComponent<ButtonObject>();
		ButtonDisabled( clothes_set.b_stock, Alpha, true);

		clothes_set.b_dressup = clothes_set.box_detail.touch.transform.Find( "b_dressup").GetComponent<ButtonObject>();
		ButtonDisabled( clothes_set.b_dressup, Alpha, true);

		clothes_set.b_ok = clothes_set.box_detail.touch.transform.Find( "b_ok").GetComponent<ButtonObject>();
		ButtonDisabled( clothes_set.b_ok, Alpha, true);

		// 在庫数
		for( int i = 0; i < clothes_set.stock_contents.Length; ++i) {
			clothes_set.stock_contents[ i] = new StockContents( clothes_set.box_detail.touch.transform.Find( "stock_contents_" + i).gameObject);
			clothes_set.stock_contents[ i].SetEnabled( false);
		}

		// When the show animation finishes, CompletedShowDetail decides which buttons become
		// usable.
		clothes_set.box_detail.AddCompletedShow( delegate(){ CompletedShowDetail(); });
		clothes_set.root.SetActive( false);
	}

	private void CompletedShowDetail()
	{
		// button
		Clothes.Set reserved = data.worker[ current.id].reserved_clothes[ clothes_set.reserved_id];
		bool same = Clothes.Equals( reserved, data.worker[ current.id].clothes);
		// The stock button is usable only when the reserved set differs from the worn outfit.
		if( ! same) {
			ButtonEnabled( clothes_set.b_stock);
		} else {
			clothes_set.b_stock.SetButtonColor( new Color( 1.0f, 1.0f, 1.0f, 0.3f));
			clothes_set.b_stock.SetMarkColor( new Color( 1.0f, 1.0f, 1.0f, 0.3f));
		}

		// 在庫がなくなったら
		bool excess_stock = true;
		Clothes.Set clothes = data.worker[ current.id].reserved_clothes[ clothes_set.reserved_id];
		for( int i = 0; i < 3 && excess_stock; ++i) {
			int value = clothes.GetValue( (Clothes.Type)i);
			if( value == -1) {
				continue;
			}
			if( data.clothes_stock.units[i].counts[ value] < 1) {
				excess_stock = false;
			}
		}
		// Dress-up needs stock for every part, an outfit that differs from the worn one, and an
		// enabled reserved set.
		if( excess_stock && !same && reserved.IsEnabled()) {
			ButtonEnabled( clothes_set.b_dressup);
		} else {
			clothes_set.b_dressup.SetButtonColor( new Color( 1.0f, 1.0f, 1.0f, 0.3f));
			clothes_set.b_dressup.SetMarkColor( new Color( 1.0f, 1.0f, 1.0f, 0.3f));
		}
		// save
		clothes_set.b_ok.SetButtonColor( new Color( 1.0f, 1.0f, 1.0f, 0.3f));
		clothes_set.b_ok.SetMarkColor( new Color( 1.0f, 1.0f, 1.0f, 0.3f));

		// 在庫数
		for( int i = 0; i < clothes_set.stock_contents.Length; ++i) {
			clothes_set.stock_contents[ i].SetEnabled( true);
		}
	}

	protected void InitTabs()
	{
		Transform root = GetTerritory( Territory.Type.AnonymousEnter).GetBg().transform.Find( "root");
		for( int i = 0; i < tabs.Length; ++i) {
			ButtonObject button = root.transform.Find( "tab_" + i).GetComponent<ButtonObject>();
			ButtonDisabled( button, 0.3f, true);
			tabs[ i] = button;
		}
		// Tab 0 starts pressed and is the current tab.
		tabs[ 0].Depression();
		tabs[ 0].PushedUp();
		current_tab = tabs[ 0];
	}

	private void ClearDogList()
	{
		foreach( Character d in dogs) {
			// Each dog is removed from its territory before its object is destroyed.
			d.GetTerritory().RemoveCharacter( d);
			GameObject.Destroy( d.gameObject);
		}
		dogs.Clear();
	}
	
	public void ChangeArea( Data.AreaData.eArea next)
	{
		// The part-timers are rebuilt from the area's visit_parttimer list.
		ClearDogList();

		Data.StoreData store = data.store_data[ (int)next];
		for( int i = 0; i < store.visit_parttimer.Count; ++i) {
			int worker_id = store.visit_parttimer[ i];
			AddParttime( worker_id);
		}

		// The selection is cleared unless the main dog is current, since the part-timers have just
		// been replaced.
		if( IsCurrent( main_dog as CharacterDressup) == false) {
			SetCurrent( null);
		}

		marks[ 0].sprite = SpriteCommon.GetAreaIcon( next);
		marks[ 1].sprite = SpriteCommon.GetAreaIcon( next);

		this.current_tab = tabs[ (int)next];
	}

	private void SetCurrent( CharacterDressup character)
	{
		this.current = character;
	}

	private void AddParttime( int worker_id)
	{
		CharacterDressup npc = CharacterDressup.CreateDressup( this, Character.Type.Dog, worker_id);
		npc.SetTerritory( GetTerritory( Territory.Type.FieldOutside));

		Clothes.Set clothes = data.worker[ worker_id].clothes;
		// Every part-timer starts at the corner of the lowest-id rect.
		npc.SetFirstPos( territory_rects[ 0].corner);

		npc.AddClothesHead( clothes.head);
		npc.AddClothesTops( clothes.tops);
		npc.AddClothesBottoms( clothes.bottoms);
		npc.SetGraphics();
		npc.FieldCookingMask();

		dogs.Add( npc);
	}

	public override Territory GetDefaultTerritory()
	{
		return GetTerritory( Territory.Type.Anonymous);
	}

	/// <summary>
	/// Tab i is enabled only when store_data[i].reg equals 1, otherwise it is dimmed to 0.6. The
	/// main dog's hangers are shown afterwards.
	/// </summary>
	protected override void CompletedOpen( bool first_time)
	{
		for( int i = 0; i < tabs.Length; ++i) {
			if( tabs[ i] != null) {
				if( data.store_data[ i].reg == 1) {
					Field.ButtonEnabled( tabs[ i]);
				} else {
					Field.ButtonDisabled( tabs[ i], 0.6f, false);
				}
			}
		}
		EnabledClothesSet( data.main_id);
	}
	private void EnabledClothesSet( int worker_id)
	{
		clothes_set.root.SetActive( true);
		for( int i = 0; i < clothes_set.hangers.Length; ++i) {
			// An enabled slot gets a normal button with its mark hidden. An empty slot stays
			// clickable but is dimmed to 0.3 with its mark fully shown.
			if( data.worker[ worker_id].reserved_clothes[ i].IsEnabled()) {
				Field.ButtonEnabled( clothes_set.hangers[ i]);
				clothes_set.hangers[ i].SetMarkColor( new Color( 1.0f, 1.0f, 1.0f, 0.0f));
			} else {
				clothes_set.hangers[ i].SetEnabled( true);
				clothes_set.hangers[ i].SetButtonColor( new Color( 1.0f, 1.0f, 1.0f, 0.3f));
				clothes_set.hangers[ i].SetMarkColor( new Color( 1.0f, 1.0f, 1.0f, 1.0f));
			}
		}
	}

	/// <summary>
	/// Removes both fix marks, hides the clothes set and disables the tabs before the base close.
	/// </summary>
	public override void Close( bool immediate=false)
	{
		FixUI.RemoveFixPos( fix_pos_objs[ 0]);
		FixUI.RemoveFixPos( fix_pos_objs[ 1]);

		clothes_set.root.SetActive( false);

		for( int i = 0; i < tabs.Length; ++i) {
			if( tabs[ i] != null) {
				Field.ButtonDisabled( tabs[ i], false);
			}
		}
	
		base.Close( immediate);
	}
	
	void Update()
	{
		FieldUpdate();
	}

	public void HideClothesSet( ButtonObject button, ButtonObject next)
	{
		ButtonDisabled( clothes_set.b_stock, 0.3f, false);
		ButtonDisabled( clothes_set.b_dressup, 0.3f, false);
		ButtonDisabled( clothes_set.b_ok, 0.3f, false);

		// With a next button the detail box stays open; otherwise it is hidden.
		if( next == null) {
			clothes_set.box_detail.touch.gameObject.SetActive( false);
		}

		// An unconfirmed preview is undone by putting the dog's worn clothes from data back on.
		if( dressup_clothes_set) {
			ChangeClothes( current, data.worker[ current.id].clothes);
			current.FieldCookingMask();
		}

		for( int i = 0; i < clothes_set.stock_contents.Length; ++i) {
			clothes_set.stock_contents[ i].SetEnabled( false);
		}
	}

	protected void OnTouchDetails( TouchEvent touch)
	{
		ButtonObject button = touch.param.value_obj1.GetComponent<ButtonObject>();
		UI.CancelButton( button);
		HideClothesSet( button, null);
	}

	public bool IsCurrent( CharacterDressup character)
	{
		return (current == character);
	}

	public Character GetCurrent()
	{
		return current;
	}

	public void LeaveDressRoom( CharacterDressup character)
	{
		// Only the dog currently in the room clears the room, mark and selection.
		if( IsCurrent( character)) {
			SetCurrent( null);
			clothes_set.root.SetActive( false);
			dressup.RemoveCurrentMark();
			dressup.Unselected();
		}
	}

	public void EnterDressRoom( CharacterDressup character)
	{
		// The first time a non-main dog enters while data.dress_up is 0, this is recorded and the
		// tutorial finger is removed.
		if( character.id != data.main_id && data.dress_up == 0) {
			data.SetDressUpWorker();
			Tutorial.RemoveFingerWorker( this);
		}

		// The previous occupant is moved outside and walks out, using route ID_0 for part-timers
		// and ID_1 for the main dog.
		if( current != null) {
			dressup.RemoveCurrentMark();
			current.SetTerritory( GetTerritory( Territory.Type.FieldOutside));
			if( current.id != data.main_id) {
				current.SetPurposePos( Target.Purpose.AnonymousConnectExit, Route.SpecificID.ID_0);
				current.SetPurpose( Target.Purpose.AnonymousExit, Route.SpecificID.ID_0, false);
			} else {
				current.SetPurposePos( Target.Purpose.AnonymousConnectExit, Route.SpecificID.ID_1);
				current.SetPurpose( Target.Purpose.AnonymousExit, Route.SpecificID.ID_1, false);
			}
		}
		SetCurrent( character);
		current.SetPurpose( Target.Purpose.AnonymousEnter, Route.SpecificID.None, true);
		EnabledClothesSet( current.id);
		dressup.Unselected();
		dressup.SetCurrentMark();
	}

	public void ShowClothesSet( ButtonObject button)
	{
		dressup.Unselected();
		// The hanger button's id selects the reserved slot. The button object is stored on the
		// touch param so that closing can cancel it.
		SetProduct( button.id);
		clothes_set.box_detail.touch.gameObject.SetActive( true);
		clothes_set.box_detail.Show( clothes_set.product, 0);
		clothes_set.box_detail.touch.param.value_obj1 = button.gameObject;
		ResetStockContents( data.worker[ current.id].reserved_clothes[ button.id]);
	}

	private void ResetStockContents( Clothes.Set clothes)
	{
		// Slot i shows the stock count for clothing type i of the set, and a -1 value dims the
		// slot.
		for( int i = 0; i < clothes_set.stock_contents.Length; ++i) {
			clothes_set.stock_contents[ i].SetEnabled( true);
			int value = clothes.GetValue( (Clothes.Type)i);
			if( value != -1) {
				clothes_set.stock_contents[ i].Show( data.clothes_stock.units[ i].counts[ value]);
			} else {
				clothes_set.stock_contents[ i].Hide();
			}
		}
	}

	private void SetProduct( int reserved_id)
	{
		// The previous mannequin product is removed before a new one is built.
		if( clothes_set.product != null) {
			clothes_set.product.Remove( null);
		}
		clothes_set.reserved_id = reserved_id;
		SetMannequin( data.worker[ current.id].reserved_clothes[ reserved_id]);
	}

	private void SetMannequin( Clothes.Set clothes)
	{
		clothes_set.mannequin_clothes = clothes;

		CharacterMannequin clothes_obj = CharacterMannequin.CreateMannequin( this, 0, clothes);
		// The mannequin is drawn without masking on the Field layer, with fixed sorting orders
		// that put the shadow directly below the body.
		clothes_obj.CustomMask( SpriteMaskInteraction.None, MaterialData.Type.CharacterNoLighting, LayerMask.NameToLayer( "Field"));
		clothes_obj.shadow.sortingOrder = 5060;
		clothes_obj.SetOrderInLayer( 5061);

		clothes_set.box_detail.Add( clothes_obj.transform, 0, 0.03f);

		clothes_set.product = new Field.Product( clothes_obj.gameObject);
		List<SpriteRenderer> sprite_renderers = clothes_obj.GetSpriteRendererList();
		// Renderers are added to the product in ascending sortingOrder.
		sprite_renderers.Sort( delegate( SpriteRenderer a, SpriteRenderer b){ 
				return a.sortingOrder - b.sortingOrder;
				});
		foreach( SpriteRenderer sprite in sprite_renderers) {
			clothes_set.product.Add( sprite);
		}
	}

	private void DisabledStockDressButton()
	{
		ButtonDisabled( clothes_set.b_stock, 0.3f, false);
		ButtonDisabled( clothes_set.b_dressup, 0.3f, false);
	}

	private void ChangeClothes( Character character, Clothes.Set clothes)
	{
		// Clothes are not changed in VillaPool territory or while asleep. Otherwise all three
		// parts are removed and re-added.
		if( character.territory.type == Territory.Type.VillaPool || character.state == Character.State.Sleep) {
			return;
		}

		// 替える
		character.DelClothesHead();
		character.DelClothesTops();
		character.DelClothesBottoms();

		character.AddClothesHead( clothes.head);
		character.AddClothesTops( clothes.tops);
		character.AddClothesBottoms( clothes.bottoms);
		character.SetGraphics();
		// Range(0, 3) returns 0, 1 or 2, so there is a one in three chance of a happy speech.
		if( (UnityEngine.Random.Range( 0, 3) == 1)) {
			character.SetHappySpeech();
		}

		Tutorial.SetMissionAchieved( Data.MissionData.CategoryType.Clothes, 2);
	}

	public void PushedSave()
	{
		// Swaps the mannequin to the worn outfit and clears the flag, so OK saves the worn outfit
		// into the reserved slot.
		clothes_set.product.Remove( null);
		SetMannequin( data.worker[ current.id].clothes);

		ButtonEnabled( clothes_set.b_ok);
		DisabledStockDressButton();
		dressup_clothes_set = false;
		ResetStockContents( data.worker[ current.id].clothes);
	}

	public void PushedDressup()
	{
		// The preview is put on the dog but not written to data. Setting the flag makes OK commit
		// it and makes closing revert it.
		ChangeClothes( current, clothes_set.mannequin_clothes);
		current.FieldCookingMask();
		DisabledStockDressButton();
		dressup_clothes_set = true;
		ButtonEnabled( clothes_set.b_ok);
	}

	public void FixClothesSet()
	{
		if( dressup_clothes_set == false) {
			SaveClothesSet();
		} else {
			DressupClothesSet();
		}
		ButtonDisabled( clothes_set.b_ok, 0.3f, false);
	}

	public void SaveClothesSet()
	{
		// Writes the mannequin's outfit into the reserved slot and saves, then restyles that
		// hanger the same way EnabledClothesSet does.
		data.SetReservedClothes( current.id, clothes_set.reserved_id, clothes_set.mannequin_clothes);
		data.Save();

		ButtonObject hanger_button = clothes_set.hangers[ clothes_set.reserved_id];
		if( data.worker[ current.id].reserved_clothes[ clothes_set.reserved_id].IsEnabled()) {
			hanger_button.DefaultButtonColor();
			hanger_button.SetMarkColor( new Color( 1.0f, 1.0f, 1.0f, 0.0f));
		} else {
			hanger_button.SetButtonColor( new Color( 1.0f, 1.0f, 1.0f, 0.3f));
			hanger_button.SetMarkColor( new Color( 1.0f, 1.0f, 1.0f, 1.0f));
		}
	}

	public void DressupClothesSet()
	{
		Clothes.Set reserved_clothes = data.worker[ current.id].reserved_clothes[ clothes_set.reserved_id];
		// For each type, the worn item goes back into stock and the reserved item is taken out.
		// For example, worn tops 2 and reserved tops 5 add one to stock 2 and remove one from
		// stock 5. The clothes area is refreshed only for the type matching the controller's tab.
		for( int i = 0; i < 3; ++i) {
			Clothes.Type c_type = (Clothes.Type)i;
			int before = data.worker[ current.id].clothes.GetValue( c_type);
			int after = reserved_clothes.GetValue( c_type);
			data.clothes_stock.AddStock( c_type, before);
			data.clothes_stock.DelStock( c_type, after);

			if( dressup.GetCurrentTab() == c_type) {
				dressup.RefreshClothesArea( after, before);
			}
		}
		data.Save();

		Fix( reserved_clothes);
	}

	public void Fix( Clothes.Set clothes)
	{
		// Records the outfit, dresses the dog in the room, then applies it to the same dog in the
		// scene manager: main_dog for the main id, otherwise the dog with that id if one is found.
		data.SetClothes( current.id, clothes);

		ChangeClothes( current, clothes);
		current.FieldCookingMask();

		Manager main_manager = Manager.GetSceneManager();
		if( current.id == data.main_id) {
			ChangeClothes( main_manager.main_dog, clothes);
		} else {
			Character npc = main_manager._getCharacter( Character.Type.Dog, current.id);
			if( npc != null) {
				ChangeClothes( npc, clothes);
			}
		}
	}

	public void FixMerge( Clothes.Set clothes)
	{
		// Merges the given set into the worn set and applies the result through Fix.
		Clothes.Set now = data.worker[ current.id].clothes;

		now.Merge( clothes);

		Fix( now);
	}

	public int GetCurrentTab()
	{
		// Returns the id of the current tab button.
		return current_tab.id;
	}
}
