/*
 * Shows the customer count for the current area's store as text on a touchable badge. Init needs a
 * Manager and finds the text, Animation and TouchEvent before the count can be shown. Touching the
 * badge opens a Common.Total popup, or removes it while it is running.
 */
using UnityEngine;

public class UICrepeCustomer : MonoBehaviour {
	private Manager m;
	private Data.StoreData store;
	public bool running;
	private CustomText text;
	public int customer_count;
	public int reserved_customer_count;
	private float elapsed_time;
	private const float UpdateLimit = 0.2f;
	private float default_x;
	private new Animation animation;
	private TouchEvent touch;
	private Common.Total total;

	public void Init(Manager _m) {
		this.m = _m;
		this.store = this.m.data.store_data[(int)this.m.area];
		this.text = this.transform.Find("contents/text").GetComponent<CustomText>();
		this.text.Init();
		this.default_x = this.text.transform.localPosition.x;
		this.customer_count = 0;
		this.SetText(this.customer_count);
		this.animation = this.GetComponent<Animation>();
		this.touch = this.GetComponent<TouchEvent>();
		this.touch.ClickUp.AddListener(this.OnTouch);
		this.running = true;
		this.UpdateCustomer (this.customer_count);
	}

	public void UpdateCustomer(int value) {
		this.customer_count += value;
		this.SetText (this.customer_count);
	}

	public void SetCustomer(int value) {
		this.customer_count = value;
		this.SetText (this.customer_count);
	}

	/// <summary>
	/// Moves the text left by 0.02 for each digit past the first: if Utils.Digit(123) is 3, x
	/// becomes default_x - 0.04, keeping longer numbers lined up.
	/// </summary>
	private void SetText(int value) {
		this.text.SetText (string.Empty + value);
		float digit = 0.02f;
		float x = this.default_x - (digit * (Utils.Digit(value)-1));
		Utils.SetPosition (this.text.transform, new Vector2 (x, this.text.transform.localPosition.y));
	}

	public void UpdatePosition() {
		Utils.SetPosition (this.transform, new Vector2 (0.03f, -0.45f));
	}

	/// <summary>
	/// Both enabling and disabling reset the shown count to reserved_customer_count and clear
	/// elapsed_time.
	/// </summary>
	public void SetEnabled(bool enabled) {
		this.customer_count = this.reserved_customer_count;
		this.SetText(this.customer_count);
		this.running = enabled;
		this.gameObject.SetActive (enabled);
		this.elapsed_time = 0f;
	}

	public void SetCustomerOver() {
		Utils.Play (this.animation, this.animation.clip.name, 1f, 0f);
	}

	public void OnTouch() {
		if (this.total != null && this.total.IsRunning ()) {
			this.total.Remove ();
			this.total = null;
		} else {
			this.total = new Common.Total(this.transform, new Vector2(0f, -0.09f), this.m.data.total_cusutomer);
		}
	}
}
