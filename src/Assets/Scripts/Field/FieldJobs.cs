/*
 * Runs the staff-assignment screen, where worker dogs are dragged between five area panels and a
 * reserve room, and where new workers are hired for coins or by in-app purchase. Post builds one
 * TerritoryUnit per area from scene children, spawns a CharacterJobs dog for each idle worker
 * already listed at a registered store, and then takes sorted roster snapshots. Leave, Enter and
 * Add keep the working lists (save_parttimers, save_sub_parttimers) in step with what is on
 * screen, colour outlines against each area's capacity, and light the fix button whenever a roster
 * no longer matches its snapshot. FixParttimer writes those lists to data and re-snapshots; Close
 * saves and restores the area music. Both hiring paths end in _fixAddParttimer, and the static
 * instance set in Init lets SetdogSubRoom and IsPurchaseField reach the open screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;

public class FieldJobs : Field
{
    /// <summary>
    /// Display bundle for one area: its Territory, the bg and mark renderers that receive outline
    /// materials, the warning object made by SetOverIcon, and four member-slot icons under
    /// member_root. The reserve room's unit fills only territory, so code touching the renderers
    /// must skip sub_unit, as SetOutline does.
    /// </summary>
    public class TerritoryUnit
    {
        public Territory    territory;
        public SpriteRenderer   sr;
        public SpriteRenderer   mark;
        public GameObject   over;
        public Transform    member_root;
        public SpriteRenderer[]   members = new SpriteRenderer[4];
    }

    /// <summary>
    /// Sorted list of worker ids as last committed for one roster; Add compares it position by
    /// position with the ids on screen.
    /// </summary>
    public class Original
    {
        public List<int>    visit_parttimer = new List<int>();
    }

    ButtonObject    fix_button;
    ButtonObject    plus_button;
    ButtonObject    main_changer_button;
    ButtonObject    purchase_button;
    public FieldJobsPlus   jobs_plus;
    public FieldMainChange main_change;
    public FieldJobsPurchase    jobs_purchase;

    /// <summary>
    /// Candidate ids offered for coin hiring; built by GetDogsList in Post, copied into
    /// FieldJobsPlus, and shrunk only after a coin hire.
    /// </summary>
    List<int> unused;

    List<TerritoryUnit>     territory_units = new List<TerritoryUnit>();
    /// <summary>
    /// Unit currently highlighted while a dog is dragged; Enter resets the previous highlight
    /// before it moves to another area.
    /// </summary>
    TerritoryUnit           enter_unit;
    /// <summary>
    /// Reserve-room unit, which has no capacity limit in SetOutline and no member icons.
    /// </summary>
    TerritoryUnit           sub_unit;
    /// <summary>
    /// Busy icon on the fix button; SetFixButton creates it while any area holds more characters
    /// than its max and removes it otherwise.
    /// </summary>
    GameObject              busy;
    /// <summary>
    /// Indexed by area value; rebuilt by SetOriginal after load and after every commit, and
    /// extended by _fixAddParttimer so a hire alone does not count as an edit.
    /// </summary>
    Original[]              originals = new Original[(int)Data.AreaData.eArea.MAX];
    /// <summary>
    /// Working roster per area, kept sorted after every change and written back by
    /// data.SaveParttimer.
    /// </summary>
    List<int>[]             save_parttimers = new List<int>[(int)Data.AreaData.eArea.MAX];
    /// <summary>
    /// Dogs hired into the area whose scene is open; Close spawns a live store dog for each whose
    /// id the store's visit list holds.
    /// </summary>
    List<CharacterJobs>     add_parttimers = new List<CharacterJobs>();
    /// <summary>
    /// Live store dogs spawned by FixParttimer; Close resets the action of any left with state NONE
    /// and no purpose.
    /// </summary>
    List<Character>         newcomers = new List<Character>();
    Original                sub_original;
    /// <summary>
    /// Working roster of the reserve room; on commit SetWorkPlaceNone sets place NONE for each id
    /// in it.
    /// </summary>
    List<int>               save_sub_parttimers = new List<int>();
    Purchaser pur;
    /// <summary>
    /// Local offset of the busy icon inside the fix button.
    /// </summary>
    static readonly Vector2 BusyPos = new Vector2(0.05f, 0.03f);
    /// <summary>
    /// Offset in an area's own space; SetOverIcon converts it into the outside territory's space.
    /// </summary>
    static readonly Vector2 OverPos = new Vector2(0.33f, -0.06f);
    /// <summary>
    /// Background colour of the fix button while it cannot be pressed.
    /// </summary>
    static readonly Color   FixButtonIgnoreColor = new Color(0.98f, 0.77f, 0.2f);
    /// <summary>
    /// Set in Init; the static members read it, so they need Init to have run.
    /// </summary>
    static FieldJobs    instance;

    public GameObject   sub_new_mark;
    static UnityAction wx;
    /// <summary>
    /// Routes cancel touches to the jobs controller, plays this field's music at the small level,
    /// hands the field to the manager's purchaser (later used by PushedPurchase) and starts the
    /// reserve-room slide animations.
    /// </summary>
    public override void Init(Manager m)
    {
        base.Init(m);
        instance = this;

        // キャンセル操作
        SetCancelTouchEvent(() =>
        {
            UI.CancelControllerButton( UIBottomContents.ControllerType.Jobs );
        });

        main_dog.FieldCookingMask();
        // bgm
        Sound.PlayBgm( this.type, loop:true );
        Sound.SetBgmSmall();

        pur = m.purchaser;
        pur.Set( this );
        
        Animation animation = transform.Find( "ReserveRoom" ).GetComponent<Animation>();
        Animation animation_front = transform.Find( "ReserveRoomFront" ).GetComponent<Animation>();
        Utils.Play( animation, "MoveRoomBack", 1 );
        Utils.Play( animation_front, "MoveRoomFront", 1 );

    }

    /// <summary>
    /// Builds the screen in a fixed order: units must exist before member icons and SetMemberRoot
    /// use them, and snapshots are taken only after the already-listed dogs are spawned, so the
    /// first comparison in Add matches the loaded state.
    /// </summary>
    protected override void Post()
    {
        main_dog.SetTerritory( GetDefaultTerritory() );
        main_dog.SetGraphics();
        Utils.SetPosition( main_dog.transform, main_dog.GetTerritory().transform.localPosition );
        // In the villa scene the main dog carries wine, as dogs on holiday do in AddParttime.
        if( m.scene_type == Manager.SceneType.Villa )
        {
            var item = main_dog.AddItem( Item.Type.Wine );
            item.FieldCookingMask();
        }
        // Areas are children named Area_0 to Area_4; the loop index is both the list index and the
        // eArea value, and the rest of the class casts freely between the two.
        for ( int i = 0; i < 5; i++ )
        {
            Territory territory = transform.Find( "Area_" + i ).GetComponent<Territory>();
            Transform bg = territory.transform.Find( "Bg" );
            TerritoryUnit territory_unit = new TerritoryUnit();
            territory_unit.sr = bg.transform.Find( "bg" ).GetComponent<SpriteRenderer>();
            territory_unit.mark = bg.transform.Find( "mark" ).GetComponent<SpriteRenderer>();
            territory_unit.territory = territory;
            territory_unit.member_root = bg.transform.Find( "members" );
            for ( int j = 0; j < territory_unit.members.Length; j++ )
            {
                territory_unit.members[ j ] = territory_unit.member_root.Find( "member_" + j ).GetComponent<SpriteRenderer>();
            }
            territory_units.Add( territory_unit );
            // Areas 3 and 4 always get the development overlay whatever their registration; areas
            // 0 to 2 get a wagon when registered and a lock otherwise.
            if ( i > 2 )
            {
                SetAreaDisabled( (Data.AreaData.eArea)i, territory, true );
            }
            else if ( this.data.store_data[ i ].reg == 1 )
            {
                SetUIWagon( (Data.AreaData.eArea)i, territory );
            }
            else
            {
                SetAreaDisabled( (Data.AreaData.eArea)i, territory, false );
            }
            // Each area's map child plays its own clip, named MapArea_ plus the index.
            Animator anim = territory.GetBg().transform.Find ("map").GetComponent<Animator>();
            Utils.Play( anim, "MapArea_" + i );
        }
        
        {
            Territory territory = transform.Find( "ReserveRoom" ).GetComponent<Territory>();
            Transform bg = territory.transform.Find( "Bg" );
            TerritoryUnit territory_unit = new TerritoryUnit();
            territory_unit.territory = territory;
            this.sub_unit = territory_unit;
        }

        // 派遣メンバー更新
        for ( int i = 0; i < this.data.store_data.Length; i++ )
        {
            this.save_parttimers[ i ] = new List<int>();
            if ( this.data.store_data[ i ].reg == 1 )
            {
                for ( int j = 0; j < this.data.store_data[ i ].visit_parttimer.Count; j++ )
                {
                    int id = this.data.store_data[ i ].visit_parttimer[ j ];
                    if ( (Data.ePlace)this.data.worker[ id ].place == Data.ePlace.NONE )
                    {
                        this.AddParttime( this.data.store_data[i].visit_parttimer[j], (Data.AreaData.eArea)i );
                        this.save_parttimers[ i ].Add( id );
                        // The slot index is the worker's position in visit_parttimer, not in the
                        // working list.
                        this.SetMemberIcon( (Data.AreaData.eArea)i, j, true );
                    }
                }
            }
            SetMemberRoot( (Data.AreaData.eArea)i );
        }

        SetOriginal();
        SetSubOriginal ();

        main_changer_button                         = transform.Find( "main_change_button" ).GetComponent<ButtonObject>();
        main_changer_button.Init();
        plus_button                                 = transform.Find( "plus_button" ).GetComponent<ButtonObject>();
        plus_button.Init();

        purchase_button                             = transform.Find( "plus_purchase_button" ).GetComponent<ButtonObject>();
        purchase_button.Init();

        fix_button                                  = transform.Find( "Background/Bg/fix_button" ).GetComponent<ButtonObject>();
        fix_button.Init();

        // SetFixEnabled(false) also refreshes the other buttons, so the three calls after it force
        // them off until CompletedOpen decides their state.
        SetFixEnabled( false );
        Field.ButtonDisabled(plus_button, false);
        Field.ButtonDisabled(main_changer_button, false);
        Field.ButtonDisabled(purchase_button, false);

        // Built once here; later coin hires remove ids from it directly.
        unused = GetDogsList();

        {
            // Both office pieces are placed on the outside territory with the same flags as the
            // area wagons.
            Furniture furniture = transform.Find( "office_table" ).GetComponent<Furniture>();
            base.SetFurniture( furniture, false, true, GetTerritory( Territory.Type.FieldOutside ), true );
        }
        {
            Furniture furniture = transform.Find( "office_white_board" ).GetComponent<Furniture>();
            base.SetFurniture( furniture, false, true, GetTerritory( Territory.Type.FieldOutside ), true );
        }

        // Grants the jobs missions that the loaded rosters already qualify for.
        AdjustAchievement();
    }

    /// <summary>
    /// The main-change button opens only when at least one worker exists; plus and purchase follow
    /// the fix button's collider state through CanCtrlButtonEnabled.
    /// </summary>
    protected override void CompletedOpen(bool first_time)
    {
        if ( ParttimeManager.GetAllWorkerCount() > 0 )
        {
            Field.ButtonEnabled( main_changer_button );
        }
        SetCtrlButtonEnabled( CanCtrlButtonEnabled(), plus_button );
        SetCtrlButtonEnabled( CanCtrlButtonEnabled(), purchase_button );
        SetNewMark( purchase_button );
    }

    public override Territory GetDefaultTerritory()
    {
        return GetTerritory(Territory.Type.FieldOutside);
    }

    /// <summary>
    /// 開くAchievementを調整
    /// </summary>
    void AdjustAchievement()
    {
        // Counts workers listed at registered stores only. Example: stores holding 2 and 4 give 6,
        // so both the one-worker and the six-worker missions are set.
        int parttimer = 0;
        for ( int i = 0; i < this.data.store_data.Length; i++ )
        {
            if ( 1 == this.data.store_data[ i ].reg )
            {
                parttimer += this.data.store_data[ i ].visit_parttimer.Count;
            }
        }

        if ( 1 <= parttimer )
        {
            Tutorial.SetMissionAchieved( Data.MissionData.CategoryType.Jobs, (int)Data.MissionData.idJobs.ardisia );
        }

        if ( 6 <= parttimer )
        {
            Tutorial.SetMissionAchieved( Data.MissionData.CategoryType.Jobs, (int)Data.MissionData.idJobs.citrus );
        }
    }

    /// <summary>
    /// Instantiates the wagon prefab under the area's background, registers it as furniture of that
    /// territory, picks the body sprite by area, and moves it to x 0.6 while keeping its y.
    /// </summary>
    void SetUIWagon( Data.AreaData.eArea area, Territory territory )
    {
        Transform bg = territory.GetBg().transform;
        GameObject  origin = PrefabData.GetUIWagon();
        Furniture wagon = GameObject.Instantiate( origin, bg, false ).GetComponent<Furniture>();
        wagon.name = origin.name;
        base.SetFurniture( wagon, false, true, territory, true );
        SpriteRenderer body = wagon.transform.Find( "body" ).GetComponent<SpriteRenderer>();
        body.sprite = SpriteCommon.GetUIWagon( area );
        Utils.SetPosition( wagon.transform, new Vector2( 0.6f, wagon.transform.localPosition.y ) );
    }

    /// <summary>
    /// Overlays the ignore prefab on the area: the development icon is nudged down by 0.01,
    /// otherwise a lock icon is used. Both renderers go on the Field layer and are added to the
    /// territory's backgrounds before the territory is marked disabled.
    /// </summary>
    void SetAreaDisabled( Data.AreaData.eArea area, Territory territory, bool development )
    {
        GameObject  origin = Resources.Load( "Prefab/UI/ui_jobs_ignore" ) as GameObject;
        GameObject  instance = GameObject.Instantiate( origin, territory.GetBg().transform, false );
        SpriteRenderer icon = instance.transform.Find( "icon" ).GetComponent<SpriteRenderer>();
        instance.name = origin.name;
        if ( development )
        {
            icon.sprite = SpriteCommon.GetDevelepmentIcon();
            Vector2 current = icon.transform.localPosition;
            Utils.SetPosition( icon.transform, new Vector2( current.x, current.y - 0.01f ) );
        }
        else
        {
            icon.sprite = SpriteCommon.GetLockIcon();
        }
        instance.gameObject.layer = LayerMask.NameToLayer( "Field" );
        icon.gameObject.layer = LayerMask.NameToLayer( "Field" );
        territory.AddBg( instance.GetComponent<SpriteRenderer>() );
        territory.AddBg( icon );
        territory.SetDisabledTerritory();
    }

    /// <summary>
    /// Closes any open child panel, turns all buttons off, then settles store dogs, flags and the
    /// reserve room before saving and returning to the area music.
    /// </summary>
    public override void Close(bool immediate = false)
    {
        if( jobs_plus != null )
        {
            jobs_plus.Close(false);
        }
        if( main_change != null )
        {
            main_change.Close(false);
        }
        if (jobs_purchase != null)
        {
            jobs_purchase.Close(false);
        }
        fix_button.SetEnabled(false);
        main_changer_button.SetEnabled(false);
        purchase_button.SetEnabled(false);
        Field.ButtonDisabled(main_changer_button, false);
        Field.ButtonDisabled(plus_button, false);
        Field.ButtonDisabled(purchase_button, false);
        // Store data of the area the manager is in, used only by the Store branch below.
        Data.StoreData  store_data = this.data.store_data[ (int)this.m.area ];
        // 変更を破棄
        if ( this.m.scene_type == Manager.SceneType.Store )
        {
            for( int j = 0; j < this.add_parttimers.Count; j++ )
            {
                if ( store_data.visit_parttimer.FindIndex( (a) =>
                    {
                        return a == this.add_parttimers[ j ].id;
                    } ) != -1 )
                {
                    AddCurrentParttimer( this.add_parttimers[ j ].id );
                }
            }
        }

        // 準備フラグを解除
        for ( int i = 0; i < this.data.store_data.Length; i++ )
        {
            for ( int j = 0; j < this.data.store_data[ i ].visit_parttimer.Count; j++ )
            {
                this.data.SetPreparing( this.data.store_data[ i ].visit_parttimer[ j ], false );
            }
        }
        
        // Only newcomers with worker state NONE and no purpose get their parttimer action reset.
        for ( int i = 0; i < this.newcomers.Count; i++ )
        {
            // 状態が無しの場合
            if ( this.data.worker[ this.newcomers[ i ].id ].state == ParttimeManager.eState.NONE
                && this.newcomers[ i ].GetPurpose() == Target.Purpose.None )
            {
                this.newcomers[ i ].ResetParttimerAction( this.newcomers[ i ].id );
            }
        }

        {
            // The reserve room and its front are hidden, and the purchase new mark is destroyed if
            // present.
            RemoveSubRoom();

            if ( null != sub_new_mark )
            {
                Destroy( sub_new_mark.gameObject );
                sub_new_mark = null;
            }
        }

        // Saved before base.Close so flag and place changes made above persist.
        data.Save();

        Sound.SetBgmNormal();
        Sound.PlayBgm(m.area, loop:true );
        base.Close(immediate);
    }

    /// <summary>
    /// Spawns a live dog in the store scene through the manager, dresses it from the worker's saved
    /// clothes and sends it to the wagon. It adds 100 motivation, sets level and working when the
    /// level is still -1, and marks the worker preparing, at WORK_AREA, in state NONE. The dog is
    /// appended to m.dogs and returned so FixParttimer can track it.
    /// </summary>
    Character AddCurrentParttimer( int id )
    {
        Character   instance = m._addCharacter( Character.Type.Dog, id, Target.Purpose.CateringArrive );
        instance.AddClothesHead( data.worker[ id ].clothes.head );
        instance.AddClothesTops( data.worker[ id ].clothes.tops );
        instance.AddClothesBottoms( data.worker[ id ].clothes.bottoms );
        instance.SetPurpose( Target.Purpose.Wagon, Route.SpecificID.None, false);

        this.data.AddCharacterMotivation( instance.id, 100 );
        if ( this.data.worker[ id ].level == -1 )
        {
            this.data.SetLevelAndWorking( id );
        }
        this.data.SetPreparing( instance.id, true );
        this.data.SetWorkPlace( instance.id, Data.ePlace.WORK_AREA );
        this.data.SetState( instance.id, ParttimeManager.eState.NONE );

        m.dogs.Add(instance);
        return instance;
    }

    /// <summary>
    /// Hides every non-null sort object of the reserve-room territory, then the room and its front
    /// piece.
    /// </summary>
    void RemoveSubRoom()
    {
        GameObject  room = transform.Find( "ReserveRoom" ).gameObject;
        GameObject  room_front = transform.Find( "ReserveRoomFront" ).gameObject;
        // リザーブルーム
        if ( room != null )
        {
            Territory territory = room.GetComponent<Territory>();
            for ( int i = 0; i < territory.sort_object.Count; i++ )
            {
                if ( territory.sort_object[ i ] != null )
                {
                    territory.sort_object[ i ].gameObject.SetActive( false );
                }
            }
            room.gameObject.SetActive( false );
        }

        if ( room_front != null )
        {
            room_front.gameObject.SetActive( false );
        }
    }
    
    /// <summary>
    /// FieldUpdate runs every frame; the busy icon is refreshed only while the field is Running.
    /// </summary>
    void Update()
    {
        FieldUpdate();
        if ( this.state == State.Running )
        {
            SetFixButton();
        }
    }

    /// <summary>
    /// Copies each store's visit list and sorts it, so Add can compare it position by position with
    /// a sorted list of ids on screen.
    /// </summary>
    void SetOriginal()
    {
        for ( int i = 0; i < this.data.store_data.Length; i++ )
        {
            this.originals[ i ] = new Original();
            for ( int j = 0; j < this.data.store_data[ i ].visit_parttimer.Count; j++ )
            {
                this.originals[ i ].visit_parttimer.Add( this.data.store_data[ i ].visit_parttimer[ j ] );
            }
            this.originals[ i ].visit_parttimer.Sort();
        }
    }

    /// <summary>
    /// Snapshot of the reserve room: every hired worker (level not -1) whose place is NONE, with
    /// the worker index used as the id.
    /// </summary>
    void SetSubOriginal()
    {
        this.sub_original = new Original();
        for ( int i = 0; i < this.data.worker.Count; i++ )
        {
            if ( (Data.ePlace)this.data.worker[ i ].place == Data.ePlace.NONE
                && this.data.worker[ i ].level != -1 )
            {
                this.sub_original.visit_parttimer.Add( i );
            }
        }
        this.sub_original.visit_parttimer.Sort();
    }

    /// <summary>
    /// With no busy icon, the first area over its max creates one; with one shown, it is removed
    /// only when no area is over. Example: max 3 and 4 characters in an area keeps the icon.
    /// </summary>
    void SetFixButton()
    {
        if ( this.busy == null )
        {
            for ( int i = 0; i < this.territory_units.Count; i++ )
            {
                if ( this.territory_units[ i ].territory.characters.Count > this.data.GetParttimerMax( (Data.AreaData.eArea)i ) )
                {
                    SetBusyIcon();
                    return;
                }
            }
        }
        else
        {
            for ( int i = 0; i < this.territory_units.Count; i++ )
            {
                if ( this.territory_units[ i ].territory.characters.Count > this.data.GetParttimerMax( (Data.AreaData.eArea)i ) )
                {
                    return;
                }
            }
            ReleaseBusyIcon();
        }
    }

    /// <summary>
    /// Spawns a draggable dog for worker id. eArea.NONE puts it in the reserve room; any other area
    /// finds the territory named Area_ plus the area number. It is placed at GetSafetyPoint(10),
    /// dressed from saved clothes, and carries wine when the worker is at or going to the villa or
    /// is in the villa visit list.
    /// </summary>
    void AddParttime( int id, Data.AreaData.eArea area )
    {
        CharacterJobs instance = CharacterJobs.CreateJobs( this, Character.Type.Dog, id );

        Territory   territory  = null;
        if ( area == Data.AreaData.eArea.NONE )
        {
            territory = this.sub_unit.territory;
        }
        else
        { 
            territory = this.territories.Find( (Territory a) =>
                { return a.name.Equals( "Area_" + (int)area ); } );
            
        }
        instance.SetTerritory( territory );
        Utils.SetPosition( instance.transform, instance.GetSafetyPoint( 10 ) );
        Clothes.Set clothes = data.worker[ id ].clothes;
        instance.AddClothesHead( clothes.head );
        instance.AddClothesTops( clothes.tops );
        instance.AddClothesBottoms( clothes.bottoms );
        instance.FieldCookingMask();
        
        if (    data.worker[id].state == ParttimeManager.eState.GO_VILLA 
            ||  data.worker[id].state == ParttimeManager.eState.VILLA
            ||  data.villa_data.visit_list.FindIndex( (int a) => { return a == id; } ) != -1 )
        {
            Item item = instance.AddItem( Item.Type.Wine );
            item.FieldCookingMask();
        }
        instance.SetGraphics();
        this.dogs.Add( instance );
    }

    // 外枠色(真ん中のFieldJobsのみ)
    bool SetOutline( TerritoryUnit unit, int member, MaterialData.Type safe_material_type )
    {
        if ( unit == this.sub_unit )
        {
            return true;
        }

        if ( unit != null && unit != this.sub_unit ) {
            // 超えているか
            if ( unit.territory.characters.Count + member > this.data.GetParttimerMax( GetArea( unit.territory.id ) ) )
            {
                MaterialData.SetMaterial( MaterialData.Type.UIOutlineRed, unit.sr );
                MaterialData.SetMaterial( MaterialData.Type.UIOutlineRed, unit.mark );
                return false;
            }
            else
            {
                MaterialData.SetMaterial( safe_material_type, unit.sr );
                MaterialData.SetMaterial( safe_material_type, unit.mark );
                return true;
            }
        }
        // Reached only when unit is null.
        return false;
    }

    /// <summary>
    /// Removes the dog from the working roster of the territory it left and keeps the list sorted.
    /// For an area, the count is re-tested with -1 and the over-capacity warning is removed once it
    /// fits.
    /// </summary>
    public void Leave( Territory territory, Character character )
    {
        if ( territory == this.sub_unit.territory )
        {
            this.save_sub_parttimers.Remove( character.id );
            this.save_sub_parttimers.Sort();
        }
        else
        {
            TerritoryUnit unit = this.territory_units.Find( (TerritoryUnit a) =>
                { return a.territory.id == territory.id; }
                );

            if ( unit != null )
            {
                if( SetOutline(unit, -1, MaterialData.Type.UI) )
                {
                    RemoveOverIcon( unit );
                }
                int i = this.territory_units.IndexOf( unit );
                this.save_parttimers[ i ].Remove( character.id );
                this.save_parttimers[ i ].Sort();
            }
        }
    }

    /// <summary>
    /// Picks the drop target under a dragged dog. The reserve room wins when the dog fits there and
    /// overlaps no furniture. Otherwise the first registered area that passes the same tests is
    /// highlighted with +1 and any other highlighted unit is reset. With no match the highlight is
    /// cleared.
    /// </summary>
    public void Enter( Character character )
    {
        if ( this.sub_unit.territory.IsAvailable( character, character.Corner() )
            && this.sub_unit.territory.OverlapFurniture( character.GetRegionCorner() ) == null )
        {
            enter_unit = sub_unit;
        }
        else
        {
            for ( int i = 0; i < this.territory_units.Count; i++ )
            {
                if ( this.data.store_data[ i ].reg == 1 )
                {
                    if ( this.territory_units[ i ].territory.IsAvailable( character, character.Corner() ) )
                    {
                        if ( this.territory_units[i].territory.OverlapFurniture( character.GetRegionCorner() ) == null )
                        {
                            if ( this.enter_unit != null && this.enter_unit != this.territory_units[ i ] )
                            {
                                SetOutline( this.enter_unit, 0, MaterialData.Type.UI );
                            }
                            this.enter_unit = this.territory_units[ i ];
                            SetOutline( this.territory_units[ i ], 1, MaterialData.Type.UIOutline );
                            return;
                        }
                    }
                }
            }
            if ( this.enter_unit != null )
            {
                SetOutline( this.enter_unit, 0, MaterialData.Type.UI );
                this.enter_unit = null;
            }
        }
    }

    /// <summary>
    /// Handles a drop. The reserve room uses index -1 and the sub lists; otherwise a registered
    /// area with the same territory id takes the dog. With no match the dog goes back to
    /// prev_territory at a safe point and stops.
    /// </summary>
    public void Add( Territory territory, CharacterJobs character )
    {
        int index = 0;
        TerritoryUnit territory_unit = null;
        if ( territory == this.sub_unit.territory )
        {
            territory_unit = this.sub_unit;
            index = -1;
            this.save_sub_parttimers.Add( character.id );
            this.save_sub_parttimers.Sort();
        }

        // The territory_unit check skips this search once the reserve room matched.
        for ( int i = 0; i < this.territory_units.Count && territory_unit == null;i++ )
        {
            if ( this.data.store_data[ i ].reg == 1 )
            {
                if ( this.territory_units[ i ].territory.id == territory.id )
                {
                    territory_unit = this.territory_units[ i ];
                    index = i;
                    this.save_parttimers[ i ].Add( character.id );
                    this.save_parttimers[ i ].Sort();
                }
            }
        }

        if ( territory_unit != null )
        {
            // Over capacity shows the warning; within capacity all member icons are redrawn and
            // then marked with the pending differences.
            if ( !SetOutline( territory_unit, 0, MaterialData.Type.UI ) )
            {
                SetOverIcon( territory_unit );
            }
            else
            {
                FixMemberIcon();
                DiffMemberIcon();
            }

            Original    original = null;
            if ( index == -1 )
            {
                original = this.sub_original;
            }
            else
            {
                original = this.originals[ index ];
            }

            // The ids now on the dropped territory are compared with its snapshot. Example:
            // snapshot [2,5] and ids [7,5] sort to [5,7]; 5 differs from 2, so fix is enabled.
            // Only this one territory is compared.
            List<int> parttimer_list = new List<int>();
            for ( int j = 0; j < territory.characters.Count; j++ )
            {
                    parttimer_list.Add( territory.characters[ j ].id );
            }

            // A differing count alone means a change, and the lists are not walked.
            if ( parttimer_list.Count != original.visit_parttimer.Count )
            {
                SetFixEnabled( true );
                return;
            }

            SetFixEnabled( false );
            parttimer_list.Sort();
            for ( int j = 0; j < original.visit_parttimer.Count; j++ )
            {
                if ( parttimer_list[ j ] != original.visit_parttimer[ j ] )
                {
                    SetFixEnabled( true );
                    return;
                }
            }
            SetFixEnabled( false );

        }
        else
        {
            character.SetTerritory( character.prev_territory );
            Utils.SetPosition( character.transform, character.GetSafetyPoint( 10 ) );
            character.SetState( Character.State.Stay );
            character.target.Clear();
        }
    }

    // 調整ボタンが押せる状態かどうか
    void SetFixEnabled( bool enabled )
    {
        if ( enabled )
        {
            fix_button.SetButtonColor( Color.white );
            fix_button.SetMarkColor( Color.white );
            fix_button.SetBgColor( Color.white );
            fix_button.SetEnabled( true );
        }
        else
        {
            fix_button.SetButtonColor( new Color( 1.0f, 1.0f, 1.0f, 0.32f ) );
            fix_button.SetMarkColor( new Color( 1.0f, 1.0f, 1.0f, 0.0f ) );
            fix_button.SetBgColor( FieldJobs.FixButtonIgnoreColor );
            fix_button.SetEnabled( false );
        }

        // The other buttons are enabled exactly when the fix button's BoxCollider2D is off, as
        // CanCtrlButtonEnabled reads it.
        bool can_enabled = CanCtrlButtonEnabled();
        SetCtrlButtonEnabled( can_enabled, plus_button );
        SetCtrlButtonEnabled( can_enabled, main_changer_button );
        SetCtrlButtonEnabled( can_enabled, purchase_button );
    }

    public void SetCtrlButtonEnabled( bool enabled, ButtonObject button )
    {
        if ( enabled )
        {
            Field.ButtonEnabled( button );
        }
        else
        {
            Field.ButtonDisabled( button );
        }
    }

    /// <summary>
    /// True when the fix button's collider is disabled.
    /// </summary>
    public bool CanCtrlButtonEnabled()
    {
        BoxCollider2D box_collider2d = this.fix_button.GetComponent<BoxCollider2D>();
        return !box_collider2d.enabled;
    }

    /// <summary>
    /// 空きが無い場合、FIXのボタンが押せない
    /// </summary>
    /// <returns></returns>
    public bool _CanCtrlButtonEnabled()
    {
        int capacity = 0;
        int visitor = 0;
        for ( int i = 0; i < this.data.store_data.Length; i++ )
        {
            if ( this.data.store_data[ i ].reg == 1 )
            {
                visitor += this.data.store_data[ i ].visit_parttimer.Count;
                capacity += this.data.GetParttimerMax( (Data.AreaData.eArea)i );
            }
        }

        if ( visitor >= capacity )
        {
            return false;
        }

        BoxCollider2D box_collider2d = this.fix_button.GetComponent<BoxCollider2D>();
        return !box_collider2d.enabled;
    }

    /// <summary>
    /// Follows this component's own enabled flag rather than the fix button.
    /// </summary>
    public void SetChangeEnabled()
    {
        SetCtrlButtonEnabled( this.enabled, this.main_changer_button );
    }

    public void SetPlusEnabled()
    {
        SetCtrlButtonEnabled( CanCtrlButtonEnabled(), plus_button );
    }

    public void SetPurchaseEnabled()
    {
        SetCtrlButtonEnabled( CanCtrlButtonEnabled(), purchase_button );
    }
    /// <summary>
    /// Created once under the fix button at BusyPos, drawn one sorting order above it on the Field
    /// layer, and masked.
    /// </summary>
    void SetBusyIcon()
    {
        if ( busy == null )
        {
            GameObject  origin = PrefabData.GetBusy();
            this.busy = GameObject.Instantiate( PrefabData.GetBusy(), fix_button.transform, false );
            this.busy.name = origin.name;
            Utils.SetPosition( this.busy.transform, FieldJobs.BusyPos );
            this.busy.GetComponent<SpriteRenderer>().sortingOrder
                = ( fix_button.GetOrderInLayer() + 1 );
            this.busy.layer = LayerMask.NameToLayer( "Field" );
            SetMask( this.busy );
        }
    }

    void ReleaseBusyIcon()
    {
        if ( this.busy != null )
        {
            Destroy( this.busy );
            this.busy = null;
        }
    }

    /// <summary>
    /// Collects the object's own renderer plus those Utils.SetList gathers from its transform, and
    /// makes each visible only inside a sprite mask.
    /// </summary>
    void SetMask( GameObject obj )
    {
        List<SpriteRenderer> mask_objects = new List<SpriteRenderer>();

        SpriteRenderer sprite_renderer = obj.GetComponent<SpriteRenderer>();
        if ( sprite_renderer != null )
        {
            mask_objects.Add( sprite_renderer );
        }

        Utils.SetList<SpriteRenderer>( obj.transform, mask_objects );

        foreach ( var mask_obj in mask_objects )
        {
            mask_obj.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
        }
    }

    /// <summary>
    /// Created once per unit under the outside territory's background; OverPos is taken into world
    /// space through the area's transform and back into the parent's local space.
    /// </summary>
    void SetOverIcon( TerritoryUnit unit )
    {
        if ( unit.over == null )
        {
            GameObject  origin = PrefabData.GetOverText();
            Transform   parent = GetTerritory( Territory.Type.FieldOutside ).GetBg().transform;
            unit.over = GameObject.Instantiate( origin, parent, false );
            unit.over.name = origin.name;
            Vector2     local_pos = unit.territory.transform.TransformPoint( OverPos );
            Utils.SetPosition( unit.over.transform, parent.InverseTransformPoint( local_pos ) );
            SetMask( unit.over );
        }
    }

    void RemoveOverIcon( TerritoryUnit unit )
    {
        if ( unit.over != null )
        {
            Destroy( unit.over );
            unit.over = null;
        }
    }

    /// <summary>
    /// Takes the first GetCandicateMax ids of Character.ParttimerIdList, skips the main dog, then
    /// drops ids whose worker level is above 0. Example: a limit of 7 with the main id among them
    /// leaves at most 6.
    /// </summary>
    List<int> GetDogsList()
    {
        List<int>   list = new List<int>();
        for ( int i = 0; i < GetCandicateMax(); i++ )
        {
            int check = Character.ParttimerIdList[ i ];
            if ( check == this.data.main_id )
            {
                continue;
            }
            list.Add( check );
        }

        // 他のバイトに登録されていいる人を削除
        for ( int i = 0; i < this.data.worker.Count; i++ )
        {
            if ( this.data.worker[ i ].level > 0 )
            {
                // Remove uses the worker index i as the id.
                list.Remove( i );
            }
        }
        return list;
    }

    /// <summary>
    /// The candidate limit is 10 when store 2 is registered and 7 otherwise.
    /// </summary>
    public int GetCandicateMax()
    {
        int num = 0;
        if ( 1 == this.data.store_data[ 2 ].reg )
        {
            num = 10;
        }
        else
        {
            num = 7;
        }
        return num;
    }

    public bool PushedAddParttimer()
    {
        this.jobs_plus = SetJobsPlus();
        Sound.PlaySe( Sound.SeType.Door );
        // Passes a copy, so changes made by the panel do not alter unused.
        this.jobs_plus.Init( this.m, new List<int>( this.unused ), this );
        return true;
    }

    /// <summary>
    /// Commits the edited rosters; it returns false and changes nothing while any area is over its
    /// max.
    /// </summary>
    public bool FixParttimer()
    {
        {
            for ( int i = 0; i < this.territory_units.Count; i++ )
            {
                if ( this.territory_units[ i ].territory.characters.Count > this.data.GetParttimerMax( (Data.AreaData.eArea)i ) )
                {
                    return false;
                }
            }
        }
        // In a Store scene the open area's live dogs are made to match its working roster: missing
        // ids are spawned and kept as newcomers.
        if ( this.m.scene_type == Manager.SceneType.Store )
        {
            Data.StoreData  store_data = this.data.store_data[ (int)this.m.area ];
            List<int>   parttimers = this.save_parttimers[ (int)this.m.area ];

            // 追加メンバー
            for ( int i = 0; i < parttimers.Count; i++ )
            {
                if ( store_data.visit_parttimer.FindIndex( (a) =>
                    {
                        return a == parttimers[ i ];
                    } ) == -1 )
                {
                    Character c = AddCurrentParttimer( parttimers[i] );
                    this.newcomers.Add( c );
                }
            }

            // 削除
            for ( int i = this.m.dogs.Count - 1; i >= 0; i-- )
            {
                if ( parttimers.FindIndex( (a) =>
                    {
                        return a == m.dogs[i].id;
                    } ) == -1 )
                {
                    this.newcomers.Remove( this.m.dogs[ i ] );
                    this.m.RemoveCharacter( this.m.dogs[ i ].id );
                }
            }
        }

        // Writes the rosters, marks reserve workers as placed nowhere, runs the visit and kitchen
        // comparison, then saves.
        this.data.SaveParttimer( this.save_parttimers );
        SetWorkPlaceNone();
        
        ParttimeManager.ComparisonVisitAndKitchen();

        this.data.Save();
        SetFixEnabled( false );
        // Re-snapshots so later drops are compared with the committed state, then shows the
        // delivery speech and redraws the icons.
        SetOriginal();
        SetSubOriginal();
        this.main_dog.SetDesignedSpeech( Speech.TextPattern.DELIVERY, -1.0f );
        FixMemberIcon();
        return true;
    }

    /// <summary>
    /// Each reserve-room worker is set to place NONE in data.
    /// </summary>
    void SetWorkPlaceNone()
    {
        for ( int i = 0; i < this.save_sub_parttimers.Count; i++ )
        {
            data.SetWorkPlace( this.save_sub_parttimers[ i ], Data.ePlace.NONE );
        }
    }

    /// <summary>
    /// The panel is instantiated as a sibling under the same parent and keeps the prefab's name.
    /// </summary>
    FieldJobsPlus SetJobsPlus()
    {
        GameObject  origin = (GameObject)Resources.Load( "Prefab/Field/FieldJobsPlus" );
        FieldJobsPlus jobs_plus = Instantiate( origin, transform.parent, false ).GetComponent<FieldJobsPlus>();
        jobs_plus.name = origin.name;
        return jobs_plus;
    }

    /// <summary>
    /// Closes and forgets the coin-hire panel and restores the plus button with Convex.
    /// </summary>
    public void CancelJobsPlus()
    {
        if ( this.jobs_plus != null )
        {
            this.jobs_plus.Close();
            this.jobs_plus = null;
            this.plus_button.Convex();
        }
    }

    /// <summary>
    /// Coin path: hires the dog shown in the open coin panel and charges for it.
    /// </summary>
    public void FixAddParttimer()
    {
        CharacterJobsPlus current_dog = this.jobs_plus.current_dog;
        this._fixAddParttimer( current_dog, false );
    }

    /// <summary>
    /// Purchase path: no coins are taken and the purchase panel closes instead.
    /// </summary>
    public void PurchaseAddParttimer( CharacterJobsPlus _jobs )
    {
        CharacterJobsPlus current_dog = _jobs;
        this._fixAddParttimer( current_dog, true );
    }

    /// <summary>
    /// Places a new hire in the first registered area, in eArea order, whose visit count is below
    /// its max. Example: area 0 at 3 of 3 and area 1 at 2 of 3 pick area 1. If no area has room,
    /// the dog goes to the reserve room.
    /// </summary>
    void _fixAddParttimer( CharacterJobsPlus current_dog, bool OnPurchase )
    {
        Data.AreaData.eArea area = Data.AreaData.eArea.NONE;
        for ( int i = 0; i < (int)Data.AreaData.eArea.MAX && area == Data.AreaData.eArea.NONE; i++ )
        {
            if ( this.data.store_data[ i ].reg == 1
                && this.data.store_data[ i ].visit_parttimer.Count < this.data.GetParttimerMax( (Data.AreaData.eArea)i ) )
            {
                area = (Data.AreaData.eArea)i;
                break;
            }
        }

        CharacterJobs   instance = null;
        if ( area != Data.AreaData.eArea.NONE )
        {
            // The dog starts in the AreaAdd_ territory and is given enter and exit purposes so it
            // walks into the area.
            instance = CharacterJobs.CreateJobs( this, Character.Type.Dog, current_dog.id );

            Territory   territory = GetAddTerritory( area );
            instance.SetTerritory( territory );
            instance.SetPurposePos( Target.Purpose.AnonymousEnter, (Route.SpecificID)area );
            instance.SetPurpose( Target.Purpose.AnonymousExit, (Route.SpecificID)area, false );

            instance.FieldCookingMask();
            instance.SetGraphics();
            this.data.SetPreparing( instance.id, true );
            // Added to both the working roster and the snapshot, so the hire does not enable the
            // fix button.
            this.save_parttimers[ (int)area ].Add( instance.id );
            this.save_parttimers[ (int)area ].Sort();
            this.originals[ (int)area ].visit_parttimer.Add( instance.id );
            this.originals[ (int)area ].visit_parttimer.Sort();
            this.data.SetWorkerOrder( instance.id );
            this.data.SetWorkPlace( instance.id, Data.ePlace.WORK_AREA );
            this.data.SetLevelAndWorking( instance.id );
            this.data.AddCharacterCleanliness( instance.id, 100 );
            this.data.AddCharacterHunger( instance.id, 100 );
            this.data.AddCharacterSleepiness( instance.id, 100 );
            this.data.SaveParttimer( this.save_parttimers );

            // The slot index is taken from the store's visit count after SaveParttimer.
            SetMemberIcon( area, this.data.store_data[ (int)area ].visit_parttimer.Count - 1, true );
        }
        else
        {
            // Reserve-room hire: place NONE and full needs, with a smoke effect on the new dog
            // drawn at order 20000 outside the field mask.
            AddParttime( current_dog.id, Data.AreaData.eArea.NONE );
            this.save_sub_parttimers.Add( current_dog.id );
            this.save_sub_parttimers.Sort();
            
            this.data.SetWorkerOrder( current_dog.id );
            this.data.SetWorkPlace( current_dog.id, Data.ePlace.NONE );
            this.data.SetLevelAndWorking( current_dog.id );
            this.data.AddCharacterCleanliness( current_dog.id, 100 );
            this.data.AddCharacterHunger( current_dog.id, 100 );
            this.data.AddCharacterSleepiness( current_dog.id, 100 );
            Character c = Manager.GetCharacter( Character.Type.Dog, current_dog.id );
            Common.Smoke s = Common.Smoke.Create( c.transform, new Vector2( 0.0f, 0.0f ), 1.5f );
            s.SetFieldMask( false );
            s.SetOrderInLayer( 20000 );

            Sound.PlaySe( Sound.SeType.Smoke );
        }

        if ( !OnPurchase )
        {
            // コインの取得
            int     consumption = Price.BuyAddParttimer( this.jobs_plus.current_worker_count );
            data.SetCoinCount( data.coin - consumption );
            UI.AddCoinUI( -consumption );
        }

        this.data.Save();
        
        // 追加ボタン
        bool    can_plus_enabled = CanCtrlButtonEnabled();
        SetCtrlButtonEnabled( can_plus_enabled, this.plus_button );

        if ( instance != null )
        {
            // The greeting speech follows after 3 seconds; hires into this field's own area in a
            // Store scene are tracked for Close.
            StartCoroutine( ShowNote( instance, 3.0f ) );
            if ( this.m.scene_type == Manager.SceneType.Store
                && area == this.area )
            {
                this.add_parttimers.Add( instance );
            }
        }

        if ( OnPurchase )
        {
            jobs_purchase.Close();
        }
        else
        {
            // Only the coin path removes the id from the candidate list.
            this.unused.Remove( current_dog.id );
            CancelJobsPlus();
        }

        // The one-worker mission is always set; the six-worker one counts data workers with level
        // above 0, excluding the main dog.
        Tutorial.SetMissionAchieved( Data.MissionData.CategoryType.Jobs, (int)Data.MissionData.idJobs.ardisia );

        int parttimers = 0;
        for ( int i = 0; i < this.data.worker.Count; i++ )
        {
            if ( this.data.worker[ i ].level > 0 && i != this.data.main_id )
            {
                parttimers+= 1;
            }
        }
        if ( 6 <= parttimers )
        {
            Tutorial.SetMissionAchieved( Data.MissionData.CategoryType.Jobs, (int)Data.MissionData.idJobs.citrus );
        }

    }

    /// <summary>
    /// Waits the given seconds, then starts the dog's greeting speech.
    /// </summary>
    IEnumerator ShowNote( Character dog, float time )
    {
        yield return new WaitForSeconds( time );
        dog.SetGreetingSpeech();
    }

    /// <summary>
    /// Arrival territory of an area, found by the child name AreaAdd_ plus the area number.
    /// </summary>
    Territory GetAddTerritory( Data.AreaData.eArea area )
    {
        return transform.Find( "AreaAdd_" + (int)area ).GetComponent<Territory>();
    }

    /// <summary>
    /// Gives the matching dog on this screen a wine item and redraws it; no dog with that id does
    /// nothing.
    /// </summary>
    public void NotifyStartHoliday( int dog_id )
    {
        Character c = dogs.Find( (Character a) =>
            {
                return a.id == dog_id;
            });
        if ( c != null )
        {
            Item item = c.AddItem( Item.Type.Wine );
            item.FieldCookingMask();
            c.SetGraphics();
        }
    }

    /// <summary>
    /// Removes the wine item from the matching dog and redraws it.
    /// </summary>
    public void NotifyFinishedHoliday( int dog_id )
    {
        Character c = dogs.Find( (Character a) =>
            {
                return a.id == dog_id;
            });
        if ( c != null )
        {
            c.ReleaseItem(Item.Type.Wine);
            c.SetGraphics();
        }
    }

    /// <summary>
    /// In every area roster holding prev_worker, that id is swapped for prev_main, the list is
    /// re-sorted and the rosters are written; data is saved once at the end.
    /// </summary>
    public void SetNewMainDog( Data.AreaData.eArea prev_area, int prev_main, int prev_worker )
    {
        for ( int i = 0; i < (int)Data.AreaData.eArea.MAX; i++ )
        {
            if ( save_parttimers[ i ].Contains( prev_worker ) )
            {
                this.save_parttimers[ i ].Remove( prev_worker );
                this.save_parttimers[ i ].Add( prev_main );
                this.save_parttimers[ i ].Sort();

                this.data.SaveParttimer( this.save_parttimers );
            }
        }
        data.Save();
    }

    /// <summary>
    /// Reassigns the dog's id and dresses it from the new worker's saved clothes.
    /// </summary>
    void SetNewDog( Character dog, int new_id )
    {
        dog.id = new_id;
        dog.AddClothesHead( this.data.worker[new_id].clothes.head );
        dog.AddClothesTops( this.data.worker[new_id].clothes.tops );
        dog.AddClothesBottoms( this.data.worker[new_id].clothes.bottoms );

        dog.SetGraphics();
    }


    /// <summary>
    /// Opens the main-change panel and disables all three control buttons while it is up.
    /// </summary>
    public bool PushedMainChange()
    {
        this.main_change = SetMainChangeField();
        Field.ButtonDisabled(main_changer_button, false);
        Field.ButtonDisabled(plus_button, false);
        Field.ButtonDisabled(purchase_button, false);
        Sound.PlaySe( Sound.SeType.Door );
        main_change.Init( this.m, this );
        return true;
    }
    
    FieldMainChange SetMainChangeField()
    {
        GameObject  origin = (GameObject)Resources.Load( "Prefab/Field/FieldMainChange" );
        FieldMainChange main_change = Instantiate( origin, transform.parent, false ).GetComponent<FieldMainChange>();
        main_change.name = origin.name;
        return main_change;
    }

    /// <summary>
    /// Clears the preparing flag of each dog on this screen.
    /// </summary>
    public void ClearAllPreparing()
    {
        for ( int i = 0; i < this.dogs.Count; i++ )
        {
            int id = this.dogs[ i ].id;
            this.data.SetPreparing( id, false );
        }
    }

    // スタッフルーム登録
    public static void SetdogSubRoom()
    {
        instance.save_sub_parttimers = new List<int>();
        for ( int i = 0; i < instance.data.worker.Count; i++ )
        {
            if ( instance.data.worker[ i ].level != -1
                && (Data.ePlace)instance.data.worker[ i ].place == Data.ePlace.NONE )
            {
                instance.AddParttime( i, Data.AreaData.eArea.NONE );
                instance.save_sub_parttimers.Add( i );
            }
        }
    }

    // ////////
    // 課金
    // ////////
    
    public bool PushedJobsPlusPurchase()
    {
        this.jobs_purchase = SetJobsPlusPurchase();
        Field.ButtonDisabled(main_changer_button, false);
        Field.ButtonDisabled(plus_button, false);
        Field.ButtonDisabled(purchase_button, false);
        Sound.PlaySe( Sound.SeType.Door );
        this.jobs_purchase.Init( this.m, this );

        if ( data.purchase_new == 1 )
        {
            data.SetNewFlag( Data.eNEW_PURCHASE_INDEX.PAGE_PURCHASE_SUB );
            if ( null != sub_new_mark )
            {
                Destroy( sub_new_mark.gameObject );
                sub_new_mark = null;
            }
            UIBottomContents.RemoveNewMark();
            data.Save();
        }
        return true;
    }
    
    FieldJobsPurchase SetJobsPlusPurchase()
    {
        GameObject  origin = (GameObject)Resources.Load( "Prefab/Field/FieldJobsPurchase" );
        FieldJobsPurchase jobs_plus = Instantiate( origin, transform.parent, false ).GetComponent<FieldJobsPurchase>();
        jobs_plus.name = origin.name;
        return jobs_plus;
    }

    /// <summary>
    /// Returns whether a purchase panel was open and closed.
    /// </summary>
    public bool CancelJobsPlusPurchase()
    {
        if ( this.jobs_purchase != null )
        {
            this.jobs_purchase.Close();
            this.jobs_purchase = null;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Ignored while a purchase is already running. Button ids 0, 1 and 2 select a type, and buying
    /// starts only when the matching purchase entry is 0; id 2 checks LESSER_PANDA and buys
    /// RED_PANDA.
    /// </summary>
    public void PushedPurchase( ButtonObject button )
    {
        if( !Purchaser.IsPurchaserActive() )
        {
		if      ( button.id == 0 )
		{
			if ( data.purchase[ (int)Data.PurchaseData.Type.PANDA ] == 0 )
			{
				button.Depression();
				pur.BuyNonConsumable( Purchaser.eTYPE.PANDA );
			}
		}
		else if ( button.id == 1 )
		{
			if ( data.purchase[ (int)Data.PurchaseData.Type.POLAR_BEAR ] == 0 )
			{
				button.Depression();
				pur.BuyNonConsumable( Purchaser.eTYPE.POLAR_BEAR );
			}
		}
		else if ( button.id == 2 )
		{
			if ( data.purchase[ (int)Data.PurchaseData.Type.LESSER_PANDA ] == 0 )
			{
				button.Depression();
				pur.BuyNonConsumable( Purchaser.eTYPE.RED_PANDA );
			}
		}
	}
}

    /// <summary>
    /// 購入でワーカー追加
    /// </summary>
    public void DecideAddWorker( Purchaser.eTYPE type )
    {
        // Acts only while the purchase panel is open; each type maps to a worker id and lays out
        // the member slots of one area.
        if ( this.jobs_purchase != null )
        {
            CharacterJobsPlus candicate = null;
            int id = -1;

            if      ( type == Purchaser.eTYPE.PANDA      ) { id = 10; SetMemberRoot( Data.AreaData.eArea.COUNTRYSIDE ); }
            else if ( type == Purchaser.eTYPE.POLAR_BEAR ) { id = 11; SetMemberRoot( Data.AreaData.eArea.TOWN );        }
            else if ( type == Purchaser.eTYPE.RED_PANDA  ) { id = 12; SetMemberRoot( Data.AreaData.eArea.HARBOR );      }

            // If several candidates share the id the last one wins; with none, null is passed on.
            for ( int i = 0; i < this.jobs_purchase.purchase_chara.Count; i++ )
            {
                if ( this.jobs_purchase.purchase_chara[ i ].id == id )
                {
                    candicate = this.jobs_purchase.purchase_chara[ i ];
                }
            }
            this.PurchaseAddParttimer( candicate );
        }
    }

    /// <summary>
    /// True only while the screen exists and its purchase panel is open.
    /// </summary>
    public static bool IsPurchaseField()
    {
        if ( instance != null
            && instance.jobs_purchase != null )
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Adds the new mark at offset (0.2, 0.15) on the button when the purchase new flag is 1.
    /// </summary>
    public void SetNewMark( ButtonObject button )
    {
        if ( this.data.purchase_new == 1 )
        {
            GameObject  origin = PrefabData.GetNewMark();
            this.sub_new_mark = GameObject.Instantiate( origin, button.transform, false );
            this.sub_new_mark.name = origin.name;
            Vector2 pos = new Vector2( 0.2f, 0.15f );
            Utils.SetPosition( this.sub_new_mark.transform, pos );
        }
    }
    
    /// <summary>
    /// Redraws slots in committed style: lit up to the store's visit count and dimmed up to 4. The
    /// loop stops at the first unregistered area, so later areas are not redrawn.
    /// </summary>
    void FixMemberIcon()
    {
        for ( int i = 0; i < this.save_parttimers.Length && this.data.store_data[ i ].reg == 1; i++ )
        {
            int current = 0;
            for ( ; current < this.data.store_data[ i ].visit_parttimer.Count; current++ )
            {
                this.SetMemberIcon( (Data.AreaData.eArea)i, current, true );
            }
            for ( ; current < 4; current++ )
            {
                this.SetMemberIcon( (Data.AreaData.eArea)i, current, false );
            }
        }
    }

    /// <summary>
    /// Marks pending differences. change_member counts working ids missing from the committed list;
    /// original_member counts committed ids missing from the working list. Added slots get the max
    /// outline, removed ones red. Example: committed [1,2] and working [2] give 0 and 1, so slot 1
    /// is dimmed red.
    /// </summary>
    void DiffMemberIcon()
    {
        for ( int i = 0; i < this.save_parttimers.Length && this.data.store_data[ i ].reg == 1; i++ )
        {
            int change_member = 0;
            for ( int j = 0; j < this.save_parttimers[ i ].Count; j++ )
            {
                if ( this.data.store_data[ i ].visit_parttimer.Contains( this.save_parttimers[ i ][ j ] ) == false )
                {
                    change_member += 1;
                }
            }

            int original_member = 0 ;
            for ( int j = 0; j < this.data.store_data[ i ].visit_parttimer.Count; j++ )
            {
                if ( this.save_parttimers[ i ].Contains( this.data.store_data[ i ].visit_parttimer[ j ] ) == false )
                {
                    original_member += 1;
                }
            }

            for ( int j = this.save_parttimers[ i ].Count - change_member; j < this.save_parttimers[ i ].Count; j++ )
            {
                this.SetMemberIcon( (Data.AreaData.eArea)i, j, true, false );
            }

            for ( int j = ( change_member + this.data.store_data[ i ].visit_parttimer.Count - original_member ); j < this.data.store_data[ i ].visit_parttimer.Count; j++ )
            {
                this.SetMemberIcon( (Data.AreaData.eArea)i, j, false, false );
            }
        }
    }

    /// <summary>
    /// Sprite 1 means filled and 0 empty. Enabling activates the icon; disabling leaves it active.
    /// With fix off, filled slots get the max outline and empty ones red.
    /// </summary>
    void SetMemberIcon( Data.AreaData.eArea area, int index, bool enabled, bool fix = true )
    {
        SpriteRenderer  icon = this.territory_units[ (int)area ].members[ index ];
        icon.sprite = SpriteCommon.GetMemberIcon( enabled ? 1 : 0 );
        if ( enabled )
        {
            icon.gameObject.SetActive( enabled );
            MaterialData.SetMaterial( fix ? MaterialData.Type.UIOutline : MaterialData.Type.UIOutlineMax, icon );
        }
        else
        {
            MaterialData.SetMaterial( fix ? MaterialData.Type.UIOutline : MaterialData.Type.UIOutlineRed, icon );
        }
    }

    /// <summary>
    /// メンバー位置更新
    /// </summary>
    public void SetMemberRoot( Data.AreaData.eArea area )
    {
        if ( this.data.GetParttimerMax( area ) > 3 )
        {
            Utils.SetPosition( this.territory_units[ (int)area ].member_root, new Vector2( 0.25f, territory_units[ (int)area ].member_root.localPosition.y ) );
            this.territory_units[ (int)area ].members[ 3 ].gameObject.SetActive( true );
        }
        else
        {
            Utils.SetPosition( this.territory_units[ (int)area ].member_root, new Vector2( 0.3f, territory_units[ (int)area ].member_root.localPosition.y ) );
        }
    }

    /// <summary>
    /// Territory ids 1 to 5 map to areas in this order; any other id gives NONE.
    /// </summary>
    Data.AreaData.eArea GetArea( int territory_id )
    {
        Data.AreaData.eArea area = Data.AreaData.eArea.NONE;
        switch ( territory_id )
        {
            case 1: area = Data.AreaData.eArea.COUNTRYSIDE; break;
            case 2: area = Data.AreaData.eArea.SPA; break;
            case 3: area = Data.AreaData.eArea.TOWN; break;
            case 4: area = Data.AreaData.eArea.MOUNTAINOUS; break;
            case 5: area = Data.AreaData.eArea.HARBOR; break;
            default: break;
        }
        return area;
    }

    /// <summary>
    /// Always returns false, whether or not the purchase panel is open.
    /// </summary>
    public bool Help( int index )
    {
        if ( this.jobs_purchase != null )
        {
        }
        return false;
    }
}
