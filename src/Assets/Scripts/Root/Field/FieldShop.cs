/*
 * Runs a two-floor shop scene in which one list of furniture or clothes is shown at a time on a
 * store backdrop that slides vertically between a near and a far area. Post builds the doors,
 * carpet, floor buttons, stock display, clerk and replacement timer, and lays out the furniture
 * list; CompletedOpen then enables the controls for the current floor. Each frame, Update steps
 * the slide, the clerk's wait timer and the replacement countdown. A product tap opens a Sales
 * window; FixBuy spends coins and queues a delivery, and the clerk's speech callback opens an
 * express-video panel whose close marks the bought product sold out. The floor field picks the
 * furniture or clothes branch in most methods, and ChangeFloor swaps the whole display.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Shop field; floor decides which product list is live (index 0 of data.shop_data.products for
/// furniture, 1 for clothes), and floor_area decides which half of the store is scrolled into view.
/// </summary>
public class FieldShop : Field {
    /// <summary>
    /// Highlight drawn around the selected product; RemoveSelect hands back its Product and nulls
    /// it, so null here means nothing is selected.
    /// </summary>
    protected Common.Select select;
    /// <summary>
    /// Store y while the far area is shown; the downward slide in Move is clamped to this value.
    /// </summary>
    private const float DepthPosY = -1.2f;
    /// <summary>
    /// Per-frame step of the store slide; going from 0 to -1.2 at 0.04 a frame takes about 30
    /// frames.
    /// </summary>
    private const float Quentity = 0.04f;

    /// <summary>
    /// Current floor; only Furniture and Clothes are handled, so any other value matches none of
    /// the if/else branches below.
    /// </summary>
    public Data.ShopType floor;

    /// <summary>
    /// Translucent tint for the floor button that can't be pressed (the floor already shown).
    /// </summary>
    private static readonly Color IgnoreFloorButtonColor = new Color(1.0f, 1.0f, 1.0f, 0.4f);

    /// <summary>
    /// Values index CursorPos, CursorReversedY and the first dimension of ProductPosY.
    /// </summary>
    public enum FloorArea {
        Near,
        Far,
        Max,
    }
    /// <summary>
    /// Starts at Near (the enum default); StartMoveFloor toggles it and ChangeFloor forces it to
    /// Far.
    /// </summary>
    public FloorArea floor_area;
    /// <summary>
    /// Cursor position for each FloorArea, at the same x and only the y differs.
    /// </summary>
    private static readonly Vector2[] CursorPos = new Vector2[] {
        new Vector2(-0.43f, 0.85f),
        new Vector2(-0.43f, 0.04f),
    };
    /// <summary>
    /// Whether the cursor button is flipped vertically for each FloorArea, so in Far it points the
    /// other way.
    /// </summary>
    private static readonly bool[] CursorReversedY = new bool[] {
        false,
        true,
    };
    /// <summary>
    /// Position of the bg_delivery_video backdrop; OnTouch keeps its y but may move its x and
    /// narrow it to fit the Sales window.
    /// </summary>
    private static readonly Vector2 MaskPos = new Vector2(-1.73f, -0.52f);
    private static readonly Vector2 MaskSize = new Vector2(3.47f, 1.04f);

    /// <summary>
    /// Background "Store" transform; every product root is parented to it, so sliding it moves all
    /// products at once.
    /// </summary>
    protected Transform store;
    protected Carpet carpet;
    /// <summary>
    /// Recolours the floor carpet: Set1F for the furniture floor, Set2F for the clothes floor.
    /// </summary>
    public class Carpet {
        public SpriteRenderer cloth_base;
        public SpriteRenderer cloth_1;
        public SpriteRenderer cloth_2;
        public SpriteRenderer design;
        private static readonly Color ClothBaseColor1F = new Color(0.98f, 0.57f, 0.46f);
        private static readonly Color Cloth1Color1F = new Color(0.87f, 0.29f, 0.29f);
        private static readonly Color Cloth2Color1F = new Color(0.93f, 0.31f, 0.31f);
        private static readonly Color ClothBaseColor2F = new Color(0.79f, 0.90f, 0.77f);
        private static readonly Color Cloth1Color2F = new Color(0.63f, 0.72f, 0.28f);
        private static readonly Color Cloth2Color2F = new Color(0.72f, 0.79f, 0.46f);
        private static readonly float DesignColor = 0.42f;
        public void Set1F() {
            cloth_base.color = ClothBaseColor1F;
            cloth_1.color = Cloth1Color1F;
            cloth_2.color = Cloth2Color1F;
            // The design layer is passed through Utils.Alpha with DesignColor instead of getting a
            // full colour like the cloth layers.
            design.color = Utils.Alpha(design.color, DesignColor);
        }
        public void Set2F() {
            cloth_base.color = ClothBaseColor2F;
            cloth_1.color = Cloth1Color2F;
            cloth_2.color = Cloth2Color2F;
            design.color = Utils.Alpha(design.color, DesignColor);
        }
    }
    /// <summary>
    /// Arrow button whose position and flip tell which way the next floor slide goes.
    /// </summary>
    private ButtonObject cursor;

    /// <summary>
    /// Set by StartMoveFloor and cleared by Move once the threshold is reached; while it is true,
    /// MoveStore steps the store every frame.
    /// </summary>
    public bool floor_moving;
    /// <summary>
    /// Holds both floor buttons; hidden until CompletedOpen and again on Close.
    /// </summary>
    private GameObject floor_button;
    private ButtonObject b_clothes;
    private ButtonObject b_furniture;
    /// <summary>
    /// Screen-fixed UI anchors registered with FixUI in Post and removed in Close.
    /// </summary>
    private FixUI.FixPos fix_pos_stock, fix_pos_obj;
    private FixUI.FixPos fix_timer_pos;

    /// <summary>
    /// Countdown gauge for the product replacement, filled by UpdateTimer.
    /// </summary>
    private Gauge replace_timer;
    /// <summary>
    /// Prompt offering a video to replace the products; played forwards to show it and with
    /// mirrored arguments to hide it.
    /// </summary>
    private Animation replacement_video;
    private ButtonObject b_replacement_video;

    /// <summary>
    /// Open-door clip names indexed by Door.Type: the first for Entrance, the second for Elevator.
    /// </summary>
    private static readonly string[] DoorOpenAnim = new string[] {
        "ShopOpenDoor",
        "ShopOpenElevator"
    };

    // 2F
    private Common.Lock lock_2f;
    /// <summary>
    /// True from FixBuy until CloseDeliveryVideo; OnTouch ignores product taps while it is set.
    /// </summary>
    private bool purchasing;
    private UnityAction openning_callback;

    /// <summary>
    /// Width and height of one product slot; GetFurniturePos only packs items whose summed widths
    /// stay under 0.64.
    /// </summary>
    private const float ProductAreaX = 0.64f;
    private const float ProductAreaY = 0.46f;
    /// <summary>
    /// Column of a slot; Max is the column count (2) used by the slot index math.
    /// </summary>
    public enum FloorX {
        Left,
        Right,
        Max,
    }
    /// <summary>
    /// Row of a slot; Max is the row count (2) used by the slot index math.
    /// </summary>
    public enum FloorY {
        Lower,
        Upper,
        Max,
    }
    /// <summary>
    /// Left x of each column, indexed by FloorX.
    /// </summary>
    private static readonly float[] ProductPosX = new float[] {
        0.0f, 1.07f
    };

    /// <summary>
    /// Base y of a row, indexed [FloorArea, FloorY]: Near rows at -0.66 and -0.20, Far rows at 0.52
    /// and 0.98.
    /// </summary>
    private static readonly float[,] ProductPosY = new float[,] {
        { -0.66f, -0.20f },
        { 0.52f, 0.98f }
    };

    /// <summary>
    /// Wraps one animated door (entrance or elevator) with its open clip and sound.
    /// </summary>
    public class Door {
        public enum Type {
            Entrance,
            Elevator,
            Max,
        }
        private Type type;
        public Transform root;
        private Animation anim;
        public GameObject door_L;
        public GameObject door_R;
        /// <summary>
        /// Coroutine: waits time seconds, then runs the open clip with arguments mirrored from Open
        /// (-1, 1 instead of 1, 0); started right after Open so the door shuts on its own.
        /// </summary>
        public IEnumerator Close(int time) {
            yield return new WaitForSeconds(time);
            Sound.PlaySe(Sound.SeType.AutoDoor);
            Utils.Play(anim, DoorOpenAnim[(int)type], -1.0f, 1.0f);
        }
        /// <summary>
        /// Instant variant: samples the open clip at 0, 0 instead of playing it, with no delay; the
        /// door sound still plays.
        /// </summary>
        public void Close() {
            Sound.PlaySe(Sound.SeType.AutoDoor);
            Utils.Sample(anim, DoorOpenAnim[(int)type], 0, 0);
        }
        public void Open() {
            Sound.PlaySe(Sound.SeType.AutoDoor);
            Utils.Play(anim, DoorOpenAnim[(int)type], 1.0f, 0.0f);
        }
        /// <summary>
        /// Needs an Animation component and children named frame_L and frame_R; Transform.Find
        /// returns null for a missing child, so .gameObject would throw NullReferenceException.
        /// </summary>
        public Door(Type _type, Transform t) {
            type = _type;
            root = t;
            anim = root.GetComponent<Animation>();
            door_L = root.transform.Find("frame_L").gameObject;
            door_R = root.transform.Find("frame_R").gameObject;
        }
    }
    private Door entrance;
    private Door elevator;

    /// <summary>
    /// Plate text that ChangeFloor sets to "1F" or "2F".
    /// </summary>
    private CustomText floor_text;

    private Common.StockImage stock;

    /// <summary>
    /// Open price window, or null when none; RemoveSales destroys it.
    /// </summary>
    public Sales sales;
    /// <summary>
    /// Express delivery panel opened by FinishedGood after a purchase; null when closed.
    /// </summary>
    public Common.ExpressVideo express_video;
    /// <summary>
    /// Backdrop behind the Sales window and the express panel; shown by OnTouch and FinishedGood,
    /// hidden by RemoveSales and CloseDeliveryVideo.
    /// </summary>
    private SpriteRenderer bg_delivery_video;
    /// <summary>
    /// Popup clerk portrait, created by OnTouch and by FinishedGood; whichever of RemoveSales or
    /// CloseDeliveryVideo runs first removes it.
    /// </summary>
    private Common.CharacterArea character_area;

    [System.Serializable]
    public class Clerk {
        public Character character;
        public Speech speech;
        public RouteNode target;
        /// <summary>
        /// ClerkService adds Time.deltaTime to timer and runs action once when it reaches timeout.
        /// </summary>
        public float timer;
        public float timeout;
        public UnityAction action;
        /// <summary>
        /// Wait means a timer is counting, Chase means following the dog to a temporary node, Stay
        /// means idle.
        /// </summary>
        public State state = State.Stay;
        /// <summary>
        /// Outfit shared by the clerk and its popup portraits; only tops (4) is used when dressing
        /// the field character.
        /// </summary>
        public static readonly Clothes.Set Cloth = new Clothes.Set(
            (int)Clothes.Type.None, 4,
            (int)Clothes.Type.None
        );
        public enum State {
            Wait,
            Chase,
            Stay,
        }
    }
    public Clerk clerk = new Clerk();
    /// <summary>
    /// Vertical gap the clerk keeps from the dog when it walks up to it.
    /// </summary>
    private const float CLERK_DISTANCE = 0.25f;

    public FieldShop() { }

    /// <summary>
    /// A cancelled touch closes the shop controller; BGM is switched to the small volume and this
    /// field's track.
    /// </summary>
    public override void Init(Manager m) {
        base.Init(m);
        SetCancelTouchEvent(() => {
            UI.CancelControllerButton(UIBottomContents.ControllerType.Shop);
        });
        main_dog.FieldCookingMask();
        Sound.SetBgmSmall();
        Sound.PlayBgm(type, true);
        ShowNative(type);
    }

    /// <summary>
    /// Products currently built on the store; filled by coroutines, so it lags a frame behind
    /// SetDisplayFurniture or SetDisplayClothes.
    /// </summary>
    List<Product> products = new List<Product>();
    /// <summary>
    /// One displayed slot item: its root under store, its contents, its price card and any extra
    /// renderers.
    /// </summary>
    public class Product {
        /// <summary>
        /// Index of the item in the floor's data list, used to look the item up again and to mark
        /// it sold out.
        /// </summary>
        public int product_id;
        public GameObject root;
        /// <summary>
        /// GameObject holding the furniture, mannequin or sold-out sign, stored as an object and
        /// cast back where used.
        /// </summary>
        public System.Object contents;
        /// <summary>
        /// Null once sold out; the sold-out helpers check it so a second call does nothing.
        /// </summary>
        public FurnitureParts price_card;
        /// <summary>
        /// Extra clothes renderers registered with the Background territory; must be removed from
        /// it before their root is destroyed.
        /// </summary>
        public List<Renderer> bg_object = new List<Renderer>();
        public FieldShop.FloorX floor_x;
    }

    /// <summary>
    /// Product captured in FixBuy before Unselected clears select, so SetProductToSoldout can still
    /// find it after the delivery video.
    /// </summary>
    private Product select_product;

    /// <summary>
    /// 準備()
    /// </summary>
    protected override void Post() {
        // Replace runs and is saved before any product list is read, so the layout below reads
        // data.shop_data.products after this call.
        data.shop_data.Replace();
        data.Save();

        main_dog.SetTerritory(GetDefaultTerritory());
        main_dog.SetPurposePos(Target.Purpose.AnonymousEnter);
        main_dog.SetGraphics();

        // All products are parented under this Store transform through SetContents.
        store = GetTerritory(Territory.Type.Background).GetBg().transform.Find("Store");
        elevator = new Door(Door.Type.Elevator, store.Find("elevator"));
        // The shop opens on the furniture list, so the carpet starts in 1F colours.
        SetCarpet(store);

        // SetButtonによって扉に隠れてしまうため、Territory.Typeを変更
        Transform t = GetTerritory(Territory.Type.UI).GetBg().transform;
        // The cursor stays disabled until CompletedOpen.
        cursor = t.Find("cursor").GetComponent<ButtonObject>();
        cursor.Init();
        cursor.SetEnabled(false);

        entrance = new Door(Door.Type.Entrance, t.Find("door"));

        floor_button = t.Find("floor_button").gameObject;
        // Keeps floor_button fixed on the UI camera; removed again in Close.
        fix_pos_obj = new FixUI.FixPos(0.0f, -1.0f, floor_button, UI.GetUICamera());
        FixUI.AddFixPos(fix_pos_obj);

        b_clothes = floor_button.transform.Find("clothes").GetComponent<ButtonObject>();
        b_clothes.Init();
        b_clothes.SetEnabled(false);

        // The 2F lock icon is only made when the tutorial reports a pending 2F achievement or the
        // shop unlock is pending; Open2F and DenyClothesButton use it.
        if(Tutorial.IsShop2FAchievement() != null || UI.IsPendingUnlock(Common.Lock.Types.Shop)) {
            lock_2f = new Common.Lock(b_clothes.transform, new Vector2(0.09f, 0.09f), Common.Lock.Types.Shop);
        }

        b_furniture = floor_button.transform.Find("furniture").GetComponent<ButtonObject>();
        b_furniture.Init();
        b_furniture.SetEnabled(false);
        // Post always lays out list 0 (furniture), so the furniture button starts faded;
        // CompletedOpen enables the other floor's button.
        b_furniture.SetButtonColor(IgnoreFloorButtonColor);

        floor_button.SetActive(false);

        Renderer plate = t.Find("plate").GetComponent<Renderer>();
        floor_text = plate.transform.Find("text").GetComponent<CustomText>();
        floor_text.Init();
        // The plate text is drawn in the UI territory and tracked in text_data.
        GetTerritory(Territory.Type.UI).AddBg(floor_text.GetRenderer());
        text_data.Add(floor_text);

        // Stock counter anchored to the Frame territory; its icon stays hidden until the open
        // completes.
        fix_pos_stock = SetFixUI(0.0f, GetTerritory(Territory.Type.Frame).transform.Find("stock_area").gameObject);
        stock = new Common.StockImage(Common.StockImage.Type.Furniture, fix_pos_stock.obj.transform.Find("stock").gameObject, data);
        stock.icon.gameObject.SetActive(false);
        SetStockCount();
        // Builds the furniture display from list 0, which matches the 1F carpet set above.
        SetDisplayFurniture(data.shop_data.products[0].list);

        bg_delivery_video = GetTerritory(Territory.Type.Frame).transform.Find("bg_delivery_video").GetComponent<SpriteRenderer>();
        bg_delivery_video.gameObject.SetActive(false);

        // The clerk is a cat character wearing Clerk.Cloth tops and masked like the dog.
        clerk.character = Character.Create(this, Character.Type.Cat);
        clerk.character.AddClothesTops(Clerk.Cloth.tops);
        clerk.character.FieldCookingMask();

        // Places the clerk, then after 3.5 seconds ClerkService makes it walk to the dog.
        SetClerkDefaultPos();
        SetClerkTimer(3.5f, RegistClerkTarget);

        // The replacement timer stays hidden until CompletedOpen and is drawn at sorting order
        // 4200.
        fix_timer_pos = SetFixUI(1.0f, GetTerritory(Territory.Type.Frame).transform.Find("timer_area").gameObject);
        fix_timer_pos.obj.SetActive(false);
        replace_timer = SetTimerGauge(fix_timer_pos.obj.transform, 4200);
        replacement_video = fix_timer_pos.obj.transform.Find("replacement_video").GetComponent<Animation>();
        b_replacement_video = replacement_video.transform.Find("button").GetComponent<ButtonObject>();
        b_replacement_video.Init();
        b_replacement_video.SetEnabled(true);
    }

    /// <summary>
    /// Builds a timer gauge from the shared prefab under _parent; its text is written only by
    /// UpdateTimer.
    /// </summary>
    private Gauge SetTimerGauge(Transform _parent, int order_in_layer) {
        GameObject prefab = PrefabData.GetGauge(Gauge.Style.Timer);
        Gauge timer = Instantiate(prefab, _parent, false).GetComponent<Gauge>();
        timer.Init(0.18f);
        timer.FieldCustom(SpriteMaskInteraction.VisibleInsideMask);
        Utils.SetPosition(timer.transform, new Vector2(-0.23f, 0.0f));
        // Stops the gauge from updating its own text, since UpdateTimer writes the remaining time
        // itself.
        timer.text.dont_updating = true;
        timer.FieldCustom(SpriteMaskInteraction.None);
        Utils.SetOrderInLayer(timer.gameObject, order_in_layer);
        return timer;
    }

    /// <summary>
    /// Needs a "carpet" child with cloth_1, cloth_2 and design children, each with a
    /// SpriteRenderer.
    /// </summary>
    protected void SetCarpet(Transform store) {
        Transform c = store.Find("carpet");
        carpet = new Carpet();
        carpet.cloth_base = c.GetComponent<SpriteRenderer>();
        carpet.cloth_1 = c.Find("cloth_1").GetComponent<SpriteRenderer>();
        carpet.cloth_2 = c.Find("cloth_2").GetComponent<SpriteRenderer>();
        carpet.design = c.Find("design").GetComponent<SpriteRenderer>();
        carpet.Set1F();
    }

    public override Territory GetDefaultTerritory() {
        return GetTerritory(Territory.Type.AnonymousEnter);
    }

    /// <summary>
    /// 現在の階数に対応したストック数を表示
    /// </summary>
    private void SetStockCount() {
        // Only the furniture and clothes floors have a stock text; any other floor leaves it
        // unchanged.
        if (floor == Data.ShopType.Furniture) {
            stock.SetFurnitureStockText();
        }
        else if (floor == Data.ShopType.Clothes) {
            stock.SetClothesStockText();
        }
    }

    /// <summary>
    /// Shows the shop UI and enables the button of the other floor: on the furniture floor the
    /// clothes button turns white and the stock shows furniture, and the reverse on the clothes
    /// floor.
    /// </summary>
    protected override void CompletedOpen(bool first_time) {
        floor_button.SetActive(true);
        stock.icon.gameObject.SetActive(true);
        fix_timer_pos.obj.SetActive(true);
        cursor.SetEnabled(true);
        if (floor == Data.ShopType.Furniture) {
            b_clothes.SetEnabled(true);
            b_clothes.SetButtonColor(Color.white);
            stock.SetType(Common.StockImage.Type.Furniture);
        }
        else if (floor == Data.ShopType.Clothes) {
            b_furniture.SetEnabled(true);
            b_furniture.SetButtonColor(Color.white);
            stock.SetType(Common.StockImage.Type.Clothes);
        }
        // On first entry the dog comes in through the entrance and the clerk greets it; on later
        // calls the dog leaves by the elevator, which opens and shuts after 3 seconds.
        if (first_time) {
            entrance.Open();
            StartCoroutine(entrance.Close(3));
            main_dog.SetPurpose(Target.Purpose.AnonymousConnectEnter);
            SetClerkSpeech(Speech.TextPattern.WELCOME);
            // The replacement prompt needs a loaded ad, more than 60 seconds left on the
            // replacement countdown, and a coin flip: Random.Range(0, 2) with ints returns 0 or 1,
            // so it shows about half the time.
            if (AdManager.IsVideoLoadCompleted()) {
                int left_time_sec = Utils.ReminderTime(data.shop_data.time, 1800);
                if (left_time_sec > 60) {
                    int r = UnityEngine.Random.Range(0, 2);
                    if (r == 1) {
                        Utils.Play(replacement_video, replacement_video.clip.name, 1.0f, 0.0f);
                    }
                }
            }
        }
        else {
            main_dog.SetPurpose(Target.Purpose.AnonymousConnectExit);
            elevator.Open();
            StartCoroutine(elevator.Close(3));
        }
    }

    /// <summary>
    /// Replaces clerk.speech without removing an older one, so callers clear it first with
    /// RemoveClerkSpeech; only WELCOME and GOOD get text and a finish callback.
    /// </summary>
    private void SetClerkSpeech(Speech.TextPattern text_pattern) {
        Sound.PlaySe(Sound.SeType.Cat);
        clerk.speech = Speech.Create(this, clerk.character.transform);
        clerk.speech.SetFieldMask();
        clerk.speech.SetMask(
            GetFrameCenter(),
            GetFrameSize()
        );
        // The bubble renderers are added to the UI territory; FinishedWelcome removes them when
        // the text ends.
        foreach (Renderer r in clerk.speech.GetRenderers()) {
            GetTerritory(Territory.Type.UI).AddBg(r);
        }
        if (text_pattern == Speech.TextPattern.WELCOME) {
            // After the welcome, the bubble stays 2 seconds and is then cleaned up.
            clerk.speech.SetText(text_pattern, time_per_text_offset: 0.1f, time_after_last_text: 2.0f, callback: FinishedWelcome);
        }
        else if (text_pattern == Speech.TextPattern.GOOD) {
            // After "good", the bubble stays 0.5 seconds, then FinishedGood opens the express
            // delivery panel.
            clerk.speech.SetText(text_pattern, time_per_text_offset: 0.1f, time_after_last_text: 0.5f, callback: FinishedGood);
        }
        Utils.SetPosition(clerk.speech.transform, Speech.CharacterPos);
    }

    /// <summary>
    /// Opens the express panel for the current floor with a 600 timer, enables its video button
    /// only when an ad is loaded, shows the clerk portrait and the full-width backdrop, then cleans
    /// up the bubble.
    /// </summary>
    private void FinishedGood(Speech speech) {
        express_video = new Common.ExpressVideo(
            floor == Data.ShopType.Furniture? Common.StockImage.Type.Furniture : Common.StockImage.Type.Clothes,
            this
        );
        express_video.arrow.gameObject.SetActive(true);
        express_video.SetTimer(600);
        express_video.SetVideoEnabled(AdManager.IsVideoLoadCompleted());

        character_area = new Common.CharacterArea(
            Common.CharacterArea.Type.Popup,
            m,
            this.transform,
            Character.Type.Cat,
            0,
            Clerk.Cloth,
            CharacterUI.UIType.Field
        );
        character_area.SetPosition(new Vector2(-0.28f, -0.27f));
        bg_delivery_video.gameObject.SetActive(true);
        Utils.SetPosition(bg_delivery_video.transform, MaskPos);
        bg_delivery_video.size = MaskSize;

        FinishedWelcome(speech);
    }
    /// <summary>
    /// Speech finish callback: removes the bubble renderers from the UI territory and clears
    /// clerk.speech.
    /// </summary>
    protected void FinishedWelcome(Speech speech) {
        foreach (Renderer r in speech.GetRenderers()) {
            GetTerritory(Territory.Type.UI).RemoveBg(r);
        }
        clerk.speech = null;
    }

    /// <summary>
    /// FieldUpdate runs first, then the floor slide, the clerk timer and the countdown gauge.
    /// </summary>
    void Update() {
        FieldUpdate();

        MoveStore();

        ClerkService();

        UpdateTimer();
    }

    /// <summary>
    /// fix_timer_pos is null until Post, so nothing updates before then; the gauge fraction is
    /// Utils.Per of the remaining seconds over the same 1800 passed to ReminderTime.
    /// </summary>
    private void UpdateTimer() {
        if (fix_timer_pos != null) {
            int left_time_sec = Utils.ReminderTime(
                data.shop_data.time, 1800
            );
            replace_timer.SetText(Utils.SecToMinute(left_time_sec));
            replace_timer.Set(Utils.Per(left_time_sec, 1800f), false);
        }
    }

    /// <summary>
    /// ButtonObjectによって隠れてしまうため、手動で移動
    /// </summary>
    private void MoveStore() {
        // Far slides the store down 0.04 a frame to -1.2; Near slides it up to 0 and then pins the
        // entrance at y -0.36.
        if (floor_moving) {
            if (floor_area == FloorArea.Far) {
                Move(-Quentity, DepthPosY, less_than: true);
            }
            else if (floor_area == FloorArea.Near) {
                if (Move(Quentity, 0)) {
                    Utils.SetPosition(entrance.root, new Vector2(entrance.root.localPosition.x, -0.36f));
                }
            }
        }
    }

    /// <summary>
    /// Turns product colliders on or off for the current floor; on the clothes floor, items without
    /// a CharacterMannequin (sold-out signs) are skipped, and on the furniture floor items without
    /// a touch are skipped.
    /// </summary>
    private void EnabledProductsTouch(bool on_off) {
        for (int i=0; i<products.Count; i++) {
            if (floor == Data.ShopType.Furniture) {
                Furniture f = ((GameObject)products[i].contents).GetComponent<Furniture>();
                if (f.touch != null) {
                    BoxCollider2D collider = f.touch.GetComponent<BoxCollider2D>();
                    collider.enabled = on_off;
                }
            }
            else if (floor == Data.ShopType.Clothes) {
                GameObject g = (GameObject)products[i].contents;
                CharacterMannequin c = g.GetComponent<CharacterMannequin>();
                if (c != null) {
                    BoxCollider2D collider = c.touch.GetComponent<BoxCollider2D>();
                    collider.enabled = on_off;
                }
            }
        }
    }

    /// <summary>
    /// Shifts store and entrance by quentity, then on reaching threshold snaps only the store to
    /// it, re-enables product touches and the dog, and ends the slide. Example: from y -1.18, a
    /// step of -0.04 gives -1.22 &lt;= -1.2, so the store is set to -1.2 and true is returned.
    /// </summary>
    private bool Move(float quentity, float threshold, bool less_than = false) {
        Utils.SetPosition(store, new Vector2(store.localPosition.x, store.localPosition.y + quentity));
        Utils.SetPosition(entrance.root, new Vector2(entrance.root.localPosition.x, entrance.root.localPosition.y + quentity));
        if ((less_than && store.localPosition.y <= threshold) ||
            (!less_than && store.localPosition.y >= threshold)) {
            EnabledProductsTouch(true);
            Utils.SetPosition(store, new Vector2(store.localPosition.x, threshold));
            floor_moving = false;
            main_dog.SetEnabled(true);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Toggles between Near and Far: turns off product touches, drops the selection, sends the dog
    /// to the matching entry or exit point and gives the clerk a 3 second wait before it follows.
    /// The slide itself runs in MoveStore, which turns touches back on. Always returns true.
    /// </summary>
    public bool StartMoveFloor() {
        EnabledProductsTouch(false);

        RemoveSelect();
        if (floor_area == FloorArea.Near) {
            floor_area = FloorArea.Far;
            main_dog.SetPurposePos(Target.Purpose.AnonymousEnter);
            main_dog.SetPurpose(Target.Purpose.AnonymousConnectEnter);
            clerk.character.SetDir(Entity.Dir.Up);
            clerk.character.SetState(Character.State.Stay);
            clerk.character.SetExpireTime(5.0f);
            clerk.character.SetGraphics();
            clerk.character.SetPurposePos(Target.Purpose.AnonymousEnter);
            SetClerkTimer(3.0f, () => {
                clerk.character.SetPurpose(Target.Purpose.AnonymousConnectEnter);
                clerk.state = Clerk.State.Stay;
            });
        }
        else if (floor_area == FloorArea.Far) {
            floor_area = FloorArea.Near;
            main_dog.SetPurposePos(Target.Purpose.AnonymousExit);
            main_dog.SetPurpose(Target.Purpose.AnonymousConnectExit);
            clerk.character.SetDir(Entity.Dir.Down);
            clerk.character.SetState(Character.State.Stay);
            clerk.character.SetExpireTime(5.0f);
            clerk.character.SetGraphics();
            clerk.character.SetPurposePos(Target.Purpose.AnonymousExit);
            SetClerkTimer(3.0f, () => {
                clerk.character.SetPurpose(Target.Purpose.AnonymousConnectExit);
                clerk.state = Clerk.State.Stay;
            });
        }
        floor_moving = true;
        // The cursor moves to the new area so it points to the way back.
        Utils.SetPosition(cursor.transform, CursorPos[(int)floor_area]);
        cursor.SetButtonReversedY(CursorReversedY[(int)floor_area]);
        main_dog.SetEnabled(false);
        ResetClerkSetting();
        return true;
    }

    /// <summary>
    /// 商品Territoryの変更
    /// </summary>
    /// <param name="_floor">Floor.</param>
    private void ChangeFloor(Data.ShopType _floor) {
        // Runs inside Refresh. Selection and products are removed while floor still holds the old
        // value, because RemoveProduct branches on it.
        RemoveSelect();
        RemoveProduct(floor);
        floor = _floor;
        main_dog.SetPurposePos(Target.Purpose.AnonymousExit);
        main_dog.SetPurpose(Target.Purpose.None);
        SetClerkDefaultPos(false);
        SetClerkTimer(4.0f, RegistClerkTarget);
        // Repeats Move in one frame until it returns true, so the store jumps straight to -1.2
        // (about 30 steps of 0.04) instead of sliding.
        while (Move(-Quentity, DepthPosY, less_than: true) == false) { ; }
        if (floor == Data.ShopType.Furniture) {
            SetDisplayFurniture(data.shop_data.products[0].list);
            carpet.Set1F();
            floor_text.SetText("1F");
            elevator.Close();
            // The entrance door only exists on 1F; on 2F it is closed and hidden, and the elevator
            // is shut on both floors.
            entrance.root.gameObject.SetActive(true);
        }
        else if (floor == Data.ShopType.Clothes) {
            SetDisplayClothes(data.shop_data.products[1].list);
            carpet.Set2F();
            floor_text.SetText("2F");
            elevator.Close();
            entrance.Close();
            entrance.root.gameObject.SetActive(false);
        }
        SetStockCount();
        // Forced to Far to match the store position just set by the loop above.
        floor_area = FloorArea.Far;
        Utils.SetPosition(cursor.transform, CursorPos[(int)floor_area]);
        cursor.SetButtonReversedY(CursorReversedY[(int)floor_area]);

        ResetClerkSetting();
    }
    /// <summary>
    /// Ignored unless the field is Running; plays the floor sound and rebuilds the 1F display
    /// through Refresh, hiding the stock icon and timer and fading the 1F button.
    /// </summary>
    public bool ChangeTo1F() {
        if (state != State.Running) {
            return false;
        }
        Sound.PlaySe(Sound.SeType.ChangeFloor);
        RemoveClerkSpeech();
        Refresh(() => ChangeFloor(Data.ShopType.Furniture));
        stock.icon.gameObject.SetActive(false);
        fix_timer_pos.obj.SetActive(false);
        b_furniture.SetEnabled(false);
        b_furniture.SetButtonColor(IgnoreFloorButtonColor);
        return true;
    }
    /// <summary>
    /// Same as ChangeTo1F but loads the clothes list and fades the 2F button.
    /// </summary>
    public bool ChangeTo2F() {
        if (state != State.Running) {
            return false;
        }
        Sound.PlaySe(Sound.SeType.ChangeFloor);
        RemoveClerkSpeech();
        Refresh(() => ChangeFloor(Data.ShopType.Clothes));
        stock.icon.gameObject.SetActive(false);
        fix_timer_pos.obj.SetActive(false);
        b_clothes.SetEnabled(false);
        b_clothes.SetButtonColor(IgnoreFloorButtonColor);
        return true;
    }

    /// <summary>
    /// 吹き出しが存在していた時に削除
    /// </summary>
    protected void RemoveClerkSpeech() {
        // Removes the bubble at once; callers use this before any other speech or teardown.
        if (clerk.speech != null) {
            clerk.speech.Remove();
            clerk.speech = null;
        }
    }

    /// <summary>
    /// Tears down the bubble, the Sales window, the fixed anchors and the buttons; an open express
    /// panel is closed, which also marks the bought product sold out. Normal BGM for the current
    /// area is restored before base.Close.
    /// </summary>
    public override void Close(bool immediate = false) {
        RemoveClerkSpeech();
        RemoveSales();
        floor_button.SetActive(false);
        FixUI.RemoveFixPos(fix_pos_stock);
        FixUI.RemoveFixPos(fix_pos_obj);
        FixUI.RemoveFixPos(fix_timer_pos);
        b_clothes.SetEnabled(false);
        b_furniture.SetEnabled(false);
        cursor.SetEnabled(false);
        stock.icon.gameObject.SetActive(false);
        fix_timer_pos.obj.SetActive(false);
        if (express_video != null) {
            CloseDeliveryVideo();
        }
        Sound.SetBgmNormal();
        Sound.PlayBgm(m.area, true);
        base.Close(immediate);
    }

    /// <summary>
    /// タッチしたら値段ウィンドウ表示
    /// </summary>
    private void OnTouch(TouchEvent touch) {
        // 表示中の商品をタッチすると毎回設定し直してウジャウジャする
        if (type == Field.Type.Shop && purchasing == false) {
            // Taps outside the field mask only cancel the shop controller; inside, value_obj2 is
            // the Product that SetContents attached to the touch.
            if (GetMaskRect().Contains(touch.param.pos) == false) {
                UI.CancelControllerButton(UIBottomContents.ControllerType.Shop);
                return;
            }
            
            Product tg = (Product)touch.param.value_obj2;
            // RemoveSelect runs inside the condition: with no selection a window opens; otherwise
            // the old selection is dropped, and a different product id opens a new window while
            // the same one falls through to the else branch and closes it. Example: tapping
            // product 2 twice opens and then closes its window.
            if (select == null || RemoveSelect().product_id != tg.product_id) {
                RemoveSales();
                RemoveClerkSpeech();
                RegistClerkTarget();
                sales = SetSales();
                int price = 0;

                bool box_max = false;
                bool stock_max = false;
                Sound.PlaySe(Sound.SeType.Character_Touch);
                if (floor == Data.ShopType.Furniture) {
                    Furniture f = ((GameObject)tg.contents).GetComponent<Furniture>();
                    sales.SetIcon(f.type);
                    // The highlight sorts just under the furniture: at its first shadow's order,
                    // or one below its first renderer when it has no shadow.
                    select = FieldMakeover.GetSelect(touch.param.value_obj1.transform, f.type, f.id, tg);
                    if (f.shadows.Count > 0) {
                        select.SetOrderInLayer(f.shadows[0].GetSpriteRenderer().sortingOrder);
                    } else {
                        select.SetOrderInLayer(f.renderers[0].sortingOrder-1);
                    }
                    price = Price.BuyFurniture(f.type, f.id);
                    // Three pending delivery entries means the delivery box is full.
                    if (data.furniture_stock.delivery_list.Count == 3) {
                        box_max = true;
                    }
                    stock_max = (data.furniture_stock.IsPossibleAdd(f.type, f.id, 1) == false);
                    sales.product = f;
                    sales.SetStock(data.furniture_stock.units[(int)f.type].counts[f.id]);
                }
                else if (floor == Data.ShopType.Clothes) {
                    sales.DisabledIcon();
                    CharacterMannequin c = ((GameObject)tg.contents).GetComponent<CharacterMannequin>();
                    select = FieldDressup.GetSelect(touch.param.value_obj1.transform, tg);
                    select.SetOrderInLayer(c.shadow.sortingOrder);
                    // Clothes details come from list 1 using the product_id the tap carried.
                    Data.ShopData.Product clothes = data.shop_data.products[1].list[tg.product_id];
                    price = Price.BuyClothes((Clothes.Type)clothes.type, clothes.id);
                    if (data.clothes_stock.delivery_list.Count == 3) {
                        box_max = true;
                    }
                    stock_max = (data.clothes_stock.IsPossibleAdd((Clothes.Type)clothes.type, clothes.id) == false);
                    sales.product = clothes;
                    sales.SetStock(data.clothes_stock.units[clothes.type].counts[clothes.id]);
                }
                bg_delivery_video.gameObject.SetActive(true);
                sales.text.SetText("" + price);
                // At most one reason disables OK, checked in order: not enough coins (price shown
                // red), stock full (stock overlay), delivery box full (box overlay). Example: a
                // price of 300 with 200 coins shows red, even if the stock is also full.
                if (price > data.coin) {
                    sales.text.SetColor(Color.red);
                    ButtonDisabled(sales.ok, 0.4F, false);
                } else if (stock_max) {
                    ButtonDisabled(sales.ok, 0.4F, false);
                    GameObject overlap_block_prefab = Resources.Load("Prefab/UI/sales_stock_over") as GameObject;
                    SpriteRenderer block_over = Instantiate(overlap_block_prefab, sales.root.transform, false).GetComponent<SpriteRenderer>();
                    // On the clothes floor the stock-over overlay swaps to the clothes icon and
                    // colour.
                    if (floor == Data.ShopType.Clothes) {
                        SpriteRenderer block_over_fill = block_over.transform.Find("bg").GetComponent<SpriteRenderer>();
                        block_over.sprite = SpriteCommon.GetStockIcon(Common.StockImage.Type.Clothes);
                        Common.StockImage.SetColor(block_over_fill, Common.StockImage.Type.Clothes);
                    }
                } else if (box_max) {
                    ButtonDisabled(sales.ok, 0.4F, false);
                    GameObject overlap_block_prefab = Resources.Load("Prefab/UI/sales_box_over") as GameObject;
                    GameObject block_over = Instantiate(overlap_block_prefab, sales.root.transform, false);
                }
                // A fresh portrait each time; RemoveSales at the top of this branch has already
                // removed the previous one.
                character_area = new Common.CharacterArea(
                    Common.CharacterArea.Type.Popup,
                    m,
                    this.transform,
                    Character.Type.Cat,
                    0,
                    Clerk.Cloth,
                    CharacterUI.UIType.Field
                );
                // A right-column product puts the window on the left at x -1.33 with a 1.96-wide
                // backdrop from MaskPos; a left-column product puts it at x -0.36 with a 1.94-wide
                // backdrop from x -0.2.
                if (tg.floor_x == FloorX.Right) {
                    sales.SetPriceReversed();
                    Utils.SetPosition(sales.root.transform, new Vector2(-1.33f, sales.root.transform.localPosition.y));
                    Utils.SetPosition(bg_delivery_video.transform, MaskPos);
                    bg_delivery_video.size = new Vector2(1.96f, MaskSize.y);
                    character_area.SetPosition(new Vector2(-0.06f, 0.2f));
                }
                else if (tg.floor_x == FloorX.Left) {
                    Utils.SetPosition(sales.root.transform, new Vector2(-0.36f, sales.root.transform.localPosition.y));
                    Utils.SetPosition(bg_delivery_video.transform, new Vector2(-0.2f, MaskPos.y));
                    bg_delivery_video.size = new Vector2(1.94f, MaskSize.y);
                    character_area.SetPosition(new Vector2(0.03f, 0.2f));
                }
            }
            else {
                RemoveSales();
            }
        }
    }

    /// <summary>
    /// Does nothing without a window; otherwise destroys it, removes the portrait and hides the
    /// backdrop.
    /// </summary>
    public void RemoveSales() {
        if (sales != null) {
            Destroy(sales.root);
            sales = null;
            if (character_area != null) {
                character_area.Remove();
                character_area = null;
            }
            bg_delivery_video.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Overridable hook; RemoveSelect calls it after nulling select, so the inner RemoveSelect call
    /// finds nothing to remove and returns.
    /// </summary>
    public virtual void Unselected() {
        RemoveSelect();
    }

    /// <summary>
    /// Returns the Product that was selected, or null when nothing was.
    /// </summary>
    protected Product RemoveSelect() {
        Product old = null;
        if (select != null) {
            old = (Product)select.selected;
            select.Remove();
            select = null;
            Unselected();
        }
        return old;
    }

    /// <summary>
    /// Takes the floor to clear as a parameter because ChangeFloor calls it before updating floor;
    /// clothes items also lose their extra Background renderers before their root is destroyed.
    /// </summary>
    private void RemoveProduct(Data.ShopType _floor) {
        for (int i = 0; i < products.Count; i++) {
            if (_floor == Data.ShopType.Furniture) {
                Furniture f = ((GameObject)products[i].contents).GetComponent<Furniture>();
                f.territory.RemoveFurniture(f);
                f.territory.RemoveFurnitureParts(Furniture.Type.None, products[i].price_card);
                Destroy(products[i].root);
            }
            else if (_floor == Data.ShopType.Clothes) {
                GameObject g = (GameObject)products[i].contents;
                CharacterMannequin c = g.GetComponent<CharacterMannequin>();
                if (c != null) {
                    c.GetTerritory().RemoveCharacter(c);
                    c.GetTerritory().RemoveFurnitureParts(Furniture.Type.None, products[i].price_card);
                } else {
                    Furniture f = g.GetComponent<Furniture>();
                    f.RemoveFromTerritory();
                }
                foreach (Renderer r in products[i].bg_object) {
                    GetTerritory(Territory.Type.Background).RemoveBg(r);
                }
                Destroy(products[i].root);
            }
        }
        products.Clear();
    }
    /// <summary>
    /// Builds one furniture item after a short wait; product_id keeps the data index whatever order
    /// items are added to products.
    /// </summary>
    private IEnumerator AsyncSetFurniture(Data.ShopData.Product product_data, Vector2 pos, int product_id, FloorX floor_x) {
        yield return new WaitForSeconds(0.001f);
        Product product = SetFurniture((Furniture.Type)product_data.type, product_data.id, pos, product_data.soldout);
        product.product_id = product_id;
        product.floor_x = floor_x;
        products.Add(product);
    }
    private IEnumerator AsyncSetClothes(Data.ShopData.Product product_data, Vector2 pos, int product_id, FloorX floor_x) {
        yield return new WaitForSeconds(0.001f);
        Clothes.Type clothes_type = (Clothes.Type)product_data.type;
        // Onepiece price cards sit 0.03 above the mannequin; other clothes sit 0.05 below.
        float price_card_offset_y = (clothes_type == Clothes.Type.Onepiece)? 0.03f : -0.05f;
        Product product = SetClothes(clothes_type, product_data, pos, price_card_offset_y);
        product.product_id = product_id;
        product.floor_x = floor_x;
        products.Add(product);
    }

    /// <summary>
    /// The sold-out sign is a Furniture of type None and id -1 registered in the Background
    /// territory.
    /// </summary>
    private Furniture SetSoldout(Vector2 pos) {
        GameObject prefab = Resources.Load("Prefab/Common/soldout") as GameObject;
        Furniture soldout = Instantiate(prefab, transform, false).GetComponent<Furniture>();
        soldout.transform.position = pos;
        soldout.Init(this, Furniture.Type.None, -1);
        soldout.SetSortList();
        soldout.SetTerritory(GetTerritory(Territory.Type.Background));
        return soldout;
    }

    /// <summary>
    /// soldout == 1 shows a sign instead of the item. The price card takes the relation id after
    /// the part with the lowest relation_id; on a tie Aggregate keeps the later part, and on an
    /// empty sort_targets it throws InvalidOperationException.
    /// </summary>
    private Product SetFurniture(Furniture.Type type, int furniture_id, Vector2 pos, int soldout) {
        FurnitureData.PartsData data = FurnitureData.GetPartsData(type, furniture_id);
        Furniture furniture = Furniture.Create(
            this,
            type,
            furniture_id,
            data.ui_dir,
            Vector2.zero,
            -1, true
        );
        TouchEvent touch = null;
        FieldShop.Product product;
        GameObject root = new GameObject();
        root.name = "contents_" + type + " " + furniture_id;

        FurnitureParts first_furniture_parts = furniture.sort_targets.Aggregate((FurnitureParts a, FurnitureParts b) => {
            return (a.relation_id < b.relation_id) ? a : b;
        });
        if (soldout != 1) {
            furniture.FieldMask(MaterialData.Type.CharacterNoLighting);
            touch = furniture.touch;
            product = SetContents(pos, furniture.gameObject, data.ui_pos_y, touch, root);
            furniture.SetTerritory(GetTerritory(Territory.Type.Background));
            product.price_card = SetPriceCard(first_furniture_parts.relation_id+1, first_furniture_parts.transform.localPosition.y, furniture.transform);
        }
        else {
            // The sign uses the lowest part's x and the furniture's y, and then the real furniture
            // is destroyed.
            Furniture soldout_furniture = SetSoldout(new Vector2(first_furniture_parts.transform.position.x, furniture.transform.position.y));
            product = SetContents(pos, soldout_furniture.gameObject, 0.0f, null, root);
            if (furniture != null) {
                Destroy(furniture.gameObject);
                furniture = null;
            }
        }
        return product;
    }
    private Product SetClothes(Clothes.Type type, Data.ShopData.Product product_data, Vector2 pos, float price_card_offset_y) {
        // The first mannequin argument is 1 for Onepiece and 0 for other clothes.
        CharacterMannequin mannequin = CharacterMannequin.CreateMannequin(this,
            type == Clothes.Type.Onepiece? 1 : 0, new Clothes.Set(type, product_data.id));
        mannequin.shadow.enabled = false;
        TouchEvent touch = null;
        Product product;
        if (product_data.soldout != 1) {
            mannequin.CustomMask(SpriteMaskInteraction.VisibleInsideMask, MaterialData.Type.CharacterNoLighting, LayerMask.NameToLayer("Field"));
            touch = mannequin.touch;
            // For a clothes item the root is a per-type prefab that must have a "parts" child with
            // a "shadow" child; for Onepiece a "head_shadow" child is also needed.
            GameObject sprite_prefab = PrefabData.GetShopClothesRoot(type);
            GameObject root = Instantiate(sprite_prefab);
            root.name = "contents_" + type + "_" + product_data.id;
            product = SetContents(pos, mannequin.gameObject, 0.05f, touch, root);
            mannequin.SetTerritory(GetTerritory(Territory.Type.Background));
            product.price_card = SetPriceCard(0, mannequin.transform.localPosition.y + price_card_offset_y, mannequin.transform);

            Transform parts = root.transform.Find("parts");
            product.bg_object.Add(parts.GetComponent<Renderer>());
            product.bg_object.Add(parts.Find("shadow").GetComponent<Renderer>());
            // HACK:ぬいぐるみサンタだけ表示されていない時にはだけて表示しているhead_shadowを白丸で固定する
            // 拡張性はないがtoddlerのデータが入った時にこの処理をなくすことにしてこのような実装とした
            if (type == Clothes.Type.Onepiece && product_data.soldout != 1) {
                product.bg_object.Add(parts.Find("head_shadow").GetComponent<Renderer>());
            }
            // Sorted by ascending sortingOrder before being added to the Background territory.
            product.bg_object.Sort((a, b) => {
                return a.sortingOrder - b.sortingOrder;
            });
            foreach (Renderer r in product.bg_object) {
                GetTerritory(Territory.Type.Background).AddBg(r);
            }
        }
        else {
            // A sold-out clothes item gets an empty root and a sign at the origin, which
            // SetContents then moves under the root.
            GameObject root = new GameObject();
            root.name = "contents_" + type + "_" + product_data.id;
            Furniture soldout = SetSoldout(new Vector2(0.0f, 0.0f));
            product = SetContents(pos, soldout.gameObject, 0.0f, null, root);
        }
        return product;
    }

    /// <summary>
    /// Wraps contents in a new Product; the overload below also lets the sold-out helpers reuse an
    /// existing Product.
    /// </summary>
    private Product SetContents(Vector2 pos, GameObject contents, float ui_pos_y, TouchEvent touch, GameObject root) {
        Product product = new Product();
        SetContents(product, pos, contents, ui_pos_y, touch, root);
        return product;
    }
    private void SetContents(Product product, Vector2 pos, GameObject contents, float ui_pos_y, TouchEvent touch, GameObject root) {
        // Parenting to store makes the item follow the floor slide.
        root.transform.SetParent(store.transform);
        Utils.SetPosition(root.transform, pos);

        contents.transform.SetParent(root.transform);
        // Contents sit 0.1 right of the root; GetProductPos subtracts the same 0.1, so the item
        // lands on the computed x.
        Utils.SetPosition(contents.transform, new Vector2(0.1f, ui_pos_y));

        product.root = root;
        product.contents = contents;
        // Sold-out signs pass a null touch, so they cannot be tapped.
        if (touch != null) {
            touch.gameObject.layer = LayerMask.NameToLayer("Sub Contents");
            touch.param.value_obj1 = root;
            touch.param.value_obj2 = product;
            // The root and Product stored on the touch above are what OnTouch reads back.
            touch.ClickUp.AddListener(() => {
                OnTouch(touch);
            });
        }
    }
    /// <summary>
    /// Centres the card on (0, pos_y) by moving it back by half its size, then rounds with Ceil3rd.
    /// Example: a 0.2 x 0.1 card at pos_y 0.3 goes to (-0.1, 0.25).
    /// </summary>
    private FurnitureParts SetPriceCard(int relation_id, float pos_y, Transform _parent) {
        GameObject prefab = PrefabData.GetPriceCard();
        FurnitureParts parts = Instantiate(prefab, _parent, false).GetComponent<FurnitureParts>();
        parts.SetList(relation_id);
        SpriteRenderer renderer = parts.GetSpriteRenderer();
        Vector2 pos = new Vector2(0.0f, pos_y);
        Utils.SetPosition(parts.transform,
            Utils.Ceil3rd(new Vector2(pos.x - renderer.size.x/2, pos.y - renderer.size.y/2))
        );
        GetTerritory(Territory.Type.Background).AddFurnitureParts(Furniture.Type.None, parts);
        return parts;
    }
    /// <summary>
    /// A non-null price_card means the item is still for sale. The furniture is swapped for a sign
    /// in the same root, kept at its own localPosition, and the card is destroyed.
    /// </summary>
    private void SetFurnitureSoldout(Product product) {
        if (product.price_card != null) {
            Furniture furniture = (product.contents as GameObject).GetComponent<Furniture>();
            furniture.RemoveFromTerritory();
            GetTerritory(Territory.Type.Background).RemoveFurnitureParts(Furniture.Type.None, product.price_card);

            Furniture soldout = SetSoldout(Vector2.zero);
            SetContents(product, product.root.transform.localPosition, soldout.gameObject, 0.0f, null, product.root);
            Destroy(product.price_card.gameObject);
            product.price_card = null;
            Destroy(furniture.gameObject);
        }
    }
    /// <summary>
    /// Unlike furniture, a new root is made at the old root's position and becomes product.root,
    /// with the sign at the mannequin's y; the extra renderers are unregistered and destroyed
    /// first.
    /// </summary>
    private void SetClothesSoldout(Product product) {
        if (product.price_card != null) {
            foreach (Renderer r in product.bg_object) {
                GetTerritory(Territory.Type.Background).RemoveBg(r);
                Destroy(r.gameObject);
            }
            product.bg_object.Clear();
            CharacterMannequin mannequin = (product.contents as GameObject).GetComponent<CharacterMannequin>();
            mannequin.GetTerritory().RemoveCharacter(mannequin);
            GetTerritory(Territory.Type.Background).RemoveFurnitureParts(Furniture.Type.None, product.price_card);
            Furniture soldout = SetSoldout(Vector2.zero);
            GameObject root = new GameObject();
            // type here is this field's own type member, since the method has no local of that
            // name.
            root.name = "contents_" + type + "_soldout";
            SetContents(product, product.root.transform.localPosition, soldout.gameObject, mannequin.transform.localPosition.y, null, root);
            Destroy(product.price_card.gameObject);
            product.price_card = null;
            Destroy(mannequin.gameObject);
        }
    }

    private FloorX GetFloorX(int index) {
        // Column of a slot: index % 2, so even slots are Left and odd slots are Right.
        return (FloorX)(index % ((int)FloorX.Max));
    }
    private FloorY GetFloorY(int index) {
        // Row of a slot: (index / 2) % 2; slot 5 gives 2 % 2 = 0, Lower.
        return (FloorY)((index / ((int)FloorX.Max)) % ((int)FloorY.Max));
    }
    private FloorArea GetFloorArea(int index) {
        // Area of a slot: (index / 4) % 4; slots 0-3 give Near and slots 4-7 give Far.
        return (FloorArea)((index / ((int)FloorX.Max * (int)FloorY.Max)) % ((int)FloorX.Max * (int)FloorY.Max));
    }
    /// <summary>
    /// Fills slots 0-7 in order, trying to fit the next two products in each slot and stopping
    /// after the far, upper-right slot. When not even the first product fits, nothing is placed and
    /// the same product is tried again in the next slot.
    /// </summary>
    protected void SetDisplayFurniture(List<Data.ShopData.Product> product_data) {
        int _floor = 0;
        int product_index = 0;
        while (product_index < product_data.Count) {
            FloorX floor_x = GetFloorX(_floor);
            FloorY floor_y = GetFloorY(_floor);
            FloorArea floor_area = GetFloorArea(_floor);
            List<Vector2> product_pos;

            if (product_index+1 < product_data.Count) {
                product_pos = GetFurniturePos(floor_x, floor_y, floor_area, product_data[product_index], product_data[product_index+1]);
            }
            else {
                product_pos = GetFurniturePos(floor_x, floor_y, floor_area, product_data[product_index]);
            }

            for (int i=0; i<product_pos.Count; i++) {
                // Each item keeps its data index as product_id.
                StartCoroutine(AsyncSetFurniture(product_data[product_index+i], product_pos[i], product_index+i, floor_x));
            }
            product_index += product_pos.Count;
            if (floor_area == FloorArea.Far && floor_x == FloorX.Right && floor_y == FloorY.Upper) {
                break;
            }
            _floor++;
        }
    }
    /// <summary>
    /// Two clothes per slot: item i goes in slot i / 2, shifted 0.3 right when odd. Example: i = 3
    /// goes in slot 1 (Right, Near, Lower), at x 1.07 + 0.08 + 0.3 = 1.45 and y -0.66 + 0.05 =
    /// -0.61.
    /// </summary>
    private void SetDisplayClothes(List<Data.ShopData.Product> product_data) {
        for (int i = 0; i < product_data.Count; i++) {
            FloorX floor_x = GetFloorX(i / 2);
            float pos_x = ProductPosX[(int)floor_x] + 0.08f + 0.3f * (i % 2);
            float pos_y = ProductPosY[(int)GetFloorArea(i / 2), (int)GetFloorY(i / 2)] + 0.05f;
            Vector2 pos = new Vector2(pos_x, pos_y);

             StartCoroutine(AsyncSetClothes(product_data[i], pos, i, floor_x));
        }
    }

    /// <summary>
    /// 家具の配置座標の取得
    /// </summary>
    /// <returns>The furniture position.</returns>
    /// <param name="floor_x">Floor x.</param>
    /// <param name="floor_y">Floor y.</param>
    /// <param name="floor_area">Floor area.</param>
    /// <param name="products">Products.</param>
    private List<Vector2> GetFurniturePos(FloorX floor_x, FloorY floor_y, FloorArea floor_area, params Data.ShopData.Product[] products) {
        // Adds each product's touch-collider width for its UI direction and counts the products
        // whose widths keep the running total below 0.64, then asks GetProductPos for that many
        // positions.
        FurnitureData.PartsData[] parts_data = new FurnitureData.PartsData[products.Length];
        FurnitureData.RegionParts[] region_parts = new FurnitureData.RegionParts[products.Length];
        float total_x = 0.0f;
        int num_of_products = 0;
        for (int i=0; i<products.Length; i++) {
            parts_data[i] = FurnitureData.GetPartsData((Furniture.Type)products[i].type, products[i].id);
            region_parts[i] = parts_data[i].set[(int)parts_data[i].ui_dir].touch_collider.region;
            if (total_x + region_parts[i].size.x < ProductAreaX) {
                total_x += region_parts[i].size.x;
                num_of_products++;
            }
        }
        List<Vector2> product_pos = new List<Vector2>();
        float x_offset = 0.0f;
        for (int i=0; i<num_of_products; i++) {
            product_pos.Add(GetProductPos(region_parts[i].size, total_x, floor_x, floor_y, floor_area, ref x_offset));
        }
        return product_pos;
    }

    /// <summary>
    /// 商品の配置座標の取得
    /// </summary>
    /// <returns>The product position.</returns>
    /// <param name="size">Size.</param>
    /// <param name="total_x">Total x.</param>
    /// <param name="floor_x">Floor x.</param>
    /// <param name="floor_y">Floor y.</param>
    /// <param name="floor_area">Floor area.</param>
    /// <param name="x_offset">X offset.</param>
    private Vector2 GetProductPos(Vector2 size, float total_x, FloorX floor_x, FloorY floor_y, FloorArea floor_area, ref float x_offset) {
        // Shares the 0.64 slot width in proportion to each item's width and centres it vertically
        // in the 0.46 row. Example: widths 0.2 and 0.3 (total 0.5) get lengths of about 0.256 and
        // 0.384, centred at 0.128 and 0.448 from the column x.
        float x_rate = (size.x / total_x);
        float x_length = Utils.Ceil3rd(ProductAreaX * x_rate);
        float pos_x = x_offset + (x_length / 2.0f) + ProductPosX[(int)floor_x];
        float pos_y = (ProductAreaY - size.y)/2.0f + ProductPosY[(int)floor_area, (int)floor_y];
        x_offset += x_length;
        return Utils.Ceil3rd(new Vector2(pos_x-0.1f, pos_y));
    }

    /// <summary>
    /// Instantiates the Sales window prefab under this field and keeps the prefab's name.
    /// </summary>
    private Sales SetSales() {
        GameObject prefab = PrefabData.GetSales();
        GameObject root = Instantiate(prefab, transform, false);
        root.name = prefab.name;
        Sales sales = new Sales(root);
        return sales;
    }

    /// <summary>
    /// Needs an open Sales window and a selection. Queues the item in the delivery box with the
    /// current ticks, sets purchase missions 0 and, at 100 purchases, 3, then deducts the coins and
    /// saves.
    /// </summary>
    public void FixBuy() {
        int price = 0;
        if (floor == Data.ShopType.Furniture) {
            Furniture f = (Furniture)sales.product;
            data.furniture_stock.SetDeliveryBox(System.DateTime.Now.Ticks, f.type, f.id);
            price = Price.BuyFurniture(f.type, f.id);
            Tutorial.SetMissionAchieved(Data.MissionData.CategoryType.Furniture, 0);
            data.furniture_stock.AddPurchaseCount();
            if (debug_100 || data.furniture_stock.purchase_count >= 100) {
                Tutorial.SetMissionAchieved(Data.MissionData.CategoryType.Furniture, 3);
            }
        }
        else if (floor == Data.ShopType.Clothes) {
            Data.ShopData.Product g = (Data.ShopData.Product)sales.product;
            data.clothes_stock.SetDeliveryBox(System.DateTime.Now.Ticks, new Clothes.Set((Clothes.Type)g.type, g.id));
            price = Price.BuyClothes((Clothes.Type)g.type, g.id);
            Tutorial.SetMissionAchieved(Data.MissionData.CategoryType.Clothes, 0);
            data.clothes_stock.AddPurchaseCount();
            if (debug_100 || data.clothes_stock.purchase_count >= 100) {
                Tutorial.SetMissionAchieved(Data.MissionData.CategoryType.Clothes, 3);
            }
        }
        RemoveSales();
        data.SetCoinCount(data.coin - price);
        data.Save();
        UI.DelCoinUI(price);
        // Must come before Unselected, which clears select.
        select_product = (Product)select.selected;
        Unselected();

        // The GOOD speech's callback opens the express panel; purchasing stays true until
        // CloseDeliveryVideo.
        SetClerkSpeech(Speech.TextPattern.GOOD);
        purchasing = true;
    }
    /// <summary>
    /// Closes the window and drops the selection without buying.
    /// </summary>
    public void CancelBuy() {
        RemoveSales();
        Unselected();
    }

    /// <summary>
    /// 売り切れに変更(配送ボックスに貯めている間は売り切れ)
    /// </summary>
    private void SetProductToSoldout() {
        // A destroyed root compares equal to null in Unity, so nothing happens then; otherwise
        // smoke is drawn above every order used and the item and its saved data are marked sold
        // out.
        if (select_product.root != null) {
            Common.Smoke smoke = Common.Smoke.Create(select_product.root.transform.parent, select_product.root.transform.localPosition, 1.5f);
            smoke.SetFieldMask(true);
            smoke.SetOrderInLayer(m.last_order_in_layer+1);
            Sound.PlaySe(Sound.SeType.Smoke);
            if (floor == Data.ShopType.Furniture) {
                SetFurnitureSoldout(select_product);
                data.SetProductSoldout(Data.ShopType.Furniture, select_product.product_id);
            } else if (floor == Data.ShopType.Clothes) {
                SetClothesSoldout(select_product);
                data.SetProductSoldout(Data.ShopType.Clothes, select_product.product_id);
            }
            data.Save();
        }
    }

    /// <summary>
    /// A finished video goes to PlayedVideo and a failed one to PlayVideoFailed; the panel's video
    /// button is disabled at once.
    /// </summary>
    public void WatchDeliveryVideo() {
        AdManager.PlayVideo(PlayedVideo, PlayVideoFailed);
        express_video.SetVideoEnabled(false);
        main_dog.SetThanksSpeech();
    }

    /// <summary>
    /// Ends the purchase: closes the panel and portrait, hides the backdrop, marks the bought
    /// product sold out and clears purchasing so taps work again.
    /// </summary>
    public void CloseDeliveryVideo() {
        if (express_video != null) {
            express_video.Remove();
            express_video = null;
        }
        if (character_area != null) {
            character_area.Remove();
            character_area = null;
        }
        bg_delivery_video.gameObject.SetActive(false);
        main_dog.SetThanksSpeech();
        SetProductToSoldout();
        purchasing = false;
    }

    public void FinishedShorteningTimer() {
        CloseDeliveryVideo();
    }

    /// <summary>
    /// Treats the last delivery_list entry as the item FixBuy just queued, sets its time to 0 and
    /// re-sorts it. Example: with 2 entries, index 1 is shortened.
    /// </summary>
    public override void PlayedVideo() {
        if (floor == Data.ShopType.Furniture) {
            data.furniture_stock.UpdateDeliveryTime(data.furniture_stock.delivery_list.Count - 1, 0);
            data.furniture_stock.SortDeliveryBox(data.furniture_stock.delivery_list.Count - 1);
        }
        else if (floor == Data.ShopType.Clothes) {
            data.clothes_stock.UpdateDeliveryTime(data.clothes_stock.delivery_list.Count - 1, 0);
            data.clothes_stock.SortDeliveryBox(data.clothes_stock.delivery_list.Count - 1);
        }
        data.Save();
        // アニメーション
        express_video.EffectTimerShorteing();
        AdManager.LoadVideo();
    }

    /// <summary>
    /// A failed video reloads the ad and ends the purchase the same way as the timer does.
    /// </summary>
    private void PlayVideoFailed() {
        Utils.Log("Shop PlayVideoFailed");
        AdManager.LoadVideo();
        CloseDeliveryVideo();
    }

    /// <summary>
    /// start = true faces up and moves 0.15 down; false faces down and moves 0.35 down. Both
    /// offsets are relative to the current position, and x always shifts 0.05 left.
    /// </summary>
    private void SetClerkDefaultPos(bool start = true) {
        clerk.state = Clerk.State.Stay;
        clerk.character.SetDir(start ? Entity.Dir.Up : Entity.Dir.Down);
        clerk.character.SetState(Character.State.Stay);
        clerk.character.SetPose(CharacterParts.Pose.Stay_1);
        clerk.character.SetExpireTime(5.0f);
        clerk.character.SetGraphics();
        clerk.character.SetTerritory(GetTerritory(Territory.Type.Anonymous));
        clerk.character.SetPurposePos(Target.Purpose.AnonymousConnectExit);
        Utils.SetPosition(clerk.character.transform,
            new Vector2(
                clerk.character.transform.localPosition.x - 0.05f,
                clerk.character.transform.localPosition.y - (start? 0.15f : 0.35f)
            )
        );
    }

    private void RegistClerkTarget() {
        // The target is CLERK_DISTANCE below the dog when the dog is above the clerk, and above it
        // otherwise, so the clerk stops on its own side.
        Vector2 pos = (main_dog.transform.localPosition.y > clerk.character.transform.localPosition.y) ?
            new Vector2(main_dog.transform.position.x, main_dog.transform.position.y - CLERK_DISTANCE)
            : new Vector2(main_dog.transform.position.x, main_dog.transform.position.y + CLERK_DISTANCE);
        clerk.target = RouteNode.Temporary(this, pos);
        // Parented to the dog, so the target moves with it during the chase.
        clerk.target.transform.parent = main_dog.transform;
        clerk.target.AddPurpose(Target.Purpose.Chase, Route.SpecificID.None, null, new RouteAction(m.transform, clerk.target));
        GetTerritory(Territory.Type.Anonymous).SetRoute(clerk.target);
        clerk.character.SetPurpose(Target.Purpose.Chase, Route.SpecificID.None);
        // On arrival, ArrivedTarget turns the clerk toward the dog and removes the temporary node.
        clerk.character.RegistEventChase(() => {
            ArrivedTarget();
        });
        clerk.state = Clerk.State.Chase;
    }
    /// <summary>
    /// Clears the chase; the node is removed from the route and destroyed only when it exists, and
    /// state always ends as Stay.
    /// </summary>
    private void RemoveTarget() {
        clerk.character.SetPurpose(Target.Purpose.None, Route.SpecificID.None);
        if (clerk.target != null) {
            clerk.character.RemoveEventChase();
            GetTerritory(Territory.Type.Anonymous).RemoveRoute(clerk.target);
            Destroy(clerk.target.gameObject);
            clerk.target = null;
        }
        clerk.state = Clerk.State.Stay;
    }
    /// <summary>
    /// Overwrites any pending action and restarts the count.
    /// </summary>
    private void SetClerkTimer(float timeout, UnityAction action) {
        clerk.action = action;
        clerk.timer = 0.0f;
        clerk.timeout = timeout;
        clerk.state = Clerk.State.Wait;
    }
    /// <summary>
    /// Fires the action once and nulls it; after that the state stays Wait unless the action
    /// changed it, and RegistClerkTarget or the StartMoveFloor lambdas do.
    /// </summary>
    private void ClerkService() {
        if (clerk.state == Clerk.State.Wait) {
            clerk.timer += Time.deltaTime;
            if (clerk.timeout <= clerk.timer) {
                clerk.timer = 0.0f;
                if (clerk.action != null) {
                    clerk.action();
                    clerk.action = null;
                }
            }
        }
    }

    /// <summary>
    /// 目標地に到着したら呼び出される
    /// </summary>
    public void ArrivedTarget() {
        // Faces up when the dog is higher, otherwise down.
        clerk.character.SetDir((main_dog.transform.localPosition.y > clerk.character.transform.localPosition.y) ? Entity.Dir.Up : Entity.Dir.Down);
        RemoveTarget();
    }

    /// <summary>
    /// Only a clerk in Chase has a node to remove.
    /// </summary>
    private void ResetClerkSetting() {
        if (clerk.state == Clerk.State.Chase) {
            RemoveTarget();
        }
    }
    /// <summary>
    /// Opens the 2F lock and drops it.
    /// </summary>
    public void Open2F() {
        lock_2f.Unlock();
        lock_2f = null;
    }

    public void DenyClothesButton() {
        lock_2f.Deny();
    }

    public bool IsPurchasing() {
        return purchasing;
    }

    /// <summary>
    /// A finished replacement video goes to CompletedReplacementVideo and a failed one to
    /// FailedReplacementVideo.
    /// </summary>
    public void ShowReplacementVideo() {
        AdManager.PlayVideo(CompletedReplacementVideo, FailedReplacementVideo);
    }

    /// <summary>
    /// Hides the prompt, reloads the ad and replaces every product on show.
    /// </summary>
    public void CompletedReplacementVideo() {
        Utils.Log("Shop : CompletedReplacementVideo");
        Utils.Play(replacement_video, replacement_video.clip.name, -1.0f, 1.0f);
        AdManager.LoadVideo();
        DeleteProductAll();
    }
    private void FailedReplacementVideo() {
        Utils.Log("Shop : FailedReplacementVideo");
        Utils.Play(replacement_video, replacement_video.clip.name, -1.0f, 1.0f);
        AdManager.LoadVideo();
    }

    /// <summary>
    /// Forces a new product set with Replace(true) and saves. Every item is removed with smoke and
    /// its root destroyed, then the current floor is laid out again from the new list.
    /// </summary>
    private void DeleteProductAll() {
        data.shop_data.Replace(true);
        data.Save();
        Territory t = GetTerritory(Territory.Type.Background);
        Sound.PlaySe(Sound.SeType.Smoke);
        for (int i=0; i<products.Count; i++) {
            if (floor == Data.ShopType.Furniture) {
                Furniture f = ((GameObject)products[i].contents).GetComponent<Furniture>();
                t.RemoveFurnitureParts(Furniture.Type.None, products[i].price_card);
                t.RemoveFurniture(f);
            }
            else if (floor == Data.ShopType.Clothes) {
                GameObject g = (GameObject)products[i].contents;
                CharacterMannequin c = g.GetComponent<CharacterMannequin>();
                if (c != null) {
                    c.GetTerritory().RemoveCharacter(c);
                    c.GetTerritory().RemoveFurnitureParts(Furniture.Type.None, products[i].price_card);
                } else {
                    Furniture f = g.GetComponent<Furniture>();
                    f.RemoveFromTerritory();
                }
                foreach (Renderer r in products[i].bg_object) {
                    GetTerritory(Territory.Type.Background).RemoveBg(r);
                }
            }
            Common.Smoke smoke = Common.Smoke.Create(products[i].root.transform.parent, products[i].root.transform.localPosition, 1.5f);
            smoke.SetFieldMask(true);
            smoke.SetOrderInLayer(m.last_order_in_layer+1);
            Destroy(products[i].root);
        }
        products.Clear();

        if (floor == Data.ShopType.Furniture) {
            SetDisplayFurniture(data.shop_data.products[0].list);
        }
        else if (floor == Data.ShopType.Clothes) {
            SetDisplayClothes(data.shop_data.products[1].list);
        }
    }

    /// <summary>
    /// When true, any purchase in FixBuy also sets the 100-purchase mission.
    /// </summary>
    public bool debug_100 = false;
}
