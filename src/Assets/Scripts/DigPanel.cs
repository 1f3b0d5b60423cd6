/*
 * A tappable dig panel: Init gives it a random sprite and flip and hooks tap release to digging.
 * Digging plays a sound, disables the touch and spawns a hole with particles. For an empty panel
 * it then only reports a spent tap to the manager. Otherwise, 0.2 s later, it shows the contents
 * and tells the manager to restore a tap, collect a coin or collect a bone.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

public class DigPanel : MonoBehaviour
{
	public const int PanelTypeMax = 5;

	public int id = 0;

	//親
	private DigManager dm;

	//タッチ座標
	private TouchEvent touch;

	public enum eType : int
	{
		None = -1,

		Normal = 0,	//通常

		Silver,		//銀

		Gold,		//金

		Coin,		//お金

		Recover,	//復活

		Max
	};
	public eType type = eType.Normal;

	private SpriteRenderer sp;

	private GameObject debug_contents;

	private Common.Finger finger = null;


	public void Init(DigManager m, int _id, eType _type, bool debug = false)
	{
		dm = m;

		touch = this.GetComponent<TouchEvent>();

		sp = transform.Find ("sprite").GetComponent<SpriteRenderer>();
		// Random.Range with ints excludes the upper bound, so one of the five sprites, 0 to 4, is
		// picked.
		sp.sprite = SpriteCommon.GetDigPanel(Random.Range(0, DigPanel.PanelTypeMax));
		sp.flipX = Random.Range(0, 2) == 0 ? false : true;

		id = _id;
		type = _type;

		touch.ClickUp.AddListener(delegate{
			UpPanelTouch(touch);
		});

		// Started on the manager because a coroutine cannot start on an inactive object; SetDebug
		// waits for activation itself.
		if(debug && type != eType.None)m.StartCoroutine(SetDebug());
	}

	private IEnumerator SetDebug()
	{
		// Polls every 0.1 s for at most 100 tries, about 10 s, then places the contents
		// regardless.
		for(int i = 0; i < 100 && this.gameObject.activeInHierarchy == false; ++i)yield return new WaitForSeconds(0.1f);

		debug_contents = SetContents(type, transform);
		Utils.SetPosition(debug_contents.transform, new Vector2(-0.11f, 0.1f + 0.0f));
		debug_contents.transform.Find("contents").GetComponent<SpriteRenderer>().sortingOrder = sp.sortingOrder + 2;
		debug_contents.transform.Find("shadow").GetComponent<SpriteRenderer>().sortingOrder = sp.sortingOrder + 1;
	}

	private void UpPanelTouch(TouchEvent touch)
	{
		// Ignored when the manager has no taps left or the touch is disabled; any pre-shown debug
		// contents are removed before the real reveal.
		if(dm.remind_tap > 0 && touch.enabled)
		{
			if(debug_contents != null)Destroy(debug_contents);

			Digging();
		}
	}

	public void Digging()
	{
		Sound.PlaySe(Sound.SeType.Digging);

		touch.SetEnabled(false);

		GameObject hole = Utils.Load("Prefab/Dig/hole", transform);
		ParticleSystem p = hole.transform.Find("digging").GetComponent<ParticleSystem>();
		p.Play();
		
		if(type == eType.None)
		{
			dm.DelCount();
		}
		else
		{
			StartCoroutine(GetContents(hole));
		}
	}

	private IEnumerator GetContents(GameObject hole)
	{
		//掘られたエフェクト
		yield return new WaitForSeconds(0.2f);

		GameObject contents = SetContents(type, hole.transform);

		if(type == eType.Recover)
		{
			dm.AddCount();
		}
		else if(type == eType.Coin)
		{
			dm.GetCoin(contents.transform);
			dm.DelCount();
		}
		else
		{
			dm.GetBone(type);
			dm.DelCount();
		}
	}

	private GameObject SetContents(eType type, Transform parent_t)
	{
		Animator tmp = Utils.Load("Prefab/Dig/BoneContents", parent_t).GetComponent<Animator>();
		// The last argument is 0.2 per type value, e.g. Gold (2) gives 0.4, so each type uses its
		// own point of the BoneContents animation.
		Utils.Play(tmp, "BoneContents", 0.0f, 0.2f * (int)type);

		return tmp.gameObject;
	}

	
	public void SetEnabled(bool enabled)
	{
		touch.SetEnabled(enabled);
	}

	public bool IsEnabled()
	{
		return touch.GetEnabled();
	}

	public void SetFinger()
	{
		finger = new Common.Finger(transform, new Vector2(-0.03f, -0.04f + 0.0f));
	}

	public void RemoveFinger()
	{
		if(finger != null)finger.Remove();
		finger = null;
	}
}
