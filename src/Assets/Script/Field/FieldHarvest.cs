/*
 * Runs a harvest field where the player's main dog harvests a crop when it is touched, while
 * visiting part-time dogs pick crops and walk to them on their own. Post registers the main dog as
 * worker 0, collects the crops, relay nodes and sort furniture, then spawns the part-timers. After
 * that, Update checks each idle part-timer about once per second to decide whether it keeps
 * working and which crop it takes. A part-timer's path is a list of relay indices walked one
 * temporary chase node at a time, and each arrival calls ArrivedTarget, which either advances to
 * the next relay or reaps. A reap by the main dog reserves a fridge dish and later fills it; a
 * reap by a part-timer goes into its basket in saved data.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class FieldHarvest : Field
{
   
    /// <summary>
    /// Sort-furniture counts per food type, indexed by the int value of the field's food type;
    /// index 3 gives 8 objects (Harvest_0 to Harvest_7), every other index gives 12.
    /// </summary>
    private static readonly int[] HARVEST_MAX = new int[] { 12, 12, 12, 8, 12 };
    /// <summary>
    /// Facing passed to the RouteAction of each part-timer's chase node, indexed by food type like
    /// HARVEST_MAX.
    /// </summary>
    private static readonly Entity.Dir[] HarvestDirs = new Entity.Dir[]
    {
        Entity.Dir.Up, Entity.Dir.Up, Entity.Dir.None, Entity.Dir.None, Entity.Dir.None
    };
    /// <summary>
    /// Pose for that same RouteAction, with the same indexing; every entry is Stay_2.
    /// </summary>
    private static readonly CharacterParts.Pose[] HarvestPoses = new CharacterParts.Pose[]
    {
        CharacterParts.Pose.Stay_2, CharacterParts.Pose.Stay_2, CharacterParts.Pose.Stay_2, CharacterParts.Pose.Stay_2, CharacterParts.Pose.Stay_2
    };

    /// <summary>
    /// Set at the end of Post; until then Update runs only FieldUpdate, so no worker logic touches
    /// lists that are still being filled.
    /// </summary>
    private bool init = false;

    /// <summary>
    /// Created in CompletedOpen and cleared in Close; while it is null, touches on crops are
    /// ignored and FinishedHarvest skips the dish update.
    /// </summary>
    private Fridge fridge;

    /// <summary>
    /// Every Harvest component under this field, filled by SetHarvest; positions in this list are
    /// the harvest ids stored in WorkerInfo.target_id.
    /// </summary>
    public List<Harvest> harvests;
    public List<Furniture> harvest_list = new List<Furniture>();
    [System.Serializable]
    public class HarvestArea
    {
        public List<Harvest> harvest = new List<Harvest>();
        public List<GameObject> entrance = new List<GameObject>();
    }
    /// <summary>
    /// Grid of areas read row by row, AreaColmun areas per row; each area lists its crops and the
    /// relay objects that act as its entrances. The ids of the rects in inside_list are used as
    /// indices into this list.
    /// </summary>
    public List<HarvestArea> harvest_areas = new List<HarvestArea>();

    /// <summary>
    /// Rects inside the FieldOutside territory; SearchWorkerArea returns the id of the first rect
    /// that holds a dog's region corner.
    /// </summary>
    List<TerritoryRect> inside_list;

    [System.Serializable]
    public class WorkerInfo
    {
        /// <summary>
        /// A new worker starts idle, with no target (target_id -1) and no effect.
        /// </summary>
        public WorkerInfo(Character dog, Data.AreaData.eArea area_id)
        {
            this.dog = dog;
            this.area_id = area_id;
            state = eState.NEWTRAL;
            target_id = -1;
            eh = null;
        }
        /// <summary>
        /// NEWTRAL means idle and eligible for a new target in SetWokersTarget; WORK means a target
        /// is set; EXIT means leaving the field, so ReCreateRoute no longer rebuilds the route.
        /// </summary>
        public enum eState
        {
            NEWTRAL,
            WORK,
            EXIT,
        }
        public eState state;
        public Character dog;
        /// <summary>
        /// Indices into relay_info.objs still to visit, consumed from the front by ArrivedTarget.
        /// </summary>
        public List<int> route = new List<int>();
        public Harvest target_harvest;
        public int target_id;
        /// <summary>
        /// Temporary RouteNode the dog is chasing; it is owned here and destroyed by RemoveTarget.
        /// </summary>
        public RouteNode target_node;
        /// <summary>
        /// Seconds accumulated by IsHarvestTime while the worker is idle.
        /// </summary>
        public float worktime;
        /// <summary>
        /// Store area the part-timer visits, from GetAreaId; used to ask CustomerManager for the
        /// next food.
        /// </summary>
        public Data.AreaData.eArea area_id;
        /// <summary>
        /// Harvest effect in flight, if any; Close destroys the main worker's effect.
        /// </summary>
        public EffectHarvest eh;
        /// <summary>
        /// Food the worker is collecting; set to NONE after a part-timer reaps, so
        /// IsContinueHarvest chooses the next food.
        /// </summary>
        public Data.eFoodType target_food;
        public void SetTargetFood(Data.eFoodType food)
        {
            target_food = food;
        }
    }

    /// <summary>
    /// Index 0 (MAIN) is the main dog, inserted in Post, and part-timers follow it. A worker's
    /// index is also the Route.SpecificID of its chase node.
    /// </summary>
    public List<WorkerInfo> workers = new List<WorkerInfo>();

    public List<SortObject> sort_harvest_bg = new List<SortObject>();

    /// <summary>
    /// Cursor over the crop the main dog touched; only the main dog gets one.
    /// </summary>
    public Transform target_cursor;

    /// <summary>
    /// Seconds between target decisions for an idle part-timer.
    /// </summary>
    private const float WORK_TIME = 1.0f;
    
    public int AreaRow;
    /// <summary>
    /// Number of areas per row of harvest_areas; IsSameRow divides area ids by it.
    /// </summary>
    public int AreaColmun;

    private const int MAIN = 0;

    [System.Serializable]
    public class RelaysInfo
    {
        public int row;
        public int column;
        /// <summary>
        /// Number of relay children to look up; CreateRelayNode fills objs from relays/relay00
        /// onward, so each route entry is a position in objs.
        /// </summary>
        public int num;
        public List<GameObject> objs = new List<GameObject>();
    }
    public RelaysInfo relay_info;

    [System.Serializable]
    public class RelayNode
    {
        public RelayNode(Manager m, GameObject obj)
        {
            this.obj = obj;
        }
        public GameObject obj;
        public RouteNode target;
    }

    /// <summary>
    /// Border transforms checked in order by UpdateWading; the first one at or to the right of a
    /// dog decides whether that dog wades.
    /// </summary>
    public GameObject[] sea_borders;

     /// <summary>
     /// Touch-cancel closes the harvest work button, and the BGM switches, played small, to the
     /// track of the area whose food this field grows, found through FoodToArea.
     /// </summary>
     public override void Init(Manager m)
    {
        base.Init(m);
        SetCancelTouchEvent(delegate ()
        {
            UI.CancelWorkButton(UIBottomContents.WorkType.Harvest);
        });
        main_dog.FieldMask();
        Sound.SetBgmSmall();
        Sound.PlayBgm(FoodToArea(Common.FieldToFoodType(type)), true);
    }

    protected override void CompletedOpen(bool first_time)
    {
        // Touches are only handled from here on, since OnTouchHarvest returns while fridge is
        // null.
        fridge = UI.CreateFridgeForHarvest(this);

        // äžæåæ­¢
        for (int i = 0; i < dogs.Count; ++i)
        {
            dogs[i].SetGreetingSpeech(false);
        }
    }

    public override void Close(bool immediate = false)
    {
        foreach(var value in workers)
        {
            value.dog.RemoveSpeech();
        }
        // Only the main worker's effect is destroyed here; DestroyRoute also removes its cursor.
        if (workers[MAIN].eh != null)
        {
            Destroy(workers[MAIN].eh.gameObject);
            workers[MAIN].eh = null;
        }
        DestroyRoute(workers[MAIN]);
        UI.RemoveFidgeForHarvest();
        fridge = null;

        // Restores normal BGM for the manager's current area before the base close runs.
        Sound.SetBgmNormal();
        Sound.PlayBgm(m.area, true);
        base.Close(immediate);
    }

    /// <summary>
    /// Order matters: the main worker must sit at index 0 before part-timers are added, inside_list
    /// must exist before any route search, and the crops and relays must be collected before
    /// MakeWorker runs and before the first Update with init set.
    /// </summary>
    protected override void Post()
    {
        Utils.CheckAdd(dogs, main_dog);
        workers.Insert(MAIN, new WorkerInfo(main_dog, area));
        workers[MAIN].SetTargetFood(Common.FieldToFoodType(type));
        workers[MAIN].dog.SetTerritory(GetDefaultTerritory());
        inside_list = GetTerritory(Territory.Type.FieldOutside).GetTerritoryInside();
        workers[MAIN].dog.SetPurposePos(Target.Purpose.ExitHarvest, Route.SpecificID.None);
        workers[MAIN].dog.SetPurpose(Target.Purpose.AnonymousEnter, Route.SpecificID.None);
        workers[MAIN].dog.SetGraphics();
        // When the main dog finishes carrying, its route is rebuilt from where it now stands.
        workers[MAIN].dog.RegistCarryEnd(delegate ()
        {
            ReCreateRoute(workers[MAIN]);
        });
        SetSortObject();
        SetHarvest();
        CreateRelayNode();

        Item basket = main_dog.AddItem(Item.Type.Basket);
        basket.FieldMask();

        // For any of the five harvest types, None differs from FieldToPurpose(type), so every
        // part-timer added here walks in through the ExitHarvest branch of _addCharacter.
        MakeWorker(Target.Purpose.None);

        // The fish field also registers its two light objects as furniture.
        if (type == Type.HarvestFish)
        {
            SetAnonymousFurniture("Light_L");
            SetAnonymousFurniture("Light_R");
        }

        init = true;
    }

    /// <summary>
    /// Maps a harvest field type to its harvest purpose; any other type gives None.
    /// </summary>
    public static Target.Purpose FieldToPurpose(Type type)
    {
        Target.Purpose purpose = Target.Purpose.None;
        switch (type)
        {
            case Type.HarvestStrawberry:
                purpose = Target.Purpose.HarvestStrawberry;
                break;
            case Type.HarvestBanana:
                purpose = Target.Purpose.HarvestBanana;
                break;
            case Type.HarvestGrape:
                purpose = Target.Purpose.HarvestGrape;
                break;
            case Type.HarvestFish:
                purpose = Target.Purpose.HarvestFish;
                break;
            case Type.HarvestMushroom:
                purpose = Target.Purpose.HarvestMushroom;
                break;
        }
        return purpose;
    }

    /// <summary>
    /// A food with no harvest field, such as NONE, maps to ExitHarvest, so IsContinueHarvest sends
    /// that worker out of the field.
    /// </summary>
    public static Target.Purpose FoodToPurpose(Data.eFoodType food)
    {
        Target.Purpose purpose = Target.Purpose.ExitHarvest;
        switch (food)
        {
            case Data.eFoodType.STRAWBERRY:
                purpose = Target.Purpose.HarvestStrawberry;
                break;
            case Data.eFoodType.BANANA:
                purpose = Target.Purpose.HarvestBanana;
                break;
            case Data.eFoodType.GRAPE:
                purpose = Target.Purpose.HarvestGrape;
                break;
            case Data.eFoodType.FISH:
                purpose = Target.Purpose.HarvestFish;
                break;
            case Data.eFoodType.MUSHROOM:
                purpose = Target.Purpose.HarvestMushroom;
                break;
        }
        return purpose;
    }

    /// <summary>
    /// Unlisted foods default to COUNTRYSIDE, the same area as STRAWBERRY.
    /// </summary>
    public static Data.AreaData.eArea FoodToArea(Data.eFoodType food)
    {
        Data.AreaData.eArea area = Data.AreaData.eArea.COUNTRYSIDE;
        switch (food)
        {
            case Data.eFoodType.STRAWBERRY:
                area = Data.AreaData.eArea.COUNTRYSIDE;
                break;
            case Data.eFoodType.BANANA:
                area = Data.AreaData.eArea.TOWN;
                break;
            case Data.eFoodType.GRAPE:
                area = Data.AreaData.eArea.SPA;
                break;
            case Data.eFoodType.FISH:
                area = Data.AreaData.eArea.HARBOR;
                break;
            case Data.eFoodType.MUSHROOM:
                area = Data.AreaData.eArea.MOUNTAINOUS;
                break;
        }
        return area;
    }

    private void SetHarvest()
    {
        Harvest[] infos = transform.GetComponentsInChildren<Harvest>();
        foreach(Harvest info in infos)
        {
            harvests.Add(info);
            // Each crop gets a back-reference to this field through Init.
            info.Init(this);
        }
    }

    private void CreateRelayNode()
    {
        for (int i = 0; i < relay_info.num; ++i)
        {
            // Names are zero-padded to two digits, so index 7 looks up relays/relay07.
            relay_info.objs.Add(transform.Find("relays/relay" + i.ToString("D2")).gameObject);
        }
    }

    private void SetSortObject()
    {
        int size = HARVEST_MAX[(int)Common.FieldToFoodType(type)];
        for (int i = 0; i < size; ++i)
        {
            // Each Harvest_i child is registered as anonymous furniture in the FieldOutside
            // territory and kept in harvest_list.
            harvest_list.Add(SetAnonymousFurniture("Harvest_" + i));
        }
    }

    /// <summary>
    /// Looks up a direct child by name and adds it as furniture in FieldOutside, the territory used
    /// for all of this field's furniture.
    /// </summary>
    private Furniture SetAnonymousFurniture(string name)
    {
        var obj = transform.Find(name).GetComponent<Furniture>();
        SetFurniture(obj, false, true, GetTerritory(Territory.Type.FieldOutside), false);
        return obj;
    }

    public override Territory GetDefaultTerritory()
    {
        return GetTerritory(Territory.Type.FieldOutside);
    }

    /// <summary>
    /// Worker logic waits for init, and wading is only tracked on the fish field.
    /// </summary>
    private void Update()
    {
        FieldUpdate();
        if (init == true)
        {
            SetWokersTarget();
            if (type == Type.HarvestFish)
            {
                UpdateWading();
            }
        }
    }

    /// <summary>
    /// The main dog is checked first, then every worker; each dog stops at the first border that
    /// applies to it.
    /// </summary>
    private void UpdateWading()
    {
        for (int i = 0; i < sea_borders.Length; ++i)
        {
            if (SetWadeInSea(main_dog, sea_borders[i].transform))
            {
                break;
            }
        }

        for (int i = 0; i < workers.Count; ++i)
        {
            for (int j = 0; j < sea_borders.Length; ++j)
            {
                if (SetWadeInSea(workers[i].dog, sea_borders[j].transform))
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// A border applies when the dog is at or to the left of its x. At or above its y, the dog
    /// gains the ShallowWater item once; below it, the item is released. Returns false when the dog
    /// is to the right of this border, so the caller tries the next one.
    /// </summary>
    private bool SetWadeInSea(Character dog, Transform border)
    {
        if (dog.transform.position.x <= border.transform.position.x)
        {
            if (dog.transform.position.y >= border.transform.position.y)
            {
                if (dog.HasItem(Item.Type.ShallowWater) == false)
                {
                    var wade = dog.AddItem(Item.Type.ShallowWater);
                    wade.FieldMask();
                }
            }
            else
            {
                if (dog.HasItem(Item.Type.ShallowWater) == true)
                {
                    dog.ReleaseItem(Item.Type.ShallowWater);
                }
            }
            return true;
        }
        return false;
    }
    
    //æä»¶ãããã°ç³ãä»ã
    public void OnTouchHarvest(Harvest harvest)
    {
        int id = harvests.IndexOf(harvest);

        if (id != -1)
        {
            //åèãéããã¦ããæç¹ã§æã£ã¦ãããã°ç³ä»ãä¸å
            if (fridge == null)
            {
                return;
            }
            Sound.PlaySe(Sound.SeType.Character_Touch);
            SetTargetCursor(workers[MAIN], harvest.transform);
            // The int overload of RegistTarget only records the target and the WORK state; no
            // chase node is made for the main dog.
            RegistTarget(id);
            ArrivedTarget(workers[MAIN]);
        }
    }

    void SetTargetCursor(WorkerInfo worker, Transform harvest)
    {
        if (worker.dog.id == data.main_id)
        {
            target_cursor = Common.CreateTargetCursor(harvest);
            // Offsets the cursor by 0.06 right and 0.15 up from its local position.
            target_cursor.SetPosition(new Vector2(target_cursor.localPosition.x + 0.06f, target_cursor.localPosition.y + 0.15f));
        }
    }

    void RemoveTargetCursor(WorkerInfo worker)
    {
        if(worker.dog.id == data.main_id && target_cursor != null)
        {
            Destroy(target_cursor.gameObject);
            target_cursor = null;
        }
    }

    /// <summary>
    /// The relay route is built first, because RegistTarget aims the chase node at route[0]
    /// whenever the route is not empty.
    /// </summary>
    void CreateRoute(WorkerInfo worker, int harvest_id)
    {    
        FindTargetRoute(worker, harvests[harvest_id]);
        RegistTarget(worker, harvest_id);
    }
    
    /// <summary>
    /// Runs when a dog finishes carrying: a worker that has a target and is not exiting gets its
    /// old node removed and a fresh route from its current position to the same crop.
    /// </summary>
    void ReCreateRoute(WorkerInfo worker)
    {
        if(worker.target_id != -1 && worker.state != WorkerInfo.eState.EXIT)
        {
            worker.route.Clear();
            RemoveTarget(worker);
            CreateRoute(worker, worker.target_id);
        }
    }

    /// <summary>
    /// Returns a worker that has a target to NEWTRAL with no route, cursor or chase node, which
    /// makes a part-timer eligible again in SetWokersTarget.
    /// </summary>
    void DestroyRoute(WorkerInfo worker)
    {
        if (worker.target_id != -1)
        {
            RemoveTargetCursor(worker);
            worker.route.Clear();
            worker.target_id = -1;
            worker.state = WorkerInfo.eState.NEWTRAL;
            RemoveTarget(worker);
            worker.dog.SetPurpose(Target.Purpose.None, Route.SpecificID.None);
        }
    }

    /// <summary>
    /// Places a temporary node at the next relay, or at the crop's target_pos when no relays
    /// remain. The node gets a Chase purpose keyed by the worker's index, with the food's facing
    /// and pose, and the dog is set to chase it; reaching it calls ArrivedTarget.
    /// </summary>
    void RegistTarget(WorkerInfo worker, int harvest_id)
    {
        worker.target_id = harvest_id;

        if (worker.route.Count == 0)
        {
            worker.target_node = RouteNode.Temporary(this, harvests[harvest_id].target_pos);
        }
        else
        {
            worker.target_node = RouteNode.Temporary(this, relay_info.objs[worker.route[0]].transform.position);
        }
        Entity.Dir dir = HarvestDirs[(int)Common.FieldToFoodType(type)];
        CharacterParts.Pose pose = HarvestPoses[(int)Common.FieldToFoodType(type)];
        worker.target_node.AddPurpose(
           Target.Purpose.Chase, 
           (Route.SpecificID)workers.IndexOf(worker), 
           null, 
           new RouteAction(m.transform, worker.target_node, dir, pose));
        GetDefaultTerritory().SetRoute(worker.target_node);
        worker.dog.RegistEventChase(delegate ()
        {
            ArrivedTarget(worker);
        });

        worker.dog.SetPurpose(Target.Purpose.Chase, (Route.SpecificID)workers.IndexOf(worker));
        worker.state = WorkerInfo.eState.WORK;
    }

    /// <summary>
    /// Main-dog version: records the target and the WORK state without any node, since
    /// OnTouchHarvest calls ArrivedTarget right after.
    /// </summary>
    void RegistTarget(int harvest_id)
    {
        workers[MAIN].target_id = harvest_id;
        Entity.Dir dir = HarvestDirs[(int)Common.FieldToFoodType(type)];
        CharacterParts.Pose pose = HarvestPoses[(int)Common.FieldToFoodType(type)];

        workers[MAIN].state = WorkerInfo.eState.WORK;;
    }


    /// <summary>
    /// Undoes the node made by RegistTarget: drops the chase event, removes the node from the
    /// territory's routes and destroys it. Does nothing when no node is set.
    /// </summary>
    void RemoveTarget(WorkerInfo worker)
    {
        if(worker.target_node != null)
        {
            worker.dog.RemoveEventChase();
            GetDefaultTerritory().RemoveRoute(worker.target_node);
            Destroy(worker.target_node.gameObject);
            worker.target_node = null;
        }
    }

    /// <summary>
    /// Stops every worker aimed at the given crop and clears its purpose.
    /// </summary>
    void DestroyRouteAll(int _harvest_id)
    {
        var list = workers.FindAll(w =>
        {
            return w.target_id == _harvest_id;
        });
        foreach(var value in list)
        {
            value.dog.SetPurpose(Target.Purpose.None, Route.SpecificID.None);
            DestroyRoute(value);
        }
    }

    /// <summary>
    /// With relays left, pops the one just reached and aims at the next one or at the crop. With
    /// none left, it reaps: the main dog needs a fridge dish to reserve, a part-timer needs
    /// ParttimeManager.CheckHarvestList to pass, and in both cases the crop's DoReap must succeed.
    /// Either way the worker ends in NEWTRAL through DestroyRoute.
    /// </summary>
    void ArrivedTarget(WorkerInfo worker)
    {    
        RemoveTarget(worker);
        if(worker.route.Count == 0)
        {
            bool success = false;

            // ã²ã©ãèª¿æã®å ´åã¯å¿ãããã¬ã¼ãåã«ãããæ¿å¨ãããCrepeã®ç§»åãè¡ãã
            int dish_index = -1;
            bool isSuccess;
            Vector2 dish_vec = Vector2.zero;
            if (worker.dog.id == m.data.main_id)
            {
                // A result of -1 counts as failure; dish_vec receives the point the harvest effect
                // flies to.
                dish_index = fridge.ReservedDish(worker.area_id, Common.FieldToFoodType(type), out dish_vec);
                isSuccess = dish_index != -1;

                if (isSuccess)
                {
                    // The MakeCrepe mission advances on each successful reservation, and data is
                    // saved only when SetMissionAchievement returns true.
                    if (data.SetMissionAchievement(Data.MissionData.CategoryType.MakeCrepe, 0))
                        data.Save();
                }
            }
            else
            {
                isSuccess = ParttimeManager.CheckHarvestList(worker.dog.id);
            }
            
            // DoReap is only tried after the permission check passes, because && stops at the
            // first false.
            if (isSuccess && harvests[worker.target_id].DoReap() == true)
            {
                Sound.PlaySe(Sound.SeType.Harvest);
                harvests[worker.target_id].FinishReap();
                GameObject obj = Instantiate(PrefabData.GetEffectHarvest(), transform, false);
                worker.eh = obj.GetComponent<EffectHarvest>();
                if (worker.dog.id == data.main_id)
                {
                    // Both points are converted into this field's local space, where the effect
                    // lives as a child.
                    Vector2 harvest_pos = transform.InverseTransformPoint(harvests[worker.target_id].transform.position);
                    dish_vec = transform.InverseTransformPoint(dish_vec);
                    // The fridge dish is filled only when the effect finishes, through
                    // FinishedHarvest.
                    worker.eh.Init(harvest_pos, dish_vec, Common.FieldToFoodType(type), delegate ()
                    {
                        FinishedHarvest(worker, dish_index);
                    });
                }
                else
                {
                    // A part-timer's effect runs from 0.2 above the dog down to the dog, and the
                    // crop goes into its basket right away rather than at the end of the effect.
                    Vector2 d = new Vector2(worker.dog.transform.localPosition.x, worker.dog.transform.localPosition.y + 0.2f);
                    worker.eh.Init(d, worker.dog.transform.localPosition, Common.FieldToFoodType(type), delegate ()
                    {
                        FinishedHarvest(worker);
                    });

                    data.AddBasket(worker.dog.id, Common.FieldToFoodType(type));
                    
                    // NONE makes IsContinueHarvest choose the next food before this worker gets
                    // its next target.
                    worker.SetTargetFood(Data.eFoodType.NONE);
                }
                success = true;                
            }

            if (success == false)
            {
                // Workers in a stay-harvest state show no bad feeling on failure.
                if(Common.IsStayHarvest(data.worker[worker.dog.id].state) == false)
                {
                    MakeFeel(Feels.Type.Bad, worker.dog);
                }
            }
            else
            {
                MakeFeel(Feels.Type.Happy, worker.dog);
                if (worker.dog.id != data.main_id)
                {
                    // Each successful part-timer harvest lowers that dog's cleanliness by 4.
                    Manager.instance.data.AddCharacterCleanliness(worker.dog.id, -4);
                }
            }

            DestroyRoute(worker);
        }
        else
        {
            // Drops the relay just reached; RegistTarget then aims at the next relay or at the
            // crop.
            worker.route.RemoveAt(0);
            RegistTarget(worker, worker.target_id);
        }
    }

    /// <summary>
    /// Runs at the end of the harvest effect; if the field closed first, fridge is null and nothing
    /// is fixed. Part-timer effects pass no dish, so only the main dog's reserved dish gets filled.
    /// </summary>
    void FinishedHarvest(WorkerInfo worker, int dish_index = -1)
    {
        if (fridge != null)
        {
            if (worker.dog.id == data.main_id)
            {
                fridge.FixHarvest(dish_index, Common.FieldToFoodType(type));
            }
            else
            {
                // dogã®ãµãã¬é¢é£ã¯ArrivedExitHarvestã§è¡ãã
            }
            worker.eh = null;
        }
    }
    
    /// <summary>
    /// Finds the area the dog stands in and the area holding the crop; a dog in no area starts from
    /// the area whose entrances include the relay nearest to it. The FindIndex predicates rely on
    /// Unity converting a found object to true and null to false.
    /// </summary>
    void FindTargetRoute(WorkerInfo worker, Harvest harvest)
    {
        int area_id = SearchWorkerArea(worker.dog);
        int target_id = harvest_areas.FindIndex(a => {
            return a.harvest.Find(h => { return h == harvest; });
        });
        worker.route.Clear();
        if (area_id == -1)
        {
            float dist = 0;
            int save_index = 0;
            for (int i = 0; i < relay_info.objs.Count; ++i)
            {
                float temp_dist = Vector2.Distance(relay_info.objs[i].transform.position, worker.dog.transform.position);
                if (i == 0 || temp_dist < dist)
                {
                    dist = temp_dist;
                    save_index = i;
                }
            }
            area_id = harvest_areas.FindIndex(a => {
                return a.entrance.Find(e => { return e == relay_info.objs[save_index]; });
            });
        }
        SetRoute(area_id, target_id, worker, harvest);
    }

    /// <summary>
    /// Walks row by row toward the crop's row, adding for each visited area its entrance nearest
    /// the crop. Example with AreaColmun 2, from area 0 to area 4: the entrances of areas 0, 2 and
    /// 4 are added, and the check made after area 4 ends the loop. A start in the target's own row
    /// adds no relays.
    /// </summary>
    void SetRoute(int area_id, int target_id, WorkerInfo worker, Harvest harvest)
    {
        bool same_row = IsSameRow(area_id, target_id);
        int cnt = 0; // for Debug
        while (same_row == false)
        {
            int node = FindRelayNode(area_id, target_id, harvest);
            if (node != -1)
            {
                worker.route.Add(node);
                same_row = IsSameRow(area_id, target_id);
                area_id += (area_id > target_id) ? -AreaColmun : AreaColmun;
            }
            cnt++;
        }
    }

    /// <summary>
    /// True when both ids are equal or share a row (id divided by AreaColmun); with AreaColmun 0,
    /// only equal ids count.
    /// </summary>
    bool IsSameRow(int area_id, int target_id)
    {
        return area_id == target_id || (AreaColmun != 0 && (area_id / AreaColmun == target_id / AreaColmun));
    }

    /// <summary>
    /// Returns the position in relay_info.objs of the area entrance closest to the crop's
    /// target_pos; the area needs at least one entrance.
    /// </summary>
    int FindRelayNode(int area_id, int target_id, Harvest harvest)
    {
        HarvestArea area = harvest_areas[area_id];
        float min_dist = 0;
        int index = 0;
        for (int i = 0; i < area.entrance.Count; ++i)
        {
            float temp_dist = Vector2.Distance(area.entrance[i].transform.position, harvest.target_pos);
            if (i == 0 || temp_dist < min_dist)
            {
                min_dist = temp_dist;
                index = i;
            }
        }
        return relay_info.objs.IndexOf(area.entrance[index]);
    }

    /// <summary>
    /// The returned value is the rect's id, which FindTargetRoute uses as an index into
    /// harvest_areas; -1 when the dog's corner is in no rect.
    /// </summary>
    int SearchWorkerArea(Character worker)
    {
        var corner = worker.region.Corner();
        foreach (var value in inside_list)
        {
            if (value.IsAvailable(corner))
            {
                return value.id;
            }
        }
        return -1;
    }

    /// <summary>
    /// Happy shows the working speech; any other feeling shows the full speech.
    /// </summary>
    void MakeFeel(Feels.Type type, Character owner)
    {
        if (type == Feels.Type.Happy)
        {
            owner.SetWorkingSpeech();
        }
        else
        {
            owner.SetFullSpeech();
        }
    }

    /// <summary>
    /// Returns the first worker with that character id, or null.
    /// </summary>
    WorkerInfo SearchWorker(int id)
    {
        return workers.Find(w =>
        {
            return w.dog.id == id;
        });
    }

    WorkerInfo SearchWorker(Character worker)
    {
        return workers.Find(w =>
        {
            return w.dog == worker;
        });
    }

    /// <summary>
    /// Scans the visiting part-timers of the five stores (indices 0 to 4) and adds each one whose
    /// state points at this field and who is not yet a worker. For a part-timer of the manager's
    /// current area, the manager's own copy of that dog is moved to this field's harvest node and
    /// disabled.
    /// </summary>
    void MakeWorker(Target.Purpose purpose)
    {
        for (int i = 0; i < 5; ++i)
        {
            for (int j = 0; j < data.store_data[i].visit_parttimer.Count; ++j)
            {
                int character_id = m.data.store_data[i].visit_parttimer[j];
                Data.Worker worker_data = data.worker[character_id];
                if (type == Common.GetHarvestPlace(worker_data.state) && SearchWorker(character_id) == null)
                {
                    _addCharacter(Character.Type.Dog, character_id, purpose);
                    if(m.area == (Data.AreaData.eArea)i)
                    {
                        Character worker = m._getCharacter(Character.Type.Dog, character_id);
                        worker.transform.SetPosition(worker.GetNodePos(FieldToPurpose(type), Route.SpecificID.None));
                        worker.SetEnabled(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gives the first store area, in index order, whose visiting list holds the worker id; if none
    /// does, area_id ends at 5, one past the last store.
    /// </summary>
    void GetAreaId(int worker_id, out Data.AreaData.eArea area_id)
    {
        area_id = Data.AreaData.eArea.COUNTRYSIDE;
        while ((int)area_id < 5)
        {
            for (int i = 0; i < data.store_data[(int)area_id].visit_parttimer.Count; ++i)
            {
                if (worker_id == m.data.store_data[(int)area_id].visit_parttimer[i])
                {
                    return;
                }
            }
            area_id++;
        }
    }

    public override Character _addCharacter(Character.Type character_type, int id, Target.Purpose purpose)
    {
        // A request for this field's harvest purpose enters with AnonymousEnter and is placed at
        // once; anything else is added with ExitHarvest and then sent walking in with
        // AnonymousEnter.
        Target.Purpose _purpose = ((FieldToPurpose(type) == purpose) ? Target.Purpose.AnonymousEnter : Target.Purpose.ExitHarvest);
        Character dog = base._addCharacter(character_type, id, _purpose);
        Utils.CheckAdd(dogs, dog);
        // Outfit, basket and WorkerInfo are set up once per dog id, so a repeated add does not
        // create a second worker.
        if (SearchWorker(dog.id) == null)
        {
            Data.Worker _data = data.worker[id];
            dog.AddClothesHead (_data.clothes.head);
            dog.AddClothesTops(_data.clothes.tops);
            dog.AddClothesBottoms(_data.clothes.bottoms);
            dog.FieldMask();
            Item basket = dog.AddItem(Item.Type.Basket);
            basket.FieldMask();
            dog.SetGraphics();
            if (_purpose == Target.Purpose.ExitHarvest)
            {
                dog.SetPurpose(Target.Purpose.AnonymousEnter, Route.SpecificID.None);
            }
            else
            {
                if (relay_info.objs.Count > 0)
                {
                    // Starts at a random relay when there are any, otherwise at a safety point of
                    // the dog's territory outline.
                    Vector2 pos = relay_info.objs[CreateRandomIndex(relay_info.objs.Count)].transform.localPosition;
                    dog.transform.SetPosition(pos);
                }
                else
                {
                    Vector2 pos = Vector2.zero;
                    dog.GetSafetyPoint(dog.territory.OutlineTerritory(), 1, ref pos);
                    dog.transform.SetPosition(pos);
                }
            }
            Data.AreaData.eArea area_id;
            GetAreaId(dog.id, out area_id);

            WorkerInfo worker = new WorkerInfo(dog, area_id);
            worker.SetTargetFood(Common.FieldToFoodType(type));
            workers.Add(worker);
            // The carry-end callback captures this worker and rebuilds its route, as Post does for
            // the main dog.
            worker.dog.RegistCarryEnd(delegate ()
            {
                ReCreateRoute(worker);
            });
        }
        // Matches CompletedOpen, which turns greetings off for dogs already present once the field
        // is running.
        if (state == State.Running)
        {
            dog.SetGreetingSpeech(false);
        }
        return dog;
    }

    void SetWokersTarget()
    {
        // Starts at 1 because the main dog only moves on touch. The && order means the timer only
        // advances while a worker is NEWTRAL, and IsContinueHarvest only runs when the timer
        // fires.
        for (int i = 1; i < workers.Count; ++i)
        {
            if (workers[i].state == WorkerInfo.eState.NEWTRAL
                && IsHarvestTime(workers[i]) == true
                && IsContinueHarvest(workers[i]) == true)
            {
                // æ¨ã¦çãååå­å¨ããå ´åã¯ãã®ä¸­ãç·¨éãã
                List<Harvest> targets = harvests.FindAll(h => { return h.state == Harvest.eState.RIPE; });
                // Ripe crops are preferred; when none is ripe, any crop may be picked.
                if(targets.Count == 0)
                {
                    targets = harvests;
                }
                int index = CreateRandomIndex(targets.Count);
                // MakeTargetPos runs before CreateRoute because both the route search and the
                // final chase node use target_pos.
                targets[index].MakeTargetPos();
                CreateRoute(workers[i], harvests.IndexOf(targets[index]));
            }
        }
    }

    /// <summary>
    /// Adds the frame time and fires once worktime reaches WORK_TIME, resetting it to 0 rather than
    /// subtracting; at 60 fps (deltaTime about 0.0167) it fires about every 60 frames.
    /// </summary>
    bool IsHarvestTime(WorkerInfo worker)
    {
        worker.worktime += Time.deltaTime;
        if (worker.worktime >= WORK_TIME)
        {
            worker.worktime = 0.0f;
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Decides whether an idle part-timer keeps working here. An empty status, or a failed harvest
    /// list for a dog with other duties, sends it out with EXIT. A dog that only harvests is
    /// switched to this field's stay state and keeps going. After a reap, a new food is requested
    /// for its store area, and a different food sends the dog toward that food's field.
    /// </summary>
    bool IsContinueHarvest(WorkerInfo worker)
    {
        
        if (ParttimeManager.IsStatusEmpty(worker.dog.id))
        {
            worker.state = WorkerInfo.eState.EXIT;
            worker.dog.SetPurpose(Target.Purpose.ExitHarvest, Route.SpecificID.None);
            return false;
        }

        if (ParttimeManager.CheckHarvestList(worker.dog.id) == false)
        {
            if (ParttimeManager.IsOnlyHarvest(worker.dog.id) == true)
            {
                data.SetState(worker.dog.id, GetStayHarvest());
                return true;
            }
            else
            {
                worker.state = WorkerInfo.eState.EXIT;
                worker.dog.SetPurpose(Target.Purpose.ExitHarvest, Route.SpecificID.None);
                return false;
            }
        }

        if (worker.target_food == Data.eFoodType.NONE)
        {
            worker.SetTargetFood(CustomerManager.GetHarvestFood(worker.area_id));
            if (worker.target_food != Common.FieldToFoodType(type))
            {
                worker.state = WorkerInfo.eState.EXIT;
                worker.dog.SetPurpose(FoodToPurpose(worker.target_food), Route.SpecificID.None);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Gives every index from 0 to max-1 the same weight of 1 before handing the array to
    /// Utils.GetRandomIndex.
    /// </summary>
    int CreateRandomIndex(int max)
    {
        int[] weights = new int[max];
        for (int i = 0; i < max; ++i)
        {
            weights[i] = 1;
        }
        return Utils.GetRandomIndex(weights);
    }

    /// <summary>
    /// Called when a part-timer reaches the exit: removes it from workers, from its territory and
    /// from dogs, then destroys the field copy. The manager's copy, if one exists, heads to the
    /// wagon and its part-time state is cleared to NONE.
    /// </summary>
    public void ArrivedExitHarvest(Character character)
    {
        WorkerInfo worker = SearchWorker(character);
        Character sub = m._getCharacter(Character.Type.Dog, worker.dog.id);
        workers.Remove(worker);
        worker.dog.territory.RemoveCharacter(worker.dog);
        dogs.Remove(worker.dog);
        Destroy(worker.dog.gameObject);
        if (sub != null)
        {
            sub.SetPurpose(Target.Purpose.Wagon, Route.SpecificID.None);
            m.data.SetState(worker.dog.id, ParttimeManager.eState.NONE);
        }
    }

    /// <summary>
    /// Removes the dog as ArrivedExitHarvest does, but also clears its speech, and leaves the
    /// manager's copy and the saved state untouched.
    /// </summary>
    public void GoOtherFarm(Character character)
    {
        WorkerInfo worker = SearchWorker(character);
        workers.Remove(worker);
        worker.dog.RemoveSpeech();
        worker.dog.territory.RemoveCharacter(worker.dog);
        dogs.Remove(worker.dog);
        Destroy(worker.dog.gameObject);
    }

    /// <summary>
    /// Stay state matching this field's type; NONE for any other type.
    /// </summary>
    ParttimeManager.eState GetStayHarvest()
    {
        ParttimeManager.eState state = ParttimeManager.eState.NONE;
        switch (type)
        {
            case Type.HarvestStrawberry:
                state = ParttimeManager.eState.STAY_FARM_STRAWBERRY;
                break;
            case Type.HarvestBanana:
                state = ParttimeManager.eState.STAY_FARM_BANANA;
                break;
            case Type.HarvestGrape:
                state = ParttimeManager.eState.STAY_FARM_GRAPE;
                break;
            case Type.HarvestFish:
                state = ParttimeManager.eState.STAY_FARM_FISH;
                break;
            case Type.HarvestMushroom:
                state = ParttimeManager.eState.STAY_FARM_MUSHROOM;
                break;
        }
        return state;
    }
}
