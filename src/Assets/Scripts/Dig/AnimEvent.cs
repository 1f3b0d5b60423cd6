using UnityEngine;
using UnityEngine.Events;

//--------------------------------------------------------------------------------
// Tells when the animation of its object finishes: the clip's closing animation event calls Finish,
// and the animation stopping counts as its finish too
//--------------------------------------------------------------------------------
public class AnimEvent : MonoBehaviour
{
	private UnityAction finish_callback = null;
	private Animation anim = null;
	private bool playing = false;

	public void SetFinishCallback(UnityAction callback)
	{
		finish_callback = callback;
		anim = GetComponent<Animation>();
		playing = anim.isPlaying;
	}

	public void RemoveFinishCallback()
	{
		finish_callback = null;
	}

	// The clip's animation event
	public void Finish()
	{
		if(finish_callback != null) {
			finish_callback();
		}
	}

	private void Update()
	{
		if(finish_callback != null) {
			bool now = anim.isPlaying;
			if(playing && !now) {
				Finish();
			}
			playing = now;
		}
	}
}
