/*
 * Attaches a held prop to a character part and keeps its look in step with the character's pose
 * and facing. Create loads the prefab by item type, parents it under the owner's part and calls
 * Init. Init indexes the per-pose settings, gathers renderers and route nodes, and for bikes also
 * builds a steam effect and lights. Set, BeforeParts and SwapPose all read one cached
 * weighted-random pick per pose, so they agree until the pose changes. Release undoes the route
 * and light registrations and destroys the object.
 */
using UnityEngine;
using System.Collections.Generic;

public class Item : MonoBehaviour
{
    /// <summary>
    /// Values count up from 0 at Catering because None is -1; Max sits after the last real item.
    /// </summary>
    public enum Type
    {
        None = -1,
        Catering,
        DeliveryBike,
        CateringBike,
        DeliveryBasket,
        CateringBasket,
        Splashes,
        Flyers,
        CookingBeater,
        Telephone,
        Basket,
        DeliveryBox,
        SwimmingWater,
        Dust,
        Crepe,
        Pressure,
        Wine,
        Sleepy,
        BurntedCrepe,
        Bouquet,
        Present,
        ShallowWater,
        Cart,
        Shovel,
        Drink,
        Max,
    }

    /// <summary>
    /// Holds one pose's options; the three DataList slots are indexed by Entity.ConvertDir(dir) in
    /// GetSettings, so that result must fall in 0..2.
    /// </summary>
    [System.Serializable]
    public class Settings
    {
        [System.Serializable]
        public class Data
        {
            public AnimationClip    clip;
            /// <summary>
            /// Weight handed to Utils.GetRandomIndex when a direction slot holds more than one
            /// Data.
            /// </summary>
            public int              probability;
            public CharacterParts.Pose     swap = CharacterParts.Pose.None; // 指定したPoseへアニメーションを切り替える
            public CharacterParts.Parts    before_parts = CharacterParts.Parts.None; // 指定したパーツの「前面」へ移動する。Noneの場合は非アクティブ化

            public Data(){ }
        }
                
        [System.Serializable]
        public class DataList
        {
            public List<Data> list = new List<Data>();
            public DataList(){ }
        }

        public CharacterParts.Pose         pose    = CharacterParts.Pose.None;
        public DataList[]   data    = new DataList[] { new DataList(), new DataList(), new DataList() };

        public Settings(CharacterParts.Pose pose)
        {
            this.pose = pose;
        }
    }

    private Manager                     m;
    private Character                   owner;
    public SpriteRenderer               shadow;
    private Steam                       steam;

    private Animation                   anim;
    private Animator                    animator;

    [HideInInspector]
    public List<Settings>               settings = new List<Settings>(1);
    /// <summary>
    /// Filled with Add in Init, so two Settings entries with the same pose, or a second Init call,
    /// throw on the duplicate key.
    /// </summary>
    private Dictionary<int, Settings>   PoseToSettings = new Dictionary<int, Settings>();

    private List<Renderer>              renderers = new List<Renderer>();
    private List<RouteNode>             nodes = new List<RouteNode>();
    private List<LightObject>           lights = new List<LightObject>();

    /// <summary>
    /// prev_pose and prev_index cache the last pick so repeated lookups for the same pose return
    /// the same Data.
    /// </summary>
    private CharacterParts.Pose        prev_pose = CharacterParts.Pose.None;
    /// <summary>
    /// Accumulates frame time for the bike steam refresh in Update.
    /// </summary>
    private float                       elapsed_time;

    public Type                         type = Type.None;
    public CharacterParts.Parts         parent_parts = CharacterParts.Parts.None;   // 所有したときの親パーツ
    public GameObject                   prefab;     // 各所で使うエフェクト類
    public SoundUnit                    sound;

    public static Item Create(Manager m, Type type, Character owner)
    {
        // The prefab is loaded before instantiation so its parent_parts can choose which of the
        // owner's parts becomes the parent.
        GameObject prefab = (GameObject)Resources.Load("Prefab/Item/" + Converter.ItemStr(type));

        Item item_prefab = prefab.GetComponent<Item>();
        // Passing false keeps the prefab's local position, rotation and scale relative to the
        // chosen part.
        GameObject instance = GameObject.Instantiate(prefab, owner.GetParts(item_prefab.parent_parts).transform, false);
        instance.name = prefab.name;

        Item item = instance.GetComponent<Item>();
        // An Animation component is preferred; Animator is looked up only when there is none, and
        // SetAnimation follows the same order.
        item.anim = instance.GetComponent<Animation>();
        if (item.anim == null)
        {
            item.animator = instance.GetComponent<Animator>();
        }

        item.Init(m, type, owner);

        List<ColorObject> color_objects = new List<ColorObject>();
        Utils.SetList(item.transform, color_objects, true, new System.Type[0]);

        return item;
    }

    public void Init(Manager m, Type type, Character owner)
    {
        this.m = m;
        this.type = type;
        this.owner = owner;

        foreach(Settings s in settings)
        {
            PoseToSettings.Add((int)s.pose, s);
        }

        Renderer renderer = GetComponent<Renderer>();
        if (renderer != null)
        {
            renderers.Add(renderer);
        }
        
        // Renderers are then sorted ascending, so SetOrderInLayer renumbers them without changing
        // their stacking, and renderers[0] has the lowest order.
        Utils.SetList(transform, renderers, false, typeof(LightObject));

        // sortingOrderで昇順
        renderers.Sort((Renderer a, Renderer b) =>
        {
            return a.sortingOrder - b.sortingOrder;
        });

        Utils.SetList(transform, nodes, true, new System.Type[0]);

        // A RouteNode on the root is initialized, tracked for territory moves and Release, and
        // immediately given to the owner through Use.
        RouteNode node = GetComponent<RouteNode>();
        if (node != null)
        {
            node.Init(m);
            nodes.Add(node);
            node.Use(owner);
        }

        if (type == Type.CateringBike)
        {
            List<ColorObject> objects = new List<ColorObject>();
            Utils.SetList(transform, objects, true, new System.Type[0]);
            // Only ColorObjects tagged Variation_1 or Variation_2 are recoloured; other tags keep
            // their colours.
            SetColor(objects, ColorObject.Type.Variation_1, BikeCateringColor_1);
            SetColor(objects, ColorObject.Type.Variation_2, BikeCateringColor_2);
            
            InitBike(Target.Purpose.CateringBikeOn);
        }
        else if (type == Type.DeliveryBike)
        {
            List<ColorObject> objects = new List<ColorObject>();
            Utils.SetList(transform, objects, true, new System.Type[0]);
            SetColor(objects, ColorObject.Type.Variation_1, Delivery_1);

            InitBike(Target.Purpose.DeliveryBikeOn);
        }
        else if (type == Type.CateringBasket)
        {
            // Each basket prefab must contain the other job's mark child; Find returns null
            // otherwise and SetActive fails.
            Transform tf = transform.Find("mark_delivery");
            tf.gameObject.SetActive(false);
        }
        else if (type == Type.DeliveryBasket)
        {
            Transform tf = transform.Find("mark_catering");
            tf.gameObject.SetActive(false);
        }
    }

    public void SetCrepeType(Data.eFoodType food_type)
    {
        if (type == Type.Crepe)
        {
            // Both halves, parts_1 and parts_2, receive the same crepe sprite.
            for (int i = 0; i < 2; ++i)
            {
                SpriteRenderer sr = transform.Find("parts_" + (i + 1)).GetComponent<SpriteRenderer>();
                sr.sprite = SpriteCommon.GetItemCrepe(food_type);
            }
        }
    }

    public void SetCrepeTypePuzzle(Panel.eType food_type)
    {
        for (int i = 0; i < 2; ++i)
        {
            SpriteRenderer sr = transform.Find("parts_" + (i + 1)).GetComponent<SpriteRenderer>();
            // This version skips the type check and casts Panel.eType to Data.eFoodType by number,
            // so the two enums' values must match.
            sr.sprite = SpriteCommon.GetItemCrepe((Data.eFoodType)food_type);
        }
    }

    public void SetDrinkType(Data.DrinkType drink_type)
    {
        if (type == Type.Drink)
        {
            SpriteRenderer sr = transform.Find("parts_1").GetComponent<SpriteRenderer>();
            sr.sprite = SpriteCommon.GetDrinkCup(drink_type);
            // sr now refers to parts_2, so the harbor offset below moves only the contents sprite,
            // not the cup.
            sr = transform.Find("parts_2").GetComponent<SpriteRenderer>();
            sr.sprite = SpriteCommon.GetDrinkContents(drink_type);

            // 港で売っているものは少し高い位置に表示する
            Data.AreaData.eArea area = Data.StoreData.Drink.GetArea(drink_type);
            if (area == Data.AreaData.eArea.HARBOR)
            {
                Utils.SetPosition(sr.transform, new Vector2(0f, 0.05f));
            }
        }
    }

    /// <summary>
    /// Applied in Init to the Variation slots of the delivery and catering bikes.
    /// </summary>
    private static readonly Color Delivery_1     = Utils.Color(255f, 240f, 128f, 1f);
    private static readonly Color BikeCateringColor_1    = new Color(1.0f, 0.988f, 0.979f, 1f);
    private static readonly Color BikeCateringColor_2    = new Color(0.92f, 0.7901f, 0.368f, 1f);

    private void InitBike(Target.Purpose purpose)
    {
        // The added node has one purpose whose action holds the Stay_1 pose; adding it to nodes
        // lets TerritoryChanged and Release handle it like any other node.
        RouteNode node = gameObject.AddComponent<RouteNode>();
        node.AddPurpose(purpose, Route.SpecificID.None, null, new RouteAction(m.transform, node, Entity.Dir.None, CharacterParts.Pose.Stay_1, 0, Vector2.zero));
        node.Init(m);
        nodes.Add(node);

        // エフェクトの生成、必要な参照を受け取る
        steam = new Steam(prefab, m);

        // ライト・オブジェクトの設定
        Utils.SetList(transform, lights, true, new System.Type[0]);
        foreach(LightObject light in lights)
        {
            light.Init(m);
        }
        // 描画順番による昇順へ設定
        lights.Sort((LightObject a, LightObject b) =>
        {
            return a.Renderer().sortingOrder - b.Renderer().sortingOrder;
        });
        
        // Lights are registered with the LightLower territory here and removed from it in Release.
        Territory territory = m.GetTerritory(Territory.Type.LightLower);
        territory.AddLightObject(lights);
    }

    private void Update()
    {
        // steam exists only on these two types, because only InitBike creates it.
        if (type == Type.CateringBike || type == Type.DeliveryBike)
        {
            elapsed_time += Time.deltaTime;
            // With 0.16 s frames the refresh runs at 0.32 s, then the timer resets to 0 and
            // discards the leftover 0.02 s.
            if (elapsed_time >= 0.3f)
            {
                steam.SetPosition(transform.position);
                if (shadow != null)
                {
                    // Keeps the steam drawn just above the shadow.
                    steam.sr.sortingOrder = shadow.sortingOrder + 1;
                }
                
                steam.SetAnimation(owner.dir);
                elapsed_time = 0f;
            }
        }
    }

    /// <summary>
    /// Callers check PoseToSettings.ContainsKey first, because a missing pose throws here.
    /// </summary>
    private Settings.Data GetSettings(CharacterParts.Pose pose, Entity.Dir dir)
    {
        Settings.DataList datas = PoseToSettings[(int)pose].data[(int)Entity.ConvertDir(dir)];

        // A new pick happens when the pose changes, or when the cached index is past the end of
        // this direction's list; otherwise a change of direction keeps the same index.
        if (prev_pose != pose || prev_index >= datas.list.Count)
        {
            prev_pose = pose;

            // 要素数が「１」ならばランダムIndexの取得はしない
            if (datas.list.Count == 1)
            {
                prev_index = 0;
            }
            else
            {
                int[] probabilities = new int[datas.list.Count];
                for (int i = 0; i < probabilities.Length; ++i)
                {
                    probabilities[i] = datas.list[i].probability;
                }
                // For example, probabilities 3 and 1 give the weights {3, 1}; a slot with an empty
                // list has nothing to return and throws at the indexing below.
                prev_index = Utils.GetRandomIndex(probabilities);
            }
        }

        return datas.list[prev_index];
    }

    /// <summary>
    /// Starts at 0 and is overwritten only inside GetSettings.
    /// </summary>
    private int prev_index;

    // 指定したタイプの色を変更する
    private void SetColor(List<ColorObject> list, ColorObject.Type type, Color color)
    {
        foreach(ColorObject co in list)
        {
            if (co.type == type)
            {
                co.Init(color);
            }
        }
    }

    /// <summary>
    /// Skips null, so an unset shadow or a missing root SpriteRenderer is simply left out.
    /// </summary>
    private void AddRendererList(List<SpriteRenderer> list, SpriteRenderer sr)
    {
        if (sr != null)
        {
            list.Add(sr);
        }
    }

    // Characterマテリアルへ変更する
    public void SetMaterial(MaterialData.Type material_type)
    {
        // Skipped when renderers[0] already reports this material; with no renderers the check is
        // false and the material is always applied.
        if (!IsThisMaterial(material_type))
        {
            List<SpriteRenderer> srs = new List<SpriteRenderer>();
            AddRendererList(srs, shadow);
            AddRendererList(srs, GetComponent<SpriteRenderer>());
            Utils.SetList(transform, srs, false, typeof(LightObject));
            foreach (SpriteRenderer sr in srs)
            {
                MaterialData.SetMaterial(material_type, sr);
            }
        }
    }

    // フィールドのマスクによって被写体にする
    public void FieldMask(SpriteMaskInteraction mask, MaterialData.Type material_type, int layer)
    {
        List<SpriteRenderer> srs = new List<SpriteRenderer>();
        AddRendererList(srs, shadow);
        AddRendererList(srs, GetComponent<SpriteRenderer>());
        Utils.SetList(transform, srs, false, typeof(LightObject));
        foreach (SpriteRenderer sr in srs)
        {
            sr.maskInteraction = mask;
            sr.gameObject.layer = layer;
            MaterialData.SetMaterial(material_type, sr);
        }

        // フィールド用のライトの設定
        foreach (LightObject light in lights)
        {
            SpriteRenderer light_sr = light.SpriteRenderer();
            light_sr.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
            light_sr.gameObject.layer = layer;
            // フィールド用のライトマテリアルは現状、設定しません
            // UIと被かる可能性があるためです
        }
    }

    // フィールドのマスクによって被写体にする
    public void FieldMask()
    {
        // Also moves the steam effect, which is not a child of the item, onto the Field layer.
        FieldMask(SpriteMaskInteraction.VisibleInsideMask, MaterialData.Type.Character, LayerMask.NameToLayer("Field"));
        // エフェクトの設定
        if (steam != null)
        {
            steam.FieldMask(MaterialData.Type.Character);
        }
    }

    // 調理ミニゲーム用
    public void FieldCookingMask()
    {
        // Same as FieldMask(), but with the CharacterNoLighting material for both the item and the
        // steam.
        FieldMask(SpriteMaskInteraction.VisibleInsideMask, MaterialData.Type.CharacterNoLighting, LayerMask.NameToLayer("Field"));
        // エフェクトの設定
        if (steam != null)
        {
            steam.FieldMask(MaterialData.Type.CharacterNoLighting);
        }
    }

    // UIの被写体にする
    public void SetUI()
    {
        // The steam is left unchanged here, and only an Animation component is paused; an Animator
        // keeps running.
        FieldMask(SpriteMaskInteraction.VisibleInsideMask, MaterialData.Type.UI, LayerMask.NameToLayer("UI"));
        // アニメーションでディスプレイが2重描画されてしまうため、一時停止
        if (anim != null)
        {
            Utils.Pause(anim, null);
        }
    }

    // マスク方式でSortingLayerを変更する
    public void SetSortingMask(int sorting_layer)
    {
         // Changes only the sorting layer; sorting orders and the steam effect are left unchanged.
         List<SpriteRenderer> srs = new List<SpriteRenderer>();
        AddRendererList(srs, shadow);
        AddRendererList(srs, GetComponent<SpriteRenderer>());
        Utils.SetList(transform, srs, false, typeof(LightObject));
        foreach (SpriteRenderer sr in srs)
        {
            sr.sortingLayerID = sorting_layer;
        }

        // フィールド用のライトの設定
        foreach (LightObject light in lights)
        {
            SpriteRenderer light_sr = light.SpriteRenderer();
            light_sr.sortingLayerID = sorting_layer;
        }
    }

    private void SetActive()
    {
        // Calls SetActive only when the object is inactive.
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
    }

    public void Set(CharacterParts.Pose pose, Entity.Dir dir)
    {
        // アイテムの状態を設定する
        if (PoseToSettings.ContainsKey((int) pose))
        {
            Settings.Data data = GetSettings(pose, dir);
            if (data.clip != null)
            {
                if (data.before_parts == CharacterParts.Parts.None)
                {
                    gameObject.SetActive(false);
                }
                else 
                {
                    SetActive();
                    // Plays the clip by name from its start at normal speed.
                    SetAnimation(data.clip.name, 1.0f, 0.0f);
                }
                return;
            }
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// old_territory may be null the first time; each node is removed from the old territory and
    /// set in the new one.
    /// </summary>
    public void TerritoryChanged(Territory territory, Territory old_territory)
    {
        foreach (RouteNode node in nodes)
        {
            if (old_territory != null)
            {
                old_territory.RemoveRoute(node);
            }
            territory.SetRoute(node);
        }
    }

    public void Release()
    {
        foreach (RouteNode node in nodes)
        {
            // Every tracked node is released for the owner and removed from the owner's current
            // territory before the object goes.
            node.Release(owner, false);
            owner.GetTerritory().RemoveRoute(node);
        }

        if (steam != null)
        {
            steam.Destroy();
            steam = null;
        }

        Territory lower_territory = m.GetTerritory(Territory.Type.LightLower);
        // The light unregistration is skipped when no LightLower territory exists; the Item must
        // not be used after Destroy.
        if (lower_territory != null)
        {
            lower_territory.RemoveLightObject(lights);
        }

        GameObject.Destroy(gameObject);
    }

    private void SetAnimation(string name, float speed, float normalized_time)
    {
        // When neither component exists, nothing plays.
        if (anim != null)
        {
            Utils.Play(anim, name, 1.0f, 0.0f);
        }
        else if (animator != null)
        {
            Utils.Play(animator, name, 1.0f, 0.0f);
        }
    }

    public CharacterParts.Parts BeforeParts(CharacterParts.Pose pose, Entity.Dir dir)
    {
        // Uses the same cached pick as Set, so calling this first with a new pose makes the random
        // choice that Set then reuses.
        if (PoseToSettings.ContainsKey((int) pose))
        {
            Settings.Data data = GetSettings(pose, dir);
            return data.before_parts;
        }
        return CharacterParts.Parts.None;
    }

    /// <summary>
    /// Returns the Data's swap pose, or None when this pose has no settings.
    /// </summary>
    public CharacterParts.Pose SwapPose(CharacterParts.Pose pose, Entity.Dir dir)
    {
        if (PoseToSettings.ContainsKey((int) pose))
        {
            Settings.Data data = GetSettings(pose, dir);
            return data.swap;
        }
        return CharacterParts.Pose.None;
    }

    /// <summary>
    /// For sorted orders 2, 5 and 9, SetOrderInLayer(10) assigns 10, 11 and 12 and returns 13, the
    /// next free order for the caller.
    /// </summary>
    public int SetOrderInLayer(int order_in_layer)
    {
        foreach (Renderer renderer in renderers)
        {
            renderer.sortingOrder = order_in_layer;
            order_in_layer++;
        }
        return order_in_layer;
    }

    private bool IsThisMaterial(MaterialData.Type material_type)
    {
        return renderers.Count > 0 && MaterialData.IsThis(material_type, renderers[0]);
    }

    /// <summary>
    /// Steam holds the bike's steam effect, which the owning Item moves and re-aims from Update.
    /// </summary>
    public class Steam
    {
        public GameObject       obj;
        public SpriteRenderer   sr;
        public Animation        anim;
        private AnimationClip[]  clips = new AnimationClip[3];

        public Steam(GameObject prefab, Manager m)
        {
            obj         = GameObject.Instantiate(prefab, m.transform, false);
            sr          = obj.transform.Find("steam").GetComponent<SpriteRenderer>();
            anim        = obj.GetComponent<Animation>();

            // Clips are stored in the Animation's enumeration order, and SetAnimation indexes them
            // by ConvertDir, so that order must match the direction order.
            clips = new AnimationClip[anim.GetClipCount()];
            int i = 0;
            foreach(AnimationState state in anim)
            {
                clips[i++] = state.clip;
            }
        }

        public void SetAnimation(Entity.Dir dir)
        {
            Entity.SetScaleDirY(dir, obj.transform);
            // Sets the Y scale for the direction, then plays the clip for that direction from its
            // start.
            Utils.Play(anim, clips[(int)Entity.ConvertDir(dir)].name, 1.0f, 0.0f);
        }

        public void SetPosition(Vector2 position)
        {
            // Takes a world position, as passed from the item's transform in Update.
            Utils.WorldToLocalPosition(obj.transform, position);
        }

        public void Destroy()
        {
            GameObject.Destroy(obj);
        }

        public void FieldMask(MaterialData.Type material_type)
        {
            // Every SpriteRenderer under the steam object gets the Field layer, the
            // VisibleInsideMask interaction and the given material.
            int fieldLayer = LayerMask.NameToLayer("Field");

            List<SpriteRenderer>  srs = new List<SpriteRenderer>();
            Utils.SetList(obj.transform, srs, true, new System.Type[0]);
            foreach (SpriteRenderer sr in srs)
            {
                sr.maskInteraction      = SpriteMaskInteraction.VisibleInsideMask;
                sr.gameObject.layer     = fieldLayer;
                MaterialData.SetMaterial(material_type, sr);
            }
        }
    }
}
