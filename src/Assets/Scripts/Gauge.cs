using UnityEngine;

//--------------------------------------------------------------------------------
// A gauge: a bar filled to a rate (0..1) over its background, and for the timer a text
//--------------------------------------------------------------------------------
public class Gauge : MonoBehaviour
{
	public enum Style
	{
		Normal,
		Simple,
		Timer,
	}

	// rate per second at which the bar moves to a new rate
	private const float Speed = 1f;

	public SpriteRenderer bg;
	public SpriteRenderer bar;
	public CustomText text;

	private float width;
	private float rate = 0f;
	private float target = 0f;

	// width: the bar's length when full
	public void Init(float width)
	{
		this.width = width;
		bg = transform.Find("bg").GetComponent<SpriteRenderer>();
		bar = transform.Find("bar").GetComponent<SpriteRenderer>();
		Transform t = transform.Find("text");
		if(t != null) {
			text = t.GetComponent<CustomText>();
			text.Init();
		}
		Apply();
	}

	public void Set(float rate, bool anim = true)
	{
		target = Mathf.Clamp01(rate);
		if(!anim) {
			this.rate = target;
			Apply();
		}
	}

	public void SetText(string str)
	{
		text.SetText(str);
	}

	public void FieldCustom(SpriteMaskInteraction mask)
	{
		bg.maskInteraction = mask;
		bar.maskInteraction = mask;
		if(text != null) {
			text.GetRenderer().maskInteraction = mask;
		}
	}

	private void Update()
	{
		if(rate != target) {
			rate = Mathf.MoveTowards(rate, target, Speed * Time.deltaTime);
			Apply();
		}
	}

	private void Apply()
	{
		bar.size = new Vector2(width * rate, bar.size.y);
	}
}
