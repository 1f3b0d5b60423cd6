/*
 * Runs the in-game tutorial and the feature locks that are tied to missions. Each frame, Update
 * takes one branch in priority order. While unachieved missions from the first four categories
 * remain, it shows the head mission after a per-mission delay, points a finger at the next control
 * to use, and refreshes the list when the mission completes. After that it drains the queued
 * special events, then the completion popups queued by SetMissionAchieved, then two one-off hints
 * for tapping the main character and dressing up a worker. Static lock tables map controllers,
 * work types, the second shop, the puzzle and areas to the missions that open them, and the lookup
 * methods answer both whether something is locked and what a mission unlocks.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One component per Manager. Its mission lists and event queue are static, so they outlive the
/// instance, and Init clears only the tutorial list.
/// </summary>
public class Tutorial : MonoBehaviour
{
    /// <summary>
    /// When set, every mission counts as achieved, every lock lookup reports unlocked, and Update
    /// skips all tutorial work.
    /// </summary>
    public bool debug;

    /// <summary>
    /// Set by Init from the Manager's GameObject. Static members dereference it, so Init must run
    /// first; only IsAchieved(category, item) checks it for null, and then returns false.
    /// </summary>
    private static Tutorial instance;
    private Manager m;
    private Data data;

    // チュートリアル対象のカテゴリ数
    private const int TutorialCategoryCount = 4;

    // 未達成のチュートリアルミッション
    private static List<MissionSet> tutorial_mission = new List<MissionSet>();

    // 達成通知したミッション
    private static List<MissionSet> achieved_mission = new List<MissionSet>();

    /// <summary>
    /// Timer shared by the pickup delay in OperatedMission and the one-second wait in
    /// EventShopOpening. OperatedMission resets it to zero when it loads a mission's delay.
    /// </summary>
    private float elapsed_time;

    /// <summary>
    /// A queued event step. Returning true means it finished and is dequeued; false means
    /// OccurEvent retries it on the next frame.
    /// </summary>
    private delegate bool EventFunc();

    // ミッション達成直後の操作
    private static readonly UnityAction<Tutorial>[,] operations =
    {
        // 直営喫茶・領収書受け取り
        {
            Operation_0_0,
            null, null,
        },
        // 調理・生クレープ・生クレープ
        {
            Operation_1_0,
            Operation_1_1,
            Operation_1_2,
        },
        // 調理・クレープ・クレープ
        {
            Operation_2_0,
            null, null,
        },
        // 宣伝･カタリング･お店契約
        {
            Operation_3_0,
            Operation_3_1,
            Operation_3_2,
        },
    };

    // チュートリアル中の矢印
    private GameObject trash_busy;
    /// <summary>
    /// The current guide finger; at most one exists. The SetFingerTo helpers replace it only when
    /// its owner transform changes.
    /// </summary>
    private Common.Finger finger;

    // チュートリアル中の暗幕
    private GameObject bg_filter;

    /// <summary>
    /// Busy markers placed over crepes 1 and 2 while cooking is restricted; slot i-1 belongs to
    /// crepe i.
    /// </summary>
    private GameObject[] plate_busy = new GameObject[2];

    // ミッションイベントリスト
    private static List<EventFunc> events = new List<EventFunc>();
   
    /// <summary>
    /// Identifies one mission by category and item index, and also carries per-entry tutorial
    /// progress.
    /// </summary>
    public class MissionSet
    {
        public Data.MissionData.CategoryType category_id;
        public int item_id;
        /// <summary>
        /// Set once this entry's popup has been shown, so the popup is not shown again for the same
        /// entry.
        /// </summary>
        public bool notiry;
        /// <summary>
        /// A negative value means the delay has not been looked up yet. OperatedMission fills it
        /// from the TimeLags table on the first frame this entry is at the head.
        /// </summary>
        public float TimeLag = -1f;

        public MissionSet(Data.MissionData.CategoryType a, int b)
        {
            category_id = a;
            item_id = b;
        }

        /// <summary>
        /// Used for lock slots with no condition. Category None makes IsAchieved(MissionSet) treat
        /// the slot as unlocked, and item -1 never equals a real item index.
        /// </summary>
        public MissionSet()
        {
            category_id = Data.MissionData.CategoryType.None;
            item_id = -1;
        }
    }

    // ミッション達成する行動時のタイムラグ
    private static readonly float[,] TimeLags =
    {
        { 0.5f, 0.0f, 0.0f, 0.0f },
        { 0.5f, 0.5f, 0.5f, 0.0f },
        { 0.5f, 0.0f, 0.0f, 0.0f },
        { 0.5f, 0.5f, 0.5f, 0.0f },
        { 0.5f, 0.0f, 0.0f, 0.0f },
        { 0.0f, 0.0f, 0.0f, 0.0f },
        { 0.0f, 0.0f, 0.0f, 0.0f },
        { 0.0f, 0.0f, 0.0f, 0.0f },
        { 0.0f, 0.0f, 0.0f, 0.0f },
        { 0.0f, 0.0f, 0.0f, 0.0f },
        { 0.0f, 0.0f, 0.0f, 0.0f },
    };

    #region チュートリアルが解除条件

    // コントローラー
    private static readonly MissionSet[] LockController =
    {
        // 職場
        new MissionSet(Data.MissionData.CategoryType.Jobs, 0),

        // 領収書受け取り
        new MissionSet(Data.MissionData.CategoryType.Earnings, 1),

        // 収支確認
        new MissionSet(Data.MissionData.CategoryType.Earnings, 0),

        // 収支報告 (None)
        new MissionSet(),

        // 大工さん
        new MissionSet(Data.MissionData.CategoryType.Furniture, 0),

        // ブティック
        new MissionSet(Data.MissionData.CategoryType.Clothes, 0),

        // ミニゲーム (None)
        new MissionSet(),
    };

    // 職場
    private static readonly MissionSet[] LockWork =
    {
        // 調理1回目
        new MissionSet(Data.MissionData.CategoryType.MakeCrepe, 0),

        // 仕入れ (None)
        new MissionSet(),

        // 宣伝1回目
        new MissionSet(Data.MissionData.CategoryType.AttractCustomers, 0),

        // 販売1回目
        new MissionSet(Data.MissionData.CategoryType.SalesCrepe, 0),
    };

    // 2号店
    private static readonly MissionSet LockShop2F =
        new MissionSet(Data.MissionData.CategoryType.Customers, 0);

    // パズル
    private static readonly MissionSet LockPuzzle =
        new MissionSet(Data.MissionData.CategoryType.Earnings, 0);

    // 地域
    private static readonly List<MissionSet>[] LockArea =
    {
        // 商店街
        new List<MissionSet> {},

        // 公園
        new List<MissionSet> {},

        // 住宅街
        new List<MissionSet>
        {
            new MissionSet(Data.MissionData.CategoryType.Store, 0),
            new MissionSet(Data.MissionData.CategoryType.Jobs, 1),
        },

        // 神社
        new List<MissionSet>{},

        // SICK act2
        new List<MissionSet>{},
    };

    #endregion チュートリアルが解除条件

    // アタッチ
    public static void Init(Manager m)
    {
        // Cached on the first call. Later calls reuse the component and only refresh the Manager
        // and data references.
        if (instance == null)
        {
            instance = m.GetComponent<Tutorial>();
        }

        instance.m = m;
        instance.data = m.data;
        // a new game's opening comes before the first step
        instance.enabled = m.data.opening != 0;

        // Rebuilding from saved achievements makes a loaded game resume at its first unfinished
        // mission.
        instance.SetTutorialMissionList();
    }

    /// <summary>
    /// Builds the queue of unachieved missions in category-then-item order, so index 0 is always
    /// the earliest remaining step. Example: if category 0 has two items and only item 0 is saved
    /// as achieved, the head becomes (category 0, item 1). In debug mode every mission counts as
    /// achieved, so the list ends up empty.
    /// </summary>
    private void SetTutorialMissionList()
    {
        tutorial_mission.Clear();

        for (int i = 0; i < TutorialCategoryCount; ++i)
        {
            var category_id = (Data.MissionData.CategoryType)i;

            for (int j = 0; j < Data.MissionData.ItemMax[i]; ++j)
            {
                if (!IsAchieved(category_id, j))
                {
                    tutorial_mission.Add(new MissionSet(category_id, j));
                }
            }
        }
    }

    // 毎フレーム呼び出し
    private void Update()
    {
        // Tutorial work pauses while the game is not running and while the wagon appearance, a
        // mission screen or a furniture makeover is active.
        if (!debug && Manager.IsRunning() && !Manager.IsWagonAppearance() && !UIMission.IsOpen()
            && !FurnitureController.IsMakeover())
        {
            // The branches are exclusive. Events, popups and the after-tutorial hints wait until
            // the tutorial list is empty, and each later branch waits until the queues before it
            // are drained.
            if (tutorial_mission.Count > 0)
            {
                OperatedMission();
                OperatedInstructions();
            }
            else if (events.Count > 0)
            {
                OccurEvent();
            }
            else if (achieved_mission.Count > 0)
            {
                OccurAchievedMission();
            }
            else if (data.tap_dog == 0)
            {
                // OperationAfterTutorial calls SetTapDog, which ends this branch.
                OperationAfterTutorial();
            }
            else if (data.dress_up == 0 && ParttimeManager.GetWorkerCount() > 0)
            {
                // The dress-up hint applies only once at least one part-time worker exists.
                OperationChangeDressUpDog();
            }
        }
    }

    // ミッションの操作
    private void OperatedMission()
    {
        // Only the head of the list is handled. The rest wait until AutoRemoveFinger rebuilds the
        // list after a completion.
        MissionSet set = tutorial_mission[0];

        if (IsAchieved(set.category_id, set.item_id))
        {
            // Touch is locked while the completion popup is up; AutoRemoveFinger runs when the
            // popup closes.
            if (CanShowMissionComplete(set))
            {
                m.tm.SetMode(TouchManager.OccupiedMode);
                UIMission.Completed(m, set.category_id, set.item_id, AutoRemoveFinger);

                UIMission.RemoveTutorialView();
            }
        }
        else
        {
            // For an entry not yet announced, the first frame loads the delay, later frames count
            // toward it, and the pickup popup appears once the delay is reached.
            if (!set.notiry)
            {
                if (set.TimeLag >= 0)
                {
                    elapsed_time += Time.deltaTime;

                    if (elapsed_time >= set.TimeLag)
                    {
                        set.notiry = true;
                        m.tm.SetMode(TouchManager.OccupiedMode);
                        // Touch stays locked while the pickup popup is open. ClosedMissionScreen
                        // restores it and opens the tutorial view.
                        UIMission.Pickup(m, set.category_id, set.item_id, ClosedMissionScreen);
                    }
                }
                else
                {
                    // TimeLags is indexed by category and then item. For example, category 1 item
                    // 0 gives 0.5, so the pickup shows half a second after this frame; a 0.0 entry
                    // shows it on the next frame.
                    set.TimeLag = TimeLags[(int)set.category_id, set.item_id];

                    // For Lifework missions, the main character's matching stat is lowered by 100
                    // when the mission becomes current, so the hungry, dirty or sleepy state named
                    // below already exists when the mission is shown.
                    if (set.category_id == Data.MissionData.CategoryType.Lifework)
                    {
                        if (set.item_id == 0)
                        {
                            // 空腹状態
                            data.AddCharacterHunger(data.main_id, -100);
                        }
                        else if (set.item_id == 1)
                        {
                            // 不潔状態
                            data.AddCharacterCleanliness(data.main_id, -100);
                        }
                        else if (set.item_id == 2)
                        {
                            // 寝不足状態
                            data.AddCharacterSleepiness(data.main_id, -100);
                        }
                    }

                    // Restart the timer so the delay is measured from this frame.
                    elapsed_time = 0;
                }
            }
        }
    }

    /// <summary>
    /// Lifework completions wait until no field screen is open; missions in other categories show
    /// at once.
    /// </summary>
    private bool CanShowMissionComplete(MissionSet set)
    {
        if (set.category_id == Data.MissionData.CategoryType.Lifework)
        {
            return (UI.GetField() == null);
        }
        return true;
    }

    // 操作案内の表示
    private void OperatedInstructions()
    {
        // Only the head mission gets a guide, and only after its pickup popup has been shown.
        if (tutorial_mission.Count > 0)
        {
            MissionSet set = tutorial_mission[0];

            // The operations table has rows for categories 0 to 3 and columns for items 0 to 2,
            // and these bounds keep the index inside it. The handler runs every frame and decides
            // from the current screen where the finger goes.
            if (!UIMission.IsOpen() && (int)set.category_id < TutorialCategoryCount
                && set.notiry && (int)set.category_id <= TutorialCategoryCount - 1
                && set.item_id <= 2)
            {
                operations[(int)set.category_id, set.item_id].Invoke(this);
            }
        }
    }

    #region チュートリアル中の操作案内

    // 直営喫茶・領収書受け取り後
    private static void Operation_0_0(Tutorial tutorial)
    {
        // Same pattern as the other handlers: an open field hides the finger, the main status
        // panel gets the finger on a work icon, and any other bottom panel gets it on the main
        // character.
        if (UI.GetField() != null)
        {
            tutorial.RemoveFinger();
        }
        else if (UI.GetUIBottomContents() != null)
        {
            if (UI.GetUIBottomContents().type == UIBottomContents.Type.MainStatus)
            {
                tutorial.SetFingerToWork(UIBottomContents.WorkType.Flyer);
            }
            else
            {
                tutorial.SetFingerToMain(tutorial.m);
            }
        }
    }

    // 調理・生クレープ・取得
    private static void Operation_1_0(Tutorial tutorial)
    {
        // The finger is removed only inside the strawberry harvest field. Any other open field
        // falls through to the bottom-panel checks.
        if (UI.GetField() != null && UI.GetField().type == Field.Type.HarvestStrawberry)
        {
            tutorial.RemoveFinger();
        }
        else if (UI.GetUIBottomContents() != null)
        {
            // The harvest panel is checked before main status, and the finger goes on its
            // strawberry button.
            if (UI.GetUIBottomContents().ui_harvest != null)
            {
                tutorial.SetFingerToHarvest(Data.eFoodType.STRAWBERRY);
            }
            else if (UI.GetUIBottomContents().type == UIBottomContents.Type.MainStatus)
            {
                tutorial.SetFingerToWork(UIBottomContents.WorkType.Harvest);
            }
            else
            {
                tutorial.SetFingerToMain(tutorial.m);
            }
        }
    }

    // 調理・生クレープ・焼く
    private static void Operation_1_1(Tutorial tutorial)
    {
        if (UI.GetField() != null && UI.GetField().type == Field.Type.Cooking)
        {
            // The restricted cooking setup is reapplied every frame. SetEnabledCookingObject
            // creates its markers only when they are missing, so repeating it adds nothing new.
            tutorial.SetEnabledCookingObject(false);

            var wagon = UI.GetField().GetTerritory(Territory.Type.WagonCooking) as TerritoryWagon;

            // Point at the first plate while it holds no crepe; once cooking starts there, the
            // finger is removed.
            if (tutorial.data.store_data[(int)tutorial.m.area].plates[0].cook_crepe.state == Data.StoreData.Crepe.eState.NONE)
            {
                tutorial.SetFingerToPlate(wagon.crepes[0], false);
            }
            else
            {
                tutorial.RemoveFinger();
            }
        }
        else if (UI.GetUIBottomContents() != null)
        {
            if (UI.GetUIBottomContents().type == UIBottomContents.Type.MainStatus)
            {
                tutorial.SetFingerToWork(UIBottomContents.WorkType.Cooking);
            }
            else
            {
                tutorial.SetFingerToMain(tutorial.m);
            }
        }
    }

    // 調理・生クレープ・クレープに
    private static void Operation_1_2(Tutorial tutorial)
    {
        if (UI.GetField() != null && UI.GetField().type == Field.Type.Cooking)
        {
            var fridge = tutorial.data.store_data[(int)tutorial.m.area].fridge;
            // Point at the first fridge dish when it holds food that is not already being
            // operated. SetFingerToFood gives the finger its fixed drag.
            if (fridge.dishes[0].type != Data.eFoodType.NONE && !fridge.dishes[0].operate)
            {
                tutorial.SetFingerToFood(0);
            }
            else
            {
                tutorial.RemoveFinger();
            }
            tutorial.SetEnabledCookingObject(false);
        }
        else if (UI.GetUIBottomContents() != null)
        {
            if (UI.GetUIBottomContents().type == UIBottomContents.Type.MainStatus)
            {
                tutorial.SetFingerToWork(UIBottomContents.WorkType.Cooking);
            }
            else
            {
                tutorial.SetFingerToMain(tutorial.m);
            }
        }
    }

    // 調理・クレープ・取得
    private static void Operation_2_0(Tutorial tutorial)
    {
        if (UI.GetField() != null && UI.GetField().type == Field.Type.Cooking)
        {
            tutorial.SetEnabledCookingObject(false);

            var wagon = UI.GetField().GetTerritory(Territory.Type.WagonCooking) as TerritoryWagon;
            var sd = tutorial.data.store_data[(int)tutorial.m.area];
            var plate = sd.plates[0];

            // A finished crepe on the first plate gets a drag gesture. The finger is removed while
            // that crepe is being dragged or before it is complete.
            if (plate.cook_crepe.state == Data.StoreData.Crepe.eState.COMPLETE
                && !wagon.crepes[0].dragging)
            {
                tutorial.SetFingerToPlate(wagon.crepes[0], true);
            }
            else
            {
                tutorial.RemoveFinger();
            }
        }
        else if (UI.GetUIBottomContents() != null)
        {
            if (UI.GetUIBottomContents().type == UIBottomContents.Type.MainStatus)
            {
                tutorial.SetFingerToWork(UIBottomContents.WorkType.Cooking);
            }
            else
            {
                tutorial.SetFingerToMain(tutorial.m);
            }
        }
    }

    // 宣伝･カタリング・宣伝
    private static void Operation_3_0(Tutorial tutorial)
    {
        if (UI.GetUIBottomContents() != null)
        {
            // No catering hint is shown while catering cannot be requested or the main character
            // is in its recovery state.
            if (!Services.CanRequestCatering(tutorial.m.main_dog)
                || tutorial.m.main_dog.IsStatusRecoverState())
            {
                tutorial.RemoveFinger();
            }
            else if (UI.GetUIBottomContents().type == UIBottomContents.Type.MainStatus)
            {
                tutorial.SetFingerToWork(UIBottomContents.WorkType.Catering);
            }
            else
            {
                tutorial.SetFingerToMain(tutorial.m);
            }
        }
    }

    // 宣伝･カタリング・シャワー
    private static void Operation_3_1(Tutorial tutorial)
    {
        // Any open field hides the guide. Otherwise the finger points at the main character unless
        // it is recovering.
        if (UI.GetField() != null)
        {
            tutorial.RemoveFinger();
        }
        else if (!tutorial.m.main_dog.IsStatusRecoverState())
        {
            // After placing the finger, Drag is called every frame with the shower's position
            // converted into the character's local space, because the finger is anchored to that
            // transform.
            tutorial.SetFingerToMain(tutorial.m);

            // 家具ロケート
            var to = tutorial.m.RequiredFurniture(Furniture.Type.Shower).transform;

            // ドラッグの終点はダフィーの近く（ダフィーの足の位置が原点）
            tutorial.finger.Drag(tutorial.m.main_dog.transform.InverseTransformPoint(to.position));
        }
        else
        {
            tutorial.RemoveFinger();
        }
    }

    // 宣伝･カタリング・ベット
    private static void Operation_3_2(Tutorial tutorial)
    {
        if (UI.GetField() != null)
        {
            tutorial.RemoveFinger();
        }
        else if (!tutorial.m.main_dog.IsStatusRecoverState())
        {
            // Same as the shower step, with the bed as the drag target.
            tutorial.SetFingerToMain(tutorial.m);

            // 家具ロケート
            var to = tutorial.m.RequiredFurniture(Furniture.Type.Bed).transform;

            // ドラッグの終点はダフィーの近く（ダフィーの足の位置が原点）
            tutorial.finger.Drag(tutorial.m.main_dog.transform.InverseTransformPoint(to.position));
        }
        else
        {
            tutorial.RemoveFinger();
        }
    }

    /// <summary>
    /// One-time hint after the tutorial. Once the main status panel is shown, the finger is
    /// removed, SetTapDog records the hint so this branch stops running, and a speech pattern is
    /// set on the main character.
    /// </summary>
    private void OperationAfterTutorial()
    {
        if (UI.GetField() != null)
        {
            RemoveFinger();
        }
        else if (UI.GetUIBottomContents() != null)
        {
            if (UI.GetUIBottomContents().type == UIBottomContents.Type.MainStatus)
            {
                RemoveFinger();
                data.SetTapDog();
                m.main_dog.SetDesignedSpeech(Speech.TextPattern.CHANGED, 2f, null);
            }
            else
            {
                SetFingerToMain(m);
            }
        }
    }

    /// <summary>
    /// Runs only inside the dress-up field. It guides the first dog there toward the "DressUp/spot"
    /// child by a drag expressed in the dog's local space.
    /// </summary>
    private void OperationChangeDressUpDog()
    {
        var field = UI.GetField() as FieldDressup;
        if (field != null)
        {
            var dressup = field.dressup;
            var dog = dressup.dogs[0];

            if (dog != null)
            {
                instance.SetFingerToWorker(dog);

                var spot = dressup.transform.Find("DressUp/spot");
                instance.finger.Drag(dog.transform.InverseTransformPoint(spot.position));
            }
        }
    }

    /// <summary>
    /// Removes the guide finger if any dog in the given dress-up set owns it.
    /// </summary>
    public static void RemoveFingerWorker(FieldDressupDog dressup)
    {
        for (int i = 0; i < dressup.dogs.Count; ++i)
        {
            if (instance.IsFingerOwner(dressup.dogs[i].transform))
            {
                instance.RemoveFinger();
            }
        }
    }

    #endregion チュートリアル中の操作案内

    // 調理器具を有効にする
    private void SetEnabledCookingObject(bool enabled)
    {
        // With false, cooking is limited to the first crepe: the other crepes lose touch and get a
        // busy marker, trash drops are disabled for crepes and fridge food, and the trash bin gets
        // a marker. With true, the markers are destroyed and touch and trash targets are restored
        // for every crepe and fridge dish.
        var wagon = UI.GetField().GetTerritory(Territory.Type.WagonCooking) as TerritoryWagon;
        if (enabled)
        {
            if (plate_busy[0] != null)
            {
                GameObject.Destroy(plate_busy[0]);
                plate_busy[0] = null;
            }
            if (plate_busy[1] != null)
            {
                GameObject.Destroy(plate_busy[1]);
                plate_busy[1] = null;
            }
            if (trash_busy != null)
            {
                GameObject.Destroy(trash_busy);
                trash_busy = null;
            }

            for (int i = 0; i < wagon.crepes.Length; ++i)
            {
                wagon.crepes[i].SetTouchEnabled(true);
                wagon.crepes[i].SetTrash(wagon.trash.GetRect());
            }

            var fridge = UI.GetFridge();
            if (fridge != null)
            {
                for (int i = 0; i < fridge.dishes.Count; ++i)
                {
                    if (fridge.dishes[i].food != null)
                    {
                        fridge.dishes[i].food.SetTrash(wagon.trash.GetRect());
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < wagon.crepes.Length; ++i)
            {
                if (i > 0)
                {
                    // Crepe 0 stays touchable. Each marker is created once and kept until enabling
                    // destroys it.
                    wagon.crepes[i].SetTouchEnabled(false);

                    if (plate_busy[i - 1] == null)
                    {
                        plate_busy[i - 1] = Instantiate(PrefabData.GetBusy()
                                                      , wagon.crepes[i].transform, false);
                        Utils.SetPosition(plate_busy[i - 1].transform, new Vector2(0.02f, 0.02f));
                    }
                }

                wagon.crepes[i].DisableTrash();
            }

            var fridge = UI.GetFridge();
            if (fridge != null)
            {
                for (int i = 0; i < fridge.dishes.Count; ++i)
                {
                    if (fridge.dishes[i].food != null)
                    {
                        fridge.dishes[i].food.DisableTrash();
                    }
                }
            }

            if (trash_busy == null)
            {
                trash_busy = Instantiate(PrefabData.GetBusy()
                                       , wagon.trash.transform, false);
                Utils.SetPosition(trash_busy.transform, new Vector2(0.24f, 0.18f));
            }
        }
    }

    // 指のオーナーかどうか
    private bool IsFingerOwner(Transform owner)
    {
        // Ownership is judged by the owner's transform, so a finger on any other object counts as
        // not owned.
        return finger != null
            && finger.owner != null && finger.owner.transform == owner;
    }

    // 指を削除する
    private void RemoveFinger()
    {
        if (finger != null)
        {
            finger.Remove();
        }
        // The reference is cleared even when it is already null, so callers can call this
        // unconditionally.
        finger = null;
    }

    // キャラの上に指を表示する
    private void SetFingerToMain(Manager m)
    {
        // Because the finger is replaced only when its owner changes, calling this every frame
        // keeps the same finger instead of creating a new one each time.
        if (finger == null || !IsFingerOwner(m.main_dog.transform))
        {
            RemoveFinger();
            finger = new Common.Finger(m.main_dog.transform, new Vector2(0.01f, -0.05f));
        }
    }

    // 従業員の上に指を表示する
    private void SetFingerToWorker(Character character)
    {
        if (finger == null || !IsFingerOwner(character.transform))
        {
            RemoveFinger();
            finger = new Common.Finger(character.transform, new Vector2(0.01f, -0.05f));
        }
    }

    // メインの稼業画面の上に指を表示する
    private void SetFingerToWork(UIBottomContents.WorkType type)
    {
        ButtonObject button = UI.GetUIBottomContents().GetWorkIcon(type).button;

        if (finger == null || !IsFingerOwner(button.transform))
        {
            RemoveFinger();
            finger = new Common.Finger(button.transform, new Vector2(0.15f, -0.08f));
        }
    }

    // 直営喫茶・収穫の上に指を表示する
    private void SetFingerToHarvest(Data.eFoodType food)
    {
        ButtonObject button = UI.GetUIBottomContents().ui_harvest.GetButton(food);

        if (finger == null || !IsFingerOwner(button.transform))
        {
            RemoveFinger();
            finger = new Common.Finger(button.transform, new Vector2(0.1f, -0.11f));
        }
    }

    // 料理の上に指を表示する
    private void SetFingerToFood(int index)
    {
        var dish = UI.GetFridge().dishes[index];
        Transform root = dish.root;

        if (finger == null || !IsFingerOwner(root))
        {
            RemoveFinger();
            finger = new Common.Finger(root, new Vector2(0.04f, -0.16f));
            // Here the drag is set only when the finger is created, whereas the shower and bed
            // steps call Drag every frame.
            finger.Drag(new Vector2(0.2f, 0.12f));
        }
    }

    // 生クレープのプレートの上に指を表示する
    private void SetFingerToPlate(Crepe crepe, bool drag)
    {
        if (finger == null || !IsFingerOwner(crepe.transform))
        {
            RemoveFinger();
            finger = new Common.Finger(crepe.transform, new Vector2(0.07f, -0.16f));
            if (drag)
            {
                finger.Drag(new Vector2(0.07f, 0.12f));
            }
        }
    }

    /// <summary>
    /// Completion callback for tutorial missions. It removes the guide and then sets up the next
    /// step. After SalesCrepe item 0, the character is made hungry and the cooking tools are
    /// re-enabled if the cooking field is open. After Lifework items 0 and 1, cleanliness and then
    /// sleepiness are lowered. After Lifework item 2, the tutorial ends.
    /// </summary>
    private void AutoRemoveFinger(Data.MissionData.CategoryType category_id, int item_id)
    {
        RemoveFinger();

        if (category_id == Data.MissionData.CategoryType.SalesCrepe && item_id == 0)
        {
            // 空腹状態にする
            data.AddCharacterHunger(data.main_id, -100);

            // 調理器具を有効にする
            var cooking = UI.GetField() as FieldCooking;
            if (cooking != null)
            {
                SetEnabledCookingObject(true);
            }
        }
        else if (category_id == Data.MissionData.CategoryType.Lifework && item_id == 0)
        {
            // 不潔状態にする
            data.AddCharacterCleanliness(data.main_id, -100);
        }
        else if (category_id == Data.MissionData.CategoryType.Lifework && item_id == 1)
        {
            // 寝不足状態にする
            data.AddCharacterSleepiness(data.main_id, -100);
        }
        else if (category_id == Data.MissionData.CategoryType.Lifework && item_id == 2)
        {
            // チュートリアル修了
            ExitFinishedTutorial(Data.MissionData.CategoryType.None, -1);
        }

        // The head was already found achieved before its popup opened, so this rebuild drops it
        // and the next mission becomes the head.
        SetTutorialMissionList();
    }

    /// <summary>
    /// Restores the touch mode that fits the current screen and, for tutorial categories, reopens
    /// the tutorial mission view.
    /// </summary>
    private void ClosedMissionScreen(Data.MissionData.CategoryType category_id, int item_id)
    {
        if (UI.GetField() == null)
        {
            m.tm.SetMode(TouchManager.MainMode);
        }
        else
        {
            m.tm.SetMode(TouchManager.SubMode);
        }

        if ((int)category_id < TutorialCategoryCount)
        {
            UIMission.TutorialView(m, category_id, item_id);
        }
    }

    /// <summary>
    /// Used for popups from the achieved queue. Completing Earnings item 0 also queues the shop
    /// opening event, which OccurEvent runs once no screen is open.
    /// </summary>
    private void ClosedCompletedMissionScreen(Data.MissionData.CategoryType category_id, int item_id)
    {
        ClosedMissionScreen(category_id, item_id);

        if (category_id == Data.MissionData.CategoryType.Earnings && item_id == 0)
        {
            events.Add(EventShopOpening);
        }
    }

    /// <summary>
    /// Freezes the game, hides the bottom UI, locks touch, covers the screen and closes the mission
    /// view, then hands off to ShowExitTutorial.
    /// </summary>
    private void ExitFinishedTutorial(Data.MissionData.CategoryType category_id, int item_id)
    {
        Manager.Pause();

        // UIを非表示にする
        UI._disabledUIBottomContents();

        m.tm.SetMode(TouchManager.OccupiedMode);

        // 画面の暗幕を表示する
        bg_filter = Utils.Load("Prefab/Common/bg_filter", Camera.main.transform);

        // ミッション画面を閉じる
        UIMission.RemoveTutorialView();

        StartCoroutine(ShowExitTutorial());
    }

    /// <summary>
    /// After two seconds the overlay is removed and the tutorial field opens. This coroutine does
    /// not resume the Manager.
    /// </summary>
    private IEnumerator ShowExitTutorial()
    {
        yield return new WaitForSeconds(2.0f);

        GameObject.Destroy(bg_filter);

        // ショップへ帰る画面
        var field = UI.OpenField(Field.Type.Tutorial, 0.5f);
    }

    // ミッションが完了して、ポップアップが表示されていないミッションを表示
    private void OccurAchievedMission()
    {
        // Same gate as OccurEvent: waits until there is no review, makeover, field or mission
        // screen.
        if (!UI.IsReview() && !FurnitureController.IsMakeover() && UI.GetField() == null && !UIMission.IsOpen())
        {
            MissionSet set = achieved_mission[0];

            // One popup opens at a time. The entry is removed immediately, so once the screen
            // closes the next entry is shown.
            if (!set.notiry)
            {
                set.notiry = true;
                m.tm.SetMode(TouchManager.OccupiedMode);
                UIMission.Completed(m, set.category_id, set.item_id, ClosedCompletedMissionScreen);
                achieved_mission.RemoveAt(0);
            }
        }
    }

    // ミッション達成にまつわる特殊なイベント
    private void OccurEvent()
    {
        if (!UI.IsReview() && !FurnitureController.IsMakeover() && UI.GetField() == null && !UIMission.IsOpen())
        {
            // An event stays at the head and is retried every frame until it reports done.
            if (events[0].Invoke())
            {
                events.RemoveAt(0);
            }
        }
    }

    // ショップ開店イベント
    private bool EventShopOpening()
    {
        if (UI.GetField() == null)
        {
            // Adds to the shared timer. The opening field appears, with a chime, after a total of
            // one second has accumulated in frames with no field open.
            elapsed_time += Time.deltaTime;

            if (elapsed_time >= 1.0f)
            {
                Sound.PlaySe(Sound.SeType.Chime);

                var field = UI.OpenField(Field.Type.ShopOpening, 1.0f) as FieldShopOpening;
                // The callback closes the field and re-enables UI touch.
                field.AddOpeningCallback(() => EventShopOpeningNotify(field));

                m.tm.SetMode(TouchManager.OccupiedMode);

                return true;
            }
        }

        return false;
    }

    private void EventShopOpeningNotify(FieldShopOpening field)
    {
        field.Close(false);
        UI.SetUITouchEnabled(true);
    }

    // ミッションを完了する
    public static bool SetMissionAchieved(Data.MissionData.CategoryType category_id, int item_id)
    {
        // Only a first-time achievement is queued and saved. A repeat call returns false and
        // queues nothing.
        if (instance.data.MissionAchievement(category_id, item_id) == 0)
        {
            achieved_mission.Add(new MissionSet(category_id, item_id));
            instance.data.SetMissionAchievement(category_id, item_id);
            instance.data.Save();
            return true;
        }

        return false;
    }

    // 未達成ならミッションを返す、デバックモードの場合は null
    private static MissionSet IsAchieved(MissionSet set)
    {
        // Returns null when unlocked, meaning in debug mode, for None slots, or when the mission
        // is saved as achieved. Otherwise it returns the set that still blocks.
        if (instance.debug)
        {
            return null;
        }

        if (set.category_id == Data.MissionData.CategoryType.None
            || instance.data.MissionAchievement(set.category_id, set.item_id) == 1)
        {
            return null;
        }

        return set;
    }

    // 達成しているかどうか
    public static bool IsAchieved(Data.MissionData.CategoryType category_id, int item_id)
    {
        // Without an instance, everything reads as not achieved.
        if (instance != null)
        {
            return (instance.debug || instance.data.MissionAchievement(category_id, item_id) == 1);
        }
        return false;
    }

    /// DisplayListner ///////////////////////////////////////////////////////////////////////////////

    // ロックされているかどうか
    public static MissionSet IsControllerAchievement(UIBottomContents.ControllerType type)
    {
        // LockController is indexed by the controller type's enum value, and GetUnlockController
        // relies on the same order. The table has seven entries.
        return IsAchieved(LockController[(int)type]);
    }

    // ロックされているかどうか
    public static MissionSet IsWorkAchievement(UIBottomContents.WorkType type)
    {
        // LockWork is indexed by the work type's enum value in the same way; it has four entries.
        return IsAchieved(LockWork[(int)type]);
    }

    // ロックされているかどうか
    public static MissionSet IsShop2FAchievement()
    {
        return IsAchieved(LockShop2F);
    }

    // ロックされているかどうか
    public static MissionSet IsPuzzleAchievement()
    {
        return IsAchieved(LockPuzzle);
    }

    // ロックされているかどうか
    public static List<MissionSet> IsAreaAchievement(Data.AreaData.eArea area)
    {
        // Collects the area's conditions that are still unachieved; an empty result means the area
        // is open. Only the third area's list has conditions, so the other areas always return
        // empty.
        List<MissionSet> sets = new List<MissionSet>();

        for (int i = 0; i < LockArea[(int)area].Count; ++i)
        {
            if (IsAchieved(LockArea[(int)area][i]) != null)
            {
                sets.Add(LockArea[(int)area][i]);
            }
        }

        return sets;
    }

    /// DisplayListner ///////////////////////////////////////////////////////////////////////////////

    // 達成したミッションに対して解除するコントローラータイプを返す
    public static List<UIBottomContents.ControllerType> GetUnlockController(Data.MissionData.CategoryType category_id, int item_id)
    {
        // Every slot is scanned, so a mission listed in several slots unlocks all of them. None
        // slots match only a call with None and -1.
        List<UIBottomContents.ControllerType> types = new List<UIBottomContents.ControllerType>();

        for (int i = 0; i < LockController.Length; ++i)
        {
            if (LockController[i].category_id == category_id
                && LockController[i].item_id == item_id)
            {
                types.Add((UIBottomContents.ControllerType)i);
            }
        }

        return types;
    }

    // 達成したミッションに対して解除する稼業タイプを返す
    public static List<UIBottomContents.WorkType> GetUnlockWork(Data.MissionData.CategoryType category_id, int item_id)
    {
        List<UIBottomContents.WorkType> types = new List<UIBottomContents.WorkType>();

        for (int i = 0; i < LockWork.Length; ++i)
        {
            if (LockWork[i].category_id == category_id
                && LockWork[i].item_id == item_id)
            {
                types.Add((UIBottomContents.WorkType)i);
            }
        }

        return types;
    }

    // 達成したミッションに対して2号店を解除するかどうかを返す
    public static bool GetUnlockShop(Data.MissionData.CategoryType category_id, int item_id)
    {
        // True only for the exact mission. LockPuzzle uses the same Earnings item 0 as the
        // income-check controller slot, so that one mission unlocks both.
        return (LockShop2F.category_id == category_id && LockShop2F.item_id == item_id);
    }

    // 達成したミッションに対して解除するパズルを返す
    public static bool GetUnlockPuzzle(Data.MissionData.CategoryType category_id, int item_id)
    {
        return (LockPuzzle.category_id == category_id && LockPuzzle.item_id == item_id);
    }

    // 達成したミッションに対して解除するエリアタイプを返す
    public static List<Data.AreaData.eArea> GetUnlockArea(Data.MissionData.CategoryType category_id, int item_id)
    {
        List<Data.AreaData.eArea> areas = new List<Data.AreaData.eArea>();

        // An area is returned only when this mission is one of its conditions and every other
        // condition is already achieved. Example: the third area needs Store 0 and Jobs 1. Passing
        // Store 0 while Jobs 1 is unachieved fails on the second condition, so the area is not
        // returned; passing Jobs 1 after Store 0 returns it.
        for (int i = 0; i < LockArea.Length; ++i)
        {
            bool unlock = false;
            var list = LockArea[i];

            for (int j = 0; j < list.Count && !unlock; ++j)
            {
                // The first pass stops as soon as the mission is found in the list. Areas with
                // empty lists never pass.
                unlock = (list[j].category_id == category_id && list[j].item_id == item_id) ? true : unlock;
            }

            for (int j = 0; j < list.Count && unlock; ++j)
            {
                // The second pass runs only if the mission was found. It stops at the first
                // condition that is neither this mission nor already achieved.
                unlock = (list[j].category_id == category_id && list[j].item_id == item_id)
                         || IsAchieved(list[j]) == null ? true : false;
            }

            if (unlock)
            {
                areas.Add((Data.AreaData.eArea)i);
            }
        }

        return areas;
    }

    // 地域がロックされているかどうか
    public static List<MissionSet> GetUnlockAreaMission(Data.AreaData.eArea area)
    {
        // Returns the static list itself, not a copy.
        return LockArea[(int)area];
    }
}
