/*
 * Runs the furniture makeover screen: a tabbed, scrolling list of owned furniture where the player
 * selects an item to place or sell. Init ties touch input to the field camera and opens the frame.
 * Post then builds tabs, stock counter, button area, scroller and makeover button, which
 * CompletedOpen enables. Row previews are built by short coroutines, which a tab switch stops
 * before refilling. The selection lives in select, whose payload pairs a row object with its
 * Furniture; Selected, Sales, FixSales and RemovePopup drive the buttons and clerk popup through
 * the sell flow, which reads and updates stock in data.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

public class FieldMakeover : Field
{
    /// <summary>
    /// Payload held by a Select marker. group_obj is the scroll row the preview sits under; touch
    /// handlers compare it to tell a repeat tap on the same row from a tap on another.
    /// </summary>
    public class SelectContents
    {
        public GameObject group_obj;
        public object contents;

        public SelectContents(GameObject _group_obj, object _contents)
        {
            group_obj = _group_obj;
            contents = _contents;
        }
    }

    /// <summary>
    /// Category of the open tab, used as the index into furniture_scroll_data and
    /// furniture_stock.units.
    /// </summary>
    Furniture.Type current_tab = Furniture.Type.None;

    // TAB

    protected GameObject tab_root;

    protected ButtonObject[] tabs;

    // 背景在庫

    protected Common.StockImage stock_count;

    protected FixUI.FixPos fix_pos_obj;

    // UI

    public ButtonObject fix_button;

    public ButtonObject sales_button;

    public SpriteRenderer ui_bg;

    public FixUI.FixPos fix_pos_ui;

    // 背景Filter

    const float DefaultPosY = 0.95f;
    const float MakeoverPosY = -0.76f;

    const float BgFitlerDefaultPosY = -1.53f;
    const float BGFilterArrowPosY = -1.44f;
    Transform bg_filter;

    // FURNITURE

    protected Scroller scroller;

    protected Common.Select select;

    /// <summary>
    /// Tint for rows whose stock count is zero; TextColor is used for every other count (see
    /// SetStockCount).
    /// </summary>
    public static readonly Color TextColorIgnore = new Color(1f, 0.38f, 0.21f, 0.67f);

    public static readonly Color TextColor = new Color(0.47f, 0.66f, 0.78f, 1f);

    // MAKEOVER

    private ButtonObject makeover_button;

    private FixUI.FixPos fix_pos_makeover;

    // SALES

    protected ButtonObject sales_ok_button;

    protected Transform shop_area;

    protected GameObject price;

    protected CustomText price_text;

    protected Common.CharacterArea shop_popup;

    // CONTENTS

    private long start_time;

    private Vector2 start_pos;

    private static UnityAction aas;

    /// <summary>
    /// The camera comes from the first object tagged Field Camera, so at least one must exist or
    /// objs[0] throws. state becomes Open only after the frame and territories are set up.
    /// </summary>
    public override void Init(Manager m)
    {
        this.tm = base.GetComponent<TouchManager>();
        this.tm.Init();
        GameObject[] objs = GameObject.FindGameObjectsWithTag("Field Camera");
        this.tm.SetTargetCamera(objs[0].GetComponent<Camera>());

        this.SetProperty(m);
        this.OpenFrame();
        this.SetTerritory();

        this.SetCancelTouchEvent(() =>
        {
            UI.CancelControllerButton(UIBottomContents.ControllerType.Furniture);
        });

        this.state = State.Open;
    }

    protected override void Post()
    {
        // TAB

        InitTabs(10);

        // 背景在庫

        InitStockCount(Common.StockImage.Type.Furniture);

        // UI

        InitUIArea();

        // 背景Filter

        bg_filter = transform.Find("bg_filter");
        Utils.SetPosition(bg_filter, new Vector2(bg_filter.localPosition.x, BgFitlerDefaultPosY));
        bg_filter.gameObject.SetActive(false);

        // The starting category comes from the id set on tab_0, not from a fixed type.
        current_tab = (Furniture.Type)tabs[0].id;

        InitScroller(5, this.data.furniture_scroll_data[(int)current_tab], PrefabData.GetScrollFurnitureContents());

        // Only visible rows get previews here; rows brought into view later are filled through
        // InsteadGroup.
        SetFurnitureContents(Furniture.Type.Tv, scroller.GetContents(false));

        SetGroupTop(current_tab);

        // MAKEOVER

        fix_pos_makeover = base.SetFixUI(1f, transform.Find("makeover_area").gameObject);

        makeover_button = fix_pos_makeover.obj.transform.Find("makeover_button").GetComponent<ButtonObject>();
        makeover_button.Init();
        makeover_button.gameObject.SetActive(false);

    }

    /// <summary>
    /// Loads meta_data and, for every row including hidden ones, hides its text panel. It adds the
    /// row's part renderers to the Background territory and its text renderers to the Anonymous
    /// territory. Group refills are then routed to InsteadGroup.
    /// </summary>
    protected void InitScroller(int contents_max, Data.ScrollData meta_data, GameObject contents_prefab)
    {
        Transform bg = GetTerritory(Territory.Type.Background).GetBg().transform;

        scroller = bg.Find("scroller").GetComponent<Scroller>();
        scroller.Init(contents_max, contents_prefab);

        scroller.SetContents(meta_data);

        List<Scroller.Contents> all_contents = scroller.GetContents(true);
        foreach (Scroller.Contents contents in all_contents)
        {
            contents.text_contents.SetActive(false);

            foreach (Renderer ren in contents.GetPartsRenderers())
            {
                GetTerritory(Territory.Type.Background).AddBg(ren);
            }

            foreach (Renderer ren in contents.GetTextRenderers())
            {
                GetTerritory(Territory.Type.Anonymous).AddBg(ren);
            }
        }

        scroller.SetCallback(new UnityAction<Scroller.Group>(this.InsteadGroup));
    }

    /// <summary>
    /// The stock icon starts hidden and CompletedOpen shows it; fix_pos_obj keeps it pinned until
    /// Close releases it.
    /// </summary>
    protected void InitStockCount(Common.StockImage.Type type)
    {
        stock_count = new Common.StockImage(type, GetTerritory(Territory.Type.Frame).transform.Find("stock").gameObject, this.data);

        stock_count.icon.gameObject.SetActive(false);

        stock_count.SetFurnitureStockText();

        fix_pos_obj = base.SetFixUI(0, stock_count.icon.gameObject);

    }

    /// <summary>
    /// Finds the buttons and shop area under the UI territory's background and starts them
    /// disabled. ui_bg and the price label stay hidden until a selection or a sale shows them.
    /// </summary>
    protected void InitUIArea()
    {
        Transform ui = GetTerritory(Territory.Type.UI).GetBg().transform;

        ui_bg = ui.Find("bg").GetComponent<SpriteRenderer>();

        fix_button = ui.Find("fix_button").GetComponent<ButtonObject>();

        Field.ButtonDisabled(fix_button, 0.2f);

        fix_pos_ui = SetFixUI(1f, ui.Find("sales_area").gameObject);

        sales_button = fix_pos_ui.obj.transform.Find("sales_button").GetComponent<ButtonObject>();

        Field.ButtonDisabled(sales_button);

        this.ui_bg.gameObject.SetActive(false);

        sales_ok_button = ui.Find("sales_ok_button").GetComponent<ButtonObject>();

        Field.ButtonDisabled(sales_ok_button, 0);

        this.shop_area = this.fix_pos_ui.obj.transform.Find("shop");

        this.price = shop_area.Find("price").gameObject;
        this.price_text = price.transform.Find("text").GetComponent<CustomText>();
        this.price_text.Init();
        this.price.SetActive(false);
    }

    /// <summary>
    /// Collects buttons named tab_0, tab_1 and so on under the tab root, stopping at the first
    /// missing name, so any unused slots stay null; later loops skip them. tab_0 is shown pressed
    /// as the starting tab.
    /// </summary>
    protected void InitTabs(int max)
    {
        this.tabs = new ButtonObject[max];

        tab_root = GetTerritory(Territory.Type.FieldOutside).GetBg().transform.Find("root").gameObject;

        for (int i = 0; i < this.tabs.Length + 1; i++)
        {
            Transform t = tab_root.transform.Find("tab_" + i);
            if (t == null) break;

            ButtonObject button = t.GetComponent<ButtonObject>();

            Field.ButtonDisabled(button);
            this.tabs[i] = button;
        }

        this.tabs[0].Depression();
        this.tabs[0].PushedUp();
    }

    public override Territory GetDefaultTerritory()
    {
        return GetTerritory(Territory.Type.Background);
    }

    /// <summary>
    /// Scrolls to the y of the category's first group; an empty category leaves the scroll position
    /// unchanged.
    /// </summary>
    private void SetGroupTop(Furniture.Type type)
    {
        if (this.data.furniture_scroll_data[(int)type].groups.Count > 0)
        {
            scroller.SetPointTop(this.data.furniture_scroll_data[(int)type].groups[0].y);
        }
    }

    /// <summary>
    /// For each row, reads its stock by category and row id and starts one coroutine to build its
    /// preview.
    /// </summary>
    private void SetFurnitureContents(Furniture.Type type, List<Scroller.Contents> contents)
    {
        for (int i = 0; i < contents.Count; i++)
        {
            int id = contents[i].id;

            int count = this.data.furniture_stock.units[(int)type].counts[id];

            StartCoroutine(this.AsyncSetFurniture(count, type, id, contents[i]));
        }
    }

    /// <summary>
    /// The build waits at least one frame, so a StopAllCoroutines call from a tab switch in that
    /// time cancels it.
    /// </summary>
    private IEnumerator AsyncSetFurniture(int count, Furniture.Type type, int furniture_id, Scroller.Contents content)
    {
        yield return new WaitForSeconds(0.001f);

        // Touch listeners for selecting are attached only when count >= 0; a count of -1 gets the
        // cancel-only listener and the Uniform mask below.
        Furniture furniture = SetFurniture(type, furniture_id, content.obj, count >= 0);
        furniture.transform.SetParent(content.obj.transform);

        Utils.SetPosition(furniture.transform, new Vector2(0.1f, FurnitureData.GetPartsData(type, furniture_id).ui_pos_y));

        // A reused row may still hold an earlier preview and lock. Both are removed from their
        // territories before the new preview is attached.
        if (content.product != null)
        {
            GetTerritory(Territory.Type.Background).RemoveFurniture(content.product.GetComponent<Furniture>());

            if (content.lock_area != null)
            {
                content.lock_area.RemoveTerritory();
            }
        }

        content.SetProduct(furniture.gameObject, furniture.touch);

        if (count == -1)
        {
            furniture.FieldMask(MaterialData.Type.Uniform);
        }
        else
        {
            furniture.FieldMask(MaterialData.Type.CharacterNoLighting);
        }

        // Negative counts are shown as 0.
        SetStockCount(content, count);

        Data.AreaData.eArea area = Furniture.GetSaleArea(type, furniture_id);

        // An item sold by a store whose reg is 0 gets a lock overlay. Tapping the lock plays the
        // deny and asks UIMission.Condition for a Store mission with index area - 1; if one comes
        // back, it is positioned at this row.
        if (area != Data.AreaData.eArea.NONE && this.data.store_data[(int)area].reg == 0)
        {
            content.lock_area = new Common.Lock(furniture.transform, new Vector2(0f, 0.04f), Common.Lock.Types.None);
            content.lock_area.FieldMask(content.text_contents.bg.sortingOrder);
            content.lock_area.SetTerritory(GetTerritory(Territory.Type.Anonymous));
            UnityAction callback = new UnityAction(() =>
            {
                content.lock_area.Deny();
                UIMission mission = UIMission.Condition(m, Data.MissionData.CategoryType.Store, (int)area - 1, furniture.transform);
                if(mission != null) mission.SetPosition(Data.ShopType.Furniture, content.index);
            });
            content.lock_area.SetTouchEvent(new Vector2(0.26f, 0.26f), callback);
        }
    }

    /// <summary>
    /// Creates the preview facing ui_dir at the zero position and puts its collider on the Sub
    /// Contents layer. The row object and the furniture are stored in the touch params, which
    /// SetSelectContents reads back.
    /// </summary>
    private Furniture SetFurniture(Furniture.Type type, int furniture_id, GameObject group_obj, bool touch_enabled)
    {
        FurnitureData.PartsData parts_data = FurnitureData.GetPartsData(type, furniture_id);

        Furniture furniture = Furniture.Create(this, type, furniture_id, parts_data.ui_dir, Vector2.zero, -1, true);

        TouchEvent touch = furniture.touch;
        touch.gameObject.layer = LayerMask.NameToLayer("Sub Contents");
        touch.param.value_obj1 = group_obj;
        touch.param.value_obj2 = furniture;

        SetTouchEventListener(touch, touch_enabled);

        GetTerritory(Territory.Type.Background).AddFurniture(furniture);

        return furniture;
    }

    /// <summary>
    /// Pending preview coroutines and the selection are cleared before current_tab changes, because
    /// a pending coroutine still holds the old tab's type and id.
    /// </summary>
    public void PushedFurnitureTab(ButtonObject button)
    {
        StopAllCoroutines();

        RemoveSelect();

        current_tab = (Furniture.Type)button.id;

        scroller.SetContents(this.data.furniture_scroll_data[(int)current_tab]);

        SetGroupTop(current_tab);

        List<Scroller.Contents> contents = scroller.GetContents(false);
        SetFurnitureContents(current_tab, contents);

        scroller.ShowScrollBar();
    }

    /// <summary>
    /// Called by the scroller when a group's rows change; builds previews for that group's rows
    /// under the current tab.
    /// </summary>
    protected virtual void InsteadGroup(Scroller.Group group)
    {
        List<Scroller.Contents> contents = scroller.GetContents(group, false);
        SetFurnitureContents(current_tab, contents);
    }

    /// <summary>
    /// Enables everything Post left hidden or disabled once the open animation finishes.
    /// </summary>
    protected override void CompletedOpen(bool first_time)
    {
        this.bg_filter.gameObject.SetActive(true);
        this.stock_count.icon.gameObject.SetActive(true);
        Field.ButtonDisabled(this.fix_button, 0.2f, false);

        for (int i = 0; i < tabs.Length; i++)
        {
            if (tabs[i] != null) Field.ButtonEnabled(tabs[i]); 
        }

        this.makeover_button.gameObject.SetActive(true);
        this.makeover_button.SetEnabled(true);

        scroller.SetEnabled(true);
    }

    protected override void SetFixUIScale()
    {
    }

    private void Update()
    {
        FieldUpdate();
    }

    /// <summary>
    /// Clamps negatives to 0 before formatting; e.g. -1 shows as "  0" with the TextColorIgnore
    /// tint.
    /// </summary>
    public static void SetStockCount(Scroller.Contents content, int count)
    {
        count = count < 0 ? 0 : count;
        content.SetText(GetStockCountStr(count));
        content.SetBgColor(count == 0 ? TextColorIgnore : TextColor);
    }
  
    /// <summary>
    /// Pads single digits to three characters with leading spaces: 7 becomes "  7", while 12 and
    /// 105 stay as they are.
    /// </summary>
    public static string GetStockCountStr(int count)
    {
        string str = count.ToString();
        return str.Length == 1 ? str.PadLeft(3, ' ') : str;
    }

    private void SetButtonEnabled(ButtonObject button, bool enabled)
    {
        if (enabled) Field.ButtonEnabled(button);
        else Field.ButtonDisabled(button, 0.2f, false);
    }

    /// <summary>
    /// Shows the button panel, returns the sales button to its raised look and clears the current
    /// button in its group.
    /// </summary>
    protected void UIEnabled(bool enabled_fix_button, bool enabled_sales_button)
    {
        SetButtonEnabled(fix_button, enabled_fix_button);
        SetButtonEnabled(sales_button, enabled_sales_button);

        this.ui_bg.gameObject.SetActive(true);

        sales_button.Convex();
        UI.SetCurrentButton(sales_button.group, null);
    }

    protected void UIDisabled()
    {
        SetButtonEnabled(fix_button, false);
        SetButtonEnabled(sales_button, false);
        this.ui_bg.gameObject.SetActive(false);
    }

    /// <summary>
    /// Old listeners are removed first so repeated calls don't stack handlers. Enabled previews
    /// select on tap, while disabled ones only clear the selection on release.
    /// </summary>
    protected void SetTouchEventListener(TouchEvent touch, bool enabled)
    {
        touch.ClickDown.RemoveAllListeners();
        touch.ClickUp.RemoveAllListeners();
            
        if(enabled == true)
        {
            touch.ClickDown.AddListener(() =>
            {
                OnTouchProductDown(touch);
            });
            touch.ClickUp.AddListener(() =>
            {
                OnTouchProduct(touch);
            });
        }
        else
        {
            touch.ClickUp.AddListener(() =>
            {
                OnTouchProductCancel(touch);
            });
        }
    }

    protected void OnTouchProductCancel(TouchEvent touch)
    {
        RemoveSelect();
    }

    /// <summary>
    /// Ticks from DateTime.Now count 100 ns units; the touch point is stored in this field's local
    /// space.
    /// </summary>
    protected void OnTouchProductDown(TouchEvent touch)
    {
        start_time = System.DateTime.Now.Ticks;
        start_pos = transform.InverseTransformPoint(touch.param.pos);
    }

    /// <summary>
    /// A tap counts only when the scroller is still, ReminderTime returns a positive value and the
    /// finger moved less than 0.05 in local units. The current selection is always removed first.
    /// Tapping the same row again only plays the cancel sound and leaves nothing selected, while a
    /// tap on another row, or with nothing selected, selects the tapped furniture.
    /// </summary>
    protected void OnTouchProduct(TouchEvent touch)
    {
        if (scroller.scroll_dir == Scroller.ScrollDir.None)
        {
            float time = Utils.ReminderTime(start_time, 0.5f);
            if (time > 0
                && Vector2.Distance(start_pos, transform.InverseTransformPoint(touch.param.pos)) < 0.05f)
            {
                SelectContents remove = RemoveSelect();
                if (remove != null
                    && remove.group_obj == touch.param.value_obj1)
                {
                    Sound.PlaySe(Sound.SeType.Cancel);
                }
                else if (select == null 
                    || (remove != null && remove.group_obj != touch.param.value_obj1))
                {
                    SetSelectContents(touch.param);
                }
            }
        }
    }

    /// <summary>
    /// Scales by 100, rounds up and tests parity: 0.25 gives 25, which is odd; 0.5 gives 50, which
    /// is even.
    /// </summary>
    public static bool IsOdd(float value)
    {
        return !(Mathf.CeilToInt(value * 100f) % 2 == 0);
    }

    /// <summary>
    /// The frame is the collider region padded by 0.08 in width and 0.1 in height, shifted left by
    /// half of (width - 0.12). E.g. width 0.5 gives size x 0.58 and pos.x -0.19; 0.5 is even, so
    /// Ceil3rd(-0.19) is used. Odd widths also add the region's offset and position before
    /// rounding.
    /// </summary>
    public static Common.Select GetSelect(Transform t, Furniture.Type type, int furniture_id, object selected)
    {
        FurnitureData.PartsData parts = FurnitureData.GetPartsData(type, furniture_id);

        FurnitureData.RegionParts region = parts.set[(int)parts.ui_dir].touch_collider.region;

        Vector2 size = new Vector2(region.size.x + 0.08f, region.size.y + 0.1f);

        Vector2 pos = new Vector2((region.size.x - 0.12f) * -0.5f, -0.05f);

        if (FieldMakeover.IsOdd(region.size.x))
        {
            pos.x = Utils.Ceil3rdUp(pos.x + (region.offset.x + region.pos.x));
        }
        else
        {
            pos.x = Utils.Ceil3rd(pos.x);
        }

        return Common.Select.Create(t, pos, size, size, selected);
    }

    /// <summary>
    /// The marker takes the sorting order of the first shadow when there is one. Stock is read from
    /// current_tab, so the tapped furniture is taken to belong to the open tab.
    /// </summary>
    protected virtual void SetSelectContents(TouchEvent.Param param)
    {
        Furniture furniture = (Furniture)param.value_obj2;

        SelectContents contents = new SelectContents(param.value_obj1, furniture);
        select = GetSelect(param.value_obj1.transform, furniture.type, furniture.id, contents);

        if (furniture.shadows.Count > 0)
        {
            select.SetOrderInLayer(furniture.shadows[0].GetSpriteRenderer().sortingOrder);
        }

        int stock_count = this.data.furniture_stock.units[(int)current_tab].counts[furniture.id];

        Selected(furniture, false, stock_count);
    }

    /// <summary>
    /// Shows the price and creates a new clerk popup inside shop_area; CloseSales removes it.
    /// </summary>
    protected void OpenSales(int sales_price)
    {
        price.SetActive(true);
        this.price_text.SetText("" + sales_price);

        this.shop_popup = new Common.CharacterArea(Common.CharacterArea.Type.Popup, this.m, shop_area, Character.Type.Cat, 0, FieldShop.Clerk.Cloth, CharacterUI.UIType.Status);
        this.shop_popup.SetPosition(new Vector2(0.74f, -0.13f));
    }

    /// <summary>
    /// When no popup is open only the price is hidden; Close, Unselected and CancelSales all call
    /// this.
    /// </summary>
    protected void CloseSales()
    {
        price.SetActive(false);

        if(this.shop_popup != null)
        {
            this.shop_popup.character.RemoveSpeech();
            this.shop_popup.Remove();
            this.shop_popup = null;
        }
    }

    /// <summary>
    /// Releases the three pinned UI entries and turns off what CompletedOpen turned on before
    /// handing over to base.Close.
    /// </summary>
    public override void Close(bool immediate = false)
    {
        scroller.SetEnabled(false);

        FixUI.RemoveFixPos(fix_pos_obj);
        FixUI.RemoveFixPos(fix_pos_ui);
        FixUI.RemoveFixPos(fix_pos_makeover);

        this.bg_filter.gameObject.SetActive(false);
        this.stock_count.icon.gameObject.SetActive(false);

        Field.ButtonDisabled(this.fix_button, false);
        Field.ButtonDisabled(this.sales_button, false);
        Field.ButtonDisabled(this.sales_ok_button, false);

        this.CloseSales();

        this.makeover_button.gameObject.SetActive(false);

        for (int i = 0; i < tabs.Length; i++)
        {
            if (tabs[i] != null) Field.ButtonDisabled(tabs[i], false);
        }

        base.Close(immediate);
    }

    /// <summary>
    /// Placing needs stock above 0, an item that isn't current and data.IsSetFurniture(); selling
    /// needs only stock above 0. E.g. stock 2 with IsSetFurniture false enables only the sales
    /// button.
    /// </summary>
    public virtual void Selected(object contents, bool current_object, int stock_count)
    {
        Sound.PlaySe(Sound.SeType.Character_Touch);

        bool setfurniture = this.data.IsSetFurniture();
        UIEnabled(!current_object && stock_count > 0 && setfurniture, stock_count > 0);
    }

    /// <summary>
    /// RemoveSelect and Unselected call each other. The loop ends because RemoveSelect nulls select
    /// before calling here, so the inner RemoveSelect returns at once.
    /// </summary>
    public virtual void Unselected()
    {
        RemoveSelect();

        Field.ButtonDisabled(this.sales_ok_button, 0f, false);
        CloseSales();

        UIDisabled();
    }

    /// <summary>
    /// Returns the removed payload, or null when nothing was selected.
    /// </summary>
    protected SelectContents RemoveSelect()
    {
        SelectContents contents = null;
        if (select != null)
        {
            contents = (SelectContents)select.selected;
            select.Remove();
            select = null;

            Unselected();
        }
        return contents;
    }

    /// <summary>
    /// Needs a live selection; passes the selected furniture's type and id to the bottom UI for
    /// placement.
    /// </summary>
    public void Set()
    {
        SelectContents select_contents = select.selected as SelectContents;
        Furniture furniture = select_contents.contents as Furniture;

        UI.ChgUIBottomMakeover(furniture.type, furniture.id);
    }

    /// <summary>
    /// Opens the sale confirmation: placing is disabled, the OK button enabled and the popup shown
    /// with the price from Price.SalesFurniture.
    /// </summary>
    public virtual void Sales(ButtonObject button)
    {
        Furniture furniture = (select.selected as SelectContents).contents as Furniture;

        Field.ButtonDisabled(this.fix_button, 0f, false);
        Field.ButtonEnabled(this.sales_ok_button);

        OpenSales(Price.SalesFurniture(furniture.type, furniture.id));
    }

    /// <summary>
    /// Sells one unit. It shows smoke over the preview one order above m.last_order_in_layer, adds
    /// the coins, decrements the stock and saves, then updates each visible row with the sold id.
    /// The clerk thanks the player and, after 1.5 seconds, RemovePopup decides what stays selected.
    /// </summary>
    public virtual void FixSales()
    {
        Furniture furniture = (select.selected as SelectContents).contents as Furniture;

        Common.Smoke smoke = Common.Smoke.Create(furniture.transform.parent, new Vector2(0f, 0f), 0.6f);
        smoke.SetFieldMask(true);
        smoke.SetOrderInLayer(m.last_order_in_layer + 1);

        Sound.PlaySe(Sound.SeType.Smoke);

        int sales = Price.SalesFurniture(furniture.type, furniture.id);
        this.data.SetCoinCount(this.data.coin + sales);

        UI.AddCoinUI(sales);

        FixShopPopup(new UnityAction(() =>
        {
            RemovePopup(furniture);
        }));

        // The stock is decremented and saved before the rows are refreshed, so they show the new
        // count.
        this.data.furniture_stock.DelStock(furniture.type, furniture.id, 1);
        this.data.Save();
        stock_count.SetFurnitureStockText();

        List<Scroller.Contents> contents = scroller.GetContents(false);
        foreach (Scroller.Contents content in contents)
        {
            if (content.id == furniture.id)
            {
                SetStockCount(content, this.data.furniture_stock.units[(int)furniture.type].counts[furniture.id]);
            }
        }
    }

    public virtual void CancelSales()
    {
        Field.ButtonEnabled(fix_button);
        Field.ButtonDisabled(sales_ok_button, 0f, false);
        CloseSales();
    }

    /// <summary>
    /// Disables the sales buttons while the thanks speech plays; the popup's remove timer runs
    /// callback after 1.5 seconds.
    /// </summary>
    protected void FixShopPopup(UnityAction callback)
    {
        sales_button.SetEnabled(false);

        Field.ButtonDisabled(sales_ok_button, 0.4f, false);

        price.SetActive(false);

        this.shop_popup.character.SetThanksSpeech();
        this.shop_popup.character.SetSpeechMask(LayerMask.NameToLayer("UI"));
        this.shop_popup.character.SetSpeechOpposite(-0.12f);
        this.shop_popup.SetRemoveTimer(1.5f, callback);
    }

    /// <summary>
    /// Restores the buttons and closes the popup. The item stays selected while stock remains,
    /// otherwise the selection is cleared; e.g. selling the last of one unit leaves 0 and calls
    /// Unselected.
    /// </summary>
    private void RemovePopup(Furniture furniture)
    {
        this.sales_button.Convex();
        UI.SetCurrentButton(sales_button.group, null);

        this.CancelSales();

        int stock_count = this.data.furniture_stock.units[(int)current_tab].counts[furniture.id];
        if (stock_count > 0)
        {
            Selected(furniture, false, stock_count);
        }
        else
        {
            Unselected();
        }
    }
}
