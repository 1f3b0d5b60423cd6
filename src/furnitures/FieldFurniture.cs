/*
 * Runs the furniture field: storage slots drawn by the stock's level, up to three delivery boxes
 * with countdown timers, an accept popup that moves the first delivery into stock, paid storage
 * upgrades, and a rewarded video that resets a box's delivery time. Post builds the scene from
 * data.furniture_stock, Update counts the timers down and requests a delivery once a limit has
 * passed, and the accept flow runs AcceptDeliveryBox, FinishedAcceptEffect, PostAcceptEffect,
 * UpdateDeliveryBox and finally IntoTheStorage. delivery_boxes[i] always mirrors
 * furniture_stock.delivery_list[i], so any change to the list is followed by ResetDeliveryBox or
 * the shift coroutine. Close sets close_flag, rebuilds the boxes from data and tears the UI down.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FieldFurniture : Field
{
    const float StoragePosY = -0.01f;
    /// <summary>
    /// Local x of each storage slot, indexed by slot level, so level 0 sits at -0.16 and level 1 at
    /// -0.48; five entries match the five storages and the level 5 cap in SetPlusButton.
    /// </summary>
    readonly float	[] StoragePosX = new float[]{-0.16f, -0.48f, 0.16f, -0.8f, 0.48f};
    /// <summary>
    /// Offset in the local space of the next unbought storage slot, where the plus button is
    /// placed.
    /// </summary>
    static readonly	Vector2 PlusButtonPos = new Vector2 (0.09f, 0.18f);
    /// <summary>
    /// Local position of a timer gauge under its delivery box button.
    /// </summary>
    static readonly	Vector2 TimerPos = new Vector2 (-0.02f, -0.05f);

    /// <summary>
    /// Alpha used to dim disabled delivery box buttons and the sales OK button.
    /// </summary>
    const float DeliveryBoxAlpha = 0.4f;

    /// <summary>
    /// UI for one delivery slot; product holds the furniture preview and is null while the slot is
    /// empty.
    /// </summary>
    public class DeliveryBox
    {
        public ButtonObject	button;
        public Gauge	timer;
        public Field.Product	product;

        public DeliveryBox()
        {
        }

        /// <summary>
        /// Disabling draws the button black at DeliveryBoxAlpha and hides the timer, but leaves
        /// product in place.
        /// </summary>
        public void SetEnabled(bool enabled)
        {
            button.SetButtonColor (enabled ? Color.white : new Color (0, 0, 0, DeliveryBoxAlpha));
            button.SetEnabled (enabled);
            timer.gameObject.SetActive (enabled);
        }
    }

    /// <summary>
    /// Popup built on demand by AcceptDeliveryBox and destroyed through root by CloseAcceptScreen,
    /// which takes every child with it.
    /// </summary>
    public class DeliveryAccept
    {
        public GameObject	root;
        public Field.Product	product;
        public Transform	contents;
        public ButtonObject	accept;
        public ButtonObject	close;
        public Common.CharacterArea	popup;

        public DeliveryAccept(Transform t, Manager m)
        {
            root = Instantiate (PrefabData.GetDeliveryAccept (), t, false);

            contents = root.transform.Find("contents");

            accept = root.transform.Find("accept_button").GetComponent<ButtonObject>();
            close = root.transform.Find ("close_button").GetComponent<ButtonObject> ();
            accept.Init();
            // Accept starts disabled; AcceptDeliveryBox turns it on only when the stock has room.
            accept.SetEnabled(false);
            close.Init ();
            close.SetEnabled (true);

            // Cat character popup that shows the DELIVERY speech inside the UI layer.
            popup = new Common.CharacterArea (Common.CharacterArea.Type.Popup, m, root.transform, Character.Type.Cat, 0, Services.DeliveryClothes, CharacterUI.UIType.Status);
            popup.SetPosition (new Vector2 (0.74f, 0.30f));

            popup.character.SetDesignedSpeech (Speech.TextPattern.DELIVERY, -1, null);
            popup.character.SetSpeechOpposite (-0.15f);
            popup.character.SetSpeechMask(LayerMask.NameToLayer("UI"));
        }

        /// <summary>
        /// Besides the enabled flag, applies Field's enabled look or its 0.5 dimmed look.
        /// </summary>
        public void SetEnabledAccept(bool enabled)
        {
            accept.SetEnabled (enabled);
            if (enabled)
                Field.ButtonEnabled (accept);
            else
                Field.ButtonDisabled (accept, 0.5f, false);
        }
    }
        
    public FieldFurniture()
    {
    }

    public override void Init (Manager m)
    {
        base.Init (m);
        main_dog.FieldMask ();
        ShowNative (type);
    }

    /// <summary>
    /// Same object as data.furniture_stock, assigned in Post.
    /// </summary>
    protected Data.FurnitureStock	furniture_stock;
    protected Furniture	[] lights = new Furniture[2];
    protected Furniture	fire_post;
    /// <summary>
    /// One per slot level; slots below the stock level hold a storage prefab, the rest a reserved
    /// placeholder.
    /// </summary>
    Furniture	[] storages = new Furniture[5];
    protected Common.StockImage	stock_count;
    protected FixUI.FixPos	fix_pos_stock;
    protected GameObject	bg_delivery_accept;
    protected ButtonObject	cursor;
    protected ButtonObject	plus_button;
    ButtonObject	makeover_button;
    FixUI.FixPos	fix_pos_makeover;

    /// <summary>
    /// Box 0 is always the delivery that gets accepted; later boxes move down after an accept.
    /// </summary>
    protected DeliveryBox	[] delivery_boxes;
    /// <summary>
    /// Set after a delivery request succeeds so Update stops requesting; PostAcceptEffect clears
    /// it.
    /// </summary>
    protected bool	isDeliverying = false;
    protected Field.BoxDetail	box_detail;
    protected Sales	sales;
    public DeliveryAccept	delivery_accept;
    protected Common.ExpressVideo	express_video;

    Speech	speech;
    /// <summary>
    /// Handle to UpdateDeliveryBox so _close can stop a shift still running.
    /// </summary>
    protected Coroutine	delivery_coroutine;
    /// <summary>
    /// Set by Close; stops FieldUpdate while Update still updates timers.
    /// </summary>
    bool	close_flag;

    /// <summary>
    /// Order matters here: storages must exist before SetPlusButton reads storages[level], and
    /// InitDetails must run before InitDeliveryBox because SetDeliveryObject adds to box_detail.
    /// </summary>
    protected override void Post()
    {
        SetCancelTouchEvent (() => {
            UI.CancelControllerButton (UIBottomContents.ControllerType.Furniture);
        });
        main_dog.SetTerritory (GetDefaultTerritory ());
        main_dog.SetPurposePos (Target.Purpose.AnonymousEnter);
        main_dog.SetPurpose (Target.Purpose.AnonymousConnectEnter, false);
        main_dog.SetGraphics ();

        fire_post = SetAnonymousFurniture ("AnonymousObject_1");
        lights [0] = SetAnonymousFurniture ("AnonymousLight_0");
        lights [1] = SetAnonymousFurniture ("AnonymousLight_1");

        var ui_bg = GetTerritory (Territory.Type.UI).GetBg ().transform;
        cursor = ui_bg.Find("cursor").GetComponent<ButtonObject>();
        cursor.Init();
        cursor.SetEnabled(false);

        furniture_stock = data.furniture_stock;
        // Builds all five slots, bought or reserved, so FixAddStorage can replace one by index.
        for (int i = 0; i < 5; i++)
            storages[i] = CreateStorage (i);

        fix_pos_stock = SetFixUI (0, GetTerritory (Territory.Type.Frame).transform.Find ("stock_area").gameObject);
        stock_count = new Common.StockImage (Common.StockImage.Type.Furniture, fix_pos_stock.obj.transform.Find ("stock").gameObject, data);
        stock_count.icon.gameObject.SetActive (false);
        stock_count.SetFurnitureStockText();

        bg_delivery_accept = GetTerritory (Territory.Type.Frame).transform.Find ("bg_delivery_accept").gameObject;
        bg_delivery_accept.SetActive (false);

        plus_button = ui_bg.Find("plus_button").GetComponent<ButtonObject>();
        plus_button.Init();
        SetPlusButton ();

        InitDetails (3);

        InitDeliveryBox (3);

        // Only the first delivery's limit is checked; if it has passed, the driver is placed at
        // once.
        if (furniture_stock.delivery_list.Count > 0)
            InitDeliveryDriver (furniture_stock.delivery_list [0].GetLimit ());

        fix_pos_makeover = SetFixUI (1, transform.Find ("makeover_area").gameObject);
        makeover_button = fix_pos_makeover.obj.transform.Find ("makeover_button").GetComponent<ButtonObject> ();
        // The makeover button is created hidden and stays hidden here.
        makeover_button.gameObject.SetActive (false);
    }

    /// <summary>
    /// Places the plus button over storages[level], the first slot not yet bought; at level 5 all
    /// five are bought and it is hidden. Example: at level 2, storages[2] at x 0.16 is reserved, so
    /// the button goes to that slot's point plus (0.09, 0.18), converted to world and then into the
    /// UI background's local space.
    /// </summary>
    void SetPlusButton()
    {
        if (furniture_stock.level == 5)
        {
            plus_button.gameObject.SetActive (false);
            return;
        }

        Transform ui_bg = GetTerritory (Territory.Type.UI).GetBg ().transform;
        var pos = (Vector2)storages[furniture_stock.level].transform.TransformPoint (PlusButtonPos);
        Utils.SetPosition (plus_button.transform, ui_bg.InverseTransformPoint (pos));
    }

    /// <summary>
    /// Looks up buttons named delivery_box_1 to delivery_box_max; slots beyond the delivery count
    /// are drawn disabled, the rest get a furniture preview. All buttons stay disabled until
    /// _completedOpen.
    /// </summary>
    protected void InitDeliveryBox(int max)
    {
        Transform ui_bg = GetTerritory (Territory.Type.UI).GetBg ().transform;

        delivery_boxes = new DeliveryBox[max];
        for (int i = 0; i < max; i++)
        {
            delivery_boxes [i] = new DeliveryBox ();
            delivery_boxes [i].button = ui_bg.Find ("delivery_box_" + (i + 1)).GetComponent<ButtonObject> ();
            delivery_boxes [i].button.Init ();
            delivery_boxes [i].button.SetEnabled (false);

            delivery_boxes [i].timer = SetTimerGauge(delivery_boxes[i].button.transform);

            if (i >= GetDeliveryCount())
            {
                delivery_boxes [i].SetEnabled (false);
            }
            else
            {
                SetDeliveryObject (i);
            }
        }
    }

    /// <summary>
    /// A level at or above the stock level gets the reserved prefab. Example: with stock level 3,
    /// levels 0 to 2 are storages and 3 and 4 are reserved.
    /// </summary>
    Furniture CreateStorage(int level)
    {
        GameObject prefab = level >= furniture_stock.level ? PrefabData.GetFieldFurnitureReserved() : PrefabData.GetFieldFurnitureStorage();
        return SetStorage (new Vector2 (StoragePosX [level], StoragePosY), prefab);
    }

    /// <summary>
    /// Requires delivery_id below delivery_list.Count; builds the furniture preview, registers it
    /// with box_detail at its ui_pos_y, wraps it in a Product and adds its renderers to the UI
    /// territory so Product.Remove can take them out again.
    /// </summary>
    protected virtual void SetDeliveryObject(int delivery_id)
    {
        Data.FurnitureStock.DeliveryBox deli = furniture_stock.delivery_list [delivery_id];
        FurnitureData.PartsData parts_data = FurnitureData.GetPartsData (deli.type, deli.id);

        DeliveryBox box = delivery_boxes [delivery_id];

        var obj = Furniture.Create (this, deli.type, deli.id, parts_data.ui_dir, Vector2.zero);
        obj.FieldMask (MaterialData.Type.CharacterNoLighting);

        box_detail.Add (obj.transform, delivery_id, parts_data.ui_pos_y);

        box.product = new Field.Product (obj.gameObject);
        SetFurnitureOrderInLayer (obj, 0);

        RegistSpriteRenderer (obj.GetSpriteRendererList(), box.product, Territory.Type.UI);
    }

    /// <summary>
    /// Shadows take the base order; parts are sorted by descending local y compared in truncated
    /// hundredths, so higher parts draw first, and each part starts one above the previous part's
    /// last order. Example with base 0: shadows get 0, the part at y 0.3 gets 1 and, if its
    /// LastOrderInLayer is 2, the part at y 0.1 gets 4.
    /// </summary>
    public static void SetFurnitureOrderInLayer(Furniture furniture, int base_order_in_layer)
    {
        for (int i = 0; i < furniture.shadows.Count; i++)
        {
            furniture.shadows [i].SetOrderInLayer (base_order_in_layer);
        }

        furniture.sort_targets.Sort (delegate(FurnitureParts a, FurnitureParts b) {
            return (int)(b.transform.localPosition.y * 100) - (int)(a.transform.localPosition.y * 100);
        });

        for (int i = 0; i < furniture.sort_targets.Count; i++)
        {
            furniture.sort_targets [i].SetOrderInLayer (base_order_in_layer + 1);
            base_order_in_layer = furniture.sort_targets [i].LastOrderInLayer () + 1;
        }
    }

    /// <summary>
    /// limit is compared with DateTime.Now.Ticks, so it is in ticks; unlike RequestDelivery, this
    /// puts the driver straight at the arrival position for a delivery already due on open, and it
    /// does not set isDeliverying.
    /// </summary>
    protected void InitDeliveryDriver(long limit)
    {
        if (System.DateTime.Now.Ticks >= limit)
        {
            if (Services.RequestDelievery (main_dog, this))
            {
                var driver = Services.DeliveryDriver ();
                driver.FieldMask ();
                driver.SetDeliveryArrivalPos ();
            }
        }
    }

    /// <summary>
    /// One detail panel serves all boxes; its touch overlay starts hidden and a click on it closes
    /// the panel through OnTouchDeliveryBox.
    /// </summary>
    protected void InitDetails(int box_max)
    {
        Transform ui_bg = GetTerritory (Territory.Type.UI).GetBg ().transform;

        box_detail = new BoxDetail (ui_bg.Find ("details"), box_max);
        box_detail.touch.gameObject.SetActive(false);

        box_detail.touch.ClickUp.AddListener (delegate {
            OnTouchDeliveryBox (box_detail.touch);
        });
    }

    public override Territory GetDefaultTerritory()
    {
        return GetTerritory (Territory.Type.AnonymousEnter);
    }

    /// <summary>
    /// Number of filled boxes; every loop that decides whether a box has content uses this.
    /// </summary>
    protected virtual int GetDeliveryCount()
    {
        return furniture_stock.delivery_list.Count;
    }

	/// <summary>
	/// Runs after the field finishes opening; only filled boxes get their button and timer turned
	/// on.
	/// </summary>
	protected void _completedOpen(bool first_time)
    {
        stock_count.icon.gameObject.SetActive (true);
        cursor.SetEnabled(true);
        for (int i = 0; i < delivery_boxes.Length; i++)
        {
            if (i >= GetDeliveryCount())
                continue;

            delivery_boxes [i].button.SetEnabled(true);
            delivery_boxes [i].timer.gameObject.SetActive(true);
        }
    }

	protected override void CompletedOpen(bool first_time)
    {
        _completedOpen (first_time);
    }


    /// <summary>
    /// Creates a hidden timer gauge under the given button; its background, bar and text renderers
    /// join the UI territory background, and text.dont_updating is set on the gauge text.
    /// </summary>
    protected Gauge SetTimerGauge(Transform _parent)
    {
        var prefab = PrefabData.GetGauge (Gauge.Style.Timer);

        var timer = Instantiate (prefab, _parent, false).GetComponent<Gauge> ();
        timer.Init (0.18f);
        timer.FieldCustom (SpriteMaskInteraction.VisibleInsideMask);
        timer.gameObject.SetActive(false);
        Utils.SetPosition (timer.transform, TimerPos);
        timer.text.dont_updating = true;

        GetTerritory (Territory.Type.UI).AddBg (timer.bg);
        GetTerritory (Territory.Type.UI).AddBg (timer.bar);
        GetTerritory (Territory.Type.UI).AddBg (timer.text.GetRenderer ());

        return timer;
    }

    /// <summary>
    /// Finds a furniture object already placed in the field by name and registers it in the
    /// FieldOutside territory.
    /// </summary>
    protected Furniture SetAnonymousFurniture(string name)
    {
        var fn = transform.Find (name).GetComponent<Furniture> ();
        SetFurniture (fn, false, true, GetTerritory(Territory.Type.FieldOutside), true);

        return fn;
    }

    /// <summary>
    /// Keeps the prefab's name on the clone before registering it in FieldOutside and moving it to
    /// pos.
    /// </summary>
    Furniture SetStorage(Vector2 pos, GameObject prefab)
    {
        var fn = Instantiate (prefab, transform, false).GetComponent<Furniture> ();
        fn.name = prefab.name;
        SetFurniture (fn, false, false, GetTerritory (Territory.Type.FieldOutside), true);
        Utils.SetPosition (fn.transform, pos);

        return fn;
    }

    /// <summary>
    /// Timers and delivery requests keep running after close_flag is set. Each filled box counts
    /// 600 seconds from deli.time, and only the first successful request sets isDeliverying.
    /// </summary>
    void Update()
    {
        if (!close_flag)
            FieldUpdate ();

        for (int i = 0; i < furniture_stock.delivery_list.Count; i++)
        {
            var deli = furniture_stock.delivery_list [i];
            UpdateTimer (delivery_boxes [i].timer, deli.time, 600);
            if (!isDeliverying && RequestDelivery (deli.GetLimit ()))
                isDeliverying = true;
        }
    }

    /// <summary>
    /// True only when the limit has passed and Services accepted the request; the field mask is
    /// then applied to the delivery.
    /// </summary>
    protected bool RequestDelivery(long limit)
    {
        if (System.DateTime.Now.Ticks >= limit)
        {
            if (Services.RequestDelievery (main_dog, this))
            {
                Services.DeliveryFieldMask ();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Shows the remaining seconds from Utils.ReminderTime as minutes text and sets the fill from
    /// Utils.Per of remaining over limit_time.
    /// </summary>
    protected void UpdateTimer(Gauge timer, long start_time, int limit_time)
    {
        int sec = Utils.ReminderTime (start_time, limit_time);

        timer.SetText (Utils.SecToMinute (sec));
        timer.Set (Utils.Per (sec, limit_time));
    }

    /// <summary>
    /// button.id is used as the box index; the button is stored on the touch param so
    /// OnTouchDeliveryBox can find it later.
    /// </summary>
    protected void BoxDetailEnabled(ButtonObject button)
    {
        box_detail.touch.gameObject.SetActive (true);
        box_detail.Show (delivery_boxes [button.id].product, button.id);
        box_detail.touch.param.value_obj1 = button.gameObject;
    }

    /// <summary>
    /// The panel is hidden only when no next button follows; otherwise it stays up for the next
    /// box.
    /// </summary>
    public void HideDetail(ButtonObject button, ButtonObject next)
    {
        if (next == null)
            box_detail.touch.gameObject.SetActive (false);
    }

    protected void OnTouchDeliveryBox(TouchEvent touch)
    {
        ButtonObject btn = touch.param.value_obj1.GetComponent<ButtonObject>();
        UI.CancelButton (btn);
        HideDetail (btn, null);
    }

    /// <summary>
    /// The video option is offered only when more than 30 seconds remain for box_detail.current_box
    /// and an ad video has finished loading.
    /// </summary>
    public virtual bool ShowDeliveryBox(int delivery_id)
    {
		ButtonObject btn = delivery_boxes [delivery_id].button;
        BoxDetailEnabled(btn);

        var deli = furniture_stock.delivery_list [btn.id];
        int sec = Utils.ReminderTime (data.furniture_stock.delivery_list [box_detail.current_box].time, 600);
        if (sec > 30)
            box_detail.SetVideoEnabled (AdManager.IsVideoLoadCompleted());
        else
            box_detail.SetVideoEnabled (false);

        return true;
    }

    /// <summary>
    /// Shows the driver's DELIVERY speech.
    /// </summary>
    public virtual void DeliveryArrived()
    {
        SetDriverSpeech (Speech.TextPattern.DELIVERY);
    }

    /// <summary>
    /// Speech bubble on the driver, masked to the frame; its renderers join the UI background and
    /// FinishedText removes them. Only one speech is tracked, so a new call replaces the reference.
    /// </summary>
    void SetDriverSpeech(Speech.TextPattern text_pattern)
    {
        //キャラクターの喋る内容を作る
        speech = Speech.Create(this, Services.DeliveryDriver().transform);
        speech.SetFieldMask();
        speech.SetMask (GetFrameCenter(), GetFrameSize());
        List<Renderer> renderers = speech.GetRenderers();
        foreach (Renderer rend in renderers)
        {
            GetTerritory(Territory.Type.UI).AddBg(rend);
        }
        speech.SetText(text_pattern, 0.1f, 2f, FinishedText);
        Utils.SetPosition(speech.transform, Speech.CharacterPos);
    }

    /// <summary>
    /// Callback from SetText; undoes the renderer registration done in SetDriverSpeech.
    /// </summary>
    void FinishedText(Speech speech)
    {
        List<Renderer> renderers = speech.GetRenderers();
        foreach (Renderer rend in renderers)
        {
            GetTerritory(Territory.Type.UI).RemoveBg(rend);
        }
        this.speech = null;
    }

    /// <summary>
    /// Loads the stock over badge from Resources; only the Clothes type swaps the icon and
    /// background color, other types keep the prefab's look.
    /// </summary>
    protected GameObject CreateStockOver(Common.StockImage.Type type, Transform t)
    {
        var prefab = Resources.Load ("Prefab/UI/sales_stock_over") as GameObject;
        var obj = Instantiate (prefab, t, false).GetComponent<SpriteRenderer>();
        if (type == Common.StockImage.Type.Clothes)
        {
            var bg = obj.transform.Find ("bg").GetComponent<SpriteRenderer>();
            obj.sprite = SpriteCommon.GetStockIcon (Common.StockImage.Type.Clothes);
            Common.StockImage.SetColor (bg, Common.StockImage.Type.Clothes);
        }
        Utils.SetPosition (obj.transform, new Vector2(0.01f, -0.36f));
        return obj.gameObject;
    }

    /// <summary>
    /// Needs a non-empty delivery_list and always shows delivery_list[0]. The preview's order
    /// starts at 10000 to draw above the popup, using the same sorting as SetFurnitureOrderInLayer.
    /// If one more item cannot be added, the stock over badge is shown and accept stays disabled.
    /// </summary>
    public virtual void AcceptDeliveryBox()
    {
        Sound.PlaySe (Sound.SeType.Character_Touch);
        delivery_accept = new DeliveryAccept (transform.parent, this);
        delivery_accept.SetEnabledAccept(false);

        bg_delivery_accept.SetActive (true);

        var deli = furniture_stock.delivery_list [0];
        var parts_data = FurnitureData.GetPartsData (deli.type, deli.id);
        var fn = Furniture.Create (this, deli.type, deli.id, parts_data.ui_dir, Vector2.zero);
        fn.FieldMask (MaterialData.Type.CharacterNoLighting);
        delivery_accept.product = new Product (fn.gameObject);
        fn.transform.SetParent (delivery_accept.contents);
        Utils.SetPosition (fn.transform, new Vector2 (0, parts_data.ui_pos_y));

        int base_order = 10000;
        for (int i = 0; i < fn.shadows.Count; i++)
        {
            fn.shadows [i].SetOrderInLayer (base_order);
        }

        fn.sort_targets.Sort (delegate(FurnitureParts a, FurnitureParts b) {
            return (int)(b.transform.localPosition.y * 100) - (int)(a.transform.localPosition.y * 100);
        });

        for (int i = 0; i < fn.sort_targets.Count; i++)
        {
            fn.sort_targets [i].SetOrderInLayer (base_order + 1);
            base_order = fn.sort_targets [i].LastOrderInLayer () + 1;
        }

        if (!data.furniture_stock.IsPossibleAdd(fn.type, fn.id, 1))
        {
            CreateStockOver (Common.StockImage.Type.Furniture, delivery_accept.root.transform);
            return;
        }

        delivery_accept.SetEnabledAccept (true);
    }

    /// <summary>
    /// Disables all box buttons, runs the speeches, finishes the delivery with Services and fires
    /// the driver, then empties box 0 and clears isDeliverying so Update can request the next
    /// delivery. The remaining boxes shift down in a coroutine, the popup closes, and the dog drops
    /// a delivery bike if it has one, picks up a DeliveryBox item and heads to Storage.
    /// </summary>
    protected void PostAcceptEffect()
    {
        for (int i = 0; i < delivery_boxes.Length; i++)
        {
            delivery_boxes [i].button.SetEnabled (false);
        }

        main_dog.SetThanksSpeech();
        SetDriverSpeech (Speech.TextPattern.BYE);

        Services.DeliveryReceipt ();
        Services.DeliveryDriver ().Fire ();

        delivery_boxes [0].product.Remove (GetTerritory (Territory.Type.UI));
        delivery_boxes [0].SetEnabled (false);
        isDeliverying = false;
        delivery_coroutine = StartCoroutine (UpdateDeliveryBox ());

        CloseAcceptScreen ();

        if (main_dog.HasItem(Item.Type.DeliveryBike))
        {
            main_dog.DeliveryBikeOff ();
            main_dog.SetPurpose (Target.Purpose.AnonymousConnectEnter, false);
        }

        var item = main_dog.AddItem (Item.Type.DeliveryBox);
        main_dog.SetGraphics ();
        item.FieldMask ();
        main_dog.SetPurpose (Target.Purpose.Storage, false);
    }

    /// <summary>
    /// The dog stays disabled for the 0.5 s wait in SetStock.
    /// </summary>
    public void IntoTheStorage()
    {
        Sound.PlaySe (Sound.SeType.Door);
        main_dog.SetEnabled(false);
        StartCoroutine (SetStock ());
    }

    /// <summary>
    /// Releases the box item and sends the dog back to the entrance.
    /// </summary>
    protected IEnumerator SetStock()
    {
        yield return new WaitForSeconds (0.5f);

        main_dog.ReleaseItem(Item.Type.DeliveryBox);
        main_dog.SetDir (Entity.Dir.Down);
        main_dog.SetEnabled(true);
        main_dog.SetPurpose (Target.Purpose.AnonymousConnectEnter, false);
    }

    /// <summary>
    /// Works when no popup exists; the background is hidden either way.
    /// </summary>
    public void CloseAcceptScreen()
    {
        if (delivery_accept != null)
        {
            delivery_accept.popup.character.RemoveSpeech ();
            Destroy (delivery_accept.root);
            delivery_accept = null;
        }
        bg_delivery_accept.SetActive (false);
    }

    /// <summary>
    /// Reads type and id from box 0's preview, so it must run before PostAcceptEffect removes that
    /// product; the stock text is updated before the effect that highlights it.
    /// </summary>
    public virtual void FinishedAcceptEffect()
    {
        var fn = delivery_boxes [0].product.contents.GetComponent<Furniture> ();
        furniture_stock.AddStock (fn.type, fn.id);
        furniture_stock.RemoveDeliveryBox();

        stock_count.SetFurnitureStockText();
        EffectStockCount ();

        PostAcceptEffect ();
        Tutorial.SetMissionAchieved (Data.MissionData.CategoryType.Furniture, 1);
    }

    /// <summary>
    /// Smoke sits at the stock icon offset by (0.03, -0.03) and 100 orders above it; the +1 value
    /// effect is placed in m's local space offset by (0.2, 0.01).
    /// </summary>
    protected void EffectStockCount()
    {
        Vector2 pos = (Vector2)stock_count.bg.transform.localPosition;
        pos = new Vector2 (pos.x + 0.03f, pos.y - 0.03f);
        var smoke = Common.Smoke.Create (stock_count.bg.transform.parent, pos, 0.5f);
        smoke.SetFieldMask (false);
        smoke.SetOrderInLayer (stock_count.icon.sortingOrder + 100);
        Sound.PlaySe (Sound.SeType.Smoke);

        pos = (Vector2)m.transform.InverseTransformPoint (stock_count.bg.transform.position);
        pos = new Vector2 (pos.x + 0.2f, pos.y + 0.01f);
        Effect.Value (1, pos, Color.white);
    }

    /// <summary>
    /// After 0.5 s each remaining product moves one slot down, waiting 0.2 s before hiding slot i
    /// and 0.05 s before showing slot i-1. Example: 0 empty, 1 A, 2 B ends as 0 A, 1 B, 2 empty.
    /// The same Product moves, and box_detail gets it again under index i-1 at its current local y.
    /// </summary>
    protected IEnumerator UpdateDeliveryBox()
    {
        yield return new WaitForSeconds (0.5f);
        for(int i = 1; i < delivery_boxes.Length; i++)
        {
            Product pro = delivery_boxes [i].product;
            if(pro != null)
            {
                yield return new WaitForSeconds(0.2f);
                delivery_boxes[i].SetEnabled(false);
                delivery_boxes[i].product = null;
				yield return new WaitForSeconds(0.05f);
				delivery_boxes[i - 1].product = pro;
				delivery_boxes[i - 1].SetEnabled(true);
				box_detail.Add(pro.contents.transform, i - 1, pro.contents.transform.localPosition.y);
            }
        }

        delivery_coroutine = null;
    }

	/// <summary>
	/// Tears down the speech, popups, sales and video, disables every box and timer, and stops any
	/// shift before base.Close.
	/// </summary>
	protected void _close(bool immediate = false)
    {
        FixUI.RemoveFixPos (fix_pos_stock);
        if (speech != null)
        {
            speech.Remove ();
        }

        main_dog.RemoveSpeech ();
        CloseAcceptScreen();
        RemoveSales ();
        CloseDeliveryVideo ();

        stock_count.icon.gameObject.SetActive (false);
        cursor.SetEnabled(false);
        for (int i = 0; i < delivery_boxes.Length; i++)
        {
            delivery_boxes [i].button.SetEnabled (false);
            delivery_boxes [i].timer.gameObject.SetActive (false);
        }
        box_detail.SetVideoEnabled (false);
        Services.FinishedDelivery ();
        if (delivery_coroutine != null)
        {
            StopCoroutine (delivery_coroutine);
        }

        base.Close (immediate);
    }

    /// <summary>
    /// close_flag goes first so Update stops FieldUpdate; ResetDeliveryBox rebuilds the boxes from
    /// delivery_list, replacing any half-finished shift, before _close disables them.
    /// </summary>
    public override void Close(bool immediate = false)
    {
        close_flag = true;

        makeover_button.gameObject.SetActive (false);
        FixUI.RemoveFixPos (fix_pos_makeover);

        ResetDeliveryBox (3);
        _close (immediate);
    }

    /// <summary>
    /// Opens the price popup for the next level; if the price exceeds the coins, the text turns red
    /// and OK is disabled. Always returns true.
    /// </summary>
    public virtual bool AddStorage()
    {
        RemoveSales ();

        sales = SetSales ();
        int price = Price.BuyFurnitureStorage (data.furniture_stock.level);
        sales.text.SetText ("" + price);
        if (price > data.coin)
        {
            sales.text.SetColor (Color.red);
            Field.ButtonDisabled (sales.ok, DeliveryBoxAlpha, false);
        }

        return true;
    }

    protected void RemoveSales()
    {
        if (sales != null)
        {
            Destroy (sales.root);
            sales = null;
        }
    }

    /// <summary>
    /// Loads the prefab on every call and wraps the clone in a Sales.
    /// </summary>
    protected Sales SetSales()
    {
        var prefab = (GameObject)Resources.Load ("Prefab/Field/FieldStoragePlus");
        var clone = Instantiate (prefab, transform, false);
        clone.name = prefab.name;

        Sales obj = new Sales (clone);
        return obj;
    }

    /// <summary>
    /// The price is read before LevelUp, so it is the cost of the current level; after LevelUp,
    /// level-1 is the slot just bought. Example: level 2 to 3 replaces storages[2]'s reserved
    /// object with a storage, because 2 is now below 3, and the plus button moves to storages[3].
    /// </summary>
    public virtual void FixAddStorage()
    {
        int price = Price.BuyFurnitureStorage(data.furniture_stock.level);
        data.furniture_stock.LevelUp ();
        data.SetCoinCount (data.coin - price);
        data.Save ();
        stock_count.SetFurnitureStockText ();

        int level = data.furniture_stock.level - 1;
        if (storages[level] != null)
        {
            storages[level].RemoveFromTerritory ();
            Destroy (storages[level].gameObject);
        }
        storages[level] = CreateStorage(level);
        SetPlusButton ();
        UI.DelCoinUI (price);

        RemoveSales ();

        var smoke = Common.Smoke.Create(storages[level].transform.parent, storages[level].transform.localPosition, 1.5f);
		smoke.SetFieldMask(true);
        // Smoke is placed one order above m's last order so it draws over the field.
        smoke.SetOrderInLayer(m.last_order_in_layer + 1);
        Sound.PlaySe(Sound.SeType.Smoke);

        main_dog.SetWorkingSpeech ();
    }

    public virtual void CancelAddStorage()
    {
        RemoveSales ();
    }

    /// <summary>
    /// Opens the express popup with the seconds left for box_detail.current_box.
    /// </summary>
    public virtual void ShowDeliveryVideo()
    {
        express_video = new Common.ExpressVideo(Common.StockImage.Type.Furniture, this);
        bg_delivery_accept.SetActive (true);

        int sec = Utils.ReminderTime (data.furniture_stock.delivery_list[box_detail.current_box].time, 600);
        express_video.SetTimer (sec);
        express_video.SetVideoEnabled (AdManager.IsVideoLoadCompleted ());
    }

    /// <summary>
    /// The video button is disabled while playing; PlayedVideo or PlayVideoFailed follows.
    /// </summary>
    public virtual void WatchDeliveryVideo()
    {
        AdManager.PlayVideo (PlayedVideo, PlayVideoFailed);
        express_video.SetVideoEnabled (false);
    }

    public virtual void CloseDeliveryVideo()
    {
        if (express_video != null)
        {
            express_video.Remove ();
            express_video = null;
        }
        bg_delivery_accept.SetActive (false);
    }

    public void FinishedShorteningTimer()
    {
        CloseDeliveryVideo ();
    }

    /// <summary>
    /// Sets the current box's delivery time to 0, sorts the list, saves, closes the detail panel,
    /// and rebuilds the boxes to match the new order before the timer effect; another ad is then
    /// loaded.
    /// </summary>
    public override void PlayedVideo()
    {
        data.furniture_stock.UpdateDeliveryTime (box_detail.current_box, 0);
        data.furniture_stock.SortDeliveryBox (box_detail.current_box);
        data.Save ();

        OnTouchDeliveryBox (box_detail.touch);

        ResetDeliveryBox (3);
        express_video.EffectTimerShorteing ();
        box_detail.SetVideoEnabled (false);
        AdManager.LoadVideo();
    }

    /// <summary>
    /// Requires max no larger than delivery_boxes.Length; old products are removed before new ones
    /// are made, and only filled boxes are enabled. Timer visibility is left as it is.
    /// </summary>
    protected void ResetDeliveryBox(int max)
    {
        Transform ui_bg = GetTerritory (Territory.Type.UI).GetBg ().transform;
        for(int i = 0; i < max; i++)
        {
            if (delivery_boxes[i].product != null)
            {
                delivery_boxes [i].product.Remove (GetTerritory (Territory.Type.UI));
                delivery_boxes [i].product = null;
            }
            delivery_boxes [i].button.SetEnabled (false);

            if(i < GetDeliveryCount())
            {
                SetDeliveryObject (i);
                delivery_boxes [i].button.SetEnabled (true);
            }
        }
    }

    /// <summary>
    /// Removes products only; buttons and timers are left as they are.
    /// </summary>
    void RemoveAllDeliveryBox()
    {
        for(int i = 0; i < 3; i++)
        {
            if(delivery_boxes[i].product != null)
            {
                delivery_boxes [i].product.Remove (GetTerritory (Territory.Type.UI));
                delivery_boxes [i].product = null;
            }
        }
    }


	/// <summary>
	/// Reloads an ad and closes the detail panel; express_video stays open.
	/// </summary>
	void PlayVideoFailed()
	{
        Utils.Log("Furniture PlayVideoFailed");
        AdManager.LoadVideo();
        OnTouchDeliveryBox (box_detail.touch);
	}

    /// <summary>
    /// Returns true only when the detail panel was open, and closes it.
    /// </summary>
    public bool IsBoxShow()
    {
        if (box_detail.touch.gameObject.activeSelf)
        {
            OnTouchDeliveryBox (box_detail.touch);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true only when the sales popup existed, and removes it.
    /// </summary>
    public bool IsSalesShow()
    {
        if(sales != null)
        {
            RemoveSales();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true only when the accept popup existed, and closes it.
    /// </summary>
    public bool IsDeliveryShow()
    {
        if(delivery_accept != null)
        {
            CloseAcceptScreen();
            return true;
        }
        return false;
    }
}
