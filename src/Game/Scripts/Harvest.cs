/*
 * Runs one harvestable item through a repeating cycle driven by Update. A RIPE item touched (down
 * or move) works out target_pos and reports itself to its FieldHarvest; DoReap moves it to REAP,
 * and FinishReap hides it and sets NONE. After 4.7 seconds in NONE it fades back in during GROW,
 * then is RIPE again at its starting alpha. On fish fields the sprite also changes at random
 * intervals.
 */
using UnityEngine;

public class Harvest : MonoBehaviour {
	public enum eState
	{
		NONE = 0,
		GROW,
		RIPE,
		REAP,
	}

	public eState state = eState.RIPE;
	private Data.eFoodType type;
	[HideInInspector]
	public bool init;
	/// <summary>
	/// Alpha read from the sprite at Init; GROW fades back up to this value rather than to 1.
	/// </summary>
	private float default_alpha = 1f;
	public FieldHarvest field;
	public TouchEvent touch;
	public Vector2 target_pos;
	private const float NONE_TIME = 4.7f;
	private const float GROW_TIME = 0.3f;
	/// <summary>
	/// Seconds spent in NONE; GrowTimer resets it to 0 once it reaches NONE_TIME.
	/// </summary>
	private float timeout;
	public SpriteRenderer sr;
	private float update_fish_time;
	private float update_fish_limit;

	public void Init(FieldHarvest field) {
		this.field = field;
		this.type = Common.FieldToFoodType (this.field.type);

		this.touch = this.GetComponentInChildren<TouchEvent> ();
		if (this.touch == null) {
			Utils.Error ("TouchEvent Component is Not Exisit.");
			return;
		}
		this.touch.gameObject.layer = LayerMask.NameToLayer ("Sub Contents");
		// Touch down and touch move both go to OnTouchUp, so a drag across ripe items harvests
		// them too.
		this.touch.ClickDown.AddListener (() => {
			this.OnTouchUp (this.touch);
		});
		
		this.touch.ClickMove.AddListener (() => {
			this.OnTouchUp (this.touch);
		});

		this.sr = this.GetComponent<SpriteRenderer>();
		this.default_alpha = this.sr.color.a;

		if (this.field.type == Field.Type.HarvestFish) {
			this.UpdateFish ();
		}

		this.init = true;
	}

	private void ChangeState(eState state) {
		this.state = state;
	}

	/// <summary>
	/// Turns a per-food local offset into a world point; food types not listed keep the previous
	/// target_pos.
	/// </summary>
	public void MakeTargetPos() {
		switch (this.type) {
		case Data.eFoodType.RICE:
			this.target_pos = this.transform.TransformPoint(new Vector2 (0.07f, -0.05f));
			break;
		case Data.eFoodType.BANANA:
			this.target_pos = this.transform.TransformPoint(new Vector2 (0.07f, -0.25f));
			break;
		case Data.eFoodType.GRAPE:
			this.target_pos = this.transform.TransformPoint(new Vector2 (0.05f, -0.05f));
			break;
		case Data.eFoodType.FISH:
			this.target_pos = this.transform.TransformPoint(new Vector2 (0.05f, -0.05f));
			break;
		case Data.eFoodType.MUSHROOM:
			this.target_pos = this.transform.TransformPoint(new Vector2 (0.05f, -0.05f));
			break;
		}
	}

	void Update () {
		if (this.init) {
			if (this.state == eState.NONE) {
				if (this.GrowTimer ()) {
					this.sr.color = Utils.Alpha(this.sr.color, 0f);
					this.ChangeState (eState.GROW);
				}
			} else if (this.state == eState.GROW) {
				// Alpha rises by deltaTime / 0.3 each frame, so 0 to 1 takes about 0.3 seconds,
				// around 18 frames at 60 fps, and is then clamped to default_alpha.
				this.sr.color = Utils.Alpha(this.sr.color, this.sr.color.a + (Time.deltaTime / GROW_TIME));
				if (this.sr.color.a >= this.default_alpha) {
					this.sr.color = Utils.Alpha (this.sr.color, this.default_alpha);
					this.ChangeState (eState.RIPE);
				}
			}

			if (this.field.type == Field.Type.HarvestFish) {
				this.UpdateFish ();
			}
		}
	}

	private bool GrowTimer () {
		this.timeout += Time.deltaTime;
		if (this.timeout >= NONE_TIME) {
			this.timeout = 0f;
			return true;
		}
		return false;
	}
		
	private void StartGrow() {
	}

	/// <summary>
	/// update_fish_limit starts at 0, so the first call with any elapsed time sets a sprite; later
	/// swaps wait 0.3 to 1 seconds, and Random.Range(0, 3) picks index 0, 1 or 2.
	/// </summary>
	private void UpdateFish() {
		this.update_fish_time += Time.deltaTime;
		if (this.update_fish_time > this.update_fish_limit) {
			this.update_fish_time = 0f;
			this.update_fish_limit = UnityEngine.Random.Range (GROW_TIME, 1f);
			this.sr.sprite = SpriteCommon.GetHarvestFish (UnityEngine.Random.Range(0, 3));
		}
	}

	public void OnTouchDown(TouchEvent touch) {

	}

	public void OnTouchUp(TouchEvent touch) {
		if (this.state == eState.RIPE) {
			this.MakeTargetPos ();
			this.field.OnTouchHarvest (this);
		}
	}

	/// <summary>
	/// Returns false unless RIPE, so an item can only be reaped once per cycle.
	/// </summary>
	public bool DoReap() {
		if (this.state == eState.RIPE) {
			this.ChangeState (eState.REAP);
			return true;
		}
		return false;
	}

	public void FinishReap() {
		this.ChangeState (eState.NONE);
		this.sr.color = Utils.Alpha (this.sr.color, 0f);
	}

	public void SetEnabled(bool enable) {
		this.touch.SetEnabled (enable);
	}
}
