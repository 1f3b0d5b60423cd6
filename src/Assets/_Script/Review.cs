/*
 * Runs the review prompt dialog as a small state machine. Create loads the prefab under the main
 * camera and keeps it in a static instance, which Pushed routes button presses to. While the
 * opening animation plays the state is None. After that, Yes and No are enabled. Yes moves Top to
 * Good; a second Yes opens the review link and then ends like No. No shows the last text with only
 * OK. OK records the review in save data and replays the clip with -1f. Closed waits for that clip
 * to stop, then invokes the callback and destroys the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class Review : MonoBehaviour {

    public enum State
    {
        None = -1,
        Top = 0,
        Good,
        Last,
        Closed,
        Max,
    }

    public enum Button
    {
        Yes,
        No,
        OK,
    }

	/// <summary>
	/// Holds only the most recent dialog, so Pushed needs Create to have been called first.
	/// </summary>
	static Review instance = null;
    private static bool CanReviewInApp;
    private Manager m;
    private ButtonObject[] buttons = new ButtonObject[3];
    private Animation anim;
    private SpriteRenderer text;
    private State state = State.None;
    private UnityEngine.Events.UnityAction callback;

    public static Review Create( Manager m, UnityEngine.Events.UnityAction callback )
    {
        instance = Utils.Load("Prefab/UI/review", UnityEngine.Camera.main.transform).GetComponent<Review>();
        SpritePurchase.Init(instance.transform);
        instance.Init( m, callback);
        return instance;
    }

    private void Init( Manager _m, UnityEngine.Events.UnityAction _callback )
    {
        m = _m;
        callback = _callback;

        anim = GetComponent<Animation>();
        buttons[ (int)Button.Yes ] = anim.transform.Find( "yes_button" ).GetComponent<ButtonObject>();
        Field.ButtonDisabled( buttons[ (int)Button.Yes ] );
        buttons[ (int)Button.No ] = anim.transform.Find( "no_button" ).GetComponent<ButtonObject>();
        Field.ButtonDisabled( buttons[ (int)Button.No ] );
        buttons[ (int)Button.OK ] = anim.transform.Find( "ok_button" ).GetComponent<ButtonObject>();
        // OK stays disabled until _no reaches the Last state.
        Field.ButtonDisabled( buttons[ (int)Button.OK ], 0f );
        text = anim.transform.Find( "text" ).GetComponent<SpriteRenderer>();
        text.sprite = SpritePurchase.GetReviewText( m.data.lang, State.Top );
    }

    void Update()
    {
        if( anim != null )
        {
            if( state == State.None )
            {
                // Touch stays in occupied mode every frame until the opening animation ends.
                m.tm.SetMode( TouchManager.OccupiedMode ) ;
                if( !anim.isPlaying)
                {
                    Field.ButtonEnabled( buttons[ (int)Button.Yes ] );
                    Field.ButtonEnabled( buttons[ (int)Button.No ] );
                    state = State.Top;
                }
            }
            else if( state == State.Closed )
            {
                if( !anim.isPlaying )
                {
                    // The callback runs before Destroy, which takes effect at the end of the
                    // frame; clearing anim stops further Update work.
                    callback.Invoke();
                    Destroy( gameObject );
                    anim = null;
                }
            }
        }
    }

    static public void Pushed( Button button )
    {
        if( button == Button.Yes )
        {
            instance._yes();
        }
        else if( button == Button.No )
        {
            instance._no();
        }
        else if( button == Button.OK )
        {
            instance._ok();
        }
    }

    private void _yes()
    {
        if( state == State.Top )
        {
            state = State.Good;
            text.sprite = SpritePurchase.GetReviewText( m.data.lang, state );
        }
        else if( state == State.Good )
        {
            Request();
            // After the review link opens, the dialog ends the same way as a No.
            _no();
        }
    }

    private void _no()
    {
        state = State.Last;
        text.sprite = SpritePurchase.GetReviewText( m.data.lang, state );
        Field.ButtonDisabled( buttons[ (int)Button.Yes ], 0f, false );
        Field.ButtonDisabled( buttons[ (int)Button.No ], 0f, false );
        Field.ButtonEnabled( buttons[ (int)Button.OK ] );
    }

    private void _ok()
    {
        m.data.SetReview();
        state = State.Closed;
        Utils.Play( anim, anim.clip.name, -1f );
    }

    private void Request()
    {
        LinkEvent.GoReview();
    }
}
