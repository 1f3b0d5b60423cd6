using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//--------------------------------------------------------------------------------
// Reads the pointer through the target camera and sends its touches to the TouchEvents under it.
// The mode is the mask of the layers whose TouchEvents take touches: MainMode the scene's contents ("Main Contents"),
// SubMode an open field's contents ("Sub Contents"), OccupiedMode neither (buttons and popups only), Ignore nothing.
// A TouchManager takes the TouchEvents of its own hierarchy; the one at the root of a scene also takes those that are
// under no TouchManager. A press that lands on no TouchEvent goes to the latest screen touch event (not in OccupiedMode).
//--------------------------------------------------------------------------------
public class TouchManager : MonoBehaviour
{
	public static int OccupiedMode { get { return ~(Layer("Main Contents") | Layer("Sub Contents") | Layer("Ignore")); } }
	public static int MainMode { get { return OccupiedMode | Layer("Main Contents"); } }
	public static int SubMode { get { return OccupiedMode | Layer("Sub Contents"); } }
	public const int Ignore = 0;

	// how far (world units) the finger moves before a press becomes a drag
	private const float DragDistance = 0.02f;

	private bool initialized = false;
	private int mode = ~0;
	// the main camera unless one is set
	private Camera target_camera = null;
	private List<TouchEvent> screen_touch_events = new List<TouchEvent>();

	private bool pressing = false;
	private TouchEvent current = null;		// the TouchEvent pressed
	private TouchEvent drag_target = null;	// the one that a drag of this press goes to
	private bool clicking = false;			// the press may still end as a click on current
	private bool dragging = false;
	private bool screen = false;			// current is a screen touch event
	private Vector2 start_pos;
	private Vector2 prev_pos;

	private static int Layer(string name)
	{
		int layer = LayerMask.NameToLayer(name);
		return layer < 0 ? 0 : 1 << layer;
	}

	public void Init()
	{
		initialized = true;
		mode = ~0;
		target_camera = null;
		screen_touch_events.Clear();
		pressing = false;
	}

	public void SetMode(int mode)
	{
		this.mode = mode;
	}

	public void SetTargetCamera(Camera camera)
	{
		target_camera = camera;
	}

	public void RegistScreenTouchEvent(TouchEvent touch)
	{
		screen_touch_events.Add(touch);
	}

	public void RemoveScreenTouchEvent(TouchEvent touch)
	{
		screen_touch_events.Remove(touch);
	}

	public void RemoveAllScreenTouchEvent(TouchEvent touch)
	{
		screen_touch_events.RemoveAll(t => t == touch);
	}

	// The back key: taps the latest screen touch event above the scene's own (the first one), if there is one
	public bool IsExecuteScreenTouchEvent()
	{
		screen_touch_events.RemoveAll(t => t == null);
		if(screen_touch_events.Count <= 1) {
			return false;
		}
		TouchEvent touch = screen_touch_events[screen_touch_events.Count - 1];
		touch.ClickDown.Invoke();
		touch.ClickUp.Invoke();
		return true;
	}

	private void Update()
	{
		Camera camera = target_camera != null ? target_camera : Camera.main;
		if(!initialized || camera == null) {
			return;
		}
		Vector2 pos = camera.ScreenToWorldPoint(Input.mousePosition);
		if(Input.GetMouseButtonDown(0)) {
			Down(pos);
		} else if(pressing && Input.GetMouseButton(0)) {
			Move(pos);
		}
		if(pressing && Input.GetMouseButtonUp(0)) {
			Up(pos);
		}
		prev_pos = pos;
	}

	private void Down(Vector2 pos)
	{
		current = null;
		drag_target = null;
		dragging = false;
		screen = false;
		pressing = mode != Ignore;
		if(!pressing) {
			return;
		}
		List<TouchEvent> touches = TouchEventsAt(pos);
		if(touches.Count > 0) {
			current = touches[0];
			drag_target = touches.Find(t => t.use_drag);
		} else if(mode != OccupiedMode) {
			current = screen_touch_events.LastOrDefault(t => t != null && t.enabled && t.gameObject.activeInHierarchy);
			screen = current != null;
		}
		start_pos = pos;
		clicking = current != null;
		Send(current, t => t.ClickDown, pos);
	}

	private void Move(Vector2 pos)
	{
		if(dragging) {
			if(pos != prev_pos) {
				Send(drag_target, t => t.Drag, pos);
			}
			return;
		}
		if(drag_target != null && Vector2.Distance(start_pos, pos) >= DragDistance) {
			Cancel(pos);
			dragging = true;
			Send(drag_target, t => t.DragStart, pos);
			return;
		}
		TouchEvent over = TouchEventsAt(pos).FirstOrDefault();
		if(!screen && over != current) {
			Cancel(pos);
		}
		if(over != null) {
			Send(over, t => t.ClickMove, pos);
		} else if(screen && clicking) {
			Send(current, t => t.ClickMove, pos);
		}
	}

	private void Up(Vector2 pos)
	{
		if(dragging) {
			Send(drag_target, t => t.DragEnd, pos);
		} else if(clicking) {
			Send(current, t => t.ClickUp, pos);
		}
		pressing = false;
		clicking = false;
		dragging = false;
		current = null;
		drag_target = null;
	}

	private void Cancel(Vector2 pos)
	{
		if(clicking) {
			clicking = false;
			Send(current, t => t.ClickCancel, pos);
		}
	}

	private void Send(TouchEvent touch, System.Func<TouchEvent, UnityEngine.Events.UnityEvent> touch_event, Vector2 pos)
	{
		if(touch != null) {
			touch.param.pos = pos;
			touch_event(touch).Invoke();
		}
	}

	// The TouchEvents that this manager reaches under the point, the nearest to the camera first
	private List<TouchEvent> TouchEventsAt(Vector2 pos)
	{
		List<TouchEvent> touches = new List<TouchEvent>();
		foreach(Collider2D collider in Physics2D.OverlapPointAll(pos)) {
			TouchEvent touch = collider.GetComponent<TouchEvent>();
			if(touch != null && touch.enabled && !touches.Contains(touch) && Reaches(touch)) {
				touches.Add(touch);
			}
		}
		return touches.OrderBy(t => t.transform.position.z).ToList();
	}

	private bool Reaches(TouchEvent touch)
	{
		if((mode & (1 << touch.gameObject.layer)) == 0) {
			return false;
		}
		for(Transform t = touch.transform; t != null; t = t.parent) {
			TouchManager owner = t.GetComponent<TouchManager>();
			if(owner != null) {
				return owner == this;
			}
		}
		return transform.parent == null;
	}
}
