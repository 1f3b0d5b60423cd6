/*
 * Runs the world map screen: Post builds five area markers and a villa marker from the outside
 * territory's background. Each marker shows one of several looks: under development, locked,
 * dimmed with a pending-unlock lock, or open. The dog icon is then placed at the current area or
 * at the villa. ChangeMap handles a marker tap in one of three ways: it loads an open area or the
 * villa at once, opens an AreaPrompt for a locked area whose missions are done, or shows the
 * missing missions. After a purchase, FixNextArea records the area and pays for it. The dog's
 * departure speech then calls FinishedMessage, which loads the scene stored in reserved_next_scene
 * and reserved_scene_id.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class FieldMap : Field
{
    /// <summary>
    /// Area markers in area order, so buttons[i] belongs to area i; ChangeMap, OpenArea and the dog
    /// placement all index it by area number.
    /// </summary>
    private List<ButtonObject> buttons = new List<ButtonObject>();
    private ButtonObject b_villa;
    private SpriteRenderer icon_dog;

    private static readonly string DefaultAnimation = "MapMarker";
    /// <summary>
    /// Local offsets for the dog icon: entries 0 to 4 are used under area markers by area index,
    /// and entry 5 is used at the villa.
    /// </summary>
    private static readonly Vector2[] DogIconPos =
    {
        new Vector2(0.08f, 0.15f),
        new Vector2(0.25f, 0.13f),
        new Vector2(0.19f, 0f),
        new Vector2(-0.18f, 0.1f),
        new Vector2(0.04f, 0.12f),
        new Vector2(0.13f, 0.12f)
    };

    /// <summary>
    /// Screen-fixed position tied to the villa object; it is registered with FixUI in Post and must
    /// be removed again in SetLoading or Close.
    /// </summary>
    private FixUI.FixPos fix_pos_obj;

    public AreaPrompt area_prompt;
    /// <summary>
    /// Lock overlays per area. An entry is created in Post only for dimmed areas, and OpenArea
    /// clears it again.
    /// </summary>
    private Common.Lock[] lock_area = new Common.Lock[5];
    /// <summary>
    /// Scene and id held between a locked-area tap and the end of the departure speech;
    /// FinishedMessage hands them to SetLoading.
    /// </summary>
    private Loading.Scene reserved_next_scene = Loading.Scene.None;
    private int reserved_scene_id = -1;
    public Common.DevelopmentInfo development_info;

    public override void Init(Manager m)
    {
        SetProperty(m);
        OpenFrame();
        SetTerritory();
        SetCancelTouchEvent(() => UI.CancelControllerButton(UIBottomContents.ControllerType.Map));

        state = State.Open;
        Sound.PlayBgm(type, true);
        ShowNative(type);
    }

    protected override void Post()
    {
        // Every area, marker and dog object is looked up by child name under this background, so
        // the hierarchy must contain area_0 to area_4 and villa.
        GameObject bg = GetTerritory(Territory.Type.FieldOutside).GetBg();
        for (int i = 0; i < 5; i++)
        {
            Transform parent = bg.transform.Find("area_" + i);
            Animator anim = parent.GetComponent<Animator>();
            Utils.Play(anim, "MapArea_" + i, 1f);
            ButtonObject b = parent.Find("marker").GetComponent<ButtonObject>();
            b.Init();
            b.AddCancel(SetDefaultAnimation);
            buttons.Add(b);

            Transform t = parent.Find("dog");
            // Several areas may hold a dog child; the last one found is kept and moved later, at
            // the end of Post.
            if (t != null) icon_dog = t.GetComponent<SpriteRenderer>();

            // Areas 3 and 4 are not playable: they get the development icon, drawn slightly lower,
            // and their marker animation is stopped.
            if (i > 2)
            {
                b.SetMarkSprite(SpriteCommon.GetDevelepmentIcon());
                Vector2 pos = b.mark.transform.localPosition;
                Utils.SetPosition(b.mark.transform, new Vector2(pos.x, pos.y - 0.01f));
                b.Stop();
            }
            else if (data.store_data[i].reg == 0)
            {
                List<Tutorial.MissionSet> not_achieved = Tutorial.GetUnlockAreaMission((Data.AreaData.eArea)i);

                if (not_achieved.Count > 0)
                {
                    // A dimmed marker with a Lock overlay is shown when the area still has
                    // missions to achieve or an unlock is pending; otherwise the marker only gets
                    // a lock icon.
                    if (Tutorial.IsAreaAchievement((Data.AreaData.eArea)i).Count > 0 || UI.IsPendingUnlock(Common.Lock.Types.Area, i))
                    {
                        b.SetMarkSprite(null);
                        SpriteRenderer sprite = b.transform.Find("contents/inner").GetComponent<SpriteRenderer>();
                        sprite.color = Utils.Alpha(sprite.color, 0.5f);
                        b.SetButtonColor(new Color(1f, 1f, 1f, 0.6f));
                        lock_area[i] = new Common.Lock(b.transform, new Vector2(0.04f, 0.05f), Common.Lock.Types.Area);
                        // Changing this lock (Deny, Unlock) is only possible when this branch ran
                        // for the area.
                        lock_area[i].FieldMask(100);
                    }
                    else
                    {
                        b.SetMarkSprite(SpriteCommon.GetLockIcon());
                    }
                }
                else
                {
                    b.SetMarkSprite(SpriteCommon.GetLockIcon());
                }
            }
        }
        Transform trans = bg.transform.Find("villa");
        b_villa = trans.Find("marker").GetComponent<ButtonObject>();
        b_villa.Init();
        if (data.villa_data.reg == 0)
        {
            b_villa.SetMarkSprite(SpriteCommon.GetLockIcon());
        }

        fix_pos_obj = new FixUI.FixPos(0f, -1f, trans.gameObject, UI.GetUICamera());
        FixUI.AddFixPos(fix_pos_obj);
        // The villa's fixed-position object starts hidden.
        fix_pos_obj.obj.SetActive(false);


        // In the villa the dog sits at the villa marker using DogIconPos[5]; otherwise it moves
        // under the current area's marker. For example, area 2 places it at (0.19, 0).
        if (m.scene_type == Manager.SceneType.Villa)
        {
            icon_dog.transform.SetParent(trans);
            Utils.SetPosition(icon_dog.transform, DogIconPos[5]);
        }
        else
        {
            icon_dog.transform.SetParent(buttons[(int)area].transform.parent);
            Utils.SetPosition(icon_dog.transform, DogIconPos[(int)area]);
        }
    }


    private void Update()
    {
        FieldUpdate();
    }

    /// <summary>
    /// Resets marker animations after a cancel; only buttons whose id is at most 2 are restarted,
    /// so the stopped development markers stay still.
    /// </summary>
    public void SetDefaultAnimation()
    {
        foreach (ButtonObject b in buttons)
        {
            if (b.id <= 2)
            {
                b.Stop();
                b.SetAnimation(DefaultAnimation, 1f, 0f);
            }
        }
    }

    /// <summary>
    /// Example: tapping store area 1 with store_data[1].reg == 1 sets next_scene to Wagon with id
    /// 1, so touches are ignored and loading starts. A closed area with no missions left only
    /// reserves the scene; loading waits for the prompt.
    /// </summary>
    public void ChangeMap(Manager.SceneType scene_type, Data.AreaData.eArea area, int wagon_id)
    {
        Loading.Scene next_scene = Loading.Scene.None;
        int scene_id = -1;

        if (scene_type == Manager.SceneType.Store)
        {
            if ((int)area <= 2)
            {
                if (data.store_data[(int)area].reg == 1)
                {
                    next_scene = Loading.Scene.Wagon;
                    scene_id = (int)area;
                }
                else
                {
                    List<Tutorial.MissionSet> not_achieved = Tutorial.IsAreaAchievement(area);
                    if (not_achieved.Count == 0)
                    {
                        reserved_next_scene = Loading.Scene.Wagon;
                        reserved_scene_id = (int)area;
                        area_prompt = new AreaPrompt(this, this.transform.parent, area);
                    }
                    else
                    {
                        // The lock shakes off the tap, and a mission panel lists what is missing.
                        lock_area[(int)area].Deny();
                        UIMission mission = UIMission.Condition(m, not_achieved, transform);
                        if (mission != null) mission.SetPosition(area);
                    }
                }
            }
            else
            {
                reserved_next_scene = Loading.Scene.Wagon;
                reserved_scene_id = 1;
                development_info = new Common.DevelopmentInfo(Camera.main.transform, data.lang);
            }
        }
        else if (scene_type == Manager.SceneType.Villa)
        {
            if (data.villa_data.reg == 1)
            {
                next_scene = Loading.Scene.Villa;
            }
            else
            {
                // A closed villa only logs a message; next_scene stays None, so nothing loads.
                Utils.Log("解放条件を表示する");
            }
        }
        if (next_scene != Loading.Scene.None)
        {
            // Touch input is switched off before loading so that no second tap can start another
            // transition.
            m.tm.SetMode(TouchManager.Ignore);
            SetLoading(next_scene, scene_id);
        }
    }

    /// <summary>
    /// Saves first so the new scene reads the latest data. FixUI must drop the villa object before
    /// the UI is finished, and loading begins after sound settings are reset.
    /// </summary>
    private void SetLoading(Loading.Scene next_scene, int scene_id)
    {
        data.Save();
        Sound.SetBgmNormal();
        Sound.PlayBgm(Sound.BgmType.Loading, false);
        FixUI.RemoveFixPos(fix_pos_obj);
        UI.Finished();
        Sound.ResetSetting();
        Loading.Next(next_scene, scene_id, -1f);
    }

    public override void Close(bool immediate = false)
    {
        // Removes every object this screen created outside its own hierarchy, then disables
        // markers and returns the music to the current area's track.
        if (development_info != null) development_info.Remove();
        FixUI.RemoveFixPos(fix_pos_obj);
        if (area_prompt != null)
        {
            area_prompt.Close();
            area_prompt = null;
        }
        foreach (ButtonObject b in buttons)
        {
            b.SetEnabled(false);
        }
        Sound.PlayBgm(m.area, true);
        base.Close(immediate);
    }


    /// <summary>
    /// Called when the prompt's purchase is confirmed. It needs area_prompt and reserved_scene_id
    /// from ChangeMap. Buttons and price are disabled so the purchase cannot repeat. For example,
    /// 500 coins and a price of 300 leave 200. Loading waits for the speech to end.
    /// </summary>
    public void FixNextArea()
    {
        UI._disabledUIBottomContents();
        area_prompt.ok_b.SetEnabled(false);
        area_prompt.cancel_b.SetEnabled(false);
        area_prompt.price_obj.SetActive(false);

        // When the dog's departure speech ends, FinishedMessage runs and starts loading the
        // reserved scene.
        area_prompt.character.SetDepartureSpeech(FinishedMessage);
        area_prompt.character.SetSpeechOpposite(-0.15f);
        area_prompt.character.SetSpeechMask(LayerMask.NameToLayer("UI"));

        Data.AreaData.eArea area = (Data.AreaData.eArea)reserved_scene_id;
        data.SetStoreReg(area, 1);
        int consumption = Price.BuyNextArea(area);
        data.SetCoinCount(data.coin - consumption);
        UI.AddCoinUI(-consumption);
        data.Save();
    }

    public void CancelNextArea()
    {
        if (area_prompt != null)
        {
            area_prompt.Close();
            area_prompt = null;
        }
    }

    public void FinishedMessage(Speech speech)
    {
        SetLoading(reserved_next_scene, reserved_scene_id);
    }

    /// <summary>
    /// Turns a dimmed marker back to a plain locked marker: it drops the Lock overlay and restores
    /// full alpha and colour. Calling it needs a lock_area entry for the area.
    /// </summary>
    public void OpenArea(Data.AreaData.eArea area)
    {
        lock_area[(int)area].Unlock();
        lock_area[(int)area] = null;

        ButtonObject b = buttons[(int)area];
        b.SetMarkSprite(SpriteCommon.GetLockIcon());
        SpriteRenderer sprite = b.transform.Find("contents/inner").GetComponent<SpriteRenderer>();
        sprite.color = Utils.Alpha(sprite.color, 1f);
        b.DefaultButtonColor();
    }

    public class AreaPrompt
    {
        public GameObject root;
        public GameObject price_obj;
        public ButtonObject ok_b;
        public ButtonObject cancel_b;
        public Character character;

        /// <summary>
        /// Builds the unlock prompt from the FieldMapPlus prefab: it shows the price, the main
        /// worker dog in its clothes, the area artwork and a wagon preview. OK is disabled and the
        /// price turns red when the price is more than the coins held; for example, a price of 300
        /// with 200 coins.
        /// </summary>
        public AreaPrompt(Field field, Transform parent, Data.AreaData.eArea area)
        {
            GameObject obj = (GameObject)Resources.Load("Prefab/Field/FieldMapPlus");
            root = Object.Instantiate<GameObject>(obj, parent, false);
            root.name = obj.name;
            ok_b = SetButton(root.transform, "ok_button");
            cancel_b = SetButton(root.transform, "close_button");

            int price = Price.BuyNextArea(area);

            price_obj = root.transform.Find("price").gameObject;
            CustomText text = price_obj.transform.Find("text").GetComponent<CustomText>();
            text.Init();
            text.SetText("" + price);

            if (price > field.data.coin)
            {
                text.SetColor(Color.red);
                ButtonDisabled(ok_b, 0.4f, false);
            }
            else
            {
                ButtonEnabled(ok_b);
            }

            Clothes.Set clothes = field.data.worker[field.data.main_id].clothes;
            Common.CharacterArea ca = new Common.CharacterArea(Common.CharacterArea.Type.Popup, field.m, root.transform, Character.Type.Dog, field.data.main_id, clothes, CharacterUI.UIType.Status);
            ca.SetPosition(new Vector2(0.39f, -0.23f));
            character = ca.character;

            Transform t = root.transform.Find("area");
            // Only area_1 to area_4 exist in the prompt; the matching one plays and the rest are
            // hidden, so area 0 shows none of them.
            for (int i = 1; i < 5; i++)
            {
                Animator anim = t.Find("area_" + i).GetComponent<Animator>();
                if ((int)area == i)
                {
                    Utils.Play(anim, "MapArea_" + i, 1f, 0f);
                }
                else
                {
                    anim.gameObject.SetActive(false);
                }
            }

            SpriteRenderer area_mark = t.Find("mark").GetComponent<SpriteRenderer>();
            area_mark.sprite = SpriteCommon.GetAreaIcon(area);


            obj = PrefabData.GetUIWagon();
            Furniture dummy = Object.Instantiate<GameObject>(obj, t, false).GetComponent<Furniture>();
            dummy.name = obj.name;
            Utils.SetPosition(dummy.transform, new Vector2(-0.04f, 0.27f));
            // The x scale of -1 mirrors the wagon preview.
            dummy.transform.localScale = new Vector3(-1f, 1f, 1f);
            dummy.Init(field, Furniture.Type.None, 0);
            dummy.SetSortList();
            dummy.SetRegion(true);
            dummy.SetRegionEnabled(false);
            dummy.FieldMask(MaterialData.Type.None);

            // The shadow is drawn at 10000 and the wagon body at 10001, so the body is always
            // drawn above its shadow and above lower UI layers.
            dummy.shadows[0].SetOrderInLayer(10000);
            dummy.sort_targets[0].SetOrderInLayer(10001);

            SpriteRenderer body = dummy.transform.Find("body").GetComponent<SpriteRenderer>();
            body.sprite = SpriteCommon.GetUIWagon(area);
        }

        private ButtonObject SetButton(Transform t, string name)
        {
            ButtonObject b = t.Find(name).GetComponent<ButtonObject>();
            b.Init();
            ButtonEnabled(b);
            return b;
        }

        /// <summary>
        /// Safe to call twice: root is nulled after it is destroyed.
        /// </summary>
        public void Close()
        {
            if (root != null)
            {
                Object.Destroy(root);
                root = null;
            }
        }
    }
}
