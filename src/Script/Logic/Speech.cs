/*
 * Shows a character's speech balloon. Create instantiates the prefab and either fixes its sorting
 * order or registers it with the Manager, which Remove undoes. A Set…Text call picks a phrase and
 * sizes the balloon to it. Update then reveals the phrase by elapsed time, counts the expire time
 * down, calls the callback and removes the balloon. Sorting, layer and mask settings go to the
 * balloon and the text's renderer, whose letters copy them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

//--------------------------------------------------------------------------------
// A character's speech balloon: its text appears letter by letter, stays a while, then the balloon
// calls back and goes (or stays for ever when the time is below 0)
//--------------------------------------------------------------------------------
public class Speech : MonoBehaviour
{
	// in the order of Converter.TextPatternStr
	public enum TextPattern
	{
		WELCOME,
		OK,
		GOOD,
		DELIVERY,
		BYE,
		YUMMY,
		AWESOME,
		YUM_YUM,
		HERE_YOU_ARE,
		TAKE_YOUR_TIME,
		HELLO,
		HI,
		HEY,
		READY,
		SEE_YOU,
		WHATS_UP,
		THANKS,
		THANK_YOU,
		NO_WAY,
		CANT_TAKE,
		DONT_LIKE,
		FULL,
		ZZZ,
		IM_GOING,
		SEE_YOU_LATER,
		IM_BACK,
		OMG,
		OOPS,
		SMELLY,
		SLEEPY,
		HUNGRY,
		WOW,
		HAPPY,
		WHATS_HAPPENED,
		CANT_WAIT,
		LETS_GO,
		LETS_GET_STARTED,
		LETS_TRY,
		I_DID_IT,
		SHOP_OPENING,
		TUTORIAL_FINISHED,
		CM,
		ADS,
		CHANGED,
		OWNER,
		NO_GOOD,
		FINISHED,
		ONE_MORE,
	}

	// where the balloon sits on its character
	public static readonly Vector2 CharacterPos = new Vector2(0.1f, 0.22f);
	// room around the text in the balloon
	private const float BalloonMargin = 0.06f;

	/// <summary>
	/// Set in Init; Remove unregisters from it only when it is not null.
	/// </summary>
	private Manager m;
	private SpriteRenderer balloon;
	private CustomText text;
	/// <summary>
	/// Created by the first SetMask call and reused after that; while it is null, LateUpdate does
	/// nothing.
	/// </summary>
	private SpriteMask mask = null;
	private Vector2 mask_pos;

	/// <summary>
	/// The whole phrase to reveal. It is empty until SetText, so with the default expire time of -1
	/// a fresh balloon has nothing to show and just stays.
	/// </summary>
	private string message = string.Empty;
	private int shown = 0;
	/// <summary>
	/// Seconds per letter; 0 or below shows the whole phrase on the next frame.
	/// </summary>
	private float time_per_text;
	private float elapsed_time;
	// seconds the balloon stays once its text is complete; below 0 it stays
	private float expire_time = -1f;
	/// <summary>
	/// Called with this balloon just before it removes itself on expiry; it may be null.
	/// </summary>
	private UnityAction<Speech> callback;

	/// <summary>
	/// A negative fix_order_in_layer (the default) hands sorting to the Manager, so m must not be
	/// null then; 0 or more sets the order directly and does not register with the Manager.
	/// </summary>
	public static Speech Create(Manager m, Transform parent, int fix_order_in_layer = -1)
	{
		Speech speech = Instantiate(PrefabData.GetSpeech(), parent, false).GetComponent<Speech>();
		speech.Init(m, fix_order_in_layer);
		return speech;
	}

	private void Init(Manager m, int fix_order_in_layer)
	{
		this.m = m;
		balloon = transform.Find("balloon").GetComponent<SpriteRenderer>();
		text = transform.Find("text").GetComponent<CustomText>();
		text.Init();
		text.SetText(string.Empty);
		if(fix_order_in_layer >= 0) {
			SetOrderInLayer(fix_order_in_layer);
		} else {
			m.AddSpeech(this);
		}
	}

	public void SetText(TextPattern text_pattern, float time_per_text_offset, float time_after_last_text, UnityAction<Speech> callback)
	{
		message = Converter.TextPatternStr(text_pattern);
		time_per_text = time_per_text_offset;
		expire_time = time_after_last_text;
		this.callback = callback;
		elapsed_time = 0f;
		shown = 0;
		text.SetText(string.Empty);
		// The balloon grows with the phrase: with a pitch of 0.035, five letters give 5 × 0.035 +
		// 0.06 = 0.235 in width, and the height is kept.
		balloon.size = new Vector2(message.Length * text.pitch + BalloonMargin, balloon.size.y);
	}

	// One of the patterns at random
	private void SetRandomText(float time_per_text_offset, float time_after_last_text, UnityAction<Speech> callback, params TextPattern[] patterns)
	{
		// Random.Range with ints excludes the top value, so each pattern is equally likely, and a
		// single pattern is always chosen.
		SetText(patterns[Random.Range(0, patterns.Length)], time_per_text_offset, time_after_last_text, callback);
	}

	public void SetTastyText(float time_per_text_offset, float time_after_last_text, UnityAction<Speech> callback)
	{
		SetRandomText(time_per_text_offset, time_after_last_text, callback, TextPattern.YUMMY, TextPattern.YUM_YUM);
	}

	public void SetCustomerServicesText(float time_per_text_offset, float time_after_last_text, UnityAction<Speech> callback)
	{
		SetRandomText(time_per_text_offset, time_after_last_text, callback, TextPattern.HERE_YOU_ARE, TextPattern.TAKE_YOUR_TIME);
	}

	public void SetGreetingText(float time_per_text_offset, float time_after_last_text, UnityAction<Speech> callback)
	{
		SetRandomText(time_per_text_offset, time_after_last_text, callback, TextPattern.HI, TextPattern.HEY, TextPattern.WHATS_UP);
	}

	public void SetCustomerGreetingText(float time_per_text_offset, float time_after_last_text, UnityAction<Speech> callback)
	{
		SetRandomText(time_per_text_offset, time_after_last_text, callback, TextPattern.HELLO, TextPattern.CANT_WAIT);
	}

	public void SetThanksText(float time_per_text_offset, float time_after_last_text, UnityAction<Speech> callback)
	{
		SetRandomText(time_per_text_offset, time_after_last_text, callback, TextPattern.THANKS, TextPattern.THANK_YOU);
	}

	public void SetGoodbyeText(float time_per_text_offset, float time_after_last_text, UnityAction<Speech> callback)
	{
		SetRandomText(time_per_text_offset, time_after_last_text, callback, TextPattern.BYE, TextPattern.SEE_YOU);
	}

	public void SetWorkingText(float time_per_text_offset, float time_after_last_text, UnityAction<Speech> callback)
	{
		SetRandomText(time_per_text_offset, time_after_last_text, callback, TextPattern.READY);
	}

	public void SetDenyText(float time_per_text_offset, float time_after_last_text, UnityAction<Speech> callback)
	{
		SetRandomText(time_per_text_offset, time_after_last_text, callback, TextPattern.NO_WAY, TextPattern.CANT_TAKE, TextPattern.DONT_LIKE, TextPattern.NO_GOOD);
	}

	public void SetGoOutText(float time_per_text_offset, float time_after_last_text, UnityAction<Speech> callback)
	{
		SetRandomText(time_per_text_offset, time_after_last_text, callback, TextPattern.IM_GOING, TextPattern.SEE_YOU_LATER);
	}

	public void SetCameBackText(float time_per_text_offset, float time_after_last_text, UnityAction<Speech> callback)
	{
		SetRandomText(time_per_text_offset, time_after_last_text, callback, TextPattern.IM_BACK);
	}

	public void SetFlopText(float time_per_text_offset, float time_after_last_text, UnityAction<Speech> callback)
	{
		SetRandomText(time_per_text_offset, time_after_last_text, callback, TextPattern.OMG, TextPattern.OOPS, TextPattern.WHATS_HAPPENED);
	}

	public void SetSmellyText(float time_per_text_offset, float time_after_last_text, UnityAction<Speech> callback)
	{
		SetRandomText(time_per_text_offset, time_after_last_text, callback, TextPattern.SMELLY);
	}

	public void SetSleepyText(float time_per_text_offset, float time_after_last_text, UnityAction<Speech> callback)
	{
		SetRandomText(time_per_text_offset, time_after_last_text, callback, TextPattern.SLEEPY);
	}

	public void SetHungryText(float time_per_text_offset, float time_after_last_text, UnityAction<Speech> callback)
	{
		SetRandomText(time_per_text_offset, time_after_last_text, callback, TextPattern.HUNGRY);
	}

	public void SetHappyText(float time_per_text_offset, float time_after_last_text, UnityAction<Speech> callback)
	{
		SetRandomText(time_per_text_offset, time_after_last_text, callback, TextPattern.HAPPY, TextPattern.WOW);
	}

	public void SetMakeoverText(float time_per_text_offset, float time_after_last_text, UnityAction<Speech> callback)
	{
		SetRandomText(time_per_text_offset, time_after_last_text, callback, TextPattern.WOW, TextPattern.AWESOME);
	}

	// From now when the text is complete, else from its last letter
	public void SetExpireTime(float expire_time)
	{
		this.expire_time = expire_time;
	}

	private void Update()
	{
		// Letters are revealed first; the expire countdown only starts once every letter is shown.
		if(shown < message.Length) {
			elapsed_time += Time.deltaTime;
			// The first letter shows on the first frame, then one more each time_per_text: with
			// 0.1 s per letter and 0.25 s elapsed, (int)2.5 + 1 = 3 letters, capped at the phrase
			// length.
			int count = time_per_text > 0f ? Mathf.Min(message.Length, (int)(elapsed_time / time_per_text) + 1) : message.Length;
			if(count != shown) {
				shown = count;
				text.SetText(message.Substring(0, shown));
			}
		} else if(expire_time >= 0f) {
			// An expire time of exactly 0 still lasts one frame, because the callback waits until
			// the value drops below 0.
			expire_time -= Time.deltaTime;
			if(expire_time < 0f) {
				if(callback != null) {
					// The callback runs before Remove, so it can still use this balloon; Unity
					// destroys the object only later in the frame.
					callback(this);
				}
				Remove();
			}
		}
	}

	private void LateUpdate()
	{
		if(mask != null) {
			// The mask is a child, so without this it would move with the balloon; resetting its
			// world x and y each frame keeps the visible area fixed while the character moves.
			mask.transform.position = new Vector3(mask_pos.x, mask_pos.y, mask.transform.position.z);
		}
	}

	public void Remove()
	{
		if(m != null) {
			m.RemoveSpeech(this);
		}
		Destroy(gameObject);
	}

	// Returns the next free order
	public int SetOrderInLayer(int order_in_layer)
	{
		balloon.sortingOrder = order_in_layer;
		text.SetOrderInLayer(order_in_layer + 1);
		// Two orders are used, the text above the balloon: passing 10 gives the balloon 10 and the
		// text 11, and returns 12 for the next object.
		return order_in_layer + 2;
	}

	public void SetSortingLayer(int layer)
	{
		balloon.sortingLayerID = layer;
		// Only the text's own renderer is set; its letters copy the layer in CustomText's
		// LateUpdate, or on its next Apply when dont_updating is set.
		text.GetRenderer().sortingLayerID = layer;
	}

	// The balloon points to the other side
	public void SetOpposite()
	{
		balloon.flipX = true;
	}

	public List<Renderer> GetRenderers()
	{
		return new List<Renderer>() { balloon, text.GetRenderer() };
	}

	public void CustomMask(SpriteMaskInteraction mask_interaction, int layer)
	{
		foreach(SpriteRenderer sr in new SpriteRenderer[] { balloon, text.GetRenderer() }) {
			sr.maskInteraction = mask_interaction;
			sr.gameObject.layer = layer;
		}
		if(mask != null) {
			mask.gameObject.layer = layer;
		}
	}

	// Seen through the field's mask
	public void SetFieldMask()
	{
		CustomMask(SpriteMaskInteraction.VisibleInsideMask, LayerMask.NameToLayer("Field"));
	}

	// Shown only inside the area (the field's frame: its bottom centre and size)
	public void SetMask(Vector2 center, Vector2 size)
	{
		if(mask == null) {
			GameObject obj = new GameObject("mask");
			obj.transform.SetParent(transform, false);
			obj.layer = balloon.gameObject.layer;
			mask = obj.AddComponent<SpriteMask>();
			mask.sprite = Resources.Load<Sprite>("Sprite/Common/Mask");
		}
		// The area is given by its bottom centre, so the mask sits half its height higher: centre
		// (0, 1) with size (2, 4) puts it at (0, 3).
		mask_pos = new Vector2(center.x, center.y + size.y / 2f);
		mask.transform.localScale = new Vector3(size.x, size.y, 1f);
		// Calling LateUpdate here places the mask at once rather than at the end of the frame.
		LateUpdate();
	}
}
