/*
 * Shows a banner that promotes another game, driven by a four-state machine in Update. In None it
 * counts time while the screen allows a banner: the main or status bottom panel is open, no field
 * is open and makeover mode is off. It first picks a random delay, then loads a random banner 0.5
 * units left of its place. Show slides the banner in and enables it. Running keeps it for up to 30
 * s, or until the conditions fail. Hide slides it out, destroys it and returns to None with no
 * delay set.
 */
using System;
using UnityEngine;

public class UIRecommend : MonoBehaviour {

    public enum State
    {
        None = -1,
        Show = 0,
        Running,
        Hide,
        Max,
    }

    public enum Type
    {
        None = -1,
        PixelFarm_Boy = 0,
        PixelFarm_Cow = 1,
        Max,
    }

    private Manager m;
    private ButtonObject contents;
    public State state = State.None;
    public Type type = Type.None;

    private const float StartOffsetX = 0.5f;
    private float default_x;
    /// <summary>
    /// -1 means no delay is chosen yet.
    /// </summary>
    public float NextTime = -1;
    public float elapsed_time;
    private const float RunningLimit = 30f;

    public void Init( Manager _m )
    {
        m = _m;
        state = State.None;
    }

    void Update()
    {
        if( state == State.None )
        {
            elapsed_time += Time.deltaTime;
            if( CanShowRecommend() )
            {
                // The delay is checked against elapsed_time, which SetNextTime resets to 0.
                if( NextTime != -1 )
                {
                    if( elapsed_time >= NextTime)
                    {
                        ShowRecommend();
                    }
                }
                else
                {
                    // Until the tutorial condition is met, NextTime stays -1 and this runs again
                    // each frame.
                    SetNextTime();
                }
            }
        }
        else if( state == State.Show )
        {
            Vector2 pos = new Vector2( default_x, contents.transform.localPosition.y );
            if( Utils.MoveTowards( contents.transform, pos, 0.05f ) )
            {
                contents.SetEnabled( true );
                elapsed_time = 0f;
                state = State.Running;
            }
        }
        else if( state == State.Running )
        {
            elapsed_time += Time.deltaTime;
            if( elapsed_time >= RunningLimit || !CanShowRecommend() )
            {
                HideRecommend();
            }
        }
        else if( state == State.Hide )
        {
            Vector2 pos = new Vector2( default_x - StartOffsetX, contents.transform.localPosition.y );
            if( Utils.MoveTowards( contents.transform, pos, 0.05f ) )
            {
                Destroy( contents.gameObject );
                contents = null;
                state = State.None;
            }
        }
    }

    /// <summary>
    /// Random.Range on ints excludes the maximum, so the delay is 60–299 s plus inflate.
    /// </summary>
    private void SetNextTime(int inflate = 0)
    {
        NextTime = -1;
        if (Tutorial.IsAchieved(Data.MissionData.CategoryType.Lifework, 2))
        {
            NextTime = inflate + UnityEngine.Random.Range(60, 300);
            elapsed_time = 0f;   
        }
    }

    private bool CanShowRecommend()
    {
        if( Manager.IsRunning() && !FurnitureController.IsMakeover() && UI.GetField() == null )
        {
            UIBottomContents bottom_contents = UI.GetUIBottomContents();
            return bottom_contents != null 
                   && ( bottom_contents.type == UIBottomContents.Type.MainStatus || bottom_contents.type == UIBottomContents.Type.Status );
        }
        return false;
    }

    private void ShowRecommend()
    {
        // Picks 0 or 1, which loads prefab recommend_game_1 or recommend_game_2.
        type = (Type)UnityEngine.Random.Range(0, (int)Type.Max);
        contents = Utils.Load("Prefab/Recommend/recommend_game_" + ((int)type + 1), transform).GetComponent<ButtonObject>();
        contents.Init();
        contents.SetEnabled( false );
        default_x = contents.transform.localPosition.x;
        Utils.SetPosition( contents.transform, new Vector2( default_x - StartOffsetX, contents.transform.localPosition.y ) );
        state = State.Show;
    }

    private void HideRecommend()
    {
        NextTime = -1;
        contents.SetEnabled( false );
        elapsed_time = 0f;
        state = State.Hide;
    }

    /// <summary>
    /// SetNextTime must follow HideRecommend, which clears NextTime; a tap therefore pushes the
    /// next banner 660–899 s away.
    /// </summary>
    public void Pushed()
    {
        LinkEvent.PushedRecommend( (int)type );
        HideRecommend();
        SetNextTime(600);
    }
}
