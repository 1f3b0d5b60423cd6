/*
 * Drives one full-screen field panel: a static Open call replaces any panel still shown,
 * instantiates the prefab for the requested type, initializes it from a Manager, spawns its
 * configured child objects and lights, and switches touch input to the sub mode. Each frame,
 * LateUpdate advances a small state machine (Open, Running, Close, Refresh) that waits on the
 * frame animation, snaps the top and bottom frames to their stored rest positions, and toggles the
 * registered texts. The single open panel is tracked in a static instance so a new Open cleans the
 * previous one first. Closing plays the same open clip in reverse and calls Clean when it stops.
 * Nested helpers group sprite fades (Product, BoxDetail), sale popups (Sales) and layer-based text
 * hiding (TextData).
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class Field : Manager
{
    public Field()
    {
    }

    /// <summary>
    /// Name of the clip on the root Animation that opens the frame; closing and refreshing replay
    /// this same clip backwards.
    /// </summary>
    static readonly string FrameOpenAnim = "FrameOpen";

    public Manager m;

    /// <summary>
    /// Never assigned in this class; when it stays None, Clean skips restoring the touch mode and
    /// removing the fix scale.
    /// </summary>
    public Type  type  = Type.None;
    public State state = State.None;

    Transform frame_top;
    Transform frame_bottom;
    Transform mask;

    /// <summary>
    /// Rest positions and mask scale captured in OpenFrame before the clip plays; AdjustFramePos
    /// snaps back to them once the top frame reaches its rest height.
    /// </summary>
    Vector2 default_frame_pos_top;
    Vector2 default_frame_pos_bottom;
    Vector3 default_mask_scale;

    protected Animation       anim;
    /// <summary>
    /// Speed multiplier for the open clip; closing runs it at -1.5 times this value.
    /// </summary>
    protected float           frame_speed = 1;
    /// <summary>
    /// Reset to true on every Open and cleared after the first CompletedOpen, so subclasses can
    /// tell the first open from one that follows a Refresh.
    /// </summary>
    protected bool            first_time  = true;
    /// <summary>
    /// The panel currently shown; CreateInstance cleans it before building a new one, so at most
    /// one Field is tracked at a time.
    /// </summary>
    private static Field      instance    = null;
    UnityEngine.Events.UnityAction refresh_call = null;
    TouchEvent touch   = null;

    private void Awake()
    {
    }

    /// <summary>
    /// -1 means not seeded yet; the first ShowNative call seeds it with a random start so the first
    /// banner does not always appear after the same number of opens.
    /// </summary>
    static int         show_banner_count = -1;
    static int         ShowBannerLimit = 5;
    static int         ShowBannerLimitLong = 10;
    /// <summary>
    /// Banner Y offsets indexed by (int)type; only the entries from Map (7) to Setting (12) are
    /// nonzero.
    /// </summary>
    static float[]     RecommendBannerY = new float[] {
        0,
        0,
        0,
        0,
        0,
        0,
        0,
        0.71f,
        0.81f,
        0.75f,
        0.72f,
        0.71f,
        0.82f,
        0,
        0,
        0,
        0,
        0,
        0,
        0
    };
    [System.Serializable]
    public class TextData
    {
        /// <summary>
        /// Remembers a text's own layer so it can be restored after it has been parked on the
        /// "Ignore" layer.
        /// </summary>
        [System.Serializable]
        public class Unit
        {
            public CustomText text;
            public int        layer;
            public Unit( CustomText _text )
            {
                text  = _text;
                // Runs before Add moves the text to "Ignore", so the stored layer is always the
                // text's own layer.
                layer = text.gameObject.layer;
            }
        }
        public List<Unit> units   = new List<Unit>();
        public bool       enabled = false;
        public TextData( ){ }
        public void Add( CustomText text )
        {
            Unit unit = new Unit( text );
            // OFF状態で登録された時はレイヤーを変更する
            if( !enabled )
            {
                // Texts registered while the panel is not yet open stay hidden until LateUpdate
                // enables them once the frame has settled.
                text.gameObject.layer = LayerMask.NameToLayer( "Ignore" );
            }
            units.Add( unit );
        }
        public void Remove( CustomText text )
        {
            // Removes every unit that holds this text, so duplicate registrations also go.
            units.RemoveAll( ( a )=>{
                return a.text == text;
            } );
        }
        public void SetEnabled( bool _enabled )
        {
            enabled = _enabled;
            int layer = LayerMask.NameToLayer( "Ignore" );
            foreach( Unit unit in units )
            {
                // Enabled restores each text's saved layer; disabled moves every text to "Ignore",
                // for example while the frame animates shut.
                unit.text.gameObject.layer = enabled ? unit.layer : layer;
            }
        }

    }
    public TextData          text_data   = new TextData();
    [System.Serializable]
    public class LoadObject
    {
        /// <summary>
        /// The enum name becomes the spawned object's name in SetObject.
        /// </summary>
        public enum Type {
            None = 0,
            FieldBg,
            Shadow,
            PriceBoard,
            Drink,

            Max
        }
        public Type      type;
        public GameObject prefab;
        /// <summary>
        /// Child path under the field root where the prefab is instantiated.
        /// </summary>
        public string    path;
        public LoadObject(){ }
    }
    public List<LoadObject>  load_objects = new List<LoadObject>();
    [System.Serializable]
    public class RegistLight
    {
        /// <summary>
        /// Light furniture id and position, spawned by CreateLight in the default territory.
        /// </summary>
        public int     id;
        public Vector2 pos;
        public RegistLight() { }
    }
    public List<RegistLight> regist_light = new List<RegistLight>();

    public static Field Open( Type type, Manager m, float frame_speed = 1 )
    {
        // Parents the panel under the main camera; the overload below takes an explicit parent.
        return _Open( CreateInstance( type, Camera.main.transform, m ), type, m, frame_speed );
    }
    public static Field Open( Type type, Manager m, Transform _parent, float frame_speed = 1 )
    {
        return _Open( CreateInstance( type, _parent, m ), type, m, frame_speed );
    }
    private static Field _Open( Field field, Type type, Manager m, float frame_speed = 1 )
    {
        // The order matters: Init builds the territories, and CreateLight needs the default
        // territory, so it runs after Init and the Post hook.
        field.first_time  = true;
        field.SetFrameSpeed( frame_speed );
        field.Init( m );
        field.Post();
        field.CreateLight();
        // Input goes to the sub mode while the panel is shown; Clean restores the main mode.
        m.tm.SetMode( TouchManager.SubMode );
        field.SetFixUIScale();
        FixUI.Refresh();
        // 開くSE
        Sound.PlaySe( Sound.SeType.FieldOpen );
        instance = field;
        return field;
    }
    virtual protected void SetFixUIScale()
    {
        FixUI.AddFixScale( FixUI.BaseResultion, gameObject );
    }

    private static Field CreateInstance( Type type, Transform _parent, Manager m )
    {
        if( instance != null )
        {
            // Clean destroys the previous panel and resets instance before the new one is made.
            instance.Clean();
        }
        GameObject prefab = null;
        switch( type )
        {
        default:
            prefab = PrefabData.GetField( type );
            break;
        // Cooking and Flyers prefabs depend on the manager's area; every other type is looked up
        // by type alone.
        case Type.Cooking:
            prefab = PrefabData.GetFieldCooking( m.area );
            break;
        case Type.Flyers:
            prefab = PrefabData.GetFieldFlyer( m.area );
            break;
        }

        // false keeps the prefab's local transform rather than its world position under the new
        // parent.
        Field field = Instantiate( prefab, _parent, false ).GetComponent<Field>();
        field.name = prefab.name;
        return field;
    }
    public virtual void Init( Manager m )
    {
        SetProperty( m );
        SetObject();
        // OpenFrame starts the clip and sets state to Open, so LateUpdate begins polling
        // AdjustFramePos on the next frame.
        OpenFrame();
        state = State.Open;
        SetTerritory();
        // main_dog is what IsImpossibleWork and the close-time speech removal act on.
        main_dog = CreateDog( data.main_id );
    }
    protected void SetProperty( Manager m )
    {
        this.m           = m;
        scene_type       = Manager.SceneType.Field;
        data             = m.data;
        area             = m.area;
        tm               = m.tm;
    }
    protected void SetObject()
    {
        foreach( LoadObject load in load_objects )
        {
            // Entries whose path or prefab is missing are skipped without error.
            Transform t = transform.Find( load.path );
            if( null != t && load.prefab != null )
            {
                GameObject gm = Instantiate( load.prefab, t, false );
                gm.name = load.type.ToString();
            }
        }
    }
    protected void SetCancelTouchEvent( UnityEngine.Events.UnityAction action )
    {
        // The cancel target is the "bg_filter" child; its TouchEvent is registered with the touch
        // manager and unregistered in _close.
        touch = transform.Find( "bg_filter" ).GetComponent<TouchEvent>();
        if( touch != null )
        {
            touch.ClickUp.AddListener( action );
            m.tm.RegistScreenTouchEvent( touch );
        }
    }
    public void SetFrameSpeed( float speed )
    {
        frame_speed = speed;
    }
    protected void OpenFrame()
    {
        anim = GetComponent<Animation>();

        frame_top    = transform.Find( "Frame/frame_top" );
        frame_bottom = transform.Find( "Frame/frame_bottom" );
        mask         = transform.Find( "Frame/mask" );

        // Must run before the clip moves the frames, or the rest positions would be taken
        // mid-animation.
        default_frame_pos_top    = frame_top.localPosition;
        default_frame_pos_bottom = frame_bottom.localPosition;
        default_mask_scale       = mask.transform.localScale;

        Utils.Play( anim, FrameOpenAnim, frame_speed );

        AdManager.LoadVideo();        
    }

    protected virtual void Post(){ }

    /// <summary>
    /// Subclasses call this from their own update to refresh draw order through SetOrderInLayer.
    /// </summary>
    protected void FieldUpdate()
    {
        SetOrderInLayer();
    }
    private void LateUpdate()
    {
        if( state == State.Open )
        {
            // The open is treated as done when the top frame reaches its rest height, not when the
            // clip ends; the clip is then frozen at speed 0.
            if( AdjustFramePos() )
            {
                text_data.SetEnabled( true );
                CompletedOpen( first_time );
                first_time = false;
                anim[FrameOpenAnim].speed = 0;
                state = State.Running;
            }
        }
        else if( state == State.Running )
        {
            // Keeps snapping the frames every frame while running, in case anything moves them.
            AdjustFramePos();
        }
        else if( state == State.Close )
        {
            // After the reverse clip stops, the panel destroys itself.
            if( !anim.isPlaying  )
            {
                Clean();
            }
        }
        else if( state == State.Refresh )
        {
            if( !anim.isPlaying  )
            {
                Utils.Play( anim, FrameOpenAnim, frame_speed );
                // The callback runs right after the open clip restarts, so the content swap
                // happens while the frame reopens.
                refresh_call();
                state = State.Open;
            }
        }
    }
    protected virtual void CompletedOpen( bool first_time ){ }

    private bool AdjustFramePos()
    {
        // Both frames are rounded through Utils.Ceil3rd each frame before the comparison.
        Utils.SetPosition( frame_top, Utils.Ceil3rd( frame_top.localPosition ) );
        Utils.SetPosition( frame_bottom, Utils.Ceil3rd( frame_bottom.localPosition ) );
        // Assumes the open clip moves the top frame upward; reaching or passing the rest y counts
        // as settled, and all three parts snap to the captured values.
        if( default_frame_pos_top.y <= frame_top.localPosition.y )
        {
            frame_top.localPosition = Utils.Ceil3rd( default_frame_pos_top );
            frame_bottom.localPosition = Utils.Ceil3rd( default_frame_pos_bottom );
            mask.localScale = default_mask_scale;
            return true;
        }
        return false;
    }
    virtual public void Close( bool immediate = false )
    {
        Sound.PlaySe( Sound.SeType.FieldClose );
        _close( immediate );
    }
    protected void _close( bool immediate = false )
    {
        // Unregisters the cancel touch added by SetCancelTouchEvent, if one was set.
        if( touch != null )
        {
            m.tm.RemoveScreenTouchEvent( touch );
        }
        // Texts are hidden at once so they do not stay visible while the frame shuts.
        text_data.SetEnabled( false );
        foreach( Territory territory in territories )
        {
            territory.ShutdownLightObject();
        }
        if( immediate )
        {
            Clean();
        }
        else
        {
            // The reverse clip starts from the clip's current point, or from the end (1) when
            // normalizedTime reads 0, at 1.5 times the open speed.
            float normalizedTime = anim[FrameOpenAnim].normalizedTime;
            Utils.Play( anim, FrameOpenAnim, -frame_speed * 1.5f, normalizedTime == 0 ? 1 : normalizedTime );
            state = State.Close;
        }
        // 吹き出し削除
        if( main_dog != null ) main_dog.RemoveSpeech();
        foreach( Character dog in dogs )
        {
            dog.RemoveSpeech();
        }
        foreach( Character cus in customers )
        {
            cus.RemoveSpeech();
        }
    }

    virtual protected void Clean()
    {
        instance = null;
        // Destroy takes effect at the end of the frame, so the state and touch-mode updates below
        // still run on this object.
        Destroy( gameObject );
        state = State.None;

        if( type != Type.None )
        {
            // The main touch mode comes back unless a mission panel other than the Condition type
            // is open, which keeps its own input mode.
            if( !UIMission.IsOpen() || UIMission.MissionType() == UIMission.Type.Condition )
            {
                m.tm.SetMode( TouchManager.MainMode );
            }
            FixUI.RemoveFixScale( FixUI.BaseResultion, gameObject );
        }
    }
    /// <summary>
    /// Runs the frame shut at speed -1.5 regardless of frame_speed; LateUpdate then reopens it and
    /// calls the callback.
    /// </summary>
    protected void Refresh( UnityEngine.Events.UnityAction call )
    {
        text_data.SetEnabled( false );
        float normalizedTime = anim[FrameOpenAnim].normalizedTime;
        Utils.Play( anim, FrameOpenAnim, -1.5f, normalizedTime == 0 ? 1 : normalizedTime );
        refresh_call = call;
        state = State.Refresh;
    }

    // バナー広告を表示
    protected void ShowNative( Type type )
    {
        // Nothing is shown until that Lifework tutorial step is achieved.
        if( Tutorial.IsAchieved( Data.MissionData.CategoryType.Lifework, 2 ) )
        {
            // 表示間隔（フィールド移動、個人開拓のみ逆)
            if( show_banner_count == -1 )
            {
                // Random.Range with ints excludes the upper bound, so the seed is 0 to 4.
                show_banner_count = Random.Range( 0, ShowBannerLimit );
            }
            show_banner_count++;
            if( type == Type.Map || type == Type.Setting )
            {
                // Map and Setting use the short limit, doubled when data.purchase[0] is nonzero:
                // seeded with 3, the count reaches 4 and then 5 on the next call, and the banner
                // shows (10 is needed if purchased).
                if( show_banner_count >= ShowBannerLimit * ( data.purchase[0] == 0 ? 1 : 2 ) )
                {
                    Common.SetBannerPixelfarm( transform, new Vector2( -0.63f, RecommendBannerY[(int)type] ), data.lang );
                    show_banner_count = 0;
                    ShowBannerLimitLong = 20;
                }
            }
            else
            {
                // Other types use the long limit, 10 at first and 20 once any banner has shown;
                // the same doubling applies.
                if( show_banner_count >= ShowBannerLimitLong * ( data.purchase[0] == 0 ? 1 : 2 ) )
                {
                    Common.SetBannerPixelfarm( transform, new Vector2( -0.63f, RecommendBannerY[(int)type] ), data.lang );
                    show_banner_count = 0;
                    // Any banner lengthens the long limit to 20, so non-map panels show banners
                    // less often afterwards.
                    ShowBannerLimitLong = 20;
                }
            }
        }
    }

    public bool IsImpossibleWork()
    {
        // お世話できないなら失敗
        if( main_dog != null )
        {
            // Checks the first three status values of the main worker; the first zero picks the
            // refusal speech for that status index.
            for( int i = 0; i < 3; i++ )
            {
                if( data.worker[data.main_id].status[i] == 0 )
                {
                    main_dog.SetRefuseToWorkSpeech( (Data.CharacterData.eStatus)i );
                    main_dog.SetFeeldissatisfied();
                    // Returns false at the first zero status and true otherwise, including when
                    // there is no main dog.
                    return false;
                }
            }
        }
        return true;
    }

    protected FixUI.FixPos SetFixUI( float x, GameObject obj )
    {
        // Registers the object with FixUI using the UI camera; the caller keeps the returned
        // handle.
        FixUI.FixPos fix_pos = new FixUI.FixPos( x, -1, obj, UI.GetUICamera() );
        FixUI.AddFixPos( fix_pos );
        return fix_pos;
    }

    public static void ButtonEnabled( ButtonObject button )
    {
        button.DefaultButtonColor();
        button.DefaultMarkColor();
        button.DefaultBgColor();
        button.SetEnabled( true );
    }
    /// <summary>
    /// Disabled buttons become fully transparent (alpha 0) on button, mark and background.
    /// </summary>
    public static void ButtonDisabled( ButtonObject button, bool initialization = false )
    {
        if( initialization )
        {
            // Init runs before the colors are set, so they are not reset afterwards.
            button.Init();
        }
        button.SetButtonColor( new Color( 1, 1, 1, 0 ) );
        button.SetMarkColor( new Color( 1, 1, 1, 0 ) );
        button.SetBgColor( new Color( 1, 1, 1, 0 ) );
        button.SetEnabled( false );
    }
    public static void ButtonDisabled( ButtonObject button, float alpha, bool initialization = false )
    {
        ButtonDisabled( button, initialization );
        // With initialization the button stays fully transparent; otherwise button and mark take
        // the given alpha while the background stays at 0.
        if( !initialization )
        {
            button.SetButtonColor( new Color( 1, 1, 1, alpha ) );
            button.SetMarkColor( new Color( 1, 1, 1, alpha ) );
        }
    }

    private void CreateLight()
    {
        foreach( RegistLight light in regist_light )
        {
            // Each registered light becomes Light furniture facing down in the default territory.
            Furniture lg = Furniture.Create( this, Furniture.Type.Light, light.id, Entity.Dir.Down, light.pos, GetDefaultTerritory().id, false );
            lg.FieldMask( MaterialData.Type.None );
        }
    }

    protected void RegistSpriteRenderer( List<SpriteRenderer> list, Product product, Territory.Type territory_type )
    {
        Territory  territory = GetTerritory( territory_type );
        // 並び替え
        list.Sort( ( SpriteRenderer a, SpriteRenderer b )=>{
            return a.sortingOrder - b.sortingOrder;
        } );
        // 登録
        foreach( SpriteRenderer sr in list )
        {
            // Product records each renderer's current alpha as the target for BoxDetail's fade-in.
            product.Add( sr );
            territory.AddBg( sr );
        }
    }

    public virtual void PlayedVideo(){ }

    public virtual Vector2 GetFrameCenter()
    {
        // The bottom frame's world position serves as the center and as the mask origin.
        return frame_bottom.position;
    }
    public virtual Vector2 GetFrameSize()
    {
        Vector2 size = Vector2.zero;
        // Width is the top frame sprite's size in its own units; height is the world distance
        // between the two frames.
        size.x = frame_top.GetComponent<SpriteRenderer>().size.x;
        size.y = frame_top.position.y - frame_bottom.position.y;
        return size;
    }
    public Rect GetMaskRect()
    {
        Vector2 size = GetFrameSize();
        return new Rect( frame_bottom.position.x, frame_bottom.position.y, size.x, size.y );
    }

    //--------------------------------------------------------------------
    public class Product
    {
        public Product( GameObject _contents )
        {
            contents = _contents;
        }
        public GameObject             contents;
        /// <summary>
        /// Parallel to renderers by index: default_alphas[i] is the alpha renderers[i] had when
        /// added.
        /// </summary>
        public List<float>            default_alphas = new List<float>();
        public List<SpriteRenderer>   renderers      = new List<SpriteRenderer>();
        public void Add( SpriteRenderer _sr )
        {
            renderers.Add( _sr );
            default_alphas.Add( _sr.color.a );
        }
        public void Remove( Territory territory )
        {
            // A null territory skips unregistering the background sprites; the lists are still
            // cleared and the contents destroyed.
            if( territory != null )
            {
                foreach( SpriteRenderer sr in renderers )
                {
                    territory.RemoveBg( sr );
                }
            }
            renderers.Clear();
            default_alphas.Clear();
            Destroy( contents );
            contents = null;
        }
    }

    public class BoxDetail
    {
        public TouchEvent          touch;
        public SpriteRenderer      sr;
        SpriteRenderer             driver_icon;
        public GameObject[]        boxes;
        public int                 current_box = 0;
        public ButtonObject        video_button = null;
        GameObject                 video_text   = null;

        public BoxDetail( Transform t, int max )
        {
            touch = t.GetComponent<TouchEvent>();
            sr    = t.Find( "bg" ).GetComponent<SpriteRenderer>();

            // Expects children named box_1 to box_max; boxes[i] holds box_(i+1).
            boxes = new GameObject[max];
            for( int i = 0; i < max; i++ )
            {
                boxes[i] = t.Find( "box_" + ( i + 1 ) ).gameObject;
            }
            Transform parent = t.Find( "video_button" );
            if( parent != null )
            {
                video_button = parent.GetComponent<ButtonObject>();
                // The video button starts disabled and transparent with its label hidden until
                // SetVideoEnabled turns it on.
                Field.ButtonDisabled( video_button, true );
                video_text = video_button.transform.Find( "text" ).gameObject;
                video_text.SetActive( false );
            }
            parent  = t.Find( "driver" );
            if( parent != null )
            {
                driver_icon = parent.GetComponent<SpriteRenderer>();
            }
        }
        public void Add( Transform contents, int delivery_id, float ui_pos_y = 0.0f )
        {
            // delivery_id is a zero-based index into boxes, so 0 goes under box_1.
            contents.SetParent( boxes[delivery_id].transform );
            Utils.SetPosition( contents, new Vector2( 0, ui_pos_y ) );
        }
        public void Show( Product product, int box_id )
        {
            current_box = box_id;
            // Stops any running fade so two fades never step the same renderers.
            StopCoroutine();
            for( int i = 0; i < boxes.Length; i++ )
            {
                // Only the chosen box stays active.
                boxes[i].SetActive( i == box_id );
            }
            sr.color = Utils.Alpha( sr.color, 0 );
            foreach( SpriteRenderer _sr in product.renderers )
            {
                _sr.color = Utils.Alpha( _sr.color, 0 );
            }
            // The coroutine runs on the touch component, since this class is not a MonoBehaviour.
            coroutine = touch.StartCoroutine( _show( product ) );
        }
        
        Coroutine coroutine = null;
        IEnumerator _show( Product product )
        {
            // Four steps of +0.25 each, each capped at its target: a renderer with default alpha
            // 0.6 goes 0.25, 0.5, 0.6, 0.6, while the background reaches 1.0.
            for( int i = 0; i < 4; i++ )
            {
                // A wait this short still lasts at least one frame, so the fade spans about four
                // frames.
                yield return new WaitForSeconds( 0.001f );
                AddAlpha( sr, 0.25f, 1 );
                for( int j = 0; j < product.renderers.Count; j++ )
                {
                    AddAlpha( product.renderers[j], 0.25f, product.default_alphas[j] );
                }
            }
            if( completed_show != null )
            {
                // Fires only when the fade runs to its end; a fade stopped by a new Show never
                // calls it.
                completed_show();
            }
            coroutine = null;
        }
        UnityEngine.Events.UnityAction completed_show = null;
        void StopCoroutine()
        {
            if( coroutine != null )
            {
                touch.StopCoroutine( coroutine );
            }
        }
        void AddAlpha( SpriteRenderer _sr, float add_value, float default_alpha )
        {
            _sr.color = Utils.Alpha( _sr.color, _sr.color.a + add_value );
            // Clamps to the renderer's recorded alpha rather than to 1.
            if( _sr.color.a > default_alpha )
            {
                _sr.color = Utils.Alpha( _sr.color, default_alpha );
            }
        }

        public void AddCompletedShow( UnityEngine.Events.UnityAction call )
        {
            // Replaces any earlier callback; only one is kept.
            completed_show = call;
        }
        public void SetVideoEnabled( bool enabled )
        {
            if( enabled )
            {
                ButtonEnabled( video_button );
            }
            else
            {
                ButtonDisabled( video_button );
            }
            video_text.SetActive( enabled );
            // The driver icon is optional and follows the video button's state.
            if( driver_icon != null ) driver_icon.gameObject.SetActive( enabled );
        }
    }
    //--------------------------------------------------------------------
    public class Sales
    {
        public GameObject      root;
        public CustomText      text;
        SpriteRenderer         price_bg;
        SpriteRenderer         bg;
        SpriteRenderer         icon;
        public ButtonObject    ok;
        public ButtonObject    cancel;
        public object          product;

        public Sales( GameObject _root )
        {
            root  = _root;
            text  = root.transform.Find( "price/text" ).GetComponent<CustomText>();
            text.Init();
            price_bg = root.transform.Find( "price/bg" ).GetComponent<SpriteRenderer>();
            icon     = root.transform.Find( "icon" ).GetComponent<SpriteRenderer>();
            bg       = root.transform.Find( "bg" ).GetComponent<SpriteRenderer>();

            // Both buttons are initialized and enabled right away; callers attach their own
            // handlers.
            ok = root.transform.Find( "ok_button" ).GetComponent<ButtonObject>();
            ok.Init();
            ok.SetEnabled( true );

            cancel     = root.transform.Find( "close_button" ).GetComponent<ButtonObject>();
            cancel.Init();
            cancel.SetEnabled( true );
        }
        public void SetPriceReversed()
        {
            // Moves the price background to x 0.62 and mirrors it for the reversed layout.
            Utils.SetPosition( price_bg.transform, new Vector2( 0.62f, price_bg.transform.localPosition.y ) );
            price_bg.flipX = true;
        }
        public void SetBgColor( Color color )
        {
            bg.color = color;
        }
        public void SetIcon( Furniture.Type type )
        {
            SpriteRenderer sr = icon.transform.Find( "bg" ).GetComponent<SpriteRenderer>();
            icon.sprite = SpriteCommon.GetFurnitureIcon( type );
            // アイコンのサイズブレを補正
            if( type == Furniture.Type.Accessory || type == Furniture.Type.Fridge )
            {
                sr.size = new Vector2( sr.size.x - 0.01f, sr.size.y );
            }
            else if( type == Furniture.Type.Light )
            {
                sr.size = new Vector2( sr.size.x + 0.01f, sr.size.y );
            }
        }
        public void DisabledIcon()
        {
            icon.gameObject.SetActive( false );
        }
        public void SetStock( int stock_count )
        {
            SpriteRenderer bg = root.transform.Find( "stock" ).GetComponent<SpriteRenderer>();
            // -1 hides the stock badge and leaves the "new" marker as it is.
            if( stock_count == -1 )
            {
                bg.gameObject.SetActive( false );
                return;
            }
            // Any real stock count hides the "new" marker; zero uses the ignore color, above zero
            // the normal text color.
            root.transform.Find( "new" ).gameObject.SetActive( false );

            bg.color = stock_count == 0 ? FieldMakeover.TextColorIgnore : FieldMakeover.TextColor;
            CustomText text = bg.transform.Find( "text" ).GetComponent<CustomText>();
            text.Init();
            text.SetText( FieldMakeover.GetStockCountStr( stock_count ) );
        }
    }
    //--------------------------------------------------------------------
    public enum State
    {
        /// <summary>
        /// None marks a panel not yet opened or already cleaned.
        /// </summary>
        None = -1,
        Open,
        Running,
        Close,
        Refresh,

        Max
    }
    public enum Type
    {
        /// <summary>
        /// Values from Map onward also index RecommendBannerY; Cooking and Flyers choose their
        /// prefab by area.
        /// </summary>
        None = -1,
        Cooking,
        Flyers,
        HarvestStrawberry,
        HarvestBanana,
        HarvestGrape,
        HarvestFish,
        HarvestMushroom,

        Map,
        Jobs,
        Shop,
        Furniture,
        Clothes,
        Setting,
        Makeover,
        DressUp,
        DressUpDog,
        JobsPlus,
        ShopOpening,
        Tutorial,
        MainChange,
        Opening,

        Max
    }

    private static System.Comparison<SpriteRenderer> fx;

    private void OnApplicationPause( bool pauseStatus )
    {
    }
}
