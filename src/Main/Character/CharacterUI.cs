/*
 * Builds a Character for on-screen UI use (status, clothes and field views) from worker data, and
 * keeps a status dog's held item and pose in step with what it is doing. CreateUI loads the prefab
 * and fills the data fields, then hands off to InitUI. InitUI sets touch handling by ui_type,
 * finds the dog to watch, dresses the character and applies layer settings. For a status dog,
 * Update polls every frame and SetUIPose(bool) chooses a UIPose from the dog's state, the scene or
 * the field. SetUIPose(UIPose) then applies the matching item and body pose through SetItem.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class CharacterUI : Character
{
    public enum UIType
    {
        None = -1,

        Status,
        Clothes,
        Field,
    }

    public enum UIPose
    {
        None = -1,

        Cooking,
        Flyers,
        Harvest,
        Lunch,
        Catering,
        Sleep,
        Shower,
        Motivation,
        Wine,

        Max,
    }

    // キャラクターの種類
    public UIType ui_type = UIType.None;

    // 今のUI状態
    public UIPose ui_pose = UIPose.None;

    // 犬キャラの情報
    private Character dog;

    /// <summary>
    /// Maps a worker's state, cast to int, to the pose shown for workers other than the main one;
    /// several states share one pose, and a state not listed here falls back to UIPose.None in
    /// SetUIPose(bool).
    /// </summary>
    private static readonly Dictionary<int, UIPose> DogPoses
        = new Dictionary<int, UIPose>()
        {
            { 6, UIPose.Catering },
            { 2, UIPose.Lunch },
            { 3, UIPose.Shower },
            { 1, UIPose.Sleep },
            { 9, UIPose.Cooking },
            { 8, UIPose.Cooking },
            { 11, UIPose.Flyers },
            { 10, UIPose.Flyers },
            { 17, UIPose.Harvest },
            { 18, UIPose.Harvest },
            { 19, UIPose.Harvest },
            { 20, UIPose.Harvest },
            { 21, UIPose.Harvest },
            { 12, UIPose.Harvest },
            { 13, UIPose.Harvest },
            { 14, UIPose.Harvest },
            { 15, UIPose.Harvest },
            { 16, UIPose.Harvest },
            { 22, UIPose.Cooking },
            { 25, UIPose.Lunch},
            {23, UIPose.Wine},
            {24, UIPose.Wine},
            {26, UIPose.Cooking},
            {27, UIPose.Harvest},
            {28, UIPose.Harvest},
            {29, UIPose.Harvest},
            {30, UIPose.Harvest},
            {31, UIPose.Harvest},
            {32, UIPose.Flyers},
            {33, UIPose.Cooking},
        };

    // UIキャラクターの作成
    public static CharacterUI CreateUI(Manager m, Transform _parent, UIType ui_type, Type type, int id)
    {
        // Looks up the worker's saved clothes set and delegates to the overload below, so both
        // entry points dress the character the same way.
        Data.Worker worker_data = m.data.worker[id];

        return CreateUI(m, _parent, ui_type, type, id, worker_data.clothes);
    }

    // キャラクターの作成
    public static CharacterUI CreateUI(Manager m, Transform _parent, UIType ui_type, Type type, int id, Clothes.Set clothes)
    {
        // The prefab is reloaded by path on every call and instantiated under the given parent
        // with its local transform kept (worldPositionStays false).
        GameObject prefab = (GameObject)Resources.Load("Prefab/Character/Character");

        GameObject obj = Instantiate(prefab, _parent, false);
        // Drops the "(Clone)" suffix Unity appends, so the object carries the prefab's plain name.
        obj.name = prefab.name;

        CharacterUI character = obj.AddComponent<CharacterUI>();

        // data, ui_type and id must be set before InitUI, because InitUI branches on ui_type and
        // SetUIPose reads id and m.data.
        character.data = m.data;
        character.ui_type = ui_type;
        character.id = id;

        Data.Worker worker_data = m.data.worker[id];

        character.InitUI(m, type, id, clothes.head, clothes.tops, clothes.bottoms);

        return character;
    }

    private void InitUI(Manager m, Type type, int id, int clothes_head_id, int clothes_tops_id, int clothes_bottoms_id)
    {
        // The Manager is stored first, because SetUIPose, reached later in this method, reads
        // m.data and m.scene_type.
        this.m = m;

        anim = GetComponent<Animation>();

        // The touch, shadow and region children are all looked up under Contents, so this
        // reference must exist before those lookups.
        contents = transform.Find("Contents");

        ClearSpecificOrderList();

        touch = contents.Find("touch").GetComponent<TouchEvent>();

        if (ui_type == UIType.Status)
        {
            Destroy(touch.gameObject);
            touch = null;

            if (type == Type.Dog)
            {
                // For the main worker the dog comes from the manager, with the field's main_dog as
                // a fallback when the manager has none; any other id is looked up as a dog
                // character. If none is found, dog stays null and Update never polls.
                if (m.data.main_id == id)
                {
                    dog = m.main_dog;

                    if (dog == null)
                    {
                        if (UI.GetField() != null)
                        {
                            dog = UI.GetField().main_dog;
                        }
                    }
                }
                else
                {
                    dog = Manager.GetCharacter(Type.Dog, id);
                }
            }
        }
        else if (ui_type == UIType.Clothes)
        {
            // Only the clothes view keeps its touch area; the status and field views destroy it
            // and null the reference.
            touch.ClickUp.AddListener(() => OnTouch(touch));
        }
        else if (ui_type == UIType.Field)
        {
            Destroy(touch.gameObject);
            touch = null;
        }

        SetParts();

        shadow = contents.transform.Find("shadow").GetComponent<SpriteRenderer>();

        // The region child is destroyed in every UI view.
        Destroy(contents.transform.Find("region").gameObject);

        SetType(type, id);

        // The clothes ids come from the caller, either the worker's saved set or the set passed to
        // CreateUI.
        AddClothesHead(clothes_head_id);
        AddClothesTops(clothes_tops_id);
        AddClothesBottoms(clothes_bottoms_id);

        SetMaterial(MaterialData.Type.UI);

        if (type == Type.Dog)
        {
            // 犬の場合はドライヤーを持たせたり、ビーターを持たせたり、散歩に行かせたりする
            if (ui_type == UIType.Field)
            {
                // A field dog keeps the plain standing pose, while other dog views are forced
                // through SetUIPose so an item is attached right away. force is needed because
                // ui_pose may already equal the chosen pose, which would make _setUIPose skip it.
                SetPose(CharacterParts.Pose.Stay_1);
                FieldCustom();
                SetGraphics();
            }
            else
            {
                SetUIPose(true);
                UICustom();
            }
        }
        else
        {
            if (ui_type == UIType.Field)
            {
                FieldCustom();
            }
            else
            {
                UICustom();
            }

            // Non-dog characters always stand with no item, whatever the view.
            SetPose(CharacterParts.Pose.Stay_1);
            SetGraphics();
        }
    }

    /// <summary>
    /// Polls every frame, but _setUIPose skips unchanged poses, so items are rebuilt only when the
    /// chosen pose changes.
    /// </summary>
    private void Update()
    {
        if (dog != null && ui_type == UIType.Status)
        {
            SetUIPose();
        }
    }

    /// <summary>
    /// Puts the sprites on the "UI" layer, visible only inside a sprite mask, with the unlit
    /// character material and the CharacterArea sorting layer. FieldCustom differs only in using
    /// the "Field" layer.
    /// </summary>
    private void UICustom()
    {
        LayerMask _layer = LayerMask.NameToLayer("UI");

        CustomMask(SpriteMaskInteraction.VisibleInsideMask, MaterialData.Type.CharacterNoLighting, _layer);
        CustomSortingLayer(SortingLayer.NameToID("CharacterArea"));
    }

    private void FieldCustom()
    {
        LayerMask _layer = LayerMask.NameToLayer("Field");

        CustomMask(SpriteMaskInteraction.VisibleInsideMask, MaterialData.Type.CharacterNoLighting, _layer);
        CustomSortingLayer(SortingLayer.NameToID("CharacterArea"));
    }

    private void SetItem(Item.Type item_type, CharacterParts.Pose pose)
    {
        // Any held item is released first, so at most one item from this method is held at a time;
        // Item.Type.None just leaves the hands empty.
        ReleaseItem();

        Item item = null;

        if (item_type != Item.Type.None)
        {
            item = AddItem(item_type);
        }

        // The character is always turned to face down and redrawn before the new item gets its UI
        // and sorting-layer settings.
        SetPose(pose);
        SetDir(Dir.Down, contents);
        SetGraphics();
        if (item != null)
        {
            item.SetUI();
            item.SetSortingMask(SortingLayer.NameToID("CharacterArea"));
        }
    }

    private void _setUIPose(bool force, UIPose _ui_pose)
    {
        // Re-applies only when forced or when the pose differs from the stored one, which keeps
        // per-frame polling cheap.
        if (force || (ui_pose != _ui_pose))
        {
            SetUIPose(_ui_pose);
        }
    }

    private void SetUIPose(bool force = false)
    {
        // For the main worker, priority runs in this order: the dog's Lunch, Sleep or Shower
        // state, then main catering, then the villa scene, then the current field type. Dog checks
        // are skipped while dog is null.
        if (id == m.data.main_id)
        {
            if (dog != null && dog.state == State.Lunch)
            {
                _setUIPose(force, UIPose.Lunch);
            }
            else if (dog != null && dog.state == State.Sleep)
            {
                _setUIPose(force, UIPose.Sleep);
            }
            else if (dog != null && dog.state == State.Shower)
            {
                _setUIPose(force, UIPose.Shower);
            }
            else if(Services.IsMainCatering())
            {
                _setUIPose(force, UIPose.Catering);
            }
            else if(m.scene_type == Manager.SceneType.Villa)
            {
                _setUIPose(force, UIPose.Wine);
            }
            else
            {
                Field field = UI.GetField();
                if (field != null)
                {
                    if (field.type == Field.Type.Cooking)
                    {
                        _setUIPose(force, UIPose.Cooking);
                    }
                    else if (field.type == Field.Type.Flyers)
                    {
                        _setUIPose(force, UIPose.Flyers);
                    }
                    else if ((field.type >= Field.Type.HarvestStrawberry) && (field.type <= Field.Type.HarvestMushroom))
                    {
                        _setUIPose(force, UIPose.Harvest);
                    }
                    else
                    {
                        _setUIPose(force, UIPose.None);
                    }
                }
                else
                {
                    _setUIPose(force, UIPose.None);
                }
            }
        }
        else
        {
            // Other workers look up their state in DogPoses. For example, state 17 maps to
            // Harvest, so the character holds a basket.
            if (DogPoses.ContainsKey((int)m.data.worker[id].state))
            {
                _setUIPose(force, DogPoses[(int)m.data.worker[id].state]);
            }
            else
            {
                _setUIPose(force, UIPose.None);
            }
        }
    }

    /// <summary>
    /// Each known pose picks one item and one body pose for SetItem. A value with no branch, such
    /// as Max, changes neither but is still stored in ui_pose below.
    /// </summary>
    public void SetUIPose(UIPose _ui_pose)
    {
        // 犬の場合
        if (_ui_pose == UIPose.Lunch)
        {
            // 弁当を持つ
            SetItem(Item.Type.Catering, CharacterParts.Pose.Lunch_1);
        }
        else if (_ui_pose == UIPose.Cooking)
        {
            // ビーターを持つ
            SetItem(Item.Type.CookingBeater, CharacterParts.Pose.Stay_1);
        }
        else if (_ui_pose == UIPose.Flyers)
        {
            // ビラを持つ
            SetItem(Item.Type.Flyers, CharacterParts.Pose.Stay_1);
        }
        else if (_ui_pose == UIPose.Harvest)
        {
            // かごを持つ
            SetItem(Item.Type.Basket, CharacterParts.Pose.Stay_1);
        }
        else if (_ui_pose == UIPose.Catering)
        {
            SetItem(Item.Type.Telephone, CharacterParts.Pose.Stay_1);
        }
        else if (_ui_pose == UIPose.Sleep)
        {
            SetItem(Item.Type.None, CharacterParts.Pose.Sleep_1);
        }
        else if (_ui_pose == UIPose.Shower)
        {
            SetItem(Item.Type.None, CharacterParts.Pose.Shower_1);
        }
        else if (_ui_pose == UIPose.Motivation)
        {
            // 何も持っていない
            SetItem(Item.Type.None, CharacterParts.Pose.Stay_1);
        }
        else if(_ui_pose == UIPose.Wine)
        {
            SetItem(Item.Type.Wine, CharacterParts.Pose.Stay_1);
        }
        else if (_ui_pose == UIPose.None)
        {
            // いつもの
            SetItem(Item.Type.None, CharacterParts.Pose.Stay_1);
        }

        // Stored after the item change, so the next _setUIPose comparison sees the pose now shown.
        ui_pose = _ui_pose;

        // Re-applies mask and sorting settings after the item change, choosing the field or UI
        // layer by ui_type.
        if (type == Type.Dog)
        {
            if (ui_type == UIType.Field)
            {
                FieldCustom();
            }
            else
            {
                UICustom();
            }
        }
        else
        {
            if (ui_type == UIType.Field)
            {
                FieldCustom();
            }
            else
            {
                UICustom();
            }
        }
    }

    private void OnTouch(TouchEvent touch)
    {
        // The clothes-view touch handler only logs.
        Utils.Log("Touch!");
    }

}
