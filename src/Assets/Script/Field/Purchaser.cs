/*
 * Keeps a single, persistent bridge to Unity IAP for seven non-consumable products, indexed by
 * eTYPE. A screen attaches itself through Set, which starts store initialization when the network
 * can be reached. OnInitialized caches the store, fills in localized prices, refreshes the
 * settings screen and, on Android, replays receipts through SetRestore. ProcessPurchase, and
 * SetRestore for receipts, write purchases into Data; animal products also activate a worker slot.
 * m_PurchaseProcessing and m_Restore mark running operations, and IsPurchaserActive reports them.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

public class Purchaser : MonoBehaviour, IStoreListener
{
    private static Purchaser instance = null;
    private FieldSettings setting;
    private FieldJobs jobs;

    /// <summary>
    /// Every value from ADS to RED_PANDA is also the index into kProductIDNonConsumable and price,
    /// and MAX equals their length.
    /// </summary>
    public enum eTYPE
    {
        IGNORE = -1,
        ADS = 0,
        DONATION_1 = 1,
        DONATION_2 = 2,
        DONATION_3 = 3,
        PANDA = 4,
        POLAR_BEAR = 5,
        RED_PANDA = 6,
        MAX = 7
    }

    /// <summary>
    /// Prices show a placeholder until OnInitialized replaces them with the store's localized
    /// strings.
    /// </summary>
    public static string[] price = {"---","---","---","---","---", "---","---"};
    public static string[] kProductIDNonConsumable = {
        "shibainu_ad_remove",
        "shibainu_donation1",
        "shibainu_donation2",
        "shibainu_donation3",
        "shibainu_panda",
        "shibainu_polar_bear",
        "shibainu_red_panda"
    };

    public const int DONATION_MAX = 3;

    // Cached Unity Purchasing method. 
    public IStoreController m_StoreController;

    // Cached Unity Purchasing method. 
    public IExtensionProvider m_StoreExtensionProvider;

    // Phase two of Unity Purchasing. Store controller is Initialized and ready to purchase items.
    public bool m_InitializeSuccess = false;

    // If we are currently purchasing an item
    public bool m_PurchaseProcessing = false;

    // If we are currently restoring purchases.
    public bool m_Restore = false;

    private Manager manager;
    private Data data;


    /// <summary>
    /// A temporary object carrying the component is cloned; the clone becomes the kept singleton
    /// and the temporary object is destroyed. Later calls return the existing instance and ignore
    /// m.
    /// </summary>
    public static Purchaser Init(Manager m)
    {
        if (instance == null)
        {
            //ゲームオブジェクトを作る.
            GameObject gameObject = new GameObject();

            //ゲームオブジェクト作る
            gameObject.AddComponent<Purchaser>();

            instance = Instantiate(gameObject).GetComponent<Purchaser>();
            instance.name = "Purchaser";
            instance.manager = m;
            instance.data = GameObject.Find("Data").GetComponent<Data>();

            //シーンを更新しても破壊されないように(コメントアウトしなくても、前のシーンから持ち込んだdontDestroyOnLoadのオブジェクトはダブらない)
            DontDestroyOnLoad(instance.gameObject);

            //一時的に新しく作ったゲームオブジェクトを破壊する.
            Destroy(gameObject.gameObject);
        }
        return instance;
    }

    public void Set(FieldSettings field)
    {
        SetSetting(field);
        _set();
    }

    public void Set(FieldJobs _jobs)
    {
        SetSetting(_jobs);
        _set();
    }

    /// <summary>
    /// When offline, the cached store is cleared, so the next Set call made while online starts
    /// initialization again.
    /// </summary>
    void _set()
    {
        // NW接続状態をRunning Modeで取得できないため、Start()で初期化だけしておき、ここで完了させる
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            if (m_StoreController == null)
            {
                // 初期化
                m_InitializeSuccess = false;
                InitializePurchasing();
            }
        }
        else
        {
            // NW接続できない場合、初期化状態をリセット
            m_StoreController = null;
            m_StoreExtensionProvider = null;
            m_InitializeSuccess = false;
        }
    }

    /// <summary>
    /// Registers every product ID as non-consumable. The result arrives later in OnInitialized or
    /// OnInitializeFailed.
    /// </summary>
    public void InitializePurchasing()
    {
        if (!IsInitialized())
        {
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            for (int i = 0; i < kProductIDNonConsumable.Length; ++i)
            {
                builder.AddProduct(kProductIDNonConsumable[i], ProductType.NonConsumable);
            }
            UnityPurchasing.Initialize(this, builder);
        }
    }

    public bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// type must be ADS through RED_PANDA; IGNORE and MAX have no product entry.
    /// </summary>
    public void BuyNonConsumable(eTYPE type)
    {
        BuyProductID(kProductIDNonConsumable[(int)type], type);
    }


    /// <summary>
    /// Both the settings screen and the jobs purchase view, whichever are attached, hear about a
    /// failure with reason Unknown. The processing flag is cleared on every failure path, so buying
    /// can be tried again.
    /// </summary>
    void BuyProductID(string productId, eTYPE type)
    {
        // If Purchasing has been initialized ...
        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productId);
            Utils.Log("product" + product + "/////////" + product.availableToPurchase);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if (product != null && product.availableToPurchase)
            {
                Utils.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));// ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
                m_PurchaseProcessing = true;
                // m_PurchaseProcessing stays set until ProcessPurchase or OnPurchaseFailed clears
                // it.
                m_StoreController.InitiatePurchase(product);
            }
            // Otherwise ...
            else
            {
                // ... report the product look-up failure situation  

                    Utils.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                    if (setting != null) setting.FailurePurchase(PurchaseFailureReason.Unknown, type);
                    if (jobs != null && jobs.jobs_purchase != null) jobs.jobs_purchase.FailurePurchase(PurchaseFailureReason.Unknown, type);
                    m_PurchaseProcessing = false;
 
            }
        }
        // Otherwise ...
        else
        {
            Utils.Log("BuyProductID FAIL. Not initialized.");
            // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or retrying initialization.
            if (setting != null) setting.FailurePurchase(PurchaseFailureReason.Unknown, type);
            if (jobs != null && jobs.jobs_purchase != null) jobs.jobs_purchase.FailurePurchase(PurchaseFailureReason.Unknown, type);
            m_PurchaseProcessing = false;
        }
    }


    /// <summary>
    /// Runs only on iPhone and macOS players. It exits without doing anything when the store is not
    /// ready or when a purchase or restore is already running. m_Restore is held from the start
    /// until the callback arrives.
    /// </summary>
    public void RestorePurchases()
    {
        Utils.Log("リストア");
        // Restoring is only needed on Apple platforms.
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            if (!IsInitialized())
            {
                // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
                Utils.Log("RestorePurchases FAIL. Not initialized.");
                return;
            }

            if (m_PurchaseProcessing)
            {
                Utils.Log("Currently PurchasesProcessing.");
                return;
            }

            if (m_Restore)
            {
                Utils.Log("Currently PurchasesProcessing.");
                return;
            }

            Utils.Log("RestorePurchases started ...");
            // Fetch the Apple store extension
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            m_Restore = true;

            // Call Restore. Expect a response asynchronously in OnTransactionsRestored.
            apple.RestoreTransactions((result) => {
                if (result)
                {
                    SetRestore();
                }
                // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                // no purchases are available to be restored.
                m_Restore = false;
                Utils.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
    }


    //
    // --- IStoreListener
    //

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        Utils.Log("OnInitialized: PASS");

        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;
        m_InitializeSuccess = true;


        eTYPE type;


        // The loop stops at the shorter of the product list and the price array. Each price is
        // stored by the product's matched index rather than its list position, so store order does
        // not matter; unknown IDs give IGNORE and are skipped.
        for (int i = 0; i < controller.products.all.Length && i < price.Length; ++i)
        {
            type = CompareProduct(controller.products.all[i].definition.id);
            if (type != eTYPE.IGNORE) price[(int)type] = controller.products.all[i].metadata.localizedPriceString;
        }

        // The attached settings screen refreshes the panel it shows, either ad removal or
        // donation.
        if (setting!=null)
        {
            if (setting.detail_type == FieldSettings.DetailType.RemoveAds)
            {
                setting.SetAdRemoveCheck();

            }
            else
            {
                setting.SetDonationCheck();

            }
        }


        // 再購入の場合、初回InitializePurchasingで購入済みを確認してから再購入の可否を決定する
        if (Application.platform == RuntimePlatform.Android)
        {
            SetRestore();
            
        }
    }

    /// <summary>
    /// Needs an initialized store controller. Every product with a receipt is written to Data
    /// again. An animal that was never active (worker level -1) is switched on with place NONE and
    /// +100 cleanliness, hunger and sleepiness; example: PANDA is slot 10, and jobs gets the
    /// COUNTRYSIDE member root.
    /// </summary>
    public void SetRestore()
    {
        for (int i = 0; i < (int)eTYPE.MAX; ++i)
        {
            if (m_StoreController.products.WithID(kProductIDNonConsumable[i]).hasReceipt)
            { 
                if (i == (int)eTYPE.ADS)
                {
                    data.SetPurchase(0);
                    if (setting != null) setting.DecideNoAds();
                    data.InterstitialCountReset();
                }
                else if (i >= (int)eTYPE.DONATION_1 && i <= (int)eTYPE.DONATION_3)
                {
                    data.SetPurchase(i);
                    if (setting != null) setting.DecideDonation((eTYPE)i);
                }
                else if (i >= (int)eTYPE.PANDA && i <= (int)eTYPE.RED_PANDA)
                {
                    data.SetPurchase(i);

                    int index = -1;
                    if (i == (int)eTYPE.PANDA)
                    {
                        index = 10;
                        if (jobs != null) jobs.SetMemberRoot(Data.AreaData.eArea.COUNTRYSIDE);
                    }
                    else if (i == (int)eTYPE.RED_PANDA)
                    {
                        index = 12;
                        if (jobs != null) jobs.SetMemberRoot(Data.AreaData.eArea.HARBOR);
                    }
                    else if (i == (int)eTYPE.POLAR_BEAR)
                    {
                        index = 11;
                        if (jobs != null) jobs.SetMemberRoot(Data.AreaData.eArea.TOWN);
                    }

                    if (data.worker[index].level == -1)
                    {
                        data.SetWorkPlace(index, Data.ePlace.NONE);
                        data.SetLevelAndWorking(index);
                        data.AddCharacterCleanliness(index, 100);
                        data.AddCharacterHunger(index, 100);
                        data.AddCharacterSleepiness(index, 100);
                    }
                    data.Save();
                }
            }
        }

        data.Save();

    }
        

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        m_InitializeSuccess = false;
    }


    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        m_PurchaseProcessing = false;

        eTYPE type = CompareProduct(product.definition.id);
        if (setting != null) setting.FailurePurchase(failureReason, type);
        if (jobs != null && jobs.jobs_purchase != null) jobs.jobs_purchase.FailurePurchase(PurchaseFailureReason.Unknown, type);
    }

    /// <summary>
    /// Maps the product to its eTYPE and applies it. Ads turn off interstitials, donations are
    /// recorded, and animals get their worker slot set up just as in SetRestore, then jobs is told.
    /// Data is saved before the screens are updated. The result is always Complete, so the store
    /// treats the purchase as delivered.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        eTYPE type = CompareProduct(args.purchasedProduct.definition.id);


        if (type == eTYPE.ADS)
        {
            Utils.Log("ProcessPurchase: PASS. Product: " + args.purchasedProduct.definition.id + " --- " + type);
            data.SetPurchase(0);
            if (setting != null) setting.DecideNoAds();
            data.InterstitialCountReset();
            data.Save();
        }
        else if (type >= eTYPE.DONATION_1 && type <= eTYPE.DONATION_3)
        {
            Utils.Log("ProcessPurchase: PASS. Product: " + args.purchasedProduct.definition.id + " --- " + type);
            data.SetPurchase((int)type);
            if (setting != null) setting.DecideDonation(type);
            data.Save();
        }
        else if (type >= eTYPE.PANDA && type <= eTYPE.RED_PANDA)
        {
            Utils.Log("ProcessPurchase: PASS. Product: " + args.purchasedProduct.definition.id + " --- " + type);
            data.SetPurchase((int)type);

            // どのワーカーになるか
            int index = -1;
            if (type == eTYPE.PANDA)
            {
                index = 10;
                data.SetPurchaseWorkerOnly(Data.PurchaseData.ePurchaseWorker.PANDA);
            }
            else if (type == eTYPE.POLAR_BEAR)
            {
                index = 11;
                data.SetPurchaseWorkerOnly(Data.PurchaseData.ePurchaseWorker.POLAR_BEAR);
            }
            else if (type == eTYPE.RED_PANDA)
            {
                index = 12;
                data.SetPurchaseWorkerOnly(Data.PurchaseData.ePurchaseWorker.RED_PANDA);
            }

            // The worker's start-up runs only while its level is -1, so buying or restoring twice
            // does not reset an active worker.
            if (data.worker[index].level == -1)
            {
                data.SetWorkPlace(index, Data.ePlace.NONE);
                data.SetLevelAndWorking(index);
                data.AddCharacterCleanliness(index, 100);
                data.AddCharacterHunger(index, 100);
                data.AddCharacterSleepiness(index, 100);
            }
            data.Save();

            if (jobs != null) jobs.DecideAddWorker(type);

        }


        // Return a flag indicating whether this product has completely been received, or if the application needs 
        // to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
        // saving purchased products to the cloud, and when that save is delayed. 
        m_PurchaseProcessing = false;
        return PurchaseProcessingResult.Complete;

    }

    /// <summary>
    /// Exact ordinal match against the ID list; the index of the match is the eTYPE, and no match
    /// returns IGNORE.
    /// </summary>
    private eTYPE CompareProduct(string product)
    {
        for (int i = 0; i < kProductIDNonConsumable.Length; ++i)
        {
            if (string.Equals(product, kProductIDNonConsumable[i], StringComparison.Ordinal))
            {
                return (eTYPE)i;
            }            
        }

        Utils.Log("ILLEGAL: product=" + product);

        return eTYPE.IGNORE;
    }


    /// <summary>
    /// Needs Init to have created the instance; it is true while a purchase or a restore is
    /// running.
    /// </summary>
    public static bool IsPurchaserActive()
    {
        if (instance.m_PurchaseProcessing || instance.m_Restore)
        {
            return true;
        }
        else
        {
            return false;
        }

    }


    public void SetSetting(FieldSettings field)
    {
        setting = field;
    }


    public void SetSetting(FieldJobs _jobs)
    {
        jobs = _jobs;
    }

}
