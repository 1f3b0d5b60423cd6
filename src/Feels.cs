/*
 * Shows a speech balloon with an icon above a character, spawned as a child of that character.
 * Create instantiates the prefab and finds the balloon, icon and sub-icon renderers by child path.
 * Init or one of the Set* presets then picks the sprite, balloon size, icon offset, colour and
 * animation. Update counts time against expires and, once it is passed, runs the optional callback
 * and destroys the object. With expires at zero the balloon stays until Destroy is called, and
 * SetMask or FieldMask can switch every collected sprite renderer to a mask mode, layer and
 * material.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Feels : MonoBehaviour
{
    //------------------
    // 定義
    //------------------
    public enum Type
    {
        None,
        Happy,
        Bad,
        Ok,

        // 収穫系
        Strawberry, // イチゴ
        Banana,     // バナナ
        Grape,      // ぶどう
        Fish,       // おさかな
        Mushroom,   // キノコ

        Lunch,      // お弁当
        Impassable, // 通れない    
        Smile,      // ニコニコ
        BitterSmile,// ニガワラ
        X,          // バツ
        Orange,     // ミカン

        // ドリンク系
        DrinkCoke,
        DrinkGinger,
        DrinkGrape,
        DrinkBanana,
        DrinkVanilla,
        DrinkChocolate,

        /// <summary>
        /// Max comes after every icon entry; nothing in this class reads it.
        /// </summary>
        Max,
    }

    /// <summary>
    /// SetAction turns each name into an animation clip name by adding the prefix "Feel", so
    /// renaming an entry needs a clip with the matching name.
    /// </summary>
    public enum ActionType : int
    {
        None,
        Jump,
        Blend,
        Step,
        Down,
        Duny,
    }

    // 吹き出しタイプ
    public enum BalloonType : int
    {
        Default,
        Simple,
    }

    // シンプル吹き出しのサイズ
    private static readonly Vector2 BalloonSimpleSize = new Vector2(0.19f, 0.2f);

    //------------------
    // 変数
    //------------------        
    private Manager m;

    /// <summary>
    /// Only SetSprite writes this. SetSpriteHarvest, SetSpritePuzzleHarvest and SetDrink change the
    /// icon sprite but leave this value as it was.
    /// </summary>
    public Type type;

    // 吹き出し
    public SpriteRenderer   ren_balloon;

    // アイコン
    public SpriteRenderer ren_feel;
    /// <summary>
    /// Second icon layer used by SetDrink for the drink contents. SetOrderInLayer draws it above
    /// ren_feel.
    /// </summary>
    public SpriteRenderer sub_ren_feel;
    public GameObject feel;
    public Animation    anim;
    /// <summary>
    /// Lifetime in seconds. Zero turns off automatic removal.
    /// </summary>
    public float        expires;
    /// <summary>
    /// Grows only while expires is non-zero and is never reset, so a later SetExpires counts from
    /// time already spent. For example, after 1.5 s under a limit of 2, setting 3 removes the
    /// balloon 1.5 s later.
    /// </summary>
    private float       timer;
    private Character   owner;

    /// <summary>
    /// Set only through SetExpires. Init passes none, so calling Init clears any earlier callback.
    /// </summary>
    private UnityAction callback;// 終了時コールバック

    //-------------------------------------------------
    // フィール作成
    //-------------------------------------------------
    public static Feels Create(Manager m, Character owner)
    {
        // The owner is used only as the parent transform; the owner field is not assigned here.
        GameObject prefab = PrefabData.GetFeel();
        GameObject go = Instantiate(prefab, owner.transform);
        go.name = prefab.name;
        Feels feel = go.GetComponent<Feels>();

        feel.anim = go.GetComponent<Animation>();
        // These child paths must exist in the prefab, or Find returns null and the chained access
        // throws.
        feel.ren_balloon = go.transform.Find("contents/balloon").gameObject.GetComponent<SpriteRenderer>();
        feel.feel = go.transform.Find("contents/feel").gameObject;
        feel.ren_feel = feel.feel.transform.Find("sprite").GetComponent<SpriteRenderer>();
        feel.sub_ren_feel = feel.feel.transform.Find("sprite_sub").GetComponent<SpriteRenderer>();

        return feel;
    }

    //-------------------------------------------------
    // 吹き出しセット
    //-------------------------------------------------
    public void SetBalloon(BalloonType balloon_type)
    {
        // Default leaves the balloon sprite and size as the prefab has them.
        switch(balloon_type)
        {
            case BalloonType.Default:
            {

            }break;

            case BalloonType.Simple:
            {
                // The Simple size, 0.19 by 0.2, is the same one SetHarvest, SetDrink and
                // SetPuzzleHarvest use.
                ren_balloon.sprite = SpriteCommon.GetBalloon();
                ren_balloon.size = BalloonSimpleSize;
            }break;
        }
    }

    //-------------------------------------------------
    // 初期化
    //-------------------------------------------------
    public void Init(Type sprite_type, ActionType action_type, Vector2 balloon_size, Vector2 feel_pos, Color feel_color, float expires)
    {
        // The animation is started after sprite, size, offset and colour are set. SetExpires runs
        // last without a callback.
        SetSprite(sprite_type);
        SetBalloonSize(balloon_size);
        SetFeelPosition(feel_pos);
        SetFeelColor(feel_color);
        SetAction(action_type);
        SetExpires(expires);
    }

    //-------------------------------------------------
    // 座標をセット
    //-------------------------------------------------
    public void SetPosition(Vector2 pos)
    {
        Utils.SetPosition(transform, pos);
    }

    //-------------------------------------------------
    // アイコン設定
    //-------------------------------------------------
    public void SetSprite(Type sprite_type)
    {
        type = sprite_type;
        ren_feel.sprite = SpriteCommon.GetFeel(sprite_type);
    }

    //-------------------------------------------------
    // アニメーション設定
    //-------------------------------------------------
    public void SetAction(ActionType action_type)
    {
        // For example, ActionType.Jump plays the clip "FeelJump" and ActionType.None plays
        // "FeelNone".
        Utils.Play(anim, "Feel"+action_type.ToString(),1,0.0f);
    }

    //----------------------------------
    // 吹き出しサイズ設定
    //----------------------------------
    public void SetBalloonSize(Vector2 size)
    {
        // The renderer's size only changes the drawn balloon when its draw mode is Sliced or
        // Tiled.
        ren_balloon.size = size;
    }

    //----------------------------------
    // フィールのポジションを設定
    //----------------------------------
    public void SetFeelPosition(Vector2 pos)
    {
        Utils.SetPosition(feel.transform, pos);
    }

    //----------------------------------
    // フィールの色を設定
    //----------------------------------
    public void SetFeelColor(Color color)
    {
        ren_feel.color = color;
    }

    //----------------------------------
    // 有効期限設定
    //----------------------------------
    public void SetExpires(float expires, UnityAction _callback = null)
    {
        this.expires = expires;
        // Replaced on every call, so leaving the argument out removes a callback set earlier.
        this.callback = _callback;
    }

    //-------------------------------------------------
    // 更新
    //-------------------------------------------------
    private void Update()
    {
        // 有効期限があるなら
        if(expires != 0.0f)
        {
            // タイマーを更新
            timer += Time.deltaTime;
            // The check is strict: with expires 2, removal happens on the first frame where more
            // than 2 seconds have built up.
            if(timer > expires)
            {
                // Cleared first so the timeout fires only once, even though Unity removes the
                // object only at the end of the frame.
                expires = 0.0f;

                // 終了コールバックがあるなら
                if(callback != null)
                {
                    // Runs before Destroy, so the balloon and its owner still exist inside the
                    // callback.
                    callback();
                }

                // 削除
                Destroy(gameObject);
            }
        }
    }

    //----------------------------------
    // 直ぐ削除する
    //----------------------------------
    public void Destroy()
    {
        // Zeroing stops Update from running the expiry path in this frame. The expiry callback is
        // not called on this path.
        expires = 0;

        // 有効期限ではなく、直ぐに削除したいので。。。
        Destroy(gameObject);
    }

    //--------------------------------------
    // 嬉しい予兆
    //--------------------------------------
    public void SetHappy()
    {
        // The presets change only the sprite, icon offset and animation. Balloon size, colour and
        // expiry keep their earlier values.
        SetSprite(Type.Happy);
        SetFeelPosition( new Vector2(0.04f, 0.05f));
        SetAction(Feels.ActionType.Jump);
    }

    //--------------------------------------
    // お腹すいた予兆
    //--------------------------------------
    public void SetLuch()
    {
        SetSprite(Type.Lunch);
        SetFeelPosition(new Vector2(0.03f, 0.04f));
        SetAction(Feels.ActionType.None);
    }

    //--------------------------------------
    // 嫌な予兆
    //--------------------------------------
    public void SetBad()
    {
        SetSprite(Type.Bad);
        SetFeelPosition(new Vector2(0.04f, 0.04f));
        SetAction(Feels.ActionType.Blend);
    }

    /// <summary>
    /// No SetAction here, so whatever animation was last played keeps going.
    /// </summary>
    public void SetOK()
    {
        SetSprite(Type.Ok);
        SetBalloonSize(new Vector2(0.28f, 0.17f));
        SetFeelPosition(new Vector2(0.05f, 0.05f));
    }

    /// <summary>
    /// Plays the clip named "FeelDuny".
    /// </summary>
    public void SetImpassable()
    {
        SetSprite(Type.Impassable);
        SetFeelPosition(new Vector2(0.02f, 0.02f));
        SetAction(Feels.ActionType.Duny);
    }

    public void SetSmile()
    {
        SetSprite(Type.Smile);
        SetFeelPosition(new Vector2(0.02f, 0.02f));
    }

    public void SetBitterSmile()
    {
        SetSprite(Type.BitterSmile);
        SetFeelPosition(new Vector2(0.02f, 0.02f));
    }

    //--------------------------------------
    // バツ
    //--------------------------------------
    public void SetBan()
    {
        SetSprite(Type.X);
        SetFeelPosition(new Vector2(0.02f, 0.02f));
    }

    //-------------------------------
    // リストに追加
    //-------------------------------
    private void AddRendererList(List<SpriteRenderer> list, SpriteRenderer sr)
    {
        // Renderers that are missing are skipped, so a root without a SpriteRenderer is simply
        // left out.
        if (sr != null)
        {
            list.Add(sr);
        }
    }

    //----------------------------------
    // マスクを設定
    //----------------------------------
    public void SetMask(SpriteMaskInteraction mask, MaterialData.Type material_type, int layer)
    {
        // Every collected renderer gets the same mask interaction, layer and material.
        List<SpriteRenderer> list = new List<SpriteRenderer>();
        // マスク適応可能な画像を配列に、自身を登録
        AddRendererList(list, GetComponent<SpriteRenderer>());
        // 子階層も含めて、使用されているパーティクルやスプライトレンダラをすべてリストに登録
        Utils.SetList<SpriteRenderer>(transform, list, true);
        foreach (SpriteRenderer r in list)
        {
            r.maskInteraction = mask;
            r.gameObject.layer = layer;
            MaterialData.SetMaterial(material_type, r);
        }

    }

    //----------------------------------
    // フィールマスク用に設定
    //----------------------------------
    public void FieldMask()
    {
        // Icons become visible only inside a sprite mask and move to the layer named "Field" with
        // the UI material.
        SetMask(SpriteMaskInteraction.VisibleInsideMask, MaterialData.Type.UI, UnityEngine.LayerMask.NameToLayer("Field"));
    }

    //--------------------------------------
    // 収穫
    //--------------------------------------
    public void SetHarvest(Type sprite_type)
    {
        // Unlike SetSprite, this path does not change the type field.
        SetSpriteHarvest(sprite_type);
        SetBalloonSize(new Vector2(0.19f, 0.2f));
        SetFeelPosition(new Vector2(0.04f, 0.05f));
    }


    //--------------------------------------
    // アイコンの種類を設定
    //--------------------------------------
    public void SetSpriteHarvest(Type sprite_type)
    {
        // Any type outside the five cases stays NONE and is passed on as is. That includes Orange,
        // which only SetSpritePuzzleHarvest maps.
        Data.eFoodType food_type = Data.eFoodType.NONE;
        switch (sprite_type)
        {
            case Type.Strawberry:// イチゴ
                food_type = Data.eFoodType.STRAWBERRY;
                break;
            case Type.Banana:    // バナナ
                food_type = Data.eFoodType.BANANA;
                break;
            case Type.Grape:  // ぶどう
                food_type = Data.eFoodType.GRAPE;
                break;
            case Type.Fish:      // おさかな
                food_type = Data.eFoodType.FISH;
                break;
            case Type.Mushroom:   // キノコ
                food_type = Data.eFoodType.MUSHROOM;
                break;
        }
        ren_feel.sprite = SpriteCommon.GetFoodUI(food_type);
    }

    //--------------------------------------
    // ドリンク
    //--------------------------------------
    public void SetDrink(Type drink_type)
    {
        SetBalloonSize(new Vector2(0.19f, 0.2f));
        SetFeelPosition(new Vector2(0.05f, 0.04f));

        // Turned on here and never turned off in this class, so a balloon reused after a drink
        // keeps its sub-icon.
        sub_ren_feel.gameObject.SetActive(true);

        // Cream drinks put the contents lower: y 0.05 instead of 0.07.
        bool is_cream = (drink_type == Type.DrinkVanilla || drink_type == Type.DrinkChocolate);
        // Non-drink types stay None and still reach both sprite lookups.
        Data.DrinkType data_drink_type = Data.DrinkType.None;
        switch (drink_type)
        {
            case Type.DrinkCoke:
                data_drink_type = Data.DrinkType.Coke;
                break;
            case Type.DrinkGinger:
                data_drink_type = Data.DrinkType.Ginger;
                break;
            case Type.DrinkGrape:
                data_drink_type = Data.DrinkType.Grape;
                break;
            case Type.DrinkBanana:
                data_drink_type = Data.DrinkType.Banana;
                break;
            case Type.DrinkVanilla:
                data_drink_type = Data.DrinkType.Vanilla;
                break;
            case Type.DrinkChocolate:
                data_drink_type = Data.DrinkType.Chocolate;
                break;
        }

        // The cup goes on the main icon and the contents on the sub-icon layer above it.
        ren_feel.sprite = SpriteCommon.GetDrinkCup(data_drink_type);
        sub_ren_feel.sprite = SpriteCommon.GetDrinkContents(data_drink_type);
        
        if (!is_cream)
        {
            Utils.SetPosition(sub_ren_feel.transform, new Vector2(0.01f, 0.07f));
        }
        else
        {
            Utils.SetPosition(sub_ren_feel.transform, new Vector2(0.01f, 0.05f));
        }
    }

    //--------------------------------------
    // パズル用 収穫
    //--------------------------------------
    public void SetPuzzleHarvest(Type sprite_type)
    {
        SetSpritePuzzleHarvest(sprite_type);
        SetBalloonSize(new Vector2(0.19f, 0.2f));
        SetFeelPosition(new Vector2(0.04f, 0.05f));
    }


    public void SetSpritePuzzleHarvest(Type sprite_type)
    {
        // Unmapped types stay IGNORE; Orange is handled here, unlike in SetSpriteHarvest.
        Panel.eType panel_type = Panel.eType.IGNORE;
        switch (sprite_type)
        {
            case Type.Strawberry:// イチゴ
                panel_type = Panel.eType.STRAWBERRY;
                break;
            case Type.Banana:    // バナナ
                panel_type = Panel.eType.BANANA;
                break;
            case Type.Grape:  // ぶどう
                panel_type = Panel.eType.GRAPE;
                break;
            case Type.Fish:      // おさかな
                panel_type = Panel.eType.FISH;
                break;
            case Type.Mushroom:   // キノコ
                panel_type = Panel.eType.MUSHROOM;
                break;
            case Type.Orange:   // ミカン
                panel_type = Panel.eType.ORANGE;
                break;
        }
        ren_feel.sprite = SpriteCommon.GetPuzzleFeel(panel_type);
    }

    //--------------------------------------
    //　オーダーインレイヤーを設定
    //--------------------------------------
    public void SetOrderInLayer(int base_order_in_layer)
    {
        // For a base of 10, the balloon draws at 10, the icon at 11 and the sub-icon at 12, so the
        // contents draw over the cup and the cup over the balloon.
        ren_balloon.sortingOrder = base_order_in_layer;
        ren_feel.sortingOrder = base_order_in_layer + 1;
        sub_ren_feel.sortingOrder = base_order_in_layer + 2;
    }
}
