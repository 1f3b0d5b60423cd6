/*
 * Runs the customer cycle of every store area: customers queue in a procession, move to one of
 * three purchase plates, are served crepes or drinks, then eat and leave. Update runs a tick about
 * once a second, and for each registered area it calls CheckEatingTurn, CheckWaitPurchaseTurn and
 * CheckWaitCustomerTurn in that order. For the area on screen (IsCurrentWagon), Character objects
 * and the FieldCooking field move customers along. For other areas, per-customer turn counters in
 * Data are counted down instead. The Fix methods serve an item, clear the matching request, move a
 * fully served customer to eating and return the price. Init must run first, because every static
 * helper reads instance.data.
 */
using System.Collections.Generic;
using UnityEngine;


public class CustomerManager : MonoBehaviour
{
    /// <summary>
    /// NONE and MAX are not in order_table, so GetOrder only ever returns CREPE, DRINK or SET.
    /// </summary>
    public enum eOrder
    {
        NONE = -1,
        CREPE,
        DRINK,
        SET,
        MAX
    }

    /// <summary>
    /// Turn counts passed to ResetCustomerActionCount when a customer enters the procession,
    /// purchase and eating stages. Off screen, each tick calls DecreaseCustomerActionCount once,
    /// and the stage ends when turn_count reaches zero or below.
    /// </summary>
    private const int ACTION_GO_PROCESSION = 6;
    private const int ACTION_GO_PURCHASE = 3;
    private const int ACTION_EATING = 5;

    /// <summary>
    /// Reassigned on every Init call, so it always points at the latest Manager; it is used for
    /// scene_type and RemoveCustomer.
    /// </summary>
    Manager m;
    /// <summary>
    /// Set only on the first Init, from the GameObject named "Data"; it holds all per-area store
    /// lists and customer slots.
    /// </summary>
    Data data;
    /// <summary>
    /// Singleton used by every static member, so static calls made before Init dereference null.
    /// </summary>
    static CustomerManager instance;

    /// <summary>
    /// Seconds accumulated since the last customer tick.
    /// </summary>
    private float update_count = 0f;

    private bool eat_flag = false;



    /// <summary>
    /// Indexed by area id cast to int, so it needs one list per area; the five lists match the five
    /// areas looped in CheckCusotmerReg. Areas 1 and 2 also draw Cow and Giraffe.
    /// </summary>
    private static readonly List<Character.Type>[] customer_type_list = new List<Character.Type>[]{
  new List<Character.Type>
    {
        Character.Type.Rabbit,
        Character.Type.Frog,
        Character.Type.Pig,
        Character.Type.Sheep
    },
    new List<Character.Type>
    {
        Character.Type.Rabbit,
        Character.Type.Frog,
        Character.Type.Pig,
        Character.Type.Sheep,
        Character.Type.Cow,
        Character.Type.Giraffe
    },
    new List<Character.Type>
    {
        Character.Type.Rabbit,
        Character.Type.Frog,
        Character.Type.Pig,
        Character.Type.Sheep,
        Character.Type.Cow,
        Character.Type.Giraffe
    },
    new List<Character.Type>
    {
        Character.Type.Rabbit,
        Character.Type.Frog,
        Character.Type.Pig,
        Character.Type.Sheep
    },
    new List<Character.Type>
    {
        Character.Type.Rabbit,
        Character.Type.Frog,
        Character.Type.Pig,
        Character.Type.Sheep
    }
};

    /// <summary>
    /// Exclusive upper bound for the per-type appearance id rolled in CreateCustomerTypeId. Rabbit
    /// gets ids 0 to 12, and each other listed type gets 0 to 2.
    /// </summary>
    private static readonly Dictionary<int, int> CharacterIdMax = new Dictionary<int, int>
{
    {
        (int)Character.Type.Rabbit,
        13
    },
    {
        (int)Character.Type.Frog,
        3
    },
    {
        (int)Character.Type.Giraffe,
        3
    },
    {
        (int)Character.Type.Cow,
        3
    },
    {
        (int)Character.Type.Pig,
        3
    },
    {
        (int)Character.Type.Sheep,
        3
    },
    {
        (int)Character.Type.Dog,
        3
    }
};

    /// <summary>
    /// Paired by position with the weight array in GetOrder, so the two must keep the same order
    /// and length.
    /// </summary>
    private static readonly eOrder[] order_table = new eOrder[]
    {
    eOrder.CREPE,
    eOrder.DRINK,
    eOrder.SET
    };

    /// <summary>
    /// Order matters: GetHarvestFood and GetPopularFood draw from a prefix of this table that grows
    /// as areas 1 to 4 become registered, so STRAWBERRY alone comes first, then BANANA, and so on.
    /// </summary>
    private static readonly Data.eFoodType[] food_table = new Data.eFoodType[]
    {
    Data.eFoodType.STRAWBERRY,
    Data.eFoodType.BANANA,
    Data.eFoodType.FISH,
    Data.eFoodType.GRAPE,
    Data.eFoodType.MUSHROOM
    };

    /// <summary>
    /// Customer simulation pauses entirely while the game is not running, in puzzle or dig mode,
    /// during the wagon appearance, or while loading. update_count does not grow during these
    /// pauses either.
    /// </summary>
    private void Update()
    {
        if (!Manager.IsRunning() || PuzzleManager.IsPuzzleMode() || DigManager.IsDigMode() || Manager.IsWagonAppearance() || Loading.state != Loading.State.None)
        {
            return;
        }
        // The counter is reset to zero rather than reduced by one, so the leftover fraction is
        // dropped. At 60 fps a tick happens on roughly the 61st frame.
        update_count += Time.deltaTime;
        if (!CheckUpdateCount(update_count))
        {
            return;
        }
        update_count = 0f;

        CheckCusotmerReg();
    }

    /// <summary>
    /// Strictly more than one second must have passed; exactly 1.0 does not trigger a tick.
    /// </summary>
    private bool CheckUpdateCount(float count)
    {
        if (count > 1f)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only areas whose reg is 1 are simulated. While the furniture makeover is active, the area
    /// Manager reports as the current wagon is skipped, so its customers stay frozen in place.
    /// </summary>
    public void CheckCusotmerReg()
    {
        for (int i = 0; i < 5; i++)
        {
            if (data.store_data[i].reg == 1)
            {
                if (FurnitureController.IsMakeover() && Manager.IsCurrentWagon((Data.AreaData.eArea)i))
                {
                    continue;
                }
                UpdateCustomer((Data.AreaData.eArea)i);
            }
        }
    }

    /// <summary>
    /// Loads and instantiates the prefab only once and marks it DontDestroyOnLoad so it survives
    /// scene changes. Later calls only refresh m and return the same instance.
    /// </summary>
    public static CustomerManager Init(Manager m)
    {
        if (instance == null)
        {
            GameObject prefab = (GameObject)Resources.Load("Prefab/Data/CustomerManager");
            instance = Instantiate(prefab).GetComponent<CustomerManager>();
            instance.name = prefab.name;
            instance.data = GameObject.Find("Data").GetComponent<Data>();
            DontDestroyOnLoad(instance.gameObject);
        }
        instance.m = m;
        return instance;
    }

    /// <summary>
    /// Rebuilds the on-screen characters for main_area from the saved lists. Eating customers are
    /// cleared rather than respawned, so a restore drops them. Ordering customers who were still
    /// walking are placed directly in the matching WAIT_PURCHASE state.
    /// </summary>
    public void RestoreCustomerFromList()
    {
        Data.StoreData o = this.data.store_data[(int)this.data.main_area];
        for (int i = 0; i < o.eating_customer.Count; i++)
        {
            this.data.ClearCustomerData(this.data.main_area, o.eating_customer[i]);
        }
        o.eating_customer.Clear();
        for (int j = 0; j < o.order_customer.Count; j++)
        {
            int num = o.order_customer[j];
            Data.StoreData.Customer customer = CustomerManager.GetCustomer(this.data.main_area, num);
            // GetGoToWaitState turns GO_PURCHASE_n into WAIT_PURCHASE_n, so GetWaitKitchenId below
            // can find the plate from the state. Any other state gives plate -1.
            this.data.SetState(this.data.main_area, num, this.GetGoToWaitState(customer.state));
            int waitKitchenId = this.GetWaitKitchenId(this.data.main_area, num);
            this.data.SetWaitKitchen((int)this.data.main_area, num, waitKitchenId);
            // GetPurposePurchase maps GO_PURCHASE_n and WAIT_PURCHASE_n to the same CrepeBuy_n.
            // The purpose is therefore the same whether customer holds the old or the new state.
            Character character = Manager.AddCharacter(num, customer.type, customer.id, customer.clothes, this.GetPurposePurchase(customer.state));
            character.SetState(Character.State.CrepeBuy);
            // A fresh order is rolled for every restored ordering customer, replacing whatever
            // request they had before.
            CustomerManager.SetOrder(this.data.main_area, character.customer_id);
            character.SetGraphics();
        }
        for (int k = 0; k < o.wait_customer.Count; k++)
        {
            int num2 = o.wait_customer[k];
            Data.StoreData.Customer customer2 = CustomerManager.GetCustomer(this.data.main_area, num2);
            this.data.SetState(this.data.main_area, num2, this.GetGoToWaitState(customer2.state));
            Character character2 = Manager.AddCharacter(num2, customer2.type, customer2.id, customer2.clothes, Target.Purpose.CrepeWait);
            character2.SetGraphics();
            // Queued customers are spawned with CrepeWait, and their position is passed through
            // GetSafetyPoint against their territory outline before being applied.
            Utils.Corner o2 = character2.territory.OutlineTerritory();
            UnityEngine.Vector2 p = character2.transform.localPosition;
            character2.GetSafetyPoint(o2, 10, ref p);
            Utils.SetPosition(character2.transform, p);
        }
        // The displayed count includes ordering and queued customers but not eating ones, the same
        // total CountCustomer returns.
        int customer_count = o.order_customer.Count + o.wait_customer.Count;
        UI.SetCustomerCount(this.data.main_area, customer_count);
    }

    /// <summary>
    /// Order matters: a queued customer promoted to the order list by CheckWaitCustomerTurn gets
    /// GO_PURCHASE after CheckWaitPurchaseTurn has already run. Its purchase countdown therefore
    /// starts on the next tick.
    /// </summary>
    public void UpdateCustomer(Data.AreaData.eArea area_id)
    {
        this.CheckEatingTurn(area_id);
        this.CheckWaitPurchaseTurn(area_id);
        this.CheckWaitCustomerTurn(area_id);
    }

    /// <summary>
    /// True only for main_area outside the Villa scene and not while restarting. When true,
    /// customers have on-screen characters that drive their progress; when false, the tick counters
    /// do.
    /// </summary>
    public bool IsCurrentWagon(Data.AreaData.eArea area_id)
    {
        return area_id == this.data.main_area && this.m.scene_type != Manager.SceneType.Villa && !Manager.IsRestart();
    }

    /// <summary>
    /// Moves queued customers forward. Those who have reached the queue (WAIT_PROCESSION) try to
    /// claim a plate, and those still walking either count down off screen or are steered on
    /// screen.
    /// </summary>
    private void CheckWaitCustomerTurn(Data.AreaData.eArea area_id)
    {
        for (int i = 0; i < this.data.store_data[(int)area_id].wait_customer.Count; i++)
        {
            int num = this.data.store_data[(int)area_id].wait_customer[i];
            Data.StoreData.Customer customer = CustomerManager.GetCustomer(area_id, num);
            if (customer.state == Data.StoreData.Customer.eState.WAIT_PROCESSION)
            {
                this.CheckOrderListEmpty(area_id, num);
            }
            else if (customer.state == Data.StoreData.Customer.eState.GO_PROCESSION)
            {
                if (!this.IsCurrentWagon(area_id))
                {
                    // Off screen, a GO_PROCESSION customer becomes WAIT_PROCESSION after
                    // ACTION_GO_PROCESSION ticks, with no walking simulated.
                    this.data.DecreaseCustomerActionCount(area_id, num);
                    if (customer.turn_count <= 0)
                    {
                        this.data.SetState(area_id, num, Data.StoreData.Customer.eState.WAIT_PROCESSION);
                    }
                }
                else
                {
                    // On screen, the CrepeWait purpose is reissued on every tick. A missing
                    // character is skipped.
                    Character character = Manager.GetCharacter(num);
                    if (character != null)
                    {
                        character.SetPurpose(Target.Purpose.CrepeWait, Route.SpecificID.None, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// At most three customers may be ordering at once, one per plate. With 0 to 2 ordering, this
    /// customer is promoted to a free plate and removed from the wait list; with 3 ordering, it
    /// stays queued.
    /// </summary>
    private void CheckOrderListEmpty(Data.AreaData.eArea area_id, int customer_id)
    {
        bool flag = false;
        int count = this.data.store_data[(int)area_id].order_customer.Count;
        if (count < 3)
        {
            this.AddWaitPurchase(area_id, customer_id);
            this.data.DeleteWaitCustomer((int)area_id, customer_id);
            flag = true;
        }
        if (!this.IsCurrentWagon(area_id))
        {
            return;
        }
        // Nothing further is needed off screen; the state change above is enough there.
        Character character = Manager.GetCharacter(customer_id);
        FieldCooking fieldCooking = UI.GetField() as FieldCooking;
        if (flag)
        {
            // When the cooking field is open, FieldCooking.GoOrder moves the customer. Otherwise
            // the character walks toward its plate purpose, taken from the GO_PURCHASE_n state
            // just set.
            if (fieldCooking != null)
            {
                fieldCooking.GoOrder(customer_id);
                return;
            }
            character.SetPurpose(this.GetPurposePurchase(CustomerManager.GetCustomer(area_id, customer_id).state), Route.SpecificID.None, false);
            return;
        }
        else
        {
            // With all plates busy, an on-screen queued customer is given no purpose for this
            // tick.
            character.SetPurpose(Target.Purpose.None, Route.SpecificID.None, false);
        }
    }

    /// <summary>
    /// Maps either the walking or the waiting state of plate n to CrepeBuy_n. Every other state
    /// maps to Purpose.None.
    /// </summary>
    private Target.Purpose GetPurposePurchase(Data.StoreData.Customer.eState state)
    {
        Target.Purpose result = Target.Purpose.None;
        if (state == Data.StoreData.Customer.eState.GO_PURCHASE_1 || state == Data.StoreData.Customer.eState.WAIT_PURCHASE_1)
        {
            result = Target.Purpose.CrepeBuy_1;
        }
        else if (state == Data.StoreData.Customer.eState.GO_PURCHASE_2 || state == Data.StoreData.Customer.eState.WAIT_PURCHASE_2)
        {
            result = Target.Purpose.CrepeBuy_2;
        }
        else if (state == Data.StoreData.Customer.eState.GO_PURCHASE_3 || state == Data.StoreData.Customer.eState.WAIT_PURCHASE_3)
        {
            result = Target.Purpose.CrepeBuy_3;
        }
        return result;
    }

    /// <summary>
    /// Handles ordering customers who are still walking to their plate. The range check relies on
    /// GO_PURCHASE_1 to GO_PURCHASE_3 being consecutive enum values.
    /// </summary>
    private void CheckWaitPurchaseTurn(Data.AreaData.eArea area_id)
    {
        for (int i = 0; i < this.data.store_data[(int)area_id].order_customer.Count; i++)
        {
            int num = this.data.store_data[(int)area_id].order_customer[i];
            if (CustomerManager.GetCustomer(area_id, num).state >= Data.StoreData.Customer.eState.GO_PURCHASE_1 && CustomerManager.GetCustomer(area_id, num).state <= Data.StoreData.Customer.eState.GO_PURCHASE_3)
            {
                if (this.IsCurrentWagon(area_id))
                {
                    Character character = Manager.GetCharacter(num);
                    FieldCooking fieldCooking = UI.GetField() as FieldCooking;
                    if (fieldCooking != null)
                    {
                        // A customer is handed to GoOrder only when FieldCooking is not already
                        // tracking its character, which avoids repeated dispatch on every tick.
                        if(fieldCooking.SearchCustomer(character) == null)
                        {
                            fieldCooking.GoOrder(num);
                        }
                    }
                    else
                    {
                        character.SetPurpose(this.GetPurposePurchase(CustomerManager.GetCustomer(area_id, num).state), Route.SpecificID.None, false);
                    }
                }
                else
                {
                    // Off screen, arrival takes ACTION_GO_PURCHASE ticks. The customer then
                    // switches to WAIT_PURCHASE_n and its order is rolled.
                    this.data.DecreaseCustomerActionCount(area_id, num);
                    if (CustomerManager.GetCustomer(area_id, num).turn_count <= 0)
                    {
                        this.data.SetState(area_id, num, this.GetGoToWaitState(CustomerManager.GetCustomer(area_id, num).state));
                        SetOrder(area_id, num);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Converts a walking state into the matching waiting state. Any other state, including one
    /// already waiting, is returned unchanged.
    /// </summary>
    private Data.StoreData.Customer.eState GetGoToWaitState(Data.StoreData.Customer.eState state)
    {
        Data.StoreData.Customer.eState result = state;
        if (state == Data.StoreData.Customer.eState.GO_PURCHASE_1)
        {
            result = Data.StoreData.Customer.eState.WAIT_PURCHASE_1;
        }
        else if (state == Data.StoreData.Customer.eState.GO_PURCHASE_2)
        {
            result = Data.StoreData.Customer.eState.WAIT_PURCHASE_2;
        }
        else if (state == Data.StoreData.Customer.eState.GO_PURCHASE_3)
        {
            result = Data.StoreData.Customer.eState.WAIT_PURCHASE_3;
        }
        else if (state == Data.StoreData.Customer.eState.GO_PROCESSION)
        {
            result = Data.StoreData.Customer.eState.WAIT_PROCESSION;
        }
        return result;
    }

    /// <summary>
    /// Only off-screen eaters are counted down. After ACTION_EATING ticks they leave the eating
    /// list and their slot is cleared for reuse. On screen this loop changes nothing.
    /// </summary>
    private void CheckEatingTurn(Data.AreaData.eArea area_id)
    {
        for (int i = 0; i < this.data.store_data[(int)area_id].eating_customer.Count; i++)
        {
            int num = this.data.store_data[(int)area_id].eating_customer[i];
            if (!this.IsCurrentWagon(area_id))
            {
                this.data.DecreaseCustomerActionCount(area_id, num);
                if (CustomerManager.GetCustomer(area_id, num).turn_count <= 0)
                {
                    this.data.DeleteEatingCustomer((int)area_id, num);
                    this.data.ClearCustomerData(area_id, num);
                }
            }
        }
    }

    /// <summary>
    /// A customer id is simply the index of a slot in customers. The first slot whose state is NONE
    /// is reused, and -1 means every slot is occupied.
    /// </summary>
    public static int CreateCustomerId(Data.AreaData.eArea area_id)
    {
        for (int i = 0; i < instance.data.store_data[(int)area_id].customers.Count; i++)
        {
            if (instance.data.store_data[(int)area_id].customers[i].state == Data.StoreData.Customer.eState.NONE)
            {
                return i;
            }

        }
        return -1;
    }

    /// <summary>
    /// The head piece depends on the character type; the tops piece is created without it.
    /// </summary>
    public static Clothes.Set CreateCustomerClothes(Character.Type type)
    {
        return new Clothes.Set(ClothesHead.Create(type), ClothesTops.Create(), -1);
    }

    /// <summary>
    /// Uniform pick from the area's type list; Random.Range with int arguments excludes its upper
    /// bound, so every index is reachable.
    /// </summary>
    public static Character.Type CreateCustomerType(Data.AreaData.eArea area)
    {
        int index = UnityEngine.Random.Range(0, CustomerManager.customer_type_list[(int)area].Count);
        return CustomerManager.customer_type_list[(int)area][index];
    }

    /// <summary>
    /// The Dictionary indexer throws for a type with no CharacterIdMax entry; every type in
    /// customer_type_list has one.
    /// </summary>
    public static int CreateCustomerTypeId(Character.Type type)
    {
        return UnityEngine.Random.Range(0, CustomerManager.CharacterIdMax[(int)type]);
    }
    /// <summary>
    /// Writes only type, appearance id and clothes into slot chara_id. State and list membership
    /// are left unchanged.
    /// </summary>
    public static void CreateCustomer(Data.AreaData.eArea area_id, int chara_id)
    {
        Character.Type type = CreateCustomerType(area_id);
        int id = CreateCustomerTypeId(type);
        Clothes.Set set = CreateCustomerClothes(type);

        instance.data.SetCustomerType(area_id, chara_id, type);
        instance.data.SetCustomerId(area_id, chara_id, id);
        instance.data.SetCustomerClothes(area_id, chara_id, set);
    }

    /// <summary>
    /// When either of the first two drinks is unlocked, CREPE, DRINK and SET get weights 30, 20 and
    /// 50 through Utils.GetRandomIndex. With no drink unlocked the order is always CREPE, which
    /// keeps GetPupularDrink from being reached.
    /// </summary>
    public static eOrder GetOrder(Data.AreaData.eArea area_id)
    {
        if (instance.data.store_data[(int)area_id].drink[0].IsUnlock() || instance.data.store_data[(int)area_id].drink[1].IsUnlock())
        {
            return order_table[Utils.GetRandomIndex(new int[]
            {
            30,
            20,
            50
            })];
        }
        return eOrder.CREPE;
    }

    /// <summary>
    /// The set of foods depends on which of areas 1 to 4 are registered, not on area_id, which only
    /// selects the fridge. Each candidate gets weight 45 minus twice its fridge count. For example,
    /// 5 strawberries and 0 bananas gives weights 35 and 45, so foods already well stocked are
    /// drawn less often.
    /// </summary>
    public static Data.eFoodType GetHarvestFood(Data.AreaData.eArea area_id)
    {
        // Until area 1 is registered, only strawberry exists and the fridge is not read.
        if (instance.data.store_data[1].reg == 0)
        {
            return Data.eFoodType.STRAWBERRY;
        }
        int[] foodCount = instance.data.store_data[(int)area_id].fridge.GetFoodCount();
        if (instance.data.store_data[2].reg == 0)
        {
            return CustomerManager.food_table[Utils.GetRandomIndex(new int[]
            {
            45 - foodCount[(int)CustomerManager.food_table[0]] * 2,
            45 - foodCount[(int)CustomerManager.food_table[1]] * 2
            })];
        }
        if (instance.data.store_data[3].reg == 0)
        {
            return CustomerManager.food_table[Utils.GetRandomIndex(new int[]
            {
            45 - foodCount[(int)CustomerManager.food_table[0]] * 2,
            45 - foodCount[(int)CustomerManager.food_table[1]] * 2,
            45 - foodCount[(int)CustomerManager.food_table[2]] * 2
            })];
        }
        if (instance.data.store_data[4].reg == 0)
        {
            return CustomerManager.food_table[Utils.GetRandomIndex(new int[]
            {
            45 - foodCount[(int)CustomerManager.food_table[0]] * 2,
            45 - foodCount[(int)CustomerManager.food_table[1]] * 2,
            45 - foodCount[(int)CustomerManager.food_table[2]] * 2,
            45 - foodCount[(int)CustomerManager.food_table[3]] * 2
            })];
        }
        return CustomerManager.food_table[Utils.GetRandomIndex(new int[]
        {
        45 - foodCount[(int)CustomerManager.food_table[0]] * 2,
        45 - foodCount[(int)CustomerManager.food_table[1]] * 2,
        45 - foodCount[(int)CustomerManager.food_table[2]] * 2,
        45 - foodCount[(int)CustomerManager.food_table[3]] * 2,
        45 - foodCount[(int)CustomerManager.food_table[4]] * 2
        })];
    }

    /// <summary>
    /// Uses the same ladder of registered areas as GetHarvestFood, but gives every available food
    /// an equal weight regardless of stock.
    /// </summary>
    public static Data.eFoodType GetPopularFood(Data.AreaData.eArea area_id)
    {
        if (instance.data.store_data[1].reg == 0)
        {
            return Data.eFoodType.STRAWBERRY;
        }
        if (instance.data.store_data[2].reg == 0)
        {
            return CustomerManager.food_table[Utils.GetRandomIndex(new int[]
            {
            50,
            50
            })];
        }
        if (instance.data.store_data[3].reg == 0)
        {
            return CustomerManager.food_table[Utils.GetRandomIndex(new int[]
            {
            30,
            30,
            30
            })];
        }
        if (instance.data.store_data[4].reg == 0)
        {
            return CustomerManager.food_table[Utils.GetRandomIndex(new int[]
            {
            30,
            30,
            30,
            30
            })];
        }
        return CustomerManager.food_table[Utils.GetRandomIndex(new int[]
        {
        30,
        30,
        30,
        30,
        30
        })];
    }

    /// <summary>
    /// Picks uniformly among the unlocked drinks of the first two slots. If neither is unlocked,
    /// list is empty, Random.Range(0, 0) returns 0 and list[0] throws. Callers must only use it
    /// when a drink is unlocked, which SetOrder ensures through GetOrder.
    /// </summary>
    public static Data.DrinkType GetPupularDrink(Data.AreaData.eArea area_id)
    {
        List<int> list = new List<int>();
        for (int i = 0; i < 2; i++)
        {
            if (instance.data.store_data[(int)area_id].drink[i].IsUnlock())
            {
                list.Add(i);
            }
        }
        return instance.data.store_data[(int)area_id].drink[list[UnityEngine.Random.Range(0, list.Count)]].type;
    }

    /// <summary>
    /// Puts a customer into the procession: a walking countdown, the GO_PROCESSION state and a
    /// place at the end of the wait list. No character is spawned here.
    /// </summary>
    public void ReservedCustomer(Data.AreaData.eArea area_id, int customer_id)
    {
        this.data.ResetCustomerActionCount(area_id, customer_id, ACTION_GO_PROCESSION);
        this.data.SetState(area_id, customer_id, Data.StoreData.Customer.eState.GO_PROCESSION);
        this.data.AddWaitCustomer((int)area_id, customer_id);
    }

    /// <summary>
    /// Also spawns the character and updates the UI count when the area is on screen, and always
    /// adds one to the total customer tally, which may trigger a save.
    /// </summary>
    public void AddCustomer(Data.AreaData.eArea area_id, int customer_id)
    {
        this.ReservedCustomer(area_id, customer_id);
        if (this.IsCurrentWagon(area_id))
        {
            Character character = Manager.AddCharacter(customer_id, CustomerManager.GetCustomer(area_id, customer_id).type, CustomerManager.GetCustomer(area_id, customer_id).id, CustomerManager.GetCustomer(area_id, customer_id).clothes, Target.Purpose.CustomerEnter);
            if (character != null)
            {
                character.SetPurpose(Target.Purpose.CrepeWait, Route.SpecificID.None, false);
            }
            UI.AddCustomerCount(area_id);            
        }
        CustomerManager.SetTotalCustomer(1);
    }

    /// <summary>
    /// GetPurchaseEmpty runs before AddOrderCustomer, so the plate scan does not see this
    /// customer's own state.
    /// </summary>
    private void AddWaitPurchase(Data.AreaData.eArea area_id, int customer_id)
    {
        this.data.ResetCustomerActionCount(area_id, customer_id, ACTION_GO_PURCHASE);        
        this.data.SetState(area_id, customer_id, this.GetPurchaseEmpty(area_id, customer_id));
        this.data.AddOrderCustomer((int)area_id, customer_id);
    }

    /// <summary>
    /// Assigns the lowest free plate, where a plate is taken if any ordering customer is walking to
    /// it or waiting at it. For example, occupants in WAIT_PURCHASE_1 and GO_PURCHASE_3 give
    /// GO_PURCHASE_2 and plate 1. Plate 3 is returned without checking, relying on the caller's
    /// limit of three orderers. The plate is recorded as a side effect.
    /// </summary>
    private Data.StoreData.Customer.eState GetPurchaseEmpty(Data.AreaData.eArea area_id, int customer_id)
    {
        List<Data.StoreData.Customer.eState> list = new List<Data.StoreData.Customer.eState>();
        Data.StoreData.Customer.eState eState = Data.StoreData.Customer.eState.NONE;
        int num = 0;
        for (int i = 0; i < this.data.store_data[(int)area_id].order_customer.Count; i++)
        {
            num = this.data.store_data[(int)area_id].order_customer[i];
            eState = CustomerManager.GetCustomer(area_id, num).state;
            list.Add(eState);
        }
        if (!list.Exists((Data.StoreData.Customer.eState p) => p == Data.StoreData.Customer.eState.GO_PURCHASE_1))
        {
            if (!list.Exists((Data.StoreData.Customer.eState p) => p == Data.StoreData.Customer.eState.WAIT_PURCHASE_1))
            {
                this.data.SetWaitKitchen((int)area_id, customer_id, 0);
                return Data.StoreData.Customer.eState.GO_PURCHASE_1;
            }
        }
        if (!list.Exists((Data.StoreData.Customer.eState p) => p == Data.StoreData.Customer.eState.GO_PURCHASE_2))
        {
            if (!list.Exists((Data.StoreData.Customer.eState p) => p == Data.StoreData.Customer.eState.WAIT_PURCHASE_2))
            {
                this.data.SetWaitKitchen((int)area_id, customer_id, 1);
                return Data.StoreData.Customer.eState.GO_PURCHASE_2;
            }
        }
        this.data.SetWaitKitchen((int)area_id, customer_id, 2);
        return Data.StoreData.Customer.eState.GO_PURCHASE_3;
    }

    /// <summary>
    /// Reads the plate only from a WAIT_PURCHASE state, so a customer still walking gives -1.
    /// GetCustomerWaitKitchenId instead searches the plates.
    /// </summary>
    public int GetWaitKitchenId(Data.AreaData.eArea area_id, int chara_id)
    {
        int result = -1;
        if (CustomerManager.GetCustomer(area_id, chara_id).state == Data.StoreData.Customer.eState.WAIT_PURCHASE_1)
        {
            result = 0;
        }
        else if (CustomerManager.GetCustomer(area_id, chara_id).state == Data.StoreData.Customer.eState.WAIT_PURCHASE_2)
        {
            result = 1;
        }
        else if (CustomerManager.GetCustomer(area_id, chara_id).state == Data.StoreData.Customer.eState.WAIT_PURCHASE_3)
        {
            result = 2;
        }
        return result;
    }

    /// <summary>
    /// Moves a served customer to eating with an ACTION_EATING countdown. The eating list is capped
    /// at 10 by evicting its oldest entry, index 0.
    /// </summary>
    private void AddEating(Data.AreaData.eArea area_id, int customer_id, eOrder order, bool like_food)
    {
        this.data.ResetCustomerActionCount(area_id, customer_id, ACTION_EATING);
        this.data.SetState(area_id, customer_id, Data.StoreData.Customer.eState.EATING);
        if (this.data.store_data[(int)area_id].eating_customer.Count >= 10)
        {
            int num = this.data.store_data[(int)area_id].eating_customer[0];
            this.data.ClearCustomerData(area_id, num);
            this.data.DeleteEatingCustomer((int)area_id, num);
            // The evicted customer's character is removed whenever the area is main_area, even in
            // cases where IsCurrentWagon is false.
            if (this.data.main_area == area_id)
            {
                this.m.RemoveCustomer(num);
            }
        }
        this.data.AddEatingCustomer((int)area_id, customer_id);
        if (!this.IsCurrentWagon(area_id))
        {
            return;
        }
        // CatchCrepe receives the order kind, so drink-only customers also go through it.
        Character character = Manager.GetCharacter(customer_id);
        character.CatchCrepe(order, like_food);
        UI.DelCustomerCount(area_id);
    }

    /// <summary>
    /// With customer_index -1 the customer is chosen by ChooseCustomer; otherwise it is the
    /// customer waiting at that plate. The method returns -1 with nothing changed if no customer is
    /// found or the customer holds no plate, though customer_id may already be set.
    /// </summary>
    public int FixCrepe(Data.AreaData.eArea area_id, Data.eFoodType type, out int customer_id, int customer_index = -1)
    {
        customer_id = -1;
        bool like_food = false;
        if (customer_index == -1)
        {
            customer_id = this.ChooseCustomer(area_id, type);
        }
        else
        {
            customer_id = this.data.store_data[(int)area_id].plates[customer_index].wait_chara;
        }
        if (customer_id == -1)
        {
            return -1;
        }
        // Must be evaluated before request_food is cleared below, because it compares against that
        // request.
        like_food = this.DecisionLikeTopping(area_id, type, customer_id);
        int customerWaitKitchenId = CustomerManager.GetCustomerWaitKitchenId(area_id, customer_id);
        if (customerWaitKitchenId == -1)
        {
            return -1;
        }
        this.data.store_data[(int)area_id].customers[customer_id].request_food = Data.eFoodType.NONE;
        if (this.IsCurrentWagon(area_id))
        {
            Character character = Manager.GetCharacter(customer_id);
            character.SetEatingCrepe(type);
        }
        // A SET customer needs both a crepe and a drink. After only one of them, the order stays
        // open and FieldCooking._getMoney is called instead of freeing the plate.
        if (this.IsCompleteOrder(area_id, customer_id))
        {
            this.data.SetWaitKitchen((int)area_id, -1, customerWaitKitchenId);
            this.data.DeleteOrderCustomer((int)area_id, customer_id);
            this.AddEating(area_id, customer_id, eOrder.CREPE, like_food);
        }
        else
        {
            FieldCooking fieldCooking = UI.GetField() as FieldCooking;
            if (fieldCooking != null)
            {
                fieldCooking._getMoney(customer_id, eOrder.CREPE, like_food);
            }
        }
        // A matching crepe earns Price.BuyCrepe. For example, a customer who asked for BANANA and
        // got STRAWBERRY pays a flat 5.
        return this.SetCrepePrice(type, like_food);
    }

    /// <summary>
    /// Used when the caller already knows the customer. The character is fetched and updated with
    /// no on-screen or null check, and no plate check is made before the request is cleared. The
    /// plate is looked up only when the order completes.
    /// </summary>
    public int FixCrepeConfirmCustomer(Data.AreaData.eArea area_id, Data.eFoodType type, int customer_id)
    {          
        bool like_food = false;
        like_food = this.DecisionLikeTopping(area_id, type, customer_id);
        Character character = Manager.GetCharacter(customer_id);
        character.SetEatingCrepe(type);

        this.data.store_data[(int)area_id].customers[customer_id].request_food = Data.eFoodType.NONE;
        if (this.IsCompleteOrder(area_id, customer_id))
        {
            int customerWaitKitchenId = CustomerManager.GetCustomerWaitKitchenId(area_id, customer_id);
            this.data.SetWaitKitchen((int)area_id, -1, customerWaitKitchenId);
            this.data.DeleteOrderCustomer((int)area_id, customer_id);
            this.AddEating(area_id, customer_id, eOrder.CREPE, like_food);
        }
        else
        {
            FieldCooking fieldCooking = UI.GetField() as FieldCooking;
            if (fieldCooking != null)
            {
                fieldCooking._getMoney(customer_id, eOrder.CREPE, like_food);
            }
        }
        return this.SetCrepePrice(type, like_food);
    }

    /// <summary>
    /// Same flow as FixCrepe for drinks. Liking means the drink served equals request_drink, and
    /// the price uses SetDrinkPrice.
    /// </summary>
    public int FixDrink(Data.AreaData.eArea area_id, Data.DrinkType type, out int customer_id, int customer_index = -1)
    {
        customer_id = -1;
        bool like_food = false;
        if (customer_index == -1)
        {
            customer_id = this.ChooseDrinkCustomer(area_id, type);
        }
        else
        {
            customer_id = this.data.store_data[(int)area_id].plates[customer_index].wait_chara;
        }
        if (customer_id == -1)
        {
            return -1;
        }
        like_food = (this.data.store_data[(int)area_id].customers[customer_id].request_drink == type);
        int customerWaitKitchenId = CustomerManager.GetCustomerWaitKitchenId(area_id, customer_id);
        if (customerWaitKitchenId == -1)
        {
            return -1;
        }
        this.data.store_data[(int)area_id].customers[customer_id].request_drink = Data.DrinkType.None;
        if (this.IsCurrentWagon(area_id))
        {
            Character character = Manager.GetCharacter(customer_id);
            character.SetDrink(type);
        }
        if (this.IsCompleteOrder(area_id, customer_id))
        {
            this.data.SetWaitKitchen((int)area_id, -1, customerWaitKitchenId);
            this.data.DeleteOrderCustomer((int)area_id, customer_id);
            this.AddEating(area_id, customer_id, eOrder.DRINK, like_food);
        }
        else
        {
            FieldCooking fieldCooking = UI.GetField() as FieldCooking;
            if (fieldCooking != null)
            {
                fieldCooking._getMoney(customer_id, eOrder.DRINK, like_food);
            }
        }
        return this.SetDrinkPrice(type, like_food);
    }

    /// <summary>
    /// Like FixDrink but with a known customer. It keeps the plate check and the on-screen check
    /// before showing the drink.
    /// </summary>
    public int FixDrinkConfirmCustomer(Data.AreaData.eArea area_id, Data.DrinkType type, int customer_id)
    {        
        bool like_food = false;        
        like_food = (this.data.store_data[(int)area_id].customers[customer_id].request_drink == type);
        int customerWaitKitchenId = CustomerManager.GetCustomerWaitKitchenId(area_id, customer_id);
        if (customerWaitKitchenId == -1)
        {
            return -1;
        }
        this.data.store_data[(int)area_id].customers[customer_id].request_drink = Data.DrinkType.None;
        if (this.IsCurrentWagon(area_id))
        {
            Character character = Manager.GetCharacter(customer_id);
            character.SetDrink(type);
        }
        if (this.IsCompleteOrder(area_id, customer_id))
        {
            this.data.SetWaitKitchen((int)area_id, -1, customerWaitKitchenId);
            this.data.DeleteOrderCustomer((int)area_id, customer_id);
            this.AddEating(area_id, customer_id, eOrder.DRINK, like_food);
        }
        else
        {
            FieldCooking fieldCooking = UI.GetField() as FieldCooking;
            if (fieldCooking != null)
            {
                fieldCooking._getMoney(customer_id, eOrder.DRINK, like_food);
            }
        }
        return this.SetDrinkPrice(type, like_food);
        
    }

    /// <summary>
    /// Needs live characters: it returns the first ordering customer whose character is in
    /// CrepeBuy, and off screen that is normally -1.
    /// </summary>
    public static int GetOrderCustomerId(Data.AreaData.eArea area_id)
    {
        for (int i = 0; i < instance.data.store_data[(int)area_id].order_customer.Count; i++)
        {
            Character character = Manager.GetCharacter(instance.data.store_data[(int)area_id].order_customer[i]);
            if (character != null)
            {
                if (character.state == Character.State.CrepeBuy)
                {
                    return instance.data.store_data[(int)area_id].order_customer[i];
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Picks the customer who will receive a crepe of this type. The first pass wants an exact
    /// request_food match; the fallback takes the first customer with any crepe request, who will
    /// then pay the flat mismatch price. For example, with requests 4:GRAPE and 7:BANANA, serving
    /// BANANA picks 7 and serving FISH picks 4.
    /// </summary>
    public int ChooseCustomer(Data.AreaData.eArea area_id, Data.eFoodType type)
    {
        int customerId = -1;
        int count = instance.data.store_data[(int)area_id].order_customer.Count;
        if (count > 0)
        {
            // Free-customer checks apply only when the open field is a FieldCooking; any other
            // field type leaves fieldCooking null and skips the check.
            FieldCooking fieldCooking = this.IsFieldOpen() ? (UI.GetField() as FieldCooking) : null;
            Character character;
            for (int i = 0; i < count; i++)
            {
                customerId = instance.data.store_data[(int)area_id].order_customer[i];
                if (GetCustomer(area_id, customerId).request_food == type
                )
                {
                    // On screen, a candidate must also have its character standing in CrepeBuy and
                    // must be free in FieldCooking when that field is open. Off screen, the first
                    // match is taken.
                    if (IsCurrentWagon(area_id))
                    {
                        character = Manager.GetCharacter(customerId);
                        if (character != null && character.state == Character.State.CrepeBuy)
                        {
                            if (fieldCooking == null)
                            {
                                return customerId;
                            }
                            else if (fieldCooking.IsFreeCustomer(customerId))
                            {
                                return customerId;
                            }
                        }
                    }
                    else
                    {
                        return customerId;
                    }
                }
            }
            // Reset because the loop leaves the last examined id in customerId. Otherwise a failed
            // search would return a real id.
            customerId = -1;
            if (IsCurrentWagon(area_id))
            {                
                for (int j = 0; j < count; j++)
                {
                    customerId = instance.data.store_data[(int)area_id].order_customer[j];
                    character = Manager.GetCharacter(customerId);
                    if (character != null && character.state == Character.State.CrepeBuy)
                    {
                        if(instance.data.store_data[(int)area_id].customers[customerId].request_food != Data.eFoodType.NONE)
                        {
                            if(fieldCooking == null)
                            {
                                return customerId;
                            }
                            else if (fieldCooking.IsFreeCustomer(customerId))
                            {
                                return customerId;
                            }                            
                        }
                    }
                }
                customerId = -1;
            }
            else
            {                
                for (int k = 0; k < count; k++)
                {
                    customerId = instance.data.store_data[(int)area_id].order_customer[k];
                    if(instance.data.store_data[(int)area_id].customers[customerId].request_food != Data.eFoodType.NONE)
                    {
                        return customerId;
                    }
                }
                customerId = -1;
            }
        }
        return customerId;
    }

    /// <summary>
    /// Picks the customer who will receive this drink. Off screen, an exact match wins; otherwise
    /// the last customer in list order with any drink request is used, unlike the crepe fallback,
    /// which takes the first. On screen there is no fallback, so -1 comes back unless an
    /// exact-match character is in CrepeBuy and free.
    /// </summary>
    public int ChooseDrinkCustomer(Data.AreaData.eArea area_id, Data.DrinkType type)
    {
        int customerId = -1;
        //現在のワゴンに人がいなくなった場合はワゴン情報の更新を行わないため、フォーカスされた瞬間に追従していた人がいないのに注文があり調理できず詰む。ここでの判定がないとワゴンから人がいなくても注文が止まないため追加。
        if (!IsCurrentWagon(area_id))
        {            
            for (int j = 0; j < instance.data.store_data[(int)area_id].order_customer.Count; j++)
            {
                int customerId2 = instance.data.store_data[(int)area_id].order_customer[j];
                Data.StoreData.Customer customer = GetCustomer(area_id, customerId2);

                if (customer.request_drink == type)
                {                
                    return customerId2;
                }
                else if (customer.request_drink != Data.DrinkType.None)
                {                    
                    customerId = customerId2;
                }
            }
            return customerId;
        }

        customerId = -1;

        FieldCooking fieldCooking = UI.GetField() as FieldCooking;
        Character orderCharacter = null;
        for (int i = 0; i < instance.data.store_data[(int)area_id].order_customer.Count; i++)//注文客配列の分繰り替えす
        {
            int customerId2 = instance.data.store_data[(int)area_id].order_customer[i];
            Data.StoreData.Customer customer = GetCustomer(area_id, customerId2);
            
            if (customer.request_drink == type)//注文客のドリンクが選択されたドリンクと合っているか
            {
                orderCharacter = Manager.GetCharacter(customerId2);
                if(orderCharacter != null && orderCharacter.state == Character.State.CrepeBuy)
                {
                    if(fieldCooking == null)
                    {
                        return customerId2;
                    }
                    else if (fieldCooking.IsFreeCustomer(customerId2))
                    {
                        return customerId2;
                    }
                }                    
            }
        }
        return customerId;
    }

    /// <summary>
    /// True only for an exact match with request_food, so it must be checked before the request is
    /// cleared.
    /// </summary>
    private bool DecisionLikeTopping(Data.AreaData.eArea area_id, Data.eFoodType type, int customer_id)
    {
        if (GetCustomer(area_id, customer_id).request_food == type)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A mismatched crepe earns a flat 5 whatever its type.
    /// </summary>
    private int SetCrepePrice(Data.eFoodType type, bool like)
    {
        if (like)
        {
            return Price.BuyCrepe(type);
        }
        return 5;
    }

    /// <summary>
    /// A mismatched drink earns half price, rounded down by integer division; a price of 15 gives
    /// 7.
    /// </summary>
    private int SetDrinkPrice(Data.DrinkType type, bool like)
    {
        return Price.BuyDrink(type) / (like ? 1 : 2);
    }

    public static bool IsOrderCustomer(Data.AreaData.eArea area)
    {
        return instance.data.store_data[(int)area].order_customer.Count != 0;
    }

    /// <summary>
    /// The limit is 20 customers in the procession list; ordering customers are not counted.
    /// </summary>
    public static bool CheckWaitCustomerMax(Data.AreaData.eArea area)
    {
        return CustomerManager.CountWaitCustomer(area) >= 20;
    }

    public static int CountWaitCustomer(Data.AreaData.eArea area)
    {
        return instance.data.store_data[(int)area].wait_customer.Count;
    }

    public static int CountOrderCustomer(Data.AreaData.eArea area)
    {
        return instance.data.store_data[(int)area].order_customer.Count;
    }

    /// <summary>
    /// Eating customers are excluded, the same total shown by RestoreCustomerFromList.
    /// </summary>
    public static int CountCustomer(Data.AreaData.eArea area)
    {
        return CustomerManager.CountWaitCustomer(area) + CustomerManager.CountOrderCustomer(area);
    }

    /// <summary>
    /// True for any open field, not only FieldCooking.
    /// </summary>
    private bool IsFieldOpen()
    {
        Field field = UI.GetField();
        if (field != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Searches the three plates for the customer, so it works even while the customer is still
    /// walking to its plate.
    /// </summary>
    public static int GetCustomerWaitKitchenId(Data.AreaData.eArea area_id, int customer_id)
    {
        for (int i = 0; i < 3; i++)
        {
            if (instance.data.store_data[(int)area_id].plates[i].wait_chara == customer_id)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Any id other than 0 or 1, including -1, maps to CrepeBuy_3.
    /// </summary>
    public static Target.Purpose GetPurposeFromPlateID(int plate_id)
    {
        if (plate_id == 0)
        {
            return Target.Purpose.CrepeBuy_1;
        }
        if (plate_id == 1)
        {
            return Target.Purpose.CrepeBuy_2;
        }
        return Target.Purpose.CrepeBuy_3;
    }

    /// <summary>
    /// Walking states return -1; only WAIT_PURCHASE_n gives plate n - 1.
    /// </summary>
    public static int GetPlateIdFromState(Data.StoreData.Customer.eState state)
    {
        int result = -1;
        if (state == Data.StoreData.Customer.eState.WAIT_PURCHASE_1)
        {
            result = 0;
        }
        else if (state == Data.StoreData.Customer.eState.WAIT_PURCHASE_2)
        {
            result = 1;
        }
        else if (state == Data.StoreData.Customer.eState.WAIT_PURCHASE_3)
        {
            result = 2;
        }
        return result;
    }

    public static bool IsWaitingCustomer(Data.StoreData.Customer.eState state)
    {
        return state == Data.StoreData.Customer.eState.GO_PROCESSION || state == Data.StoreData.Customer.eState.WAIT_PROCESSION;
    }

    public static bool IsGoPurchase(Data.StoreData.Customer.eState state)
    {
        return state == Data.StoreData.Customer.eState.GO_PURCHASE_1 || state == Data.StoreData.Customer.eState.GO_PURCHASE_2 || state == Data.StoreData.Customer.eState.GO_PURCHASE_3;
    }

    public static bool IsWaitPurchase(Data.StoreData.Customer.eState state)
    {
        return state == Data.StoreData.Customer.eState.WAIT_PURCHASE_1 || state == Data.StoreData.Customer.eState.WAIT_PURCHASE_2 || state == Data.StoreData.Customer.eState.WAIT_PURCHASE_3;
    }

    /// <summary>
    /// GO_HOME counts as eating, so customers on their way out are grouped with eaters.
    /// </summary>
    public static bool IsEatingCustomer(Data.StoreData.Customer.eState state)
    {
        return state == Data.StoreData.Customer.eState.EATING || state == Data.StoreData.Customer.eState.GO_HOME;
    }

    /// <summary>
    /// No range check is made on customer_id, so the -1 returned by the choosing methods must be
    /// filtered out before calling this.
    /// </summary>
    public static Data.StoreData.Customer GetCustomer(Data.AreaData.eArea area, int customer_id)
    {
        return CustomerManager.instance.data.store_data[(int)area].customers[customer_id];
    }

    /// <summary>
    /// True if any plate's waiting character is present and standing in CrepeBuy.
    /// </summary>
    public static bool IsCrepeWaitCustomer(Data.AreaData.eArea area)
    {
        for (int i = 0; i < 3; i++)
        {
            int wait_chara = instance.data.store_data[(int)area].plates[i].wait_chara;
            Character character = Manager.GetCharacter(wait_chara);
            if (character != null && character.state == Character.State.CrepeBuy)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The mission calls run only once total_cusutomer reaches 20 or 1000. When one of them returns
    /// true, the method returns before data.Save() runs.
    /// </summary>
    public static void SetTotalCustomer(int count)
    {
        instance.data.SetTotalCustomer(count);
        if (instance.data.total_cusutomer >= 20 && Tutorial.SetMissionAchieved(Data.MissionData.CategoryType.Customers, 0))
        {
            return;
        }
        if (instance.data.total_cusutomer >= 1000 && Tutorial.SetMissionAchieved(Data.MissionData.CategoryType.Customers, 1))
        {
            return;
        }
        instance.data.Save();
    }

    public static bool IsOrderCrepe(Data.AreaData.eArea area_id)
    {
        for (int i = 0; i < instance.data.store_data[(int)area_id].order_customer.Count; i++)
        {
            int num = instance.data.store_data[(int)area_id].order_customer[i];
            if (instance.data.store_data[(int)area_id].customers[num].request_food != Data.eFoodType.NONE)
            {
                return true;
            }
        }
        return false;
    }

    public static bool IsOrderDrink(Data.AreaData.eArea area_id)
    {
        for (int i = 0; i < instance.data.store_data[(int)area_id].order_customer.Count; i++)
        {
            int num = instance.data.store_data[(int)area_id].order_customer[i];
            if (instance.data.store_data[(int)area_id].customers[num].request_drink != Data.DrinkType.None)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when some ordering customer still wants a drink but has no crepe pending, either
    /// because it was served or because it was never ordered.
    /// </summary>
    public static bool IsOrderDrinkOnly(Data.AreaData.eArea area_id)
    {
        for (int i = 0; i < instance.data.store_data[(int)area_id].order_customer.Count; i++)
        {
            int num = instance.data.store_data[(int)area_id].order_customer[i];
            if (instance.data.store_data[(int)area_id].customers[num].request_drink != Data.DrinkType.None && instance.data.store_data[(int)area_id].customers[num].request_food == Data.eFoodType.NONE)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Counts ordering customers with a crepe still pending; a SET customer who has already had the
    /// crepe is not counted.
    /// </summary>
    public static int GetOrderCrepeCount(Data.AreaData.eArea area_id)
    {
        int num = 0;
        for (int i = 0; i < instance.data.store_data[(int)area_id].order_customer.Count; i++)
        {
            int num2 = instance.data.store_data[(int)area_id].order_customer[i];
            if (instance.data.store_data[(int)area_id].customers[num2].request_food != Data.eFoodType.NONE)
            {
                num++;
            }
        }
        return num;
    }

    /// <summary>
    /// Unlike ChooseDrinkCustomer, this makes no character or field checks and returns the first
    /// match in order-list order.
    /// </summary>
    public static int GetDrinkLikeCustomerId(Data.AreaData.eArea area_id, Data.DrinkType drink)
    {
        for (int i = 0; i < instance.data.store_data[(int)area_id].order_customer.Count; i++)
        {
            int num = instance.data.store_data[(int)area_id].order_customer[i];
            if (instance.data.store_data[(int)area_id].customers[num].request_drink == drink)
            {
                return num;
            }
        }
        return -1;
    }

    /// <summary>
    /// An order is complete only when both requests have been cleared, so a SET order needs two Fix
    /// calls.
    /// </summary>
    private bool IsCompleteOrder(Data.AreaData.eArea area_id, int customer_id)
    {
        return this.data.store_data[(int)area_id].customers[customer_id].request_food == Data.eFoodType.NONE && this.data.store_data[(int)area_id].customers[customer_id].request_drink == Data.DrinkType.None;
    }

    /// <summary>
    /// Rolls and stores both requests, overwriting earlier ones. Outside main_area every customer
    /// gets a strawberry crepe and no drink, whatever GetOrder rolled. In main_area, SET fills both
    /// requests, CREPE only the food and DRINK only the drink.
    /// </summary>
    public static void SetOrder(Data.AreaData.eArea area_id, int customer_id)
    {
        eOrder order = CustomerManager.GetOrder(area_id);
        Data.eFoodType type = Data.eFoodType.NONE;
        Data.DrinkType type2 = Data.DrinkType.None;
        if (area_id != instance.data.main_area)
        {
            type = Data.eFoodType.STRAWBERRY;
        }
        else
        {
            if (order == eOrder.SET || order == eOrder.CREPE)
            {
                type = CustomerManager.GetPopularFood(area_id);
            }
            if (order == eOrder.SET || order == eOrder.DRINK)
            {
                type2 = CustomerManager.GetPupularDrink(area_id);
            }
        }
        instance.data.SetRequestFood(area_id, customer_id, type);
        instance.data.SetRequestDrink(area_id, customer_id, type2);
    }
}
