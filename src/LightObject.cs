/*
 * Fades a sprite light between two alpha levels based on time of day. Init checks the time zone:
 * at night it fades the light up, and otherwise it snaps to lightdown_alpha and hides the
 * renderer. LightUp and LightDown pass the previous handle to Utils.RunCoroutine, so one fade is
 * tracked at a time in lighting_routine. The disabled flag blocks all three light methods.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent( typeof(Renderer) )]

public class LightObject : MonoBehaviour
{
	private Manager	m;

	public SpriteRenderer renderer;

	[Range(0f,1f)]
	public	float lightdown_alpha;

	[Range(0f,1f)]
	public	float lightup_alpha;

	public bool invisibe_wagon_appearance;

	public bool disabled;

	/// <summary>
	/// Handle of the running fade, passed to RunCoroutine and StopCoroutine.
	/// </summary>
	Coroutine	lighting_routine		=	null;

	public	void	Init( Manager m )
	{
		this.m = m;
		renderer = GetComponent<SpriteRenderer>();
		gameObject.SetActive(true);
		switch ( DateManager.GetTimeZone() ) {
		case DateManager.TimeZone.Night:
			LightUp();
			break;
		default:
			LightDownImmediate();
			break;
		}
	}

	public void SetData( Sprite sprite, Vector2 size, Color color, float lightdown_alpha, float lightup_alpha )
	{
		renderer.sprite = sprite;
		renderer.size = size;
		renderer.color = color;
		this.lightdown_alpha = lightdown_alpha;
		this.lightup_alpha = lightup_alpha;
	}

	public void Shutdown()
	{
		lighting_routine=Utils.StopCoroutine( this, lighting_routine );
	}

	public void LightUp()
	{
		if ( !disabled && renderer != null ) {
			renderer.enabled = true;
			lighting_routine = Utils.RunCoroutine( this,  LightUpRoutine(), lighting_routine );
		}
	}

	public void LightDown()
	{
		if ( !disabled && renderer != null ) {
			renderer.enabled = true;

			lighting_routine = Utils.RunCoroutine( this,  LightDownRoutine(), lighting_routine );
		}
	}

	public void LightDownImmediate()
	{
		if ( !disabled && renderer != null ) {
			renderer.color	=	Utils.Alpha( renderer.color, lightdown_alpha );
			renderer.enabled =	false;
		}
	}
	
	IEnumerator LightUpRoutine()
	{
		// Raises alpha by 0.1 every 0.1 s and clamps at the target. From 0.2 toward 0.65 it goes
		// 0.3, 0.4, 0.5, 0.6, then 0.7 clamped to 0.65. If alpha is already at or above the
		// target, nothing changes.
		while ( renderer.color.a < lightup_alpha ) {
			
			yield return new WaitForSeconds( 0.1f );
			renderer.color	=	Utils.Alpha( renderer.color, renderer.color.a + 0.1f );
			
			if ( renderer.color.a > lightup_alpha ) {
				renderer.color	=	Utils.Alpha( renderer.color, lightup_alpha );
			}
		}
	}

	IEnumerator LightDownRoutine()
	{
		while ( renderer.color.a > lightdown_alpha ) {
			
			yield return new WaitForSeconds( 0.1f );
			renderer.color	=	Utils.Alpha( renderer.color, renderer.color.a - 0.1f );
			
			if ( renderer.color.a < lightdown_alpha ) {
				renderer.color	=	Utils.Alpha( renderer.color, lightdown_alpha );
			}
		}
		
		// The renderer is hidden only after the fade ends; LightDown enables it first so the fade
		// is visible.
		renderer.enabled	=	false;
	}

	public Renderer Renderer()
	{
		return renderer;
	}

	public SpriteRenderer SpriteRenderer()
	{
		return renderer;
	}

	/// <summary>
	/// Only acts when invisibe_wagon_appearance is set, hiding the object by scaling it to zero.
	/// </summary>
	public
	void SetEnabled(bool enabled)
	{
		if (invisibe_wagon_appearance) {
			transform.localScale = enabled
				? new Vector3(1, 1, 1)
				: Vector3.zero;
		}
	}
}
