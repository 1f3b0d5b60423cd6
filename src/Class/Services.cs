/*
 * Runs one catering service and one delivery service at a time, each carried out by a spawned cat
 * driver that arrives on a bike. Init must run first, because every static member works through
 * the single instance it creates from the Services prefab. A catering job moves through these
 * calls in order: RequestCatering spawns the driver, CateringArrival moves the customer into
 * Catering, CateringReceipt sends the driver back to its bike, and FinishedCatering destroys the
 * driver. Delivery follows the same pattern through RequestDelievery, DeliveryArrival,
 * DeliveryReceipt and FinishedDelivery. Bikes are separate Furniture objects, placed and removed
 * by their own Set and Remove methods.
 */
using UnityEngine;
using static Data;

// 배달, 케이터링 구현

public class Services : MonoBehaviour
{
    /// <summary>
    /// Which service this is; None (-1) is the field's starting value.
    /// </summary>
    public enum Type
    {
        None = -1,
        Catering,
        Delivery,
    }

    /// <summary>
    /// Only the head and tops values of these sets are put on the spawned drivers.
    /// </summary>
    static Clothes.Set CateringClothes = new Clothes.Set(3, 6, -1);
    public static Clothes.Set DeliveryClothes = new Clothes.Set(5, 8, -1);

    Manager m;
    static Services instance;
    /// <summary>
    /// A new catering can start only while both customer and driver are null. The customer is
    /// cleared on cancel or receipt while the driver may still be riding away, so a new request
    /// waits until FinishedCatering removes the driver.
    /// </summary>
    public Character catering_customer; // cancel될 수 있음.
    public Character catering_driver; // cancel될 수 있음.
    public Character delivery_driver;
    public Furniture catering_bike, delivery_bike;

    public Type type = Type.None;

    /// <summary>
    /// The prefab copy is parented under the manager's transform without keeping its world
    /// position, and it keeps the prefab's name.
    /// </summary>
    public static void Init(Manager m)
    {
        GameObject service_data = (GameObject)Resources.Load("Prefab/Data/Services");
        instance = Object.Instantiate(service_data, m.transform, false).GetComponent<Services>();
        instance.name = service_data.name;
        instance.m = m;
    }

    public static bool CanRequestCatering(Character character)
    {
        return instance.catering_customer == null && instance.catering_driver == null;
    }

    /// <summary>
    /// Returns false with no side effects while a catering is running. Otherwise it records the
    /// customer and spawns a cat driver on the manager, in the Delivery territory, carrying a
    /// catering bike and basket.
    /// </summary>
    public static bool RequestCatering(Character character)
    {
        if (CanRequestCatering(character) == false)
        {
            return false;
        }

        instance.catering_customer = character;

        Character driver = Character.Create(instance.m, Character.Type.Cat, 0);
        driver.AddClothesHead(CateringClothes.head);
        driver.AddClothesTops(CateringClothes.tops);
        driver.SetTerritory(instance.m.GetTerritory(Territory.Type.Delivery));
        driver.AddItem(Item.Type.CateringBike);
        driver.AddItem(Item.Type.CateringBasket);

        // The driver is placed at the CateringDeliveryStart route point chosen from the customer's
        // local position. It then rides toward its bike drop-off spot.
        Route route = driver.GetTerritory().GetRoute(Target.Purpose.CateringDeliveryStart, Route.SpecificID.None, character.transform.localPosition);
        driver.transform.localPosition = route.GetPos();
        driver.SetPurpose(Target.Purpose.CateringBikeOff);
        instance.catering_driver = driver;

        return true;
    }

    /// <summary>
    /// Cancelling needs a driver, and the caller must be the current customer or the customer must
    /// already be cleared. It works only before the handover, while the driver is in
    /// CateringBikeOff or CateringArrive.
    /// </summary>
    public static bool CanCancelCatering(Character character)
    {
        if ((instance.catering_customer == null || instance.catering_customer == character) && instance.catering_driver)
        {
            Target.Purpose purpose = instance.catering_driver.GetPurpose();
            return (purpose == Target.Purpose.CateringArrive || purpose == Target.Purpose.CateringBikeOff);
        }
        return false;
    }

    public static bool CancelCatering(Character character)
    {
        if (CanCancelCatering(character))
        {
            Character driver = instance.catering_driver;
            Character customer = instance.catering_customer;
            Target.Purpose driver_purpose = driver.GetPurpose();

            // The driver has already arrived, so it only gets back on the bike and leaves.
            if (driver_purpose == Target.Purpose.CateringArrive)
            {
                driver.SetPurpose(Target.Purpose.CateringBikeOn);
                ClearCateringCustomer();

                return true;
            }
            else if (driver_purpose == Target.Purpose.CateringBikeOff)
            {
                // The driver is still on the way, so its pending route is dropped and it heads
                // back to the start point.
                driver.target.RouteClear();
                driver.SetPurpose(Target.Purpose.CateringDeliveryStart);
                ClearCateringCustomer();

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Removes the driver from its territory and from the scene. The customer and bike are left
    /// alone; ForceCancelCatering also clears those.
    /// </summary>
    public static void FinishedCatering()
    {
        if (instance.catering_driver != null)
        {
            instance.catering_driver.ReleaseItem();
            instance.catering_driver.RemoveSpeech();
            instance.catering_driver.GetTerritory().RemoveCharacter(instance.catering_driver);
            Destroy(instance.catering_driver.gameObject);
            instance.catering_driver = null;
        }
    }

    /// <summary>
    /// Tears down driver, customer slot and bike, whatever stage the catering has reached.
    /// </summary>
    public static void ForceCancelCatering()
    {
        FinishedCatering();
        ClearCateringCustomer();
        RemoveCateringBike();
    }

    public static void ClearCateringCustomer()
    {
        instance.catering_customer = null;
    }

    /// <summary>
    /// Works like RequestCatering but spawns on the given field and checks only the driver slot. It
    /// reuses the CateringDeliveryStart route and starts with DeliveryBikeOff.
    /// </summary>
    public static bool RequestDelievery(Character character, Field field)
    {
        if (instance.delivery_driver == null)
        {
            Character driver = Character.Create(field, Character.Type.Cat, 0);
            driver.AddClothesHead(DeliveryClothes.head);
            driver.AddClothesTops(DeliveryClothes.tops);
            driver.SetTerritory(field.GetTerritory(Territory.Type.Delivery));
            driver.AddItem(Item.Type.DeliveryBike);
            driver.AddItem(Item.Type.DeliveryBasket);

            Route route = driver.GetTerritory().GetRoute(Target.Purpose.CateringDeliveryStart, Route.SpecificID.None, character.transform.localPosition);
            driver.transform.localPosition = route.GetPos();
            driver.SetPurpose(Target.Purpose.DeliveryBikeOff);
            instance.delivery_driver = driver;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Applies the field mask to the driver and to every item it holds.
    /// </summary>
    private static void FieldMask(Character driver)
    {
        driver.FieldMask();
        foreach (Item item in driver.items)
        {
            item.FieldMask();
        }
    }

    public static void DeliveryFieldMask()
    {
        FieldMask(instance.delivery_driver);
    }

    public static void CateringFieldMask()
    {
        FieldMask(instance.catering_driver);
    }

    public static void SetCateringBike(Vector2 pos, Entity.Dir dir, int territory_id)
    {
        if (instance.catering_bike == null)
        {
            // The offset depends on the converted direction. For example, pos (2, 1) facing Left
            // becomes (2, 0.9), while any other direction becomes (2, 1.2).
            pos.y += (Entity.ConvertDir(dir) == Entity.Dir.Left ? (-0.1f) : (0.2f));
            // Creation uses the catering driver's manager, so a driver must exist before a bike is
            // placed.
            instance.catering_bike = Furniture.Create(instance.catering_driver.GetManager(), Furniture.Type.Vehicle, 0, dir, pos, territory_id);
        }
    }

    public static void RemoveCateringBike()
    {
        if (instance.catering_bike != null)
        {
            instance.catering_bike.Destroy();
            instance.catering_bike = null;
        }
    }

    /// <summary>
    /// Converts the bike's world position into the manager's local space and expects the bike to
    /// exist.
    /// </summary>
    public static Vector2 CateringBikePos()
    {
        return instance.m.transform.InverseTransformPoint(instance.catering_bike.transform.position);
    }

    public static Furniture GetCateringBikeFurniture()
    {
        return instance.catering_bike;
    }

    /// <summary>
    /// Called when the driver reaches the customer. The main character refuses while in Shower or
    /// Sleep, returning false and keeping the telephone.
    /// </summary>
    public static bool CateringArrival()
    {
        if (instance.catering_customer == null)
        {
            Debug.LogWarning("Catering. non customer");
            return false;
        }
        int cid = instance.catering_customer.id;
        // The worker record is looked up by the customer's id.
        Worker worker = instance.m.data.worker[cid];

        if (cid == instance.m.data.main_id)
        {
            if (instance.catering_customer.state == Character.State.Shower || instance.catering_customer.state == Character.State.Sleep)
            {
                Debug.LogWarning("MainCharacter. busy");
                return false;
            }

            instance.catering_customer.ReleaseItem(Item.Type.Telephone);
            return instance.catering_customer.SetPurpose(Target.Purpose.Catering);
        }
        else
        {
            // A part-timer also has its worker state set to WAIT_CATERING before switching to
            // Catering.
            instance.catering_customer.ReleaseItem(Item.Type.Telephone);
            worker.state = ParttimeManager.eState.WAIT_CATERING;
            return instance.catering_customer.SetPurpose(Target.Purpose.Catering);
        }
    }

    /// <summary>
    /// Completes the handover: the driver says goodbye, releases its item and heads back to the
    /// bike. The customer slot is cleared here, but the driver stays until FinishedCatering.
    /// </summary>
    public static bool CateringReceipt()
    {
        if (instance.catering_driver == null)
        {
            Debug.LogWarning("Catering. non driver");
            return false;
        }

        instance.catering_driver.SetGoodbyeSpeech();
        instance.catering_driver.ReleaseItem();
        instance.catering_driver.SetPurpose(Target.Purpose.CateringBikeOn);
        // Lunch in the UI is cancelled only when the main character is the customer.
        if (instance.catering_customer.id == instance.m.data.main_id)
        {
            UI.CancelLunch();
        }

        ClearCateringCustomer();
        return true;
    }

    public static Character CateringCustomer()
    {
        return instance.catering_customer;
    }

    public static bool IsMainCatering()
    {
        Character customer = CateringCustomer();
        return customer != null && customer.id == instance.m.data.main_id;
    }

    public static Vector2 DeliveryBikePos()
    {
        return instance.m.transform.InverseTransformPoint(instance.delivery_bike.transform.position);
    }

    public static Furniture GetDeliveryBikeFurniture()
    {
        return instance.delivery_bike;
    }
    public static void SetDeliveryBike(Vector2 pos, Entity.Dir dir, int territory_id)
    {
        if (instance.delivery_bike == null)
        {
            // Unlike the catering bike, the direction is converted before creation, no offset is
            // applied, and the bike gets the None field mask.
            instance.delivery_bike = Furniture.Create(instance.delivery_driver.GetManager(), Furniture.Type.Vehicle, 1, Entity.ConvertDir(dir), pos, territory_id);
            instance.delivery_bike.FieldMask(MaterialData.Type.None);
        }
    }

    public static void RemoveDeliveryBike()
    {
        if (instance.delivery_bike != null)
        {
            instance.delivery_bike.Destroy();
            instance.delivery_bike = null;
        }
    }

    public static void DeliveryArrival()
    {
        Field field = UI.GetField();
        // Only Furniture and Clothes fields are told that the delivery arrived; other field types
        // do nothing.
        if (field.type == Field.Type.Furniture || field.type == Field.Type.Clothes)
        {
            (field as FieldFurniture).DeliveryArrived();
        }
    }

    public static void DeliveryReceipt()
    {
        // Expects a delivery driver, which releases its item and heads back to its bike.
        instance.delivery_driver.ReleaseItem();
        instance.delivery_driver.SetPurpose(Target.Purpose.DeliveryBikeOn);
    }

    public static Character DeliveryDriver()
    {
        return instance.delivery_driver;
    }

    /// <summary>
    /// Frees the delivery slot so RequestDelievery can spawn a new driver. The delivery bike is
    /// removed separately by RemoveDeliveryBike.
    /// </summary>
    public static void FinishedDelivery()
    {
        if (instance.delivery_driver != null)
        {
            instance.delivery_driver.ReleaseItem();
            instance.delivery_driver.RemoveSpeech();
            instance.delivery_driver.GetTerritory().RemoveCharacter(instance.delivery_driver);
            Destroy(instance.delivery_driver.gameObject);
            instance.delivery_driver = null;
        }
    }
}
