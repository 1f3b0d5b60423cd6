/*
 * Drives a scroll bar: it sizes the bar sprite as a fraction of the track length and slides it
 * between a top and a bottom y, and it fades every child renderer in and out. Init must run first,
 * because it caches the renderers and their starting colors and takes the bar's current y as the
 * bottom.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScrollBar : MonoBehaviour {

    public float max;
    public SpriteRenderer bar;
    public float top_y;
    public float bottom_y;

    List< Color > colors = new List< Color >();
    List< SpriteRenderer > renderers = new List< SpriteRenderer >();
    Coroutine coroutine;

    const float Times = 5f;

    public void Init( float bar_size_per )
    {
        Utils.SetList< SpriteRenderer >( transform, renderers );
        for( int i = 0; i < renderers.Count; i++ )
        {
            colors.Add( renderers[ i ].color );
        }
        bottom_y = bar.transform.localPosition.y;
        SetBarSize( bar_size_per );
    }

    public void SetBarSize( float bar_size_per )
    {
        bar.size = new Vector2( bar.size.x, max* bar_size_per );
        // With max 10 and a fraction of 0.4, the bar is 4 tall and top_y is bottom_y + 6, so the
        // bar stays inside the track.
        top_y = bottom_y + max - bar.size.y;
    }

    public void SetBar( float per )
    {
        per = (per > 1f) ? 1f : (per < 0f) ? 0f : per;
        // 0 puts the bar at top_y and 1 at bottom_y, with linear steps between.
        float y = top_y * (1f - per) + bottom_y * (per);
        Utils.SetPosition(bar.transform, new Vector2(bar.transform.localPosition.x, Utils.Ceil3rd(y)));
    }

    public void Show()
    {
        if( coroutine != null )
        {
            StopCoroutine( coroutine );
        }
        for( int i = 0; i < renderers.Count; i++ )
        {
            renderers[ i ].color = colors[ i ];
        }
    }

    public void Hide()
    {
        if( coroutine != null )
        {
            StopCoroutine( coroutine );
        }
        coroutine = StartCoroutine( DoHiding() );
    }

    IEnumerator DoHiding()
    {
        yield return new WaitForSeconds( 1f );
        // j runs from 0 to 5 inclusive, six steps, so alpha falls to exactly zero on the last one.
        for( int j=0 ; j <= Times; j++ )
        {
            yield return new WaitForSeconds( 0.01f );
            for( int i = 0; i < renderers.Count; i++ )
            {
                float val = colors[ i ].a * ( 1f - (j / Times) );
                renderers[ i ].color = Utils.Alpha( colors[ i ], val );
            }
        }
        coroutine = null;
    }
}
