/*
 * Plays the one-time opening: Init dresses the main dog in empty clothes, fixes it facing down and
 * untouchable, and Post sends it into the background territory. After CompletedOpen, Update runs a
 * chain of timers on one shared clock. After 0.5 s the dog gets a hat and a halo. After another
 * 0.5 s it speaks, and after 2 s it walks out. After 3 s more, Depart marks the opening as seen
 * and loads Wagon scene 0. Each limit goes back to -1 once it fires.
 */
using UnityEngine;

public class FieldOpening : Field
{
    public static FieldOpening instance = null;
    private GameObject halo;
    private float opening_elapsed_time = 0;
    /// <summary>
    /// A limit of -1 means that step is not armed; all start unarmed until CompletedOpen arms the
    /// first one.
    /// </summary>
    private float CookedHatLimit = -1;
    private float SpeechLimit = -1;
    private float GoOutLimit = -1;
    private float FinishedLimit = -1;

    public override void Init(Manager m)
    {
        instance = this;

        // data must be set before base.Init, because the clothes entry for main_id has to exist
        // when the field sets up its characters.
        data = m.data;
        // IDは変わらないので着せ替えは無意味だが衣装データだけは必要なので入れておく
        data.SetClothes(data.main_id, new Clothes.Set());

        base.Init(m);

        main_dog.touch.SetEnabled(false);
        main_dog.SetManager(this);
        main_dog.FieldCookingMask();
        main_dog.SetDir(Entity.Dir.Down);
        main_dog.SetState(Character.State.Stay);
        main_dog.SetPose(CharacterParts.Pose.Stay_1);
        main_dog.SetExpireTime(-1f);
        main_dog.SetGraphics();

        Sound.PlayBgm(Sound.BgmType.Field_0, true);
        Sound.SetBgmNormal();

        Post();
        Sound.PlaySe(Sound.SeType.FieldOpen);
    }

    protected override void Post()
    {
        main_dog.SetTerritory(GetDefaultTerritory());
        main_dog.SetPurposePos(Target.Purpose.AnonymousEnter, Route.SpecificID.None);
    }

    public override Territory GetDefaultTerritory()
    {
        return GetTerritory(Territory.Type.Background);
    }

    protected override void CompletedOpen(bool first_time)
    {
        // The clock is reset here, so time that passed while the field was opening does not count
        // toward the first 0.5 s step.
        opening_elapsed_time = 0f;
        CookedHatLimit = 0.5f;
    }


    private void Update()
    {
        FieldUpdate();


        opening_elapsed_time += Time.deltaTime;

        // The else-if chain fires at most one step per frame. Each step resets the clock and arms
        // the next one, so delays are relative: 0.5 s, 0.5 s, 2 s, 3 s.
        if (CookedHatLimit > 0 && opening_elapsed_time >= CookedHatLimit)
        {
            opening_elapsed_time = 0;
            CookedHatLimit = -1;

            SetCookedHat();
            SpeechLimit = 0.5f;
        }
        else if (SpeechLimit > 0 && opening_elapsed_time >= SpeechLimit)
        {
            opening_elapsed_time = 0;
            SpeechLimit = -1;

            main_dog.SetDepartureSpeech(null);
            GoOutLimit = 2f;
        }
        else if (GoOutLimit > 0 && opening_elapsed_time >= GoOutLimit)
        {
            opening_elapsed_time = 0;
            GoOutLimit = -1;

            main_dog.SetPurpose(Target.Purpose.AnonymousExit, Route.SpecificID.None, false);
            FinishedLimit = 3f;

            // The halo is removed as the dog starts to leave.
            Destroy(halo);
        }
        else if (FinishedLimit > 0 && opening_elapsed_time >= FinishedLimit)
        {
            opening_elapsed_time = 0;
            FinishedLimit = -1;

            Depart();
        }
    }

    private void SetCookedHat()
    {
        halo = Utils.Load("Prefab/Common/halo", main_dog.transform);
        Utils.SetPosition(halo.transform, new Vector2(0f, 0.26f));
        for (int i = 0; i < 2; i++)
        {
            SpriteRenderer sr = halo.transform.Find("halo_" + (i + 1)).GetComponent<SpriteRenderer>();
            // The two halo sprites get orders 2002 and 2003 on the Field layer and show only
            // inside masks.
            sr.sortingOrder = 2002 + i;
            sr.gameObject.layer = LayerMask.NameToLayer("Field");
            sr.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
        }

        main_dog.AddClothesHead(0);
        main_dog.FieldCookingMask();
        main_dog.SetPose(CharacterParts.Pose.Stay_3);
        main_dog.SetGraphics();
        Sound.PlaySe(Sound.SeType.Plus);
        // The hat (head item 0) is saved right away, so it stays on the dog even if the opening is
        // cut short.
        data.SetClothesHead(main_dog.id, 0);
        data.Save();

    }

    private void Depart()
    {
        // The opening-seen flag is saved before the scene changes.
        data.SetOpening();
        data.Save();

        Close();
        Sound.PlayBgm(Sound.BgmType.Loading, false);
        Sound.ResetSetting();

        Loading.Next(Loading.Scene.Wagon, 0, 0.3f);
    }

}
